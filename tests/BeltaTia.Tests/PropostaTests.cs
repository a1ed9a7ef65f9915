/*
 * Tests for proposals, driven through detail views in an application start where a freshly created
 * salesman is logged on. PropostaBase supplies the flow: Logon builds a new application and sets
 * app, so it must run before any other helper. Cadastros commits the master data and returns its
 * keys by position, and NovaProposta uses those keys to save a two-item proposal through its view
 * and reopen it. Tests then run PropostaController actions through Exec: finalizing, new version,
 * contract, version switching and cancelling. They check stored state with Ler, which reads in a
 * fresh space, or with SQL. Cfg sets a CFGNetC parameter for the span of a using block.
 */
using System;
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Validation;
using Xunit;

namespace BeltaTia.Tests
{
    // Proposals entered through their detail views by a salesman logged on to a new start.
    public abstract class PropostaBase
    {
        /// <summary>
        /// fixture is kept for SQL and for new application starts; app stays unset until Logon.
        /// </summary>
        protected readonly AppFixture fixture;
        protected XafApplication app;
        protected PropostaBase(AppFixture fixture) { this.fixture = fixture; }

        // A new start with a new salesman logged on whose role grants everything (manager) or only proposals.
        protected void Logon(bool gerente = true)
        {
            // Every Logon makes a new application start, and all later helpers work through it.
            app = fixture.CreateApplication();
            IObjectSpace os = app.CreateObjectSpace();
            var u = os.CreateObject<Usuario>();
            // The unique login also names the user's role.
            u.NomeLogin = u.Nome = "vendedor" + Guid.NewGuid().ToString("N").Substring(0, 8);
            u.SetPassword("senha");
            var r = os.CreateObject<RegraAcesso>();
            r.NomeRegraAcesso = u.NomeLogin;
            ((DevExpress.Persistent.Base.Security.ICustomizableRole)r).AddPermission(new ObjectAccessPermission(gerente ? typeof(object) : typeof(Proposta), ObjectAccess.AllAccess));
            u.Regras.Add(r);
            os.CommitChanges();
            // After logon, SecuritySystem.CurrentUser is this user, which the tests use as the
            // expected responsible person, unit and author.
            app.Logon(new AuthenticationBeltatiaLogonParameters { UserName = u.NomeLogin, Password = "senha" });
        }

        // The keys of a company, its contact, payment term and
        // method, two generic products (100 and 50) and a sales channel.
        protected int[] Cadastros(TipoCadastro cadastro = TipoCadastro.Definitivo)
        {
            // Everything is created in one space and committed together, so all keys exist when
            // they are returned.
            IObjectSpace os = app.CreateObjectSpace();
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var e = os.CreateObject<Empresa>();
            e.TpoPessoa = TipoPessoa.Juridica; e.Nome = "Empresa " + tag; e.NomeFantasia = "E" + tag; e.CNPJ = "11.222.333/0001-81";
            e.InscrEstadualIsento = e.InscrMunicipalIsento = true; e.Cadastro = cadastro;
            var c = os.CreateObject<Contato>(); c.DescContato = "Contato " + tag; c.CodBusinessPessoa = e;
            var cv = os.CreateObject<CanaldeVenda>(); cv.TpoPessoa = TipoPessoa.Juridica; cv.Nome = "Canal " + tag; cv.NomeFantasia = "C" + tag;
            var cp = os.CreateObject<CondPagamento>(); cp.DescCondPagamento = "30 dias";
            var fp = os.CreateObject<FormaPagamento>(); fp.DescFormaPagamento = "Boleto";
            var g1 = os.CreateObject<OBJComercialGenerico>(); g1.Nome = "Coleta " + tag; g1.PrecoFixo = 100;
            var g2 = os.CreateObject<OBJComercialGenerico>(); g2.Nome = "Laudo " + tag; g2.PrecoFixo = 50;
            os.CommitChanges();
            // Positions matter to callers: [0] company, [1] contact, [2] payment term, [3] payment
            // method, [4] product at 100, [5] product at 50, [6] sales channel.
            return new[] { e.CodBusinessPessoa, c.CodContato, cp.CodCondPagamento, fp.CodFormaPagamento, g1.CodObjComercial, g2.CodObjComercial, cv.CodBusinessPessoa };
        }

