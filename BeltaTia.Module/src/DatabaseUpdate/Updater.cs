/*
 * Runs after each schema update to seed two login accounts, "Administrador" and "Cliente", when
 * Beltatia.IntegracaoUnilims is false. Each account is looked up by NomeLogin and created only if
 * absent, with its password read from the application settings. When the flag is true, no account
 * is checked or created.
 */
using System;
using System.Configuration;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Updating;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;

namespace BeltaTia.Module.DatabaseUpdate {
    public class Updater : ModuleUpdater {
        public Updater(IObjectSpace objectSpace, Version currentDBVersion) :
            base(objectSpace, currentDBVersion) {
        }
        public override void UpdateDatabaseAfterUpdateSchema() {
            base.UpdateDatabaseAfterUpdateSchema();
            if (!Beltatia.IntegracaoUnilims) {
                Usuario user1 = ObjectSpace.FindObject<Usuario>(new BinaryOperator("NomeLogin", "Administrador"));
                // Looking the account up before creating it keeps repeated updates from adding
                // duplicates. An account that already exists keeps its current name and password,
                // even if the setting has changed since.
                if (user1 == null) {
                    user1 = ObjectSpace.CreateObject<Usuario>();
                    user1.NomeLogin = "Administrador";
                    user1.Nome = "Administrador";
                    // The password is set through SetPassword rather than assigned directly, so it
                    // is stored in the form the login check uses. It comes from the settings.
                    user1.SetPassword(ConfigurationManager.AppSettings["SenhaAdministrador"]);
                    user1.Save();
                }
                Usuario user2 = ObjectSpace.FindObject<Usuario>(new BinaryOperator("NomeLogin", "Cliente"));
                if (user2 == null) {
                    user2 = ObjectSpace.CreateObject<Usuario>();
                    user2.NomeLogin = "Cliente";
                    user2.Nome = "Cliente";
                    // Like the administrator, this password comes from the settings, here under
                    // the "SenhaCliente" key.
                    user2.SetPassword(ConfigurationManager.AppSettings["SenhaCliente"]);
                    user2.Save();
                }
            }
        }
        public override void UpdateDatabaseBeforeUpdateSchema() {
            base.UpdateDatabaseBeforeUpdateSchema();
        }
    }
}
