/*
 * Checks logging on through the application's own logon parameters. A wrong password throws before
 * the right one succeeds on the same application. The IntegracaoUnilims setting lets any password
 * through, and the LoginFixo setting fills and locks the user name on the logon form. Each test
 * takes a new application from the shared fixture and changes settings only inside a using block.
 */
using System;
using BeltaTia.Module;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Security;
using Xunit;

namespace BeltaTia.Tests
{
    [Collection("app")]
    public class LogonTests
    {
        readonly AppFixture fixture;
        public LogonTests(AppFixture fixture) { this.fixture = fixture; }

        /// <summary>
        /// Builds the parameters that Logon or the logon window takes. Null values leave the fields
        /// empty for the application to fill, as the fixed-login test relies on.
        /// </summary>
        static AuthenticationBeltatiaLogonParameters Parameters(string user, string password)
        {
            return new AuthenticationBeltatiaLogonParameters { UserName = user, Password = password };
        }

        [Fact]
        public void AdministratorLogsOnAndWrongPasswordIsRefused()
        {
            XafApplication application = fixture.CreateApplication();
            // Any exception type is accepted here, but it must carry a non-empty message. The same
            // application is then used for the successful logon.
            Exception refused = Assert.ThrowsAny<Exception>(() => application.Logon(Parameters("Administrador", "wrong")));
            Assert.False(string.IsNullOrEmpty(refused.Message));
            application.Logon(Parameters("Administrador", "admin"));
            Assert.Equal("Administrador", ((Usuario)SecuritySystem.CurrentUser).NomeLogin);
        }

        [Fact]
        public void IntegrationWithTheLimsAcceptsAnyPassword()
        {
            XafApplication application = fixture.CreateApplication();
            // With IntegracaoUnilims set to S the password is not checked, so any text logs on.
            using (new AppSettings("IntegracaoUnilims", "S"))
                application.Logon(Parameters("Cliente", "anything"));
            Assert.Equal("Cliente", ((Usuario)SecuritySystem.CurrentUser).NomeLogin);
        }

        [Fact]
        public void LogonFormWithFixedLoginLocksTheUserNameAndShowsTheVersion()
        {
            XafApplication application = fixture.CreateApplication();
            using (new AppSettings("LoginFixo", "Cliente"))
            {
                var parameters = Parameters(null, null);
                Window window = application.CreateLogonWindow(parameters);
                DetailView view = (DetailView)window.View;
                // The controls are built first so that the editor's AllowEdit and the static text
                // are read as the form shows them.
                view.CreateControls();
                Assert.Equal("Cliente", parameters.UserName);
                Assert.False(((PropertyEditor)view.FindItem("UserName")).AllowEdit);
                // The version caption must be followed by exactly two line breaks.
                Assert.Equal("v10.5.4.2" + Environment.NewLine + Environment.NewLine, ((StaticText)view.FindItem("Versao")).Text);
            }
        }
    }
}
