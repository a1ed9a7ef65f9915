/*
 * Marks the selected OsItemOBJExec rows as billed, not billed or executed through three toolbar
 * actions, each needing at least one selected row. Every handler walks the selection, sets flags
 * and timestamps, then saves and commits each item on its own. On any exception it rolls back the
 * object space and shows the message through UIMessageContainerObject.MostraMensagem. The execute
 * action is further limited by criteria that every selected row must meet.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using System.ComponentModel;

namespace BeltaTia.Module
{
    /// <summary>
    /// Billing and execution actions for the selected OsItemOBJExec rows.
    /// </summary>
    public class VC_OrdemServicoItemOBJ : ViewController
    {
        /// <summary>
        /// Owns the three actions, so Dispose releases them with it.
        /// </summary>
        private IContainer components;
        private SimpleAction saFaturaSelecionados;
        private SimpleAction saNaoFaturaSelecionados;
        private SimpleAction saExecutaGenerico;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.saFaturaSelecionados = new SimpleAction(this.components);
            this.saNaoFaturaSelecionados = new SimpleAction(this.components);
            this.saExecutaGenerico = new SimpleAction(this.components);
            this.saFaturaSelecionados.Caption = "Faturar";
            this.saFaturaSelecionados.ConfirmationMessage = "Tem certeza que deseja passar para faturado o(s) item(ns) selecionado(s)?";
            this.saFaturaSelecionados.Id = "saFaturaSelecionados";
            this.saFaturaSelecionados.ImageName = "Action_Grant_Set";
            this.saFaturaSelecionados.SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects;
            this.saFaturaSelecionados.Shortcut = null;
            this.saFaturaSelecionados.Tag = null;
            this.saFaturaSelecionados.TargetObjectsCriteria = null;
            this.saFaturaSelecionados.TargetViewId = null;
            this.saFaturaSelecionados.ToolTip = "Passar para faturado";
            this.saFaturaSelecionados.TypeOfView = null;
            this.saFaturaSelecionados.Execute += new SimpleActionExecuteEventHandler(this.saFaturaSelecionados_Execute);
            this.saExecutaGenerico.Caption = "Executar";
            this.saExecutaGenerico.ConfirmationMessage = null;
            this.saExecutaGenerico.Id = "saExecutaGenerico";
            this.saExecutaGenerico.ImageName = "IconeCheckList";
            this.saExecutaGenerico.SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects;
            this.saExecutaGenerico.Shortcut = null;
            this.saExecutaGenerico.Tag = null;
            this.saExecutaGenerico.TargetObjectsCriteria = "CodOrdemServicoItemOBJ.NumItemOBJ.CodItemOBJContrato.CodOBJComercial.Tipo == 'GENERICO'";
            this.saExecutaGenerico.TargetObjectsCriteriaMode = TargetObjectsCriteriaMode.TrueForAll;
            this.saExecutaGenerico.TargetObjectType = typeof(OsItemOBJExec);
            this.saExecutaGenerico.TargetViewId = null;
            this.saExecutaGenerico.ToolTip = "Executa uma operação (Somente para itens genéricos)";
            this.saExecutaGenerico.TypeOfView = null;
            this.saExecutaGenerico.Execute += new SimpleActionExecuteEventHandler(this.saExecutaGenerico_Execute);
            this.saNaoFaturaSelecionados.Caption = "Não Faturado";
            this.saNaoFaturaSelecionados.ConfirmationMessage = "Tem certeza que deseja passar para não faturado o(s) item(ns) selecionado(s)?";
            this.saNaoFaturaSelecionados.Id = "saNaoFaturaSelecionados";
            this.saNaoFaturaSelecionados.ImageName = "Action_Deny_Set";
            this.saNaoFaturaSelecionados.SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects;
            this.saNaoFaturaSelecionados.Shortcut = null;
            this.saNaoFaturaSelecionados.Tag = null;
            this.saNaoFaturaSelecionados.TargetObjectsCriteria = null;
            this.saNaoFaturaSelecionados.TargetViewId = null;
            this.saNaoFaturaSelecionados.ToolTip = "Passar para não faturado";
            this.saNaoFaturaSelecionados.TypeOfView = null;
            this.saNaoFaturaSelecionados.Execute += new SimpleActionExecuteEventHandler(this.saNaoFaturaSelecionados_Execute);
            this.TargetObjectType = typeof(OsItemOBJExec);
        }

        public VC_OrdemServicoItemOBJ()
        {
            this.InitializeComponent();
            // Needs the actions that InitializeComponent has just created.
            this.RegisterActions(this.components);
        }

        private void saFaturaSelecionados_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                // foreach casts each selected object to OsItemOBJExec, so a row of another type
                // throws InvalidCastException, which the catch below handles.
                foreach (OsItemOBJExec osItemOBJExec in e.SelectedObjects)
                {
                    if (osItemOBJExec != null)
                    {
                        // Set again each time, so billing an already billed item overwrites its
                        // earlier timestamp.
                        osItemOBJExec.DhFaturado = DateTime.Now;
                        osItemOBJExec.Faturado = true;
                        osItemOBJExec.Save();
                        // Each item is committed separately, so an exception rolls back only the
                        // failing item. Items handled before it stay committed.
                        this.ObjectSpace.CommitChanges();

                    }
                }

            }
            catch (System.Exception ex)
            {
                // Rollback discards only the failing item's uncommitted edits. The error text then
                // appears through this execution's ShowViewParameters.
                this.ObjectSpace.Rollback();
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, ex.Message);

            }

        }

        private void saNaoFaturaSelecionados_Execute(object sender, SimpleActionExecuteEventArgs e)
        {

            try
            {
                foreach (OsItemOBJExec osItemOBJExec in e.SelectedObjects)
                {
                    if (osItemOBJExec != null)
                    {
                        // DhFaturado keeps its last value.
                        osItemOBJExec.Faturado = false;
                        osItemOBJExec.Save();
                        this.ObjectSpace.CommitChanges();

                    }
                }

            }
            catch (System.Exception ex)
            {
                this.ObjectSpace.Rollback();
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, ex.Message);

            }

        }

        private void saExecutaGenerico_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            try
            {
                foreach (OsItemOBJExec osItemOBJExec in e.SelectedObjects)
                {
                    // The action is enabled only when every selected item's commercial object has
                    // Tipo 'GENERICO'. Items whose object is not OBJComercialGenerico are skipped
                    // here. A null link in this chain throws and is caught below.
                    if (osItemOBJExec.CodOrdemServicoItemOBJ.NumItemOBJ.CodItemOBJContrato.CodOBJComercial is OBJComercialGenerico)
                    {
                        // Running the action again on an executed item replaces DhExecutado with
                        // the current time.
                        osItemOBJExec.Executado = true;
                        osItemOBJExec.DhExecutado = DateTime.Now;
                        osItemOBJExec.Save();
                        this.ObjectSpace.CommitChanges();
                    }
                }

            }
            catch (Exception ex)
            {
                this.ObjectSpace.Rollback();
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, ex.Message);

            }
        }
    }
}
