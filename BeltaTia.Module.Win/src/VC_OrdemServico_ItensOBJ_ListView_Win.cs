/*
 * Adds a CriarAmostra action to OrdemServicoItemOBJ list views whose id is "Nenhuma". The action
 * opens a new CriarAmostrasOBJWin object in a modal detail view, inside an object space nested in
 * the list's own.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;

namespace BeltaTia.Module.Win {
    public class VC_OrdemServico_ItensOBJ_ListView_Win : ViewController
    {
        public VC_OrdemServico_ItensOBJ_ListView_Win()
        {
            InitializeComponent();
            RegisterActions(components);
            this.TargetObjectType = typeof(BeltaTia.Module.OrdemServicoItemOBJ);
            TargetViewType = ViewType.ListView;
			// TargetViewId narrows the controller further, on top of the object type and view type
			// checks.
			TargetViewId = "Nenhuma";
        }
        private IContainer components;
        private SimpleAction saCriarAmostra_Win;

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent() {
		this.components = new System.ComponentModel.Container();
		this.saCriarAmostra_Win = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
		// 
		// saCriarAmostra_Win
		// 
		this.saCriarAmostra_Win.Caption = "CriarAmostra";
		this.saCriarAmostra_Win.ConfirmationMessage = null;
		this.saCriarAmostra_Win.Id = "saCriarAmostra_Win";
		this.saCriarAmostra_Win.ImageName = null;
		this.saCriarAmostra_Win.Shortcut = null;
		this.saCriarAmostra_Win.Tag = null;
		this.saCriarAmostra_Win.TargetObjectsCriteria = null;
		this.saCriarAmostra_Win.TargetViewId = null;
		this.saCriarAmostra_Win.ToolTip = null;
		this.saCriarAmostra_Win.TypeOfView = null;
		this.saCriarAmostra_Win.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saCriarAmostra_Win_Execute);
	}

	#endregion
		
         private void saCriarAmostra_Win_Execute(object sender, SimpleActionExecuteEventArgs e) {
            // A nested object space keeps the modal view's edits apart from the list's object
            // space until they are committed to it.
            DevExpress.ExpressApp.IObjectSpace os = this.ObjectSpace.CreateNestedObjectSpace();
            CriarAmostrasOBJWin obj = new CriarAmostrasOBJWin();
            e.ShowViewParameters.CreatedView = Application.CreateDetailView(os, obj);
            // Showing the view modally blocks the list until the dialog is closed.
            e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
         }
    }
}
