#pragma warning disable 1591
namespace BeltaTia.Module {
    partial class VC_Empresa_DetailView {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code
        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.saValidaCNPJSemBloqueioCad = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saValidaCNPJSemBloqueioCad
            // 
            this.saValidaCNPJSemBloqueioCad.Caption = "sa Vlida CNPJSem Bloqueio Cad";
            this.saValidaCNPJSemBloqueioCad.Category = "saValidaCNPJ";
            this.saValidaCNPJSemBloqueioCad.ConfirmationMessage = null;
            this.saValidaCNPJSemBloqueioCad.Id = "saVlidaCNPJSemBloqueioCad";
            this.saValidaCNPJSemBloqueioCad.ImageName = null;
            this.saValidaCNPJSemBloqueioCad.Shortcut = null;
            this.saValidaCNPJSemBloqueioCad.Tag = null;
            this.saValidaCNPJSemBloqueioCad.TargetObjectsCriteria = null;
            this.saValidaCNPJSemBloqueioCad.TargetViewId = null;
            this.saValidaCNPJSemBloqueioCad.ToolTip = null;
            this.saValidaCNPJSemBloqueioCad.TypeOfView = null;
            this.saValidaCNPJSemBloqueioCad.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saValidaCNPJSemBloqueioCad_Execute);
            // 
            // VC_Empresa_DetailView
            // 
            this.TargetObjectType = typeof(Empresa);
        }

        #endregion

        private DevExpress.ExpressApp.Actions.SimpleAction saValidaCNPJSemBloqueioCad;
    }
}
#pragma warning restore 1591