        protected Window Abrir(IObjectSpace os, object obj, string viewId = "Proposta_DetailView")
        {
            Window w = app.CreateWindow(TemplateContext.View, null, false);
            // The true argument makes the detail view the window's root view for the given object.
            w.SetView(app.CreateDetailView(os, viewId, true, obj));
            return w;
        }

        // A proposal with two items of one product each (quantity 10) saved through its detail view, then
        // opened again as from the list.
        protected Window NovaProposta(int[] k = null)
        {
            // Without keys, a new set of master data is created.
            k = k ?? Cadastros();
            IObjectSpace os = app.CreateObjectSpace();
            var p = os.CreateObject<Proposta>();
            p.CodEmpresaSolicit = os.GetObjectByKey<Empresa>(k[0]);
            p.Destinatario = os.GetObjectByKey<Contato>(k[1]);
            p.CodCondPagamento = os.GetObjectByKey<CondPagamento>(k[2]);
            p.CodFormaPagamento = os.GetObjectByKey<FormaPagamento>(k[3]);
            p.CanalVenda = os.GetObjectByKey<CanaldeVenda>(k[6]);
            p.DataValidade = DateTime.Today.AddDays(30);
            p.Frete = ResponsabilidadeFrete.Cliente;
            foreach (int prod in new[] { k[4], k[5] })
            {
                var item = os.CreateObject<ItemPropostaEnsaio>();
                p.Itens.Add(item);
                // AdicionaProduto returns the item's product line; with quantity 10 the lines are
                // worth 1000 and 500.
                item.AdicionaProduto(os.GetObjectByKey<OBJComercial>(prod)).Qtd = 10;
            }
            // Saved through the window's save action, so the first-save behaviour checked in J40
            // runs.
            Salvar(Abrir(os, p));
            os = app.CreateObjectSpace();
            // Reopened by key in a fresh space, so the window shows what was stored.
            return Abrir(os, os.GetObjectByKey<Proposta>(p.CodProposta));
        }

        /// <summary>
        /// The contract is created from a finalized version, so finalizing comes first.
        /// </summary>
        protected Window Contrato(int[] k = null) { Window w = NovaProposta(k); Exec(w, "acFinalizaVersao", "acCriarContrato"); return w; }
        /// <summary>
        /// A new object space on each call, so the result reflects the database, not objects cached
        /// in a window.
        /// </summary>
        protected Proposta Ler(int cod) { return app.CreateObjectSpace().GetObjectByKey<Proposta>(cod); }
        protected object Sql(string sql) { return fixture.Scalar(sql); }
        protected static Proposta Atual(Window w) { return (Proposta)w.View.CurrentObject; }
        protected static SimpleAction Acao(Window w, string id) { return (SimpleAction)w.GetController<PropostaController>().Actions[id]; }
        protected static void Exec(Window w, params string[] ids) { foreach (string id in ids) Acao(w, id).DoExecute(); }
        protected static void Salvar(Window w) { w.GetController<ModificationsController>().SaveAction.DoExecute(); }
        protected static T Item<T>(Window w, string id) where T : ViewItem { return (T)((DetailView)w.View).FindItem(id); }
        /// <summary>
        /// Controls are created first so the nested list editor has its frame and ListView ready.
        /// </summary>
        protected static ListPropertyEditor Lista(Window w, string id) { w.View.CreateControls(); return Item<ListPropertyEditor>(w, id); }
        protected static void Versao(Window w, int n)
        {
            var a = (SingleChoiceAction)w.GetController<PropostaController>().Actions["scaVersoes"];
            // Chooses the scaVersoes item whose proposal has version n; First throws if that
            // version is missing.
            a.DoExecute(a.Items.First(i => ((Proposta)i.Data).VersaoNumero == n));
        }

