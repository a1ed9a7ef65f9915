/*
 * Adds the items picked in the contract lookup list to the service order being edited in the
 * parent detail view. An integer parameter is passed along with them, defaulting to 1. The object
 * space is then refreshed so the lookup reflects the change.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;

namespace BeltaTia.Module.Win {
    public class VC_Contrato_ItensOBJ_LookupListView_Win : ViewController
    {
        public VC_Contrato_ItensOBJ_LookupListView_Win()
        {
            InitializeComponent();
            RegisterActions(components);
            TargetViewId = "Contrato_ItensOBJ_LookupListView";
            // Starting the parameter at 1 matches its NullValuePrompt and the fallback used in the
            // handler.
            paAdicionarItensOS.Value = 1;
        }
        private IContainer components;

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent() {
		this.components = new System.ComponentModel.Container();
		this.paAdicionarItensOS = new DevExpress.ExpressApp.Actions.ParametrizedAction(this.components);
		// 
		// paAdicionarItensOS
		// 
		this.paAdicionarItensOS.ActionMeaning = DevExpress.ExpressApp.Actions.ActionMeaning.Accept;
		this.paAdicionarItensOS.Category = "PopupActions";
		this.paAdicionarItensOS.ConfirmationMessage = null;
		this.paAdicionarItensOS.Id = "paAdicionarItensOS";
		this.paAdicionarItensOS.ImageName = null;
		this.paAdicionarItensOS.NullValuePrompt = "1";
		this.paAdicionarItensOS.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image;
		this.paAdicionarItensOS.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireMultipleObjects;
		this.paAdicionarItensOS.ShortCaption = "Adicionar";
		this.paAdicionarItensOS.Shortcut = null;
		this.paAdicionarItensOS.Tag = null;
		this.paAdicionarItensOS.TargetObjectsCriteria = null;
		this.paAdicionarItensOS.TargetViewId = null;
		this.paAdicionarItensOS.ToolTip = null;
		this.paAdicionarItensOS.TypeOfView = null;
		this.paAdicionarItensOS.ValueType = typeof(int);
		this.paAdicionarItensOS.Execute += new DevExpress.ExpressApp.Actions.ParametrizedActionExecuteEventHandler(this.paAdicionarItensOS_Execute);
	}

	#endregion
	
        private ParametrizedAction paAdicionarItensOS;
        private void paAdicionarItensOS_Execute(object sender, ParametrizedActionExecuteEventArgs e) {
            // The handler acts only when the lookup runs in a nested object space. Otherwise the
            // action does nothing.
            DevExpress.ExpressApp.INestedObjectSpace nestedObjectSpace = this.ObjectSpace as DevExpress.ExpressApp.INestedObjectSpace;
            if(nestedObjectSpace != null) {
                // The parent object space's owner must be a detail view whose current object is an
                // OrdemServico, because both are used without a null check.
                DevExpress.ExpressApp.DetailView detailView = nestedObjectSpace.ParentObjectSpace.Owner as DevExpress.ExpressApp.DetailView;
                BeltaTia.Module.OrdemServico ordemServico = detailView.CurrentObject as BeltaTia.Module.OrdemServico;
                // An empty parameter becomes 1 before it is converted to int.
                VC_OrdemServico_ItensOBJ_ListView.AdicionaItens(e.SelectedObjects, ordemServico, e.ShowViewParameters, Convert.ToInt32(e.ParameterCurrentValue ?? 1));
                // Refreshing reloads the lookup's objects after AdicionaItens has changed the
                // service order.
                this.ObjectSpace.Refresh();
            }
        }
    }
}
