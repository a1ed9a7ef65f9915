/*
 * Disables the action that opens the focused record, but only in the list view with Id
 * "RuleSetValidationResult_Results_ListView". The action is switched off under the view's Id as
 * the key, so other reasons keep their own entries in the action's Active list. Nothing in this
 * controller turns the action back on.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Validation;

namespace BeltaTia.Module {
    public class VC_RuleSetValidationResult_Results_ListView : ViewController {
        private IContainer components;

        public VC_RuleSetValidationResult_Results_ListView() {
            InitializeComponent();
            RegisterActions(components);
            TargetViewId = "RuleSetValidationResult_Results_ListView";
        }
        protected override void OnActivated() {
            base.OnActivated();
            string viewId = View.Id;
            ListViewProcessCurrentObjectController controller = Frame.GetController<ListViewProcessCurrentObjectController>();
            if(controller != null) {
                // Setting the item to false deactivates the action while this entry stays false,
                // whatever other entries say.
                controller.ProcessCurrentObjectAction.Active.SetItemValue(viewId, false);
            }
        }
        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            components = new Container();
        }
    }
}
