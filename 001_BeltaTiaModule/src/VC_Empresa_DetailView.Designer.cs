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
            this.saVlidaCNPJSemBloqueioCad = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saVlidaCNPJSemBloqueioCad
            // 
            this.saVlidaCNPJSemBloqueioCad.Caption = "sa Vlida CNPJSem Bloqueio Cad";
            this.saVlidaCNPJSemBloqueioCad.Category = "saValidaCNPJ";
            this.saVlidaCNPJSemBloqueioCad.ConfirmationMessage = null;
            this.saVlidaCNPJSemBloqueioCad.Id = "saVlidaCNPJSemBloqueioCad";
            this.saVlidaCNPJSemBloqueioCad.ImageName = null;
            this.saVlidaCNPJSemBloqueioCad.Shortcut = null;
            this.saVlidaCNPJSemBloqueioCad.Tag = null;
            this.saVlidaCNPJSemBloqueioCad.TargetObjectsCriteria = null;
            this.saVlidaCNPJSemBloqueioCad.TargetViewId = null;
            this.saVlidaCNPJSemBloqueioCad.ToolTip = null;
            this.saVlidaCNPJSemBloqueioCad.TypeOfView = null;
            this.saVlidaCNPJSemBloqueioCad.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saVlidaCNPJSemBloqueioCad_Execute);
            // 
            // VC_Empresa_DetailView
            // 
            this.TargetObjectType = typeof(Empresa);
        }

        #endregion

        private DevExpress.ExpressApp.Actions.SimpleAction saVlidaCNPJSemBloqueioCad;
    }
}
#pragma warning restore 1591
