namespace BeltaTia.Module.DataObjects.Migracao
{
    partial class VC_m_RelSitProcesso_ListView
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.saPublicaRelSitProcesso = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saPublicaRelSitProcesso
            // 
            this.saPublicaRelSitProcesso.Caption = "Publica";
            this.saPublicaRelSitProcesso.Category = "RecordEdit";
            this.saPublicaRelSitProcesso.ConfirmationMessage = null;
            this.saPublicaRelSitProcesso.Id = "saPublicaRelSitProcesso";
            this.saPublicaRelSitProcesso.ImageName = null;
            this.saPublicaRelSitProcesso.Shortcut = null;
            this.saPublicaRelSitProcesso.Tag = null;
            this.saPublicaRelSitProcesso.TargetObjectsCriteria = null;
            this.saPublicaRelSitProcesso.TargetViewId = null;
            this.saPublicaRelSitProcesso.ToolTip = null;
            this.saPublicaRelSitProcesso.TypeOfView = null;
            this.saPublicaRelSitProcesso.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saPublicaRelSitProcesso_Execute);

        }

        #endregion

        private DevExpress.ExpressApp.Actions.SimpleAction saPublicaRelSitProcesso;
    }
}
