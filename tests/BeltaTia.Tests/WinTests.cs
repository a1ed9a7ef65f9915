/*
 * xUnit tests that check how the Windows UI behaves before and after a user logs on. Each test
 * builds a fresh XafApplication from the shared AppFixture. Tests that need a logged-on user go
 * through the Ui helpers. Each test then shows a list view in a window and checks the window
 * caption, the grid row order, or whether controllers and actions are active. Unlogged results
 * serve as the baseline against which the logged-on restrictions are compared.
 */
using System.Linq;
using BeltaTia.Module;
using DevExpress.Data;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Reports;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Win.SystemModule;
using DevExpress.XtraGrid.Views.Grid;
using Xunit;

namespace BeltaTia.Tests
{
    /// <summary>
    /// Tests in the "app" collection share one AppFixture and xUnit runs them one at a time. This
    /// matters because the caption test writes a shared database row.
    /// </summary>
    [Collection("app")]
    public class WinTests
    {
        readonly AppFixture fixture;
        public WinTests(AppFixture fixture) { this.fixture = fixture; }

        XafApplication LoggedOn() { return Ui.LogOn(fixture, Ui.NewLogin(fixture.CreateApplication())); }
        /// <summary>
        /// Shows the Matriz list in the startup window so the main window's controllers, such as
        /// WindowTemplateController, are the ones checked.
        /// </summary>
        static Window ShowInMain(XafApplication app) { return Ui.Show(app, Ui.List(app, typeof(Matriz)), app.ShowViewStrategy.ShowStartupWindow()); }

        [Fact]
        public void MainWindowCaptionNamesTheDatabase()
        {
            XafApplication app = LoggedOn();
            IObjectSpace os = app.CreateObjectSpace();
            // The setting is committed before the window is shown so the caption can read it.
            var setting = os.CreateObject<CFGNetC>();
            setting.PARAMNETC = "DB_IDENTIFICACAO";
            setting.VALORNETC = "HOMOLOGACAO";
            os.CommitChanges();
            try
            {
                // The expected caption joins the view caption, the application name and the stored
                // VALORNETC value.
                Assert.Equal("Matriz - BeltaTia [ **************** HOMOLOGACAO **************** ]", ShowInMain(app).GetController<WindowTemplateController>().Caption);
            }
            finally
            {
                // Deleting in finally removes the row even when the assertion fails, so later
                // tests don't see it.
                os.Delete(setting);
                os.CommitChanges();
            }
        }

        [Fact]
        public void LoggedOnUsersLoseTheModelEditorAndColumnChooserAndNobodyOpensRelatedObjects()
        {
            XafApplication app = fixture.CreateApplication();
            Window window = Ui.Show(app, Ui.List(app, typeof(Matriz)));
            // Without a logon the column chooser is active, which is the baseline for the
            // logged-on assertions below.
            Assert.True(window.GetController<ColumnChooserController>().Active.ResultValue);
            Assert.False(window.GetController<OpenObjectController>().Active.ResultValue);
            Window main = ShowInMain(LoggedOn());
            Assert.False(main.GetController<EditModelController>().EditModelAction.Active.ResultValue);
            Assert.False(main.GetController<ColumnChooserController>().Active.ResultValue);
            Assert.False(main.GetController<OpenObjectController>().Active.ResultValue);
        }

        [Fact]
        public void NumberYearColumnSortsByYearThenNumber()
        {
            XafApplication app = fixture.CreateApplication();
            IObjectSpace os = app.CreateObjectSpace();
            // "0/0" yields number 0 and year 0, which should show placeholder text instead of a
            // formatted number.
            var orders = new[] { "10/2023", "9/2022", "2/2023", "1/2023", "0/0" }.Select(n =>
            {
                var order = os.CreateObject<OrdemServico>();
                order.NumOrdemServico = int.Parse(n.Split('/')[0]);
                order.AnoOrdemServico = int.Parse(n.Split('/')[1]);
                return order;
            }).ToList();
            ListView view = app.CreateListView(os, typeof(OrdemServico), true);
            orders.ForEach(view.CollectionSource.Add);
            Ui.Show(app, view);
            GridView grid = ((GridListEditor)view.Editor).GridView;
            grid.Columns["NumeroOrdemServico"].SortOrder = ColumnSortOrder.Ascending;
            // Only the five objects created here are kept, in grid order, so other rows in the
            // list can't affect the result.
            var sorted = Enumerable.Range(0, grid.RowCount).Select(grid.GetRow).OfType<OrdemServico>().Where(orders.Contains);
            // The order is by year, then by number: 9/2022 precedes 1/2023, and 10/2023 follows
            // 2/2023, whereas plain text order would put "10" before "2".
            Assert.Equal(new[] { "Salve para gerar o número da OS", "9/2022", "1/2023", "2/2023", "10/2023" }, sorted.Select(o => o.NumeroOrdemServico));
        }

        [Fact]
        public void LoggedOnUsersCannotDesignOrEditReports()
        {
            XafApplication app = fixture.CreateApplication();
            Window window = Ui.Show(app, Ui.List(app, typeof(BeltatiaRelat)));
            // Without a logon both report design actions are active.
            Assert.True(window.GetController<ReportsController>().ShowReportDesignerAction.Active.ResultValue);
            Assert.True(window.GetController<EditReportController>().EditReportAction.Active.ResultValue);
            app = LoggedOn();
            window = Ui.Show(app, Ui.List(app, typeof(BeltatiaRelat)));
            Assert.False(window.GetController<ReportsController>().ShowReportDesignerAction.Active.ResultValue);
            Assert.False(window.GetController<EditReportController>().EditReportAction.Active.ResultValue);
            // Running reports stays available after logon; only designing and editing are removed.
            Assert.True(window.GetController<ReportsController>().ExecuteReportAction.Active.ResultValue);
        }
    }
}
