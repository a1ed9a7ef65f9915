namespace BeltaTia.Module
{
    partial class VC_Empresa_ListView
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.saEmpresaCriarFollow = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saEmpresaCriarFollow
            // 
            this.saEmpresaCriarFollow.Caption = "Criar Follow";
            this.saEmpresaCriarFollow.ConfirmationMessage = null;
            this.saEmpresaCriarFollow.Id = "saEmpresaCriarFollow";
            this.saEmpresaCriarFollow.ImageName = null;
            this.saEmpresaCriarFollow.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireMultipleObjects;
            this.saEmpresaCriarFollow.Shortcut = null;
            this.saEmpresaCriarFollow.Tag = null;
            this.saEmpresaCriarFollow.TargetObjectsCriteria = null;
            this.saEmpresaCriarFollow.TargetViewId = null;
            this.saEmpresaCriarFollow.ToolTip = null;
            this.saEmpresaCriarFollow.TypeOfView = null;
            this.saEmpresaCriarFollow.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saEmpresaCriarFollow_Execute);
        }

        private DevExpress.ExpressApp.Actions.SimpleAction saEmpresaCriarFollow;
    }
}
