using System;
using System.Data.OracleClient;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.ServiceModel;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Reports;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.XtraReports;
using DevExpress.Web;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Native;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using TalnerenLib;

namespace BeltaTia.Module{
    public class VC_OrdemServico_ItensOBJ_ListView : ViewController{
        private IContainer components;
        private SimpleAction saAdicionarItens;
        private ParametrizedAction paAdicionarQTD;
        private SimpleAction saFaturarItensOS;

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// All three actions are created inside the components container, so RegisterActions
        /// exposes them and Dispose releases them together.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.saAdicionarItens = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.paAdicionarQTD = new DevExpress.ExpressApp.Actions.ParametrizedAction(this.components);
            this.saFaturarItensOS = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saAdicionarItens
            // 
            this.saAdicionarItens.Caption = "Adicionar Itens";
            this.saAdicionarItens.Category = "ObjectsCreation";
            this.saAdicionarItens.ConfirmationMessage = null;
            this.saAdicionarItens.Id = "saOrdemServico_AdicionarItens";
            this.saAdicionarItens.ImageName = "Adicionar";
            this.saAdicionarItens.Shortcut = null;
            this.saAdicionarItens.Tag = null;
            this.saAdicionarItens.TargetObjectsCriteria = null;
            this.saAdicionarItens.TargetViewId = null;
            this.saAdicionarItens.ToolTip = null;
            this.saAdicionarItens.TypeOfView = null;
            this.saAdicionarItens.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saAdicionarItens_Execute);
            // 
            // paAdicionarQTD
            // 
            this.paAdicionarQTD.Caption = "Qtd.";
            this.paAdicionarQTD.Category = "Edit";
            this.paAdicionarQTD.ConfirmationMessage = null;
            this.paAdicionarQTD.Id = "paAdicionarQTD";
            this.paAdicionarQTD.ImageName = null;
            this.paAdicionarQTD.NullValuePrompt = null;
            this.paAdicionarQTD.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireMultipleObjects;
            this.paAdicionarQTD.ShortCaption = "Adicionar";
            this.paAdicionarQTD.Shortcut = null;
            this.paAdicionarQTD.Tag = null;
            this.paAdicionarQTD.TargetObjectsCriteria = null;
            this.paAdicionarQTD.TargetViewId = null;
            this.paAdicionarQTD.ToolTip = null;
            this.paAdicionarQTD.TypeOfView = null;
            this.paAdicionarQTD.ValueType = typeof(int);
            this.paAdicionarQTD.Execute += new DevExpress.ExpressApp.Actions.ParametrizedActionExecuteEventHandler(this.paAdicionarQTD_Execute);
            // 
            // saFaturarItensOS
            // 
            this.saFaturarItensOS.Caption = "Faturar";
            this.saFaturarItensOS.ConfirmationMessage = "Deseja realmente definir o(s) item(ns) selecionado(s) como faturados ?";
            this.saFaturarItensOS.Id = "saFaturarItensOS";
            this.saFaturarItensOS.ImageName = "Action_Grant_Set";
            this.saFaturarItensOS.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireMultipleObjects;
            this.saFaturarItensOS.Shortcut = null;
            this.saFaturarItensOS.Tag = null;
            this.saFaturarItensOS.TargetObjectsCriteria = null;
            this.saFaturarItensOS.TargetViewId = null;
            this.saFaturarItensOS.ToolTip = "Passar para faturado";
            this.saFaturarItensOS.TypeOfView = typeof(DevExpress.ExpressApp.View);
            this.saFaturarItensOS.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.actFaturarItensOS_Execute);
        }

        public VC_OrdemServico_ItensOBJ_ListView() {
            InitializeComponent();
            RegisterActions(components);
            TargetViewId = "OrdemServico_ItensOBJ_ListView";
            // Sets the default amount offered by the Qtd. parameter action.
            paAdicionarQTD.Value = 1;
        }

        #region "OnActivated"
        protected override void OnActivated() {
            base.OnActivated();


            string TargetWId = this.View.Id;
            ListView LV;
            
            LV = this.View as ListView;
            if (LV != null) {
                // The cast expects a nested property collection; its MasterObject is the owning
                // OrdemServico.
                PropertyCollectionSource PCS = (PropertyCollectionSource)LV.CollectionSource;
                Object MO = PCS.MasterObject;
                // Rebuilding the filter choices on each collection change keeps them in step with
                // added or removed rows.
                LV.CollectionSource.CollectionChanged += this.RefreshFiltroItem;
            }
            AppearanceController appearanceController = Frame.GetController<AppearanceController>();
            if (appearanceController != null) {
                appearanceController.CustomApplyAppearance += this.appearanceController_CustomApplyAppearance;
            }
            PreencheFiltroItem();
        }

        private void appearanceController_CustomApplyAppearance(object sender, ApplyAppearanceEventArgs e){
            ListView LV;
            LV = this.View as ListView;
            if (LV != null) {
                PropertyCollectionSource PCS = (PropertyCollectionSource)LV.CollectionSource;
                OrdemServico OS = PCS.MasterObject as OrdemServico;
                if (OS.todosFaturados){
                    this.saAdicionarItens.ToolTip = CaptionHelper.GetLocalizedText("Alertas", "ToolTipAddItenDesabilitado");
                    this.paAdicionarQTD.ToolTip = this.saAdicionarItens.ToolTip;
                    this.paAdicionarQTD.Enabled.SetItemValue("TodosFaturados", false);
                    this.saAdicionarItens.Enabled.SetItemValue("TodosFaturados", false);
                }
            }


        }
        #endregion "OnActivated"

        #region "OnDeactivated"
        protected override void OnDeactivated() {
            ListView LV;
            LV = this.View as ListView;
            if (LV != null) {
                PropertyCollectionSource PCS = (PropertyCollectionSource)LV.CollectionSource;
                Object MO = PCS.MasterObject;
                // Detaches the same handlers attached in OnActivated, so a reused controller does
                // not fire twice.
                LV.CollectionSource.CollectionChanged -= this.RefreshFiltroItem;
            }
            AppearanceController appearanceController = Frame.GetController<AppearanceController>();
            if (appearanceController != null) {
                appearanceController.CustomApplyAppearance -= this.appearanceController_CustomApplyAppearance;
            }
            base.OnDeactivated();
        }
        #endregion "OnDeactivated"

        #region "RefreshFiltroItem"
        private void RefreshFiltroItem(object sender, EventArgs e){
            PreencheFiltroItem();
        }

        #endregion "RefreshFiltroItem"

        #region "PreecheFiltroItem"
        private void PreencheFiltroItem(){
            DevExpress.ExpressApp.SystemModule.FilterController fc = Frame.GetController<DevExpress.ExpressApp.SystemModule.FilterController>();
            ListView LV1 = this.View as ListView;
            IEnumerable dataSource;
            if (LV1.CollectionSource.Collection is ProxyCollection)
            {
                dataSource = (LV1.CollectionSource.Collection as ProxyCollection).OriginalCollection;
            }
            else
            {
                dataSource = LV1.CollectionSource.Collection as IEnumerable;
            }
            // Sorts by OrdemItemProposta and projects to an anonymous pair; Distinct compares
            // those pairs by value. For example, three rows drawn from two proposal items yield
            // two entries.
            var Filtros = dataSource.OfType<OrdemServicoItemOBJ>().OrderBy(c => c.NumItemOBJ.CodItemOBJContrato.CodItemProposta.OrdemItemProposta).Select(
                c => new {
                     CodItemProposta = c.NumItemOBJ.CodItemOBJContrato.CodItemProposta.CodItemProposta,
                     OrdemDescItemProposta = c.NumItemOBJ.CodItemOBJContrato.CodItemProposta.OrdemDescItemProposta
               }).Distinct();
            fc.SetFilterAction.Items.Clear();
            // An empty criteria string makes the first entry show all rows.
            fc.SetFilterAction.Items.Add(new ChoiceActionItem("(Todos)", ""));
            foreach (var Fil in Filtros)
            {
                // For example, CodItemProposta 5 produces the criteria
                // "NumItemOBJ.CodItemOBJContrato.CodItemProposta.CodItemProposta = 5" with the
                // item's description as caption.
                fc.SetFilterAction.Items.Add(
                    new ChoiceActionItem(
                        Fil.OrdemDescItemProposta,
                       "NumItemOBJ.CodItemOBJContrato.CodItemProposta.CodItemProposta = "+Fil.CodItemProposta.ToString()
                    )
                );
            }
            fc.SetFilterAction.SelectedIndex = 0;
            
        }
        #endregion "PreecheFiltroItem"


        private void saAdicionarItens_Execute(object sender, SimpleActionExecuteEventArgs e){
            foreach (Object OR in e.SelectedObjects){
                OrdemServicoItemOBJ OSIO = OR as OrdemServicoItemOBJ;
                // If any selected row is fully billed (Qtd equals Faturado), the action shows a
                // message and returns before the lookup opens.
                if ((OSIO != null) && (OSIO.Qtd == OSIO.Faturado)){
                    UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, CaptionHelper.GetLocalizedText("Alertas", "NaoAddOSJaFaturadas"));
                    return;
                }
            }
            ListView LV = this.View as ListView;
            PropertyCollectionSource PCS = LV.CollectionSource as PropertyCollectionSource;
            OrdemServico MO = PCS.MasterObject as OrdemServico;
            // The lookup is limited to items of the proposal reached through the order's current
            // proposal and contract.
            Int32 CodProposta = MO.CodPropostaAtual.CodPropostaContrato.CodProposta;


            // A nested object space holds the lookup's objects apart from this view's space until
            // the dialog is accepted.
            IObjectSpace NS = ObjectSpace.CreateNestedObjectSpace();

            CollectionSourceBase csb = new CollectionSource(
                                           NS,
                                           typeof(ItemOBJ)
                                       );
            csb.Criteria.Add("Proposta", CriteriaOperator.Parse("CodItemProposta.CodProposta = ?", CodProposta));

            e.ShowViewParameters.CreatedView = Application.CreateListView("Contrato_ItensOBJ_LookupListView", csb, false);

            e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
            e.ShowViewParameters.Context = TemplateContext.PopupWindow;

            // The dialog controller supplies the accept and cancel buttons; adding items happens
            // only in its Accepting handler.
            DialogController dc = new DialogController();
            dc.Accepting += new EventHandler<DialogControllerAcceptingEventArgs>(dc_Accepting);
            e.ShowViewParameters.Controllers.Add(dc);
        }

        void dc_Accepting(object sender, DialogControllerAcceptingEventArgs e){
            ShowViewParameters svp = e.ShowViewParameters;
            ListView lv = this.View as ListView;
            if (lv != null) {
                // The picks come from the popup frame's view, not from this list.
                IList selectedObjects = ((DialogController)sender).Frame.View.SelectedObjects;

                PropertyCollectionSource PCS = (PropertyCollectionSource)lv.CollectionSource;
                OrdemServico OS = PCS.MasterObject as OrdemServico;
                // Items chosen through the dialog are always added one unit at a time.
                AdicionaItens(selectedObjects,OS,svp,1);
            }
            // Commits the outer object space, which owns the order and its rows.
            this.ObjectSpace.CommitChanges();
        }


        /// <summary>
        /// For each picked ItemOBJ, it requires Saldo to be at least vQtd, otherwise it throws. A
        /// row that throws leaves the changes from earlier rows in place in the session. It scans
        /// the order's rows for one with the same NumItemOBJ, keeping the last match, and increases
        /// its Qtd. If there is none, it creates a new row in the order's session. For example,
        /// with Saldo 3, vQtd 1 and an existing row of Qtd 2, that row becomes Qtd 3.
        /// </summary>
        static public void AdicionaItens(IList selectedObjects, OrdemServico os, ShowViewParameters svp,int vQtd){
            
            
            OrdemServicoItemOBJ OSIO;
            foreach (ItemOBJ IO in selectedObjects){
                if (IO.NumItemOBJ.Saldo >= vQtd){
                    OSIO = null;
                    foreach (OrdemServicoItemOBJ OSIOSearch in os.ItensOBJ){
                        if (OSIOSearch.NumItemOBJ.NumItemOBJ == IO.NumItemOBJ.NumItemOBJ)
                            OSIO = OSIOSearch;
                    }
                    if (OSIO != null)
                    {
                        //já existe um item de OS para o mesmo tipo de serviço
                        OSIO.Qtd = OSIO.Qtd + vQtd;
                        OSIO.Save();
                    }
                    else
                    {
                        OSIO = new OrdemServicoItemOBJ(os.Session);
                        // The pick belongs to another object space, so the matching ItemOBJAtual
                        // is loaded by key into the order's session before being linked.
                        OSIO.NumItemOBJ = os.Session.GetObjectByKey<ItemOBJAtual>(IO.NumItemOBJ.NumItemOBJ);
                        OSIO.Qtd = vQtd;
                        os.ItensOBJ.Add(OSIO);
                    }
                }
                else{
                    throw new Exception(String.Format("Não existe saldo para {0}", IO.CodOBJComercial.DescOBJComercial));
                }
            }
            

        }


        private void paAdicionarQTD_Execute(object sender, ParametrizedActionExecuteEventArgs e){
            try{
                // If any row is fully billed, the loop throws; the catch then rolls back the whole
                // object space, undoing increments already made to earlier rows. For example, with
                // an entered value of 2 and a row with Qtd 5 and Faturado 3, Qtd becomes 7.
                foreach (OrdemServicoItemOBJ OSIO in e.SelectedObjects){
                    if (OSIO.Faturado != OSIO.Qtd){
                        OSIO.Qtd = OSIO.Qtd + Convert.ToInt32(e.ParameterCurrentValue);
                        OSIO.Save();
                    }
                    else{
                        throw new Exception(CaptionHelper.GetLocalizedText("Alertas", "NaoAddOSJaFaturadas"));
                    }
                }
                ObjectSpace.CommitChanges();
            }
            catch (Exception ex){
                ObjectSpace.Rollback();
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, ex.Message);
            }

        }

        private void actFaturarItensOS_Execute(object sender, SimpleActionExecuteEventArgs e){
            try
            {
                // Each selected row is handled in its own commit. A failure rolls back that row's
                // session and rethrows to the outer catch, which shows the message. Later rows are
                // then skipped, while rows committed before stay committed.
                for (int i = 0; i < e.SelectedObjects.Count; ++i)
                {
                    OrdemServicoItemOBJ OSIO = e.SelectedObjects[i] as OrdemServicoItemOBJ;

                    try
                    {
                        foreach( OsItemOBJExec OS in OSIO.OsItemOBJExecs){
                            // Already billed records are left untouched, so their original
                            // DhFaturado timestamp is kept.
                            if (OS.Faturado == false) { 
                                OS.DhFaturado = DateTime.Now;
                                OS.Faturado = true;
                                OS.Save();
                            }
                        }
                        // Commits only when the session is not already in the middle of saving
                        // objects.
                        if (OSIO.Session.IsObjectsSaving == false)
                        {
                            OSIO.Session.CommitTransaction();
                        }
                    }
                    catch (Exception)
                    {
                        OSIO.Session.RollbackTransaction();
                        throw;
                    }
                    
                }
            }
            catch (Exception ex)
            {
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, ex.Message);
            }

            // Refreshes the list whether billing succeeded or not, so it shows what was actually
            // committed.
            View.Refresh();
        }
    }
}
