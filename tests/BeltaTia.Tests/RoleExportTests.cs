/*
 * Checks that a role exported to an XML file by the role view's export action can be imported by
 * the import action into a freshly created, otherwise empty PostgreSQL database. It also checks
 * that a role without permissions survives the same round trip within the running database. Each
 * action opens a modal file dialog that blocks the calling thread. So Run always arms Answer's
 * timer before executing the action, and the timer's tick fills in and accepts the dialog from the
 * message loop. Execute runs single SQL commands to create, seed and drop the scratch database.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using BeltaTia.Module;
using BeltaTia.Win;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.BaseImpl;
using Npgsql;
using Xunit;
using WinForms = System.Windows.Forms;

namespace BeltaTia.Tests
{
    // The Save and Open dialogs are real Windows Forms dialogs: this test needs a display (xvfb-run -a).
    [Collection("app")]
    public class RoleExportTests
    {
        /// <summary>
        /// Shared by every class in the "app" collection: xUnit hands them the same instance and
        /// does not run those classes in parallel.
        /// </summary>
        readonly AppFixture fixture;
        public RoleExportTests(AppFixture fixture) { this.fixture = fixture; }

        // Types the file name into the next file dialog and presses its Save/Open button, as a user would. The dialog opens in the
        // folder it used last (kept in the user's settings) and refuses any name while that folder is gone, as after another
        // checkout, so it first goes to the home folder through its places bar.
        static void Answer(string fileName)
        {
            // Polling is needed because the action only returns once its dialog closes. A Windows
            // Forms timer ticks on the UI thread's message loop, which the modal dialog keeps
            // pumping.
            var timer = new WinForms.Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                // No form is open yet, so this tick does nothing and the timer polls again 100 ms
                // later.
                if (WinForms.Application.OpenForms.Count == 0) return;
                // Stopped before the dialog is touched, so a later tick cannot answer it a second
                // time.
                timer.Stop();
                // The dialog is taken to be the most recently opened form.
                WinForms.Form dialog = WinForms.Application.OpenForms[WinForms.Application.OpenForms.Count - 1];
                // Only two levels of child controls are searched; First throws when none of them
                // has the text Personal.
                WinForms.Control personal = dialog.Controls.Cast<WinForms.Control>().SelectMany(c => c.Controls.Cast<WinForms.Control>()).First(c => c.Text == "Personal");
                // OnClick is protected, so it is invoked through reflection to act as a click on
                // that place.
                typeof(WinForms.Control).GetMethod("OnClick", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(personal, new object[] { EventArgs.Empty });
                // Writes the name into whichever control holds the focus after the place was
                // chosen.
                dialog.ActiveControl.Text = fileName;
                ((WinForms.Button)dialog.AcceptButton).PerformClick();
            };
            timer.Start();
        }
        /// <summary>
        /// The order matters: the timer must be running before DoExecute, since DoExecute blocks
        /// until the dialog is answered.
        /// </summary>
        static void Run(XafApplication app, ListView roles, string action, string fileName)
        {
            Answer(fileName);
            ((SimpleAction)Ui.Show(app, roles).GetController<VC_Role_DetailView>().Actions[action]).DoExecute();
        }
        /// <summary>
        /// Each call opens its own connection, and a whole script file's text is sent as one
        /// command.
        /// </summary>
        static void Execute(string connection, string sql)
        {
            using (var c = new NpgsqlConnection(connection)) { c.Open(); using (var command = new NpgsqlCommand(sql, c)) command.ExecuteNonQuery(); }
        }

        [Fact]
        public void ExportedRolesImportIntoAnEmptyDatabase()
        {
            // Fails at once with a readable message rather than failing later inside the dialog.
            Assert.False(string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY")), "The file dialogs need a display: run the tests under xvfb-run -a.");
            XafApplication app = fixture.CreateApplication();
            IObjectSpace os = app.CreateObjectSpace();
            var role = os.CreateObject<Role>();
            // A unique name lets the role be found again by name in both databases.
            role.Name = "Papel " + Guid.NewGuid();
            // Exactly one permission, so the Single calls below compare that one permission on
            // both sides.
            role.AddPermission(new ObjectAccessPermission(typeof(Proposta), ObjectAccess.Read | ObjectAccess.Navigate));
            os.CommitChanges();
            ListView roles = Ui.List(app, typeof(Role));
            roles.CreateControls();
            // Only the new role is selected, so only it is exported.
            roles.Editor.SetSelection(roles.CollectionSource.List.Cast<Role>().Where(r => r.Name == role.Name).ToList());
            // The "N" format gives 32 hex digits without hyphens, keeping the database name a
            // plain identifier for create database.
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml"), database = "beltatia_roles_" + Guid.NewGuid().ToString("N");
            Run(app, roles, "saExportaRole", file);
            Execute(fixture.DatabaseConnection, "create database " + database);
            try
            {
                string connection = new NpgsqlConnectionStringBuilder(fixture.DatabaseConnection) { Database = database }.ConnectionString;
                // The scripts run in ordinal order of their full paths, so their file names decide
                // the order.
                foreach (string sql in Directory.GetFiles(Path.Combine(AppFixture.RepositoryRoot, "stubs", "lims-db"), "*.sql").OrderBy(f => f))
                    Execute(connection, File.ReadAllText(sql));
                // A second application on the scratch database; the XpoProvider prefix selects
                // XPO's PostgreSQL provider.
                var empty = new BeltaTiaWindowsFormsApplication { ConnectionString = "XpoProvider=Postgres;" + connection };
                empty.Setup();
                Run(empty, Ui.List(empty, typeof(Role)), "saImportaRole", file);
                using (IObjectSpace imported = empty.CreateObjectSpace())
                    Assert.Equal(role.Permissions.Single().ToString(), imported.FindObject<Role>(new BinaryOperator("Name", role.Name)).Permissions.Single().ToString());
                empty.Dispose();
            }
            finally
            {
                File.Delete(file);
                // Pooled connections to the scratch database would otherwise stay open; "with
                // (force)" also ends any remaining sessions before the drop.
                NpgsqlConnection.ClearAllPools();
                Execute(fixture.DatabaseConnection, "drop database if exists " + database + " with (force)");
            }
            // A role without permissions is exported and imported again as it is.
            var bare = os.CreateObject<Role>();
            bare.Name = "Papel " + Guid.NewGuid();
            os.CommitChanges();
            // A new list view is built so its collection includes the role committed just above.
            roles = Ui.List(app, typeof(Role));
            roles.CreateControls();
            roles.Editor.SetSelection(roles.CollectionSource.List.Cast<Role>().Where(r => r.Name == bare.Name).ToList());
            Run(app, roles, "saExportaRole", file);
            // This import goes into the database the role already lives in.
            Run(app, Ui.List(app, typeof(Role)), "saImportaRole", file);
            File.Delete(file);
            // A new object space reads the role back from the database; its stored permission list
            // must still be empty.
            Assert.Empty(app.CreateObjectSpace().FindObject<Role>(new BinaryOperator("Name", bare.Name)).PersistentPermissions);
        }
    }
}
