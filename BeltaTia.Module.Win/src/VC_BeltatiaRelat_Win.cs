/*
 * On activation, looks up the frame's reports controller and edit-report controller. For a
 * restricted Usuario, it switches off their designer and edit actions under this controller's Name
 * key. Deactivation removes that key again.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Reports;
using DevExpress.ExpressApp.Reports.Win;
namespace BeltaTia.Module.Win{
    /// <summary>
    /// Hides report design and report editing on BeltatiaRelat views from users whose Registro is
    /// above zero.
    /// </summary>
    public class VC_BeltatiaRelat_Win : ViewController{
        ReportsController rc;
        EditReportController erc;
        private System.ComponentModel.IContainer components;
        public VC_BeltatiaRelat_Win(){
            InitializeComponent();
            RegisterActions(components);
            TargetObjectType = typeof(BeltatiaRelat);
        }
        protected override void OnActivated(){
            base.OnActivated();
            bool vRestricted = false;
            // Any other user type, or a Usuario whose Registro is zero or below, keeps both
            // actions.
            if (SecuritySystem.CurrentUser is Usuario && (SecuritySystem.CurrentUser as Usuario).Registro > 0){
                vRestricted = true;
            }
            rc = Frame.GetController<ReportsController>();
            if (rc != null){
                // The key is this controller's Name, so only this controller's vote in the
                // action's Active list changes, and it can be removed on its own later.
                if (vRestricted)
                    rc.ShowReportDesignerAction.Active[Name] = false;
            }
            erc = Frame.GetController<EditReportController>();
            if (erc != null){
                if (vRestricted)
                    erc.EditReportAction.Active[Name] = false;
            }
        }
        protected override void OnDeactivated(){
            // The vote is removed whether or not it was set, so the actions are not left hidden
            // once this controller deactivates.
            if (rc != null){
                rc.ShowReportDesignerAction.Active.RemoveItem(Name);
            }
            if (erc != null){
                erc.EditReportAction.Active.RemoveItem(Name);
            }
            base.OnDeactivated();
        }
        protected override void Dispose(bool disposing){
            if (disposing && components != null){
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent(){
            components = new System.ComponentModel.Container();
        }
    }
}
