/*
 * Tests that run report parameter dialogs and check which rows each report returns. Each test
 * builds its own companies, proposals, orders and report rows in a date period no other test uses.
 * It then does one of two things: it drives the report list, the parameters window and its picker
 * windows the way a user would, or it builds the parameters objects directly and evaluates their
 * GetCriteria against the data. The helpers follow a fixed order: create the objects and commit
 * them, run the report from a fresh object space, fill in the dialog, then accept it and read the
 * rows of the preview that was made last.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Reports;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.TreeListEditors.Win;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.XtraReports.Parameters;
using DevExpress.XtraReports.UI;
using Xunit;

namespace BeltaTia.Tests
{
    /// <summary>
    /// Tests in the "app" collection share the AppFixture and never run in parallel with each
    /// other, so the shared period counter and the last shown window or preview are never touched
    /// by two tests at once.
    /// </summary>
    [Collection("app")]
    public class RelatorioTests : PropostaBase
    {
        public RelatorioTests(AppFixture fixture) : base(fixture) { }
        /// <summary>
        /// Ticks divided by 10,000,000 gives whole seconds, and the modulo keeps the value between
        /// 0 and 99,999. Each run of the test class therefore starts from a different offset.
        /// </summary>
        static int dia = (int)(DateTime.Now.Ticks / 10000000 % 100000);
        // The first day of a period that no other row has.
        static DateTime Periodo() { dia += 10; return new DateTime(2100, 1, 1).AddDays(dia); }

        // The report row as the program stores it: a layout naming the data type and the parameters object.
        static BeltatiaRelat Relatorio(IObjectSpace os, Type dados, Type parametros, XafReport layout = null)
        {
            // The row is created in the caller's object space and is stored only when the caller
            // commits. Executar reads it from another space, so it must be committed first.
            var r = os.CreateObject<BeltatiaRelat>();
            // A GUID without separators makes each report name unique. J87 relies on this when it
            // finds the source report by name.
            r.ReportName = "Rel " + Guid.NewGuid().ToString("N");
            r.DataType = dados;
            // A caller may pass a prepared layout with bands, as J87 does. Otherwise an empty
            // report is used, which is enough for the tests that check only the returned rows.
            layout = layout ?? new XafReport();
            // The parameters type may be null. The report then has no parameters dialog, and the
            // preview is made as soon as the report is run.
            layout.DataType = dados; layout.ReportParametersObjectType = parametros;
            layout.Save(r);
            return r;
        }

        // Runs the report from the report list: gives the parameters window (or the preview is made at once).
        static Window Executar(XafApplication app, BeltatiaRelat rel)
        {
            // The report list gets its own object space, separate from the test's one, so the
            // report row is looked up again by key with GetObject.
            IObjectSpace os = app.CreateObjectSpace();
            ListView lista = app.CreateListView(os, typeof(BeltatiaRelat), true);
            Window w = app.CreateWindow(TemplateContext.View, null, false);
            w.SetView(lista);
            lista.CurrentObject = os.GetObject(rel);
            // Running the report shows either the parameters dialog or the preview. The method
            // returns whichever window was shown last, and callers that expect a dialog cast its
            // view's CurrentObject to their parameters type.
            w.GetController<ReportsController>().ExecuteReportAction.DoExecute();
            return app.ShowViewStrategy.LastShownWindow;
        }

        /// <summary>
        /// Accepting makes the preview. When the parameters fail a check, the exception from
        /// AcceptAction is not caught here, which lets tests assert its message with
        /// Assert.ThrowsAny. On success, the rows come from the preview that
        /// ReportServiceController recorded last.
        /// </summary>
        static IList Aceitar(Window w)
        {
            w.GetController<DialogController>().AcceptAction.DoExecute();
            return ReportServiceController.LastPreview.Rows;
        }

        /// <summary>
        /// The action is looked up by its id in the given controller. An id that is not a
        /// SimpleAction throws InvalidCastException.
        /// </summary>
        static void Acao<T>(Frame f, string id) where T : Controller { ((SimpleAction)f.GetController<T>().Actions[id]).DoExecute(); }

        /// <summary>
        /// Single throws if the detail view has no list editor for that property, or more than one.
        /// </summary>
        static ListPropertyEditor Lista(Window w, string lista) { return ((DetailView)w.View).GetItems<ListPropertyEditor>().Single(e => e.PropertyName == lista); }
        // The keys of the rows a nested list's grid or tree shows, in key order.
        static int[] Linhas(ListPropertyEditor l)
        {
            // Nested lists are shown either in a grid or in a tree. Any other editor fails the
            // cast to TreeListEditor.
            var grid = l.ListView.Editor as GridListEditor;
            IEnumerable<object> linhas = grid != null ? Enumerable.Range(0, grid.GridView.RowCount).Select(grid.GridView.GetRow)
                : ((TreeListEditor)l.ListView.Editor).TreeList.AllNodes().Select(n => n.Data);
            // Only Empresa and OBJComercial rows are expected: anything else fails the cast.
            // Sorting the keys makes the assertions ignore display order. For example, rows
            // showing keys 7 and 3 give {3, 7}.
            return linhas.Select(o => o is Empresa ? ((Empresa)o).CodBusinessPessoa : ((OBJComercial)o).CodObjComercial).OrderBy(c => c).ToArray();
        }

        // In a picker window: the nested list's Add opens the lookup, where the given objects are chosen.
        static ListPropertyEditor Escolher<T>(XafApplication app, Window pick, string lista, string adicionar, Func<object, bool> escolha) where T : Controller
        {
            ListPropertyEditor l = Lista(pick, lista);
            Acao<T>(l.Frame, adicionar);
            // The Add action opens the lookup, so the last shown window is taken to be that
            // lookup.
            Window lookup = app.ShowViewStrategy.LastShownWindow;
            var lv = (ListView)lookup.View;
            // The predicate runs over the lookup's whole collection, and every object it accepts
            // is selected at once before the lookup is accepted.
            lv.Editor.SetSelection(lv.CollectionSource.List.Cast<object>().Where(escolha).ToList());
            lookup.GetController<DialogController>().AcceptAction.DoExecute();
            // The picker's nested list editor is returned so that the caller can select rows in it
            // and remove them.
            return l;
        }

        // A proposal of the company and channel of k, with one line of the given product.
        static Proposta Prop(IObjectSpace os, DateTime criacao, int[] k, int produto = 0)
        {
            var p = os.CreateObject<Proposta>();
            // The validity date is set to 30 days after creation.
            p.DataCriacao = criacao; p.DataValidade = criacao.AddDays(30);
            // Cadastros keys are used by position: [0] is a company, [4] and [5] are products and
            // [6] is a sales channel.
            p.CodEmpresaSolicit = os.GetObjectByKey<Empresa>(k[0]);
            p.CanalVenda = os.GetObjectByKey<CanaldeVenda>(k[6]);
            // With no product the proposal has no item lines, which is enough for the order and
            // script tests.
            if (produto == 0) return p;
            var item = os.CreateObject<ItemPropostaEnsaio>();
            p.Itens.Add(item);
            // AdicionaProduto returns the line for the product, and its quantity is set to 1.
            item.AdicionaProduto(os.GetObjectByKey<OBJComercial>(produto)).Qtd = 1;
            return p;
        }

        // Saved, then made a contract as the contract action does (the contract pointer is set on the next save).
        static Proposta Contrato(IObjectSpace os, Proposta p) { os.CommitChanges(); p.Contrato = true; os.CommitChanges(); return p; }

        /// <summary>
        /// The contract must already have passed through Contrato, because the order takes the
        /// contract's CodPropostaAtual.
        /// </summary>
        static OrdemServico Ordem(IObjectSpace os, Proposta contrato, DateTime criacao, Usuario resp)
        {
            var o = os.CreateObject<OrdemServico>();
            o.CodPropostaAtual = contrato.CodPropostaAtual; o.ResponsavelOS = resp;
            // Execution is set for 08:00 the next day. An order created on day d at 10:00 is
            // therefore executed on d+1 at 08:00, which is why the execution filters in the tests
            // differ from the creation filters.
            o.DhCriacao = criacao; o.DhExecucao = criacao.Date.AddDays(1).AddHours(8);
            return o;
        }

        // The names of the variants that the criteria list, in the order they were made.
        static string Nomes<T>(IObjectSpace os, CriteriaOperator c, Dictionary<string, int> cods, Func<T, int> cod)
        {
            // The criteria are evaluated in the test's object space. The key of each object found
            // is taken with cod, so the criteria, cod and the type T must all describe the same
            // rows.
            var achados = os.GetObjects<T>(c).Select(cod).ToList();
            // A name is listed when its key is among the keys found. The names follow the
            // dictionary's enumeration, so keys that are not unique would list several names.
            return string.Join(",", cods.Where(v => achados.Contains(v.Value)).Select(v => v.Key));
        }

        /// <summary>
        /// The login and the display name get the same unique value.
        /// </summary>
        static Usuario NovoUsuario(IObjectSpace os) { var u = os.CreateObject<Usuario>(); u.NomeLogin = u.Nome = "resp" + Guid.NewGuid().ToString("N"); return u; }

        [Fact]
        public void J83_CotacoesPorPeriodoEEmpresaEscolhidaNoSeletor()
        {
            Logon(true);
            int[] k = Cadastros(), k2 = Cadastros();
            DateTime d = Periodo();
            IObjectSpace os = app.CreateObjectSpace();
            // dentro matches the period and company k. outra, created on d+1 at 23:00, belongs to
            // the second company, which is later removed. fora falls outside the period.
            Proposta dentro = Prop(os, d.AddHours(10), k), outra = Prop(os, d.AddDays(1).AddHours(23), k2), fora = Prop(os, d.AddDays(2), k);
            BeltatiaRelat rel = Relatorio(os, typeof(PropostaAtual), typeof(RPCotacoes));
            os.CommitChanges();

            Window w = Executar(app, rel);
            var rp = (RPCotacoes)w.View.CurrentObject;
            // Before any date is entered, accepting the dialog fails with the message "Período não
            // informado.".
            Assert.Equal("Período não informado.", Assert.ThrowsAny<Exception>(() => Aceitar(w)).Message);
            // Entered in the dialog's editors: a start after the end moves the end, and the end's editor shows it.
            var inicial = (PropertyEditor)((DetailView)w.View).FindItem("DataCriacao_Inicial");
            var final = (PropertyEditor)((DetailView)w.View).FindItem("DataCriacao_Final");
            inicial.SetControlValue(d.AddDays(3));
            // The expected end is the last second of the start's day: for a start of d+3, the end
            // becomes d+3 23:59:59.
            Assert.Equal(d.AddDays(3).AddHours(23).AddMinutes(59).AddSeconds(59), final.ControlValue);
            inicial.SetControlValue(d.AddHours(15));
            // The final assertion expects dentro, which was created on d at 10:00, although the
            // start was entered as d at 15:00. The test therefore holds the creation period to
            // whole days.
            final.SetControlValue(d.AddDays(1));
            Acao<VC_RPCotacoes_DetailView>(w, "saPickEmpresaContratante");
            Window pick = app.ShowViewStrategy.LastShownWindow;
            Assert.Equal("Selecionar clientes", pick.View.Caption);
            // Both test companies are chosen in the lookup opened by the picker's Add action.
            var clientes = Escolher<PickClientesControllerSelecionar>(app, pick, "Clientes", "saAdicionarCliente", e => new[] { k[0], k2[0] }.Contains(((Empresa)e).CodBusinessPessoa));
            // The picker's list and the dialog's list show additions and removals at once.
            int[] ambas = new[] { k[0], k2[0] }.OrderBy(c => c).ToArray();
            Assert.Equal(ambas, Linhas(clientes));
            Assert.Equal(ambas, Linhas(Lista(w, "EmpresaContratante")));
            // The rows to remove are taken from the parameters object's own EmpresaContratante
            // collection, and the picker list shows them. The test then expects the dialog's list
            // and the collection to change together.
            clientes.ListView.Editor.SetSelection(rp.EmpresaContratante.Where(e => e.CodBusinessPessoa == k2[0]).ToList());
            Acao<PickClientesControllerSelecionar>(clientes.Frame, "saRemoverSelecionado");
            Assert.Equal(new[] { k[0] }, Linhas(clientes));
            pick.GetController<DialogController>().AcceptAction.DoExecute();
            Assert.Equal(new[] { k[0] }, Linhas(Lista(w, "EmpresaContratante")));
            Assert.Equal(new[] { k[0] }, rp.EmpresaContratante.Select(e => e.CodBusinessPessoa));
            Assert.Equal(new[] { dentro.CodProposta }, Aceitar(w).Cast<PropostaAtual>().Select(a => a.CodProposta.CodProposta));
            // The parameters' text form includes each chosen contracting company's description in
            // double quotes.
            Assert.Contains("\"" + dentro.CodEmpresaContr.DescBusinessPessoa + "\"", rp.ToString());
        }

        [Fact]
        public void J84_PropostasDoPeriodoComOProdutoEscolhidoNoSeletor()
        {
            Logon(true);
            int[] k = Cadastros();
            DateTime d = Periodo();
            IObjectSpace os = app.CreateObjectSpace();
            // Both proposals are created at the same hour with the same company, so only the
            // product filter tells them apart.
            Proposta com = Prop(os, d.AddHours(9), k, k[4]), sem = Prop(os, d.AddHours(9), k, k[5]);
            var motivo = os.CreateObject<MotivoStatusProposta>();
            // The reason is tied to the proposal's own status. Only com has it, which lets the
            // second run select com by reason alone.
            motivo.StatusProposta = com.Status; motivo.DescMotivo = "Motivo " + k[4]; com.MotivoStatus = motivo;
            BeltatiaRelat rel = Relatorio(os, typeof(PropostaAtual), typeof(PropostaAtualReportParameters));
            os.CommitChanges();

            Window w = Executar(app, rel);
            var rp = (PropostaAtualReportParameters)w.View.CurrentObject;
            Assert.Equal("Período não informado.", Assert.ThrowsAny<Exception>(() => Aceitar(w)).Message);
            // Only a start date is given. This is enough to pass the period check, and there is no
            // end date.
            rp.DataCriacao_Inicial = d;
            Acao<VC_PropostaAtualReportParameters_DetailView>(w, "Produtos");
            Window pick = app.ShowViewStrategy.LastShownWindow;
            Assert.Equal("Selecionar produtos", pick.View.Caption);
            var produtos = Escolher<PickProdutosControllerSelecionar>(app, pick, "Produtos", "saAdicionar", o => new[] { k[4], k[5] }.Contains(((OBJComercial)o).CodObjComercial));
            Assert.Equal(new[] { k[4], k[5] }.OrderBy(c => c), Linhas(Lista(w, "Produtos")));
            produtos.ListView.Editor.SetSelection(rp.Produtos.Where(o => o.CodObjComercial == k[5]).ToList());
            Acao<PickProdutosControllerSelecionar>(produtos.Frame, "saRemover");
            Assert.Equal(new[] { k[4] }, Linhas(produtos));
            // After the removal, the label editor in the dialog shows the current value of
            // ProdutosLabel.
            Assert.Equal(rp.ProdutosLabel, ((PropertyEditor)((DetailView)w.View).FindItem("ProdutosLabel")).ControlValue);
            pick.GetController<DialogController>().AcceptAction.DoExecute();
            Assert.Equal(new[] { k[4] }, Linhas(Lista(w, "Produtos")));
            Assert.Equal(new[] { k[4] }, rp.Produtos.Select(o => o.CodObjComercial));
            Assert.Equal(new[] { com.CodProposta }, Aceitar(w).Cast<PropostaAtual>().Select(a => a.CodProposta.CodProposta));
            // A status reason keeps the proposals given it.
            w = Executar(app, rel);
            rp = (PropostaAtualReportParameters)w.View.CurrentObject;
            rp.DataCriacao_Inicial = d;
            // The reason is brought into the dialog's object space before it is assigned to the
            // parameters.
            rp.MotivoStatus = w.View.ObjectSpace.GetObject(motivo);
            Assert.Equal(new[] { com.CodProposta }, Aceitar(w).Cast<PropostaAtual>().Select(a => a.CodProposta.CodProposta));
        }

        [Fact]
        public void J85_OrdensDeServicoDoPeriodoPorContratante()
        {
            Logon(true);
            int[] k = Cadastros(), k2 = Cadastros();
            DateTime d = Periodo();
            IObjectSpace os = app.CreateObjectSpace();
            Usuario eu = os.GetObject((Usuario)SecuritySystem.CurrentUser);
            // c1 belongs to company k and c2 to company k2. Both are contracts, so the orders
            // below can point to their CodPropostaAtual.
            Proposta c1 = Contrato(os, Prop(os, d, k)), c2 = Contrato(os, Prop(os, d, k2));
            // certa and outra are both created on d at 10:00 and differ only by contract. fora is
            // on c1 but is created on d+2.
            OrdemServico certa = Ordem(os, c1, d.AddHours(10), eu), outra = Ordem(os, c2, d.AddHours(10), eu), fora = Ordem(os, c1, d.AddDays(2), eu);
            BeltatiaRelat rel = Relatorio(os, typeof(OrdemServico), typeof(RPOrdemServico));
            os.CommitChanges();

            Window w = Executar(app, rel);
            var rp = (RPOrdemServico)w.View.CurrentObject;
            // Setting a company alone leaves the period empty, so the first accept fails.
            rp.EmpresaContratante = w.View.ObjectSpace.GetObjectByKey<Empresa>(k[0]);
            Assert.Equal("Período não informado.", Assert.ThrowsAny<Exception>(() => Aceitar(w)).Message);
            // The end is set before the start. The start d then comes before the end d+1 and
            // leaves the end as given.
            rp.DataCriacao_Final = d.AddDays(1);
            rp.DataCriacao_Inicial = d;
            Assert.Equal(new[] { certa.CodOrdemServico }, Aceitar(w).Cast<OrdemServico>().Select(o => o.CodOrdemServico));
            // An execution start with its end cleared: the orders executed from that day on.
            w = Executar(app, rel);
            rp = (RPOrdemServico)w.View.CurrentObject;
            rp.EmpresaContratante = w.View.ObjectSpace.GetObjectByKey<Empresa>(k[0]);
            // fora is executed on d+3 at 08:00, so it is on or after the start of d+2. certa is
            // executed on d+1 at 08:00 and falls before it.
            rp.DataExec_Inicial = d.AddDays(2);
            rp.DataExec_Final = null;
            Assert.Equal(new[] { fora.CodOrdemServico }, Aceitar(w).Cast<OrdemServico>().Select(o => o.CodOrdemServico));
        }

        [Fact]
        public void J86_ProdutosEscolhidosSemAsPastas()
        {
            // This test takes the application from the fixture without calling Logon.
            app = fixture.Application;
            int[] k = Cadastros();
            IObjectSpace os = app.CreateObjectSpace();
            var pasta = os.CreateObject<OBJComercialPasta>(); pasta.DescPasta = "Pasta " + k[4];
            BeltatiaRelat rel = Relatorio(os, typeof(OBJComercial), typeof(RPProdutos));
            os.CommitChanges();

            // RPProdutos is run and accepted with no filter set. The result is expected to hold
            // ordinary products and no row whose Tipo is "PASTA".
            IList todos = Aceitar(Executar(app, rel));
            Assert.Contains(todos.Cast<OBJComercial>(), o => o.CodObjComercial == k[5]);
            Assert.DoesNotContain(todos.Cast<OBJComercial>(), o => o.Tipo == "PASTA");
            Window w = Executar(app, rel);
            var rp = (RPProdutos)w.View.CurrentObject;
            // The products are linked to the dialog's list from a lookup.
            LinkUnlinkController link = ((DetailView)w.View).GetItems<ListPropertyEditor>().Single(e => e.PropertyName == "Produtos").Frame.GetController<LinkUnlinkController>();
            Assert.True(link.LinkAction.Active);
            Window lookup = link.LinkAction.ShowPopupWindow();
            var lv = (ListView)lookup.View;
            // The folder and product k[4] are both linked, but the preview is expected to return
            // only k[4].
            lv.Editor.SetSelection(lv.CollectionSource.List.Cast<OBJComercial>().Where(o => o.CodObjComercial == pasta.CodObjComercial || o.CodObjComercial == k[4]).ToList());
            lookup.GetController<DialogController>().AcceptAction.DoExecute();
            Assert.Equal(new[] { k[4] }, Aceitar(w).Cast<OBJComercial>().Select(o => o.CodObjComercial));
        }

        [Fact]
        public void J87_ScriptCopiaBandaDeOutroRelatorioEPassaParametrosAoSubrelatorio()
        {
            app = fixture.Application;
            int[] k = Cadastros();
            IObjectSpace os = app.CreateObjectSpace();
            var fonte = new XafReport();
            fonte.Bands.Add(new PageHeaderBand { Name = "Cabecalho" });
            foreach (string n in new[] { "Logo", "Titulo" }) fonte.Bands[0].Controls.Add(new XRLabel { Name = n });
            var sub = new XtraReport();
            // The subreport gets eleven parameters, p0 to p10, indexed by position. The subreport
            // calls below write to those slots.
            for (int i = 0; i < 11; i++) sub.Parameters.Add(new Parameter { Name = "p" + i });
            var principal = new XafReport();
            principal.Bands.Add(new PageHeaderBand { Name = "Topo" });
            principal.Bands[0].Controls.Add(new XRLabel { Name = "Velho" });
            principal.Bands[0].Controls.Add(new XRSubreport { Name = "Sub", ReportSource = sub });
            // Neither report has a parameters type, so Executar makes the preview straight away
            // and its returned window is not used.
            BeltatiaRelat rf = Relatorio(os, typeof(Proposta), null, fonte), rp = Relatorio(os, typeof(Proposta), null, principal);
            var ramo = os.CreateObject<Ramoativ>(); ramo.DescRamoativ = "Ramo " + k[0];
            var analise = os.CreateObject<OBJComercialAnalise>();
            Proposta p = Prop(os, DateTime.Now, k);
            os.CommitChanges();

            Executar(app, rp);
            Band topo = ReportServiceController.LastPreview.Bands["Topo"];
            // The subreport control is taken before the band is copied, so it can still be used
            // after it has left the band.
            var xrsub = (XRSubreport)topo.Controls["Sub"];
            ReportUtil.CopyBand(topo, rf.ReportName, "Cabecalho", true);
            // Copying with the last argument true leaves only the source band's controls: Velho
            // and Sub are gone, and Logo and Titulo are present.
            Assert.Equal(new[] { "Logo", "Titulo" }, topo.Controls.Select(c => c.Name).OrderBy(n => n));
            Func<object, Parameter> par = v => new Parameter { Value = v };
            Parameter p0 = par("a"), p5 = par("b");
            // p0 and p5 are expected back as the same Parameter instances in slots 0 and 5. The
            // other slots take values derived from the objects passed in: s[2] and s[3] take the
            // company keys, s[4] the proposal number, s[7] the branch description, s[8] the
            // analysis product code, s[9] the proposal year and s[10] the version number.
            ReportUtil.subreport(p0, par(null), par(p.CodEmpresaSolicit), par(p.CodEmpresaContr), par(p), p5, par(null), par(ramo), par(analise), xrsub, null);
            ParameterCollection s = xrsub.ReportSource.Parameters;
            Assert.Same(p0, s[0]); Assert.Same(p5, s[5]);
            // Slot 3 is expected to hold k[0] from CodEmpresaContr, although Prop sets only the
            // requesting company.
            Assert.Equal(new object[] { k[0], k[0], p.NumProposta, ramo.DescRamoativ, analise.CodObjComercial, p.AnoProposta, p.VersaoNumero },
                new[] { 2, 3, 4, 7, 8, 9, 10 }.Select(i => s[i].Value));
            // In the shorter seven-argument form, a proposal given third leaves its CodProposta in
            // slot 2.
            ReportUtil.subreport(par(1), par(2), par(p), par(3), par(4), xrsub, null);
            Assert.Equal(p.CodProposta, s[2].Value);
        }

        // Each proposal below fits every filter but the one it is named after ("ok" fits all).
        [Fact]
        public void CotacoesCadaFiltroTiraSoAPropostaQueOFalhaNosTresTiposDeDado()
        {
            Logon(true);
            int[] k = Cadastros(), k2 = Cadastros();
            DateTime d = Periodo();
            IObjectSpace os = app.CreateObjectSpace();
            var aprovada = os.GetObjectByKey<StatusProposta>((int)TipoStatusProposta.Aprovada);
            MotivoStatusProposta[] motivos = { os.CreateObject<MotivoStatusProposta>(), os.CreateObject<MotivoStatusProposta>() };
            Empresa e1 = os.GetObjectByKey<Empresa>(k[0]), e2 = os.GetObjectByKey<Empresa>(k2[0]);
            Usuario eu = os.GetObject((Usuario)SecuritySystem.CurrentUser), outro = NovoUsuario(os);
            // Every variant starts from the same proposal and changes one field. The "status"
            // variant also keeps the first reason, so that only its status differs.
            var muda = new Dictionary<string, Action<Proposta>> {
                { "ok", p => { } }, { "criacao", p => p.DataCriacao = d.AddDays(5) }, { "aprovacao", p => p.DhAprovacao = d.AddDays(5) },
                { "canal", p => p.CanalVenda = os.GetObjectByKey<CanaldeVenda>(k2[6]) },
                { "status", p => { p.Status = os.GetObjectByKey<StatusProposta>((int)TipoStatusProposta.Aberta); p.MotivoStatus = motivos[0]; } },
                { "motivo", p => p.MotivoStatus = motivos[1] }, { "resp", p => p.Responsavel = outro },
                { "contr", p => p.CodEmpresaContr = e2 }, { "solic", p => p.CodEmpresaSolicit = e2 }, { "fat", p => p.CodEmpresaFat = e2 } };
            var props = muda.ToDictionary(v => v.Key, v =>
            {
                Proposta p = Prop(os, d.AddHours(12), k, k[4]);
                // The shared base is: approved, with the first reason, approved on d, created on d
                // at 12:00, company k, channel k[6] and product k[4].
                p.Status = aprovada; p.MotivoStatus = motivos[0]; p.DhAprovacao = d; v.Value(p);
                return p;
            });
            os.CommitChanges();
            var cod = props.ToDictionary(v => v.Key, v => v.Value.CodProposta);
            // These are the filters that the "ok" proposal meets, with a single company in each of
            // the three company lists.
            Func<RPCotacoes, RPCotacoes> filtros = rp =>
            {
                rp.DataCriacao_Inicial = d; rp.DataCriacao_Final = d.AddDays(1);
                rp.CanalVenda = os.GetObjectByKey<CanaldeVenda>(k[6]); rp.Status = aprovada; rp.MotivoStatus = motivos[0]; rp.Responsavel = eu;
                foreach (var l in new[] { rp.EmpresaContratante, rp.EmpresaSolicitante, rp.EmpresaFaturamento }) l.Add(e1);
                return rp;
            };
            Func<PropostaAtual, int> atual = a => a.CodProposta.CodProposta;
            // RPCotacoes filters by creation date, so the proposal whose approval date was moved
            // to d+5 still passes. The same result is expected whether the data type is
            // PropostaAtual or Proposta.
            Assert.Equal("ok,aprovacao", Nomes(os, filtros(new RPCotacoes(os, typeof(PropostaAtual))).GetCriteria(), cod, atual));
            Assert.Equal("ok,aprovacao", Nomes<Proposta>(os, filtros(new RPCotacoes(os, typeof(Proposta))).GetCriteria(), cod, p => p.CodProposta));
            // RPCotacoesAprovadas filters by approval date instead, so the proposal created on d+5
            // passes while the one approved on d+5 does not.
            Assert.Equal("ok,criacao", Nomes(os, filtros(new RPCotacoesAprovadas(os, typeof(PropostaAtual))).GetCriteria(), cod, atual));
            Assert.Equal("ok,criacao", Nomes<Proposta>(os, filtros(new RPCotacoesAprovadas(os, typeof(Proposta))).GetCriteria(), cod, p => p.CodProposta));
            RPCotacoes itens = filtros(new RPCotacoes(os, typeof(PropostaAtual)));
            // With the item type, the criteria also keep the status, reason and responsible
            // variants. Only the creation, channel and company filters remove rows there.
            Assert.Equal("ok,aprovacao,status,motivo,resp", Nomes<ItemOBJAtual>(os, itens.GetCriteria(typeof(ItemOBJAtual)), cod, i => i.CodItemOBJ.CodItemProposta.CodProposta.CodProposta));
            // Clearing both dates leaves no period.
            itens.DataCriacao_Final = null; itens.DataCriacao_Inicial = null;
            Assert.Equal("Período não informado.", Assert.ThrowsAny<Exception>(() => itens.GetCriteria()).Message);
        }

        // Every proposal is also a contract; "rascunho" is a contract (first product) whose new draft version has the second product.
        [Fact]
        public void PropostasEContratosCadaFiltroTiraSoAVarianteQueOFalhaEUmaAncoraBasta()
        {
            Logon(true);
            int[] k = Cadastros(), k2 = Cadastros();
            DateTime d = Periodo();
            IObjectSpace os = app.CreateObjectSpace();
            var aprovada = os.GetObjectByKey<StatusProposta>((int)TipoStatusProposta.Aprovada);
            Empresa e1 = os.GetObjectByKey<Empresa>(k[0]), e2 = os.GetObjectByKey<Empresa>(k2[0]);
            e2.Ramo = os.CreateObject<Ramoativ>(); e2.Ramo.DescRamoativ = "Ramo " + k2[0];
            var muda = new Dictionary<string, Action<Proposta>> {
                { "ok", p => { } }, { "criacao", p => p.DataCriacao = d.AddDays(5) }, { "solic", p => p.CodEmpresaSolicit = e2 },
                { "contr", p => p.CodEmpresaContr = e2 }, { "fat", p => p.CodEmpresaFat = e2 }, { "canal", p => p.CanalVenda = os.GetObjectByKey<CanaldeVenda>(k2[6]) },
                { "valid", p => p.DataValidadeContrato = d.AddDays(9) }, { "status", p => p.Status = os.GetObjectByKey<StatusProposta>((int)TipoStatusProposta.Aberta) },
                { "prod", p => { } }, { "rascunho", p => { } } };
            var props = muda.ToDictionary(v => v.Key, v =>
            {
                // Only "prod" gets the second product. The other variants differ by the field
                // their name gives.
                Proposta p = Prop(os, d.AddHours(12), k, v.Key == "prod" ? k[5] : k[4]);
                // Each variant is approved and has its contract validity on d+2, which is the
                // start the filters use. The "valid" variant moves its validity to d+9.
                p.Status = aprovada; p.DataValidadeContrato = d.AddDays(2); v.Value(p);
                return p;
            });
            // Every variant is made a contract before version 2 of "rascunho" is added.
            foreach (Proposta p in props.Values) Contrato(os, p);
            Proposta r = props["rascunho"], v2 = Prop(os, d.AddHours(12), k, k[5]);
            // v2 shares the year and number of "rascunho" as version 2, carries the second product
            // and is never made a contract.
            v2.AnoProposta = r.AnoProposta; v2.NumProposta = r.NumProposta; v2.VersaoNumero = 2; v2.Status = aprovada; v2.DataValidadeContrato = d.AddDays(2);
            os.CommitChanges();
            var cod = props.ToDictionary(v => v.Key, v => v.Value.CodPropostaAtual.CodPropostaAtual);
            Func<PropostaAtualReportParameters, PropostaAtualReportParameters> filtros = rp =>
            {
                rp.DataCriacao_Inicial = d; rp.DataCriacao_Final = d.AddDays(1);
                rp.CodEmpresaSolicitante = rp.CodEmpresaContratante = rp.CodEmpresaFaturamento = e1;
                rp.CanalVenda = os.GetObjectByKey<CanaldeVenda>(k[6]); rp.DataValidadeContrato_Inicial = d.AddDays(2); rp.Status = aprovada;
                rp.Produtos.Add(os.GetObjectByKey<OBJComercial>(k[4]));
                return rp;
            };
            Func<PropostaAtual, int> atual = a => a.CodPropostaAtual;
            PropostaAtualReportParameters proposta = filtros(new PropostaAtualReportParameters(os, typeof(PropostaAtual)));
            // The proposal criteria leave out "rascunho", whose draft version 2 carries k[5]. The
            // item criteria below still keep it through its first version's k[4] line.
            Assert.Equal("ok", Nomes(os, proposta.GetCriteria(), cod, atual));
            Assert.Equal("ok,rascunho", Nomes<ItemOBJAtual>(os, proposta.GetCriteria(typeof(ItemOBJAtual)), cod, i => i.CodItemOBJ.CodItemProposta.CodProposta.CodPropostaAtual.CodPropostaAtual));
            // The contract parameters also keep "status" and "rascunho", so neither the status
            // filter nor the draft's product removes a contract there.
            Assert.Equal("ok,status,rascunho", Nomes(os, filtros(new PropostaAtualReportParameters_Contrato(os, typeof(PropostaAtual))).GetCriteria(), cod, atual));
            // Only the branch of e2 is given with a start date. The branch is expected to match
            // through the requesting company, since only the "solic" variant uses e2 there.
            Assert.Equal("solic", Nomes(os, new PropostaAtualReportParameters(os, typeof(PropostaAtual)) { DataCriacao_Inicial = d, Ramo = e2.Ramo }.GetCriteria(), cod, atual));
            // A proposal, or a contract validity start, is enough without a period.
            Assert.Equal("ok", Nomes(os, new PropostaAtualReportParameters(os, typeof(PropostaAtual)) { CodProposta = props["ok"] }.GetCriteria(), cod, atual));
            // The validity start of d+2 counts as the anchor, and the contracting company e2 then
            // leaves only "contr".
            Assert.Equal("contr", Nomes(os, new PropostaAtualReportParameters_Contrato(os, typeof(PropostaAtual)) { DataValidadeContrato_Inicial = d.AddDays(2), CodEmpresaContratante = e2 }.GetCriteria(), cod, atual));
        }

        [Fact]
        public void OrdensCadaFiltroTiraSoAOrdemQueOFalhaEUmaAncoraBasta()
        {
            Logon(true);
            int[] k = Cadastros(), k2 = Cadastros();
            DateTime d = Periodo();
            IObjectSpace os = app.CreateObjectSpace();
            Empresa e1 = os.GetObjectByKey<Empresa>(k[0]), e2 = os.GetObjectByKey<Empresa>(k2[0]);
            Usuario eu = os.GetObject((Usuario)SecuritySystem.CurrentUser), outro = NovoUsuario(os);
            Func<Action<Proposta>, Proposta> contrato = m => { Proposta p = Prop(os, d, k); m(p); return Contrato(os, p); };
            // The three contracts differ only in their contracting or billing company. The "contr"
            // and "fat" orders take those through CodPropostaAtual.
            Proposta c = contrato(p => { }), cContr = contrato(p => p.CodEmpresaContr = e2), cFat = contrato(p => p.CodEmpresaFat = e2);
            var muda = new Dictionary<string, Action<OrdemServico>> {
                { "ok", o => { } }, { "criacao", o => o.DhCriacao = d.AddDays(5) }, { "exec", o => o.DhExecucao = d.AddDays(5) },
                { "solic", o => o.CodEmpresaSolicit = e2 }, { "contr", o => o.CodPropostaAtual = cContr.CodPropostaAtual },
                { "fat", o => o.CodPropostaAtual = cFat.CodPropostaAtual }, { "resp", o => o.ResponsavelOS = outro } };
            // Every order is on contract c, is created on d at 10:00, is executed on d+1 at 08:00
            // and has the current user as responsible, before its one change is applied.
            var ordens = muda.ToDictionary(v => v.Key, v => { OrdemServico o = Ordem(os, c, d.AddHours(10), eu); v.Value(o); return o; });
            os.CommitChanges();
            var cod = ordens.ToDictionary(v => v.Key, v => v.Value.CodOrdemServico);
            // "ok" is executed on d+1 at 08:00 and still passes an execution end of d+1, so the
            // end date covers its whole day.
            var rp = new RPOrdemServico(os, typeof(OrdemServico)) { DataCriacao_Inicial = d, DataCriacao_Final = d.AddDays(1), DataExec_Inicial = d, DataExec_Final = d.AddDays(1) };
            rp.EmpresaSolicitante = rp.EmpresaContratante = rp.EmpresaFaturamento = e1; rp.Responsavel = eu;
            Func<OrdemServico, int> os_ = o => o.CodOrdemServico;
            Assert.Equal("ok", Nomes(os, rp.GetCriteria(), cod, os_));
            rp.DataCriacao_Final = rp.DataCriacao_Inicial = null;
            // Once the creation dates are cleared, the execution period is the only period. The
            // order created on d+5 then passes, while the one executed on d+5 is still removed.
            Assert.Equal("ok,criacao", Nomes(os, rp.GetCriteria(), cod, os_));
            // A single order, a contract or an execution start each anchors the query without a
            // creation period.
            Assert.Equal("ok", Nomes(os, new RPOrdemServico(os, null) { CodOrdemServico = ordens["ok"] }.GetCriteria(), cod, os_));
            Assert.Equal("contr", Nomes(os, new RPOrdemServico(os, null) { CodPropostaAtual = cContr }.GetCriteria(), cod, os_));
            Assert.Equal("exec", Nomes(os, new RPOrdemServico(os, null) { DataExec_Inicial = d.AddDays(5) }.GetCriteria(), cod, os_));
            // Companies and a responsible user without any anchor fail with the period message.
            Assert.Equal("Período não informado.", Assert.ThrowsAny<Exception>(() => new RPOrdemServico(os, null) { EmpresaSolicitante = e2, Responsavel = eu }.GetCriteria()).Message);
        }
    }
}
