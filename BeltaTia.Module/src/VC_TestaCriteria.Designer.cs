namespace BeltaTia.Module
{
    partial class VC_TestaCriteria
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
            this.paAplicarCriteria = new DevExpress.ExpressApp.Actions.ParametrizedAction(this.components);
            // 
            // paAplicarCriteria
            // 
            this.paAplicarCriteria.Caption = "Aplicar";
            this.paAplicarCriteria.ConfirmationMessage = null;
            this.paAplicarCriteria.Id = "paAplicarCriteria";
            this.paAplicarCriteria.ImageName = null;
            this.paAplicarCriteria.ShortCaption = null;
            this.paAplicarCriteria.Shortcut = null;
            this.paAplicarCriteria.Tag = null;
            this.paAplicarCriteria.TargetObjectsCriteria = null;
            this.paAplicarCriteria.TargetViewId = null;
            this.paAplicarCriteria.ToolTip = null;
            this.paAplicarCriteria.TypeOfView = null;
            this.paAplicarCriteria.Execute += new DevExpress.ExpressApp.Actions.ParametrizedActionExecuteEventHandler(this.paAplicarCriteria_Execute);

        }

        #endregion

        private DevExpress.ExpressApp.Actions.ParametrizedAction paAplicarCriteria;
    }
}