        // A CFGNetC setting written in the given object space until disposed.
        protected sealed class Cfg : IDisposable
        {
            readonly IObjectSpace os; readonly CFGNetC c;
            public Cfg(IObjectSpace os, string key, string value)
            {
                this.os = os;
                // An existing row with this key is reused; otherwise a new one is created.
                c = os.GetObjectByKey<CFGNetC>(key) ?? os.CreateObject<CFGNetC>();
                c.PARAMNETC = key; c.VALORNETC = value;
                // The commit saves every pending change in os, including edits a test has made in
                // the same view space.
                os.CommitChanges();
            }
            /// <summary>
            /// The row is deleted whether it was found or created in the constructor.
            /// </summary>
            public void Dispose() { os.Delete(c); os.CommitChanges(); }
        }
    }

    [Collection("app")]
    public class PropostaTests : PropostaBase
    {
        public PropostaTests(AppFixture fixture) : base(fixture) { }

        [Fact]
        public void J40_NumeroVersaoEPadroesDoUsuarioNaPrimeiraGravacao()
        {
            Logon();
            // Ler rereads the saved proposal so the values set on first save come from the
            // database.
            Proposta p = Ler(Atual(NovaProposta()).CodProposta);
            var u = (Usuario)SecuritySystem.CurrentUser;
            int ano = DateTime.Now.Year;
            // The number is the current value of the year's sequence; tests in the "app"
            // collection run one at a time, so no other proposal takes a number in between.
            Assert.Equal(Convert.ToInt32(Sql("select value from xpsequencer where name = 'PROPOSTA_" + ano + "'")), p.NumProposta);
            // For number 12 in a given year the text reads "12/<year> - V1 (Parcial)".
            Assert.Equal(p.NumProposta + "/" + ano + " - V1 (Parcial)", p.NumeroProposta);
            Assert.True(p.UltimaVersao && p.SecurityID.Length == 10);
            Assert.Equal(TipoStatusProposta.Aberta, p.Status.TipoStatus);
            Assert.Equal(new[] { u.Registro, u.UN.CodBusinessPessoa }, new[] { p.Responsavel.Registro, p.UN.CodBusinessPessoa });
            // The current-version pointer points back to this first version and has no contract
            // yet.
            Assert.Same(p, p.CodPropostaAtual.CodProposta);
            Assert.Null(p.CodPropostaAtual.CodPropostaContrato);
        }

        [Fact]
        public void J41_ObrigatoriosEmpresasDestinatarioAprovacaoEUnidadeSoParaGerente()
        {
            // A salesman whose role only covers proposals may not edit the unit.
            Logon(false);
            int[] k = Cadastros(), k2 = Cadastros();
            IObjectSpace os = app.CreateObjectSpace();
            var p = os.CreateObject<Proposta>();
            Window w = Abrir(os, p);
            Assert.False(Item<PropertyEditor>(w, "UN").AllowEdit);
            // The IDs of the rules broken by saving an empty proposal are collected.
            var quebradas = Assert.Throws<ValidationException>(() => Salvar(w)).Result.BrokenRules.Select(r => r.Rule.Id).ToList();
            // Except removes the broken IDs from the expected list; an empty result means every
            // listed rule broke, and other rules may break as well.
            Assert.Empty(new[] { "rcFrete", "RQ_Proposta_CodEmpresaSolicit", "RQ_Proposta_CodEmpresaFat", "RQ_Proposta_CodEmpresaContr", "RQ_Proposta_DataValidade", "RQ_Proposta_CanalVenda", "RQ_Proposta_Destinatario2", "RQ_Proposta_CodCondPagamento" }.Except(quebradas));
            // Billing and contracting companies follow the requesting one; a recipient of none of them is cleared.
            p.CodEmpresaSolicit = os.GetObjectByKey<Empresa>(k[0]);
            Assert.Equal(new[] { k[0], k[0] }, new[] { p.CodEmpresaFat.CodBusinessPessoa, p.CodEmpresaContr.CodBusinessPessoa });
            p.Destinatario = os.GetObjectByKey<Contato>(k[1]);
            // The recipient belongs to company k, which is still the requesting company, so
            // changing billing and contracting to k2 keeps it.
            p.CodEmpresaFat = p.CodEmpresaContr = os.GetObjectByKey<Empresa>(k2[0]);
            Assert.NotNull(p.Destinatario);
            p.CodEmpresaSolicit = p.CodEmpresaFat;
            // Now no involved company has the contact, so it is cleared.
            Assert.Null(p.Destinatario);
            // Approval stamps the date; a chosen date keeps its day and takes the current time.
            p.DhAprovacao = null;
            // Status rows are fetched by the integer value of TipoStatusProposta, so those values
            // serve as their keys.
            p.Status = os.GetObjectByKey<StatusProposta>((int)TipoStatusProposta.Aprovada);
            Assert.Equal(DateTime.Today, p.DhAprovacao.Value.Date);
            p.DhAprovacao = new DateTime(2020, 5, 4);
            // A chosen date keeps its day while the time of day is set to the current time, so it
            // is past midnight.
            Assert.True(p.DhAprovacao.Value.Date == new DateTime(2020, 5, 4) && p.DhAprovacao.Value.TimeOfDay > TimeSpan.Zero);
        }

