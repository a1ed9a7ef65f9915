/*
 * Covers the contract life of a proposal: turning a finished version into a contract, copying a
 * contract into an independent new proposal, cancelling it, and replicating its changes to service
 * orders. The PropostaBase helpers run actions on a shown window and read results back through
 * fresh object spaces or SQL. Ordem builds service orders in a separate object space, which must
 * be committed before the contract action runs so the action finds them. Mensagem reads the text
 * of whatever message window was shown last.
 */
using System;
using System.Linq;
using BeltaTia.Module;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class ContratoTests : PropostaBase
    {
        public ContratoTests(AppFixture fixture) : base(fixture) { }
        /// <summary>
        /// The key is the current year times 10^11 plus (Ticks mod 10^7) times 1000. For a
        /// remainder of 1234567 that adds 1234567000, and each ++ then leaves room for 999 samples
        /// in that slot. The field is static, so keys keep rising across tests in the same process.
        /// </summary>
        static decimal amostra = DateTime.Now.Year * 100000000000m + DateTime.Now.Ticks % 10000000 * 1000;

        // A service order of the contract with its first line (one execution); with a sheet, a sample of the given status.
        internal static OrdemServico Ordem(IObjectSpace os, Proposta contrato, decimal? planilha, string statusAmostra)
        {
            var o = os.CreateObject<OrdemServico>();
            o.CodPropostaAtual = os.GetObject(contrato.CodPropostaAtual);
            o.CodPlanilha = planilha;
            var linha = os.CreateObject<OrdemServicoItemOBJ>();
            // The line uses the first OBJ of the contract's lowest-numbered item, so the contract
            // needs at least one item.
            linha.NumItemOBJ = os.GetObject(contrato.Itens.OrderBy(i => i.CodItemProposta).First().OBJs[0].NumItemOBJ);
            o.ItensOBJ.Add(linha);
            linha.Qtd = 1;
            // Without a status, the order has its line but no sample or sheet.
            if (statusAmostra == null) return o;
            // When a status is given the sheet is required, because planilha.Value throws on null.
            var a = os.CreateObject<Amostra>(); a.AMOSTRA = ++amostra; a.STATUSAMO = statusAmostra; a.CODPLANCOLET = planilha.Value;
            var oa = os.CreateObject<OrdemServicoAmostra>(); oa.CodOrdemServico = o; oa.Amostra = a;
            var e = os.CreateObject<OsItemOBJExecAmostra>(); e.Amostra = a; e.NumOperacao = 2; linha.OsItemOBJExecs.Add(e);
            // A general-information row for the sheet is created; a successful cancellation is
            // expected to delete it.
            os.CreateObject<BeltaTia.Module.BusinessObjects.PlanColetInfGeral>().CODPLANCOLET = planilha.Value;
            return o;
        }

        /// <summary>
        /// The cast throws if the last shown window is not a message.
        /// </summary>
        string Mensagem() { return ((UIMessageContainerObject)app.ShowViewStrategy.LastShownWindow.View.CurrentObject).Mensagem; }

        /// <summary>
        /// A provisional requesting company blocks contract creation even after the version is
        /// finished. With a normal company, the action warns that the client has not approved, then
        /// opens the contract with its dates, status and item links set.
        /// </summary>
        [Fact]
        public void J48_PropostaFinalizadaViraContratoMasNaoComEmpresaProvisoria()
        {
            Logon();
            Window w = NovaProposta(Cadastros(TipoCadastro.Provisorio));
            Exec(w, "acFinalizaVersao");
            Assert.Contains("solicitante é provisório", Assert.ThrowsAny<Exception>(() => Exec(w, "acCriarContrato")).Message);
            w = NovaProposta();
            Exec(w, "acFinalizaVersao");
            Assert.Contains("não foi aprovada pelo cliente", Acao(w, "acCriarContrato").ConfirmationMessage);
            Exec(w, "acCriarContrato");
            Assert.Equal("Contrato_DetailView", w.View.Id);
            // The contract carries both OBJ lines of the proposal.
            Assert.Equal(2, Lista(w, "ItensOBJ").ListView.CollectionSource.List.Count);
            Proposta c = Ler(Atual(w).CodProposta);
            Assert.True(c.Contrato && c.UltimaVersao && c.DataInicioContrato.Value.Date == DateTime.Today);
            Assert.Equal(TipoStatusProposta.Aprovada, c.Status.TipoStatus);
            Assert.Same(c, c.CodPropostaAtual.CodPropostaContrato);
            // Each contract line is recorded back on its item as the contract's line.
            Assert.All(c.ItensOBJ, l => Assert.Same(l, l.NumItemOBJ.CodItemOBJContrato));
            Assert.True(Acao(w, "saCancelarContrato").Active && Acao(w, "acNovaVersao").Active);
        }

        [Fact]
        public void J49_CopiaDeContratoViraPropostaNovaIndependenteSemFollows()
        {
            Logon();
            Window w = Contrato();
            Proposta c = Atual(w);
            // The two follow-ups are saved on the contract. The copy must start without them while
            // the original keeps both.
            for (int i = 0; i < 2; i++) c.Follows.Add(w.View.ObjectSpace.CreateObject<PropostaFollow>());
            Salvar(w);
            Exec(w, "acCopiaPropsota");
            Proposta n = Ler(Atual(w).CodProposta);
            Assert.NotEqual(c.NumProposta, n.NumProposta);
            Assert.True(n.VersaoNumero == 1 && !n.Contrato && n.VersaoStatus == StatusVersao.Parcial && n.DataInicioContrato == null);
            Assert.Equal(TipoStatusProposta.Aberta, n.Status.TipoStatus);
            Assert.Empty(n.Follows);
            Assert.Equal(2, Ler(c.CodProposta).Follows.Count);
            Assert.Same(n, n.CodPropostaAtual.CodProposta);
            // The sorted line values 500 and 1000 are followed by the proposal total of 1500.
            Assert.Equal(new decimal?[] { 500, 1000, 1500 }, n.ItensOBJ.Select(l => l.Valor).OrderBy(v => v).Concat(new[] { n.Valor }));
            Assert.All(n.ItensOBJ, l => Assert.True(l.NumItemOBJ.CodItemOBJ == l && l.NumItemOBJ.CodItemOBJContrato == null));
            // The copy's items get new numbers, so none is shared with the contract.
            Assert.Empty(n.Itens.Select(i => i.NumItemProposta).Intersect(c.Itens.Select(i => i.NumItemProposta)));
        }

        // The user types the confirmation into the input box and accepts; gives the message shown.
        string CancelarDigitando(Window w, string texto)
        {
            Exec(w, "saCancelarContrato");
            Window caixa = app.ShowViewStrategy.LastShownWindow;
            ((UIInputBox)caixa.View.CurrentObject).Valor = texto;
            caixa.GetController<DialogController>().AcceptAction.DoExecute();
            return Mensagem();
        }

        /// <summary>
        /// Editing the status field does not cancel the contract; only the cancel action does, and
        /// only when the typed "number/year" matches. Cancelling deletes the orders whose samples
        /// were not collected.
        /// </summary>
        [Fact]
        public void J50_CancelarApagaAsOrdensSemColetaSoComONumeroDigitadoENaoPorEdicao()
        {
            Logon();
            Window w = Contrato();
            Proposta c = Atual(w);
            IObjectSpace os = app.CreateObjectSpace();
            // The sheet keys depend on the contract: CodProposta 7 gives ...071 and ...072, so
            // runs and orders never clash.
            OrdemServico semColeta = Ordem(os, c, 900000000000001m + c.CodProposta * 10, "A"), coletada = Ordem(os, c, 900000000000002m + c.CodProposta * 10, "C");
            os.CommitChanges();
            c.StatusContrato = StatusContrato.Cancelado;
            Salvar(w);
            Assert.Equal(StatusContrato.Andamento, Ler(c.CodProposta).StatusContrato);
            Assert.Contains("utilize o botão 'Cancelar Contrato'", Mensagem());
            // A wrong number leaves the contract in progress.
            Assert.Contains("incorreto", CancelarDigitando(w, "0/" + c.AnoProposta));
            Assert.Equal(StatusContrato.Andamento, Ler(c.CodProposta).StatusContrato);
            // A leading space is accepted around a correct "number/year".
            Assert.Contains("cancelado com sucesso", CancelarDigitando(w, " " + c.NumProposta + "/" + c.AnoProposta));
            Assert.Equal(StatusContrato.Cancelado, Ler(c.CodProposta).StatusContrato);
            // The order without a collected sample goes with its sample and sheet; the other stays.
            Assert.Equal("0 0 0 1", Sql(string.Format("select (select count(*) from ordemservico where codordemservico = {0}) || ' ' || (select count(*) from amostra where codplancolet = {1})"
                + " || ' ' || (select count(*) from plancoletinfgeral where codplancolet = {1}) || ' ' || (select count(*) from ordemservico where codordemservico = {2})", semColeta.CodOrdemServico, semColeta.CodPlanilha, coletada.CodOrdemServico)));
            Assert.False(Acao(w, "saCancelarContrato").Active);
        }

        /// <summary>
        /// Replicating the contract gives its items to orders without a sheet and adds executions
        /// to samples not yet collected; an order whose sample was collected is left with its
        /// single execution.
        /// </summary>
        [Fact]
        public void J51_ReplicarLevaOsItensAsOrdensSemPlanilhaEAsAmostrasNaoColetadas()
        {
            Logon();
            Window w = Contrato();
            Proposta c = Atual(w);
            IObjectSpace os = app.CreateObjectSpace();
            OrdemServico programada = Ordem(os, c, null, null), agendada = Ordem(os, c, 800000000000001m + c.CodProposta * 10, "A"), coletada = Ordem(os, c, 800000000000002m + c.CodProposta * 10, "C");
            os.CommitChanges();
            Exec(w, "paReplicarAlteracoes");
            Assert.Contains("replicadas com sucesso", Mensagem());
            // q joins each order line to its executions, so counts can be taken per line or per
            // execution.
            Func<OrdemServico, string, object> q = (o, sql) => Sql(sql + " from ordemservicoitemobj i left join ositemobjexec e on e.codordemservicoitemobj = i.codordemservicoitemobj where i.codordemservico = " + o.CodOrdemServico);
            // The scheduled order now has an execution with a sample on both items, while the
            // collected one still has only its original one.
            Assert.Equal(new object[] { 2L, 2L, 2L, 1L }, new[] { q(programada, "select count(distinct i.numitemobj)"), q(programada, "select count(e.*)"), q(agendada, "select count(e.amostra)"), q(coletada, "select count(e.amostra)") });
            // Every line of the scheduled order keeps quantity 1.
            Assert.Equal("1,1", Sql("select string_agg(qtd::text, ',') from ordemservicoitemobj where codordemservico = " + agendada.CodOrdemServico));
        }
    }
}
