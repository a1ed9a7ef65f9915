using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Win;
using BeltaTia.Module;
using BeltaTia.Module.Win;

namespace BeltaTia.Win
{
    /// <summary>
    /// The Windows Forms application: both BeltaTia modules, users and roles of the module, logon with
    /// the module's logon parameters, and the database brought up to date at every start.
    /// </summary>
    public class BeltaTiaWindowsFormsApplication : WinApplication, IRestartApplication
    {
        public BeltaTiaWindowsFormsApplication()
        {
            ApplicationName = "BeltaTia";
            Modules.Add(new BeltaTiaModule());
            Modules.Add(new BeltaTiaWindowsFormsModule());
            Security = new SecurityComplex<Usuario, RegraAcesso>(
                new AuthenticationStandard<Usuario, AuthenticationBeltatiaLogonParameters>());
            DatabaseUpdateMode = DatabaseUpdateMode.UpdateDatabaseAlways;
        }

        /// <summary>
        /// A new application on the same database, set up and ready to use.
        /// </summary>
        public XafApplication RestartApplication()
        {
            BeltaTiaWindowsFormsApplication application = new BeltaTiaWindowsFormsApplication();
            application.ConnectionString = ConnectionString;
            application.Setup();
            return application;
        }
    }
}
