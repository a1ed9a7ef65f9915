/*
 * Checks the application's custom criteria functions and the criteria-testing controller on real
 * object spaces. One filter combines the today and end-of-day date parameters, the current user's
 * unit and the integration flag. AppSettings blocks switch settings on only for their scope, so
 * the same filter or view is tried with and without them.
 */
using System;
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Security;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class CriteriaTests
    {
        readonly AppFixture fixture;
        public CriteriaTests(AppFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// The first ten hex characters of a GUID make names unique per run.
        /// </summary>
        static string Tag() { return Guid.NewGuid().ToString("N").Substring(0, 10); }

        [Fact]
        public void UserUnitIntegrationFlagAndEndOfTodayWorkInsideCriteria()
        {
            XafApplication app = fixture.CreateApplication();
            app.Logon(new AuthenticationBeltatiaLogonParameters { UserName = "Administrador", Password = "admin" });
            int unit = ((Usuario)SecuritySystem.CurrentUser).UN.CodBusinessPessoa;
            // This is the last second of today; the holiday one second later falls at midnight of
            // the next day.
            DateTime lastSecond = DateTime.Today.AddDays(1).AddSeconds(-1);
            IObjectSpace os = app.CreateObjectSpace();
            os.CreateObject<Feriados>().FERIADO = lastSecond;
            os.CreateObject<Feriados>().FERIADO = lastSecond.AddSeconds(1);
            os.CommitChanges();
            // '@CurrentDate235959' resolves to today at 23:59:59, and the bound is inclusive, so
            // the first holiday matches and the second does not.
            CriteriaOperator filter = CriteriaOperator.Parse("FERIADO >= LocalDateTimeToday() and FERIADO <= '@CurrentDate235959' and UnidadeAtual() = ? and not EhIntegracaoUnilims()", unit);
            var found = app.CreateObjectSpace().GetObjects<Feriados>(filter).Select(f => f.FERIADO).ToList();
            Assert.Contains(lastSecond, found);
            Assert.DoesNotContain(lastSecond.AddSeconds(1), found);
            // With the integration flag on, the negated function makes the filter match nothing.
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
            // Without the setting, the criteria-testing controller is inactive.
            Assert.False(LookupTablesTests.Show(app, app.CreateListView(app.CreateObjectSpace(), typeof(TCLASSE), true)).GetController<VC_TestaCriteria>().Active);
            using (new AppSettings("TestaCriteria", "S"))
            {
                ListView view = app.CreateListView(app.CreateObjectSpace(), typeof(TCLASSE), true);
                var action = (ParametrizedAction)LookupTablesTests.Show(app, view).GetController<VC_TestaCriteria>().Actions["paAplicarCriteria"];
                action.DoExecute("NMCLASSE = 'a" + tag + "'");
                Assert.Equal(new[] { "a" + tag }, view.CollectionSource.List.Cast<TCLASSE>().Select(c => c.NMCLASSE));
                // A criterion that fails to parse throws, and the view is left with no criteria,
                // so the full list of at least two classes returns.
                Assert.Throws<CriteriaParserException>(() => action.DoExecute("NMCLASSE = "));
                Assert.Empty(view.CollectionSource.Criteria);
                Assert.True(view.CollectionSource.List.Count >= 2);
            }
        }
    }
}
