/*
 * Adjusts the scheduler editor of EventoPlanejamento list views once their controls exist. It
 * forbids copying appointments, maps four extra appointment fields, and replaces the label list
 * with status colours that depend on Beltatia.IntegracaoUnilims. It also hooks three scheduler
 * events, whose handlers do the following: cancel appointment changes that alter the label, hide
 * the Gantt item and rename the work-week item in the views menu, and hide start and end times in
 * appointment text.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Scheduler.Win;
using DevExpress.XtraScheduler;
namespace BeltaTia.Module.Win {
	public class VC_EventoPlanejamento_ListView_Win : ViewController {
		private System.ComponentModel.IContainer components;
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent() {
			components = new System.ComponentModel.Container();
		}
		public VC_EventoPlanejamento_ListView_Win() {
			InitializeComponent();

			RegisterActions(components);
            TargetObjectType = typeof(EventoPlanejamento);
            TargetViewType = ViewType.ListView;
        }

        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
            var vListView = (DevExpress.ExpressApp.ListView)View;
            // With any other list editor, such as a grid, the cast returns null and the scheduler
            // is left untouched.
            var vSchedulerEditor = vListView.Editor as SchedulerListEditor;
            if (vSchedulerEditor != null) {
                SchedulerControl vScheduler = vSchedulerEditor.SchedulerControl;
                if (vScheduler != null) {
                    vScheduler.OptionsCustomization.AllowAppointmentCopy = UsedAppointmentType.None;
                    // Each mapping pairs a custom field name with the member name given second.
                    vScheduler.Storage.Appointments.CustomFieldMappings.Add(
                        new DevExpress.XtraScheduler.AppointmentCustomFieldMapping("Observacoes", "Observacoes"));
                    vScheduler.Storage.Appointments.CustomFieldMappings.Add(
                        new DevExpress.XtraScheduler.AppointmentCustomFieldMapping("CodEventoPlanejamentoOBJ", "CodEventoPlanejamentoOBJ!"));
                    vScheduler.Storage.Appointments.CustomFieldMappings.Add(
                        new DevExpress.XtraScheduler.AppointmentCustomFieldMapping("CodPropostaAtual", "CodPropostaAtual!"));
                    vScheduler.Storage.Appointments.CustomFieldMappings.Add(
                        new DevExpress.XtraScheduler.AppointmentCustomFieldMapping("ResponsavelOS", "ResponsavelOS!"));
                    // The labels are cleared first so that only the entries below exist. In order,
                    // they occupy positions 0 and 1 without the integration, or 0 to 5 with it.
                    vScheduler.Storage.Appointments.Labels.Clear();
                    // Without the integration there are two states, not generated and generated.
                    // With it there are six, from not generated through confirmed collection.
                    if (Beltatia.IntegracaoUnilims == false){
                        vScheduler.Storage.Appointments.Labels.Add(new DevExpress.XtraScheduler.AppointmentLabel(Color.White, "Ordem de serviço não gerada"));
                        vScheduler.Storage.Appointments.Labels.Add(new DevExpress.XtraScheduler.AppointmentLabel(Color.LightGreen, "Ordem de serviço gerada"));
                    }
                    else{
                        vScheduler.Storage.Appointments.Labels.Add(new DevExpress.XtraScheduler.AppointmentLabel(Color.White, "Ordem de serviço não gerada"));
                        vScheduler.Storage.Appointments.Labels.Add(new DevExpress.XtraScheduler.AppointmentLabel(Color.Silver, "Ordem de serviço gerada"));
                        vScheduler.Storage.Appointments.Labels.Add(new DevExpress.XtraScheduler.AppointmentLabel(Color.Yellow, "Amostras geradas"));
                        vScheduler.Storage.Appointments.Labels.Add(new DevExpress.XtraScheduler.AppointmentLabel(Color.LightGreen, "Coletado"));
                        vScheduler.Storage.Appointments.Labels.Add(new DevExpress.XtraScheduler.AppointmentLabel(Color.LightSalmon, "Não coletada"));
                        vScheduler.Storage.Appointments.Labels.Add(new DevExpress.XtraScheduler.AppointmentLabel(Color.LightBlue, "Coleta Confirmada"));
                    }
                    // The handlers are attached on each OnViewControlsCreated call, after the
                    // storage setup above.
                    vScheduler.PopupMenuShowing += new PopupMenuShowingEventHandler(vScheduler_PopupMenuShowing);
                    vScheduler.InitAppointmentDisplayText += new AppointmentDisplayTextEventHandler(vScheduler_InitAppointmentDisplayText);
                    vScheduler.Storage.AppointmentChanging += new PersistentObjectCancelEventHandler(Storage_AppointmentChanging);
                }
            }
        }

        private void Storage_AppointmentChanging(object sender, PersistentObjectCancelEventArgs e) {
            // Reads the stored Label of the source EventoPlanejamento as an int, to compare it
            // with the label the changed appointment now carries.
            int vLabel = Convert.ToInt32(((EventoPlanejamento)((DevExpress.XtraScheduler.Appointment)e.Object).GetSourceObject((SchedulerStorageBase)sender)).Label);
            // Any change that alters the label is cancelled. For example, with Label 1 stored and
            // LabelId set to 3, 3 differs from 1 and the change is refused; a change that keeps
            // LabelId at 1 goes through.
            if (!((DevExpress.XtraScheduler.Appointment)e.Object).LabelId.Equals(vLabel))
                e.Cancel = true;
        }

        private void vScheduler_PopupMenuShowing(object sender, PopupMenuShowingEventArgs e) {
            // Only the views submenu is changed; other popup menus are shown as built.
            if (e.Menu.Id == DevExpress.XtraScheduler.SchedulerMenuItemId.ViewsSubMenu) {
                // let's change the Menu
                // We want to get rid of "Gantt" Mode. 
                foreach (object item in e.Menu.Items) {
                    if (item is SchedulerPopupMenu) {
                        SchedulerPopupMenu smu = item as SchedulerPopupMenu;
                        if (smu.Id == SchedulerMenuItemId.ChangeViewGanttDayMode) {
                            smu.Visible = false;
                        } else if (smu.Id == SchedulerMenuItemId.ChangeViewWorkWeekMode) {
                            // The work-week entry keeps its function; only its caption becomes
                            // 'Legenda'.
                            smu.Caption = "Legenda";
                        }
                    }
                }
            }
        }

        private void vScheduler_InitAppointmentDisplayText(object sender, AppointmentDisplayTextEventArgs e) {
            // This applies to every appointment as its text is prepared, so no appointment shows a
            // start or end time.
            e.ViewInfo.Options.ShowStartTime = false;
            e.ViewInfo.Options.ShowEndTime = false;
        }
    }
}