        [Fact]
        public void StatusQueObrigaMotivoEMotivoLimpoAoTrocarDeStatus()
        {
            Logon();
            Window w = NovaProposta();
            Proposta p = Atual(w);
            IObjectSpace os = w.View.ObjectSpace;
            var perdida = os.CreateObject<StatusProposta>();
            perdida.DescStatus = "Perdida " + Guid.NewGuid(); perdida.TipoStatus = TipoStatusProposta.Perdida; perdida.ObrigaMotivo = true;
            var motivo = os.CreateObject<MotivoStatusProposta>(); motivo.DescMotivo = "Preço";
            // The reason is added to the lost status's own reasons, so it is a valid choice for
            // that status.
            perdida.MotivoStatusProposta.Add(motivo);
            p.MotivoStatus = motivo;
            p.Status = perdida;
            // Changing the status clears the reason that was set before it.
            Assert.Null(p.MotivoStatus);
            Assert.Contains("Este Status exige um motivo", Assert.Throws<ValidationException>(() => Salvar(w)).Message);
            p.MotivoStatus = motivo;
            Salvar(w);
            Assert.Equal(motivo.CodMotivo, Ler(p.CodProposta).MotivoStatus.CodMotivo);
            // The reason field is shown only for a status that takes reasons.
            Assert.True(Item<ViewItem>(w, "MotivoStatus").Visible);
            p.Status = os.GetObjectByKey<StatusProposta>((int)TipoStatusProposta.Aberta);
            // Going back to "Aberta" clears the reason and hides the field.
            Assert.Null(p.MotivoStatus);
            Assert.False(Item<ViewItem>(w, "MotivoStatus").Visible);
        }

