/*
 * List-view controller for EmpresaFollow with two actions. "Mover para" writes a chosen date into
 * DataFollow of every selected follow and commits. "Criar Follow" runs a two-step modal flow. The
 * first dialog is an Empresa lookup in a nested object space. Accepting it opens a detail view of
 * a new EmpresaFollow template in a fresh object space. Accepting that creates one follow per
 * selected company, copied from the template into the controller's object space and committed,
 * then discards the template. The fields vEmpresasSelecionadas and vObjectSpaceInternal carry
 * state between these steps, so the handlers rely on running in that order.
 */
using System;
using System.Collections;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Xpo;

namespace BeltaTia.Module {
    public class VC_EmpresaFollow_ListView : ViewController {
        private System.ComponentModel.IContainer components;
        private ParametrizedAction paEmpresaFollowMoverPara;
        private SimpleAction saCriarFollow;

        /// <summary>
        /// Filled when the company lookup is accepted and read when the template dialog is
        /// accepted.
        /// </summary>
        private IList vEmpresasSelecionadas;
        /// <summary>
        /// Holds the lookup's nested space first and is then replaced by the template's space.
        /// Rollback acts on whichever was set last.
        /// </summary>
        private IObjectSpace vObjectSpaceInternal;

        protected override void Dispose(bool disposing) {
            if (disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.paEmpresaFollowMoverPara = new DevExpress.ExpressApp.Actions.ParametrizedAction(this.components);
            this.saCriarFollow = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // paEmpresaFollowMoverPara
            // 
            this.paEmpresaFollowMoverPara.Caption = "Data";
            this.paEmpresaFollowMoverPara.Category = "RecordEdit";
            this.paEmpresaFollowMoverPara.ConfirmationMessage = "Realmente deseja alterar a data de todos os follow selecionados?";
            this.paEmpresaFollowMoverPara.Id = "paEmpresaFollowMoverPara";
            this.paEmpresaFollowMoverPara.ImageName = null;
            this.paEmpresaFollowMoverPara.NullValuePrompt = null;
            this.paEmpresaFollowMoverPara.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireMultipleObjects;
            this.paEmpresaFollowMoverPara.ShortCaption = "Mover para";
            this.paEmpresaFollowMoverPara.Shortcut = null;
            this.paEmpresaFollowMoverPara.Tag = null;
            this.paEmpresaFollowMoverPara.TargetObjectsCriteria = null;
            this.paEmpresaFollowMoverPara.TargetViewId = null;
            this.paEmpresaFollowMoverPara.ToolTip = null;
            this.paEmpresaFollowMoverPara.TypeOfView = null;
            this.paEmpresaFollowMoverPara.ValueType = typeof(System.DateTime);
            this.paEmpresaFollowMoverPara.Execute += new DevExpress.ExpressApp.Actions.ParametrizedActionExecuteEventHandler(this.paEmpresaFollowMoverPara_Execute);
            // 
            // saCriarFollow
            // 
            this.saCriarFollow.Caption = "Criar Follow";
            this.saCriarFollow.ConfirmationMessage = null;
            this.saCriarFollow.Id = "saCriarFollow";
            this.saCriarFollow.ImageName = null;
            this.saCriarFollow.Shortcut = null;
            this.saCriarFollow.Tag = null;
            this.saCriarFollow.TargetObjectsCriteria = null;
            this.saCriarFollow.TargetViewId = null;
            this.saCriarFollow.ToolTip = null;
            this.saCriarFollow.TypeOfView = null;
            this.saCriarFollow.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saCriarFollow_Execute);
        }

        public VC_EmpresaFollow_ListView() {
            InitializeComponent();
            RegisterActions(components);
            TargetObjectType = typeof(EmpresaFollow);
            TargetViewType = ViewType.ListView;
        }

        /// <summary>
        /// ValueType DateTime gives this action a date editor. A null value skips the update, but
        /// the commit below still runs.
        /// </summary>
        private void paEmpresaFollowMoverPara_Execute(object sender, ParametrizedActionExecuteEventArgs e) {
            if (e.ParameterCurrentValue != null) {
                foreach (EmpresaFollow filho in e.SelectedObjects) {
                    // Each follow is saved in the controller's object space, and the single commit
                    // after the loop stores them all together.
                    filho.DataFollow = Convert.ToDateTime(e.ParameterCurrentValue);
                    filho.Save();
                }
            }

            ObjectSpace.CommitChanges();
        }

