namespace BeltaTia.Module {
    partial class VC_DXAF_Endereco_DetailView {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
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
            this.saNovoMunicipio = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saSelecMunicipio = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saNovoBairro = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saSelecBairro = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saNovoLogra = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saSelecLogra = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saBuscarCEP_PopupAction = new DevExpress.ExpressApp.Actions.ParametrizedAction(this.components);
            // 
            // saNovoMunicipio
            // 
            this.saNovoMunicipio.Caption = "Novo Municipio";
            this.saNovoMunicipio.Category = "DXAF_Endereco_MunicipioActions";
            this.saNovoMunicipio.ConfirmationMessage = null;
            this.saNovoMunicipio.Id = "saNovoMunicipio";
            this.saNovoMunicipio.ImageName = "Action_New";
            this.saNovoMunicipio.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.CaptionAndImage;
            this.saNovoMunicipio.Shortcut = null;
            this.saNovoMunicipio.Tag = null;
            this.saNovoMunicipio.TargetObjectsCriteria = null;
            this.saNovoMunicipio.TargetViewId = null;
            this.saNovoMunicipio.ToolTip = null;
            this.saNovoMunicipio.TypeOfView = null;
            this.saNovoMunicipio.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saNovoMunicipio_Execute);
            // 
            // saSelecMunicipio
            // 
            this.saSelecMunicipio.Caption = "Selecionar um Municipio";
            this.saSelecMunicipio.Category = "DXAF_Endereco_MunicipioActions";
            this.saSelecMunicipio.ConfirmationMessage = null;
            this.saSelecMunicipio.Id = "saSelecMunicipio";
            this.saSelecMunicipio.ImageName = "Action_Search";
            this.saSelecMunicipio.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.CaptionAndImage;
            this.saSelecMunicipio.Shortcut = null;
            this.saSelecMunicipio.Tag = null;
            this.saSelecMunicipio.TargetObjectsCriteria = null;
            this.saSelecMunicipio.TargetViewId = null;
            this.saSelecMunicipio.ToolTip = null;
            this.saSelecMunicipio.TypeOfView = null;
            this.saSelecMunicipio.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saSelecMunicipio_Execute);
            // 
            // saNovoBairro
            // 
            this.saNovoBairro.Caption = "Novo Bairro";
            this.saNovoBairro.Category = "DXAF_Endereco_BairroActions";
            this.saNovoBairro.ConfirmationMessage = null;
            this.saNovoBairro.Id = "saNovoBairro";
            this.saNovoBairro.ImageName = "Action_New";
            this.saNovoBairro.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.CaptionAndImage;
            this.saNovoBairro.Shortcut = null;
            this.saNovoBairro.Tag = null;
            this.saNovoBairro.TargetObjectsCriteria = null;
            this.saNovoBairro.TargetViewId = null;
            this.saNovoBairro.ToolTip = null;
            this.saNovoBairro.TypeOfView = null;
            this.saNovoBairro.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saNovoBairro_Execute);
            // 
            // saSelecBairro
            // 
            this.saSelecBairro.Caption = "Selecionar um Bairro";
            this.saSelecBairro.Category = "DXAF_Endereco_BairroActions";
            this.saSelecBairro.ConfirmationMessage = null;
            this.saSelecBairro.Id = "saSelecBairro";
            this.saSelecBairro.ImageName = "Action_Search";
            this.saSelecBairro.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.CaptionAndImage;
            this.saSelecBairro.Shortcut = null;
            this.saSelecBairro.Tag = null;
            this.saSelecBairro.TargetObjectsCriteria = null;
            this.saSelecBairro.TargetViewId = null;
            this.saSelecBairro.ToolTip = null;
            this.saSelecBairro.TypeOfView = null;
            this.saSelecBairro.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saSelecBairro_Execute);
            // 
            // saNovoLogra
            // 
            this.saNovoLogra.Caption = "Novo Logradouro";
            this.saNovoLogra.Category = "DXAF_Endereco_LograActions";
            this.saNovoLogra.ConfirmationMessage = null;
            this.saNovoLogra.Id = "saNovoLogra";
            this.saNovoLogra.ImageName = "Action_New";
            this.saNovoLogra.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.CaptionAndImage;
            this.saNovoLogra.Shortcut = null;
            this.saNovoLogra.Tag = null;
            this.saNovoLogra.TargetObjectsCriteria = null;
            this.saNovoLogra.TargetViewId = null;
            this.saNovoLogra.ToolTip = null;
            this.saNovoLogra.TypeOfView = null;
            this.saNovoLogra.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saNovoLogra_Execute);
            // 
            // saSelecLogra
            // 
            this.saSelecLogra.Caption = "Selecionar um logradouro";
            this.saSelecLogra.Category = "DXAF_Endereco_LograActions";
            this.saSelecLogra.ConfirmationMessage = null;
            this.saSelecLogra.Id = "saSelecLogra";
            this.saSelecLogra.ImageName = "Action_Search";
            this.saSelecLogra.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.CaptionAndImage;
            this.saSelecLogra.Shortcut = null;
            this.saSelecLogra.Tag = null;
            this.saSelecLogra.TargetObjectsCriteria = null;
            this.saSelecLogra.TargetViewId = null;
            this.saSelecLogra.ToolTip = null;
            this.saSelecLogra.TypeOfView = null;
            this.saSelecLogra.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saSelecLogra_Execute);
            // 
            // saBuscarCEP_PopupAction
            // 
            this.saBuscarCEP_PopupAction.Caption = "CEP";
            this.saBuscarCEP_PopupAction.Category = "PopupActions";
            this.saBuscarCEP_PopupAction.ConfirmationMessage = null;
            this.saBuscarCEP_PopupAction.Id = "saBuscarCEP_PopupAction";
            this.saBuscarCEP_PopupAction.ImageName = "Correios";
            this.saBuscarCEP_PopupAction.NullValuePrompt = null;
            this.saBuscarCEP_PopupAction.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Caption;
            this.saBuscarCEP_PopupAction.ShortCaption = "Buscar";
            this.saBuscarCEP_PopupAction.Shortcut = null;
            this.saBuscarCEP_PopupAction.Tag = null;
            this.saBuscarCEP_PopupAction.TargetObjectsCriteria = null;
            this.saBuscarCEP_PopupAction.TargetViewId = null;
            this.saBuscarCEP_PopupAction.ToolTip = "Busca o endereço pelo CEP na base dos correios ou previamente cadastrado";
            this.saBuscarCEP_PopupAction.TypeOfView = null;
            this.saBuscarCEP_PopupAction.Execute += new DevExpress.ExpressApp.Actions.ParametrizedActionExecuteEventHandler(this.saBuscarCEP_PopupAction_Execute);
        }
        #endregion

        private DevExpress.ExpressApp.Actions.SimpleAction saNovoMunicipio;
        private DevExpress.ExpressApp.Actions.SimpleAction saSelecMunicipio;
        private DevExpress.ExpressApp.Actions.SimpleAction saNovoBairro;
        private DevExpress.ExpressApp.Actions.SimpleAction saSelecBairro;
        private DevExpress.ExpressApp.Actions.SimpleAction saNovoLogra;
        private DevExpress.ExpressApp.Actions.SimpleAction saSelecLogra;
        private DevExpress.ExpressApp.Actions.ParametrizedAction saBuscarCEP_PopupAction;
    }
}
