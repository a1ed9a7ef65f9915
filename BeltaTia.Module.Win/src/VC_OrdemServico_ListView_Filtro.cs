/*
 * Filters the OrdemServico_ListView_Filtro list to service orders whose DhExecucao falls within a
 * date range, and shows that range in red as the grid's caption. On activation the range starts
 * one month before today and ends one month after. The filter criterion is stored under the
 * controller's Name, so it can be read back and replaced. The Selecionar Periodo action opens a
 * period dialog prefilled with the current dates. When the dialog is accepted, the criterion and
 * the caption are replaced.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Grid;

using DevExpress.Data.Filtering;
using System.Drawing;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Editors;

namespace BeltaTia.Module.Win
{
    public class VC_OrdemServico_ListView_Filtro : ViewController
    {
        public VC_OrdemServico_ListView_Filtro()
        {
            InitializeComponent();
            RegisterActions(components);
            this.TargetViewId = "OrdemServico_ListView_Filtro";
        }
        private IContainer components;
        protected override void OnActivated() {
            base.OnActivated();

            // The dates are midnight values: today at 00:00 shifted back one month and forward one
            // month.
            AddFilterCriteria(DateTime.Now.Date.AddMonths(-1), DateTime.Now.Date.AddMonths(1));
        }

        private void AddFilterCriteria(DateTime startDate, DateTime endDate) {
            ListView listView = View as ListView;
            LightDictionary<string, DevExpress.Data.Filtering.CriteriaOperator> criteriaList = listView.CollectionSource.Criteria;
            // Using this.Name as the key means repeated calls replace this controller's own
            // criterion without stacking, and criteria under other keys are left alone.
            if (criteriaList.ContainsKey(this.Name)) {
                criteriaList[this.Name] = new BetweenOperator("DhExecucao", startDate, endDate);
            }
            else {
                criteriaList.Add(this.Name, new BetweenOperator("DhExecucao", startDate, endDate));
            }
        }
        /// <summary>
        /// Reads the two dates back from the stored BetweenOperator. Each ref parameter keeps its
        /// incoming value when there is no between criterion or when that end is not a constant
        /// value.
        /// </summary>
        private void GetFilterDates(ref DateTime? startDate, ref DateTime? endDate) {
            ListView listView = View as ListView;
            LightDictionary<string, DevExpress.Data.Filtering.CriteriaOperator> criteriaList = listView.CollectionSource.Criteria;
            BetweenOperator criteriaOperator = criteriaList[this.Name] as BetweenOperator;
            if(!ReferenceEquals(criteriaOperator, null)) {
                OperandValue startValue = criteriaOperator.BeginExpression as OperandValue;
                OperandValue endValue = criteriaOperator.EndExpression as OperandValue;
                
                if(!ReferenceEquals(startValue, null)) {
                    startDate = startValue.Value as DateTime?;
                }
                if(!ReferenceEquals(endValue, null)) {
                    endDate = endValue.Value as DateTime?;
                }
            }
        }
        protected override void OnViewControlsCreated() {
            // The caption can only be set once the grid control exists, which is why it is done
            // here and not in OnActivated.
            base.OnViewControlsCreated();
            UpdateCaption();
        }

        private void UpdateCaption() {
    		DateTime? startDate = null;
    		DateTime? endDate = null;
            GetFilterDates(ref startDate, ref endDate);
            // Both dates must have been found, because .Value is read on each. OnActivated's
            // criterion provides them.
            MostraCaption(string.Format("Fitrando Ordens de serviço com Data de Execução entre {0} e {1} para modificar clique em \"Selecionar periodo\"", startDate.Value.ToString("dd/MM/yyyy"), endDate.Value.ToString("dd/MM/yyyy")));
       
        }

        private void MostraCaption(string vCaption) {
            ListView listView = View as ListView; 
            // The list editor's control must be a GridControl whose default view is a GridView.
            GridControl gridControl = listView.Editor.Control as GridControl;
            gridControl.DefaultView.ViewCaption = vCaption;

            (gridControl.DefaultView as GridView).OptionsView.ShowViewCaption = !string.IsNullOrEmpty(vCaption);
            (gridControl.DefaultView as GridView).Appearance.ViewCaption.ForeColor = Color.Red;
        }

        private SimpleAction saOrdemServico_SelecionarPeriodo;
        private void saOrdemServico_SelecionarPeriodo_Execute(object sender, SimpleActionExecuteEventArgs e) {
            DateTime? dhInicio = null;
            DateTime? dhFim = null;
            GetFilterDates(ref dhInicio, ref dhFim); 
            // The dialog opens with the current filter dates. saEventosGrid_PeriodoAccepting
            // applies the chosen period when the user accepts.
            UIPeriodoContainerObject.PegaPeriodo(this, e, CaptionHelper.GetLocalizedText("VC_FiltroPeriodo", "FiltroDialogTitle"), dhInicio.Value, dhFim.Value, saEventosGrid_PeriodoAccepting);
        }

        public void saEventosGrid_PeriodoAccepting(object sender, DevExpress.ExpressApp.SystemModule.DialogControllerAcceptingEventArgs e) {
            UIPeriodoContainerObject obj = e.AcceptActionArgs.CurrentObject as UIPeriodoContainerObject;
            // When the accepted object is not a UIPeriodoContainerObject, the filter and the
            // caption stay unchanged.
            if (obj != null) {
                AddFilterCriteria(obj.DhInicio, obj.DhFim);
                UpdateCaption();
            }
        }


        #region IDisposable Members

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Component Designer generated code
        private void InitializeComponent() {
		this.components = new System.ComponentModel.Container();
		this.saOrdemServico_SelecionarPeriodo = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
		// 
		// saOrdemServico_SelecionarPeriodo
		// 
		this.saOrdemServico_SelecionarPeriodo.Caption = "Selecionar Periodo";
		this.saOrdemServico_SelecionarPeriodo.ConfirmationMessage = null;
		this.saOrdemServico_SelecionarPeriodo.Id = "saOrdemServico_SelecionarPeriodo";
		this.saOrdemServico_SelecionarPeriodo.ImageName = null;
		this.saOrdemServico_SelecionarPeriodo.Shortcut = null;
		this.saOrdemServico_SelecionarPeriodo.Tag = null;
		this.saOrdemServico_SelecionarPeriodo.TargetObjectsCriteria = null;
		this.saOrdemServico_SelecionarPeriodo.TargetViewId = null;
		this.saOrdemServico_SelecionarPeriodo.ToolTip = null;
		this.saOrdemServico_SelecionarPeriodo.TypeOfView = null;
		this.saOrdemServico_SelecionarPeriodo.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saOrdemServico_SelecionarPeriodo_Execute);
	}
	#endregion
    }

}
