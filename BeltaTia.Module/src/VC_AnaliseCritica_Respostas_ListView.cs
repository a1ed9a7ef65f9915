/*
 * Manages the answer rows of a critical analysis shown as a list nested under a master
 * AnaliseCritica. Sim, Não and Limpar all go through MudarResposta, which sets the answer on every
 * selected row, records the current user on the related question and commits once. Observação
 * opens a modal popup prefilled with the observation the selected rows share, and its Accepting
 * handler writes the edited text back to them. On activation the controller blocks the list's
 * open-row action and enables its own actions only while the master's Status is Aguardando,
 * following later master changes through the Changed event. OnDeactivated removes each of these
 * again.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;

namespace BeltaTia.Module
{
    public class VC_AnaliseCritica_Respostas_ListView : ViewController
    {
        /// <summary>
        /// Owns the four actions created in InitializeComponent, so disposing it in Dispose
        /// releases them.
        /// </summary>
        private IContainer components;
        private SimpleAction saSim;
        private SimpleAction saNao;
        private SimpleAction saLimpar;
        private SimpleAction saObservacao;

        #region Component Designer generated code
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
            this.saSim = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saNao = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saLimpar = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saObservacao = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saSim
            // 
            this.saSim.Caption = "Sim";
            this.saSim.Category = "RecordEdit";
            this.saSim.ConfirmationMessage = null;
            this.saSim.Id = "saSim";
            this.saSim.ImageName = "State_Validation_Valid";
            this.saSim.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireMultipleObjects;
            this.saSim.Shortcut = null;
            this.saSim.Tag = null;
            this.saSim.TargetObjectsCriteria = null;
            this.saSim.TargetViewId = null;
            this.saSim.ToolTip = null;
            this.saSim.TypeOfView = null;
            this.saSim.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saSim_Execute);
            // 
            // saNao
            // 
            this.saNao.Caption = "Não";
            this.saNao.Category = "RecordEdit";
            this.saNao.ConfirmationMessage = null;
            this.saNao.Id = "saNao";
            this.saNao.ImageName = "State_Validation_Invalid";
            this.saNao.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireMultipleObjects;
            this.saNao.Shortcut = null;
            this.saNao.Tag = null;
            this.saNao.TargetObjectsCriteria = null;
            this.saNao.TargetViewId = null;
            this.saNao.ToolTip = null;
            this.saNao.TypeOfView = null;
            this.saNao.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saNao_Execute);
            // 
            // saLimpar
            // 
            this.saLimpar.Caption = "Limpar";
            this.saLimpar.Category = "RecordEdit";
            this.saLimpar.ConfirmationMessage = null;
            this.saLimpar.Id = "saLimpar";
            this.saLimpar.ImageName = "Action_Delete";
            this.saLimpar.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireMultipleObjects;
            this.saLimpar.Shortcut = null;
            this.saLimpar.Tag = null;
            this.saLimpar.TargetObjectsCriteria = null;
            this.saLimpar.TargetViewId = null;
            this.saLimpar.ToolTip = null;
            this.saLimpar.TypeOfView = null;
            this.saLimpar.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saLimpar_Execute);
            // 
            // saObservacao
            // 
            this.saObservacao.Caption = "Observação";
            this.saObservacao.Category = "RecordEdit";
            this.saObservacao.ConfirmationMessage = null;
            this.saObservacao.Id = "saObservacao";
            this.saObservacao.ImageName = null;
            this.saObservacao.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireMultipleObjects;
            this.saObservacao.Shortcut = null;
            this.saObservacao.Tag = null;
            this.saObservacao.TargetObjectsCriteria = null;
            this.saObservacao.TargetViewId = null;
            this.saObservacao.ToolTip = null;
            this.saObservacao.TypeOfView = null;
            this.saObservacao.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saObservacao_Execute);
        }
        #endregion

        /// <summary>
        /// InitializeComponent must run before RegisterActions, because RegisterActions takes the
        /// actions from the container it fills; TargetViewId limits the controller to that single
        /// list view.
        /// </summary>
        public VC_AnaliseCritica_Respostas_ListView()
        {
            InitializeComponent();
            this.RegisterActions(components);
            TargetViewId = "AnaliseCritica_Respostas_ListView";
            
        }

        /// <summary>
        /// Applies one answer type to each selected row; with NaoRespondido the observation is
        /// emptied too, so a cleared row keeps no old note.
        /// </summary>
        void MudarResposta(SimpleActionExecuteEventArgs e, AnaliseCriticaTipoResposta tipoResposta)
        {
            foreach (AnaliseCriticaResposta resposta in e.SelectedObjects)
            {
                resposta.Resposta = tipoResposta;
                if (tipoResposta == AnaliseCriticaTipoResposta.NaoRespondido)
                {
                    resposta.Observacao = "";
                }
                // The user is fetched through the answer's own Session, so the object assigned to
                // the question belongs to the same session as the answer; this requires the
                // current user to be a Usuario.
                resposta.CodAnaliseCriticaPergunta.Registro = resposta.Session.FindObject<Usuario>(CriteriaOperator.Parse("Registro = ?", (SecuritySystem.CurrentUser as Usuario).Registro));
                resposta.Save();
            }
            // A single commit after the loop, so selecting three rows gives one commit covering
            // all three.
            ObjectSpace.CommitChanges();
        }

        private void saSim_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            MudarResposta(e, AnaliseCriticaTipoResposta.Sim);
        }

        private void saNao_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            MudarResposta(e, AnaliseCriticaTipoResposta.Nao);
        }

        private void saLimpar_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            MudarResposta(e, AnaliseCriticaTipoResposta.NaoRespondido);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            //Aqui é um truque, se eu tentar desabilitar este SimpleAction ele vai desabilitar também no detailview master
            ListViewProcessCurrentObjectController processCurrentObjectController = Frame.GetController<ListViewProcessCurrentObjectController>();
            if (processCurrentObjectController != null)
            {
                // Adds a disabling key under this controller's name, so opening a row from the
                // list is blocked; OnDeactivated removes the same key.
                processCurrentObjectController.ProcessCurrentObjectAction.Enabled[this.Name] = false;
            }
            
            // The master is read from the nested property collection; when it is not an
            // AnaliseCritica, the answer actions keep their current state and no event is
            // subscribed.
            AnaliseCritica master = ((View as ListView).CollectionSource as PropertyCollectionSource).MasterObject as AnaliseCritica;            
            if (master != null)
            {
                // Actions are usable only while the master's Status is Aguardando; any other
                // status disables all of them.
                HabilitaActionsResposta(master.Status == AnaliseCriticaStatus.Aguardando);

                // Keeps the enabled state current when the master's status changes while the list
                // is open; the matching unsubscribe is in OnDeactivated.
                master.Changed += new ObjectChangeEventHandler(o_Changed);                                
            }
        }

        /// <summary>
        /// Runs on any change of the master and re-evaluates the Aguardando check each time,
        /// whatever property changed.
        /// </summary>
        void o_Changed(object sender, ObjectChangeEventArgs e)
        {
            AnaliseCritica analiseCritica = sender as AnaliseCritica;
            if (analiseCritica != null)
            {
               
                HabilitaActionsResposta(analiseCritica.Status == AnaliseCriticaStatus.Aguardando);
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            AnaliseCritica master = ((View as ListView).CollectionSource as PropertyCollectionSource).MasterObject as AnaliseCritica;
            if (master != null)
            {
                // A new delegate built from the same target and method compares equal, so this
                // removes the handler added in OnActivated.
                master.Changed -= new ObjectChangeEventHandler(o_Changed);
            }

            ListViewProcessCurrentObjectController processCurrentObjectController = Frame.GetController<ListViewProcessCurrentObjectController>();
            if (processCurrentObjectController != null)
            {
                //Aqui é um truque, se eu tentar desabilitar este SimpleAction ele vai desabilitar também no detailview master
                processCurrentObjectController.ProcessCurrentObjectAction.Enabled.RemoveItem(this.Name);
            }

            // Removes this controller's keys so the actions are not left disabled on whatever view
            // the controller serves next.
            LimpaActionsResposta();
        }

        /// <summary>
        /// Sets one key, named after this controller, on every action; false disables, and true
        /// leaves an action enabled only if no other key disables it.
        /// </summary>
        public void HabilitaActionsResposta(bool b)
        {
            foreach (ActionBase action in this.Actions)
            {
                action.Enabled[this.Name] = b;
            }
        }

        /// <summary>
        /// Undoes HabilitaActionsResposta by deleting this controller's key instead of setting it
        /// to true.
        /// </summary>
        public void LimpaActionsResposta()
        {
            foreach (ActionBase action in this.Actions)
            {
                action.Enabled.RemoveItem(this.Name);
            }
        }
        /// <summary>
        /// Prefills the popup with the observation the selection shares: texts "a","a" give "a",
        /// while "a","b" give empty. Empty texts are skipped when picking the first value, so "",
        /// "a" also gives "a".
        /// </summary>
        private void saObservacao_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            bool equal = true;
            string observacao = string.Empty;
            foreach (AnaliseCriticaResposta item in e.SelectedObjects)
            {
                if (observacao == string.Empty)
                    observacao = item.Observacao;
                else
                    equal = equal && item.Observacao == observacao;
            }
            if (!equal)
                observacao = string.Empty;
            // The popup object lives in a fresh object space, and SaveOnAccept is false, so
            // accepting never commits that space; only dc_Accepting stores the text.
            DetailView link = Application.CreateDetailView(Application.CreateObjectSpace(), new UIAnaliseCriticaObservacao(observacao), false);
            ShowViewParameters showLinkParameters = new ShowViewParameters(link);
            (showLinkParameters.CreatedView as DetailView).ViewEditMode = DevExpress.ExpressApp.Editors.ViewEditMode.Edit;
            showLinkParameters.TargetWindow = TargetWindow.NewModalWindow;
            showLinkParameters.Context = TemplateContext.PopupWindow;
            DialogController dc = Application.CreateController<DialogController>();

            dc.Accepting += new EventHandler<DialogControllerAcceptingEventArgs>(dc_Accepting);
            dc.SaveOnAccept = false;

            showLinkParameters.Controllers.Add(dc);
            Application.ShowViewStrategy.ShowView(showLinkParameters, new ShowViewSource(Frame, saObservacao));
        }

        /// <summary>
        /// Copies the popup's ObservacaoLivre onto each row selected in this list when OK is
        /// pressed and commits this view's object space; a non-UIAnaliseCriticaObservacao popup
        /// object changes nothing.
        /// </summary>
        private void dc_Accepting(object sender, DialogControllerAcceptingEventArgs e)
        {
            UIAnaliseCriticaObservacao u = (sender as DialogController).Frame.View.CurrentObject as UIAnaliseCriticaObservacao;
            if (u != null)
            {
                foreach (AnaliseCriticaResposta obs in View.SelectedObjects)
                {
                    obs.Observacao = u.ObservacaoLivre;
                    obs.Save();
                }
                ObjectSpace.CommitChanges();
            }  
        }

    }
}
