/*
 * Adds a "Selecionar ..." action to the PropostaAtualReportParameters_Contrato_DetailView detail
 * view. Running it hands the controller, the action's ShowViewParameters and the label
 * ProdutosLabel to UIPickProdutos.MostraPickProdutos.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;

namespace BeltaTia.Module
{
    public class VC_PropostaAtualRepParams_Contrato_DetailView : ViewController
    {
        private System.ComponentModel.IContainer components;
        private SimpleAction saProdutosContrato;

        public VC_PropostaAtualRepParams_Contrato_DetailView()
        {
            InitializeComponent();
            RegisterActions(components);
            this.TargetViewId = "PropostaAtualReportParameters_Contrato_DetailView";
        }

        /// <summary>
        /// The action's own ShowViewParameters go to the helper, since that is where a framework
        /// action describes any view it opens.
        /// </summary>
        private void saProdutos_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            UIPickProdutos.MostraPickProdutos(this, e.ShowViewParameters, "ProdutosLabel");
        }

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
            this.saProdutosContrato = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saProdutosContrato.Caption = "Selecionar ...";
            this.saProdutosContrato.Category = "PickProdutosContrato";
            this.saProdutosContrato.ConfirmationMessage = null;
            this.saProdutosContrato.Id = "ProdutosContrato";
            this.saProdutosContrato.ImageName = null;
            this.saProdutosContrato.Shortcut = null;
            this.saProdutosContrato.Tag = null;
            this.saProdutosContrato.TargetObjectsCriteria = null;
            this.saProdutosContrato.TargetViewId = null;
            this.saProdutosContrato.ToolTip = null;
            this.saProdutosContrato.TypeOfView = null;
            this.saProdutosContrato.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saProdutos_Execute);
        }

    }
}
