/*
 * Runs in every view, since it sets no target. For a Usuario with Registro above zero, it switches
 * off the model editor action and the column chooser under this controller's Name key. For every
 * user, it switches off the OpenObjectController.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Win.SystemModule;
namespace BeltaTia.Module.Win {
    public class VC_WinApplication : ViewController {
        private System.ComponentModel.IContainer components;
        public VC_WinApplication() {
            InitializeComponent();
            RegisterActions(components);
        }
        protected override void OnActivated() {
            base.OnActivated();
            Usuario vUsuario = SecuritySystem.CurrentUser as Usuario;
            if ((vUsuario != null)&&(vUsuario.Registro > 0)){
                // There is no null check here, so the frame is expected to hold an
                // EditModelController.
                var vEditModelController = Frame.GetController<EditModelController>();
                vEditModelController.EditModelAction.Active[Name] = false;
                ColumnChooserControllerBase vColumnChooserController = Frame.GetController<ColumnChooserControllerBase>();
                if (vColumnChooserController != null)
                    vColumnChooserController.Active[Name] = false;
            }
            // This sits outside the Registro check, so it applies to all users, including those
            // who are not Usuario objects.
            OpenObjectController vOpenObjectController = Frame.GetController<OpenObjectController>();
            if (vOpenObjectController != null)
                vOpenObjectController.Active[Name] = false;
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
