// Stand-in for the Windows Forms SchedulerControl as a plain object (storage, options, views menu, appointment text): written from the callers in BeltaTia.
using System;
using System.Collections.Generic;

namespace DevExpress.XtraScheduler
{
    public enum UsedAppointmentType { None, Recurring, NonRecurring, All }
    public enum SchedulerMenuItemId
    {
        ViewsSubMenu, ChangeViewDayMode, ChangeViewWorkWeekMode, ChangeViewWeekMode, ChangeViewMonthMode, ChangeViewTimelineMode, ChangeViewGanttDayMode
    }

    public class SchedulerOptionsCustomization
    {
        public SchedulerOptionsCustomization() { AllowAppointmentCopy = UsedAppointmentType.All; }
        public UsedAppointmentType AllowAppointmentCopy { get; set; }
    }

    public class SchedulerPopupMenu
    {
        public SchedulerPopupMenu(SchedulerMenuItemId id, string caption) { Id = id; Caption = caption; Visible = true; Items = new List<object>(); }
        public SchedulerMenuItemId Id { get; private set; }
        public string Caption { get; set; }
        public bool Visible { get; set; }
        public List<object> Items { get; private set; }
    }
    public class PopupMenuShowingEventArgs : EventArgs
    {
        public PopupMenuShowingEventArgs(SchedulerPopupMenu menu) { Menu = menu; }
        public SchedulerPopupMenu Menu { get; private set; }
    }
    public delegate void PopupMenuShowingEventHandler(object sender, PopupMenuShowingEventArgs e);

    public class AppointmentViewInfoOptions
    {
        public AppointmentViewInfoOptions() { ShowStartTime = ShowEndTime = true; }
        public bool ShowStartTime { get; set; }
        public bool ShowEndTime { get; set; }
    }
    public class AppointmentViewInfo
    {
        public AppointmentViewInfo(Appointment appointment) { Appointment = appointment; Options = new AppointmentViewInfoOptions(); }
        public Appointment Appointment { get; private set; }
        public AppointmentViewInfoOptions Options { get; private set; }
    }
    public class AppointmentDisplayTextEventArgs : EventArgs
    {
        public AppointmentDisplayTextEventArgs(AppointmentViewInfo viewInfo) { ViewInfo = viewInfo; }
        public AppointmentViewInfo ViewInfo { get; private set; }
    }
    public delegate void AppointmentDisplayTextEventHandler(object sender, AppointmentDisplayTextEventArgs e);

    // No drawing: a shell shows Storage.GetAppointments(...) as a list, with GetAppointmentText and ShowViewsMenu.
    public class SchedulerControl
    {
        public SchedulerControl() { Storage = new SchedulerStorage(); OptionsCustomization = new SchedulerOptionsCustomization(); }
        public SchedulerStorage Storage { get; private set; }
        public SchedulerOptionsCustomization OptionsCustomization { get; private set; }
        public event PopupMenuShowingEventHandler PopupMenuShowing;
        public event AppointmentDisplayTextEventHandler InitAppointmentDisplayText;

        // The "views" submenu after the handlers have changed it.
        public SchedulerPopupMenu ShowViewsMenu()
        {
            var menu = new SchedulerPopupMenu(SchedulerMenuItemId.ViewsSubMenu, "Change View To");
            menu.Items.Add(new SchedulerPopupMenu(SchedulerMenuItemId.ChangeViewDayMode, "Day View"));
            menu.Items.Add(new SchedulerPopupMenu(SchedulerMenuItemId.ChangeViewWorkWeekMode, "Work Week View"));
            menu.Items.Add(new SchedulerPopupMenu(SchedulerMenuItemId.ChangeViewWeekMode, "Week View"));
            menu.Items.Add(new SchedulerPopupMenu(SchedulerMenuItemId.ChangeViewMonthMode, "Month View"));
            menu.Items.Add(new SchedulerPopupMenu(SchedulerMenuItemId.ChangeViewTimelineMode, "Timeline View"));
            menu.Items.Add(new SchedulerPopupMenu(SchedulerMenuItemId.ChangeViewGanttDayMode, "Gantt View"));
            // The stub raises PopupMenuShowing only when ShowViewsMenu is called, and only for
            // this views submenu; the real control raises it for each context menu it is about to
            // show to the user.
            if (PopupMenuShowing != null) PopupMenuShowing(this, new PopupMenuShowingEventArgs(menu));
            return menu;
        }

        // "08:00-09:30 Subject", without the times the handlers switch off.
        public string GetAppointmentText(Appointment appointment)
        {
            // Handlers can only switch the start and end times off here, because these event
            // arguments carry no Text or Description to set. The library's
            // AppointmentDisplayTextEventArgs exposes both, so handlers there can replace the
            // shown text.
            var e = new AppointmentDisplayTextEventArgs(new AppointmentViewInfo(appointment));
            if (InitAppointmentDisplayText != null) InitAppointmentDisplayText(this, e);
            string time = (e.ViewInfo.Options.ShowStartTime ? appointment.Start.ToString("HH:mm") : "")
                + (e.ViewInfo.Options.ShowStartTime && e.ViewInfo.Options.ShowEndTime ? "-" : "")
                + (e.ViewInfo.Options.ShowEndTime ? appointment.End.ToString("HH:mm") : "");
            return (time.Length > 0 ? time + " " : "") + appointment.Subject;
        }
    }
}
