/*
 * Adds three caption-only "Selecionar ..." actions for views of RPCotacoes, each in its own
 * category. All three share one handler, which uses the sender to pick the matching Empresa list
 * on the current RPCotacoes (contratante, solicitante or faturamento) and passes it to
 * UIPickClientes.MostraPickClientes. Nothing runs when no object is current or the chosen list is
 * null.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.Actions;

namespace BeltaTia.Module
{
    public class VC_RPCotacoes_DetailView : ViewController
    {
        private IContainer components;
        private SimpleAction saPickEmpresaContratante;
        private SimpleAction saPickEmpresaSolicitante;
        private SimpleAction saPickEmpresaFaturamento;

        public VC_RPCotacoes_DetailView()
        {
            InitializeComponent();
            this.RegisterActions(components);
            
            TargetObjectType = typeof(RPCotacoes);
        }

        /// <summary>
        /// The sender is compared by reference with each action field, so an action not wired here
        /// leaves objClientes null and shows nothing.
        /// </summary>
        private void saPickClientes_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            if (View.CurrentObject != null)
            {
                System.Collections.Generic.IList<Empresa> objClientes = null;
                if (sender == saPickEmpresaContratante)
                {
                    objClientes = (View.CurrentObject as RPCotacoes).EmpresaContratante;
                }
                else if (sender == saPickEmpresaSolicitante)
                {
                    objClientes = (View.CurrentObject as RPCotacoes).EmpresaSolicitante;
                }
                else if (sender == saPickEmpresaFaturamento)
                {
                    objClientes = (View.CurrentObject as RPCotacoes).EmpresaFaturamento;
                }

                if (objClientes != null)
                {
                    // The action's ShowViewParameters are passed on, so whatever view
                    // MostraPickClientes sets up there is shown by the framework after the action
                    // finishes.
                    UIPickClientes.MostraPickClientes(this, e.ShowViewParameters, objClientes );
                }
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();
        }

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
            this.saPickEmpresaContratante = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saPickEmpresaSolicitante = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saPickEmpresaFaturamento = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saPickEmpresaContratante
            // 
            this.saPickEmpresaContratante.Caption = "Selecionar ...";
            this.saPickEmpresaContratante.Category = "PickEmpresaContratante";
            this.saPickEmpresaContratante.ConfirmationMessage = null;
            this.saPickEmpresaContratante.Id = "saPickEmpresaContratante";
            this.saPickEmpresaContratante.ImageName = null;
            this.saPickEmpresaContratante.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Caption;
            this.saPickEmpresaContratante.Shortcut = null;
            this.saPickEmpresaContratante.Tag = null;
            this.saPickEmpresaContratante.TargetObjectsCriteria = null;
            this.saPickEmpresaContratante.TargetViewId = null;
            this.saPickEmpresaContratante.ToolTip = null;
            this.saPickEmpresaContratante.TypeOfView = null;
            this.saPickEmpresaContratante.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saPickClientes_Execute);
            // 
            // saPickEmpresaSolicitante
            // 
            this.saPickEmpresaSolicitante.Caption = "Selecionar ...";
            this.saPickEmpresaSolicitante.Category = "PickEmpresaSolicitante";
            this.saPickEmpresaSolicitante.ConfirmationMessage = null;
            this.saPickEmpresaSolicitante.Id = "saPickEmpresaSolicitante";
            this.saPickEmpresaSolicitante.ImageName = null;
            this.saPickEmpresaSolicitante.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Caption;
            this.saPickEmpresaSolicitante.Shortcut = null;
            this.saPickEmpresaSolicitante.Tag = null;
            this.saPickEmpresaSolicitante.TargetObjectsCriteria = null;
            this.saPickEmpresaSolicitante.TargetViewId = null;
            this.saPickEmpresaSolicitante.ToolTip = null;
            this.saPickEmpresaSolicitante.TypeOfView = null;
            this.saPickEmpresaSolicitante.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saPickClientes_Execute);
            // 
            // saPickEmpresaFaturamento
            // 
            this.saPickEmpresaFaturamento.Caption = "Selecionar ...";
            this.saPickEmpresaFaturamento.Category = "PickEmpresaFaturamento";
            this.saPickEmpresaFaturamento.ConfirmationMessage = null;
            this.saPickEmpresaFaturamento.Id = "saPickEmpresaFaturamento";
            this.saPickEmpresaFaturamento.ImageName = null;
            this.saPickEmpresaFaturamento.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Caption;
            this.saPickEmpresaFaturamento.Shortcut = null;
            this.saPickEmpresaFaturamento.Tag = null;
            this.saPickEmpresaFaturamento.TargetObjectsCriteria = null;
            this.saPickEmpresaFaturamento.TargetViewId = null;
            this.saPickEmpresaFaturamento.ToolTip = null;
            this.saPickEmpresaFaturamento.TypeOfView = null;
            this.saPickEmpresaFaturamento.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saPickClientes_Execute);
        }
        #endregion        
    }
}
