/*
 * Runs the toolbar actions of a root proposal detail view and decides which of them are available,
 * based on the shown proposal's version, contract and status fields. UpdatePropostaActions
 * recomputes that availability; it runs on activation, on edit-mode and current-object changes,
 * and after the new-version, finalize and create-contract actions. The versioning actions reload
 * the proposal, then change it in place or clone it through a separate unit of work, commit, and
 * point the view at the result. Save hooks on the frame's modifications controller stop a contract
 * from being cancelled through its status field, carrying a message in vCancelSaveReason from the
 * Executing event to the Execute event. Contract cancellation and item replication run stored
 * procedures inside the view session's transaction.
 */
using System;
using System.Linq;
using System.ComponentModel;
using System.Reflection;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Helpers;
using System.ServiceModel;
using DevExpress.ExpressApp.Editors;
using System.Security.Permissions;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.ConditionalAppearance;
using System.Collections.Generic;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Utils;
using System.Data;
using System.Data.Common;
using TalnerenLib;
using SimpleObject;
using UserFriendlyID;

namespace BeltaTia.Module
{
    public partial class PropostaController : ViewController
    {
        /// <summary>
        /// Key for this controller's own entry in the Active lists of the versioning actions and of
        /// the frame's delete action. OnDeactivated can then remove only this entry and leave the
        /// reasons set by other controllers alone.
        /// </summary>
        private const String reasonKey = "AjusteProposta";
        /// <summary>
        /// Kept so that OnDeactivated unsubscribes from the same instance that OnActivated
        /// subscribed to.
        /// </summary>
        private AppearanceController appearanceController;
        /// <summary>
        /// Fetched again on each UpdatePropostaActions call and used by OnDeactivated to drop the
        /// reasonKey entry from the delete action. It stays null when the frame has no such
        /// controller, and both places then skip it.
        /// </summary>
        private DeleteObjectsViewController deleteObjectsViewController;
        /// <summary>
        /// Raised at the end of FinalizaVersao_Execute, also when the current object is not a
        /// Proposta. It is not raised when a validation exception stops the finalization.
        /// </summary>
        public event EventHandler<EventArgs> AfterFinalizarProposta;
        /// <summary>
        /// Filled by Save_Executing and shown by the Execute handlers once the save has run. Each
        /// save first resets it to the empty string, which means there is no message to show.
        /// </summary>
        private String vCancelSaveReason = "";
        
        public PropostaController()
        {
            // The actions are created inside the components container, so InitializeComponent must
            // run before RegisterActions registers them.
            InitializeComponent();
            RegisterActions(components);
        }

        /// <summary>
        /// Shows the proposal in the detail view that matches its kind: contracts in
        /// Contrato_DetailView, other proposals in Proposta_DetailView. Nothing happens when the
        /// view id already matches. For example, a proposal that has just become a contract while
        /// shown in Proposta_DetailView is reopened in Contrato_DetailView. The new view gets its
        /// own object space, and the proposal is found again there by CodProposta, because an
        /// object from the old view's space cannot be shown in it.
        /// </summary>
        private void MudaDetail_PropostaContrato()
        {
            if (View.CurrentObject != null)
            {
                Proposta proposta = View.CurrentObject as Proposta;
                if (proposta.Contrato)
                {
                    if (View.Id != "Contrato_DetailView")
                    {
                        IObjectSpace newObjectSpace = Application.CreateObjectSpace();
                        DetailView newView =
Application.CreateDetailView(newObjectSpace, "Contrato_DetailView", true, newObjectSpace.FindObject<Proposta>(new BinaryOperator("CodProposta", proposta.CodProposta)));
                        // Replaces the view shown in this same frame with the view built above.
                        Frame.SetView(newView);
                    }
                }
                else
                {
                    if (View.Id != "Proposta_DetailView")
                    {
                        IObjectSpace newObjectSpace = Application.CreateObjectSpace();
                        DetailView newView =
Application.CreateDetailView(newObjectSpace, "Proposta_DetailView", true, newObjectSpace.FindObject<Proposta>(new BinaryOperator("CodProposta", proposta.CodProposta)));
                        Frame.SetView(newView);
                    }
                }
            }
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Starts as false, so the critical-analysis action stays hidden when the current
            // object is not a Proposta.
            bool aTemAprovacao = false;
            // Lets a change of version, from scaVersoes or from the new-version action, switch the
            // view type again and recompute the actions.
            View.CurrentObjectChanged += new EventHandler(View_CurrentObjectChanged);
            // Sets the first action state and the deleteObjectsViewController field before any
            // other event can fire.
            UpdatePropostaActions();
            appearanceController = Frame.GetController<AppearanceController>();
            if (appearanceController != null)
            {
                appearanceController.CustomApplyAppearance += new EventHandler<ApplyAppearanceEventArgs>(appearanceController_CustomApplyAppearance);
            }
            if (View is DetailView)
            {
                (View as DetailView).ViewEditModeChanged += PropostaController_ViewEditModeChanged;
            }
            // Save_Executing is hooked to the Executing event of all three save actions, so it
            // runs before every save. Save and SaveAndClose report through Save_Execute.
            // SaveAndNew is a single-choice action with different event arguments, so it needs its
            // own handler.
            ModificationsController currentItem = Frame.GetController<ModificationsController>();
            if (currentItem != null)
            {
                currentItem.SaveAndCloseAction.Executing += new CancelEventHandler(Save_Executing);
                currentItem.SaveAndCloseAction.Execute += Save_Execute;
                
                currentItem.SaveAction.Executing += new CancelEventHandler(Save_Executing);
                currentItem.SaveAction.Execute += Save_Execute;
                
                currentItem.SaveAndNewAction.Executing += new CancelEventHandler(Save_Executing);
                currentItem.SaveAndNewAction.Execute += new SingleChoiceActionExecuteEventHandler(SaveAndNewAction_Execute);
            }

            // The tooltip wording depends on whether the proposal is already a contract.
            if ((View.CurrentObject != null) && (View.CurrentObject is Proposta))
            {
                Proposta p = View.CurrentObject as Proposta;

                if (p.Contrato)
                {
                    acCopiaProposta.ToolTip = "Irá criar uma nova proposta sem vínculo com este contrato, mas com os mesmos itens";
                }
                else
                {
                    acCopiaProposta.ToolTip = "Irá criar uma nova proposta sem vínculo com esta, mas com os mesmos itens";
                }

                ///pode gerar análise crítica??
                aTemAprovacao = (p.CodAnaliseCritica == null) || p.CodAnaliseCritica.Status != AnaliseCriticaStatus.Aguardando;

                // A new analysis is allowed when the proposal has none, or when its analysis is no
                // longer in Aguardando status. saCriaAnaliseCritica_Execute checks the same rule.
                // The current user must also be allowed to create AnaliseCritica objects.
                aTemAprovacao = aTemAprovacao && SecuritySystem.IsGranted(new ObjectAccessPermission(typeof(AnaliseCritica), ObjectAccess.Create));

            }

            // This permission key is separate from reasonKey. An action is shown only when both
            // the permission and the state rules in UpdatePropostaActions allow it.
            bool CanCreateProposta = SecuritySystem.IsGranted(new ObjectAccessPermission(typeof(Proposta), ObjectAccess.Create));

            acCopiaProposta.Active["CanCreateProposta"] = CanCreateProposta;
            acCriarContrato.Active["CanCreateProposta"] = CanCreateProposta;
            acNovaVersao.Active["CanCreateProposta"] = CanCreateProposta;

            // This key is set only here and in saCriaAnaliseCritica_Execute; UpdatePropostaActions
            // never changes it.
            saCriaAnaliseCritica.Active["CanCreateAnaliseCritica"] = aTemAprovacao;
        }

