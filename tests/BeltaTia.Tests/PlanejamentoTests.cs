/*
 * Exercises the event-planning features of contracts through the running application. Each test
 * builds planned events, single or recurring, for a fresh in-progress contract and a fresh
 * responsible user, saves them, then drives the same windows, scheduler list editor, nested lists
 * and actions a user would. It then asserts what the views, dialogs, messages and database hold.
 * The helpers chain: Evento creates the data, Lista opens the scheduler, Agenda picks its
 * appointments and Acao runs an action by id. Periodo, Linhas and Mensagem then read whatever
 * dialog the action left as the last shown window, so each check must directly follow the action
 * that opened it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Scheduler.Win;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Xpo;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Xml;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class PlanejamentoTests : PropostaBase
    {
        /// <summary>
        /// Application logged on by the first instance constructed. Later instances reuse it, so
        /// the logon happens once per run of this class and every test sees data left by earlier
        /// ones.
        /// </summary>
        static XafApplication aberta;
        /// <summary>
        /// Tomorrow at 08:00, so every event lies in the future; all dates in the asserts are
        /// offsets from it.
        /// </summary>
        static readonly DateTime d = DateTime.Today.AddDays(1).AddHours(8);
        // Each test: a new contract in progress and a new responsible user; the tests share one start with a salesman logged on.
        readonly IObjectSpace os;
        readonly Usuario u;
        readonly Proposta c;
        public PlanejamentoTests(AppFixture fixture) : base(fixture)
        {
            // Logon sets app; it is cached on first use and put back into app on every later
            // instance.
            if (aberta == null) { Logon(true); aberta = app; }
            app = aberta;
            // The contract is marked in progress in this test's own object space, where the events
            // are also created, so it is saved only at the test's CommitChanges.
            c = (Proposta)Contrato(Cadastros()).View.CurrentObject;
            os = app.CreateObjectSpace();
            os.GetObject(c).StatusContrato = StatusContrato.Andamento;
            u = Responsavel(os);
        }

        static Usuario Responsavel(IObjectSpace os)
        {
            var u = os.CreateObject<Usuario>();
            // A random 8-hex-digit suffix gives each test its own login name in the shared
            // database; login and display name are the same.
            u.NomeLogin = u.Nome = "coletor" + Guid.NewGuid().ToString("N").Substring(0, 8);
            u.InitUsuarioDXAF();
            u.ResponsavelOS = true;
            return u;
        }

        // A planned event (1 h, 2 samples of each contract line); with a rule it is a series (Type 1) as the scheduler stores it.
        EventoPlanejamento Evento(DateTime inicio, RecurrenceInfo r = null, Usuario resp = null)
        {
            var e = os.CreateObject<EventoPlanejamento>();
            // Related objects are fetched into os so the event and its links share one object
            // space.
            e.CodPropostaAtual = os.GetObject(c.CodPropostaAtual);
            e.ResponsavelOS = resp ?? u;
            e.QtdeAmostras = 2;
            e.Itens = os.GetObject(c).ItensOBJ.ToList();
            e.StartOn = inicio;
            // Every event lasts exactly one hour. Conflict checks depend on this: events at 08:00
            // and 09:00 touch end to start.
            e.EndOn = inicio.AddHours(1);
            if (r != null)
            {
                // The rule's start is set to the event start before serializing, so the first
                // occurrence coincides with StartOn.
                r.Start = inicio;
                e.RecurrenceInfoXml = RecurrenceInfoXmlPersistenceHelper.ObjectToXml(r, DateSavingType.LocalTime);
                e.Type = (int)AppointmentType.Pattern;
            }
            return e;
        }
        /// <summary>
        /// Each date adds the WeekDays flag of its weekday, OR-ed onto an empty set: DayOfWeek
        /// Sunday is 0 giving flag 1, Monday 1 giving 2, up to Saturday 6 giving 64. For example, a
        /// Wednesday (3) and a Friday (5) give 8 | 32 = 40.
        /// </summary>
        static RecurrenceInfo Semanal(params DateTime[] dias) { return new RecurrenceInfo { Type = RecurrenceType.Weekly, WeekDays = dias.Aggregate((WeekDays)0, (w, x) => w | (WeekDays)(1 << (int)x.DayOfWeek)) }; }

        /// <summary>
        /// Text of the message window an action has just shown; the cast fails if the last window
        /// shows anything else.
        /// </summary>
        string Mensagem() { return ((UIMessageContainerObject)app.ShowViewStrategy.LastShownWindow.View.CurrentObject).Mensagem; }
        /// <summary>
        /// Searches the actions of every controller in the frame; Single throws if no action or
        /// more than one has the id.
        /// </summary>
        static SimpleAction Acao(Frame f, string id) { return (SimpleAction)f.Controllers.SelectMany(c => c.Actions).Single(a => a.Id == id); }

        // The events' root list as the application opens it (a scheduler on Win).
        Window Lista(out SchedulerListEditor editor)
        {
            Window w = app.CreateWindow(TemplateContext.View, null, true);
            w.SetView(app.CreateListView(app.CreateObjectSpace(), typeof(EventoPlanejamento), true));
            // Controls are created so the list editor builds its scheduler and storage before
            // appointments are queried.
            w.View.CreateControls();
            editor = (SchedulerListEditor)((ListView)w.View).Editor;
            return w;
        }
        // The scheduler's appointments in the period that belong to the event's planning.
        static List<Appointment> Agenda(SchedulerListEditor ed, EventoPlanejamento e, DateTime de, DateTime ate)
        {
            // Occurrences have no source object of their own, so their pattern is used. Matching
            // is on the planning key rather than on the event, so an occurrence split off as a
            // separate event still belongs to the same planning.
            return ed.StorageBase.GetAppointments(de, ate).Where(a => ((EventoPlanejamento)(a.RecurrencePattern ?? a).GetSourceObject(ed.StorageBase)).CodEventoPlanejamentoOBJ.CodEventoPlanejamentoOBJ == e.CodEventoPlanejamentoOBJ.CodEventoPlanejamentoOBJ).ToList();
        }

        // The contract opened again with its nested lists; gives the nested list of the item.
        ListPropertyEditor Aninhada(string item)
        {
            // A fresh object space per call, so the nested list shows what was saved, not this
            // test's pending changes.
            IObjectSpace os = app.CreateObjectSpace();
            Window w = Abrir(os, os.GetObject(c), "Contrato_DetailView");
            w.View.CreateControls();
            return (ListPropertyEditor)((DetailView)w.View).FindItem(item);
        }
        void Periodo(DateTime inicio, DateTime fim)
        {
            // Fills the period dialog the previous action opened and accepts it, which runs that
            // action's work.
            Window dlg = app.ShowViewStrategy.LastShownWindow;
            var p = (UIPeriodoContainerObject)dlg.View.CurrentObject;
            p.DhInicio = inicio; p.DhFim = fim;
            dlg.GetController<DialogController>().AcceptAction.DoExecute();
        }
        /// <summary>
        /// Rows of the list view shown last, cast to the row type expected.
        /// </summary>
        IList<T> Linhas<T>() { return ((ListView)app.ShowViewStrategy.LastShownWindow.View).CollectionSource.List.Cast<T>().ToList(); }

        List<UIEventosConflitos> Conflitos(EventoPlanejamento e, IObjectSpace es = null)
        {
            // A new space by default, so the event is read as saved; passing os lets an unsaved
            // event be checked.
            es = es ?? app.CreateObjectSpace();
            Window w = Abrir(es, es.GetObject(e), "EventoPlanejamento_DetailView");
            Acao(w, "saVerificarConflitosRecEdit").DoExecute();
            var v = app.ShowViewStrategy.LastShownWindow.View;
            // Null means the action showed something other than the conflict list, such as a
            // message read by Mensagem.
            return v.Id == "UIEventosConflitos_ListView" ? Linhas<UIEventosConflitos>().ToList() : null;
        }

        [Fact]
        public void J75_RegrasDoEventoPlanejado()
        {
            // Weekly series on d's weekday and on the weekday two days later.
            EventoPlanejamento serie = Evento(d, Semanal(d, d.AddDays(2)));
            os.CommitChanges();
            // Once saved, the series's code equals its own Oid.
            Assert.Equal(serie.Oid, serie.CodEventoPlanejamento);
            IObjectSpace os2 = app.CreateObjectSpace();
            var novo = os2.CreateObject<EventoPlanejamento>();
            novo.CodPropostaAtual = os2.GetObject(c.CodPropostaAtual);
            Window w = Abrir(os2, novo, "EventoPlanejamento_DetailView");
            // A new event saved without a responsible user breaks the rule rqResponsavelOS.
            Assert.Contains(Assert.Throws<DevExpress.Persistent.Validation.ValidationException>(() => Salvar(w)).Result.BrokenRules, r => r.Rule.Id == "rqResponsavelOS");
            var parte = os2.CreateObject<EventoPlanejamento>();
            parte.CodPropostaAtual = novo.CodPropostaAtual;
            // Joining the series's planning gives the new event the series's responsible user,
            // seen in Subject and Description although none was set on it.
            parte.CodEventoPlanejamentoOBJ = os2.GetObject(serie).CodEventoPlanejamentoOBJ;
            Assert.Equal(c.CodEmpresaSolicit.Identificacao + " - " + u.Nome, parte.Subject);
            Assert.Contains("Responsável OS: " + u.Nome, parte.Description);
            // Label follows whether an order is linked: 0 without one, 1 with one.
            Assert.Equal(0, parte.Label);
            var ordem = os2.CreateObject<OrdemServico>();
            ordem.CodPropostaAtual = parte.CodPropostaAtual;
            parte.CodOrdemServico = ordem;
            Assert.Equal(1, parte.Label);
            // The order's recurrence text describes the series rule: both weekdays, the 08:00 to
            // 09:00 slot, and a start date with no end.
            Assert.Equal("Todos semana " + d.DayOfWeek + " e " + d.AddDays(2).DayOfWeek + " de 08:00 até 09:00 de " + d.ToString("d") + " até não especificado", ordem.TextoRecorrencia);
            // Moving the start moves the order's execution date and keeps the one-hour duration.
            parte.StartOn = d.AddDays(3);
            Assert.Equal(d.AddDays(3), ordem.DhExecucao);
            Assert.Equal(d.AddDays(3).AddHours(1), parte.EndOn);
            // With the event linked to an order, deletion is disabled.
            w.SetView(app.CreateDetailView(os2, "EventoPlanejamento_DetailView", true, parte));
            Assert.False(w.GetController<DeleteObjectsViewController>().DeleteAction.Enabled);
        }

        [Fact]
        public void J76_ConflitoComOcorrenciaDeOutroEventoDoResponsavel()
        {
            Evento(d, Semanal(d));
            // Single event at d+14 08:30 overlaps the weekly occurrence at d+14 08:00 to 09:00 of
            // the same responsible user.
            EventoPlanejamento avulso = Evento(d.AddDays(14).AddMinutes(30));
            os.CommitChanges();
            Assert.Equal(d.AddDays(14), Conflitos(avulso).Single().StartOn);
            // The conflict detail view opens read-only.
            Assert.Equal(ViewEditMode.View, ((DetailView)Abrir(os, avulso, "EventoPlanejamento_DetailView_Conflitos").View).ViewEditMode);
        }

        [Fact]
        public void J77_CriarOSDaOcorrenciaEscolhidaEAbrirAOSDoEvento()
        {
            EventoPlanejamento serie = Evento(d, Semanal(d));
            os.CommitChanges();
            SchedulerListEditor ed;
            Window w = Lista(out ed);
            // Selects the series occurrence at d+14, the only one between d+13 and d+15.
            ed.SelectAppointments(Agenda(ed, serie, d.AddDays(13), d.AddDays(15)));
            // Order creation needs the integration setting on; the setting lasts only for the
            // using block.
            using (new AppSettings("IntegracaoUnilims", "S"))
                Acao(w, "acCriarOS").DoExecute();
            var ordem = (OrdemServico)w.View.CurrentObject;
            Assert.Equal(d.AddDays(14), ordem.DhExecucao);
            // Each of the two contract lines gets the event's 2 samples.
            Assert.Equal(new[] { 2, 2 }, ordem.ItensOBJ.Select(i => i.Qtd));
            // Reopened, the list shows that occurrence split off as a Normal appointment. Between
            // d and d+22 the series keeps occurrences at d, d+7 and d+21, three in all.
            w = Lista(out ed);
            Appointment separada = Agenda(ed, serie, d.AddDays(13), d.AddDays(15)).Single();
            Assert.Equal(AppointmentType.Normal, separada.Type);
            Assert.Equal(3, Agenda(ed, serie, d, d.AddDays(22)).Count(a => a.Type == AppointmentType.Occurrence));
            ed.SelectAppointments(new[] { separada });
            // Opening the split-off appointment opens the order created from it.
            w.GetController<ListViewProcessCurrentObjectController>().ProcessCurrentObjectAction.DoExecute();
            Assert.Equal(ordem.CodOrdemServico, ((OrdemServico)w.View.CurrentObject).CodOrdemServico);
        }

        [Fact]
        public void J78_CriarOSsEmLotePorDiaEResponsavel()
        {
            EventoPlanejamento serie = Evento(d, Semanal(d));
            // Single event at 11:00 on the same day as the series's first occurrence.
            Evento(d.AddHours(3));
            os.CommitChanges();
            ListPropertyEditor eventos = Aninhada("CodPropostaAtual.Eventos");
            Acao(eventos.Frame, "saCriarOSLote").DoExecute();
            // The period runs from d's day through d+7's day, giving three events: the occurrences
            // at d and d+7 and the 11:00 event.
            Periodo(d.Date, d.Date.AddDays(7));
            Assert.Equal(new[] { "Sucesso", "Sucesso", "Sucesso" }, Linhas<EventoPlanejamentoAppointment>().Select(a => a.DescLabel));
            // Closing the results reads the contract's events again: those the batch deleted are gone.
            app.ShowViewStrategy.LastShownWindow.GetController<DialogController>().AcceptAction.DoExecute();
            // The nested list holds exactly the event rows left in the database for this proposal.
            Assert.Equal(fixture.Scalar("select count(*) from event where codpropostaatual = " + c.CodPropostaAtual.CodPropostaAtual), (long)eventos.ListView.CollectionSource.List.Count);
            // Orders group events by day and responsible user. d's two events of 2 samples each
            // make one order with 4 per line; d+7's occurrence makes another with 2.
            Assert.Equal("4,4,2,2", fixture.Scalar("select string_agg(i.qtd::text, ',' order by o.dhexecucao, i.numitemobj) from ordemservicoitemobj i join ordemservico o on o.codordemservico = i.codordemservico where o.codpropostaatual = " + c.CodPropostaAtual.CodPropostaAtual));
            SchedulerListEditor ed;
            Lista(out ed);
            // The series's first remaining occurrence is d+14, so the ones at d and d+7 left the
            // series.
            Assert.Equal(d.AddDays(14), Agenda(ed, serie, d.Date, d.AddDays(15)).Single().Start);
            // From an order's own event list, with clients in default checked, the period is asked too.
            IObjectSpace os2 = app.CreateObjectSpace();
            Window ordem = Abrir(os2, os2.FindObject<OrdemServico>(CriteriaOperator.Parse("CodPropostaAtual = ?", c.CodPropostaAtual)), "OrdemServico_DetailView");
            ordem.View.CreateControls();
            // With defaulting clients validated, the period dialog still appears, since this
            // contract's client is not flagged.
            using (new Cfg(app.CreateObjectSpace(), "BELTATIA_VALIDARINADIMPLENTES", "S"))
                Acao(((ListPropertyEditor)((DetailView)ordem.View).FindItem("Eventos")).Frame, "saCriarOSLote").DoExecute();
            Assert.IsType<UIPeriodoContainerObject>(app.ShowViewStrategy.LastShownWindow.View.CurrentObject);
        }

        [Fact]
        public void J79_ColetaEfetuadaInverteOsSelecionados()
        {
            // a not collected, b already collected.
            EventoPlanejamento a = Evento(d), b = Evento(d.AddHours(2));
            b.ColetaEfetuada = true;
            os.CommitChanges();
            SchedulerListEditor ed;
            Window w = Lista(out ed);
            ed.SelectAppointments(Agenda(ed, a, d, d.AddHours(1)).Concat(Agenda(ed, b, d.AddHours(2), d.AddHours(3))));
            // The action flips the flag of each selected event rather than setting it, so a
            // becomes true and b false.
            Acao(w, "ColetaEfetuada").DoExecute();
            Assert.True(app.CreateObjectSpace().GetObject(a).ColetaEfetuada);
            Assert.False(app.CreateObjectSpace().GetObject(b).ColetaEfetuada);
        }

        [Fact]
        public void J80_AgendaWinLegendaEGuardaDoRotulo()
        {
            EventoPlanejamento e = Evento(d);
            os.CommitChanges();
            SchedulerListEditor ed;
            Lista(out ed);
            SchedulerControl agenda = ed.SchedulerControl;
            // Copying appointments is switched off.
            Assert.Equal(UsedAppointmentType.None, agenda.OptionsCustomization.AllowAppointmentCopy);
            // Without the integration setting there are two labels, one for an order not generated
            // and one for an order generated.
            Assert.Equal(new[] { "Ordem de serviço não gerada", "Ordem de serviço gerada" }, agenda.Storage.Appointments.Labels.Select(l => l.DisplayName));
            var menu = agenda.ShowViewsMenu().Items.Cast<SchedulerPopupMenu>().ToList();
            // Gantt day mode is hidden and the work-week mode entry is renamed.
            Assert.False(menu.Single(m => m.Id == SchedulerMenuItemId.ChangeViewGanttDayMode).Visible);
            Assert.Equal("Legenda", menu.Single(m => m.Id == SchedulerMenuItemId.ChangeViewWorkWeekMode).Caption);
            Appointment ap = Agenda(ed, e, d, d.AddHours(1)).Single();
            Assert.Equal(ap.Subject, agenda.GetAppointmentText(ap));
            // Label comes from the linked order, so setting it by hand is undone: 1 reverts to 0.
            ap.LabelId = 1;
            Assert.Equal(0, ap.LabelId);
            // Moving the appointment writes the new start back to the event.
            ap.Start = d.AddHours(2);
            Assert.Equal(d.AddHours(2), ((EventoPlanejamento)ap.GetSourceObject(agenda.Storage)).StartOn);
            // With the integration on, the scheduler has six labels.
            using (new AppSettings("IntegracaoUnilims", "S"))
                Lista(out ed);
            Assert.Equal(6, ed.SchedulerControl.Storage.Appointments.Labels.Count);
        }

        [Fact]
        public void J81_EventosDaPropostaNoPeriodo()
        {
            Evento(d, Semanal(d));
            os.CommitChanges();
            ListPropertyEditor grade = Aninhada("InfoEventos.Lista");
            var grid = (DevExpress.XtraGrid.Views.Grid.GridView)((DevExpress.XtraGrid.GridControl)grade.ListView.Editor.Control).DefaultView;
            // The caption is shown until a period is picked, then hidden.
            Assert.True(grid.OptionsView.ShowViewCaption);
            Acao(grade.Frame, "saEventosGrid_SelecionarPeriodo").DoExecute();
            Periodo(d.Date, d.Date.AddMonths(2));
            Assert.False(grid.OptionsView.ShowViewCaption);
            var datas = grade.ListView.CollectionSource.List.Cast<EventoPlanejamentoAppointment>().Select(a => a.DhEvento);
            // Weekly from d for two months gives d, d+7 and so on up to d+56, nine dates, since
            // two months span 59 to 62 days.
            Assert.Equal(Enumerable.Range(0, 9).Select(k => d.AddDays(7 * k)), datas);
        }

        [Fact]
        public void J82_SubVisoesDoPlanejamentoSemBarraDeAcoes()
        {
            EventoPlanejamento e = Evento(d);
            Func<Frame, bool> barra = f => ((FrameTemplate)f.Template).ToolbarVisible;
            Window w = Abrir(os, e.CodEventoPlanejamentoOBJ, "EventoPlanejamentoOBJ_DetailView");
            w.View.CreateControls();
            Assert.False(barra(w));
            Assert.False(barra(((ListPropertyEditor)((DetailView)w.View).FindItem("ItensOBJ")).Frame));
            w = Abrir(os, e, "EventoPlanejamento_DetailView");
            w.View.CreateControls();
            Assert.True(barra(w));
            Assert.False(barra(((ListPropertyEditor)((DetailView)w.View).FindItem("CodOrdemServico.ItensOBJ")).Frame));
        }

        [Fact]
        public void Conflitos_SoDoResponsavelComHorariosQueSeTocam()
        {
            // a runs 08:00 to 09:00 and b 09:00 to 10:00, so they touch; livre stands alone on d+3
            // at 12:00.
            EventoPlanejamento a = Evento(d), b = Evento(d.AddHours(1)), livre = Evento(d.AddDays(3).AddHours(4));
            // Overlaps both a and b but belongs to another responsible user, so it never counts.
            Evento(d.AddMinutes(30), null, Responsavel(os));
            os.CommitChanges();
            // Touching end to start counts: b conflicts only with a.
            Assert.Equal(a.Oid, Conflitos(b).Single().CodEventoPlanejamento.Oid);
            Assert.Null(Conflitos(livre));
            Assert.Equal("Nenhum conflito detectado", Mensagem());
            // Unsaved event without a responsible user, checked in os because it exists only
            // there.
            var sem = os.CreateObject<EventoPlanejamento>();
            Assert.Null(Conflitos(sem, os));
            Assert.Equal("É necessário selecionar o responsavél", Mensagem());
        }

        [Fact]
        public void ListaEventos_RecorrenciasExcecaoFimDoDiaESomentePlanejamento()
        {
            // Every two days, ending d+6: d, d+2, d+4 and d+6.
            Evento(d, new RecurrenceInfo { Type = RecurrenceType.Daily, Periodicity = 2, Range = RecurrenceRange.EndByDate, End = d.AddDays(6) });
            // Day 10 of the month at 10:00, two occurrences.
            Evento(d.AddHours(2), new RecurrenceInfo { Type = RecurrenceType.Monthly, DayNumber = 10, Range = RecurrenceRange.OccurrenceCount, OccurrenceCount = 2 });
            EventoPlanejamento semanal = Evento(d.AddHours(4), Semanal(d));
            var excecao = Evento(d.AddDays(7).AddHours(4));
            // Deleted-occurrence exception of the weekly series, referring to it by the rule's Id.
            // Index 1 removes its second occurrence, at d+7 12:00.
            excecao.RecurrenceInfoXml = "<RecurrenceInfo Id=\"" + RecurrenceInfoXmlPersistenceHelper.ObjectFromXml(semanal.RecurrenceInfoXml, DateSavingType.LocalTime).Id + "\" Index=\"1\" />";
            excecao.Type = (int)AppointmentType.DeletedOccurrence;
            var ordem = os.CreateObject<OrdemServico>();
            ordem.CodPropostaAtual = os.GetObject(c.CodPropostaAtual);
            // Event with an order at d+21 14:00, dropped later by the planning-only filter.
            Evento(d.AddDays(21).AddHours(6)).CodOrdemServico = ordem;
            os.CommitChanges();
            // The filter ends at d+21 midnight, yet occurrences later that day are listed, so the
            // end covers its whole day.
            var lista = new ListaEventos((XPObjectSpace)app.CreateObjectSpace()) { CodPropostaAtual = c.CodPropostaAtual, FiltroInicio = d.Date, FiltroFim = d.Date.AddDays(21) };
            lista.FiltrarEventos(null);
            DateTime dia10 = new DateTime(d.Year, d.Month, 10, 10, 0, 0);
            // If day 10 of this month at 10:00 is before d, the first monthly occurrence falls
            // next month. Only those before the day after the filter end are expected.
            if (dia10 < d) dia10 = dia10.AddMonths(1);
            var esperado = new List<DateTime> { d, d.AddDays(2), d.AddDays(4), d.AddDays(6), d.AddHours(4), d.AddDays(14).AddHours(4), d.AddDays(21).AddHours(4), d.AddDays(21).AddHours(6) };
            esperado.AddRange(new[] { dia10, dia10.AddMonths(1) }.Where(x => x < d.Date.AddDays(22)));
            Assert.Equal(esperado.OrderBy(x => x), lista.Lista.Select(a => a.DhEvento));
            // The occurrence on d+14 is traced back to the weekly series.
            Assert.Equal(semanal.Oid, lista.Lista.Single(a => a.DhEvento == d.AddDays(14).AddHours(4)).CodEventoPlanejamento.Oid);
            lista.FiltroSomentePlanejamento = true;
            lista.FiltrarEventos(null);
            Assert.DoesNotContain(d.AddDays(21).AddHours(6), lista.Lista.Select(a => a.DhEvento));
        }

        [Fact]
        public void CriacaoDeOS_IntegracaoSituacaoDoContratoInadimplenciaESaldo()
        {
            // Daily series with no end.
            EventoPlanejamento diario = Evento(d, new RecurrenceInfo { Type = RecurrenceType.Daily });
            // Contract set back to open, and the billing client flagged as defaulting.
            os.GetObject(c).StatusContrato = StatusContrato.Aberto;
            os.GetObject(c).CodEmpresaFat.ClienteInadimplente = true;
            os.CommitChanges();
            SchedulerListEditor ed;
            Window w = Lista(out ed);
            ed.SelectAppointments(Agenda(ed, diario, d, d.AddHours(1)));
            Acao(w, "acCriarOS").DoExecute();
            // Without the integration setting, this check fails first.
            Assert.Equal("Aplicativo não está integrado com o UNILIMS", Mensagem());
            ed.SelectAppointments(Agenda(ed, diario, d, d.AddHours(1)));
            using (new AppSettings("IntegracaoUnilims", "S"))
                Acao(w, "acCriarOS").DoExecute();
            // With the integration on, the contract status check comes next.
            Assert.Equal("A OS só pode ser criada para um contrato em andamento ou liberado.", Mensagem());
            using (new Cfg(app.CreateObjectSpace(), "BELTATIA_VALIDARINADIMPLENTES", "S"))
                Acao(Aninhada("CodPropostaAtual.Eventos").Frame, "saCriarOSLote").DoExecute();
            // The batch from the contract's events, with validation on, stops at the defaulting
            // client.
            Assert.Equal("O cliente está inadimplente: ação não permitida.", Mensagem());
            Acao(Aninhada("CodPropostaAtual.Eventos").Frame, "saCriarOSLote").DoExecute();
            // From d.Date through d.Date+6 there are seven daily occurrences.
            Periodo(d.Date, d.Date.AddDays(6));
            IList<UIEventosSemSaldo> falta = Linhas<UIEventosSemSaldo>();
            // 7 occurrences × 2 samples = 14 needed for each contract line, reported as lacking
            // balance.
            Assert.Equal(new[] { 14, 14 }, falta.Select(f => f.QtdNecessaria));
            Assert.Equal(7, falta[0].NumItemOBJ.PlanejamentosSemSaldo.Count);
            // No order is created in this run.
            Assert.Equal(0L, fixture.Scalar("select count(*) from ordemservico where codpropostaatual = " + c.CodPropostaAtual.CodPropostaAtual));
        }
    }
}