        [Fact]
        public void J47_FinalizarComAnaliseCriticaObrigatoriaNovaVersaoETrocaDeVersao()
        {
            Logon();
            Window w = NovaProposta();
            Proposta v1 = Atual(w);
            // A new version can only be made from a finalized one.
            Assert.False(Acao(w, "acNovaVersao").Active);
            ((IPreco)v1.Itens[0].OBJs[0]).PrecoFixo = 80;
            Salvar(w);
            // The first line becomes 80 × 10 = 800 and the second stays 50 × 10 = 500, so the
            // total is 1300.
            Assert.Equal(1300, Ler(v1.CodProposta).Valor);
            // With critical analysis required, finalizing fails without an analysis and again
            // while the analysis is not approved.
            using (new Cfg(w.View.ObjectSpace, "ANALISECRITICA_OBRIGATORIA", "S"))
            {
                Assert.Contains("análise crítica", Assert.ThrowsAny<Exception>(() => Exec(w, "acFinalizaVersao")).Message);
                var ac = w.View.ObjectSpace.CreateObject<AnaliseCritica>();
                v1.CodAnaliseCritica = ac;
                Salvar(w);
                Assert.Contains("aprovada", Assert.ThrowsAny<Exception>(() => Exec(w, "acFinalizaVersao")).Message);
                ac.Status = AnaliseCriticaStatus.Aprovado;
                Salvar(w);
                Exec(w, "acFinalizaVersao");
            }
            // Ler shows the finalized status was stored, and finalizing is no longer offered.
            Assert.Equal(StatusVersao.Finalizada, Ler(v1.CodProposta).VersaoStatus);
            Assert.False(Acao(w, "acFinalizaVersao").Active);
            Exec(w, "acNovaVersao");
            // The new version keeps the same proposal number, is version 2, and refers back to v1
            // through VersaoAnterior.
            Proposta v2 = Ler(Atual(w).CodProposta), l1 = v2.VersaoAnterior;
            Assert.Equal(new[] { v1.CodProposta, 2, v1.NumProposta, 2 }, new[] { l1.CodProposta, v2.VersaoNumero, v2.NumProposta, v2.Itens.Count });
            // The new version starts partial with no critical analysis, and the "latest version"
            // flag moves from v1 to v2.
            Assert.True(v2.VersaoStatus == StatusVersao.Parcial && v2.CodAnaliseCritica == null && v2.UltimaVersao && !l1.UltimaVersao);
            // The line values are copied (500 and 800 sorted), followed by the total of 1300.
            Assert.Equal(new decimal?[] { 500, 800, 1300 }, v2.ItensOBJ.Select(l => l.Valor).OrderBy(v => v).Concat(new[] { v2.Valor }));
            Assert.Same(v2, v2.CodPropostaAtual.CodProposta);
            Versao(w, 1);
            Assert.Equal(v1.CodProposta, Atual(w).CodProposta);
            // After switching back to version 1, delete is not offered on the older version.
            Assert.False(w.GetController<DeleteObjectsViewController>().DeleteAction.Active);
        }

        [Fact]
        public void ApagarAUltimaVersaoApagaAsAnterioresOPonteiroEOsItensAtuais()
        {
            Logon();
            Window w = NovaProposta();
            // Year plus number selects every version of this proposal.
            string onde = " where anoproposta = " + Atual(w).AnoProposta + " and numproposta = " + Atual(w).NumProposta;
            Exec(w, "acFinalizaVersao", "acNovaVersao");
            // Two versions exist after a finalize and a new version.
            Assert.Equal(2L, Sql("select count(*) from proposta" + onde));
            SimpleAction apagar = w.GetController<DeleteObjectsViewController>().DeleteAction;
            Assert.True(apagar.Active);
            apagar.DoExecute();
            // Deleting the latest version removes every version, the current-version pointer row,
            // and any current-item rows left without a line.
            Assert.Equal(0L, Sql("select count(*) from proposta" + onde));
            Assert.Equal(0L, Sql("select count(*) from propostaatual" + onde));
            Assert.Equal(0L, Sql("select count(*) from itemobjatual where numitemobj not in (select numitemobj from itemobj where numitemobj is not null)"));
        }

