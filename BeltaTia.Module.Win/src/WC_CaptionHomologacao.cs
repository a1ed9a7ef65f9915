/*
 * Appends a marker to the main window's caption when the logged-in user is a Usuario and the
 * "DB_IDENTIFICACAO" setting read through that user's session is not empty. It does this through
 * WindowTemplateController's caption event, subscribing on activation and unsubscribing on
 * deactivation.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using System.ComponentModel;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Xpo;

namespace BeltaTia.Module.Win
{
    public class WC_CaptionHomologacao : WindowController
    {
        public WC_CaptionHomologacao()
        {
            TargetWindowType = WindowType.Main;
        }

        #region IDisposable Members

        private IContainer components;

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #endregion

        #region Component Designer generated code

        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }

        #endregion
        /// <summary>
        /// The controller is kept in a field so that OnDeactivated unsubscribes from the same
        /// instance it subscribed to.
        /// </summary>
        WindowTemplateController controller;
        
        protected override void OnDeactivated() {
            base.OnDeactivated();
            if (controller != null) {
                controller.CustomizeWindowCaption -= new EventHandler<CustomizeWindowCaptionEventArgs>(controller_CustomizeWindowCaption);
            }
        }

        protected override void OnActivated() {
            base.OnActivated();
            controller = Frame.GetController<WindowTemplateController>();
            controller.CustomizeWindowCaption += new EventHandler<CustomizeWindowCaptionEventArgs>(controller_CustomizeWindowCaption);
        }

        void controller_CustomizeWindowCaption(object sender, CustomizeWindowCaptionEventArgs e) {
            // The user is null when nobody is logged in or when the current user is not a Usuario.
            // In either case the caption is left unchanged.
            Usuario usuario = DevExpress.ExpressApp.SecuritySystem.CurrentUser as Usuario;
            if (usuario != null) {
                string strCaptionHomolog = CFGNetC.ObterValor(usuario.Session, "DB_IDENTIFICACAO");
                if (!String.IsNullOrEmpty(strCaptionHomolog)) {
                    // A caption "X" with the setting "Y" becomes "X [ **************** Y
                    // **************** ]".
                    e.WindowCaption.Text = e.WindowCaption.Text + " [ **************** " + strCaptionHomolog + " **************** ]";
                }
            }
        }
    }

}
