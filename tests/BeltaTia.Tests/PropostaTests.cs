using System;
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Xpo;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class PropostaTests
    {
        readonly AppFixture fixture;
        public PropostaTests(AppFixture fixture) { this.fixture = fixture; }

        // A new start with a new salesman logged on; his role grants everything or only proposals.
        XafApplication Logon(bool gerente = true) { return Logon(fixture, gerente); }
        internal static XafApplication Logon(AppFixture fixture, bool gerente)
        {
            XafApplication app = fixture.CreateApplication();
            IObjectSpace os = app.CreateObjectSpace();
            var u = os.CreateObject<Usuario>();
            u.NomeLogin = u.Nome = "vendedor" + Guid.NewGuid().ToString("N").Substring(0, 8);
            u.SetPassword("senha");
            var r = os.CreateObject<RegraAcesso>();
            r.NomeRegraAcesso = u.NomeLogin;
            ((DevExpress.Persistent.Base.Security.ICustomizableRole)r).AddPermission(new ObjectAccessPermission(gerente ? typeof(object) : typeof(Proposta), ObjectAccess.AllAccess));
            u.Regras.Add(r);
            os.CommitChanges();
            app.Logon(new AuthenticationBeltatiaLogonParameters { UserName = u.NomeLogin, Password = "senha" });
            return app;
        }

        // System statuses (key = TipoStatusProposta), a company with a contact, payment data and two generic products.
        internal static int[] Cadastros(XafApplication app, TipoCadastro cadastro = TipoCadastro.Definitivo)
        {
            IObjectSpace os = app.CreateObjectSpace();
            foreach (TipoStatusProposta t in new[] { TipoStatusProposta.Aberta, TipoStatusProposta.Aprovada, TipoStatusProposta.NAprovada })
                if (os.GetObjectByKey<StatusProposta>((int)t) == null)
                {
                    var s = os.CreateObject<StatusProposta>();
                    s.CodStatus = (int)t; s.TipoStatus = t; s.DescStatus = t.ToString(); s.Sistema = true;
                }
            string tag = Guid.NewGuid().ToString("N").Substring(0, 8);
            var e = os.CreateObject<Empresa>();
            e.TpoPessoa = TipoPessoa.Juridica; e.Nome = "Empresa " + tag; e.NomeFantasia = "E" + tag; e.CNPJ = "11.222.333/0001-81";
            e.InscrEstadualIsento = e.InscrMunicipalIsento = true; e.Cadastro = cadastro;
            var c = os.CreateObject<Contato>();
            c.DescContato = "Contato " + tag; c.CodBusinessPessoa = e;
            var cv = os.CreateObject<CanaldeVenda>(); cv.TpoPessoa = TipoPessoa.Juridica; cv.Nome = "Canal " + tag; cv.NomeFantasia = "C" + tag;
            var cp = os.CreateObject<CondPagamento>(); cp.DescCondPagamento = "30 dias";
            var fp = os.CreateObject<FormaPagamento>(); fp.DescFormaPagamento = "Boleto";
            var g1 = os.CreateObject<OBJComercialGenerico>(); g1.Nome = "Coleta " + tag; g1.PrecoFixo = 100;
            var g2 = os.CreateObject<OBJComercialGenerico>(); g2.Nome = "Laudo " + tag; g2.PrecoFixo = 50;
            os.CommitChanges();
            return new[] { e.CodBusinessPessoa, c.CodContato, cp.CodCondPagamento, fp.CodFormaPagamento, g1.CodObjComercial, g2.CodObjComercial, cv.CodBusinessPessoa };
        }

        internal static Window Abrir(XafApplication app, IObjectSpace os, object obj, string viewId = "Proposta_DetailView")
        {
            Window w = app.CreateWindow(TemplateContext.View, null, false);
            w.SetView(app.CreateDetailView(os, viewId, true, obj));
            return w;
        }

        // A new proposal filled in and saved through its detail view, then opened again as from the list.
        internal static Window NovaProposta(XafApplication app, int[] k)
        {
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
                item.DescitemProposta = "Item " + prod;
                p.Itens.Add(item);
                item.AdicionaProduto(os.GetObjectByKey<OBJComercial>(prod)).Qtd = 10;
            }
            Salvar(Abrir(app, os, p));
            IObjectSpace os2 = app.CreateObjectSpace();
            return Abrir(app, os2, os2.GetObjectByKey<Proposta>(p.CodProposta));
        }

        internal static SimpleAction Acao(Window w, string id) { return (SimpleAction)w.GetController<PropostaController>().Actions[id]; }

        internal static Proposta Ler(XafApplication app, int cod) { return app.CreateObjectSpace().GetObjectByKey<Proposta>(cod); }

        [Fact]
        public void J40_NovaPropostaNumeradaNaPrimeiraGravacaoComPadroesDoUsuario()
        {
            XafApplication app = Logon();
            Window w = NovaProposta(app, Cadastros(app));
            Proposta p = Ler(app, ((Proposta)w.View.CurrentObject).CodProposta);
            Usuario admin = (Usuario)SecuritySystem.CurrentUser;
            int ano = DateTime.Now.Year;
            Assert.Equal(ano, p.AnoProposta);
            Assert.Equal(Convert.ToInt32(fixture.Scalar("select value from xpsequencer where name = 'PROPOSTA_" + ano + "'")), p.NumProposta);
            Assert.Equal(p.NumProposta + "/" + ano + " - V1 (Parcial)", p.NumeroProposta);
            Assert.True(p.UltimaVersao);
            Assert.Equal(TipoStatusProposta.Aberta, p.Status.TipoStatus);
            Assert.Equal(admin.Registro, p.Responsavel.Registro);
            Assert.Equal(admin.UN.CodBusinessPessoa, p.UN.CodBusinessPessoa);
            Assert.Equal(10, p.SecurityID.Length);
            Assert.Same(p, p.CodPropostaAtual.CodProposta);
            Assert.Null(p.CodPropostaAtual.CodPropostaContrato);
        }

        [Fact]
        public void J41_RegrasDeEdicaoEmpresasDestinatarioFreteEAprovacao()
        {
            XafApplication app = Logon();
            int[] k = Cadastros(app), k2 = Cadastros(app);
            IObjectSpace os = app.CreateObjectSpace();
            var p = os.CreateObject<Proposta>();
            Assert.Equal(ResponsabilidadeFrete.Indefinido, p.Frete);
            Window w = Abrir(app, os, p);
            var erro = Assert.Throws<DevExpress.Persistent.Validation.ValidationException>(() => w.GetController<ModificationsController>().SaveAction.DoExecute());
            var quebradas = erro.Result.BrokenRules.Select(r => r.Rule.Id).ToList();
            foreach (string id in new[] { "rcFrete", "RQ_Proposta_CodEmpresaSolicit", "RQ_Proposta_CodEmpresaFat", "RQ_Proposta_CodEmpresaContr", "RQ_Proposta_DataValidade", "RQ_Proposta_CanalVenda", "RQ_Proposta_Destinatario2", "RQ_Proposta_CodCondPagamento" })
                Assert.Contains(id, quebradas);
            // Billing and contracting companies follow the requesting one; a recipient of none of them is cleared.
            p.CodEmpresaSolicit = os.GetObjectByKey<Empresa>(k[0]);
            Assert.Equal(k[0], p.CodEmpresaFat.CodBusinessPessoa);
            Assert.Equal(k[0], p.CodEmpresaContr.CodBusinessPessoa);
            p.Destinatario = os.GetObjectByKey<Contato>(k[1]);
            p.CodEmpresaFat = p.CodEmpresaContr = os.GetObjectByKey<Empresa>(k2[0]);
            Assert.NotNull(p.Destinatario);
            p.CodEmpresaSolicit = os.GetObjectByKey<Empresa>(k2[0]);
            Assert.Null(p.Destinatario);
            // Approval stamps the date; a chosen date keeps its day and takes the current time.
            p.DhAprovacao = null;
            p.Status = os.GetObjectByKey<StatusProposta>((int)TipoStatusProposta.Aprovada);
            Assert.Equal(DateTime.Today, p.DhAprovacao.Value.Date);
            p.DhAprovacao = new DateTime(2020, 5, 4);
            Assert.Equal(new DateTime(2020, 5, 4), p.DhAprovacao.Value.Date);
            Assert.NotEqual(TimeSpan.Zero, p.DhAprovacao.Value.TimeOfDay);
        }

        // Sets a CFGNetC setting until disposed.
        internal sealed class Cfg : IDisposable
        {
            readonly XafApplication app; readonly string key;
            public Cfg(XafApplication app, string key, string value)
            {
                this.app = app; this.key = key;
                IObjectSpace os = app.CreateObjectSpace();
                var c = os.GetObjectByKey<CFGNetC>(key) ?? os.CreateObject<CFGNetC>();
                c.PARAMNETC = key; c.VALORNETC = value;
                os.CommitChanges();
            }
            public void Dispose()
            {
                IObjectSpace os = app.CreateObjectSpace();
                os.Delete(os.GetObjectByKey<CFGNetC>(key));
                os.CommitChanges();
            }
        }

        internal static void Salvar(Window w) { w.GetController<ModificationsController>().SaveAction.DoExecute(); }

        [Fact]
        public void J47_FinalizarComAnaliseCriticaObrigatoriaNovaVersaoETrocaDeVersao()
        {
            XafApplication app = Logon();
            Window w = NovaProposta(app, Cadastros(app));
            var v1 = (Proposta)w.View.CurrentObject;
            Assert.True(Acao(w, "acFinalizaVersao").Active);
            Assert.False(Acao(w, "acNovaVersao").Active);
            using (new Cfg(app, "ANALISECRITICA_OBRIGATORIA", "S"))
            {
                Assert.Contains("análise crítica", Assert.ThrowsAny<Exception>(() => Acao(w, "acFinalizaVersao").DoExecute()).Message);
                var ac = w.View.ObjectSpace.CreateObject<AnaliseCritica>();
                v1.CodAnaliseCritica = ac;
                Salvar(w);
                Assert.Contains("aprovada", Assert.ThrowsAny<Exception>(() => Acao(w, "acFinalizaVersao").DoExecute()).Message);
                ac.Status = AnaliseCriticaStatus.Aprovado;
                Salvar(w);
                Acao(w, "acFinalizaVersao").DoExecute();
            }
            Assert.Equal(StatusVersao.Finalizada, Ler(app, v1.CodProposta).VersaoStatus);
            Assert.False(Acao(w, "acFinalizaVersao").Active);
            Acao(w, "acNovaVersao").DoExecute();
            var v2 = (Proposta)w.View.CurrentObject;
            Proposta l2 = Ler(app, v2.CodProposta), l1 = l2.VersaoAnterior;
            Assert.Equal(v1.CodProposta, l1.CodProposta);
            Assert.Equal(new[] { 2, v1.NumProposta }, new[] { l2.VersaoNumero, l2.NumProposta });
            Assert.Equal(StatusVersao.Parcial, l2.VersaoStatus);
            Assert.Null(l2.CodAnaliseCritica);
            Assert.True(l2.UltimaVersao && !l1.UltimaVersao);
            Assert.Same(l2, l2.CodPropostaAtual.CodProposta);
            Assert.Equal(2, l2.Itens.Count);
            SingleChoiceAction versoes = (SingleChoiceAction)w.GetController<PropostaController>().Actions["scaVersoes"];
            Assert.Equal(2, versoes.Items.Count);
            versoes.DoExecute(versoes.Items.First(i => ((Proposta)i.Data).VersaoNumero == 1));
            Assert.Equal(v1.CodProposta, ((Proposta)w.View.CurrentObject).CodProposta);
            Assert.False(w.GetController<DeleteObjectsViewController>().DeleteAction.Active);
        }

        [Fact]
        public void ApagarAUltimaVersaoApagaAsAnterioresOPonteiroEOsItensAtuais()
        {
            XafApplication app = Logon();
            Window w = NovaProposta(app, Cadastros(app));
            var v1 = (Proposta)w.View.CurrentObject;
            Acao(w, "acFinalizaVersao").DoExecute();
            Acao(w, "acNovaVersao").DoExecute();
            string onde = " where anoproposta = " + v1.AnoProposta + " and numproposta = " + v1.NumProposta;
            string itens = "select count(*) from itemobjatual where numitemobj in (select numitemobj from itemobj i join itemproposta p on p.coditemproposta = i.coditemproposta join proposta v on v.codproposta = p.codproposta" + onde + ")";
            Assert.Equal(2L, fixture.Scalar("select count(*) from proposta" + onde));
            Assert.Equal(2L, fixture.Scalar(itens));
            DeleteObjectsViewController apagar = w.GetController<DeleteObjectsViewController>();
            Assert.True(apagar.DeleteAction.Active);
            apagar.DeleteAction.DoExecute();
            Assert.Equal(0L, fixture.Scalar("select count(*) from proposta" + onde));
            Assert.Equal(0L, fixture.Scalar("select count(*) from propostaatual" + onde));
            Assert.Equal(0L, fixture.Scalar("select count(*) from itemobjatual where numitemobj not in (select numitemobj from itemobj where numitemobj is not null)"));
        }

        [Fact]
        public void J45_ItemAtualSegueAVersaoMaisNovaEItemDeContratoNaoSeApaga()
        {
            XafApplication app = Logon();
            Window w = NovaProposta(app, Cadastros(app));
            Acao(w, "acFinalizaVersao").DoExecute();
            Acao(w, "acNovaVersao").DoExecute();
            var v2 = (Proposta)w.View.CurrentObject;
            ItemOBJ linha2 = v2.Itens[0].OBJs[0];
            Assert.Equal(2, linha2.VersaoNumero);
            Assert.Equal(linha2.CodItemOBJ, Ler(app, v2.CodProposta).Itens[0].OBJs[0].NumItemOBJ.CodItemOBJ.CodItemOBJ);
            Assert.True(v2.Itens[0].NumItemProposta > 0);
            // Removing the line of the partial version moves the pointer back to the first version's line.
            ItemOBJ linha1 = linha2.NumItemOBJ.CodItemOBJ.Session.FindObject<ItemOBJ>(CriteriaOperator.Parse("NumItemOBJ = ? and VersaoNumero = 1", linha2.NumItemOBJ));
            w.View.ObjectSpace.Delete(linha2);
            Assert.Same(linha1, linha1.NumItemOBJ.CodItemOBJ);
            w.View.ObjectSpace.Rollback();
            Acao(w, "acFinalizaVersao").DoExecute();
            Acao(w, "acCriarContrato").DoExecute();
            var c = (Proposta)w.View.CurrentObject;
            ItemOBJ linhaC = c.Itens[0].OBJs[0];
            Assert.Same(linhaC, linhaC.NumItemOBJ.CodItemOBJContrato);
            Assert.Contains("Não é possivel apagar itens de um contrato", Assert.ThrowsAny<Exception>(() => w.View.ObjectSpace.Delete(linhaC)).Message);
        }

        // A proposal saved, finalized and turned into a contract through its detail view.
        internal static Window Contrato(XafApplication app, int[] k)
        {
            Window w = NovaProposta(app, k);
            Acao(w, "acFinalizaVersao").DoExecute();
            Acao(w, "acCriarContrato").DoExecute();
            return w;
        }

        [Fact]
        public void J48_PropostaFinalizadaViraContratoMasNaoComEmpresaProvisoria()
        {
            XafApplication app = Logon();
            Window w = NovaProposta(app, Cadastros(app, TipoCadastro.Provisorio));
            Acao(w, "acFinalizaVersao").DoExecute();
            Assert.Contains("solicitante é provisório", Assert.ThrowsAny<Exception>(() => Acao(w, "acCriarContrato").DoExecute()).Message);
            w = NovaProposta(app, Cadastros(app));
            Acao(w, "acFinalizaVersao").DoExecute();
            Assert.Contains("não foi aprovada pelo cliente", Acao(w, "acCriarContrato").ConfirmationMessage);
            Acao(w, "acCriarContrato").DoExecute();
            Assert.Equal("Contrato_DetailView", w.View.Id);
            Proposta c = Ler(app, ((Proposta)w.View.CurrentObject).CodProposta);
            Assert.True(c.Contrato && c.UltimaVersao);
            Assert.Equal(TipoStatusProposta.Aprovada, c.Status.TipoStatus);
            Assert.Equal(DateTime.Today, c.DataInicioContrato.Value.Date);
            Assert.Same(c, c.CodPropostaAtual.CodPropostaContrato);
            Assert.All(c.ItensOBJ, l => Assert.Same(l, l.NumItemOBJ.CodItemOBJContrato));
            Assert.True(Acao(w, "saCancelarContrato").Active);
            Assert.True(Acao(w, "acNovaVersao").Active);
        }

        [Fact]
        public void J49_CopiaDeContratoViraPropostaNovaIndependente()
        {
            XafApplication app = Logon();
            Window w = Contrato(app, Cadastros(app));
            var c = (Proposta)w.View.CurrentObject;
            for (int i = 0; i < 2; i++) c.Follows.Add(w.View.ObjectSpace.CreateObject<PropostaFollow>());
            Salvar(w);
            Acao(w, "acCopiaPropsota").DoExecute();
            Proposta n = Ler(app, ((Proposta)w.View.CurrentObject).CodProposta);
            Assert.NotEqual(c.NumProposta, n.NumProposta);
            Assert.Equal(1, n.VersaoNumero);
            Assert.False(n.Contrato);
            Assert.Equal(StatusVersao.Parcial, n.VersaoStatus);
            Assert.Equal(TipoStatusProposta.Aberta, n.Status.TipoStatus);
            Assert.Null(n.DataInicioContrato);
            Assert.Empty(n.Follows);
            Assert.Same(n, n.CodPropostaAtual.CodProposta);
            Assert.Equal(2, n.ItensOBJ.Count);
            Assert.All(n.ItensOBJ, l => { Assert.Same(l, l.NumItemOBJ.CodItemOBJ); Assert.Null(l.NumItemOBJ.CodItemOBJContrato); });
            Assert.Empty(n.Itens.Select(i => i.NumItemProposta).Intersect(c.Itens.Select(i => i.NumItemProposta)));
            Assert.Equal(2, Ler(app, c.CodProposta).Follows.Count);
        }
    }
}
