/*
 * Checks how roles, users and settings decide what a logged-on user sees and may do. Each test
 * builds roles through the roles list with Ui.NewRole and saves users with Ui.NewLogin. It then
 * logs on in a fresh application from the shared fixture and reads either the ids of the main
 * window's navigation items (Ui.Menu) or SecuritySystem.IsGranted (Ui.Navigate). The fixture and
 * its database are shared by every test of the "app" collection, so each role, user and channel
 * gets a Guid in its name to keep it apart from the others. Navigate answers for whichever logon
 * came last, so a LogOn must come before it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BeltaTia.Module;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using Xunit;

namespace BeltaTia.Tests
{
    // How the tests work the program: views shown in windows with their controls, roles made by New on the
    // roles list (so VC_RegraAcesso fills their permission rows), users logged on through a new start.
    static class Ui
    {
        /// <summary>
        /// Every user made by NewUser gets this password, and LogOn always sends it.
        /// </summary>
        public const string Password = "senha";
        /// <summary>
        /// With no id, the type's default list view is used; each list gets an object space of its
        /// own, so changes made in it are saved only by that object space.
        /// </summary>
        public static ListView List(XafApplication app, Type type, string id = null)
        {
            return app.CreateListView(id ?? app.FindListViewId(type), new CollectionSource(app.CreateObjectSpace(), type), true);
        }
        public static Window Show(XafApplication app, View view, Window window = null)
        {
            // A window is made only when none is given; SetView comes before CreateControls so the
            // controls are built for the view as it sits in that window.
            window = window ?? app.CreateWindow(TemplateContext.View, null, false);
            window.SetView(view);
            view.CreateControls();
            return window;
        }
        public static Window NewRole(XafApplication app)
        {
            // The New action's first item creates the role; from then on the window's current
            // object is that new role, which Role reads back, and it stays unsaved until its
            // object space is committed.
            Window window = Show(app, List(app, typeof(RegraAcesso)));
            SingleChoiceAction create = window.GetController<NewObjectViewController>().NewObjectAction;
            create.DoExecute(create.Items[0]);
            Role(window).NomeRegraAcesso = "Regra " + Guid.NewGuid();
            return window;
        }
        public static RegraAcesso Role(Window role) { return (RegraAcesso)role.View.CurrentObject; }
        /// <summary>
        /// Single throws when the role has no row for the type or more than one.
        /// </summary>
        public static PermissaoAcesso Row(Window role, Type type) { return Role(role).PermissoesAcesso.Single(p => p.ClassType == type); }
        public static Usuario NewUser(IObjectSpace os, params RegraAcesso[] roles)
        {
            var user = os.CreateObject<Usuario>();
            // Login and name are the same: "u" plus the first 12 hex digits of a Guid, unique
            // across tests that share the database.
            user.NomeLogin = user.Nome = "u" + Guid.NewGuid().ToString("N").Substring(0, 12);
            user.SetPassword(Password);
            foreach (RegraAcesso r in roles) user.Regras.Add(r);
            return user;
        }
        // A saved user, with the role of the window when one is given.
        public static string NewLogin(XafApplication app, Window role = null)
        {
            // With a role, the user is made in the role's object space, so the commit saves the
            // role, its rows and the user together; without one, a fresh object space saves only
            // the user.
            IObjectSpace os = role == null ? app.CreateObjectSpace() : role.View.ObjectSpace;
            string login = role == null ? NewUser(os).NomeLogin : NewUser(os, Role(role)).NomeLogin;
            os.CommitChanges();
            return login;
        }
        public static XafApplication LogOn(AppFixture fixture, string login)
        {
            // Each logon runs in a new application, so the menu and the security checks reflect
            // the settings and rows saved at that moment.
            XafApplication app = fixture.CreateApplication();
            app.Logon(new AuthenticationBeltatiaLogonParameters { UserName = login, Password = Password });
            return app;
        }
        // Ids of the main window's navigation groups and items.
        public static List<string> Menu(AppFixture fixture, string login)
        {
            Window main = LogOn(fixture, login).ShowViewStrategy.ShowStartupWindow();
            var ids = new List<string>();
            // The lambda is declared as null first so its body can call itself; the walk is depth
            // first, with each group's id before its items' ids.
            Action<ChoiceActionItemCollection> add = null;
            add = items => { foreach (ChoiceActionItem i in items) { ids.Add(i.Id); add(i.Items); } };
            add(main.GetController<ShowNavigationItemController>().ShowNavigationItemAction.Items);
            return ids;
        }
        /// <summary>
        /// SecuritySystem is static, so this checks the user of the most recent LogOn.
        /// </summary>
        public static bool Navigate(Type type) { return SecuritySystem.IsGranted(new ObjectAccessPermission(type, ObjectAccess.Navigate)); }
        // The permission rows in the role's detail view, where the toggle actions are.
        public static ListPropertyEditor Rows(Window role)
        {
            // Controls are created again so the PermissoesAcesso editor exists; the cast throws if
            // that item is some other kind of editor.
            role.View.CreateControls();
            return (ListPropertyEditor)((DetailView)role.View).FindItem("PermissoesAcesso");
        }
        public static void Toggle(Window role, string flag, params Type[] rowsOf)
        {
            ListPropertyEditor rows = Rows(role);
            // The rows of the given types are selected before the action runs; the action id is
            // the flag with a prefix, for example "WriteAccess" gives "saPermissao_WriteAccess".
            rows.ListView.Editor.SetSelection(rowsOf.Select(t => Row(role, t)).ToList());
            ((SimpleAction)rows.Frame.GetController<VC_PermissaoAcesso_ListView>().Actions["saPermissao_" + flag]).DoExecute();
        }
    }

    /// <summary>
    /// Tests of this collection run one at a time and all receive the same fixture.
    /// </summary>
    [Collection("app")]
    public class AccessTests
    {
        readonly AppFixture fixture;
        public AccessTests(AppFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// Has passes when every id is in the menu; Lacks passes when none is.
        /// </summary>
        static void Has(IEnumerable<string> menu, params string[] ids) { Assert.Subset(new HashSet<string>(menu), new HashSet<string>(ids)); }
        static void Lacks(IEnumerable<string> menu, params string[] ids) { Assert.Empty(menu.Intersect(ids)); }
        /// <summary>
        /// Sorted by name so the result can be compared with Flagged, which is already in that
        /// order.
        /// </summary>
        static string[] Classes(RegraAcesso role) { return role.PermissoesAcesso.Select(p => p.ClassType.Name).OrderBy(n => n).ToArray(); }
        /// <summary>
        /// The classes a new role gets rows for, including a row for Object itself.
        /// </summary>
        static readonly string[] Flagged = { "AnaliseCritica", "EventoPlanejamento", "Object", "Proposta" };

        [Fact]
        public void MenuFollowsTheSettings()
        {
            XafApplication app = fixture.CreateApplication();
            // The role made by NewRole has full rows for every flagged class, so this user starts
            // with the default menu.
            string login = Ui.NewLogin(app, Ui.NewRole(app));
            string[] optional = { "IntegraFatur", "MigraLims", "Relatorios", "PropostaAvaliadas" }, masters = { "Analise", "Metodo", "Usuario_ListView", "RegraAcesso_ListView" };
            List<string> menu = Ui.Menu(fixture, login);
            Has(menu, masters.Concat(new[] { "Default", "AnaliseCritica_ListView", "Contrato", "Planejamento_NI", "Painel" }).ToArray());
            Lacks(menu, optional.Concat(new[] { "BRITEREL_FATURAR_ListView", "Reports" }).ToArray());
            // A null value is passed for MostrarCadastroRole; the menu is read inside the block,
            // while these settings are in force.
            using (new AppSettings("MostrarCadastrosUnimaster", "N", "MostrarCadastroRole", null, "Integracao_Faturamento", "S", "Migracao_Schema", "N",
                "MostrarMenuRelatorios", "S", "MostrarMenuPropostasAvaliadas", "S"))
                menu = Ui.Menu(fixture, login);
            Has(menu, optional);
            Lacks(menu, masters);
            // With only reports to show, Relatorios and Planejamento_NI remain while the other
            // business items are gone.
            using (new AppSettings("MostrarSomenteRelatorios", "S", "MostrarMenuRelatorios", "S"))
                menu = Ui.Menu(fixture, login);
            Has(menu, "Relatorios", "Planejamento_NI");
            Lacks(menu, "Default", "Contrato", "AnaliseCritica", "Reports");
        }

        [Fact]
        public void DeniedNavigationAndASalesChannelHideTheirItems()
        {
            XafApplication app = fixture.CreateApplication();
            Window role = Ui.NewRole(app);
            // Denying navigation on Proposta alone also removes Painel from the menu.
            Ui.Row(role, typeof(Proposta)).NavigateAccess = false;
            List<string> menu = Ui.Menu(fixture, Ui.NewLogin(app, role));
            Lacks(menu, "Painel", "Proposta_ListView");
            Has(menu, "AnaliseCritica_ListView", "EventoPlanejamento_ListView");

            IObjectSpace os = app.CreateObjectSpace();
            var channel = os.CreateObject<CanaldeVenda>();
            channel.DescBusinessPessoa = "Canal " + Guid.NewGuid();
            os.CommitChanges();
            role = Ui.NewRole(app);
            Usuario seller = Ui.NewUser(role.View.ObjectSpace, Ui.Role(role));
            // GetObject brings the channel into the role's object space, since the user is saved
            // there and the channel was committed through another object space.
            seller.CanalVenda = role.View.ObjectSpace.GetObject(channel);
            role.View.ObjectSpace.CommitChanges();
            menu = Ui.Menu(fixture, seller.NomeLogin);
            Lacks(menu, "Usuario_ListView", "Matriz_ListView", "Planejamento_NI", "AnaliseCritica_ListView", "Analise");
            Has(menu, "Default", "Empresa_ListView", "Proposta_ListView", "Contrato");
        }

        [Fact]
        public void NewRoleGetsFullRowsOfTheFlaggedClassesAndItsTogglesChangeWhatItsUsersMay()
        {
            XafApplication app = fixture.CreateApplication();
            Window role = Ui.NewRole(app);
            Assert.Equal(Flagged, Classes(Ui.Role(role)));
            Assert.All(Ui.Role(role).PermissoesAcesso, p => Assert.True(p.NavigateAccess && p.CreateAccess && p.DeleteAccess && p.ReadAccess && p.WriteAccess));
            string login = Ui.NewLogin(app, role);
            Frame rows = Ui.Rows(role).Frame;
            // The rows inside the role can only be changed, not added or removed: both actions are
            // inactive.
            Assert.False(rows.GetController<NewObjectViewController>().NewObjectAction.Active.ResultValue);
            Assert.False(rows.GetController<DeleteObjectsViewController>().DeleteAction.Active.ResultValue);
            // Both rows start with navigation allowed, so the toggle turns it off for both, and
            // only that flag: read and write on Proposta stay granted.
            Ui.Toggle(role, "NavigateAccess", typeof(Proposta), typeof(AnaliseCritica));
            Ui.LogOn(fixture, login);
            Assert.False(Ui.Navigate(typeof(Proposta)) || Ui.Navigate(typeof(AnaliseCritica)));
            Assert.True(Ui.Navigate(typeof(EventoPlanejamento)));
            Assert.True(SecuritySystem.IsGranted(new ObjectAccessPermission(typeof(Proposta), ObjectAccess.Read | ObjectAccess.Write)));
        }

        [Fact]
        public void RefreshSyncsTheRowsWithTheModelAndAToggleFollowsTheFirstSelectedRow()
        {
            XafApplication app = fixture.CreateApplication();
            IObjectSpace os = app.CreateObjectSpace();
            var stale = os.CreateObject<RegraAcesso>();
            stale.NomeRegraAcesso = "Regra " + Guid.NewGuid();
            ((DevExpress.Persistent.Base.Security.ICustomizableRole)stale).AddPermission(new ObjectAccessPermission(typeof(Usuario), ObjectAccess.AllAccess));
            os.CommitChanges();
            Window role = Ui.Show(app, app.CreateDetailView(os, stale));
            // Refresh rebuilds the rows to the flagged set: the Usuario row is dropped and the
            // table holds exactly four rows; PostgreSQL's count returns bigint, hence 4L.
            role.GetController<RefreshController>().RefreshAction.DoExecute();
            Assert.Equal(Flagged, Classes(Ui.Role(role)));
            Assert.Equal(4L, fixture.Scalar("select count(*) from permissaoacesso where codregraacesso = " + Ui.Role(role).CodRegraAcesso));

            Ui.Row(role, typeof(Proposta)).WriteAccess = false;
            // The first selected row, Proposta, has write off, so the toggle turns write on for
            // both selected rows, even though EventoPlanejamento already had it; the check runs in
            // a new object space, so the change must already be saved.
            Ui.Toggle(role, "WriteAccess", typeof(Proposta), typeof(EventoPlanejamento));
            using (IObjectSpace check = app.CreateObjectSpace())
                Assert.All(check.GetObject(Ui.Role(role)).PermissoesAcesso, p => Assert.True(p.WriteAccess));
        }

        [Fact]
        public void AUsersPermissionsAreTheUnionOfHisRolesWithDenialWinning()
        {
            XafApplication app = fixture.CreateApplication();
            // A user with no role sees no navigation item and is refused navigation.
            Assert.Empty(Ui.Menu(fixture, Ui.NewLogin(app)));
            Assert.False(Ui.Navigate(typeof(EventoPlanejamento)));

            Window full = Ui.NewRole(app), restricted = Ui.NewRole(app);
            string login = Ui.NewLogin(app, full);
            Ui.Row(restricted, typeof(Proposta)).NavigateAccess = false;
            // The saved user is found again in the restricted role's object space, so adding them
            // to that role and committing saves both in one step.
            Ui.Role(restricted).Usuarios.Add(restricted.View.ObjectSpace.FindObject<Usuario>(new DevExpress.Data.Filtering.BinaryOperator("NomeLogin", login)));
            restricted.View.ObjectSpace.CommitChanges();
            Ui.LogOn(fixture, login);
            // Full access from one role does not outweigh the other role's denial on Proposta,
            // while classes neither role denies stay open.
            Assert.False(Ui.Navigate(typeof(Proposta)));
            Assert.True(Ui.Navigate(typeof(AnaliseCritica)));
        }
    }
}
