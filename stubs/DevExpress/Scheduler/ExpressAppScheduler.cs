// Stand-in for the XAF scheduler module (module types, recurrence helper, scheduler list editor base): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Xml;

namespace DevExpress.ExpressApp.Scheduler
{
    public class SchedulerModuleBase : ModuleBase { }
    public class SchedulerModuleBaseLocalizer { }

    public static class SchedulerRecurrenceInfoPropertyEditorHelper
    {
        // Fills the recurrence info from an event's RecurrenceInfoXml; empty or unreadable XML leaves it as it is.
        public static void AssignFromXml(IRecurrenceInfo recurrenceInfo, string xml)
        {
            RecurrenceInfo parsed = RecurrenceInfoXmlPersistenceHelper.ObjectFromXml(xml, DateSavingType.LocalTime);
            if (parsed != null && recurrenceInfo != null) RecurrenceInfo.Copy(parsed, recurrenceInfo);
        }
    }

    // A list editor that shows the list's events (IEvent: StartOn, EndOn, RecurrenceInfoXml ...) through a scheduler storage.
    public abstract class SchedulerListEditorBase : ListEditor
    {
        readonly AppointmentBaseCollection selectedAppointments = new AppointmentBaseCollection();
        bool selectingAppointments;

        protected SchedulerListEditorBase(IModelListView model) : base(model)
        {
            AppointmentMappingInfo m = StorageBase.Appointments.Mappings;
            m.AppointmentId = "AppointmentId"; m.Start = "StartOn"; m.End = "EndOn"; m.Subject = "Subject"; m.Description = "Description";
            m.Location = "Location"; m.AllDay = "AllDay"; m.Label = "Label"; m.Status = "Status"; m.Type = "Type";
            m.ResourceId = "ResourceId"; m.RecurrenceInfo = "RecurrenceInfoXml";
        }
        public abstract SchedulerStorageBase StorageBase { get; }
        public AppointmentBaseCollection SelectedAppointments { get { return selectedAppointments; } }

        protected override void OnDataSourceChanged()
        {
            base.OnDataSourceChanged();
            StorageBase.Appointments.DataSource = List;
        }

        // Selecting objects selects their events (the series itself for a recurring one).
        public override void SetSelection(IEnumerable objects)
        {
            if (!selectingAppointments)
            {
                StorageBase.Appointments.EnsureLoaded();
                List<object> rows = (objects ?? new object[0]).Cast<object>().ToList();
                selectedAppointments.Clear();
                foreach (Appointment a in StorageBase.Appointments.Items.Where(i => i.Type != AppointmentType.DeletedOccurrence && rows.Contains(i.Row)))
                    selectedAppointments.Add(a);
            }
            base.SetSelection(objects);
        }

        // What the view does when the user picks appointments (an occurrence selects its series' object; the first one is focused).
        public void SelectAppointments(IEnumerable<Appointment> appointments)
        {
            List<Appointment> list = appointments.ToList();
            selectedAppointments.Clear();
            foreach (Appointment a in list) selectedAppointments.Add(a);
            selectingAppointments = true;
            try
            {
                List<object> rows = list.Select(a => a.Row ?? (a.RecurrencePattern != null ? a.RecurrencePattern.Row : null)).Where(r => r != null).Distinct().ToList();
                if (rows.Count > 0) FocusedObject = rows[0];
                SetSelection(rows);
            }
            finally { selectingAppointments = false; }
        }
    }
}

namespace DevExpress.ExpressApp.Scheduler.Win
{
    public class SchedulerWindowsFormsModule : ModuleBase
    {
        public SchedulerWindowsFormsModule() { RequiredModuleTypes.Add(typeof(SchedulerModuleBase)); }
    }

    public class SchedulerListEditor : SchedulerListEditorBase
    {
        readonly SchedulerControl schedulerControl = new SchedulerControl();
        public SchedulerListEditor(IModelListView model) : base(model) { }
        public SchedulerControl SchedulerControl { get { return schedulerControl; } }
        public override SchedulerStorageBase StorageBase { get { return schedulerControl.Storage; } }
        protected override object CreateControlsCore() { return schedulerControl; }
    }
}

