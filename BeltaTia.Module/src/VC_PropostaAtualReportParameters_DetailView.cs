/*
 * Adds a "Selecionar ..." action in the "PickProdutos" category, active only in the view with id
 * "PropostaAtualReportParameters_DetailView". Executing it hands this controller, the action's
 * show-view parameters and the name "ProdutosLabel" to UIPickProdutos.MostraPickProdutos.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;

namespace BeltaTia.Module
{
    public class VC_PropostaAtualReportParameters_DetailView : ViewController
    {
        private System.ComponentModel.IContainer components;
        private SimpleAction saProdutos;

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
            this.saProdutos = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saProdutos
            // 
            this.saProdutos.Caption = "Selecionar ...";
            this.saProdutos.Category = "PickProdutos";
            this.saProdutos.ConfirmationMessage = null;
            this.saProdutos.Id = "Produtos";
            this.saProdutos.ImageName = null;
            this.saProdutos.Shortcut = null;
            this.saProdutos.Tag = null;
            this.saProdutos.TargetObjectsCriteria = null;
            this.saProdutos.TargetViewId = null;
            this.saProdutos.ToolTip = null;
            this.saProdutos.TypeOfView = null;
            this.saProdutos.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saProdutos_Execute);
        }

        public VC_PropostaAtualReportParameters_DetailView()
        {
            InitializeComponent();
            RegisterActions(components);
            // TargetViewId restricts the controller to this single view id, whatever the object
            // type.
            TargetViewId = "PropostaAtualReportParameters_DetailView";
        }

        private void saProdutos_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            // Passing e.ShowViewParameters lets the helper open its view through this action's
            // result.
            UIPickProdutos.MostraPickProdutos(this, e.ShowViewParameters, "ProdutosLabel");
        }
    }
}