        private void saCriarFollow_Execute(object sender, SimpleActionExecuteEventArgs e) {
            // A nested space lets the lookup read the parent's data without touching its
            // uncommitted state.
            this.vObjectSpaceInternal = this.ObjectSpace.CreateNestedObjectSpace();
            CollectionSourceBase collectionSource = new CollectionSource(this.vObjectSpaceInternal, typeof(Empresa));
            // "Empresa_LookupListView_Completa" is the model id of the lookup list, created as a
            // root view over the nested collection source.
            ListView lvListEmpresas = Application.CreateListView("Empresa_LookupListView_Completa", collectionSource, true);

            e.ShowViewParameters.CreatedView = lvListEmpresas;
            e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
            DevExpress.ExpressApp.SystemModule.DialogController dialogController = new DevExpress.ExpressApp.SystemModule.DialogController();
            e.ShowViewParameters.Controllers.Add(dialogController);

            lvListEmpresas.Caption = "Selecione os clientes para o qual deseja criar um follow";
            dialogController.Accepting += new EventHandler<DialogControllerAcceptingEventArgs>(this.lvListEmpresasAccepting);
        }

        private void lvListEmpresasAccepting(object sender, DialogControllerAcceptingEventArgs e) {
            // The controller's space is refreshed before the second dialog opens.
            this.ObjectSpace.Refresh();

            IObjectSpace exObjectSpace = Application.CreateObjectSpace();
            EmpresaFollow newEmpresaFollow = exObjectSpace.CreateObject<EmpresaFollow>();
            DetailView detailView = Application.CreateDetailView(exObjectSpace, "EmpresaFollow_DetailView_Criar", true, newEmpresaFollow);

            e.ShowViewParameters.CreatedView = detailView;
            e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
            DevExpress.ExpressApp.SystemModule.DialogController dialogController = new DevExpress.ExpressApp.SystemModule.DialogController();
            e.ShowViewParameters.Controllers.Add(dialogController);

            dialogController.Accepting += new EventHandler<DialogControllerAcceptingEventArgs>(this.dvNewFollow_Accepting);
            dialogController.Cancelling += new EventHandler(this.dvNewFollow_Cancelling);

            // These are objects from the lookup's nested space. They are converted with GetObject
            // before use in the controller's space.
            this.vEmpresasSelecionadas = e.AcceptActionArgs.SelectedObjects;
            this.vObjectSpaceInternal = exObjectSpace;
        }

        /// <summary>
        /// Cancelling the template dialog discards the unsaved template.
        /// </summary>
        private void dvNewFollow_Cancelling(object sender, EventArgs e) {
            this.vObjectSpaceInternal.Rollback();
        }

        /// <summary>
        /// For example, with three companies selected, three follows are created sharing the
        /// template's description, date and category, each pointing to its own company. The
        /// template itself is never committed, because its space is rolled back at the end.
        /// </summary>
        private void dvNewFollow_Accepting(object sender, DialogControllerAcceptingEventArgs e) {
            IObjectSpace osAtual = ObjectSpace;
            EmpresaFollow novoFollow = e.AcceptActionArgs.CurrentObject as EmpresaFollow;
            
            if (novoFollow != null) {
                foreach (Empresa empresa in vEmpresasSelecionadas) {
                    EmpresaFollow follow = osAtual.CreateObject<EmpresaFollow>();
                    follow.DescEmpresaFollow = novoFollow.DescEmpresaFollow;
                    follow.DataFollow = novoFollow.DataFollow;
                    // Objects cannot cross object spaces, so the category and the company are
                    // re-fetched into osAtual before being assigned.
                    follow.CodCategoriaFollow = osAtual.GetObject<CategoriaFollow>(novoFollow.CodCategoriaFollow);
                    follow.CodEmpresa = osAtual.GetObject<Empresa>(empresa);
                    follow.Save();
                }
                ObjectSpace.CommitChanges();
            }
            // The rollback and refresh run even when the current object is not an EmpresaFollow,
            // so the list shows the new rows either way.
            this.vObjectSpaceInternal.Rollback();
            this.ObjectSpace.Refresh();
        }
    }
}
