using System;
using System.Linq;
using BeltaTia.Module;
using DevExpress.ExpressApp;
using Xunit;
using static BeltaTia.Tests.PropostaTests;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class PrecoPropostaTests
    {
        readonly AppFixture fixture;
        public PrecoPropostaTests(AppFixture fixture) { this.fixture = fixture; }

        [Fact]
        public void J42_LinhaComTresDescontosSucessivosEMargemDoPrecoPorCusto()
        {
            XafApplication app = Logon(fixture, true);
            var p = (Proposta)NovaProposta(app, Cadastros(app)).View.CurrentObject;
            ItemOBJ fixo = p.Itens[0].OBJs[0], custo = p.Itens[1].OBJs[0];
            fixo.ItemAprovado = EstadoAprovacao.Aprovado;
            fixo.AplicarDesconto = true; fixo.Desconto = 10;
            Assert.Equal(EstadoAprovacao.NaoAvaliado, fixo.ItemAprovado);
            p.Itens[0].AplicarDesconto = true; p.Itens[0].Desconto = 5;
            p.AplicarDesconto = true; p.Desconto = 20;
            fixo.RecalcularValorSubItem();
            Assert.Equal(new decimal?[] { 100, 900, 68.4m }, new[] { fixo.ValorUnitario, fixo.Valor, fixo.ValorUnitarioDesconto });
            Assert.Equal(900, p.Itens[0].ValorTotal);
            Assert.Equal(855, p.Itens[0].Valor);
            var ip = (IPreco)custo;
            ip.ModoPreco = BasePreco.Custo; ip.Custo = 60; ip.Margem = 40;
            custo.RecalcularValorSubItem();
            Assert.Equal(80, custo.ValorUnitarioDesconto);
            Assert.Equal(25, Math.Round(custo.MargemPosDesconto.Value, 6));
            Assert.Null(fixo.MargemPosDesconto);
        }

        [Fact]
        public void J43_TotalMargemMediaEAutonomiaDeDescontoDoUsuario()
        {
            XafApplication app = Logon(fixture, true);
            var p = (Proposta)NovaProposta(app, Cadastros(app)).View.CurrentObject;
            IObjectSpace os = ObjectSpaceDe(p);
            foreach (ItemOBJ l in p.ItensOBJ) { var ip = (IPreco)l; ip.ModoPreco = BasePreco.Custo; ip.Custo = 60; ip.Margem = 40 + l.CodItemOBJ % 2 * 10; l.RecalcularValorSubItem(); }
            p.UpdateValorProposta();
            decimal[] precos = p.ItensOBJ.Select(l => 60 / (1 - (decimal)((IPreco)l).Margem / 100)).ToArray();
            Assert.Equal(10 * precos.Sum(), Math.Round(p.Valor.Value, 6));
            Assert.Equal(45, Math.Round(p.Margem.Value, 6));
            Assert.Equal(p.Valor, Ler(app, p.CodProposta).Valor);
            var a = os.CreateObject<AutonomiaDesconto>();
            a.Usuario = os.GetObject((Usuario)SecuritySystem.CurrentUser); a.DescontoMaximo = 10;
            os.CommitChanges();
            p.AplicarDesconto = true; p.Desconto = 5;
            p.UpdateValorProposta();
            Assert.Equal(Math.Round(9.5m * precos.Sum(), 6), Math.Round(p.Valor.Value, 6));
            p.Desconto = 20;
            Assert.Contains("Autonomia de desconto máximo excedido", Assert.ThrowsAny<Exception>(() => p.UpdateValorProposta()).Message);
            Assert.Equal(Math.Round(9.5m * precos.Sum(), 6), Math.Round(Ler(app, p.CodProposta).Valor.Value, 6));
        }

        static IObjectSpace ObjectSpaceDe(object o) { return DevExpress.ExpressApp.Xpo.XPObjectSpace.FindObjectSpaceByObject(o); }
        static decimal codigo = DateTime.Now.Ticks % 100000000;
        static OBJComercialAnalise Analise(IObjectSpace os, string nome, int prazo, decimal preco)
        {
            var an = os.CreateObject<ANALISE>(); an.CODANALI = ++codigo; an.DESCANALI = nome + codigo;
            var a = os.CreateObject<OBJComercialAnalise>(); a.Analise = an; a.Prazo = prazo; a.PrecoFixo = preco;
            return a;
        }
        static OBJComercialPacote Pacote(IObjectSpace os, decimal preco, params OBJComercial[] membros)
        {
            var pac = os.CreateObject<OBJComercialPacote>(); pac.Nome = "Pacote " + ++codigo; pac.PrecoFixo = preco;
            foreach (OBJComercial m in membros) { var po = os.CreateObject<PacoteOBJ>(); po.CodObjComercial = m; pac.Objetos.Add(po); }
            return pac;
        }

        [Fact]
        public void J44_AdicionarProdutoCopiaOCatalogoEPrazoVemDaMatrizOuDoMaiorEnsaio()
        {
            XafApplication app = Logon(fixture, true);
            int[] k = Cadastros(app);
            IObjectSpace os = app.CreateObjectSpace();
            var t = os.CreateObject<TipoAmostra>(); t.DescTipoAmostra = "Água " + ++codigo;
            var m = os.CreateObject<Matriz>(); m.DescMatriz = "Água bruta " + codigo; m.CodTipoAmostra = t; m.Prazo = 7;
            OBJComercialAnalise a1 = Analise(os, "pH", 3, 40), a2 = Analise(os, "Cor", 5, 30);
            var rel = os.CreateObject<RelObjAnaliseTipoAmostra>(); rel.CodObjComercial = a2; rel.CodTipoAmostra = t; rel.Prazo = 12; rel.LIQ = 0.5;
            var pm = os.CreateObject<OBJAnaliPrecoMatriz>(); pm.Codobjcomercial = a1; pm.Codmatriz = m; pm.PrecoFixo = 150; pm.Acreditado = true;
            OBJComercialPacote pac = Pacote(os, 60, a1, a2);
            os.CommitChanges();
            var p = (Proposta)NovaProposta(app, k).View.CurrentObject;
            var item = (ItemPropostaEnsaio)p.Itens[0];
            Func<OBJComercial, ItemOBJ> adiciona = o => item.AdicionaProduto(item.Session.GetObjectByKey<OBJComercial>(o.CodObjComercial));
            item.CodMatriz = item.Session.GetObjectByKey<Matriz>(m.CodMatriz);
            Assert.Equal(new[] { 7, 7 }, new[] { item.Prazo, item.PrazoReal });
            ItemOBJAnalise l1, l2;
            using (new Cfg(ObjectSpaceDe(p), "BELTATIA_SUBITEMPORDEMANDADEFAULT", "S"))
                l1 = (ItemOBJAnalise)adiciona(a1);
            Assert.True(l1.ItemPorDemanda && l1.Acreditado);
            Assert.Equal(150, l1.PrecoFixo);
            l2 = (ItemOBJAnalise)adiciona(a2);
            Assert.False(l2.ItemPorDemanda || l2.Acreditado);
            Assert.Equal(new object[] { 30m, 0.5, 5 }, new object[] { l2.PrecoFixo, l2.LIQ, l2.Prazo });
            Assert.Same(l2, adiciona(a2));
            Assert.Equal(2, l2.Qtd);
            var lp = (ItemOBJPacote)adiciona(pac);
            Assert.Equal(new[] { 40m, 30m }, lp.TodosObjetos.Where(o => o.Incluido).Select(o => o.Preco).OrderByDescending(x => x));
            item.Prazo = 0;
            item.SetPrazoReal();
            Assert.Equal(7, item.Prazo);
            using (new Cfg(ObjectSpaceDe(p), "BELTATIA_PRAZOPORENSAIO", "S"))
            {
                item.SetPrazoReal();
                Assert.Equal(new[] { 12, 12 }, new[] { item.Prazo, item.PrazoReal });
            }
        }

        [Fact]
        public void PacoteIncompletoPeloPesoComDescontoProporcionalEValorMinimo()
        {
            XafApplication app = Logon(fixture, true);
            int[] k = Cadastros(app);
            IObjectSpace os = app.CreateObjectSpace();
            var g1 = os.CreateObject<OBJComercialGenerico>(); g1.Nome = "Parte " + ++codigo; g1.PrecoFixo = 60;
            var g2 = os.CreateObject<OBJComercialGenerico>(); g2.Nome = "Parte " + ++codigo; g2.PrecoFixo = 20;
            OBJComercialPacote pac = Pacote(os, 100, g1, g2);
            pac.IncompletoUsarPrecoSubItens = true;
            os.CommitChanges();
            var p = (Proposta)NovaProposta(app, k).View.CurrentObject;
            var l = (ItemOBJPacote)p.Itens[0].AdicionaProduto(p.Session.GetObjectByKey<OBJComercial>(pac.CodObjComercial));
            l.AplicarDesconto = true; l.Desconto = 20;
            l.TodosObjetos.First(o => o.CodObjComercial.CodObjComercial == g2.CodObjComercial).Incluido = false;
            using (new Cfg(ObjectSpaceDe(p), "BELTATIA_DESCONTOPACOTEPORPESO", "S"))
            {
                Assert.True(l.PacoteIncompletoEDesconto);
                // 60 of 80 remains: price 100 x 0.75 with the discount scaled to 15%.
                l.RecalcularValorSubItem();
                Assert.Equal(new decimal?[] { 75, 63.75m, 15, 63.75m }, new[] { l.ValorUnitario, l.Valor, l.DescontoConsiderado, l.ValorUnitarioDesconto });
                l.ValorMinimo = 70;
                l.RecalcularValorSubItem();
                Assert.True(l.ValorMinomoAtingido);
                Assert.Equal(new decimal?[] { 70, 6.666667m, 70 }, new[] { l.Valor, Math.Round(l.DescontoConsiderado, 6), Math.Round(l.ValorUnitarioDesconto.Value, 6) });
            }
            // Without the setting the stored unit price and considered discount apply.
            l.Qtd = 2;
            l.RecalcularValorSubItem();
            Assert.Equal(140, Math.Round(l.Valor.Value, 6));
            Assert.False(l.PacoteIncompleto);
        }

        [Fact]
        public void J46_LegendasVemDaFuncaoConfiguradaNoBanco()
        {
            XafApplication app = Logon(fixture, true);
            int[] k = Cadastros(app);
            IObjectSpace os = app.CreateObjectSpace();
            OBJComercialAnalise a1 = Analise(os, "pH", 3, 40), a2 = Analise(os, "Cor", 5, 30);
            a1.Acreditado = true; a2.EnsaioTerceirizado = true;
            os.CommitChanges();
            var p = (Proposta)NovaProposta(app, k).View.CurrentObject;
            foreach (OBJComercialAnalise a in new[] { a1, a2 }) p.Itens[0].AdicionaProduto(p.Session.GetObjectByKey<OBJComercial>(a.CodObjComercial));
            os = ObjectSpaceDe(p);
            os.CommitChanges();
            Assert.Equal("", p.Legenda);
            using (new Cfg(os, "BELTATIA_FUNCAOLEGENDAPROPOSTA", "pkgbeltatia.legendaproposta"))
            using (new Cfg(os, "BELTATIA_FUNCAOLEGENDAITEMPROPOSTA", "pkgbeltatia.legendaitemproposta"))
            {
                Assert.Equal("* Ensaio acreditado\n** Ensaio realizado por colaborador subcontratado", p.Legenda);
                Assert.Equal("", p.Itens[1].Legenda);
            }
            Assert.Equal("* Ensaio será realizado por colaborador subcontratado" + Environment.NewLine, p.LegendaItens);
        }
    }
}
