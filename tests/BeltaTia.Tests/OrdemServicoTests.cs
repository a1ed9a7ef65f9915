/*
 * Drives service orders made from contracts, through both the user interface and the object model.
 * It covers line balances, billing and status of orders and samples, contract status
 * recalculation, planning, and creating orders or adding items within the balance. It also covers
 * billing actions, opening an order by number, and date-window filters on Win and Web lists. All
 * tests share one application logged on once and held in a static field. Each test builds its own
 * contract, so balances depend only on that contract. Ordem builds orders directly in an object
 * space, while CriarOS and Sel go through list actions, and Ultima reads the window where dialogs
 * and messages land.
 */
using System;
using System.Linq;
using BeltaTia.Module;
using BeltaTia.Module.Win;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Web.Templates;
using DevExpress.ExpressApp.Xpo;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class OrdemServicoTests : PropostaBase
    {
        public OrdemServicoTests(AppFixture fixture) : base(fixture) { }
        /// <summary>
        /// Static so the first test to read App logs on and later tests reuse that application. The
        /// static helpers read windows from it, so App must have been read before they run.
        /// </summary>
        static XafApplication logado;
        /// <summary>
        /// Seed for sample numbers, which Ordem increments once per sample: Year·10^11 +
        /// 50,000,000,000 + (Ticks % 1,000,000)·10. For a tick remainder of 123456 the seed is
        /// Year·10^11 + 50,001,234,560.
        /// </summary>
        static decimal amostra = DateTime.Now.Year * 100000000000m + 50000000000m + DateTime.Now.Ticks % 1000000 * 10;
        /// <summary>
        /// The number a sample shows is the last eight digits of amostra, a slash and the year.
        /// Year·10^11 and 50,000,000,000 are multiples of 10^8, so they vanish. With the seed
        /// above, after one sample this gives 1234561/year.
        /// </summary>
        static string NumAmostra { get { return amostra % 100000000 + "/" + DateTime.Now.Year; } }

        // One start with a salesman logged on serves all these tests.
        XafApplication App { get { if (logado == null) { Logon(true); logado = app; } return app = logado; } }

        // A contract of two lines of 10 units: 0 a generic product, 1 a package.
        Window Contrato10()
        {
            // Cadastros supplies the contract's keys. Slot 5 is replaced by a new fixed-price
            // package whose unique name keeps every test's package apart. The package is committed
            // first so its key exists when Contrato reads it.
            XafApplication app = App;
            int[] k = Cadastros();
            IObjectSpace os = app.CreateObjectSpace();
            var p = os.CreateObject<OBJComercialPacote>(); p.Nome = "Pacote " + Guid.NewGuid().ToString("N"); p.PrecoFixo = 80;
            os.CommitChanges();
            k[5] = p.CodObjComercial;
            return Contrato(k);
        }

        /// <summary>
        /// Hides the base's Lista and returns the nested frame of a list property editor, whose
        /// actions act on that list's selection.
        /// </summary>
        static new Frame Lista(Window w, string item) { return ((ListPropertyEditor)((DetailView)w.View).FindItem(item)).Frame; }
        /// <summary>
        /// Lines sorted by the proposal item's order, so index 0 and index 1 are always the
        /// contract's first and second line.
        /// </summary>
        static object[] Linhas(Frame f) { return ((ListView)f.View).CollectionSource.List.Cast<ItemOBJ>().OrderBy(i => i.CodItemProposta.OrdemItemProposta).ToArray(); }
        /// <summary>
        /// Selects the given objects in the frame's list editor and returns the one action with
        /// that id among all the frame's controllers. Single throws if no action, or more than one,
        /// has the id.
        /// </summary>
        static T Sel<T>(Frame f, string id, params object[] selecao) where T : ActionBase
        {
            ((ListView)f.View).Editor.SetSelection(selecao);
            return (T)f.Controllers.SelectMany(c => c.Actions).Single(a => a.Id == id);
        }
        /// <summary>
        /// The current user taken into the given object space, so it can be assigned to objects of
        /// that space.
        /// </summary>
        static Usuario Eu(IObjectSpace os) { return os.GetObject((Usuario)SecuritySystem.CurrentUser); }
        static Window Ultima { get { return logado.ShowViewStrategy.LastShownWindow; } }
        /// <summary>
        /// Reads the text of the last message window. It is used where an action refuses with a
        /// message instead of throwing.
        /// </summary>
        static string Mensagem() { return ((UIMessageContainerObject)Ultima.View.CurrentObject).Mensagem; }
        /// <summary>
        /// Creates a view window directly and sets the view on it, which activates that window's
        /// controllers without the show strategy.
        /// </summary>
        static Window Mostrar(View v) { Window w = logado.CreateWindow(TemplateContext.View, null, false); w.SetView(v); return w; }

        // "Criar OS" on the contract's line: the new order's window, its responsible set.
        static Window CriarOS(Window contrato, int linha, int qtd)
        {
            // The action's parameter is the quantity. The order window it opens becomes the last
            // shown window and is returned unsaved; callers save it with Salvar.
            Frame f = Lista(contrato, "ItensOBJ");
            Sel<ParametrizedAction>(f, "paCriarOS", Linhas(f)[linha]).DoExecute(qtd);
            ((OrdemServico)Ultima.View.CurrentObject).ResponsavelOS = Eu(Ultima.View.ObjectSpace);
            return Ultima;
        }

        // An order of the contract's line in os; with a status, a sample on its first execution.
        static OrdemServico Ordem(IObjectSpace os, Window contrato, int linha, int qtd, string statusAmostra = null)
        {
            var o = os.CreateObject<OrdemServico>();
            // The order takes the contract's current proposal and one line pointing at the chosen
            // contract line, both fetched into os.
            o.CodPropostaAtual = os.GetObject(((Proposta)contrato.View.CurrentObject).CodPropostaAtual);
            o.ResponsavelOS = Eu(os);
            var l = os.CreateObject<OrdemServicoItemOBJ>();
            l.NumItemOBJ = os.GetObject(((ItemOBJ)Linhas(Lista(contrato, "ItensOBJ"))[linha]).NumItemOBJ);
            o.ItensOBJ.Add(l);
            if (statusAmostra != null)
            {
                // ++amostra gives each sample a new number from the shared seed.
                // OrdemServicoAmostra links the sample to the order, and the execution links it to
                // the line.
                var a = os.CreateObject<Amostra>(); a.AMOSTRA = ++amostra; a.STATUSAMO = statusAmostra;
                var oa = os.CreateObject<OrdemServicoAmostra>(); oa.CodOrdemServico = o; oa.Amostra = a;
                var e = os.CreateObject<OsItemOBJExecAmostra>(); e.Amostra = a;
                l.OsItemOBJExecs.Add(e);
            }
            // The quantity is set after the sample's execution is added, so that execution is
            // among the operations the quantity covers.
            l.Qtd = qtd;
            return o;
        }

        [Fact]
        public void J63_SaldoFaturamentoStatusENumeroDaAmostra()
        {
            Window c = Contrato10();
            IObjectSpace os = logado.CreateObjectSpace();
            OrdemServico o = Ordem(os, c, 0, 7, "A"), p = Ordem(os, c, 1, 2);
            os.CommitChanges();
            OrdemServicoItemOBJ l = o.ItensOBJ[0], lp = p.ItensOBJ[0];
            ItemOBJAtual item = l.NumItemOBJ;
            Assert.Equal(4, item.Saldo);
            var e = l.OsItemOBJExecs.OrderBy(x => x.NumOperacao).ToList();
            // The sample's operation describes itself by the sample number, with the status shown
            // in words.
            Assert.Equal("Amostra: " + NumAmostra + " (Não coletada)", e[0].Descricao);
            foreach (var x in e.Take(4)) x.Executado = true;
            foreach (var x in e.Take(3)) x.Faturado = true;
            item.CodItemOBJContrato.ValorUnitarioDesconto = 100m; lp.NumItemOBJ.CodItemOBJContrato.ValorUnitarioDesconto = 80m;
            // Three operations are billed, and 4 executed − 3 billed leaves 1 executed but not
            // billed. The line's 8 units still to bill at the unit price of 100 give 800.
            Assert.Equal(new object[] { 3, 8, 1, 800m }, new object[] { item.QtdFaturado, item.QtdAFaturar, item.QtdExecutadoNaoFaturado, item.ValorAFaturar });
            Assert.Equal(800m + 10 * 80m, o.CodPropostaAtual.CodPropostaContrato.ValorAFaturar);
            Assert.Equal(StatusOrdemServico.Faturada, e[0].AsOsItemOBJExecAmostra.Amostra.StatusOS);
            // A second operation of the sample, not executed yet: the sample is still being executed.
            var e2 = os.CreateObject<OsItemOBJExecAmostra>(); e2.Amostra = e[0].AsOsItemOBJExecAmostra.Amostra;
            l.OsItemOBJExecs.Add(e2);
            Assert.Equal(StatusOrdemServico.Executando, e2.Amostra.StatusOS);
            // Although its sample is billed, the order itself stays Pendente.
            Assert.Equal(StatusOrdemServico.Pendente, o.Status);
            lp.OsItemOBJExecs[0].Executado = true;
            Assert.Equal(StatusOrdemServico.Executando, lp.Status);
            lp.OsItemOBJExecs[1].Executado = true;
            Assert.Equal(StatusOrdemServico.Executada, p.Status);
            foreach (var x in lp.OsItemOBJExecs) x.Faturado = true;
            Assert.Equal(StatusOrdemServico.Faturada, lp.Status);
            Assert.Equal(StatusOrdemServico.Faturada, p.Status);
            Assert.True(p.todosFaturados);
        }

        [Fact]
        public void J64_AtualizarStatusDoContratoPelasOrdens()
        {
            // Two contracts, so one can finish while the other stays open.
            Window c = Contrato10(), c2 = Contrato10();
            IObjectSpace os = logado.CreateObjectSpace();
            // The first contract's order: nothing executed on its first line, its second line executed and not billed.
            OrdemServico o = Ordem(os, c, 0, 1);
            var l = os.CreateObject<OrdemServicoItemOBJ>();
            l.NumItemOBJ = os.GetObject(((ItemOBJ)Linhas(Lista(c, "ItensOBJ"))[1]).NumItemOBJ);
            o.ItensOBJ.Add(l);
            l.Qtd = 1;
            l.OsItemOBJExecs[0].Executado = true;
            // The second contract's order executed and billed.
            OsItemOBJExec feita = Ordem(os, c2, 0, 1).ItensOBJ[0].OsItemOBJExecs[0];
            feita.Executado = feita.Faturado = true;
            os.CommitChanges();
            // Both contracts picked in a new contract list, their statuses recomputed there and stored.
            Func<StatusContrato[]> atualizar = () =>
            {
                // Each check opens a new list on a fresh object space and runs the action on the
                // two contracts found in it. The statuses are read back from another fresh space,
                // so they must have been stored.
                Window w = Mostrar(logado.CreateListView("Contrato_ListView", new CollectionSource(logado.CreateObjectSpace(), typeof(Proposta)), true));
                var ps = new[] { c, c2 }.Select(x => ((ListView)w.View).CollectionSource.List.Cast<Proposta>().Single(p => p.CodProposta == ((Proposta)x.View.CurrentObject).CodProposta)).ToArray();
                Sel<SimpleAction>(w, "paAtualizarStatus", ps).DoExecute();
                IObjectSpace lido = logado.CreateObjectSpace();
                return ps.Select(p => lido.GetObject(p).StatusContrato).ToArray();
            };
            // c stays Aberto while c2, fully executed and billed, is Finalizado.
            Assert.Equal(new[] { StatusContrato.Aberto, StatusContrato.Finalizado }, atualizar());
            // An order with samples puts the first in progress; billing the line finishes it.
            Ordem(os, c, 0, 1, "A");
            os.CommitChanges();
            Assert.Equal(new[] { StatusContrato.Andamento, StatusContrato.Finalizado }, atualizar());
            // The operation belongs to os, so billing it and committing is enough to finish c.
            l.OsItemOBJExecs[0].Faturado = true;
            os.CommitChanges();
            Assert.Equal(new[] { StatusContrato.Finalizado, StatusContrato.Finalizado }, atualizar());
        }

        [Fact]
        public void J65_PlanejarOSDosItensEFiltroPorItem()
        {
            IObjectSpace os = App.CreateObjectSpace();
            // Keys 4 and 5 become two new analyses, so both contract lines are analyses.
            int[] k = Cadastros();
            OBJComercialAnalise[] a = new[] { "Chumbo", "Cadmio" }.Select(n =>
            {
                var an = os.CreateObject<ANALISE>(); an.DESCANALI = n + " " + Guid.NewGuid().ToString("N");
                var p = os.CreateObject<OBJComercialAnalise>(); p.Analise = an; return p;
            }).ToArray();
            os.CommitChanges();
            k[4] = a[0].CodObjComercial; k[5] = a[1].CodObjComercial;
            Window c = Contrato(k);
            Frame f = Lista(c, "ItensOBJ");
            // The item list's filter choices are an empty entry, then one criterion per line on
            // its proposal item key, in line order.
            Assert.Equal(new[] { "" }.Concat(Linhas(f).Select(i => "CodItemProposta.CodItemProposta = " + ((ItemOBJ)i).CodItemProposta.CodItemProposta)),
                f.GetController<FilterController>().SetFilterAction.Items.Select(i => i.Data));
            // Planning both lines for 3 samples opens a dialog. Accepting it stores one event on
            // the contract's current proposal, carrying both items and both lines' analyses.
            Sel<ParametrizedAction>(f, "paPlanejarAmostras", Linhas(f)).DoExecute(3);
            Window pw = Ultima;
            ((EventoPlanejamento)pw.View.CurrentObject).ResponsavelOS = Eu(pw.View.ObjectSpace);
            pw.GetController<DialogController>().AcceptAction.DoExecute();
            EventoPlanejamento ev = logado.CreateObjectSpace().GetObject(((Proposta)c.View.CurrentObject).CodPropostaAtual).Eventos.Single();
            Assert.Equal(3, ev.QtdeAmostras);
            Assert.Equal(2, ev.Itens.Count);
            Assert.Equal(a.Select(x => x.Analise.DESCANALI).OrderBy(d => d), ev.Analises.Select(x => x.Analise.DESCANALI).OrderBy(d => d));
        }

        [Fact]
        public void J66_CriarOSDosItensDoContratoMenosParaInadimplente()
        {
            // After a 7-unit order, 3 of the first line's 10 units remain.
            Window c = Contrato10();
            Window w = CriarOS(c, 0, 7);
            Assert.Equal("OrdemServico_DetailView", w.View.Id);
            Salvar(w);
            Assert.Equal(7, ((OrdemServico)w.View.CurrentObject).ItensOBJ.Single().Qtd);
            Assert.Equal(3, ((ItemOBJ)Linhas(Lista(c, "ItensOBJ"))[0]).NumItemOBJ.Saldo);
            IObjectSpace os = logado.CreateObjectSpace();
            // The billing company is marked in default and the contract's space is refreshed so
            // its window sees the change. With BELTATIA_VALIDARINADIMPLENTES on, Criar OS then
            // refuses with a message instead of opening an order.
            os.GetObject(((Proposta)c.View.CurrentObject).CodEmpresaFat).ClienteInadimplente = true;
            os.CommitChanges();
            c.View.ObjectSpace.Refresh();
            using (new Cfg(logado.CreateObjectSpace(), "BELTATIA_VALIDARINADIMPLENTES", "S"))
            {
                Frame f = Lista(c, "ItensOBJ");
                Sel<ParametrizedAction>(f, "paCriarOS", Linhas(f)[1]).DoExecute(1);
                Assert.Equal("O cliente está inadimplente: ação não permitida.", Mensagem());
            }
        }

        [Fact]
        public void J67_NumeroAndamentoEventoExecucoesESaldo()
        {
            // Orders are numbered per year. Saving the first one starts the contract, creates
            // operations numbered 1 to 7, and creates one event whose sample count is the
            // quantity.
            Window c = Contrato10();
            Window w1 = CriarOS(c, 0, 7);
            Salvar(w1);
            var o = (OrdemServico)w1.View.CurrentObject;
            Assert.Equal(o.NumOrdemServico + "/" + DateTime.Now.Year, o.NumeroOrdemServico);
            Assert.Equal(StatusContrato.Andamento, o.CodPropostaAtual.CodPropostaContrato.StatusContrato);
            Assert.Equal(Enumerable.Range(1, 7), o.ItensOBJ[0].OsItemOBJExecs.Select(e => e.NumOperacao).OrderBy(n => n));
            Assert.Equal(7, logado.CreateObjectSpace().GetObject(o).Eventos.Single().QtdeAmostras);
            // Moving the execution date two days moves the event with it: it starts at the new
            // date and ends an hour later.
            o.DhExecucao = o.DhExecucao.AddDays(2);
            Salvar(w1);
            EventoPlanejamento ev = logado.CreateObjectSpace().GetObject(o).Eventos.Single();
            Assert.Equal(new[] { o.DhExecucao, o.DhExecucao.AddHours(1) }, new[] { ev.StartOn, ev.EndOn });
            // Only 3 units remain, so 5 is refused with a balance message and 3 is accepted. The
            // accepted order is numbered one after the first.
            Window w2 = CriarOS(c, 0, 5);
            Assert.Contains("Não existe saldo", Assert.ThrowsAny<Exception>(() => Salvar(w2)).Message);
            ((OrdemServico)w2.View.CurrentObject).ItensOBJ[0].Qtd = 3;
            Salvar(w2);
            Assert.Equal(o.NumOrdemServico + 1, ((OrdemServico)w2.View.CurrentObject).NumOrdemServico);
            // A refresh lets an order refused for its balance go: the form shows a new order, which its rules refuse.
            Window w3 = CriarOS(c, 0, 1);
            Assert.Contains("Não existe saldo", Assert.ThrowsAny<Exception>(() => Salvar(w3)).Message);
            w3.GetController<RefreshController>().RefreshAction.DoExecute();
            var nova = (OrdemServico)w3.View.CurrentObject;
            Assert.Empty(nova.ItensOBJ);
            nova.ResponsavelOS = Eu(w3.View.ObjectSpace);
            Assert.ThrowsAny<DevExpress.Persistent.Validation.ValidationException>(() => Salvar(w3));
        }

        [Fact]
        public void QuantidadeDaLinhaExecucoesEAmostrasGeradas()
        {
            // A 5-unit line with a status C sample, whose operation 4 gets a description so that
            // it counts as filled.
            Window c = Contrato10();
            IObjectSpace os = logado.CreateObjectSpace();
            OrdemServico o = Ordem(os, c, 0, 5, "C");
            os.CommitChanges();
            OrdemServicoItemOBJ l = o.ItensOBJ[0];
            l.OsItemOBJExecs.Single(e => e.NumOperacao == 4).Descricao = "feita";
            // Lowering to 3 drops unfilled operations but keeps the filled operation 4. That
            // leaves the sample's operation, an empty one and the filled one.
            l.Qtd = 3;
            Assert.Equal(new[] { "Amostra: " + NumAmostra, null, "feita" }, l.OsItemOBJExecs.OrderBy(e => e.NumOperacao).Select(e => e.Descricao));
            // Of the three operations only the empty one can go. Asking for 1 removes it and
            // throws; with both remaining operations filled, asking for 0 removes nothing.
            Assert.Equal("Foi possível diminuir apenas 1 Qtd, as operações restantes estão preenchidas.", Assert.ThrowsAny<Exception>(() => l.Qtd = 1).Message);
            Assert.Equal("Impossível diminuir a Qtd, todas operações estão preenchidas.", Assert.ThrowsAny<Exception>(() => l.Qtd = 0).Message);
            Assert.ThrowsAny<Exception>(() => l.Qtd = -1);
            // A refused reduction leaves the quantity of the operations kept; a new line takes its quantity before its item.
            Assert.Equal(new[] { 2, 2 }, new[] { l.Qtd, l.OsItemOBJExecs.Count });
            Assert.Single(new OrdemServicoItemOBJ(((XPObjectSpace)os).Session) { Qtd = 1 }.OsItemOBJExecs);
            // Rollback undoes the quantity changes. The line with a generated sample still can't
            // be deleted, and the order's Delete action is disabled.
            os.Rollback();
            Assert.Equal("Existem amostras geradas: ação não permitida.", Assert.ThrowsAny<Exception>(() => os.Delete(l)).Message);
            Assert.False(Abrir(os, o, "OrdemServico_DetailView").GetController<DeleteObjectsViewController>().DeleteAction.Enabled);
        }

        [Fact]
        public void J68_AdicionarItensEQuantidadesSoDentroDoSaldo()
        {
            Window c = Contrato10();
            IObjectSpace os = logado.CreateObjectSpace();
            OrdemServico o = Ordem(os, c, 0, 9);
            os.CommitChanges();
            Frame f = Lista(Abrir(os, o, "OrdemServico_DetailView"), "ItensOBJ");
            // "Adicionar Itens": both contract lines picked in the lookup, one unit each.
            Action adicionar = () =>
            {
                Sel<SimpleAction>(f, "saOrdemServico_AdicionarItens").DoExecute();
                Window lw = Ultima;
                ((ListView)lw.View).Editor.SetSelection(Linhas(lw));
                lw.GetController<DialogController>().AcceptAction.DoExecute();
            };
            adicionar();
            Assert.Equal(new[] { 10, 1 }, o.ItensOBJ.Select(l => l.Qtd));
            Assert.Contains("Não existe saldo para Coleta", Assert.ThrowsAny<Exception>(adicionar).Message);
            Sel<ParametrizedAction>(f, "paAdicionarQTD", o.ItensOBJ[1]).DoExecute(2);
            Assert.Equal(3, logado.CreateObjectSpace().GetObject(o).ItensOBJ[1].Qtd);
            // The Win lookup adds a quantity at once, one when its box is left empty.
            Sel<SimpleAction>(f, "saOrdemServico_AdicionarItens").DoExecute();
            Window lw2 = Ultima;
            Sel<ParametrizedAction>(lw2, "paAdicionarItensOS", Linhas(lw2)[1]).DoExecute(6);
            Sel<ParametrizedAction>(lw2, "paAdicionarItensOS", Linhas(lw2)[1]).DoExecute(null);
            Assert.Equal(new[] { 10, 10 }, o.ItensOBJ.Select(l => l.Qtd));
            Assert.Contains("Não existe saldo", Assert.ThrowsAny<Exception>(() => Sel<ParametrizedAction>(lw2, "paAdicionarItensOS", Linhas(lw2)[1]).DoExecute(1)).Message);
            // Once every operation is billed, adding quantity is refused with a message, and a
            // reopened order disables Adicionar Itens.
            foreach (var e in o.ItensOBJ.SelectMany(l => l.OsItemOBJExecs)) e.Faturado = true;
            os.CommitChanges();
            Sel<ParametrizedAction>(f, "paAdicionarQTD", o.ItensOBJ[0]).DoExecute(1);
            Assert.Equal("Não é possível adicionar a itens de OS já faturados.", Mensagem());
            var add = Sel<SimpleAction>(Lista(Abrir(logado.CreateObjectSpace(), o, "OrdemServico_DetailView"), "ItensOBJ"), "saOrdemServico_AdicionarItens");
            Assert.False(add.Enabled);
        }

        [Fact]
        public void J69_J70_FaturarNaoFaturarEExecutarGenericos()
        {
            Window c = Contrato10();
            IObjectSpace os = logado.CreateObjectSpace();
            OrdemServico o = Ordem(os, c, 0, 3), p = Ordem(os, c, 1, 2);
            os.CommitChanges();
            var faturar = Sel<SimpleAction>(Lista(Abrir(os, o, "OrdemServico_DetailView"), "ItensOBJ"), "saFaturarItensOS", o.ItensOBJ[0]);
            Assert.True(faturar.Available);
            faturar.DoExecute();
            // Renders each operation of o's line in order: E if executed, then F with the billing
            // day's offset from today, or - when not billed. So F0 means billed today.
            Func<string> estado = () => string.Join(",", logado.CreateObjectSpace().GetObject(o).ItensOBJ[0].OsItemOBJExecs.OrderBy(e => e.NumOperacao)
                .Select(e => (e.Executado ? "E" : "") + (e.Faturado ? "F" + e.DhFaturado.Date.Subtract(DateTime.Today).Days : "-")));
            Assert.Equal("F0,F0,F0", estado());
            Frame f = Lista(Abrir(os, o.ItensOBJ[0], "OrdemServicoItemOBJ_DetailView"), "OsItemOBJExecs");
            var e3 = o.ItensOBJ[0].OsItemOBJExecs.OrderBy(e => e.NumOperacao).ToArray();
            // Unbilling operations 2 and 3, executing 1 and 2, and billing 3 again gives EF0, E-,
            // F0.
            Sel<SimpleAction>(f, "saNaoFaturaSelecionados", e3[1], e3[2]).DoExecute();
            var executar = Sel<SimpleAction>(f, "saExecutaGenerico", e3[0], e3[1]);
            Assert.True(executar.Available);
            executar.DoExecute();
            Sel<SimpleAction>(f, "saFaturaSelecionados", e3[2]).DoExecute();
            Assert.Equal("EF0,E-,F0", estado());
            Frame fp = Lista(Abrir(os, p.ItensOBJ[0], "OrdemServicoItemOBJ_DetailView"), "OsItemOBJExecs");
            // Generic execution is not available on the package line's operations.
            Assert.False(Sel<SimpleAction>(fp, "saExecutaGenerico", p.ItensOBJ[0].OsItemOBJExecs[0]).Available);
        }

        [Fact]
        public void J71_AbrirOrdemPorNumeroOuNumeroEAno()
        {
            Window c = Contrato10();
            IObjectSpace os = logado.CreateObjectSpace();
            OrdemServico o = Ordem(os, c, 0, 1);
            os.CommitChanges();
            Window main = logado.ShowViewStrategy.ShowStartupWindow();
            var abrir = (ParametrizedAction)main.GetController<VC_ActionsGerais_Win>().Actions["paAbrirOrdemServico"];
            // The number/year form is accepted with spaces around the parts and opens the order in
            // the main window.
            abrir.DoExecute(" " + o.NumOrdemServico + " / " + o.AnoOrdemServico);
            Assert.Equal(o.CodOrdemServico, ((OrdemServico)main.View.CurrentObject).CodOrdemServico);
            // The view is cleared so the next check proves that a number alone opens the order's
            // detail view again.
            main.SetView(null);
            abrir.DoExecute(o.NumOrdemServico.ToString());
            Assert.Equal("OrdemServico_DetailView", main.View.Id);
            // The right number with the wrong year finds nothing and reports it in a message.
            abrir.DoExecute(o.NumOrdemServico + "/" + (o.AnoOrdemServico - 1));
            Assert.Equal("Ordem de servico não encontrata", Mensagem());
        }

        // Picks the period 01/01/2001..01/02/2001 in the period dialog of the window's action.
        static void Periodo(Window w, Type controller, string acao)
        {
            ((SimpleAction)w.GetController(controller).Actions[acao]).DoExecute();
            // The action must open the period dialog. The dates are accepted as given, so callers
            // check them in captions and criteria.
            Assert.Equal("Selecione o período", Ultima.View.Caption);
            var periodo = (UIPeriodoContainerObject)Ultima.View.CurrentObject;
            periodo.DhInicio = new DateTime(2001, 1, 1); periodo.DhFim = new DateTime(2001, 2, 1);
            Ultima.GetController<DialogController>().AcceptAction.DoExecute();
        }

        [Fact]
        public void J72_ListaDeOrdensNaJanelaDeDatasComLegenda()
        {
            // Opens the filtered list directly, so the grid caption shows its default window of
            // one month either side of today.
            Window w = Mostrar(App.CreateListView("OrdemServico_ListView_Filtro", new CollectionSource(logado.CreateObjectSpace(), typeof(OrdemServico)), true));
            var grid = (DevExpress.XtraGrid.GridControl)((ListView)w.View).Editor.Control;
            Assert.Equal("Fitrando Ordens de serviço com Data de Execução entre " + DateTime.Today.AddMonths(-1).ToString("dd/MM/yyyy") + " e "
                + DateTime.Today.AddMonths(1).ToString("dd/MM/yyyy") + " para modificar clique em \"Selecionar periodo\"", grid.DefaultView.ViewCaption);
            Periodo(w, typeof(VC_OrdemServico_ListView_Filtro), "saOrdemServico_SelecionarPeriodo");
            Assert.Contains("entre 01/01/2001 e 01/02/2001", grid.DefaultView.ViewCaption);
            // The Win list keeps the chosen end date as given, with no end-of-day time added.
            Assert.Equal("[DhExecucao] Between(#2001-01-01#, #2001-02-01#)", ((ListView)w.View).CollectionSource.Criteria.GetTotalCriteria().ToString());
        }

        // The hint area of a web page (the Web application's template content).
        sealed class Dica : System.Web.UI.Control, DevExpress.ExpressApp.Demos.IHintTemplate { public string Hint { get; set; } }

        [Fact]
        public void J73_FiltroPorPeriodoNaPaginaWebComOPeriodoDaSessao()
        {
            // App is read so the shared application exists before the lambdas use logado.
            Assert.NotNull(App);
            // The order list in a new web page whose session may hold the start date for that list.
            Func<DateTime?, Window> abrir = inicio =>
            {
                var pagina = new BaseXafPage { TemplateContent = new Dica() };
                // When given, the start date is stored in the page session under the order list's
                // key.
                if (inicio != null) pagina.Session["FiltroPeriodo_DataInicial_OrdemServico_ListView"] = inicio;
                Window w = logado.CreateWindow(TemplateContext.View, null, false);
                w.SetTemplate(pagina);
                w.SetView(logado.CreateListView(logado.CreateObjectSpace(), typeof(OrdemServico), true));
                return w;
            };
            Func<Window, string> filtro = w => ((ListView)w.View).CollectionSource.Criteria["FiltroPeriodo"].ToString();
            Func<Window, string> dica = w => ((Dica)((BaseXafPage)w.Template).TemplateContent).Hint;
            DateTime mes = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            Window p = abrir(null);
            // With no stored date, the web list filters the current month, from its first day to
            // one second before the next month. The hint shows the first and last day.
            Assert.Equal("[DhExecucao] Between(#" + mes.ToString("yyyy-MM-dd") + "#, #" + mes.AddMonths(1).AddSeconds(-1).ToString("yyyy-MM-dd HH:mm:ss") + "#)", filtro(p));
            Assert.Equal("Dh Execucao entre " + mes.ToString("dd/MM/yyyy") + " e " + mes.AddMonths(1).AddDays(-1).ToString("dd/MM/yyyy"), dica(p));
            // Picking a period in the dialog rewrites the hint with the chosen dates.
            Periodo(p, typeof(VC_FiltroPeriodo), "saFiltrarPeriodo");
            Assert.Equal("Dh Execucao entre 01/01/2001 e 01/02/2001", dica(p));
            // A stored start of 2001-01-10 gives an end one month later less one second:
            // 2001-02-09 23:59:59.
            Assert.Equal("[DhExecucao] Between(#2001-01-10#, #2001-02-09 23:59:59#)", filtro(abrir(new DateTime(2001, 1, 10))));
            // A list shown in a plain Win window gets no FiltroPeriodo criterion.
            Window win = Mostrar(logado.CreateListView(logado.CreateObjectSpace(), typeof(OrdemServico), true));
            Assert.False(((ListView)win.View).CollectionSource.Criteria.ContainsKey("FiltroPeriodo"));
            new AppSettings().Dispose();
        }

        [Fact]
        public void J74_CriarAmostraRegistradoMasInativo()
        {
            // In this plain window the Win controller of order lines stays inactive, and so does
            // its create-sample action.
            var vc = Mostrar(App.CreateListView(logado.CreateObjectSpace(), typeof(OrdemServicoItemOBJ), true)).GetController<VC_OrdemServico_ItensOBJ_ListView_Win>();
            Assert.False(vc.Active);
            Assert.False(vc.Actions["saCriarAmostra_Win"].Active);
        }
    }
}
