using System;
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Xpo;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class CriteriaTests
    {
        readonly AppFixture fixture;
        public CriteriaTests(AppFixture fixture) { this.fixture = fixture; }

        static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 10); }

        [Fact]
        public void UserUnitIntegrationFlagAndEndOfTodayWorkInsideCriteria()
        {
            XafApplication app = fixture.CreateApplication();
            app.Logon(new AuthenticationBeltatiaLogonParameters { UserName = "Administrador", Password = "admin" });
            int unit = ((Usuario)SecuritySystem.CurrentUser).UN.CodBusinessPessoa;
            DateTime lastSecond = DateTime.Today.AddDays(1).AddSeconds(-1);
            IObjectSpace os = app.CreateObjectSpace();
            os.CreateObject<Feriados>().FERIADO = lastSecond;
            os.CreateObject<Feriados>().FERIADO = lastSecond.AddSeconds(1);
            os.CommitChanges();
            CriteriaOperator filter = CriteriaOperator.Parse("FERIADO >= LocalDateTimeToday() and FERIADO <= '@CurrentDate235959' and UnidadeAtual() = ? and not EhIntegracaoUnilims()", unit);
            var found = app.CreateObjectSpace().GetObjects<Feriados>(filter).Select(f => f.FERIADO).ToList();
            Assert.Contains(lastSecond, found);
            Assert.DoesNotContain(lastSecond.AddSeconds(1), found);
            using (new AppSettings("IntegracaoUnilims", "S"))
                Assert.Empty(app.CreateObjectSpace().GetObjects<Feriados>(filter));
        }

        [Fact]
        public void CriteriaTesterFiltersTheListAndClearsABadFilter()
        {
            XafApplication app = fixture.CreateApplication();
            string tag = Tag();
            IObjectSpace os = app.CreateObjectSpace();
            os.CreateObject<TCLASSE>().NMCLASSE = "a" + tag;
            os.CreateObject<TCLASSE>().NMCLASSE = "b" + tag;
            os.CommitChanges();
            Assert.False(LookupTablesTests.Show(app, app.CreateListView(app.CreateObjectSpace(), typeof(TCLASSE), true)).GetController<VC_TestaCriteria>().Active);
            using (new AppSettings("TestaCriteria", "S"))
            {
                ListView view = app.CreateListView(app.CreateObjectSpace(), typeof(TCLASSE), true);
                var action = (ParametrizedAction)LookupTablesTests.Show(app, view).GetController<VC_TestaCriteria>().Actions["paAplicarCriteria"];
                action.DoExecute("NMCLASSE = 'a" + tag + "'");
                Assert.Equal(new[] { "a" + tag }, view.CollectionSource.List.Cast<TCLASSE>().Select(c => c.NMCLASSE));
                Assert.Throws<CriteriaParserException>(() => action.DoExecute("NMCLASSE = "));
                Assert.Empty(view.CollectionSource.Criteria);
                Assert.True(view.CollectionSource.List.Count >= 2);
            }
        }

        [Fact]
        public void NavigationCarriesNullsAndAggregatesHandleEmptyAndFilteredCollections()
        {
            IObjectSpace os = fixture.Application.CreateObjectSpace();
            var matriz = os.CreateObject<Matriz>();
            var status = os.CreateObject<StatusProposta>();
            matriz.DescMatriz = status.DescStatus = Tag();
            os.CommitChanges();
            Func<string, int> count = c => os.GetObjects<Matriz>(CriteriaOperator.Parse("DescMatriz = ? and (" + c + ")", matriz.DescMatriz)).Count;
            Assert.Equal(1, count("IsNull(CodCompDist.DESCCOMPDIST) and CodTipoAmostra.ConsLiquida.Abrev <> 'S' and not CodTipoAmostra.ConsLiquida.GruConsts > 0"));
            Assert.Equal(0, count("CodCompDist.DESCCOMPDIST = 'x' or CodTipoAmostra.ConsLiquida.GruConsts = 0"));
            Assert.Equal(0, status.Evaluate("MotivoStatusProposta.Count"));
            Assert.Null(status.Evaluate("MotivoStatusProposta.Max(CodMotivo) + 1"));
            Assert.Null(((XPObjectSpace)os).Session.Evaluate<MotivoStatusProposta>(CriteriaOperator.Parse("Sum(CodMotivo)"), CriteriaOperator.Parse("StatusProposta = ?", status)));
            Assert.False((bool)status.Evaluate("MotivoStatusProposta[DescMotivo = 'a']"));
            foreach (string motivo in new[] { "a", status.DescStatus, null })
            {
                var m = os.CreateObject<MotivoStatusProposta>();
                m.StatusProposta = status;
                m.DescMotivo = motivo;
            }
            os.CommitChanges();
            Assert.Equal(1, status.Evaluate("MotivoStatusProposta[DescMotivo = ^.DescStatus].Count()"));
            Assert.Equal(2, status.Evaluate("MotivoStatusProposta[not IsNull(DescMotivo)].Count"));
            Assert.Equal(status.MotivoStatusProposta.Max(m => m.CodMotivo), status.Evaluate("MotivoStatusProposta.Max(CodMotivo)"));
            Assert.True((bool)status.Evaluate("MotivoStatusProposta[DescMotivo = 'a']"));
        }

        [Fact]
        public void ParametersCompareObjectsByKeyAndEnumsByValueOrName()
        {
            IObjectSpace os = fixture.Application.CreateObjectSpace();
            var status = os.CreateObject<StatusProposta>();
            status.DescStatus = Tag();
            status.TipoStatus = TipoStatusProposta.Vencida;
            os.CreateObject<MotivoStatusProposta>().StatusProposta = status;
            os.CommitChanges();
            IObjectSpace other = fixture.Application.CreateObjectSpace();
            foreach (object key in new object[] { status, status.CodStatus })
                Assert.Single(other.GetObjects<MotivoStatusProposta>(CriteriaOperator.Parse("StatusProposta = ?", key)));
            foreach (string c in new[] { "TipoStatus = ?", "TipoStatus In (?, ?)", "TipoStatus = 'Vencida' and ? = TipoStatus" })
                Assert.Single(other.GetObjects<StatusProposta>(CriteriaOperator.Parse("DescStatus = ? and " + c, status.DescStatus, TipoStatusProposta.Vencida, TipoStatusProposta.Aberta)));
            Assert.Empty(other.GetObjects<StatusProposta>(CriteriaOperator.Parse("DescStatus = ? and TipoStatus = ?", status.DescStatus, TipoStatusProposta.Aberta)));
            Assert.Throws<InvalidOperationException>(() => other.GetObjects<StatusProposta>(CriteriaOperator.Parse("FuncaoInexistente() = 1")));
        }
    }
}
