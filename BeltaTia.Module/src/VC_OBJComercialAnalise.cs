/*
 * Serves a list of OBJComercialAnalise rows in two ways. It re-validates the focused row whenever
 * its Analise or Metodo changes, and it offers a popup that lists V_HISTINCERTEZA_DXAF records for
 * that analysis and method. Accepting one record copies its limits, units and precision fields
 * onto the focused row and commits the object space. The ObjectChanged subscription added in
 * OnActivated is removed in OnDeactivated, so the two must stay paired.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Actions;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Security;
using DevExpress.Data.Filtering;
using System.Collections;
using System.ComponentModel;

namespace BeltaTia.Module
{
    public class VC_OBJComercialAnalise : ViewController
    {
        private IContainer components;
        private PopupWindowShowAction paSelecionaHistIncerteza;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.paSelecionaHistIncerteza = new PopupWindowShowAction(this.components);
            this.paSelecionaHistIncerteza.AcceptButtonCaption = null;
            this.paSelecionaHistIncerteza.ActionMeaning = ActionMeaning.Accept;
            this.paSelecionaHistIncerteza.CancelButtonCaption = null;
            this.paSelecionaHistIncerteza.Caption = "Limites do Lims";
            this.paSelecionaHistIncerteza.Category = "RecordEdit";
            this.paSelecionaHistIncerteza.ConfirmationMessage = null;
            this.paSelecionaHistIncerteza.Id = "paSelecionaHistIncerteza";
            this.paSelecionaHistIncerteza.ImageName = "IconeLims";
            this.paSelecionaHistIncerteza.Shortcut = null;
            this.paSelecionaHistIncerteza.Tag = null;
            this.paSelecionaHistIncerteza.TargetObjectsCriteria = null;
            this.paSelecionaHistIncerteza.TargetViewId = null;
            this.paSelecionaHistIncerteza.ToolTip = null;
            this.paSelecionaHistIncerteza.TypeOfView = null;
            this.paSelecionaHistIncerteza.CustomizePopupWindowParams += new CustomizePopupWindowParamsEventHandler(this.paSelecionaHistIncerteza_CustomizePopupWindowParams);
            this.paSelecionaHistIncerteza.Execute += new PopupWindowShowActionExecuteEventHandler(this.paSelecionaHistIncerteza_Execute);
        }

        public VC_OBJComercialAnalise()
        {
            this.InitializeComponent();
            this.RegisterActions(this.components);
            // Because the target is a list view, View.CurrentObject in the handlers below is the
            // focused row.
            this.TargetViewType = ViewType.ListView;
            this.TargetObjectType = typeof(OBJComercialAnalise);
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            View.ObjectSpace.ObjectChanged += ObjectSpace_ObjectChanged;
        }

        void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e)
        {
            // Only changes to these two properties trigger a check against the Save rule set; they
            // are the same pair the popup filters on.
            if (e.PropertyName == "Analise" || e.PropertyName == "Metodo")
            {
                try
                {
                    DevExpress.Persistent.Validation.Validator.RuleSet.Validate(View.ObjectSpace, View.CurrentObject, DefaultContexts.Save);
                }
                catch (ValidationException ex)
                {
                    // A failed rule is reported as a web page error instead of propagating, and
                    // the edited value stays in place.
                    DevExpress.ExpressApp.Web.ErrorHandling.Instance.SetPageError(ex);
                }
            }

        }

        protected override void OnDeactivated()
        {
            View.ObjectSpace.ObjectChanged -= new EventHandler<ObjectChangedEventArgs>(ObjectSpace_ObjectChanged);

            base.OnDeactivated();
        }

        private void paSelecionaHistIncerteza_Execute(object sender, PopupWindowShowActionExecuteEventArgs e)
        {

        }

        private void paSelecionaHistIncerteza_CustomizePopupWindowParams(object sender, CustomizePopupWindowParamsEventArgs e)
        {
            OBJComercialAnalise obj = View.CurrentObject as OBJComercialAnalise;
            if (obj != null)
            {
                // Without both values the filter below has nothing to match, so a message is shown
                // and e.View is left unset.
                if (obj.Analise == null || obj.Metodo == null)
                {

                    UIMessageContainerObject.MostraMensagem(this, e, "É necesário selecionar a análise e o método");
                    return;
                }

                CollectionSource loSourceHist = new CollectionSource(View.ObjectSpace, typeof(V_HISTINCERTEZA_DXAF));
                // The criteria entry is keyed by the controller name. It keeps only rows whose
                // CODANALI and CODMET equal the current Analise and Metodo.
                loSourceHist.Criteria.Add("VC_OBJComercialAnalise",
                    CriteriaOperator.Parse("CODANALI = ? and CODMET = ?", obj.Analise, obj.Metodo));

                e.View = Application.CreateListView("V_HISTINCERTEZA_DXAF_LookupListView", loSourceHist, false);

                // Exactly one row must be selected before accepting, which is what lets the
                // Accepting handler read element 0 of SelectedObjects. The popup itself saves
                // nothing.
                e.DialogController.AcceptAction.SelectionDependencyType = SelectionDependencyType.RequireSingleObject;
                e.DialogController.SaveOnAccept = false;
                e.DialogController.Accepting += DialogController_Accepting;
            }
            else
            {
                UIMessageContainerObject.MostraMensagem(this, e, "Não foi possivel acessar o objeto atual");

            }
        }

        void DialogController_Accepting(object sender, DialogControllerAcceptingEventArgs e)
        {
            IList selectedObjects = sender as DialogController != null ? (sender as DialogController).Frame.View.SelectedObjects : null;
            V_HISTINCERTEZA_DXAF o = selectedObjects[0] as V_HISTINCERTEZA_DXAF;
            OBJComercialAnalise obj = View.CurrentObject as OBJComercialAnalise;

            // All eight fields are copied as they stand. The row is then saved and the whole
            // object space committed, so any other pending changes in it are committed as well.
            if (obj != null)
            {
                obj.LID = o.LID;
                obj.LSD = o.LSD;
                obj.LIQ = o.LIQ;
                obj.LSQ = o.LSQ;
                obj.UnidEng = o.UnidEng;
                obj.CodEng = o.CodEng;
                obj.nSignif = o.nSignif;
                obj.CasasDecimais = o.CasasDecimais;
                obj.Save();
                View.ObjectSpace.CommitChanges();

            }

        }



    }

}
