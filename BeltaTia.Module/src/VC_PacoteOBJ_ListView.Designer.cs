namespace BeltaTia.Module
{
    partial class VC_PacoteOBJ_ListView
    {
#pragma warning disable 1591
        /// <summary> 
        /// Variável de designer necessária.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Limpar os recursos que estão sendo usados.
        /// </summary>
        /// <param name="disposing">true se for necessário descartar os recursos gerenciados; caso contrário, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Código gerado pelo Projetista de Componentes

        /// <summary> 
        /// Método necessário para suporte ao Designer - não modifique 
        /// o conteúdo deste método com o editor de código.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.saMudaGrupo = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saMudaGrupo
            // 
            this.saMudaGrupo.Caption = "Edita Grupo";
            this.saMudaGrupo.ConfirmationMessage = null;
            this.saMudaGrupo.Id = "saMudaGrupo";
            this.saMudaGrupo.ImageName = "Action_Inline_Edit";
            this.saMudaGrupo.Shortcut = null;
            this.saMudaGrupo.Tag = null;
            this.saMudaGrupo.TargetObjectsCriteria = null;
            this.saMudaGrupo.TargetViewId = null;
            this.saMudaGrupo.ToolTip = null;
            this.saMudaGrupo.TypeOfView = null;
            this.saMudaGrupo.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saMudaGrupo_Execute);
            // 
            // VC_PacoteOBJ_ListView
            // 
            this.ViewControlsCreated += new System.EventHandler(this.VC_PacoteOBJ_ListView_ViewControlsCreated);

        }
#pragma warning restore 1591
        #endregion

        private DevExpress.ExpressApp.Actions.SimpleAction saMudaGrupo;
    }
}
