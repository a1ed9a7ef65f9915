/*
 * Adds an "Atualizar Status" action to the Contrato_ListView list view. For each selected
 * proposta, the action walks the service orders of its current proposal and sets StatusContrato to
 * Finalizado, Aberto or Andamento, saving after each order. All propostas are committed together
 * at the end. If anything throws, every change from the run is rolled back and the exception
 * message is shown to the user.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Validation;
using TalnerenLib;
namespace BeltaTia.Module
{
    public class VC_Contrato_ListView : ViewController
    {
        private IContainer components;
        private SimpleAction paAtualizarStatus;

        public VC_Contrato_ListView()
        {
            InitializeComponent();
            RegisterActions(components);
            // Restricts the controller, and so its action, to the view with this exact id.
            TargetViewId = "Contrato_ListView";
        }

        private void paAtualizarStatus_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
         //Caso queira atualizar o status da proposta baseado nas ordens de serviço
		  try { 
             // Each selected object is cast to Proposta, so a selection holding any other type
             // throws InvalidCastException and ends in the rollback below.
             foreach (Proposta proposta in e.SelectedObjects)
             {
                    // Both flags start again for each selected proposta; within it, they carry
                    // over from one order to the next.
                    bool andamento = false;
                    bool finalizado = true;
                    // The status is recomputed and saved after every order, so the pass over the
                    // last order decides the stored value. For example, if order one has all items
                    // billed as executed and no samples, it gives Finalizado; if order two then
                    // has an unbilled item and samples, the result is Andamento. A proposal with
                    // no orders keeps its old status.
                    foreach (OrdemServico ordemservico in proposta.CodPropostaAtual.OrdensServico)
                    {
                        // Once an earlier order has cleared finalizado, later orders skip the item
                        // check, because the flag can never turn back to true.
                        if (finalizado == true)
                        {
                            // The first item whose billed count differs from its executed count
                            // clears finalizado. An order with no items leaves it unchanged.
                            foreach (OrdemServicoItemOBJ itemservico in ordemservico.ItensOBJ)
                            {
                                if (itemservico.Faturado == itemservico.Executado)
                                {
                                    continue;
                                }
                                finalizado = false;
                                break;
                            }
                        }

                        // An order with samples sets andamento for this proposta.
                        if (ordemservico.OsAmostras.Count > 0)
                        {
                            andamento = true;
                        }
                        // Finalizado wins over andamento: a fully billed proposta is Finalizado
                        // even when its orders have samples.
                        if (finalizado == true)
                        {
                            proposta.StatusContrato = StatusContrato.Finalizado;
                        }
                        else if (andamento == false)
                        {
                            proposta.StatusContrato = StatusContrato.Aberto;
                        }
                        else if (andamento == true)
                        {
                            proposta.StatusContrato = StatusContrato.Andamento;
                        }
                        proposta.Save();
					}
             }
             // A single commit after the loop makes the run all-or-nothing across the whole
             // selection.
             this.ObjectSpace.CommitChanges();
		  } catch(Exception ex) {
                // Rollback throws away the statuses and saves already made for earlier propostas
                // in this run, so nothing is partly applied.
                this.ObjectSpace.Rollback();
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, ex.Message);
          }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.paAtualizarStatus = new SimpleAction(this.components);
            // 
            // paAtualizarStatus
            // 
            this.paAtualizarStatus.Caption = "Atualizar Status";
            this.paAtualizarStatus.Category = "ObjectsCreation";
            this.paAtualizarStatus.ConfirmationMessage = null;
            this.paAtualizarStatus.Id = "paAtualizarStatus";
            this.paAtualizarStatus.ImageName = null;
            this.paAtualizarStatus.Shortcut = null;
            this.paAtualizarStatus.Tag = null;
            this.paAtualizarStatus.TargetObjectsCriteria = null;
            this.paAtualizarStatus.TargetViewId = null;
            this.paAtualizarStatus.ToolTip = null;
            this.paAtualizarStatus.TypeOfView = null;
            this.paAtualizarStatus.Execute += new SimpleActionExecuteEventHandler(this.paAtualizarStatus_Execute);
            // 
            // VC_Contrato_ListView
            // 
            this.TypeOfView = typeof(View);
        }
    }
}