        [Fact]
        public void J45_ItemAtualSegueAVersaoMaisNovaEItemDeContratoNaoSeApaga()
        {
            Logon();
            Window w = NovaProposta();
            Exec(w, "acFinalizaVersao", "acNovaVersao");
            ItemOBJ linha2 = Atual(w).Itens[0].OBJs[0];
            // The current version's line carries version number 2.
            Assert.Equal(2, linha2.VersaoNumero);
            // The current-item record of this line's number points to the version-2 line.
            Assert.Equal(linha2.CodItemOBJ, Ler(Atual(w).CodProposta).Itens[0].OBJs[0].NumItemOBJ.CodItemOBJ.CodItemOBJ);
            // Removing the first version's line keeps the current-item record of the newer line; removing the line of the
            // partial version moves the pointer back to the first version's line.
            ItemOBJ linha1 = linha2.Session.FindObject<ItemOBJ>(CriteriaOperator.Parse("NumItemOBJ = ? and VersaoNumero = 1", linha2.NumItemOBJ));
            w.View.ObjectSpace.Delete(linha1);
            Assert.False(linha2.NumItemOBJ.IsDeleted);
            // Rollback undoes the deletion, which was never saved, so the next case starts from
            // the stored state.
            w.View.ObjectSpace.Rollback();
            ItemOBJ outra2 = Atual(w).Itens[1].OBJs[0];
            ItemOBJ outra1 = outra2.Session.FindObject<ItemOBJ>(CriteriaOperator.Parse("NumItemOBJ = ? and VersaoNumero = 1", outra2.NumItemOBJ));
            w.View.ObjectSpace.Delete(outra2);
            Salvar(w);
            // After saving, the pointer for the deleted version-2 line has gone back to its
            // version-1 line.
            Assert.Equal(outra1.CodItemOBJ, Sql("select coditemobj from itemobjatual where numitemobj = " + outra2.NumItemOBJ.NumItemOBJ));
            Exec(w, "acFinalizaVersao", "acCriarContrato");
            ItemOBJ linhaC = Atual(w).Itens[0].OBJs[0];
            // In a contract, each line's current-item record names that line as its contract line.
            Assert.Same(linhaC, linhaC.NumItemOBJ.CodItemOBJContrato);
            Assert.Contains("Não é possivel apagar itens de um contrato", Assert.ThrowsAny<Exception>(() => w.View.ObjectSpace.Delete(linhaC)).Message);
            // A cancelled contract is deleted with its versions and their lines.
            w.View.ObjectSpace.Rollback();
            Exec(w, "saCancelarContrato");
            Window caixa = app.ShowViewStrategy.LastShownWindow;
            ((UIInputBox)caixa.View.CurrentObject).Valor = Atual(w).NumProposta + "/" + Atual(w).AnoProposta;
            caixa.GetController<DialogController>().AcceptAction.DoExecute();
            string onde = " where anoproposta = " + Atual(w).AnoProposta + " and numproposta = " + Atual(w).NumProposta;
            w.GetController<DeleteObjectsViewController>().DeleteAction.DoExecute();
            // One query returns both counts joined by a space; "0 0" means no versions and no
            // lines of that item number remain.
            Assert.Equal("0 0", Sql("select (select count(*) from proposta" + onde + ") || ' ' || (select count(*) from itemobj where numitemobj = " + linhaC.NumItemOBJ.NumItemOBJ + ")"));
        }

        [Fact]
        public void J52_MudarOrdemMoveOsItensSelecionadosERenumera()
        {
            Logon();
            Window w = NovaProposta();
            Proposta p = Atual(w);
            // A third item is added and saved, so three items can be reordered.
            p.Itens.Add(w.View.ObjectSpace.CreateObject<ItemPropostaEnsaio>());
            Salvar(w);
            // itens is sorted by key; in this test that matches the initial order 1, 2, 3.
            ItemProposta[] itens = p.Itens.OrderBy(i => i.CodItemProposta).ToArray();
            Exec(w, "saPropostaChangeOrder");
            Window janela = app.ShowViewStrategy.LastShownWindow;
            ListPropertyEditor lista = Lista(janela, "Itens");
            lista.ListView.Editor.SetSelection(new[] { itens[2] });
            var subir = (SimpleAction)lista.Frame.GetController<VC_Proposta_Itens_ListView_MudarOrdem>().Actions["saItensPropostaMoveUp"];
            subir.DoExecute();
            // The dialog works on the same instances held in itens: moving the third item up swaps
            // orders 2 and 3, giving 1, 3, 2.
            Assert.Equal(new[] { 1, 3, 2 }, itens.Select(i => i.OrdemItemProposta));
            subir.DoExecute();
            janela.GetController<DialogController>().AcceptAction.DoExecute();
            // A second move up puts it first, giving 2, 3, 1, and accepting the dialog stores that
            // order.
            Assert.Equal(new[] { 2, 3, 1 }, Ler(p.CodProposta).Itens.OrderBy(i => i.CodItemProposta).Select(i => i.OrdemItemProposta));
            // Deleted from the "Itens" list, the item leaves the list and the others are numbered again.
            ListPropertyEditor proprios = Lista(w, "Itens");
            proprios.ListView.Editor.SetSelection(new[] { itens[0] });
            proprios.Frame.GetController<DeleteObjectsViewController>().DeleteAction.DoExecute();
            // The deleted item leaves the nested list at once, and the two remaining items are
            // numbered 1 and 2 again.
            Assert.DoesNotContain(itens[0], proprios.ListView.CollectionSource.List.Cast<ItemProposta>());
            Assert.Equal(new[] { 1, 2 }, itens.Skip(1).Select(i => i.OrdemItemProposta).OrderBy(o => o));
        }

