/*
 * Hides the actions toolbar of the frame showing EventoPlanejamentoOBJ_DetailView, once that
 * view's controls have been created. This only works if the frame's template supports toggling the
 * toolbar.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Templates;

namespace BeltaTia.Module.Win {
    public class VC_EventoPlanejamentoOBJ_DetailView : ViewController
    {
        protected override void OnActivated() {
            base.OnActivated();
            this.View.ControlsCreated += new EventHandler(View_ControlsCreated);
        }

        void View_ControlsCreated(object sender, EventArgs e) {
            // Unsubscribing on the first call keeps handlers from piling up when the controller is
            // activated again.
            this.View.ControlsCreated -= new EventHandler(View_ControlsCreated);
            if (Frame != null) {
                // Templates that don't implement ISupportActionsToolbarVisibility are left as they
                // are.
                if (Frame.Template is ISupportActionsToolbarVisibility) {
                    ((ISupportActionsToolbarVisibility)Frame.Template).SetVisible(false);
                }
            }
        }
        public VC_EventoPlanejamentoOBJ_DetailView()
        {
            this.TargetViewId = "EventoPlanejamentoOBJ_DetailView";
        }
        private IContainer components;
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
    }
}
