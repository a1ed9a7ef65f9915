/*
 * Lets the user pick a period for EventoPlanejamentoAppointment_ListView, which is shown nested
 * under a Proposta. The action proposes the current month and opens a period dialog through
 * UIPeriodoContainerObject.PegaPeriodo. On accept, the chosen dates become the filter of the
 * proposta's ListaEventos, which is created when missing; the events are then filtered and the
 * view refreshed. Until then, a red caption asks the user to press the button.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Utils;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.SystemModule;

namespace BeltaTia.Module.Win {
    public class VC_EventoPlanejamentoAppointment_ListView : ViewController {
        private System.ComponentModel.IContainer components;
        private DevExpress.ExpressApp.Actions.SimpleAction saEventosGrid_SelecionarPeriodo;
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.saEventosGrid_SelecionarPeriodo = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saEventosGrid_SelecionarPeriodo.Caption = "Selecionar Periodo";
            this.saEventosGrid_SelecionarPeriodo.ConfirmationMessage = null;
            this.saEventosGrid_SelecionarPeriodo.Id = "saEventosGrid_SelecionarPeriodo";
            this.saEventosGrid_SelecionarPeriodo.ImageName = null;
            this.saEventosGrid_SelecionarPeriodo.Shortcut = null;
            this.saEventosGrid_SelecionarPeriodo.Tag = null;
            this.saEventosGrid_SelecionarPeriodo.TargetObjectsCriteria = null;
            this.saEventosGrid_SelecionarPeriodo.TargetViewId = null;
            this.saEventosGrid_SelecionarPeriodo.ToolTip = null;
            this.saEventosGrid_SelecionarPeriodo.TypeOfView = null;
            this.saEventosGrid_SelecionarPeriodo.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saEventosGrid_SelecionarPeriodo_Execute);
        }
        public VC_EventoPlanejamentoAppointment_ListView() {
            InitializeComponent();

            RegisterActions(components);
            TargetViewId = "EventoPlanejamentoAppointment_ListView";
        }

        protected override void OnActivated() {
            base.OnActivated();
        }

        /// <summary>
        /// These fields are shared between the action, which resets them to the current month on
        /// each run, and the accept handler, which stores the dates chosen in the dialog.
        /// </summary>
        private DateTime mDataInicial;
        private DateTime mDataFinal;
        private void saEventosGrid_SelecionarPeriodo_Execute(object sender, SimpleActionExecuteEventArgs e) {
            
            mDataInicial = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // Gives the last second of the month: starting at 00:00 on the 1st, adding one month
            // and subtracting one second gives 23:59:59 on the month's last day.
            mDataFinal = mDataInicial.AddMonths(1).AddSeconds(-1);
            UIPeriodoContainerObject.PegaPeriodo(this, e, CaptionHelper.GetLocalizedText("VC_FiltroPeriodo", "FiltroDialogTitle"), mDataInicial, mDataFinal, saEventosGrid_PeriodoAccepting);
        }

        public void saEventosGrid_PeriodoAccepting(object sender, DevExpress.ExpressApp.SystemModule.DialogControllerAcceptingEventArgs e) {
            ObjectSpace.Refresh();
            // The master object is read from the nested list's PropertyCollectionSource. If it
            // isn't a Proposta, or the dialog object isn't a period, nothing is filtered.
            Proposta vProposta = (((View as ListView).CollectionSource as PropertyCollectionSource).MasterObject as Proposta);
            UIPeriodoContainerObject periodo = (e.AcceptActionArgs.CurrentObject as UIPeriodoContainerObject);
            if ((vProposta != null)&&(periodo != null)) { 
                if (vProposta.InfoEventos == null){
                    vProposta.InfoEventos = new ListaEventos(ObjectSpace as DevExpress.ExpressApp.Xpo.XPObjectSpace);
                    // The new ListaEventos is tied to the proposta through the proposta's
                    // CodPropostaAtual.
                    vProposta.InfoEventos.CodPropostaAtual = vProposta.CodPropostaAtual;
                }
                mDataFinal = periodo.DhFim;
                mDataInicial = periodo.DhInicio;
                vProposta.InfoEventos.FiltroInicio = mDataInicial;
                vProposta.InfoEventos.FiltroFim = mDataFinal;
                vProposta.InfoEventos.FiltrarEventos(null);
                View.Refresh();
            }
            // This runs even when nothing was filtered, so any accept clears the hint caption.
            MostraCaption("");
        }

        private void MostraCaption(string vCaption) {
            var vList = View as ListView;
            var vListControl = vList.Editor.Control as GridControl;
            vListControl.DefaultView.ViewCaption = vCaption;
            (vListControl.DefaultView as GridView).OptionsView.ShowViewCaption = !string.IsNullOrEmpty(vCaption);  
            (vListControl.DefaultView as GridView).Appearance.ViewCaption.ForeColor = System.Drawing.Color.Red; 
        }
        protected override void OnViewControlsCreated() {
            base.OnViewControlsCreated();
            MostraCaption("Para visualizar os eventos clique no botao \"Selecionar periodo\"");
        }

        protected override void OnDeactivated() {
            base.OnDeactivated();
        }

    }
}
