using System;
using System.Linq;
using BeltaTia.Module;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.SystemModule;
using Xunit;
using static BeltaTia.Tests.PropostaTests;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class ContratoTests
    {
        readonly AppFixture fixture;
        public ContratoTests(AppFixture fixture) { this.fixture = fixture; }
        static decimal amostra = DateTime.Now.Year * 100000000000m + DateTime.Now.Ticks % 10000000 * 1000;

        // A service order of the contract with its first line (one execution); with a sheet, one sample of the given status.
        static OrdemServico Ordem(IObjectSpace os, Proposta contrato, decimal? planilha, string statusAmostra)
        {
            var o = os.CreateObject<OrdemServico>();
            o.CodPropostaAtual = os.GetObject(contrato.CodPropostaAtual);
            o.CodPlanilha = planilha;
            var linha = os.CreateObject<OrdemServicoItemOBJ>();
            linha.NumItemOBJ = os.GetObject(contrato.Itens.OrderBy(i => i.CodItemProposta).First().OBJs[0].NumItemOBJ);
            o.ItensOBJ.Add(linha);
            linha.Qtd = 1;
            if (statusAmostra != null)
            {
                var a = os.CreateObject<Amostra>();
                a.AMOSTRA = ++amostra; a.STATUSAMO = statusAmostra; a.CODPLANCOLET = planilha.Value;
                var oa = os.CreateObject<OrdemServicoAmostra>(); oa.CodOrdemServico = o; oa.Amostra = a;
                var e = os.CreateObject<OsItemOBJExecAmostra>(); e.Amostra = a; e.NumOperacao = 2;
                linha.OsItemOBJExecs.Add(e);
                var p = os.CreateObject<BeltaTia.Module.BusinessObjects.PlanColetInfGeral>(); p.CODPLANCOLET = planilha.Value;
            }
            return o;
        }

        [Fact]
        public void J50_CancelarContratoApagaOrdensSemColetaSoComONumeroDigitado()
        {
            XafApplication app = Logon(fixture, true);
            Window w = Contrato(app, Cadastros(app));
            var c = (Proposta)w.View.CurrentObject;
            IObjectSpace os = app.CreateObjectSpace();
            OrdemServico semColeta = Ordem(os, c, 900000000000001m + c.CodProposta * 10, "A"), coletada = Ordem(os, c, 900000000000002m + c.CodProposta * 10, "C");
            os.CommitChanges();
            // Plain editing cannot cancel.
            c.StatusContrato = StatusContrato.Cancelado;
            Salvar(w);
            Assert.Equal(StatusContrato.Andamento, Ler(app, c.CodProposta).StatusContrato);
            Assert.Contains("utilize o botão 'Cancelar Contrato'", Mensagem(app));
            Assert.Contains("incorreto", CancelarDigitando(app, w, "0/" + c.AnoProposta));
            Assert.Equal(StatusContrato.Andamento, Ler(app, c.CodProposta).StatusContrato);
            Assert.Contains("cancelado com sucesso", CancelarDigitando(app, w, " " + c.NumProposta + "/" + c.AnoProposta));
            Assert.Equal(StatusContrato.Cancelado, Ler(app, c.CodProposta).StatusContrato);
            Assert.Equal(0L, fixture.Scalar("select count(*) from ordemservico where codordemservico = " + semColeta.CodOrdemServico));
            Assert.Equal(0L, fixture.Scalar("select count(*) from amostra a join ordemservicoamostra o on o.amostra = a.amostra where o.codordemservico = " + semColeta.CodOrdemServico));
            Assert.Equal(0L, fixture.Scalar("select count(*) from plancoletinfgeral where codplancolet = " + semColeta.CodPlanilha));
            Assert.Equal(1L, fixture.Scalar("select count(*) from ordemservico where codordemservico = " + coletada.CodOrdemServico));
            Assert.False(Acao(w, "saCancelarContrato").Active);
        }

        static string Mensagem(XafApplication app) { return ((UIMessageContainerObject)app.ShowViewStrategy.LastShownWindow.View.CurrentObject).Mensagem; }

        // The user types the confirmation into the input box and accepts; gives the message shown.
        static string CancelarDigitando(XafApplication app, Window w, string texto)
        {
            Acao(w, "saCancelarContrato").DoExecute();
            Window caixa = app.ShowViewStrategy.LastShownWindow;
            ((UIInputBox)caixa.View.CurrentObject).Valor = texto;
            caixa.GetController<DialogController>().AcceptAction.DoExecute();
            return Mensagem(app);
        }

        [Fact]
        public void J51_ReplicarLevaOsItensDoContratoAsOrdensSemPlanilhaEAsAmostrasNaoColetadas()
        {
            XafApplication app = Logon(fixture, true);
            Window w = Contrato(app, Cadastros(app));
            var c = (Proposta)w.View.CurrentObject;
            IObjectSpace os = app.CreateObjectSpace();
            OrdemServico programada = Ordem(os, c, null, null), agendada = Ordem(os, c, 800000000000001m + c.CodProposta * 10, "A"), coletada = Ordem(os, c, 800000000000002m + c.CodProposta * 10, "C");
            os.CommitChanges();
            Acao(w, "paReplicarAlteracoes").DoExecute();
            Func<OrdemServico, string, object> q = (o, sql) => fixture.Scalar(sql + " from ordemservicoitemobj i left join ositemobjexec e on e.codordemservicoitemobj = i.codordemservicoitemobj where i.codordemservico = " + o.CodOrdemServico);
            Assert.Equal(2L, q(programada, "select count(distinct i.numitemobj)"));
            Assert.Equal(2L, q(programada, "select count(e.*)"));
            Assert.Equal(2L, q(agendada, "select count(e.amostra)"));
            Assert.Equal("1,1", fixture.Scalar("select string_agg(qtd::text, ',') from ordemservicoitemobj where codordemservico = " + agendada.CodOrdemServico));
            Assert.Equal(1L, q(coletada, "select count(e.amostra)"));
            Assert.Contains("replicadas com sucesso", Mensagem(app));
        }
    }
}
