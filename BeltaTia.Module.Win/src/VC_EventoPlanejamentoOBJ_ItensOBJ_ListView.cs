/*
 * Hides the frame template's actions toolbar for EventoPlanejamentoOBJ_ItensOBJ_ListView once the
 * view's controls exist.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Templates;

namespace BeltaTia.Module.Win {
    public class VC_EventoPlanejamentoOBJ_ItensOBJ_ListView : ViewController {
        private System.ComponentModel.IContainer components;
        public VC_EventoPlanejamentoOBJ_ItensOBJ_ListView() {
            InitializeComponent();

            RegisterActions(components);
            TargetViewId = "EventoPlanejamentoOBJ_ItensOBJ_ListView";
        }
        protected override void OnActivated() {
            base.OnActivated();
            // The controls may not exist yet at activation, so the work waits for ControlsCreated.
            View.ControlsCreated += new EventHandler(View_ControlsCreated);
        }
        private void View_ControlsCreated(object sender, EventArgs e) {
            // The handler detaches itself, so it runs once per activation and does not pile up
            // across re-activations.
            View.ControlsCreated -= new EventHandler(View_ControlsCreated);
            // If there is no frame, or the template doesn't support toolbar visibility, the
            // toolbar is left as it is.
            if ((Frame != null) && (Frame.Template is ISupportActionsToolbarVisibility))
            {
                ((ISupportActionsToolbarVisibility)Frame.Template).SetVisible(false);
            }
        }
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }
    }
}
