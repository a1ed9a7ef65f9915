namespace BeltaTia.Module
{
    partial class VC_Contrato_ItensOBJ_ListView
    {
        private System.ComponentModel.IContainer components;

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
            this.paPlanejarAmostras = new DevExpress.ExpressApp.Actions.ParametrizedAction(this.components);
            this.paCriarOS = new DevExpress.ExpressApp.Actions.ParametrizedAction(this.components);
            // 
            // paPlanejarAmostras
            // 
            this.paPlanejarAmostras.Category = "ObjectsCreation";
            this.paPlanejarAmostras.ConfirmationMessage = null;
            this.paPlanejarAmostras.Id = "paPlanejarAmostras";
            this.paPlanejarAmostras.ImageName = null;
            this.paPlanejarAmostras.NullValuePrompt = null;
            this.paPlanejarAmostras.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireMultipleObjects;
            this.paPlanejarAmostras.ShortCaption = "Planejar OS(s)";
            this.paPlanejarAmostras.Shortcut = null;
            this.paPlanejarAmostras.Tag = null;
            this.paPlanejarAmostras.TargetObjectsCriteria = null;
            this.paPlanejarAmostras.TargetViewId = "Contrato_ItensOBJ_ListView";
            this.paPlanejarAmostras.ToolTip = null;
            this.paPlanejarAmostras.TypeOfView = null;
            this.paPlanejarAmostras.ValueType = typeof(int);
            this.paPlanejarAmostras.Execute += new DevExpress.ExpressApp.Actions.ParametrizedActionExecuteEventHandler(this.paPlanejarAmostras_Execute);
            // 
            // paCriarOS
            // 
            this.paCriarOS.Category = "ObjectsCreation";
            this.paCriarOS.ConfirmationMessage = null;
            this.paCriarOS.Id = "paCriarOS";
            this.paCriarOS.ImageName = null;
            this.paCriarOS.NullValuePrompt = null;
            this.paCriarOS.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireMultipleObjects;
            this.paCriarOS.ShortCaption = "Criar OS";
            this.paCriarOS.Shortcut = null;
            this.paCriarOS.Tag = null;
            this.paCriarOS.TargetObjectsCriteria = null;
            this.paCriarOS.TargetViewId = "Contrato_ItensOBJ_ListView";
            this.paCriarOS.ToolTip = null;
            this.paCriarOS.TypeOfView = null;
            this.paCriarOS.ValueType = typeof(int);
            this.paCriarOS.Execute += new DevExpress.ExpressApp.Actions.ParametrizedActionExecuteEventHandler(this.paCriarOS_Execute);
        }

        private DevExpress.ExpressApp.Actions.ParametrizedAction paPlanejarAmostras;
        private DevExpress.ExpressApp.Actions.ParametrizedAction paCriarOS;
    }
}
