/*
 * Checks price, discount, margin, turnaround and legend calculations on proposals. Tests log on
 * and create catalog data (analyses, packages, matrices, sample types) in their own object space,
 * then commit. They then pull that data into the proposal's object space with Em before adding it
 * as lines; Os finds the space that owns any object. Amounts are asserted after explicit
 * recalculation calls. Some behaviours are switched on by configuration keys scoped with Cfg using
 * blocks.
 */
using System;
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Xpo;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class PrecoPropostaTests : PropostaBase
    {
        public PrecoPropostaTests(AppFixture fixture) : base(fixture) { }
        /// <summary>
        /// Seeded from the clock and incremented by each helper, so catalog codes and names differ
        /// from run to run.
        /// </summary>
        static decimal codigo = DateTime.Now.Ticks % 100000000;
        static IObjectSpace Os(object o) { return XPObjectSpace.FindObjectSpaceByObject(o); }
        /// <summary>
        /// Fetches o into the proposal's object space so it can be linked to the proposal's lines.
        /// </summary>
        static T Em<T>(Proposta p, T o) where T : DevExpress.Xpo.XPBaseObject { return (T)Os(p).GetObject(o); }

        static OBJComercialAnalise Analise(IObjectSpace os, int prazo, decimal preco)
        {
            // Each analysis takes the next code, which also goes into its description.
            var an = os.CreateObject<ANALISE>(); an.CODANALI = ++codigo; an.DESCANALI = "Análise " + codigo;
            var a = os.CreateObject<OBJComercialAnalise>(); a.Analise = an; a.Prazo = prazo; a.PrecoFixo = preco;
            return a;
        }
        static OBJComercialPacote Pacote(IObjectSpace os, decimal preco, params OBJComercial[] membros)
        {
            var pac = os.CreateObject<OBJComercialPacote>(); pac.Nome = "Pacote " + ++codigo; pac.PrecoFixo = preco;
            // One PacoteOBJ link per member, in the order given.
            foreach (OBJComercial m in membros) { var po = os.CreateObject<PacoteOBJ>(); po.CodObjComercial = m; pac.Objetos.Add(po); }
            return pac;
        }
        /// <summary>
        /// Cost mode with cost 60: margin 40 gives unit 100 (60 / 0.6), and margin 50 gives 120 (60
        /// / 0.5).
        /// </summary>
        static void Custo(ItemOBJ l, int margem) { var ip = (IPreco)l; ip.ModoPreco = BasePreco.Custo; ip.Custo = 60; ip.Margem = margem; l.RecalcularValorSubItem(); }

        [Fact]
        public void J42_LinhaComTresDescontosSucessivosEMargemDoPrecoPorCusto()
        {
            Logon();
            Proposta p = Atual(NovaProposta());
            // First line of each of the first two items: one at fixed price, one to be priced by
            // cost.
            ItemOBJ fixo = p.Itens[0].OBJs[0], custo = p.Itens[1].OBJs[0];
            fixo.ItemAprovado = EstadoAprovacao.Aprovado;
            fixo.AplicarDesconto = true; fixo.Desconto = 10;
            // Changing the discount resets the line's approval to not evaluated.
            Assert.Equal(EstadoAprovacao.NaoAvaliado, fixo.ItemAprovado);
            p.Itens[0].AplicarDesconto = true; p.Itens[0].Desconto = 5;
            p.AplicarDesconto = true; p.Desconto = 20;
            fixo.RecalcularValorSubItem();
            // Discounts compound: 100 × 0.90 (line) × 0.95 (item) × 0.80 (proposal) = 68.4 per
            // unit. The line's 900 is already after its own 10%, and the item's 855 is 900 less
            // 5%.
            Assert.Equal(new decimal?[] { 100, 900, 68.4m, 900, 855 }, new[] { fixo.ValorUnitario, fixo.Valor, fixo.ValorUnitarioDesconto, p.Itens[0].ValorTotal, p.Itens[0].Valor });
            Custo(custo, 40);
            // 100 from cost, less the proposal's 20%, is 80; the margin after discount is (80 −
            // 60) / 80 = 25%.
            Assert.Equal(80, custo.ValorUnitarioDesconto);
            Assert.Equal(25, Math.Round(custo.MargemPosDesconto.Value, 6));
            custo.Imposto = 10;
            // With 10% tax the net is 72, so the margin is (72 − 60) / 72 = 16.666667%.
            Assert.Equal(16.666667m, Math.Round(custo.MargemPosDesconto.Value, 6));
            // A fixed-price line has no post-discount margin.
            Assert.Null(fixo.MargemPosDesconto);
        }

        [Fact]
        public void J43_TotalMargemMediaEAutonomiaDeDescontoDoUsuario()
        {
            Logon();
            Window w = NovaProposta();
            Proposta p = Atual(w);
            Custo(p.Itens[0].OBJs[0], 40);
            Custo(p.Itens[1].OBJs[0], 50);
            Salvar(w);
            // A total of 2200 fits ten units per line at 100 and 120; the margin of 45 is the
            // plain mean of 40 and 50.
            Assert.Equal(2200, Math.Round(p.Valor.Value, 6));
            Assert.Equal(45, Math.Round(p.Margem.Value, 6));
            Assert.Equal(p.Valor, Ler(p.CodProposta).Valor);
            var a = Os(p).CreateObject<AutonomiaDesconto>();
            // The current user may grant at most 10% discount.
            a.Usuario = Em(p, (Usuario)SecuritySystem.CurrentUser); a.DescontoMaximo = 10;
            Os(p).CommitChanges();
            p.AplicarDesconto = true; p.Desconto = 5;
            p.UpdateValorProposta();
            // 5% is within the limit: 2200 × 0.95 = 2090.
            Assert.Equal(2090, Math.Round(p.Valor.Value, 6));
            p.Desconto = 20;
            Assert.Contains("Autonomia de desconto máximo excedido", Assert.ThrowsAny<Exception>(() => p.UpdateValorProposta()).Message);
            // The refused 20% leaves the stored value at 2090.
            Assert.Equal(2090, Math.Round(Ler(p.CodProposta).Valor.Value, 6));
            // Saving the form with only a line's discount changed checks the autonomy too.
            p.Desconto = 5;
            ItemOBJ linha = p.Itens[0].OBJs[0];
            linha.AplicarDesconto = true; linha.Desconto = 20;
            Assert.Contains("Autonomia de desconto máximo excedido", Assert.ThrowsAny<Exception>(() => Salvar(w)).Message);
            // The rejected save leaves the stored line discount at 0.
            Assert.Equal(0, Ler(p.CodProposta).Itens[0].OBJs[0].Desconto);
        }

        [Fact]
        public void J44_AdicionarProdutoCopiaOCatalogoEPrazoVemDaMatrizOuDoMaiorEnsaio()
        {
            Logon();
            int[] k = Cadastros();
            IObjectSpace os = app.CreateObjectSpace();
            var t = os.CreateObject<TipoAmostra>(); t.DescTipoAmostra = "Água " + ++codigo;
            // Matrix turnaround of 7 days.
            var m = os.CreateObject<Matriz>(); m.DescMatriz = "Água bruta " + codigo; m.CodTipoAmostra = t; m.Prazo = 7;
            OBJComercialAnalise a1 = Analise(os, 3, 40), a2 = Analise(os, 5, 30);
            // For a2 on this sample type, the relation sets turnaround 12 and LIQ 0.5.
            var rel = os.CreateObject<RelObjAnaliseTipoAmostra>(); rel.CodObjComercial = a2; rel.CodTipoAmostra = t; rel.Prazo = 12; rel.LIQ = 0.5;
            // a1 priced at 150 and accredited for this matrix.
            var pm = os.CreateObject<OBJAnaliPrecoMatriz>(); pm.Codobjcomercial = a1; pm.Codmatriz = m; pm.PrecoFixo = 150; pm.Acreditado = true;
            OBJComercialPacote pac = Pacote(os, 60, a1, a2);
            os.CommitChanges();
            Window w = NovaProposta(k);
            Proposta p = Atual(w);
            var item = (ItemPropostaEnsaio)p.Itens[0];
            Func<OBJComercial, ItemOBJ> adiciona = o => item.AdicionaProduto(Em(p, o));
            item.CodMatriz = Em(p, m);
            // Choosing the matrix sets both turnarounds to the matrix's 7.
            Assert.Equal(new[] { 7, 7 }, new[] { item.Prazo, item.PrazoReal });
            ItemOBJAnalise l1, l2;
            using (new Cfg(Os(p), "BELTATIA_SUBITEMPORDEMANDADEFAULT", "S"))
                l1 = (ItemOBJAnalise)adiciona(a1);
            l2 = (ItemOBJAnalise)adiciona(a2);
            // With on-demand sub-items as default, a1's line is on demand; it also takes the
            // matrix price 150 and accreditation, which a2's line lacks.
            Assert.True(l1.ItemPorDemanda && l1.Acreditado && l1.PrecoFixo == 150 && !l2.ItemPorDemanda && !l2.Acreditado);
            // a2 keeps its catalog price of 30 and its own turnaround of 5, with LIQ taken from
            // the relation.
            Assert.Equal(new object[] { 30m, 0.5, 5 }, new object[] { l2.PrecoFixo, l2.LIQ, l2.Prazo });
            // Adding a product already present returns its existing line and raises its quantity
            // to 2.
            Assert.Same(l2, adiciona(a2));
            Assert.Equal(2, l2.Qtd);
            var lp = (ItemOBJPacote)adiciona(pac);
            var membros = lp.TodosObjetos.Where(o => o.Incluido).OrderByDescending(o => o.Preco).ToList();
            // Member prices come from the catalog, 40 and 30, with a1 accredited.
            Assert.Equal(new object[] { 40m, 30m, true, false }, new object[] { membros[0].Preco, membros[1].Preco, membros[0].Acreditado, membros[1].Acreditado });
            item.Prazo = 0;
            // A zero turnaround is refilled from the matrix.
            item.SetPrazoReal();
            Assert.Equal(7, item.Prazo);
            using (new Cfg(Os(p), "BELTATIA_PRAZOPORENSAIO", "S"))
            {
                item.SetPrazoReal();
                // Turnaround by test takes the largest: a2's 12 on this sample type beats the
                // matrix's 7.
                Assert.Equal(new[] { 12, 12 }, new[] { item.Prazo, item.PrazoReal });
                // A package member left without a product adds no turnaround.
                membros[1].CodObjComercial = null;
                item.SetPrazoReal();
                Assert.Equal(12, item.Prazo);
            }
            // Copied again from the package, the line keeps only the new members, all included.
            membros[0].Incluido = false;
            lp.CopiaDadosOBJComercial();
            Assert.Equal(2, lp.TodosObjetos.Count(o => !o.IsDeleted));
            // A line made on the item's list takes its product's data when the product is picked on its form.
            SingleChoiceAction novo = Lista(Abrir(Os(p), item, "ItemPropostaEnsaio_DetailView"), "OBJs").Frame.GetController<NewObjectViewController>().NewObjectAction;
            novo.DoExecute(novo.Items.First(i => (Type)i.Data == typeof(ItemOBJAnalise)));
            var l3 = (ItemOBJAnalise)app.ShowViewStrategy.LastShownWindow.View.CurrentObject;
            item.Prazo = item.PrazoReal = 0;
            using (new Cfg(Os(p), "BELTATIA_PRAZOPORENSAIO", "S"))
                l3.CodOBJComercial = Em(p, a1);
            // The line joins the item and takes the matrix price and accreditation; the item
            // turnaround is recomputed over all lines to 12.
            Assert.True(l3.CodItemProposta == item && l3.PrecoFixo == 150 && l3.Acreditado && item.Prazo == 12);
            // Saved, refreshed with the line's window open, and saved again with a plan option changed.
            Salvar(w);
            w.GetController<RefreshController>().RefreshAction.DoExecute();
            // A constant of group 0 set on the plan must survive the second save.
            p.Plano.ConsEspecificacao = Os(p).FindObject<Constantes>(CriteriaOperator.Parse("GruConsts = 0"));
            Salvar(w);
            Assert.NotNull(Ler(p.CodProposta).Plano.ConsEspecificacao);
        }

        [Fact]
        public void PacoteIncompletoPeloPesoComDescontoProporcionalEValorMinimo()
        {
            Logon();
            int[] k = Cadastros();
            IObjectSpace os = app.CreateObjectSpace();
            // Members priced 60 and 20, 80 in all; the package price is 100.
            var g1 = os.CreateObject<OBJComercialGenerico>(); g1.Nome = "Parte " + ++codigo; g1.PrecoFixo = 60;
            var g2 = os.CreateObject<OBJComercialGenerico>(); g2.Nome = "Parte " + ++codigo; g2.PrecoFixo = 20;
            OBJComercialPacote pac = Pacote(os, 100, g1, g2);
            pac.IncompletoUsarPrecoSubItens = true;
            os.CommitChanges();
            Proposta p = Atual(NovaProposta(k));
            var l = (ItemOBJPacote)p.Itens[0].AdicionaProduto(Em(p, pac));
            l.AplicarDesconto = true; l.Desconto = 20;
            // Excluding the member priced 20 leaves 60 of 80.
            l.TodosObjetos.First(o => o.CodObjComercial.CodObjComercial == g2.CodObjComercial).Incluido = false;
            using (new Cfg(Os(p), "BELTATIA_DESCONTOPACOTEPORPESO", "S"))
            {
                Assert.True(l.PacoteIncompletoEDesconto);
                // 60 of 80 remains: price 100 x 0.75 with the discount scaled to 15%.
                l.RecalcularValorSubItem();
                Assert.Equal(new decimal?[] { 75, 63.75m, 15, 63.75m }, new[] { l.ValorUnitario, l.Valor, l.DescontoConsiderado, l.ValorUnitarioDesconto });
                // The minimum of 70 overrides 63.75, so the discount considered becomes (75 − 70)
                // / 75 = 6.666667%.
                l.ValorMinimo = 70;
                l.RecalcularValorSubItem();
                Assert.True(l.ValorMinimoAtingido);
                Assert.Equal(new decimal?[] { 70, 6.666667m, 70 }, new[] { l.Valor, Math.Round(l.DescontoConsiderado, 6), Math.Round(l.ValorUnitarioDesconto.Value, 6) });
            }
            // Without the setting the stored unit price and considered discount apply.
            l.Qtd = 2;
            l.RecalcularValorSubItem();
            // 2 × 70 = 140: unit 75 less the stored 6.666667%.
            Assert.Equal(140, Math.Round(l.Valor.Value, 6));
            Assert.False(l.PacoteIncompleto);
        }

        [Fact]
        public void J46_LegendasVemDasFuncoesConfiguradasNoBanco()
        {
            Logon();
            int[] k = Cadastros();
            IObjectSpace os = app.CreateObjectSpace();
            OBJComercialAnalise a1 = Analise(os, 3, 40), a2 = Analise(os, 5, 30);
            // One accredited analysis and one outsourced analysis.
            a1.Acreditado = true; a2.EnsaioTerceirizado = true;
            os.CommitChanges();
            Proposta p = Atual(NovaProposta(k));
            p.Itens[0].AdicionaProduto(Em(p, a1));
            p.Itens[0].AdicionaProduto(Em(p, a2));
            Os(p).CommitChanges();
            // With no legend functions configured, the legend is empty.
            Assert.Equal("", p.Legenda);
            using (new Cfg(Os(p), "BELTATIA_FUNCAOLEGENDAPROPOSTA", "pkgbeltatia.legendaproposta"))
            using (new Cfg(Os(p), "BELTATIA_FUNCAOLEGENDAITEMPROPOSTA", "pkgbeltatia.legendaitemproposta"))
            {
                Assert.Equal("* Ensaio acreditado\n** Ensaio realizado por colaborador subcontratado", p.Legenda);
                // Item 0 holds both analyses, so its legend matches the proposal's; item 1 has
                // none.
                Assert.Equal(p.Legenda, p.Itens[0].Legenda);
                Assert.Equal("", p.Itens[1].Legenda);
            }
            // Outside the configuration, LegendaItens still carries the outsourced mark and ends
            // with a line break.
            Assert.Equal("* Ensaio será realizado por colaborador subcontratado" + Environment.NewLine, p.LegendaItens);
        }
    }
}
