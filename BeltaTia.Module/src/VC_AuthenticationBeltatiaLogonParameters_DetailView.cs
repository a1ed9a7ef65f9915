/*
 * Prefills the logon user name from the LoginFixo app setting and locks it, and shows version text
 * on the logon detail view. On activation, if the LoginFixo key exists, its value is written to
 * UserName on the current logon parameters object. A handler is then attached to the frame's
 * AppearanceController, and it disables the UserName item while that key exists. OnDeactivated
 * detaches the handler. Once the view's controls exist, the Versao static text item is filled.
 */
using System;
using System.Configuration;

using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.ConditionalAppearance;

namespace BeltaTia.Module {
    public partial class VC_AuthenticationBeltatiaLogonParameters_DetailView : ViewController {
        /// <summary>
        /// Holds the controller the handler was attached to in OnActivated, so OnDeactivated can
        /// detach it from the same instance.
        /// </summary>
        private AppearanceController appearanceController;

        public VC_AuthenticationBeltatiaLogonParameters_DetailView() {
            InitializeComponent();

            RegisterActions(components);

            this.TargetObjectType = typeof(AuthenticationBeltatiaLogonParameters);
            this.TargetViewType = ViewType.DetailView;
        }

        protected override void OnActivated() {
            base.OnActivated();

            // Only the key's presence is tested, so an empty value still counts and overwrites
            // UserName.
            if (ConfigurationManager.AppSettings["LoginFixo"] != null)
            {
                AuthenticationBeltatiaLogonParameters LogonParameters = View.CurrentObject as AuthenticationBeltatiaLogonParameters;
                LogonParameters.UserName = ConfigurationManager.AppSettings["LoginFixo"].ToString();
            }

            // When the frame has no AppearanceController, the user name is still prefilled but the
            // item stays editable.
            appearanceController = Frame.GetController<AppearanceController>();
            if (appearanceController != null)
            {
                appearanceController.CustomApplyAppearance += new EventHandler<ApplyAppearanceEventArgs>(appearanceController_CustomApplyAppearance);
            }
        }

        protected override void OnDeactivated() {
            if (appearanceController != null)
            {
                appearanceController.CustomApplyAppearance -= new EventHandler<ApplyAppearanceEventArgs>(appearanceController_CustomApplyAppearance);
            }
            base.OnDeactivated();
        }

        private void appearanceController_CustomApplyAppearance(object sender, ApplyAppearanceEventArgs e)
        {
            // The setting is read again on every appearance pass, and only the UserName item is
            // affected.
            if (e.ItemName == "UserName" && ConfigurationManager.AppSettings["LoginFixo"] != null)
            {
                e.AppearanceObject.Enabled = false;
            }
        }

        /// <summary>
        /// Attached in InitializeComponent, and it runs only after view controls exist, which lets
        /// the Versao item receive text.
        /// </summary>
        private void VC_AuthenticationBeltatiaLogonParameters_DetailView_ViewControlsCreated(object sender, EventArgs e)
        {
            StaticText StaticTextControl = ((DetailView)View).FindItem("Versao") as StaticText;
            // A fixed version string is written, followed by two line breaks that leave space
            // under the label.
            StaticTextControl.Text = "v10.5.4.2" + Environment.NewLine + Environment.NewLine;
        }
   
    }
}