        [Fact]
        public void J53_ValoresSoEmVisualizacaoVersaoAnteriorSemLinksNemFollowsECanalTravado()
        {
            Logon();
            Window w = NovaProposta();
            var dv = (DetailView)w.View;
            dv.ViewEditMode = ViewEditMode.View;
            // In view mode the total is shown and the critical analysis status is hidden; edit
            // mode below shows the reverse.
            Assert.True(Item<ViewItem>(w, "Valor").Visible && !Item<ViewItem>(w, "StatusAnaliseCritica").Visible);
            dv.ViewEditMode = ViewEditMode.Edit;
            Assert.True(!Item<ViewItem>(w, "Valor").Visible && Item<ViewItem>(w, "StatusAnaliseCritica").Visible);
            // The manager may edit the unit and the sales channel.
            Assert.True(Item<PropertyEditor>(w, "UN").AllowEdit && Item<PropertyEditor>(w, "CanalVenda").AllowEdit);
            Exec(w, "acFinalizaVersao", "acNovaVersao");
            Versao(w, 1);
            ((DetailView)w.View).ViewEditMode = ViewEditMode.View;
            Assert.False(Item<ViewItem>(w, "VersaoPosterior").Visible);
            // On an older version in view mode, the later-version link is hidden and follows and
            // the requesting company cannot be edited.
            Assert.False(Item<PropertyEditor>(w, "Follows").AllowEdit || Item<PropertyEditor>(w, "CodEmpresaSolicit").AllowEdit);
            ((DetailView)w.View).ViewEditMode = ViewEditMode.Edit;
            Assert.True(Item<ViewItem>(w, "VersaoPosterior").Visible);
            ((Usuario)SecuritySystem.CurrentUser).CanalVenda = Atual(w).CanalVenda;
            ((DetailView)w.View).ViewEditMode = ViewEditMode.View;
            Assert.False(Item<PropertyEditor>(w, "CanalVenda").AllowEdit);
        }

        [Fact]
        public void J54_MatrizItemContatoComUmaLinhaPorParEMarcacoes()
        {
            Logon();
            Window w = NovaProposta();
            var c2 = w.View.ObjectSpace.CreateObject<Contato>();
            // A second contact of the requesting company, so each of the two items pairs with two
            // contacts.
            c2.DescContato = "Outro"; c2.CodBusinessPessoa = Atual(w).CodEmpresaSolicit;
            Salvar(w);
            ListPropertyEditor lista = Lista(w, "NotificacaoContatos");
            var vc = lista.Frame.GetController<VC_Proposta_NotificacaoContatos_ListView>();
            Action<string> exec = id => ((SimpleAction)vc.Actions[id]).DoExecute();
            string linhas = "select count(*) from itempropostacontato c join itemproposta i on i.coditemproposta = c.coditemproposta where i.codproposta = " + Atual(w).CodProposta;
            exec("saPopulaItemPropostaContato");
            exec("saPopulaItemPropostaContato");
            // Running populate twice still gives 2 items × 2 contacts = 4 rows, with no
            // duplicates.
            Assert.Equal(4L, Sql(linhas));
            lista.ListView.Editor.SetSelection(lista.ListView.CollectionSource.List.Cast<ItemPropostaContato>().Where(c => c.CodContato == c2).ToList());
            exec("saNotificacaoLaudo");
            // Marking the selected rows for c2 sets report notification on its two rows only.
            Assert.Equal(2L, Sql(linhas + " and c.notificacaolaudo and c.codcontato = " + c2.CodContato));
            w.View.ObjectSpace.Delete(c2);
            Salvar(w);
            exec("saPopulaItemPropostaContato");
            // After c2 is deleted, populating leaves only the first contact's two rows.
            Assert.Equal(2L, Sql(linhas));
        }

