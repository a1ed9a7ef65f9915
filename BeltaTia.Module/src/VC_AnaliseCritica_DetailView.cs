/*
 * A view controller for the AnaliseCritica detail view that shows or hides its workflow actions
 * from the record's status, lists the other versions sharing its number, and records conclude,
 * approve, reject or redo decisions with the current user and time before committing. Approve and
 * reject validate the answers and then call the e-mail handler directly, before their commit. If
 * sending fails, that handler remembers the intended status in statusConcluir, rolls back the
 * pending changes and asks for confirmation; accepting runs AprovaAC, which reapplies that status
 * and commits. AtualizaActions runs on activation, whenever the current object changes, and after
 * each commit.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Utils;
using System.Net.Mail;
using DevExpress.ExpressApp.SystemModule;

namespace BeltaTia.Module
{
    public partial class VC_AnaliseCritica_DetailView : ViewController
    {
        public VC_AnaliseCritica_DetailView()
        {
            InitializeComponent();
            // Registers the designer-created actions with this controller, so they appear and
            // their Execute handlers fire.
            RegisterActions(components);
            // Restricts activation to views whose id is exactly this string.
            TargetViewId = "AnaliseCritica_DetailView";
        }

        /// <summary>
        /// Rebuilds action visibility and the version list. Example: with Status Aguardando,
        /// Aprovado and Reprovado are shown while Refazer and Reenviar e-mail are hidden; any other
        /// status reverses this. Concluir is switched off under this key in every case.
        /// </summary>
        private void AtualizaActions()
        {
            // Atualiza versões 
            AnaliseCritica _analiseCritica = View.CurrentObject as AnaliseCritica;
            if (_analiseCritica != null)
            {
                // Each Active entry is keyed by Name, so this controller's vote can later be
                // removed without touching keys set elsewhere.
                saConcluir.Active[Name] = false;
                saAprovado.Active[Name] = _analiseCritica.Status == AnaliseCriticaStatus.Aguardando;
                saReprovado.Active[Name] = _analiseCritica.Status == AnaliseCriticaStatus.Aguardando;
                saRefazer.Active[Name] = _analiseCritica.Status != AnaliseCriticaStatus.Aguardando;
                saEnviaEmail.Active[Name] = _analiseCritica.Status != AnaliseCriticaStatus.Aguardando;
            }
            // With no current object, the action states keep their last values and the version
            // list is not rebuilt.
            if (_analiseCritica == null)
            {
                return;
            }
            Session s = _analiseCritica.Session;
            // Every version shares NumAnaliseCritica. Querying the record's own session returns
            // objects that belong to the same session as the record being edited.
            CriteriaOperator criteria = CriteriaOperator.Parse("NumAnaliseCritica = ?", _analiseCritica.NumAnaliseCritica);
            // Sorted newest first. Example: versions 3, 2, 1 become items 3, 2, 1; if the current
            // version is 2, SelectedIndex becomes 1.
            XPCollection<AnaliseCritica> coAnaliseCritica = new XPCollection<AnaliseCritica>(s, criteria
                , new SortProperty("VersaoNumero", DevExpress.Xpo.DB.SortingDirection.Descending));
            // Clearing first keeps repeated calls from adding duplicate items.
            scaVersoesAnaliseCritica.Items.Clear();
            foreach (AnaliseCritica item in coAnaliseCritica)
            {
                // Versions without a proposal get no item, so they can be neither chosen nor shown
                // as selected. The item caption is the proposal number.
                if (item.CodProposta != null)
                {
                    scaVersoesAnaliseCritica.Items.Add(new ChoiceActionItem(item.CodProposta.NumeroProposta, item));
                    if (item.VersaoNumero == _analiseCritica.VersaoNumero)
                    {
                        // The matching item was just appended, so its index is Count - 1.
                        scaVersoesAnaliseCritica.SelectedIndex = scaVersoesAnaliseCritica.Items.Count - 1;
                    }
                }               
            }
        }

        /// <summary>
        /// Withdraws this controller's Active key from two of the actions only.
        /// </summary>
        private void RemoveActions()
        {
            saConcluir.Active.RemoveItem(Name);
            saRefazer.Active.RemoveItem(Name);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            // Choosing another version changes CurrentObject, and this subscription reruns
            // AtualizaActions for it.
            View.CurrentObjectChanged += new EventHandler(View_CurrentObjectChanged);
            AtualizaActions();
        }

        private void View_CurrentObjectChanged(object sender, EventArgs e)
        {
            AtualizaActions();
        }

        protected override void OnDeactivated()
        {
            // Unsubscribing with a new delegate works because delegates compare by target and
            // method.
            View.CurrentObjectChanged -= new EventHandler(View_CurrentObjectChanged);
            RemoveActions();
            base.OnDeactivated();
        }

        private void saConcluir_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            AnaliseCritica _analiseCritica = View.CurrentObject as AnaliseCritica;
            if (_analiseCritica != null)
            {
                // The first invalid answer throws and leaves the status untouched. Example:
                // answers Sim, then Nao with an empty Observacao, throw NecessarioObservacao on
                // the second answer.
                foreach (AnaliseCriticaResposta item in _analiseCritica.Respostas)
                {
                    if (item.Resposta == AnaliseCriticaTipoResposta.NaoRespondido)
                    {
                        throw new Exception(CaptionHelper.GetLocalizedText("VC_AnaliseCritica_DetailView", "NecessarioTodasPerguntas"));
                    }
                    if (item.Resposta == AnaliseCriticaTipoResposta.Nao && string.IsNullOrEmpty(item.Observacao))
                    {
                        throw new Exception(CaptionHelper.GetLocalizedText("VC_AnaliseCritica_DetailView", "NecessarioObservacao"));
                    }
                }
                _analiseCritica.Status = AnaliseCriticaStatus.Aprovado;

                // The responder is looked up by Registro in the record's own session, so the
                // reference lives in the same session as the object being saved.
                _analiseCritica.RegistroRespondeu = _analiseCritica.Session.FindObject<Usuario>(CriteriaOperator.Parse("Registro = ?", (SecuritySystem.CurrentUser as Usuario).Registro));
                _analiseCritica.DHRegistroRespondeu = DateTime.Now;

                _analiseCritica.Save();
                ObjectSpace.CommitChanges();   
                AtualizaActions();

            }
        }

        /// <summary>
        /// Reopens the record as Aguardando without validation and stamps the responder.
        /// AtualizaActions then shows Aprovado and Reprovado again.
        /// </summary>
        private void saRefazer_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            AnaliseCritica _analiseCritica = View.CurrentObject as AnaliseCritica;
            if (_analiseCritica != null)
            {               
                _analiseCritica.Status = AnaliseCriticaStatus.Aguardando;
                _analiseCritica.RegistroRespondeu = _analiseCritica.Session.FindObject<Usuario>(CriteriaOperator.Parse("Registro = ?", (SecuritySystem.CurrentUser as Usuario).Registro));
                _analiseCritica.DHRegistroRespondeu = DateTime.Now;
                _analiseCritica.Save();
                ObjectSpace.CommitChanges();   
                AtualizaActions();

            }
        }

        private void scaVersoesAnaliseCritica_Execute(object sender, SingleChoiceActionExecuteEventArgs e)
        {
            // Data holds the AnaliseCritica stored by AtualizaActions. Assigning CurrentObject
            // raises CurrentObjectChanged, which rebuilds the actions.
            AnaliseCritica _analiseCritica = e.SelectedChoiceActionItem.Data as AnaliseCritica;
            View.CurrentObject = _analiseCritica;
        }

        private void saAprovado_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            // Executa ação
            AnaliseCritica _analiseCritica = View.CurrentObject as AnaliseCritica;
            if (_analiseCritica != null)
            {
           
                // Applies the same validation as Concluir before approving.
                foreach (AnaliseCriticaResposta item in _analiseCritica.Respostas)
                {
                    if (item.Resposta == AnaliseCriticaTipoResposta.NaoRespondido)
                    {
                        throw new Exception(CaptionHelper.GetLocalizedText("VC_AnaliseCritica_DetailView", "NecessarioTodasPerguntas"));
                    }
                    if (item.Resposta == AnaliseCriticaTipoResposta.Nao && string.IsNullOrEmpty(item.Observacao))
                    {
                        throw new Exception(CaptionHelper.GetLocalizedText("VC_AnaliseCritica_DetailView", "NecessarioObservacao"));
                    }
                }
                _analiseCritica.Status = AnaliseCriticaStatus.Aprovado;
                _analiseCritica.RegistroRespondeu = _analiseCritica.Session.FindObject<Usuario>(CriteriaOperator.Parse("Registro = ?", (SecuritySystem.CurrentUser as Usuario).Registro));
                _analiseCritica.DHRegistroRespondeu = DateTime.Now;
                _analiseCritica.Save();
                //Envia email
                saEnviaEmail_Execute(sender, e);
                ObjectSpace.CommitChanges();
                AtualizaActions();             
            }
        }

        private void saReprovado_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            // Executa ação
            AnaliseCritica _analiseCritica = View.CurrentObject as AnaliseCritica;
            if (_analiseCritica != null)
            {
                foreach (AnaliseCriticaResposta item in _analiseCritica.Respostas)
                {
                    if (item.Resposta == AnaliseCriticaTipoResposta.NaoRespondido)
                    {
                        throw new Exception(CaptionHelper.GetLocalizedText("VC_AnaliseCritica_DetailView", "NecessarioTodasPerguntas"));
                    }
                    if (item.Resposta == AnaliseCriticaTipoResposta.Nao && string.IsNullOrEmpty(item.Observacao))
                    {
                        throw new Exception(CaptionHelper.GetLocalizedText("VC_AnaliseCritica_DetailView", "NecessarioObservacao"));
                    }
                }
                _analiseCritica.Status = AnaliseCriticaStatus.Reprovado;
                _analiseCritica.RegistroRespondeu = _analiseCritica.Session.FindObject<Usuario>(CriteriaOperator.Parse("Registro = ?", (SecuritySystem.CurrentUser as Usuario).Registro));
                _analiseCritica.DHRegistroRespondeu = DateTime.Now;
                _analiseCritica.Save();
                // The sender is passed through unchanged, which lets the e-mail handler tell that
                // the chain started from reject.
                saEnviaEmail_Execute(sender, e);
                ObjectSpace.CommitChanges();
                AtualizaActions();
            }
        }

        /// <summary>
        /// Reads the template code from configuration parameter EMAILANALICRITICA_CODMODELO,
        /// attaches the template to the record, builds a message for the proposal's responsible
        /// person and sends it. EmailEnviado is set only when sending succeeds. The Reenviar e-mail
        /// button also invokes this directly.
        /// </summary>
        private void saEnviaEmail_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            AnaliseCritica _analiseCritica = View.CurrentObject as AnaliseCritica;
            ModeloEmail _modelo = _analiseCritica.Session.FindObject<ModeloEmail>(CriteriaOperator.Parse("CodModeloEmail = ?", CFGNetC.ObterValor(_analiseCritica.Session, "EMAILANALICRITICA_CODMODELO")));
            _analiseCritica.CodModeloEmail = _modelo;
            MailMessage msg = new MailMessage();
            // Both checks throw before anything is sent: first on an empty address, then on a
            // missing template.
            if (_analiseCritica.CodProposta.Responsavel.Email == "") { throw new Exception("O responsável por essa proposta não possui email, é necessário cadastrar um antes de continuar"); }
            if (_analiseCritica.CodModeloEmail == null) { throw new Exception("Modelo de e-mail não está configurado (parametro EMAILANALICRITICA_CODMODELO)"); }
            msg = _analiseCritica.CodModeloEmail.MontaEmail(_analiseCritica, _analiseCritica.CodProposta.Responsavel, _modelo.Corpo, "Análise Crítica Conluída");
            try
            {
                Beltatia.EnviarEmail(msg, _analiseCritica.Session);
                _analiseCritica.EmailEnviado = true;
            }
            catch (Exception errEmail)
            {
                // Only a call started from the reject button yields Reprovado. Approve,
                // Concluir-style calls and a direct resend all yield Aprovado.
                statusConcluir = sender == saReprovado ? AnaliseCriticaStatus.Reprovado : AnaliseCriticaStatus.Aprovado;
                UIMessageContainerObject.MostraMensagemConfirmacao(this, e.ShowViewParameters, "Não foi possível enviar o e-mail de realização da análise crítica para o responsável. " + "\n Deseja concluir a Análise Crítica mesmo assim?" + "\n\n Mensagem interna: " + errEmail.Message, AprovaAC);
                // Discards the uncommitted status, responder, and template changes. The record
                // stays as last committed unless the dialog is accepted.
                ObjectSpace.Rollback();
                
            }
        }

        // The status the failed e-mail was about: Reprovado from the reject action, else Aprovado.
        private AnaliseCriticaStatus statusConcluir;

        /// <summary>
        /// Accept handler of the e-mail failure dialog. It sets the status the failed e-mail was
        /// about, so a reject stays Reprovado.
        /// </summary>
        private void AprovaAC(object sender, DialogControllerAcceptingEventArgs e)
        {
            // Runs when the failure dialog is accepted. It restamps the responder and commits
            // without e-mail, so EmailEnviado is not set here.
            AnaliseCritica _analiseCritica = View.CurrentObject as AnaliseCritica;
            if (_analiseCritica != null)
            {
                _analiseCritica.Status = statusConcluir;
                _analiseCritica.RegistroRespondeu = _analiseCritica.Session.FindObject<Usuario>(CriteriaOperator.Parse("Registro = ?", (SecuritySystem.CurrentUser as Usuario).Registro));
                _analiseCritica.DHRegistroRespondeu = DateTime.Now;
                _analiseCritica.Save();
                ObjectSpace.CommitChanges();
            }
        }
    }
}