        /// <summary>
        /// Same message display as Save_Execute, for the SaveAndNew action.
        /// </summary>
        private void SaveAndNewAction_Execute(Object sender, SingleChoiceActionExecuteEventArgs e)
        {
            if (vCancelSaveReason != "")
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, vCancelSaveReason);
        }
        
        /// <summary>
        /// Shows the message left by Save_Executing after the save, in a view added to the action's
        /// show parameters.
        /// </summary>
        private void Save_Execute(Object sender, SimpleActionExecuteEventArgs e)
        {
            if (vCancelSaveReason != "")
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, vCancelSaveReason);
        }

        /// <summary>
        /// Runs before every save. It undoes a contract cancellation made by editing the status
        /// field directly. The save is not cancelled, so the user's other edits are still stored.
        /// Example: the stored row is Aberto and the form says Cancelado, so the status goes back
        /// to Aberto and the message names the Cancelar Contrato button. The proposal itself is
        /// then saved as well.
        /// </summary>
        private void Save_Executing(Object sender, CancelEventArgs e)
        {
            vCancelSaveReason = "";
            Proposta CurrentObj = View.CurrentObject as Proposta;
            //se ta selecionado cancelado e não estava antes(pelo banco)
            if (CurrentObj != null && CurrentObj.Contrato && CurrentObj.StatusContrato == StatusContrato.Cancelado)
            {
                // A separate object space reads the stored row, which the unsaved edits in this
                // view do not affect.
                IObjectSpace os = Application.CreateObjectSpace();
                Proposta pBanco = os.GetObjectByKey<Proposta>(CurrentObj.CodProposta);
                // A proposal that is not stored yet has no row, so pBanco is null and the check is
                // skipped.
                if (pBanco != null && pBanco.StatusContrato != StatusContrato.Cancelado)
                {
                    vCancelSaveReason = "Para cancelar o contrato utilize o botão 'Cancelar Contrato'";

                    //Para desfazer a alteração mantendo a edição, colocar o valor original...(para não achar que tá pedindo pra há fazer).
                    CurrentObj.StatusContrato = pBanco.StatusContrato;

                }
            }
            // The proposal is saved with its form, also when only its lines changed, so that its
            // OnSaving prices them.
            if (CurrentObj != null && View is DetailView)
                CurrentObj.Save();
        }

        /// <summary>
        /// Recomputes the actions whenever the detail view switches between view mode and edit
        /// mode.
        /// </summary>
        void PropostaController_ViewEditModeChanged(object sender, EventArgs e)
        {
            UpdatePropostaActions();
        }

        /// <summary>
        /// Switches the view type first, then recomputes the actions for the new current object.
        /// </summary>
        private void View_CurrentObjectChanged(object sender, EventArgs e)
        {
            MudaDetail_PropostaContrato();
            UpdatePropostaActions();
        }

        /// <summary>
        /// Removes every subscription made in OnActivated. Removing a newly created delegate works
        /// because delegates are equal when their target and method are the same. The reasonKey
        /// entry is also dropped from the delete action, so it cannot stay hidden for the next view
        /// in this frame.
        /// </summary>
        protected override void OnDeactivated()
        {
            View.CurrentObjectChanged -= new EventHandler(View_CurrentObjectChanged);
            if (appearanceController != null)
            {
                appearanceController.CustomApplyAppearance -= new EventHandler<ApplyAppearanceEventArgs>(appearanceController_CustomApplyAppearance);
            }
            ModificationsController currentItem = Frame.GetController<ModificationsController>();
            if (currentItem != null)
            {
                currentItem.SaveAndCloseAction.Executing -= new CancelEventHandler(Save_Executing);
                currentItem.SaveAndCloseAction.Execute -= Save_Execute;
                
                currentItem.SaveAction.Executing -= new CancelEventHandler(Save_Executing);
                currentItem.SaveAction.Execute -= Save_Execute;
                
                currentItem.SaveAndNewAction.Executing -= new CancelEventHandler(Save_Executing);
                currentItem.SaveAndNewAction.Execute -= new SingleChoiceActionExecuteEventHandler(SaveAndNewAction_Execute);
            }
            if (deleteObjectsViewController != null)
            {
                deleteObjectsViewController.DeleteAction.Active.RemoveItem(reasonKey);
            }
            if (View is DetailView)
            {
                (View as DetailView).ViewEditModeChanged -= new EventHandler<EventArgs>(PropostaController_ViewEditModeChanged);
            }

            base.OnDeactivated();
        }

        /// <summary>
        /// Adjusts the proposal's view items while the appearance rules are applied. The
        /// VersaoAnterior and VersaoPosterior items are shown only on the latest version (no
        /// VersaoPosterior) or in edit mode. Follows can be edited only on the latest version. The
        /// three critical-analysis items are shown only in edit mode. CanalVenda can be edited only
        /// when the logged user has no CanalVenda. The casts run inside the try, and any exception
        /// leaves the item as it was.
        /// </summary>
        private void appearanceController_CustomApplyAppearance(object sender, ApplyAppearanceEventArgs e)
        {
            if (View.CurrentObject is Proposta)
            {
                Proposta lProposta = View.CurrentObject as Proposta;

                try
                {
                    // A deleted proposal keeps its default appearance.
                    if (!lProposta.IsDeleted)
                    {
                        bool vEditMode = ((View as DetailView).ViewEditMode == ViewEditMode.Edit);

                        if (e.ItemName == "VersaoAnterior")
                        {
                            e.AppearanceObject.Visibility = ((lProposta.VersaoPosterior == null) || vEditMode) ? ViewItemVisibility.Show : ViewItemVisibility.Hide;
                        }
                        if (e.ItemName == "VersaoPosterior")
                        {
                            e.AppearanceObject.Visibility = ((lProposta.VersaoPosterior == null) || vEditMode) ? ViewItemVisibility.Show : ViewItemVisibility.Hide;
                        }
                        if (e.ItemName == "Follows")
                        {
                            e.AppearanceObject.Enabled = lProposta.VersaoPosterior == null;
                        }
                        if ((e.ItemName == "StatusAnaliseCritica") ||
                            (e.ItemName == "CodAnaliseCritica") ||
                            (e.ItemName == "AnaliseCritica"))
                        {
                            e.AppearanceObject.Visibility = vEditMode ? ViewItemVisibility.Show : ViewItemVisibility.Hide;
                        }
                        if (e.ItemName == "CanalVenda")
                        {
                            e.AppearanceObject.Enabled = ((Usuario)SecuritySystem.CurrentUser).CanalVenda == null;
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// Rebuilds the state of every action for the current object. The reasonKey entries are
        /// switched off and the confirmation texts cleared first, so an action that is not turned
        /// on again below stays hidden, as happens when the current object is not a Proposta.
        /// </summary>
        private void UpdatePropostaActions()
        {
            acFinalizaVersao.Active.SetItemValue(reasonKey, false);
            acNovaVersao.Active.SetItemValue(reasonKey, false);
            acCriarContrato.Active.SetItemValue(reasonKey, false);
            acCriarContrato.ConfirmationMessage = "";
            acNovaVersao.ConfirmationMessage = string.Empty;

            // Fetched on every call so that OnDeactivated works with the controller of the current
            // frame.
            deleteObjectsViewController = Frame.GetController<DeleteObjectsViewController>();

            if (View.CurrentObject is Proposta)
            {
                Proposta proposta = View.CurrentObject as Proposta;

                XPCollection<Proposta> versoes = proposta.Versoes;
                // The list is cleared before it is filled again, so versions do not pile up over
                // repeated calls. Each entry reads "Contrato" or "Proposta" followed by
                // NumeroProposta, and carries the version object, which scaVersoes_Execute then
                // shows. The entry whose VersaoNumero equals the current one becomes the selected
                // entry.
                scaVersoes.Items.Clear();

                foreach (Proposta item in versoes)
                {
                    scaVersoes.Items.Add(new ChoiceActionItem((item.Contrato ? "Contrato " : "Proposta "
                        ) +
                        item.NumeroProposta, item));
                    if (item.VersaoNumero == proposta.VersaoNumero)
                    {
                        scaVersoes.SelectedIndex = scaVersoes.Items.Count - 1;
                    }
                }
                
                // v is true on the latest version; n is also true only when that version is
                // finalized. Delete is allowed only on the latest version.
                bool v = (proposta.VersaoPosterior == null);

                bool n = v && (proposta.VersaoStatus == StatusVersao.Finalizada);

                if(deleteObjectsViewController != null)
                {
                    deleteObjectsViewController.DeleteAction.Active.SetItemValue(reasonKey, v);
                }
                // True when the proposal's CodPropostaAtual record points to a contract with a
                // higher version number. Example: while version 2 is shown and the contract is
                // version 3, no contract can be created from version 2. When the contract is
                // version 2 itself, 2 > 2 is false, so the check does not block it.
                bool HasNewerContract = (proposta.CodPropostaAtual != null) &&
                    (proposta.CodPropostaAtual.CodPropostaContrato != null) &&
                    (proposta.CodPropostaAtual.CodPropostaContrato.VersaoNumero > proposta.VersaoNumero);
                
                // These two are keyed by the controller's Name, not by reasonKey, so the reset at
                // the top leaves them alone. They are set again only when the current object is a
                // Proposta, and they apply only to contracts that are not cancelled.
                saCancelarContrato.Active[Name] = proposta.Contrato && !(proposta.StatusContrato == StatusContrato.Cancelado);
                paReplicarAlteracoes.Active[Name] = proposta.Contrato && !(proposta.StatusContrato == StatusContrato.Cancelado);
                
                //outras ações(acNovaVersão, acFinalizaVersao, acCriarContrato...) só para propostas não contratos...
                if (!proposta.Contrato)
                {

                    // Only Parcial versions with a nonzero CodProposta can be finalized, so a
                    // proposal that has no key yet cannot be finalized.
                    acFinalizaVersao.Active.SetItemValue(reasonKey, proposta.VersaoStatus == StatusVersao.Parcial && proposta.CodProposta != 0);

               
               
                    acNovaVersao.Active.SetItemValue(reasonKey, n);
                
                    // A contract needs a finalized version and no newer contract. The next check
                    // reads the value just set, and asks for confirmation when the proposal status
                    // is not Aprovada.
                    acCriarContrato.Active.SetItemValue(reasonKey, 
                        (proposta.VersaoStatus == StatusVersao.Finalizada) &&
                        !HasNewerContract);

                    if (acCriarContrato.Active[reasonKey] && (proposta.Status.TipoStatus != TipoStatusProposta.Aprovada))
                    {
                        acCriarContrato.ConfirmationMessage = "Essa proposta ainda não foi aprovada pelo cliente, deseja continuar?";
                    }

                    acCopiaProposta.ConfirmationMessage = "Essa ação irá gerar uma proposta igual a esta.\n\nDeseja continuar?";
                }
                else
                {
                    // On a contract, a new version needs only the latest version, finalized or
                    // not, and always asks for confirmation.
                    acNovaVersao.Active.SetItemValue(reasonKey, v);
                    acNovaVersao.ConfirmationMessage = "Será aberto uma nova proposta e até que ela seja aprovada esse contrato continuará ativo, deseja continuar?";
                    acCopiaProposta.ConfirmationMessage = "Essa ação irá gerar uma proposta baseada neste contrato.\n\nDeseja continuar?";
                }    
            }
    
        }

        /// <summary>
        /// Creates the next version. Pending work in the view's session is committed and the
        /// proposal reloaded. The clone is then made from the end of the VersaoPosterior chain, so
        /// it starts from the latest version even when an older one is shown. Example: latest
        /// VersaoNumero 3 gives a new version 4, Parcial, latest, not a contract, with Aberta
        /// status and no critical analysis. Its plan is cloned as well. Both sessions are
        /// committed, and the view then shows the new version.
        /// </summary>
        private void acNovaVersao_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            if (e.CurrentObject is Proposta)
            {
                
                Proposta proposta = e.CurrentObject as Proposta;
                Session wSessao = proposta.Session;

                if (wSessao.InTransaction) // isto está acontecendo aqui por conta da finalizacao da versao antes de criar a nova
                {
                    wSessao.CommitTransaction();
                }
                proposta.Reload();

                // The clone is built in a separate unit of work so that it can be committed or
                // rolled back as one piece.
                UnitOfWork uow = new UnitOfWork(wSessao.DataLayer);
                uow.BeginTransaction();

                try
                {
                    Proposta lUltimaVersao = proposta;

                    while (lUltimaVersao.VersaoPosterior != null)
                    {
                        lUltimaVersao = lUltimaVersao.VersaoPosterior;
                    }
                    // A contract keeps its UltimaVersao flag, so it stays the latest contract next
                    // to the new proposal, as the confirmation text for contracts says.
                    bool vEhContrato = lUltimaVersao.Contrato;
                    //em teoria deveria sair pois ao criar a nova versão deve-se validar  se o mais atual é contrato ou não.
                    if (!vEhContrato)
                        lUltimaVersao.UltimaVersao = false;

                    lUltimaVersao.Save();

                    // The helper gets both the source session and the unit of work. After the
                    // commit, the new proposal is found again in the view's session by
                    // CodProposta, so the view shows an object of its own session.
                    CloneIXPSimpleObjectHelper wHelper = new CloneIXPSimpleObjectHelper(wSessao, uow);

                    Proposta wNewProposta = wHelper.Clone<Proposta>(lUltimaVersao);
                    // The clone carries the version numbers of its source: the new version and each
                    // of its lines are the next ones.
                    wNewProposta.VersaoNumero = lUltimaVersao.VersaoNumero + 1;
                    foreach (ItemProposta itemProposta in wNewProposta.Itens)
                        foreach (ItemOBJ itemObj in itemProposta.OBJs)
                            itemObj.VersaoNumero++;
                    wNewProposta.VersaoStatus = StatusVersao.Parcial;
                    wNewProposta.UltimaVersao = true;
                    wNewProposta.Contrato = false;//sempre sai false....
                    // The status is looked up in the new proposal's own session, so the reference
                    // belongs to the same session as the object.
                    wNewProposta.Status = StatusProposta.ObterStatusSistema(wNewProposta.Session, TipoStatusProposta.Aberta);
                    wNewProposta.CodAnaliseCritica = null;
                    wNewProposta.DataCriacao = DateTime.Now;
                    if (lUltimaVersao.Plano != null)
                    {
                        PropostaPlano wPlano = wHelper.Clone<PropostaPlano>(lUltimaVersao.Plano);
                        wPlano.CodProposta = wNewProposta;
                    }

                    wNewProposta.DhAprovacao = DateTime.Now;

                    wNewProposta.Save();

                    // Each session commits only when it is not in the middle of saving objects.
                    if (!wSessao.IsObjectsSaving)
                    {
                        wSessao.CommitTransaction();
                    }
                    if (!uow.IsObjectsSaving)
                    {
                        uow.CommitTransaction();
                    }
                    // The view's session reads again what the unit of work stored, such as the
                    // current-item records that now point at the new version's lines.
                    ObjectSpace.Refresh();

                    // Setting the current object fires CurrentObjectChanged, which switches the
                    // view type and recomputes the actions.
                    View.CurrentObject = wSessao.FindObject<Proposta>(CriteriaOperator.
                        Parse("CodProposta = ?", wNewProposta.CodProposta));

                    View.Refresh();
                }
                catch (Exception ex)
                {
                    // On any failure the unit of work is rolled back, which drops the clone, and
                    // the exception is passed on.
                    uow.RollbackTransaction();
                    throw ex;
                }
            }
            // Runs even when the current object is not a Proposta.
            UpdatePropostaActions();
        }

        /// <summary>
        /// Marks the shown version as finalized. The proposal and its aggregated objects are
        /// reloaded from the database first. When the ANALISECRITICA_OBRIGATORIA setting is "S", a
        /// version without a critical analysis, or with one that is not Aprovado, raises a
        /// localized exception and nothing is saved. After the commit, the view is refreshed, the
        /// actions are recomputed, and AfterFinalizarProposta is raised.
        /// </summary>
        private void FinalizaVersao_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            if (e.CurrentObject is Proposta)
            {
                Proposta proposta = e.CurrentObject as Proposta;
                proposta.Session.Reload(proposta, true);

                //se as propostas obrigam ter análise crítica, finaliza somente se tiver uma análise crítica aprovada na versão
                if (CFGNetC.ObterValor(proposta.Session, "ANALISECRITICA_OBRIGATORIA") == "S")
                {
                    if (proposta.CodAnaliseCritica == null)
                    {
                        // The message receives the caption of the critical-analysis action, so it
                        // can name the button the user has to press.
                        throw new Exception(CaptionHelper.GetLocalizedText("VC_PropostaController", "FinalizarVersao_AnaliseCriticaObrigatoria",
                            CaptionHelper.GetActionCaption("saCriaAnaliseCritica")));
                    }
                    if (proposta.CodAnaliseCritica.Status != AnaliseCriticaStatus.Aprovado)
                    {
                        throw new Exception(CaptionHelper.GetLocalizedText("VC_PropostaController", "FinalizarVersao_AnaliseCriticaAprovada"));
                    }
                }

                proposta.VersaoStatus = StatusVersao.Finalizada;
                // The lines are read again from the database before the proposal is saved.
                proposta.Itens.Reload();
                proposta.Save();

                if (!proposta.Session.IsObjectsSaving)
                    proposta.Session.CommitTransaction();

                View.Refresh();
            }
            UpdatePropostaActions();

            if (AfterFinalizarProposta != null)
            {
                AfterFinalizarProposta(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Turns the shown finalized proposal into a contract in place. The solicitor, contractor
        /// and billing companies are checked in that order, and the first one with a provisional
        /// registration raises a localized exception before anything changes. The start date
        /// becomes the current time, DhAprovacao keeps any value it already has and otherwise takes
        /// the start date, and the status becomes Aprovada.
        /// </summary>
        private void acCriarContrato_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            ///cria um codigo de contrato já e a data de vigencia de agora..    
            Proposta proposta = e.CurrentObject as Proposta;
            proposta.Session.Reload(proposta, true);

            if ((proposta.CodEmpresaSolicit != null) && (proposta.CodEmpresaSolicit.Cadastro == TipoCadastro.Provisorio))
            {
                throw new Exception(CaptionHelper.GetLocalizedText("VC_PropostaController", "FecharContrato_CadSolicitanteProvisorio"));
            }
            if ((proposta.CodEmpresaContr != null) && (proposta.CodEmpresaContr.Cadastro == TipoCadastro.Provisorio))
            {
                throw new Exception(CaptionHelper.GetLocalizedText("VC_PropostaController", "FecharContrato_CadContratanteProvisorio"));
            }
            if ((proposta.CodEmpresaFat != null) && (proposta.CodEmpresaFat.Cadastro == TipoCadastro.Provisorio))
            {
                throw new Exception(CaptionHelper.GetLocalizedText("VC_PropostaController", "FecharContrato_CadFaturamentoProvisorio"));
            }

            var others = proposta.Versoes;

            // Among the versions, only contracts currently marked as latest are cleared, so
            // afterwards this proposal is the only contract in the list marked as latest.
            foreach (Proposta item in others)
            {
                if (item.Contrato && item.UltimaVersao)
                {
                    item.UltimaVersao = false;
                    item.Save();
                }
            }

            proposta.Contrato = true;
            proposta.UltimaVersao = true;
            ///A data de assinatura do contrato é na verdade a data de aprovação da proposta...
            proposta.DataInicioContrato = DateTime.Now;
            proposta.DhAprovacao = proposta.DhAprovacao == null ? proposta.DataInicioContrato : proposta.DhAprovacao;

            proposta.Status = StatusProposta.ObterStatusSistema(proposta.Session, TipoStatusProposta.Aprovada);

            // The lines are read again from the database before each of their items is linked to
            // its contract item.
            proposta.Itens.Reload();
            foreach (ItemProposta item in proposta.Itens)
            {
                foreach (ItemOBJ iOBJ in item.OBJs)
                {
                    // Points each item's shared ItemOBJAtual at this contract's item.
                    // acCopiaProposta_Execute clears this link on copies.
                    iOBJ.NumItemOBJ.CodItemOBJContrato = iOBJ;
                    iOBJ.Save();
                }
            }

            proposta.Save();

            // The proposal is committed unless its session is in the middle of saving objects.
            if (!proposta.Session.IsObjectsSaving)
                proposta.Session.CommitTransaction();

            //deixando assim para poder fazer o ajuste de template
            MudaDetail_PropostaContrato();
            // MudaDetail_PropostaContrato has already moved the frame to Contrato_DetailView,
            // because Contrato is now true.
            UpdatePropostaActions();
        }

        /// <summary>
        /// Shows the chosen version. The current-object change then switches the view type and
        /// recomputes the actions.
        /// </summary>
        private void scaVersoes_Execute(object sender, SingleChoiceActionExecuteEventArgs e)
        {
            Proposta proposta = e.SelectedChoiceActionItem.Data as Proposta;
            View.CurrentObject = proposta;
        }

        /// <summary>
        /// Returns a random object of type T from the view's session. An empty Criteria string
        /// means no filter. r.Next(Count) gives an index from 0 to Count - 1; for example, Count 5
        /// gives an index from 0 to 4. At least one matching object must exist, because an empty
        /// collection still gives index 0, and nothing is stored there.
        /// </summary>
        private T PegaAleatorio<T>(Random r, String Criteria)
        {
            XPCollection<T> wCollection;
            
            if (Criteria != "")
                wCollection = new XPCollection<T>(((XPObjectSpace)ObjectSpace).Session, CriteriaOperator.Parse(Criteria));
            else
                wCollection = new XPCollection<T>(((XPObjectSpace)ObjectSpace).Session);
            
            return wCollection[r.Next(wCollection.Count)];
        }

        /// <summary>
        /// Creates a new critical analysis for the shown version, with one answer per question
        /// whose ConsAtivo.Abrev is "S", each filled with that question's default answer. When the
        /// CodPropostaAtual record already has an analysis, the new one takes over its
        /// NumAnaliseCritica. Every analysis with that number loses UltimaVersao, so only the new
        /// one stays editable. The action is switched off afterwards, whichever branch runs.
        /// </summary>
        private void saCriaAnaliseCritica_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            Proposta proposta = e.CurrentObject as Proposta;

            // Pending work in the session is committed, and the proposal reloaded, before the rule
            // is checked again against the stored data.
            if (proposta.Session.InTransaction)
                proposta.Session.CommitTransaction();

            proposta.Session.Reload(proposta, true);

            if ((proposta.CodAnaliseCritica == null) || (proposta.CodAnaliseCritica.Status != AnaliseCriticaStatus.Aguardando))
            {
                AnaliseCritica anaCri = ObjectSpace.CreateObject<AnaliseCritica>();

                IList<AnaliseCriticaPergunta> itensPerg = ObjectSpace.GetObjects<AnaliseCriticaPergunta>();

                AnaliseCriticaResposta cResposta;
                foreach (AnaliseCriticaPergunta item in itensPerg)
                {
                    //regra para não chorar com relação ao consativo != 'S'
                    if (item.ConsAtivo.Abrev == "S")
                    {
                        cResposta = ObjectSpace.CreateObject<AnaliseCriticaResposta>();
                        cResposta.CodAnaliseCritica = anaCri;
                        cResposta.CodAnaliseCriticaPergunta = item;
                        cResposta.Resposta = item.RespostaPadrao;
                        cResposta.Save();
                    }
                }

                if (proposta.CodPropostaAtual != null && proposta.CodPropostaAtual.CodAnaliseCritica != null)
                {
                    foreach (AnaliseCritica ana in ObjectSpace.GetObjects<AnaliseCritica>(CriteriaOperator.Parse("NumAnaliseCritica = ?", proposta.CodPropostaAtual.CodAnaliseCritica.NumAnaliseCritica)))
                    {
                        if (ana.UltimaVersao)
                        {
                            //não deixa mais editar a analise nas outras versões...
                            ana.UltimaVersao = false;
                            ana.Save();
                        }
                    }

                    anaCri.NumAnaliseCritica = proposta.CodPropostaAtual.CodAnaliseCritica.NumAnaliseCritica;
                }

                anaCri.UltimaVersao = true;
                anaCri.VersaoNumero = proposta.VersaoNumero;
                proposta.CodAnaliseCritica = anaCri;

                // With a CodPropostaAtual record, both the analysis and that record point at the
                // new analysis and the proposal. Without one, only the proposal points at the new
                // analysis.
                if (proposta.CodPropostaAtual != null)
                {
                    anaCri.CodProposta = proposta;
                    proposta.CodPropostaAtual.CodAnaliseCritica = anaCri;
                
                    proposta.CodPropostaAtual.Save();
                }

                proposta.Save();

                // A single commit stores the analysis, its answers and the changed proposal and
                // record.
                ObjectSpace.CommitChanges();
                saCriaAnaliseCritica.Active["CanCreateAnaliseCritica"] = false;
            }
            else
            {
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, "Já existe análise crítica(Aguardando) para esta versão.");
                saCriaAnaliseCritica.Active["CanCreateAnaliseCritica"] = false;
            }
        }

        /// <summary>
        /// Opens the proposal in a new window, in the Proposta_DetailView_MudarOrdem view, in view
        /// mode. That view shares this controller's ObjectSpace. SaveOnAccept is false, so Accept
        /// commits through dc_Accepting and Cancel rolls back through dc_Cancelling. Because the
        /// space is shared, either choice also commits or discards unsaved edits in the main view.
        /// </summary>
        private void saPropostaChangeOrder_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            Proposta wProp = View.CurrentObject as Proposta;
            wProp.Session.Reload(wProp, true);

            e.ShowViewParameters.CreatedView = Application.CreateDetailView(ObjectSpace, "Proposta_DetailView_MudarOrdem", false, wProp);
            (e.ShowViewParameters.CreatedView as DetailView).ViewEditMode = ViewEditMode.View;
            e.ShowViewParameters.TargetWindow = TargetWindow.NewWindow;
            e.ShowViewParameters.Context = TemplateContext.View;
            DialogController dcOrdemContainers = new DialogController();
            dcOrdemContainers.Accepting += new EventHandler<DialogControllerAcceptingEventArgs>(dc_Accepting);
            dcOrdemContainers.Cancelling += new EventHandler(dc_Cancelling);
            dcOrdemContainers.SaveOnAccept = false;
            dcOrdemContainers.Deactivated += dc_Deactivated;
            e.ShowViewParameters.Controllers.Add(dcOrdemContainers);
        }

        /// <summary>
        /// After Accept the commit has already run, so nothing is modified and nothing is rolled
        /// back. When the window closes any other way with pending changes, those changes are
        /// rolled back.
        /// </summary>
        void dc_Deactivated(object sender, EventArgs e)
        {
            if (ObjectSpace.IsModified)
            {
                ObjectSpace.Rollback();
            }
        }

        private void dc_Cancelling(object sender, EventArgs e)
        {
            ObjectSpace.Rollback();
        }

        private void dc_Accepting(object sender, DialogControllerAcceptingEventArgs e)
        {
            ObjectSpace.CommitChanges();
        }

        /// <summary>
        /// Copies the shown proposal into a new proposal with no link to the source. The copy gets
        /// version 1, a new NumProposta from the sequence named PROPOSTA_ followed by the current
        /// year, and lines renumbered from the ITEMPROPOSTA sequence. It is open, partial and the
        /// latest version, with no follows, analysis, start date or approval date. Only the unit of
        /// work is committed here, because the source proposal is not changed.
        /// </summary>
        private void acCopiaProposta_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            if (e.CurrentObject is Proposta)
            {
                Proposta proposta = e.CurrentObject as Proposta;
                Session wSessao = proposta.Session;

                if (wSessao.InTransaction) // isto está acontecendo aqui por conta da finalizacao da versao antes de criar a nova
                {
                    wSessao.CommitTransaction();
                }
                proposta.Reload();

                UnitOfWork uow = new UnitOfWork(wSessao.DataLayer);
                uow.BeginTransaction();

                CloneIXPSimpleObjectHelper wHelper = new CloneIXPSimpleObjectHelper(wSessao, uow);

                try
                {
                    Proposta wNewProposta = wHelper.Clone<Proposta>(proposta);

                    var itensTodos = from c in wNewProposta.Itens
                                     from m in c.OBJs
                                     select m;

                    // The query runs lazily, so it is copied to a list first and the loop does not
                    // read the collections while their items are being changed.
                    foreach (ItemOBJ item in itensTodos.ToList())
                    {
                        //Zera o link da nova proposta com o Item da Proposta Atual
                        item.NumItemOBJ = new ItemOBJAtual(item.Session);
                        item.NumItemOBJ.CodItemOBJContrato = null;
                        item.NumItemOBJ.CodItemOBJ = item;
                    }

                    foreach (ItemProposta itemProposta in wNewProposta.Itens)
                    {
                        itemProposta.VersaoNumero = 1;
                        itemProposta.NumItemProposta = XpoSequencer.GetNextValue(itemProposta.Session.DataLayer, "ITEMPROPOSTA");
                    }

                    wNewProposta.Contrato = false;
                    {
                        Usuario userLogado = SecuritySystem.CurrentUser as Usuario;

                        if (userLogado != null)
                        {
                            // The UN and CanalVenda references are taken from the logged user and
                            // found in the unit of work by CodBusinessPessoa. When the user has no
                            // CanalVenda, the cloned value is kept.
                            wNewProposta.UN = uow.FindObject<UnidadeDeNegocio>(
                                CriteriaOperator.Parse("CodBusinessPessoa = ?", userLogado.UN.CodBusinessPessoa));
                            if (userLogado.CanalVenda != null)
                            {
                                wNewProposta.CanalVenda = uow.FindObject<CanaldeVenda>(
                                    CriteriaOperator.Parse("CodBusinessPessoa = ?", userLogado.CanalVenda.CodBusinessPessoa));
                            }
                        }

                        wNewProposta.VersaoStatus = StatusVersao.Parcial;

                        wNewProposta.AnoProposta = DateTime.Now.Year;
                        //Forçando o Sequenciador para gerar uma nova proposta.
                        wNewProposta.VersaoNumero = 1;
                        wNewProposta.NumProposta = XpoSequencer.GetNextValue(uow.DataLayer, "PROPOSTA_" + wNewProposta.AnoProposta.ToString());
                        //Remove os follows da proposta.
                        for (int i = wNewProposta.Follows.Count - 1; i >= 0; i--)
                        {
                            wNewProposta.Follows[i].Delete();
                        }

                        wNewProposta.DataValidadeContrato = null;
                        wNewProposta.DataValidade = DateTime.Now;

                        wNewProposta.UltimaVersao = true;
                        wNewProposta.Contrato = false;

                        wNewProposta.Status = StatusProposta.ObterStatusSistema(uow, TipoStatusProposta.Aberta);
                        wNewProposta.StatusContrato = StatusContrato.Aberto;

                        wNewProposta.CodAnaliseCritica = null;
                        wNewProposta.DataCriacao = DateTime.Now;

                        wNewProposta.DataInicioContrato = null;

                        wNewProposta.DhAprovacao = null;

                        if (proposta.Plano != null)
                        {
                            PropostaPlano wPlano = wHelper.Clone<PropostaPlano>(proposta.Plano);
                            wPlano.CodProposta = wNewProposta;
                        }

                        wNewProposta.Save();

                        if (!uow.IsObjectsSaving)
                        {
                            uow.CommitTransaction();
                        }

                        // The new proposal is not a contract, so the current-object change keeps
                        // or restores Proposta_DetailView and recomputes the actions.
                        View.CurrentObject = wSessao.FindObject<Proposta>(CriteriaOperator.
                            Parse("CodProposta = ?", wNewProposta.CodProposta));

                        View.Refresh();
                    }
                }
                catch (Exception ex)
                {
                    // On any failure the unit of work is rolled back, which drops the copy and its
                    // sequence-based numbering, and the exception is passed on.
                    uow.RollbackTransaction();
                    throw ex;
                }
            }
        }

        /// <summary>
        /// Same dialog pattern as saPropostaChangeOrder_Execute, using the
        /// Proposta_DetailView_AjustarValor view, and the same shared-space commit and rollback
        /// handlers.
        /// </summary>
        private void saAjustarValores_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            Proposta pCache = View.CurrentObject as Proposta;
            pCache.Session.Reload(pCache, true);
            e.ShowViewParameters.CreatedView = Application.CreateDetailView(ObjectSpace, "Proposta_DetailView_AjustarValor", false, pCache);
            (e.ShowViewParameters.CreatedView as DetailView).ViewEditMode = ViewEditMode.View;
            e.ShowViewParameters.TargetWindow = TargetWindow.NewWindow;
            e.ShowViewParameters.Context = TemplateContext.View;
            DialogController dcOrdemContainers = new DialogController();
            dcOrdemContainers.Accepting += new EventHandler<DialogControllerAcceptingEventArgs>(dc_Accepting);
            dcOrdemContainers.Cancelling += new EventHandler(dc_Cancelling);
            dcOrdemContainers.SaveOnAccept = false;
            dcOrdemContainers.Deactivated += dc_Deactivated;
            e.ShowViewParameters.Controllers.Add(dcOrdemContainers);
        }

        /// <summary>
        /// Asks the user to type the contract's number and year as NumProposta/AnoProposta. For
        /// NumProposta 15, the text must be 15/ followed by AnoProposta. UIInputBox_Accepting
        /// checks the answer.
        /// </summary>
        private void saCancelarContrato_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            Proposta p = e.CurrentObject as Proposta;

            string pMensagemConfirm = "Confirme digitando o número desse contrato e aperte OK:  " + p.NumProposta + "/" + p.AnoProposta;

            UIInputBox.Execute(this, e, pMensagemConfirm, "numero/ano ?", UIInputBox_Accepting);
        }

        /// <summary>
        /// Compares the typed value, after trimming surrounding spaces, exactly with
        /// NumProposta/AnoProposta, using the main view's current object. Only on a match does it
        /// run the cancellation procedure inside the session's transaction. Errors are rolled back
        /// and shown to the user as a message; they are not thrown.
        /// </summary>
        public void UIInputBox_Accepting(Object sender, DialogControllerAcceptingEventArgs e)
        {
            Proposta p = View.CurrentObject as Proposta;

            UIInputBox wInput = e.AcceptActionArgs.CurrentObject as UIInputBox;

            if (wInput.Valor.Trim() == p.NumProposta + "/" + p.AnoProposta)
            {
                XPObjectSpace os = (XPObjectSpace)ObjectSpace;
                os.Session.BeginTransaction();
                try
                {
                    XPObjectSpace wos = (XPObjectSpace)ObjectSpace;
                    // The command comes from the session's provider helper. The parameter names
                    // must match the ones the stored procedure declares.
                    DbCommand selectCommand = UniLIMSXPOOracleProvider.ObterComandoDaSessao(wos.Session);
                    selectCommand.CommandType = CommandType.StoredProcedure;

                    selectCommand.CommandText = "pkgbeltatia.cancelacontrato";
                    selectCommand.Parameters.Clear();
                    DbParameter wParam1 = selectCommand.CreateParameter();
                    wParam1.ParameterName = "pAnoProposta";
                    wParam1.Value = p.AnoProposta;
                    selectCommand.Parameters.Add(wParam1);
                    DbParameter wParam2 = selectCommand.CreateParameter();
                    wParam2.ParameterName = "pNumProposta";
                    wParam2.Value = p.NumProposta;
                    selectCommand.Parameters.Add(wParam2);
                    selectCommand.ExecuteNonQuery();

                    os.Session.CommitTransaction();
                    
                    // The refresh makes the view read again the rows the procedure changed.
                    wos.Refresh();
                    UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, "Contrato cancelado com sucesso!");
                }
                catch (Exception ex)
                {
                    os.Session.RollbackTransaction();

                    UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, "Erro: " + ex.Message);
                }
            }
            else
            {
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, "O número do contrato está incorreto, operação cancelada!");
            }

        }

        /// <summary>
        /// Runs the replication procedure for this contract's CodProposta inside the session's
        /// transaction, after the confirmation prompt set on the action. On success the view is
        /// refreshed and a message shows the contract number and year. On failure the transaction
        /// is rolled back and the error text is shown.
        /// </summary>
        private void paReplicarAlteracoes_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            Proposta p = e.CurrentObject as Proposta;

            XPObjectSpace os = (XPObjectSpace)ObjectSpace;
            os.Session.BeginTransaction();
            try
            {
                XPObjectSpace wos = (XPObjectSpace)ObjectSpace;
                DbCommand selectCommand = UniLIMSXPOOracleProvider.ObterComandoDaSessao(wos.Session);
                selectCommand.CommandType = CommandType.StoredProcedure;

                selectCommand.CommandText = "pkgbeltatia.ReplicaAlteracoesContrato";
                selectCommand.Parameters.Clear();
                DbParameter wParam1 = selectCommand.CreateParameter();
                wParam1.ParameterName = "pCodProposta";
                wParam1.Value = p.CodProposta;
                selectCommand.Parameters.Add(wParam1);
                selectCommand.ExecuteNonQuery();

                os.Session.CommitTransaction();

                wos.Refresh();
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, "Alterações da Proposta replicadas com sucesso. Proposta: " + p.NumProposta + '/' + p.AnoProposta);
            }
            catch (Exception ex)
            {
                os.Session.RollbackTransaction();

                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, "Erro: " + ex.Message);
            }
        }
    }
}
