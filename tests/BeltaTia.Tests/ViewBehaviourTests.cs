/*
 * Checks view behaviour set by the model and controllers. It covers whether rows can be opened,
 * which columns a list shows, where opening a row of the review list leads, when new and delete
 * are allowed, and what the language choice changes. CanOpenRows reads the result of the Enabled
 * state of the action that opens the focused row. The language test saves the thread cultures
 * first and restores them in finally, because the choice changes them for the test thread.
 */
using System.Globalization;
using System.Linq;
using System.Threading;
using BeltaTia.Module;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class ViewBehaviourTests
    {
        readonly AppFixture fixture;
        public ViewBehaviourTests(AppFixture fixture) { this.fixture = fixture; }

        static bool CanOpenRows(Frame frame) { return frame.GetController<ListViewProcessCurrentObjectController>().ProcessCurrentObjectAction.Enabled.ResultValue; }

        [Fact]
        public void ListViewsFollowTheModelOptionsAndHiddenColumns()
        {
            XafApplication app = fixture.CreateApplication();
            Window role = Ui.NewRole(app);
            // The new role is committed before its rows list is checked.
            role.View.ObjectSpace.CommitChanges();
            Assert.False(CanOpenRows(Ui.Rows(role).Frame));
            Assert.False(CanOpenRows(Ui.Show(app, Ui.List(app, typeof(PermissaoAcesso)))));
            Assert.True(CanOpenRows(Ui.Show(app, Ui.List(app, typeof(Usuario)))));
            IModelColumns columns = ((IModelListView)app.Model.Views["Empresa_ListView"]).Columns;
            // GruposText is absent from the model's columns, while DescBusinessPessoa stays.
            Assert.Null(columns["GruposText"]);
            Assert.NotNull(columns["DescBusinessPessoa"]);
        }

        [Fact]
        public void OpeningARowOfTheReviewedProposalsOpensTheReviewItself()
        {
            XafApplication app = Ui.LogOn(fixture, Ui.NewLogin(fixture.CreateApplication()));
            IObjectSpace os = app.CreateObjectSpace();
            var review = os.CreateObject<AnaliseCritica>();
            // Committed so the review exists in the database for the object space opened when the
            // row is processed.
            os.CommitChanges();
            IObjectSpace rows = app.CreateObjectSpace();
            // A row of the database view V_ANALISECRITICA_DXAF, standing here as an unsaved object.
            var row = rows.CreateObject<V_ANALISECRITICA_DXAF>();
            row.CodAnaliseCritica = review.CodAnaliseCritica;
            Window window = Ui.Show(app, app.CreateListView(rows, typeof(V_ANALISECRITICA_DXAF), true));
            ((ListView)window.View).Editor.FocusedObject = row;
            // Opening the focused row leads to the review's detail view, not to a view of the row.
            window.GetController<ListViewProcessCurrentObjectController>().ProcessCurrentObjectAction.DoExecute();
            Assert.Equal("AnaliseCritica_DetailView", window.View.Id);
            Assert.Equal(review.CodAnaliseCritica, ((AnaliseCritica)window.View.CurrentObject).CodAnaliseCritica);
            // The detail view has its own object space, separate from the one holding the unsaved
            // row.
            Assert.NotSame(rows, window.View.ObjectSpace);
        }

        [Fact]
        public void RecordsMasteredInUnimasterCannotBeCreatedOrDeleted()
        {
            XafApplication app = fixture.CreateApplication();
            IObjectSpace os = app.CreateObjectSpace();
            var setting = os.CreateObject<CFGNetC>();
            setting.PARAMNETC = "BELTATIA_CADASTROSDOUNIMASTER";
            setting.VALORNETC = "S";
            // Committed so the views shown below read the setting from the database.
            os.CommitChanges();
            try
            {
                Window window = Ui.Show(app, Ui.List(app, typeof(Empresa)));
                Assert.False(window.GetController<NewObjectViewController>().NewObjectAction.Enabled.ResultValue);
                Assert.False(window.GetController<DeleteObjectsViewController>().DeleteAction.Enabled.ResultValue);
                // Shown in the same window, so the same controllers now act on a Matriz list,
                // where creating stays allowed.
                Ui.Show(app, Ui.List(app, typeof(Matriz)), window);
                Assert.True(window.GetController<NewObjectViewController>().NewObjectAction.Enabled.ResultValue);
            }
            finally
            {
                // Deleted in finally so other tests in the collection never see the setting.
                os.Delete(setting);
                os.CommitChanges();
            }
            Assert.True(Ui.List(app, typeof(ANALISE), "ANALISE_LookupListView").AllowNew.ResultValue);
            using (new AppSettings("MostrarCadastrosUnimaster", null))
            {
                View lookup = Ui.Show(app, Ui.List(app, typeof(METODO), "METODO_LookupListView")).View;
                // Inside this block the METODO lookup allows neither new nor delete.
                Assert.False(lookup.AllowNew.ResultValue || lookup.AllowDelete.ResultValue);
            }
        }

        [Fact]
        public void LanguageChoiceSetsTheLanguageAndFormatting()
        {
            // Both cultures are saved because the language choice replaces them for the current
            // thread.
            CultureInfo culture = Thread.CurrentThread.CurrentCulture, uiCulture = Thread.CurrentThread.CurrentUICulture;
            XafApplication app = fixture.CreateApplication();
            try
            {
                var language = (SingleChoiceAction)Ui.Show(app, Ui.List(app, typeof(Matriz))).GetController<WC_MudaLingua>().Actions["scEscolheLingua"];
                // Chooses the item whose Data is "en".
                language.DoExecute(language.Items.Single(i => (string)i.Data == "en"));
                Assert.Equal("en", Thread.CurrentThread.CurrentUICulture.Name);
                // The UI culture is the neutral "en" while formatting uses the specific "en-US".
                Assert.Equal("en-US", Thread.CurrentThread.CurrentCulture.Name);
                Assert.Equal("en", app.Model.Options.FormattingCulture);
                Assert.Equal("flag_us", language.ImageName);
                Assert.Equal("en", language.SelectedItem.Data);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
                Thread.CurrentThread.CurrentUICulture = uiCulture;
                // Null makes threads created later use the system default cultures again.
                CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = null;
            }
        }
    }
}
