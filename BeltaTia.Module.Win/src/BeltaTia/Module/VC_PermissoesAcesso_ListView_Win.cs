/*
 * Binds an empty Windows Forms view controller to PermissaoAcesso objects. It registers the
 * actions of its component container and does no work of its own when the view's controls are
 * created.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.Editors;

namespace BeltaTia.Module {
    public class VC_PermissoesAcesso_ListView_Win : ViewController {
        private System.ComponentModel.IContainer components;
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            components = new System.ComponentModel.Container();
        }
        public VC_PermissoesAcesso_ListView_Win() {
            InitializeComponent();

            RegisterActions(components);
            // Together with TargetViewType, this limits activation to list views that show
            // PermissaoAcesso objects.
            TargetObjectType = typeof(PermissaoAcesso);
            TargetViewType = ViewType.ListView;
        }

        protected override void OnViewControlsCreated() {
        }
    }
}
