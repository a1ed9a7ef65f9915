/*
 * Hides the actions toolbar of the frame that shows the
 * OrdemServico_ItensOBJ_ListView_EventoPlanejamento view. It does this whenever that view's
 * controls are created, and only when the window template supports hiding the toolbar.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Templates;
using DevExpress.Data.Filtering;
using BeltaTia.Module;

namespace BeltaTia.Module.Win {
    public class VC_OrdemServico_ItensOBJ_ListView_EventoPlanejamento : ViewController {
        public VC_OrdemServico_ItensOBJ_ListView_EventoPlanejamento() {
            InitializeComponent();
            RegisterActions(components);
            this.TargetViewId = "OrdemServico_ItensOBJ_ListView_EventoPlanejamento";
        }
        private IContainer components;
        protected override void OnViewControlsCreated() {
            // Frame can be null here, and the template may not support toolbar visibility. Either
            // case leaves the toolbar untouched.
            base.OnViewControlsCreated();
            if(Frame != null) {
                if(Frame.Template is ISupportActionsToolbarVisibility) {
                    ((ISupportActionsToolbarVisibility)Frame.Template).SetVisible(false);
                }
            }
        }
        #region IDisposable Members

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }
        #endregion
        
    }
}
