/*
 * Drives validation through real detail views, where saving through SaveAction throws
 * ValidationException with the broken rules. Each rule that fails is recorded in a
 * ConfiguraValidacao row keyed by the rule id. Its Habilitada flag decides whether the rule still
 * blocks a save. SetRule commits that flag in its own object space. The other tests check required
 * and unique rules and appearance rules that change editors' AllowEdit as property values change.
 */
using System;
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Validation;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class ValidationTests
    {
        readonly AppFixture fixture;
        public ValidationTests(AppFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// Saves as a user would, through the window's SaveAction, so validation runs on that path.
        /// </summary>
        static void Save(Window window) { window.GetController<ModificationsController>().SaveAction.DoExecute(); }

        static void SetRule(XafApplication app, string id, bool enabled)
        {
            IObjectSpace os = app.CreateObjectSpace();
            // The key is the rule's id, as taken from the broken rule.
            os.GetObjectByKey<ConfiguraValidacao>(id).Habilitada = enabled;
            os.CommitChanges();
        }

        [Fact]
        public void FirstFailureRecordsTheRuleAndASwitchedOffRuleNoLongerStopsTheSave()
        {
            XafApplication app = fixture.CreateApplication();
            IObjectSpace os = app.CreateObjectSpace();
            Window window = LookupTablesTests.Show(app, app.CreateDetailView(os, os.CreateObject<CondPagamento>()));
            // An empty CondPagamento breaks exactly one rule, as the Single call below requires.
            var error = Assert.Throws<ValidationException>(() => Save(window));
            window.Close();
            IRule rule = error.Result.BrokenRules.Single().Rule;
            // Read in a fresh object space, so the record is the stored row.
            var record = app.CreateObjectSpace().GetObjectByKey<ConfiguraValidacao>(rule.Id);
            Assert.True(record.Habilitada);
            Assert.Equal("CondPagamento", record.NomeObjeto);
            // The exception's message contains the record's validation text.
            Assert.Contains(record.TextoValidacao, error.Message);
            SetRule(app, rule.Id, false);
            os = app.CreateObjectSpace();
            var cond = os.CreateObject<CondPagamento>();
            window = LookupTablesTests.Show(app, app.CreateDetailView(os, cond));
            // The rule is re-enabled in finally, so other tests in the collection see it active
            // even if this save throws.
            try { Save(window); }
            finally { SetRule(app, rule.Id, true); window.Close(); }
            // The object with the failing value was stored, proving the switched-off rule no
            // longer blocked it.
            Assert.Single(app.CreateObjectSpace().GetObjects<CondPagamento>(new BinaryOperator("CodCondPagamento", cond.CodCondPagamento)));
        }

        [Fact]
        public void RequiredAndUniqueRulesSeeBlankTextNullReferencesStoredRowsAndSkipDeletedObjects()
        {
            XafApplication app = fixture.CreateApplication();
            string name = Guid.NewGuid().ToString("N");
            IObjectSpace os = app.CreateObjectSpace();
            var matriz = os.CreateObject<Matriz>();
            // Blank text counts as missing for the required rule.
            matriz.DescMatriz = "  ";
            matriz.CdClasse = os.CreateObject<TCLASSE>();
            matriz.CdClasse.NMCLASSE = name;
            Window window = LookupTablesTests.Show(app, app.CreateDetailView(os, matriz));
            var error = Assert.Throws<ValidationException>(() => Save(window));
            // The rules break in this order: DescMatriz for blank text, then CodCompDist for the
            // null reference.
            Assert.Equal(new[] { "DescMatriz", "CodCompDist" }, error.Result.BrokenRules.Select(r => ((RulePropertyValue)r.Rule).TargetPropertyName));
            matriz.DescMatriz = name;
            matriz.CodCompDist = os.CreateObject<COMPDIST>();
            os.CreateObject<COMPDIST>();
            Save(window);

            // A second object space, so the unique check must find the name in the row already
            // stored, not in memory.
            IObjectSpace other = app.CreateObjectSpace();
            var twin = other.CreateObject<TCLASSE>();
            twin.NMCLASSE = name;
            Window second = LookupTablesTests.Show(app, app.CreateDetailView(other, twin));
            error = Assert.Throws<ValidationException>(() => Save(second));
            // The single broken rule targets the duplicate being saved.
            Assert.Same(twin, error.Result.BrokenRules.Single().Target);
            // Once the duplicate is deleted, the unique rule skips it and the save passes.
            other.Delete(twin);
            Save(second);
        }

        [Fact]
        public void AppearanceLocksSystemStatusFieldsAndFollowsChanges()
        {
            XafApplication app = fixture.CreateApplication();
            IObjectSpace os = app.CreateObjectSpace();
            var status = os.CreateObject<StatusProposta>();
            DetailView view = app.CreateDetailView(os, status);
            LookupTablesTests.Show(app, view);
            string[] ids = { "Sistema", "DescStatus", "TipoStatus", "PermiteMotivo" };
            // A new status locks only Sistema; the other three fields stay editable.
            Assert.Equal(new[] { false, true, true, true }, ids.Select(id => (bool)((PropertyEditor)view.FindItem(id)).AllowEdit));
            status.Sistema = true;
            // Setting Sistema locks DescStatus and TipoStatus at once, without a save, while
            // PermiteMotivo stays editable.
            Assert.Equal(new[] { false, false, false, true }, ids.Select(id => (bool)((PropertyEditor)view.FindItem(id)).AllowEdit));
        }
    }
}
