/*
 * Checks a planning event, shown in its detail view, for time clashes with other events of the
 * same ResponsavelOS. Two actions, one listed among popup actions and one under record editing,
 * share a single handler. That handler loads the other events into an in-memory ASPxScheduler so
 * their recurrences are expanded over the next six months. It then expands the current event's own
 * recurrence, or takes its single period, and compares every pair for overlap. Matches become
 * UIEventosConflitos objects shown in a read-only modal list; otherwise a message is shown. While
 * active, the controller also hooks the AppearanceController to move CodPropostaAtual rules onto
 * the recurrence editor, and shows that editor for Type 3 events.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Scheduler;
using DevExpress.XtraScheduler;
using System.Web;
using System.Web.Configuration;
using DevExpress.ExpressApp.Web;
using DevExpress.Web.ASPxScheduler;
using DevExpress.XtraScheduler.Xml;
namespace BeltaTia.Module {
    // For more typical usage scenarios, be sure to check out http://documentation.devexpress.com/#Xaf/clsDevExpressExpressAppViewControllertopic.
    public class VC_EventoPlanejamento_DetailView : ViewController {
        private IContainer components;
        private SimpleAction saVerificarConflitos;
        private SimpleAction saVerificarConflitosRecEdit;
        /// <summary>
        /// Kept from OnActivated so that OnDeactivated unsubscribes from the same controller
        /// instance it subscribed to.
        /// </summary>
        AppearanceController appearanceController;
        public VC_EventoPlanejamento_DetailView() {
            InitializeComponent();
            RegisterActions(components);
            // Target required Views (via the TargetXXX properties) and create their Actions.
            TargetViewId = "EventoPlanejamento_DetailView";
        }
        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Both actions are wired to saVerificarConflitos_Execute and differ only in Id and
        /// Category, which decide where each appears.
        /// </summary>
        private void InitializeComponent() {
            this.components = new Container();
            this.saVerificarConflitos = new SimpleAction(this.components);
            this.saVerificarConflitosRecEdit = new SimpleAction(this.components);
            // 
            // saVerificarConflitos
            // 
            this.saVerificarConflitos.ActionMeaning = ActionMeaning.Accept;
            this.saVerificarConflitos.Caption = "Verificar conflitos";
            this.saVerificarConflitos.Category = "PopupActions";
            this.saVerificarConflitos.ConfirmationMessage = null;
            this.saVerificarConflitos.Id = "saVerificarConflitos";
            this.saVerificarConflitos.ImageName = null;
            this.saVerificarConflitos.Shortcut = null;
            this.saVerificarConflitos.Tag = null;
            this.saVerificarConflitos.TargetObjectsCriteria = null;
            this.saVerificarConflitos.TargetViewId = null;
            this.saVerificarConflitos.ToolTip = null;
            this.saVerificarConflitos.TypeOfView = null;
            this.saVerificarConflitos.Execute += new SimpleActionExecuteEventHandler(this.saVerificarConflitos_Execute);
            // 
            // saVerificarConflitosRecEdit
            // 
            this.saVerificarConflitosRecEdit.ActionMeaning = ActionMeaning.Accept;
            this.saVerificarConflitosRecEdit.Caption = "Verificar conflitos";
            this.saVerificarConflitosRecEdit.Category = "RecordEdit";
            this.saVerificarConflitosRecEdit.ConfirmationMessage = null;
            this.saVerificarConflitosRecEdit.Id = "saVerificarConflitosRecEdit";
            this.saVerificarConflitosRecEdit.ImageName = null;
            this.saVerificarConflitosRecEdit.Shortcut = null;
            this.saVerificarConflitosRecEdit.Tag = null;
            this.saVerificarConflitosRecEdit.TargetObjectsCriteria = null;
            this.saVerificarConflitosRecEdit.TargetViewId = null;
            this.saVerificarConflitosRecEdit.ToolTip = null;
            this.saVerificarConflitosRecEdit.TypeOfView = null;
            this.saVerificarConflitosRecEdit.Execute += new SimpleActionExecuteEventHandler(this.saVerificarConflitos_Execute);
        }
        protected override void OnActivated() {
            base.OnActivated();
            // Perform various tasks depending on the target View.
            appearanceController = Frame.GetController<AppearanceController>();
            // In a popup detail view, the conflict check and the dialog's Cancel button stay
            // active only in edit mode. They are switched under this controller's Name key, so
            // other controllers' keys for these actions are left alone.
            if(Frame.Context == TemplateContext.PopupWindow && View is DetailView) {
                saVerificarConflitos.Active.SetItemValue(this.Name, ((DetailView)View).ViewEditMode == ViewEditMode.Edit);
                DialogController controller = Frame.GetController<DialogController>();
                if(controller != null) {
                    controller.CancelAction.Active[this.Name] = ((DetailView)View).ViewEditMode == ViewEditMode.Edit;
                }
            }
            // These subscriptions are paired with the removals in OnDeactivated; without them,
            // handlers would pile up on each activation.
            if(appearanceController != null) {
                appearanceController.CustomApplyAppearance += appearanceController_CustomApplyAppearance;
                appearanceController.CollectAppearanceRules += appearanceController_CollectAppearanceRules;
            }
        }
        protected override void OnViewChanged() {
            base.OnViewChanged();
        }
        /// <summary>
        /// Only rules whose TargetItems equals exactly "CodPropostaAtual" are rewritten; a rule
        /// listing it among several items fails the string comparison and is left as is.
        /// </summary>
        void appearanceController_CollectAppearanceRules(object sender, CollectAppearanceRulesEventArgs e) {
            foreach(IAppearanceRuleProperties AppearanceRule in e.AppearanceRules) {
                if(AppearanceRule.TargetItems == "CodPropostaAtual") {
                    // The matching rule is retargeted to the recurrence editor.
                    AppearanceRule.TargetItems = "RecurrenceInfoXml";
                }
            }
        }
        protected override void OnDeactivated() {
            // Unsubscribe from previously subscribed events and release other references and resources.
            base.OnDeactivated();
            if(appearanceController != null) {
                appearanceController.CustomApplyAppearance -= appearanceController_CustomApplyAppearance;
                appearanceController.CollectAppearanceRules -= appearanceController_CollectAppearanceRules;
            }
        }
        /// <summary>
        /// For events with Type 3, RecurrenceInfoXml is forced visible after the rules are applied,
        /// overriding any rule that hid it. For other types, the rule result stands.
        /// </summary>
        void appearanceController_CustomApplyAppearance(object sender, ApplyAppearanceEventArgs e) {
            if(View.CurrentObject is EventoPlanejamento) {
                EventoPlanejamento eventoPlanejamento = View.CurrentObject as EventoPlanejamento;
                bool isOportunidade = eventoPlanejamento.Type == 3;
                if(isOportunidade && e.ItemName == "RecurrenceInfoXml") {
                    e.AppearanceObject.Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Show;
                }
            }
        }
        /// <summary>
        /// Inclusive overlap test: two periods clash when each one starts no later than the other
        /// ends. For example, 09:00–10:00 and 10:00–11:00 count as a clash because the shared
        /// boundary compares equal.
        /// </summary>
        private bool OverlappingPeriods(DateTime period1_start, DateTime period1_end, DateTime period2_start, DateTime period2_end) {
            if(DateTime.Compare(period1_start, period2_end) <= 0 &&
               DateTime.Compare(period1_end, period2_start) >= 0) {
                return true;
            }
            return false;
        }

        private void saVerificarConflitos_Execute(object sender, SimpleActionExecuteEventArgs e) {
            MostraConflitos(e);
        }

        private void MostraConflitos(SimpleActionExecuteEventArgs e) {
            EventoPlanejamento eventoPlanejamento = View.CurrentObject as EventoPlanejamento;
            if(eventoPlanejamento.ResponsavelOS != null) {
                // The criteria keep only events with the same ResponsavelOS and leave out the
                // current event itself by its Oid.
                ASPxScheduler eventoPlanejamentoScheduler = CriaSchedulerEventoPlanejamento(CriteriaOperator.Parse("ResponsavelOS = ? and Oid != ?", eventoPlanejamento.ResponsavelOS, eventoPlanejamento.Oid));
                // Stored appointments are fetched only inside this now-to-six-months window.
                // Recurrences of the current event are also computed only within it; a
                // non-recurring current event is compared as is, wherever its dates fall.
                TimeInterval visibleInterval = new TimeInterval(DateTime.Now, DateTime.Now.AddMonths(6));
                AppointmentBaseCollection allOccurrencesEventoPlanejamento;
                // Get All occurrence eventos planejamento
                AppointmentBaseCollection appointmentBaseCollection0 = eventoPlanejamentoScheduler.Storage.GetAppointments(visibleInterval);
                // Create collection ui
                CollectionSource csEventosConflitos = new CollectionSource(ObjectSpace, typeof(UIEventosConflitos));
                RecurrenceInfo recInfo = RecurrenceInfoXmlPersistenceHelper.ObjectFromXml(eventoPlanejamento.RecurrenceInfoXml, DateSavingType.LocalTime);
                // A null result from parsing the recurrence XML sends the event down the
                // single-occurrence branch.
                if(recInfo is object) {
                    // Create a simple appointment as a pattern.
                    Appointment pattern = new Appointment(AppointmentType.Pattern);
                    // Assign info to the pattern.
                    recInfo.Start = eventoPlanejamento.StartOn;
                    recInfo.End = eventoPlanejamento.EndOn;
                    pattern.RecurrenceInfo.Start = eventoPlanejamento.StartOn;
                    pattern.RecurrenceInfo.End = eventoPlanejamento.EndOn;
                    pattern.RecurrenceInfo.Range = recInfo.Range;
                    OccurrenceCalculator calc = OccurrenceCalculator.CreateInstance(recInfo);
                    // varios eventos repetitivos.
                    allOccurrencesEventoPlanejamento = calc.CalcOccurrences(visibleInterval, pattern);
                } else { // Evento unico: ponto no tempo.
                    // Create a simple appointment.
                    Appointment pattern = new Appointment(AppointmentType.Normal);
                    // Assign info to the pattern.
                    pattern.Start = eventoPlanejamento.StartOn;
                    pattern.End = eventoPlanejamento.EndOn;
                    allOccurrencesEventoPlanejamento = new AppointmentBaseCollection();
                    allOccurrencesEventoPlanejamento.Add(pattern);
                }
                // The event's Conflitos list is replaced with a new empty list on every check.
                eventoPlanejamento.Conflitos = new BindingList<UIEventosConflitos>();
                // Every stored occurrence is tested against every occurrence of the current event,
                // so one stored appointment that clashes with several occurrences adds one entry
                // per clash.
                foreach(Appointment appt0 in appointmentBaseCollection0) {
                    // Verifica periodo existente no intervalo de tempo das ocorrencias
                    foreach(Appointment appt1 in allOccurrencesEventoPlanejamento) {
                            if (OverlappingPeriods(appt1.Start,appt1.End, appt0.Start, appt0.End)) {
                                UIEventosConflitos uiEventosConflitos = ObjectSpace.CreateObject<UIEventosConflitos>();
                                uiEventosConflitos.StartOn = appt0.Start;
                                uiEventosConflitos.EndOn = appt0.End;
                                // Web
                                // http://www.devexpress.com/Support/Center/p/T136590.aspx
                                object sourceRow0 = appt0.GetSourceObject(eventoPlanejamentoScheduler.Storage);
                                // When the occurrence has no source object, the source of its
                                // recurrence pattern is used instead, so the entry can still point
                                // to the stored event.
                                if(sourceRow0 == null && appt0.RecurrencePattern != null) {
                                    // could be a recurring appointment exception
                                    sourceRow0  = appt0.RecurrencePattern.GetSourceObject(eventoPlanejamentoScheduler.Storage);
                                }
                                if(sourceRow0  != null) {
                                    // The source object is the stored event the scheduler was
                                    // given.
                                    uiEventosConflitos.CodEventoPlanejamento = ObjectSpace.GetObject(sourceRow0) as EventoPlanejamento;
                                }
                                // Add one object to the merge collection.
                                csEventosConflitos.Add(uiEventosConflitos);
                            }
                        }
                }
                // With at least one clash, the list opens in a new modal window instead of the
                // current one.
                if(csEventosConflitos.GetCount() > 0) {
                    e.ShowViewParameters.CreatedView = Application.CreateListView("UIEventosConflitos_ListView", csEventosConflitos, false);
                    e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
                    // The accept button is hidden, Cancel is relabelled "OK", and SaveOnAccept is
                    // false, so closing the dialog writes nothing back.
                    DialogController dc = new DialogController();
                    dc.AcceptAction.Active.SetItemValue(this.Name, false); // Hide accept button
                    dc.CancelAction.Caption = "OK";
                    dc.SaveOnAccept = false;
                    e.ShowViewParameters.Controllers.Add(dc);
                } else {
                    UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, "Nenhum conflito detectado");
                }
            } else {
                // Without a ResponsavelOS there is no set of events to compare against, so only a
                // message is shown.
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters,"É necessário selecionar o responsavél");
            }
        }
        /// <summary>
        /// Builds a scheduler that is never rendered, used only so its Storage expands the stored
        /// events' recurrences. Each mapping names an EventoPlanejamento property that feeds an
        /// appointment field, and RecurrenceInfo is read from the same XML property the current
        /// event uses. The two labels are stored at index 0 and 1 in the order they are added.
        /// DataBind loads the list into Storage, and MostraConflitos reads Storage only after this
        /// method returns.
        /// </summary>
        private ASPxScheduler CriaSchedulerEventoPlanejamento(CriteriaOperator criteria) {
            // Passo1: Coletar o datasource.
            IList<EventoPlanejamento> listOfObjects = ObjectSpace.GetObjects<EventoPlanejamento>(criteria);
            // Passo2: create an ASPxScheduler instance using its parameter-less constructor.
            ASPxScheduler scheduler = new ASPxScheduler();
            // Passo3: Assign the list of business objects to the ASPxScheduler's AppointmentDataSource property.
            scheduler.AppointmentDataSource = listOfObjects;
            // Passo4: Map Task fields to ASPxScheduler Appointment fields.
            scheduler.Storage.Appointments.Mappings.AllDay = "AllDay";
            scheduler.Storage.Appointments.Mappings.Description = "Description";
            scheduler.Storage.Appointments.Mappings.AppointmentId = "AppointmentId";
            scheduler.Storage.Appointments.Mappings.End = "EndOn";
            scheduler.Storage.Appointments.Mappings.Label = "Label";
            scheduler.Storage.Appointments.Mappings.Location = "Location";
            scheduler.Storage.Appointments.Mappings.Status = "Status";
            scheduler.Storage.Appointments.Mappings.Subject = "Subject";
            scheduler.Storage.Appointments.Mappings.Location = "Location";
            scheduler.Storage.Appointments.Mappings.RecurrenceInfo = "RecurrenceInfoXml";
            scheduler.Storage.Appointments.Mappings.ResourceId = "ResourceId";
            scheduler.Storage.Appointments.Mappings.Start = "StartOn";
            scheduler.Storage.Appointments.Mappings.Type = "Type";
            scheduler.Storage.Appointments.Labels.Clear();
            scheduler.Storage.Appointments.Labels.Add(new AppointmentLabel(Color.White, "Não Coletada"));
            scheduler.Storage.Appointments.Labels.Add(new AppointmentLabel(Color.LightGreen, "Coletada"));
            // Passo5: Bind the ASPxScheduler to the business data.
            scheduler.DataBind();
            return scheduler;
        }

        /// <summary>
        /// Shows a fixed "teste" message when the popup window parameters are being set up.
        /// </summary>
        private void popupWindowShowAction1_CustomizePopupWindowParams(object sender, CustomizePopupWindowParamsEventArgs e) {
            UIMessageContainerObject.MostraMensagem(this, e, "teste");
        }
    }
}
