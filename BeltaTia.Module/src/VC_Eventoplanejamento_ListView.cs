/*
 * Adds three list-view actions for EventoPlanejamento records: toggling the sample-collection
 * flag, creating a service order (OrdemServico) from one planned event, and creating service
 * orders in bulk for a chosen period. The single-event path checks the contract and the customer,
 * then creates or reuses an order and merges the event's items into it. Recurring scheduler
 * occurrences are split off or hidden through deleted-occurrence records so the planning no longer
 * shows them. The bulk path filters events in a separate object space, groups them by proposal,
 * requester, responsible user and day, and commits them together. Opening an event that already
 * has an order shows that order's detail view instead.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Data;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Model;
using DevExpress.XtraScheduler;
using DevExpress.ExpressApp.Scheduler;
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo;
using System.Diagnostics;
using System.Reflection;
using DevExpress.ExpressApp.Web;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;
using DevExpress.Xpo.DB;
using System.Reflection.Emit;
using System.Text.RegularExpressions;
using System.ComponentModel;
using DevExpress.Xpo.DB.Exceptions;
using System.Resources;

namespace BeltaTia.Module {
    /// <summary>
    /// Bound to list views of EventoPlanejamento by the constructor, whether the list is shown as a
    /// grid or through a scheduler editor.
    /// </summary>
    public class VC_Eventoplanejamento_ListView : ViewController {

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Created and wired in InitializeComponent and registered through RegisterActions in the
        /// constructor, so the framework shows them and owns their lifetime.
        /// </summary>
        private SimpleAction ColetaEfetuada;
        private SimpleAction acCriarOS;
        private SimpleAction saCriarOSLote;

        public VC_Eventoplanejamento_ListView() {
            InitializeComponent();
            RegisterActions(components);

            TargetViewType = ViewType.ListView;
            TargetObjectType = typeof(EventoPlanejamento);
        }

        /// <summary>
        /// Flips ColetaEfetuada on every selected event, so a mixed selection swaps each value
        /// rather than setting them all to the same value. Changes are committed after each object,
        /// so objects already handled stay saved if a later one fails.
        /// </summary>
        private void ColetaEfetuada_Execute(object sender, SimpleActionExecuteEventArgs e) {

            foreach( EventoPlanejamento vEvt in e.SelectedObjects ) {
                vEvt.ColetaEfetuada = !vEvt.ColetaEfetuada;
                vEvt.Save();
                this.ObjectSpace.CommitChanges();
            }

        }


        /// <summary>
        /// Subscribes to the list's open-object hook so events that already have an order open that
        /// order (see processController_CustomizeShowViewParameters). OnDeactivated removes the
        /// handler again.
        /// </summary>
        protected override void OnActivated() {
            base.OnActivated();

            ListViewProcessCurrentObjectController processController = Frame.GetController<ListViewProcessCurrentObjectController>();
            if(processController != null) {
                processController.CustomizeShowViewParameters += processController_CustomizeShowViewParameters;
            }
            // Bulk creation is enabled only when this list is nested under a master object through
            // a PropertyCollectionSource; saCriarOSLote_Execute casts to that type and reads its
            // master Proposta.
            saCriarOSLote.Active.SetItemValue("AsPropertyView", View is ListView && ((ListView)View).CollectionSource is PropertyCollectionSource);
        }


        /// <summary>
        /// Replaces the view about to open with the linked OrdemServico's detail view, but only
        /// when the current event has an order; otherwise the default event view opens.
        /// </summary>
        void processController_CustomizeShowViewParameters(object sender, CustomizeShowViewParametersEventArgs e) {
            EventoPlanejamento vSelEvento = View.CurrentObject as EventoPlanejamento;
            if(vSelEvento != null && vSelEvento.CodOrdemServico != null) {
                AbrirOS(vSelEvento, e.ShowViewParameters);
            }
        }
        protected override void OnDeactivated() {

            // Mirrors OnActivated so the handler does not stay attached to a controller that
            // outlives this view.
            ListViewProcessCurrentObjectController processController = Frame.GetController<ListViewProcessCurrentObjectController>();
            if(processController != null) {
                processController.CustomizeShowViewParameters -= processController_CustomizeShowViewParameters;
            }
            base.OnDeactivated();
        }

        /// <summary>
        /// Fills the given show-view parameters with a root detail view of the event's order. It
        /// does nothing when the event or its order reference is null.
        /// </summary>
        private void AbrirOS(EventoPlanejamento vSelEvento, ShowViewParameters svp) {

            if(vSelEvento != null && vSelEvento.CodOrdemServico != null) {

                IObjectSpace os;

                // The object space is chosen by the application's type name: the Windows
                // application gets a nested space of the current one, and any other application
                // gets a new independent space.
                if(Application.ToString() == "BeltaTia.Win.BeltaTiaWindowsFormsApplication") {
                    os = ObjectSpace.CreateNestedObjectSpace();
                } else {
                    os = Application.CreateObjectSpace();
                }


                // The order is looked up again by its key inside the new object space, so the
                // detail view edits an instance owned by that space rather than the list's
                // instance.
                OrdemServico iOrdServ = os.FindObject<OrdemServico>(new BinaryOperator("CodOrdemServico", vSelEvento.CodOrdemServico.CodOrdemServico));

                DetailView vNewDv = Application.CreateDetailView(os, iOrdServ, true);
                svp.CreatedView = vNewDv;
                svp.NewWindowTarget = NewWindowTarget.Default;
                svp.TargetWindow = TargetWindow.Default;
            }
        }

        /// <summary>
        /// Returns the planning object that stands for the chosen appointment. A plain occurrence
        /// is split out by adding a deleted-occurrence exception and a new standalone event; a
        /// changed occurrence is copied and the original marked deleted. When no appointment is
        /// given or selected, the event itself stands for it.
        /// </summary>
        private EventoPlanejamento CriaEventoEspecifico(EventoPlanejamento vEvento, Appointment vAppointment = null) {
            EventoPlanejamento vEvtResult = vEvento;

            if(vAppointment == null) {
                vAppointment = GetFirstSelectedAppointment();
            }
            if(vAppointment != null) {

                if(vAppointment.Type == AppointmentType.Occurrence) {

                    CriaDeletedException(vEvento, vAppointment);
                    vEvtResult = NovoPlanejamento(vEvento, vAppointment);

                } else if(vAppointment.Type == AppointmentType.ChangedOccurrence) {
                    vEvtResult = NovoPlanejamento(vEvento, vAppointment);
                    vEvento.Type = (int)AppointmentType.DeletedOccurrence;
                    vEvento.Save();
                } else {
                    // For a normal or pattern appointment, the scheduler storage maps the
                    // appointment back to its data row. That row is used when it is a planning
                    // object; otherwise the event passed in is kept.
                    object vRow = vAppointment.GetRow(GetStorageBase());
                    if(vRow is EventoPlanejamento) {
                        vEvtResult = vRow as EventoPlanejamento;
                    } else {
                        vEvtResult = vEvento;
                    }
                }
            }
            return vEvtResult;
        }


        /// <summary>
        /// Adds a record that hides one occurrence of the event's series. It links to the series
        /// through the parent's recurrence Id plus the occurrence's RecurrenceIndex, and its type
        /// is DeletedOccurrence.
        /// </summary>
        private static void CriaDeletedException(EventoPlanejamento vEvento, Appointment vAppointment) {

            EventoPlanejamento vNewDeleteException = NovoPlanejamento(vEvento, vAppointment);

            // Pulls the Id attribute out of the parent's recurrence XML: the match text such as
            // Id="1a2b" loses its first four characters (Id=") and then its closing quote, which
            // leaves 1a2b.
            string vRecurId = Regex.Match(vEvento.RecurrenceInfoXml, "Id=\"([0-9a-f-]+)\"").ToString().Substring(4).Replace("\"", "");
            string vNewRecurrenceInfoXml = string.Format("<RecurrenceInfo Id=\"{0}\" Index=\"{1}\" />", vRecurId, vAppointment.RecurrenceIndex);

            vNewDeleteException.RecurrenceInfoXml = vNewRecurrenceInfoXml;
            vNewDeleteException.Type = (int)AppointmentType.DeletedOccurrence;
            vNewDeleteException.Save();
        }


        /// <summary>
        /// Builds an unsaved planning object in the same session as the source event. An occurrence
        /// takes its own start and end from the appointment; any other type reuses the event's
        /// times. Object, proposal state and notes are copied.
        /// </summary>
        private static EventoPlanejamento NovoPlanejamento(EventoPlanejamento vEvento, Appointment vAppointment) {
            EventoPlanejamento vNovoPlanejamento = new EventoPlanejamento(vEvento.Session);
            if(vAppointment.Type == AppointmentType.Occurrence) {

                vNovoPlanejamento.StartOn = vAppointment.Start;
                vNovoPlanejamento.EndOn = vAppointment.End;

            } else {
                vNovoPlanejamento.StartOn = vEvento.StartOn;
                vNovoPlanejamento.EndOn = vEvento.EndOn;
            }
            vNovoPlanejamento.CodEventoPlanejamentoOBJ = vEvento.CodEventoPlanejamentoOBJ;
            vNovoPlanejamento.CodPropostaAtual = vEvento.CodPropostaAtual;
            vNovoPlanejamento.Observacoes = vEvento.Observacoes;
            return vNovoPlanejamento;
        }

        /// <summary>
        /// Handles creation of a single order. Any exception, including the integration check,
        /// rolls back an open session transaction, refreshes the object space to drop pending
        /// edits, and shows the message instead of propagating.
        /// </summary>
        private void acCriarOS_Execute(object sender, SimpleActionExecuteEventArgs e) {
            if(e.SelectedObjects.Count > 0) {
                EventoPlanejamento vEvento = e.SelectedObjects[0] as EventoPlanejamento;
                try {

                    if(Beltatia.IntegracaoUnilims == false) {
                        throw new System.Exception("Aplicativo não está integrado com o UNILIMS");
                    }
                    if(vEvento != null) {
                        // The returned event can be a different object from the selected one (a
                        // split occurrence or the event found by order code), so AbrirOS opens the
                        // order linked to that result.
                        vEvento = CriaOsPlanejamento(vEvento);
                        AbrirOS(vEvento, e.ShowViewParameters);
                    }
                } catch(System.Exception ex) {
                    if(vEvento.Session.InTransaction) {
                        vEvento.Session.RollbackTransaction();
                    }
                    ObjectSpace.Refresh();
                    UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, ex.Message);
                }
            }
        }

        /// <summary>
        /// Returns the planning event now linked to the order. When no order is passed, a new one
        /// is created and the event is split out and linked. When an order is passed, the event's
        /// items are merged into it and the planning is removed, and the event tied to that order
        /// is returned.
        /// </summary>
        private EventoPlanejamento CriaOsPlanejamento(EventoPlanejamento vEvento, Appointment vAppointment = null, OrdemServico evtOS = null) {
            bool vPrecisaCriarNovo = false;

            if(vAppointment == null) {
                vAppointment = GetFirstSelectedAppointment();
            }


            // Only contracts in Andamento or Liberado may receive orders; any other status stops
            // here before anything is created.
            if(vEvento.CodPropostaAtual.CodPropostaContrato.StatusContrato != StatusContrato.Andamento && vEvento.CodPropostaAtual.CodPropostaContrato.StatusContrato != StatusContrato.Liberado) {
                throw new System.Exception(CaptionHelper.GetLocalizedText("Messages", "msgSituacaoContratoIncorreta"));
            }

            // The delinquency check applies only when the configuration value
            // BELTATIA_VALIDARINADIMPLENTES is exactly "S".
            if(CFGNetC.ObterValor((ObjectSpace as XPObjectSpace), "BELTATIA_VALIDARINADIMPLENTES") == "S" && vEvento.CodPropostaAtual.CodPropostaContrato.CodEmpresaFat.ClienteInadimplente) {
                throw new System.Exception(CaptionHelper.GetLocalizedText("Messages", "msgClienteInadimplente_AcaoNaoPermitida"));
            }

            if(evtOS == null) {
                evtOS = new OrdemServico(vEvento.Session);
                evtOS.ResponsavelOS = vEvento.ResponsavelOS;
                evtOS.DhCriacao = DateTime.Now;
                // The execution date comes from the event when there is no appointment or it is
                // normal, and otherwise from the selected occurrence's start, so the order for a
                // recurring series gets that occurrence's date.
                if(vAppointment == null || vAppointment.Type == AppointmentType.Normal) {
                    evtOS.DhExecucao = vEvento.StartOn;
                } else {
                    evtOS.DhExecucao = vAppointment.Start;
                }
                evtOS.CodPropostaAtual = vEvento.CodPropostaAtual;

                evtOS.Save();

                vPrecisaCriarNovo = true;
            }

            // Items are merged by NumItemOBJ number. If the order already has an item with the
            // same number, it is reused and its quantity is increased; otherwise a new line is
            // created. For example, an existing Qtd of 2 plus an event with QtdeAmostras 3 gives
            // 5.
            foreach(ItemOBJ vIOBJ in vEvento.Itens) {
                OrdemServicoItemOBJ vxOSItem = null;
                foreach(OrdemServicoItemOBJ vOIOBJ in evtOS.ItensOBJ) {
                    if(vOIOBJ.NumItemOBJ.NumItemOBJ == vIOBJ.NumItemOBJ.NumItemOBJ) {
                        vxOSItem = vOIOBJ;
                        break;
                    }
                }
                if(vxOSItem == null) {
                    vxOSItem = new OrdemServicoItemOBJ(vEvento.Session);
                    vxOSItem.NumItemOBJ = vIOBJ.NumItemOBJ;
                    vxOSItem.CodOrdemServico = evtOS;
                    vxOSItem.Qtd = vEvento.QtdeAmostras;
                    vxOSItem.Save();
                    evtOS.ItensOBJ.Add(vxOSItem);
                } else {
                    vxOSItem.Qtd = vxOSItem.Qtd + vEvento.QtdeAmostras;
                    vxOSItem.Save();
                }
            }

            if(vPrecisaCriarNovo) {

                // The event is split before CodOrdemServico is set, so for an occurrence only the
                // new standalone planning is linked to the order, not the whole series.
                vEvento = CriaEventoEspecifico(vEvento, vAppointment);
                vEvento.Save();
                vEvento.CodOrdemServico = evtOS;
                vEvento.Session.FlushChanges();
                return vEvento;

            } else {
                ApagaPlanejamento(vEvento, vAppointment);
                evtOS.Session.FlushChanges();
                // After flushing, the planning is looked up again by order code, because the
                // planning handled above may have been deleted or marked deleted.
                return evtOS.Session.FindObject<EventoPlanejamento>(new BinaryOperator("CodOrdemServico", evtOS.CodOrdemServico));
            }
        }

        /// <summary>
        /// Returns null when the list is not shown through a scheduler editor, for example in a
        /// grid.
        /// </summary>
        private SchedulerStorageBase GetStorageBase() {
            ListView lvMaster = (ListView)View;
            if(lvMaster.Editor is SchedulerListEditorBase) {
                return ((SchedulerListEditorBase)lvMaster.Editor).StorageBase;
            }
            return null;
        }


        /// <summary>
        /// Returns the first selected appointment in the scheduler editor, or null for other
        /// editors or when nothing is selected. Callers then fall back to the event's own dates.
        /// </summary>
        private Appointment GetFirstSelectedAppointment() {
            Appointment sAppointment = null;
            ListView lvMaster = (ListView)View;
            if(lvMaster.Editor is SchedulerListEditorBase && ((SchedulerListEditorBase)lvMaster.Editor).SelectedAppointments.Count > 0) {
                sAppointment = ((SchedulerListEditorBase)lvMaster.Editor).SelectedAppointments[0];
            }
            return sAppointment;
        }

        /// <summary>
        /// An occurrence is hidden by adding a deleted-occurrence record. A changed occurrence is
        /// already its own record, so that record is retyped as deleted. Any other type is deleted
        /// outright.
        /// </summary>
        private void ApagaPlanejamento(EventoPlanejamento vEvento, Appointment vAppointment) {
            if(vAppointment.Type == AppointmentType.Occurrence) {

                CriaDeletedException(vEvento, vAppointment);

            } else if(vAppointment.Type == AppointmentType.ChangedOccurrence) {
                vEvento.Type = (int)AppointmentType.DeletedOccurrence;
                vEvento.Save();
            } else {
                vEvento.Delete();
            }
        }

        private void saCriarOSLote_Execute(object sender, SimpleActionExecuteEventArgs e) {

            // This cast relies on the activation rule in OnActivated; the master object may still
            // not be a Proposta, in which case vProposta is null and the delinquency check is
            // skipped.
            PropertyCollectionSource vPcs = (PropertyCollectionSource)((ListView)View).CollectionSource;
            Proposta vProposta = vPcs.MasterObject as Proposta;

            if(CFGNetC.ObterValor((ObjectSpace as XPObjectSpace), "BELTATIA_VALIDARINADIMPLENTES") == "S" && vProposta != null && vProposta.CodEmpresaFat.ClienteInadimplente) {
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, CaptionHelper.GetLocalizedText("Messages", "msgClienteInadimplente_AcaoNaoPermitida"));
                return;
            }

            DateTime iStartDate;
            DateTime iEndDate;

            // The dialog's default period is the current month: from day 1 at 00:00:00 to one
            // second before the first day of the next month, which is the month's last day at
            // 23:59:59.
            iStartDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            iEndDate = iStartDate.AddMonths(1).AddSeconds(-1);

            // Opens the period dialog; the actual work runs in saCriarOSLote_PeriodoAccepting when
            // the user accepts.
            UIPeriodoContainerObject.PegaPeriodo(this, e, "Selecione o peridodo para gerar as OSs", iStartDate, iEndDate, saCriarOSLote_PeriodoAccepting);
        }

        /// <summary>
        /// Runs the bulk creation once a period is accepted. It first checks item balances and
        /// lists any shortfall without creating orders; otherwise it creates or reuses one order
        /// per group and shows a per-event result list. Any exception rolls back the view session's
        /// open transaction and shows the message.
        /// </summary>
        public void saCriarOSLote_PeriodoAccepting(object sender, DialogControllerAcceptingEventArgs e) {
            Session vSess = (ObjectSpace as XPObjectSpace).Session;
            try {
                UIPeriodoContainerObject vPeriodoObj = e.AcceptActionArgs.CurrentObject as UIPeriodoContainerObject;
                if(vPeriodoObj != null && ObjectSpace is XPObjectSpace) {

                    #region Pesquisa string conexao atual
                    IObjectSpace vOsOrigem = null;

                    PropostaAtual xPa = null;

                    // The dialog's nested object space points back to the space that opened it.
                    // When that space belongs to a Proposta detail view, its current proposal
                    // state is used to filter the events.
                    if(sender is DialogController && ((DialogController)sender).Window.View.ObjectSpace is INestedObjectSpace) {
                        vOsOrigem = ((INestedObjectSpace)((DialogController)sender).Window.View.ObjectSpace).ParentObjectSpace;

                        if(vOsOrigem.Owner is DetailView && ((DetailView)vOsOrigem.Owner).CurrentObject is Proposta) {
                            xPa = ((Proposta)((DetailView)vOsOrigem.Owner).CurrentObject).CodPropostaAtual;
                        }
                    }
                    #endregion

                    // The batch runs in its own object space, which is committed as one unit
                    // further down, apart from the list view's space.
                    XPObjectSpace vAuxOs = (XPObjectSpace)Application.CreateObjectSpace();
                    ListaEventos vLista = new ListaEventos(vAuxOs);

                    vLista.CodPropostaAtual = vAuxOs.GetObject(xPa);
                    vLista.FiltroInicio = vPeriodoObj.DhInicio;
                    // The end of the period is moved to 23:59:59 on that day, so events on the
                    // last day are included whatever time the dialog returned.
                    vLista.FiltroFim = vPeriodoObj.DhFim.Date.Add( new TimeSpan( 23, 59, 59 ) );
                    vLista.FiltroSomentePlanejamento = true;
                    vLista.FiltrarEventos(null);

                    CollectionSource vColecao = new CollectionSource(vAuxOs, typeof(EventoPlanejamentoAppointment));

                    #region Linq
                    // Pairs each listed event with every item of its planning, groups by item, and
                    // sums the samples needed. Items with a non-null Saldo below that sum are
                    // kept. For example, two events needing 3 and 4 samples of an item with Saldo
                    // 5 give 7, which is more than 5, so the item is reported.
                    var events = vLista.Lista.Select(c => c).SelectMany(k => k.CodEventoPlanejamento.Itens, (x, y) => new {
                        QtdeAmostras = x.CodEventoPlanejamento.QtdeAmostras,
                        Evt = x,
                        NumItemOBJ = y.NumItemOBJ
                    }).GroupBy(c => c.NumItemOBJ).Select(g => new {
                        Item = g.Key,
                        QtdNecessaria = g.Sum(p => p.QtdeAmostras),
                        Eventos = g
                    }).Where(c => c.QtdNecessaria > c.Item.Saldo && c.Item.Saldo != null);
                    #endregion

                    // When any item lacks balance, a modal list of the shortfalls and their events
                    // is shown, with Accept hidden and Cancel relabelled OK. In that case no order
                    // is created.
                    if(events.Count() > 0) {
                        CollectionSource vColl = new CollectionSource(ObjectSpace, typeof(UIEventosSemSaldo));
                        foreach(var item in events) {
                            UIEventosSemSaldo vItemSS = ObjectSpace.CreateObject<UIEventosSemSaldo>();
                            vItemSS.QtdNecessaria = item.QtdNecessaria;
                            vItemSS.NumItemOBJ = ObjectSpace.GetObject(item.Item);
                            // Each reported item gets a fresh list so it shows only the events
                            // from this run.
                            vItemSS.NumItemOBJ.PlanejamentosSemSaldo = new BindingList<UIEventosConflitos>();
                            foreach(var evt in item.Eventos) {
                                UIEventosConflitos vItemEvent = new UIEventosConflitos(vItemSS.NumItemOBJ.Session);

                                vItemEvent.StartOn = evt.Evt.Evento.Start;
                                vItemEvent.EndOn = evt.Evt.Evento.End;

                                vItemEvent.CodEventoPlanejamento = ObjectSpace.GetObject(evt.Evt.CodEventoPlanejamento);
                                vItemSS.NumItemOBJ.PlanejamentosSemSaldo.Add(vItemEvent);
                            }
                            vColl.Add(vItemSS);
                        }
                        e.ShowViewParameters.CreatedView = Application.CreateListView("UIEventosSemSaldo_ListView", vColl, false);
                        e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
                        DialogController vDc = new DialogController();
                        vDc.AcceptAction.Active.SetItemValue(Name, false);
                        vDc.CancelAction.Caption = "OK";
                        vDc.SaveOnAccept = false;
                        e.ShowViewParameters.Controllers.Add(vDc);

                    } else {

                        #region Linq
                        // Turned off so the scheduler storage does not reload its appointments
                        // while the loop below deletes and edits them.
                        vLista.ListaScheduler.Storage.Appointments.AutoReload = false;
                        // Only events without an order are grouped, keyed by proposal state,
                        // requesting company, responsible user's Registro and calendar day. Each
                        // group also records its earliest start and latest end.
                        var groupedEvents = vLista.Lista.Where(c => c.CodEventoPlanejamento.CodOrdemServico == null).GroupBy(c => new {
                            CodPropostaAtual = c.CodEventoPlanejamento.CodPropostaAtual.CodPropostaAtual,
                            CodBusinessPessoa = c.CodEventoPlanejamento.CodPropostaAtual.CodPropostaContrato.CodEmpresaSolicit.CodBusinessPessoa,
                            Registro = c.CodEventoPlanejamento.ResponsavelOS.Registro,
                            Date = c.DhEvento.Date
                        }).Select(grp => new {
                            grp,
                            dhinicio = grp.Select(g => g.Evento.Start).Min(),
                            dhfim = grp.Select(g => g.Evento.End).Max()
                        });
                        foreach(var vEvtGroupBy in groupedEvents) {

                            // An existing order for the same day, user, company and proposal state
                            // is reused, so running twice for the same period adds to that order
                            // instead of creating another.
                            OrdemServico vNewOrdserv = vAuxOs.Session.FindObject<OrdemServico>(
                                CriteriaOperator.Parse("DhExecucao Between(?, ?) and " +
                                "ResponsavelOS.Registro = ? and " +
                                "CodPropostaAtual.CodPropostaContrato.CodEmpresaSolicit.CodBusinessPessoa = ? and " +
                                "CodPropostaAtual.CodPropostaAtual = ?",
                                vEvtGroupBy.grp.Key.Date, vEvtGroupBy.grp.Key.Date.Add(new TimeSpan(23, 59, 59)), vEvtGroupBy.grp.Key.Registro, vEvtGroupBy.grp.Key.CodBusinessPessoa, vEvtGroupBy.grp.Key.CodPropostaAtual));
                            if(vNewOrdserv == null) {

                                vNewOrdserv = vAuxOs.CreateObject<OrdemServico>();
                                vNewOrdserv.ResponsavelOS = vAuxOs.GetObjectByKey<Usuario>(vEvtGroupBy.grp.Key.Registro);
                                vNewOrdserv.DhCriacao = DateTime.Now;
                                vNewOrdserv.DhExecucao = vEvtGroupBy.dhinicio;
                                vNewOrdserv.CodPropostaAtual = vAuxOs.GetObjectByKey<PropostaAtual>(vEvtGroupBy.grp.Key.CodPropostaAtual);

                                vNewOrdserv.Save();
                            }
                            // Each event is handled separately. A failure is recorded on that
                            // event's row in red, while the rest of the group continues and shows
                            // green "Sucesso".
                            foreach(var evt in vEvtGroupBy.grp) {
                                bool vErro = false;
                                if(evt.CodEventoPlanejamento.CodPropostaAtual == null) {
                                    Debugger.Break();
                                }
                                try {
                                    AdicionaItensEvento(vNewOrdserv, evt);
                                    // Occurrences remove only their own appointment, and normal
                                    // events delete their planning. Other appointment types keep
                                    // their planning but are still reported and linked below.
                                    if(evt.Evento.Type == AppointmentType.ChangedOccurrence || evt.Evento.Type == AppointmentType.Occurrence) {
                                        evt.Evento.Delete();
                                    } else if(evt.Evento.Type == AppointmentType.Normal) {
                                        evt.CodEventoPlanejamento.Delete();
                                    }
                                } catch(Exception ex) {
                                    evt.Observacao = "Erro: " + ex.Message;
                                    vErro = true;
                                }

                                evt.CorLabel = vErro ? Color.Red : Color.Green;
                                evt.DescLabel = !vErro ? "Sucesso" : "Erro";
                                evt.CodOrdemServico = vNewOrdserv;
                                vColecao.Add(evt);
                            }
                            // An order with no planning gets one covering the group's span. An
                            // order with exactly one planning has that planning widened to cover
                            // the group's earliest start and latest end.
                            if(vNewOrdserv.Eventos.Count == 0) {
                                EventoPlanejamento vNewEvt = vNewOrdserv.CriaPlanejamento();
                                vNewEvt.StartOn = vEvtGroupBy.dhinicio;
                                vNewEvt.EndOn = vEvtGroupBy.dhfim;
                                vNewEvt.Save();
                            } else if(vNewOrdserv.Eventos.Count == 1) {

                                if(DateTime.Compare(vEvtGroupBy.dhinicio, vNewOrdserv.Eventos[0].StartOn) < 0) {
                                    vNewOrdserv.Eventos[0].StartOn = vEvtGroupBy.dhinicio;
                                }
                                if(DateTime.Compare(vEvtGroupBy.dhfim, vNewOrdserv.Eventos[0].EndOn) > 0) {
                                    vNewOrdserv.Eventos[0].EndOn = vEvtGroupBy.dhfim;
                                }
                            }
                            vNewOrdserv.Save();
                        }
                        #endregion

                        // All orders, items and deletions from this batch are committed together.
                        // The results window then refreshes the list's object space when accepted
                        // (Resultados_Accepting).
                        vAuxOs.CommitChanges();
                        ListView vResultsListView = Application.CreateListView("EventoPlanejamentoAppointment_ListView_GerarOSsResultados", vColecao, false);
                        e.ShowViewParameters.CreatedView = vResultsListView;
                        e.ShowViewParameters.TargetWindow = TargetWindow.NewWindow;
                        DialogController vDc = new DialogController();
                        vDc.Accepting += Resultados_Accepting;
                        vDc.SaveOnAccept = false;
                        e.ShowViewParameters.Controllers.Add(vDc);
                    }
                }
            } catch(System.Exception ex) {
                if(vSess.InTransaction) {
                    vSess.RollbackTransaction();
                }
                ObjectSpace.Refresh();
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, ex.Message);
            }
        }

        private void Resultados_Accepting(object sender, DialogControllerAcceptingEventArgs e) {
            View.ObjectSpace.Refresh();
        }

        /// <summary>
        /// Same NumItemOBJ merge as in CriaOsPlanejamento, but quantities come from the
        /// appointment's planning and new lines are created in the order's session.
        /// </summary>
        private static void AdicionaItensEvento(OrdemServico vNewOrdserv, EventoPlanejamentoAppointment evt) {
            foreach(ItemOBJ vIOBJ in evt.CodEventoPlanejamento.Itens) {
                OrdemServicoItemOBJ vxOSItem = null;
                foreach(OrdemServicoItemOBJ vOIOBJ in vNewOrdserv.ItensOBJ) {
                    if(vOIOBJ.NumItemOBJ.NumItemOBJ == vIOBJ.NumItemOBJ.NumItemOBJ) {
                        vxOSItem = vOIOBJ;
                        break;
                    }
                }
                if(vxOSItem == null) {
                    vxOSItem = new OrdemServicoItemOBJ(vNewOrdserv.Session);
                    vxOSItem.NumItemOBJ = vIOBJ.NumItemOBJ;
                    vxOSItem.CodOrdemServico = vNewOrdserv;
                    vxOSItem.Qtd = evt.CodEventoPlanejamento.QtdeAmostras;
                    vxOSItem.Save();
                    vNewOrdserv.ItensOBJ.Add(vxOSItem);
                } else {
                    vxOSItem.Qtd = vxOSItem.Qtd + evt.CodEventoPlanejamento.QtdeAmostras;
                    vxOSItem.Save();
                }
            }
        }

        /// <summary>
        /// Disposes the designer container that owns the three actions.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Configures the three actions. ColetaEfetuada works on one or more selected objects.
        /// acCriarOS needs exactly one selected event and is enabled only when that event has no
        /// CodOrdemServico. saCriarOSLote sets no selection requirement and depends only on the
        /// rule set in OnActivated.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.ColetaEfetuada = new SimpleAction(this.components);
            this.acCriarOS = new SimpleAction(this.components);
            this.saCriarOSLote = new SimpleAction(this.components);
            // 
            // ColetaEfetuada
            // 
            this.ColetaEfetuada.Caption = "Coleta Efetuada";
            this.ColetaEfetuada.Category = "RecordEdit";
            this.ColetaEfetuada.ConfirmationMessage = null;
            this.ColetaEfetuada.Id = "ColetaEfetuada";
            this.ColetaEfetuada.ImageName = "IconeMetodo";
            this.ColetaEfetuada.SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects;
            this.ColetaEfetuada.Shortcut = null;
            this.ColetaEfetuada.Tag = null;
            this.ColetaEfetuada.TargetObjectsCriteria = null;
            this.ColetaEfetuada.TargetViewId = null;
            this.ColetaEfetuada.ToolTip = null;
            this.ColetaEfetuada.TypeOfView = null;
            this.ColetaEfetuada.Execute += new SimpleActionExecuteEventHandler(this.ColetaEfetuada_Execute);
            // 
            // acCriarOS
            // 
            this.acCriarOS.Caption = "Criar OS";
            this.acCriarOS.Category = "RecordEdit";
            this.acCriarOS.ConfirmationMessage = null;
            this.acCriarOS.Id = "acCriarOS";
            this.acCriarOS.ImageName = null;
            this.acCriarOS.SelectionDependencyType = SelectionDependencyType.RequireSingleObject;
            this.acCriarOS.Shortcut = null;
            this.acCriarOS.Tag = null;
            this.acCriarOS.TargetObjectsCriteria = "IsNull(CodOrdemServico)";
            this.acCriarOS.TargetViewId = null;
            this.acCriarOS.ToolTip = null;
            this.acCriarOS.TypeOfView = null;
            this.acCriarOS.Execute += new SimpleActionExecuteEventHandler(this.acCriarOS_Execute);
            // 
            // saCriarOSLote
            // 
            this.saCriarOSLote.Caption = "Criar OSs em lote";
            this.saCriarOSLote.Category = "RecordEdit";
            this.saCriarOSLote.ConfirmationMessage = null;
            this.saCriarOSLote.Id = "saCriarOSLote";
            this.saCriarOSLote.ImageName = null;
            this.saCriarOSLote.Shortcut = null;
            this.saCriarOSLote.Tag = null;
            this.saCriarOSLote.TargetObjectsCriteria = null;
            this.saCriarOSLote.TargetViewId = null;
            this.saCriarOSLote.ToolTip = null;
            this.saCriarOSLote.TypeOfView = null;
            this.saCriarOSLote.Execute += new SimpleActionExecuteEventHandler(this.saCriarOSLote_Execute);
        }
    }
}