        [Fact]
        public void J55_PlanoDeAmostragemVaiParaAsPlanilhasDasAmostrasColetadas()
        {
            Logon();
            IObjectSpace os = app.CreateObjectSpace();
            // The constants are created in os without a commit; they are committed with the order
            // below.
            Func<int, string, Constantes> cons = (g, a) => { var k = os.CreateObject<Constantes>(); k.GruConsts = g; k.Abrev = a; return k; };
            Constantes acom = cons(121, "ACOM"), livre = cons(121, "LIVR"), dificil = cons(124, "DIFI");
            Window w = Contrato();
            // The sheet key is derived from the proposal key, so each run uses its own sheet.
            decimal planilha = 700000000000000m + Atual(w).CodProposta;
            ContratoTests.Ordem(os, Atual(w), planilha, "C");
            os.CommitChanges();
            Exec(w, "acNovaVersao");
            PropostaPlano plano = Atual(w).Plano;
            // The new version has a sampling plan, stored with it.
            Assert.NotNull(Ler(Atual(w).CodProposta).Plano);
            os = w.View.ObjectSpace;
            plano.ConsAcessibilidade = os.GetObject(acom);
            plano.DescAcompanhamento = "Com o técnico";
            ViewItem desc = ((DetailView)w.View).FindItem("Plano.DescDificilAcesso");
            Assert.False(desc.Visible);
            plano.ConsCondicoes = os.GetObject(dificil);
            // The hard-access description appears only once the conditions constant is "DIFI".
            Assert.True(desc.Visible);
            plano.DescDificilAcesso = "Barco";
            Salvar(w);
            var folha = app.CreateObjectSpace().GetObjectByKey<BeltaTia.Module.BusinessObjects.PlanColetInfGeral>(planilha);
            // Saving copies the plan's constants and texts into the collected sample's sheet.
            Assert.Equal(new[] { "ACOM", "Com o técnico", "DIFI", "Barco" }, new[] { folha.ConsAcessibilidade.Abrev, folha.DescAcompanhamento, folha.ConsCondicoes.Abrev, folha.DescDificilAcesso });
            plano.ConsAcessibilidade = os.GetObject(livre);
            // Changing accessibility away from the accompanied option empties its description.
            Assert.Equal("", plano.DescAcompanhamento);
        }

        [Fact]
        public void J56_FollowsArquivosEObservacoesComAutorEHora()
        {
            Logon();
            Window w = NovaProposta();
            Proposta p = Atual(w);
            IObjectSpace os = w.View.ObjectSpace;
            var u = (Usuario)SecuritySystem.CurrentUser;
            var f = os.CreateObject<PropostaFollow>(); p.Follows.Add(f);
            var arq = os.CreateObject<PropostaArquivo>(); p.Arquivos.Add(arq);
            var obs = os.CreateObject<ItemPropostaOBS>(); p.Itens[0].Observacoes.Add(obs);
            var eo = os.CreateObject<EmpresaOBS>(); eo.CodBusinessPessoa = p.CodEmpresaSolicit;
            // Each record is stamped with the current time on creation.
            Assert.All(new[] { f.DataFollow, arq.DhPropostaArquivo, obs.DhItemPropostaOBS, eo.DhEmpresaOBS }, d => Assert.True((DateTime.Now - d).TotalMinutes < 1));
            Assert.Equal(new[] { u.Registro, u.Registro }, new[] { arq.UsuarioLogado.Registro, eo.UsuarioLogado.Registro });
            // The observation records the author's login instead of the user object.
            Assert.Equal(u.NomeLogin, obs.AutorItemPropostaOBS);
            f.DataFollow = DateTime.Today.AddDays(-1);
            Salvar(w);
            Exec(w, "acFinalizaVersao", "acNovaVersao");
            // After a new version the new version holds the same file record, by key.
            Assert.Equal(arq.CodPropostaArquivo, Atual(w).Arquivos.Single().CodPropostaArquivo);
            ListPropertyEditor follows = Lista(w, "Follows");
            var aparencia = follows.Frame.GetController<AppearanceController>();
            // A follow dated yesterday has its description cell painted LightCoral.
            Assert.Equal(System.Drawing.Color.LightCoral, aparencia.GetCellAppearance("DescFollow", follows.ListView.CollectionSource.List[0]).BackColor);
        }
    }
}
