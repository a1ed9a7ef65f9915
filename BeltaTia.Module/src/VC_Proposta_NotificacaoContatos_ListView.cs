/*
 * Keeps a proposal's item-contact notification rows in line with every pairing of its items and
 * possible recipients, and toggles the two notification flags on selected rows. The update action
 * reloads Itens, then calls CriaNotificacoes, which creates missing rows and deletes surplus ones.
 * It commits and calls UpdateNotificacaoContatos only when a change was reported.
 */
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using Microsoft.Win32;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Actions;
using DevExpress.Data.Filtering;
using System.Linq;

namespace BeltaTia.Module
{
    public class VC_Proposta_NotificacaoContatos_ListView : ViewController
    {
        private System.ComponentModel.IContainer components = null;
        private DevExpress.ExpressApp.Actions.SimpleAction saPopulaItemPropostaContato;
        private DevExpress.ExpressApp.Actions.SimpleAction saNotificacaoLaudo;
        private DevExpress.ExpressApp.Actions.SimpleAction saNotificacaoRecebimento;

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
            this.saPopulaItemPropostaContato = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saNotificacaoLaudo = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saNotificacaoRecebimento = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saPopulaItemPropostaContato
            // 
            this.saPopulaItemPropostaContato.Caption = "Atualizar";
            this.saPopulaItemPropostaContato.Category = "RecordEdit";
            this.saPopulaItemPropostaContato.ConfirmationMessage = null;
            this.saPopulaItemPropostaContato.Id = "saPopulaItemPropostaContato";
            this.saPopulaItemPropostaContato.ImageName = null;
            this.saPopulaItemPropostaContato.Shortcut = null;
            this.saPopulaItemPropostaContato.Tag = null;
            this.saPopulaItemPropostaContato.TargetObjectsCriteria = null;
            this.saPopulaItemPropostaContato.TargetViewId = null;
            this.saPopulaItemPropostaContato.ToolTip = null;
            this.saPopulaItemPropostaContato.TypeOfView = null;
            this.saPopulaItemPropostaContato.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saPopulaItemPropostaContato_Execute);
            // 
            // saNotificacaoLaudo
            // 
            this.saNotificacaoLaudo.Caption = "Notificação Laudo";
            this.saNotificacaoLaudo.Category = "RecordEdit";
            this.saNotificacaoLaudo.ConfirmationMessage = null;
            this.saNotificacaoLaudo.Id = "saNotificacaoLaudo";
            this.saNotificacaoLaudo.ImageName = null;
            this.saNotificacaoLaudo.Shortcut = null;
            this.saNotificacaoLaudo.Tag = null;
            this.saNotificacaoLaudo.TargetObjectsCriteria = null;
            this.saNotificacaoLaudo.TargetViewId = null;
            this.saNotificacaoLaudo.ToolTip = null;
            this.saNotificacaoLaudo.TypeOfView = null;
            this.saNotificacaoLaudo.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saNotificacaoLaudo_Execute);
            // 
            // saNotificacaoRecebimento
            // 
            this.saNotificacaoRecebimento.Caption = "Notificação Recebimento";
            this.saNotificacaoRecebimento.Category = "RecordEdit";
            this.saNotificacaoRecebimento.ConfirmationMessage = null;
            this.saNotificacaoRecebimento.Id = "saNotificacaoRecebimento";
            this.saNotificacaoRecebimento.ImageName = null;
            this.saNotificacaoRecebimento.Shortcut = null;
            this.saNotificacaoRecebimento.Tag = null;
            this.saNotificacaoRecebimento.TargetObjectsCriteria = null;
            this.saNotificacaoRecebimento.TargetViewId = null;
            this.saNotificacaoRecebimento.ToolTip = null;
            this.saNotificacaoRecebimento.TypeOfView = null;
            this.saNotificacaoRecebimento.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saNotificacaoRecebimento_Execute);
        }

        public VC_Proposta_NotificacaoContatos_ListView()
        {
            InitializeComponent();
            RegisterActions(components);
            TargetViewId = "Proposta_NotificacaoContatos_ListView";
        }
        protected override void OnActivated()
        {
            base.OnActivated();
        }
        protected override void OnDeactivated()
        {
            base.OnDeactivated();
        }

        /// <summary>
        /// Returns true when any row was created or any surplus pair was processed, even if no
        /// object for that pair was found.
        /// </summary>
        bool CriaNotificacoes(Proposta p)
        {
            // Cross product of items and possible recipients; for example, 2 items and 3
            // recipients give 6 pairs.
            var todosContatos = from item in p.Itens
                                from contato in p.DestinatariosPossiveis
                                select new { item, contato };

            // A pair counts as missing when the item's own Contatos has no row for that contact.
            // This is judged per item, not against p.NotificacaoContatos.
            var criarContatos = from contato in todosContatos
                                where !contato.item.Contatos.Any(s => s.CodContato == contato.contato)
                                select new { item = contato.item, contato = contato.contato };

            // Selects existing rows whose item and contact no longer form a pair. For example,
            // once a recipient leaves DestinatariosPossiveis, its rows on every item are selected.
            var removerContatos = from contatos in p.NotificacaoContatos
                where !todosContatos.Any(s => contatos.CodItemProposta == s.item && contatos.CodContato == s.contato)
                select new {CodContato = contatos.CodContato, CodItemProposta = contatos.CodItemProposta};

            bool result = false;

            List<ItemPropostaContato> listaNotificacoesContatos = new List<ItemPropostaContato>();
            // ToArray evaluates each query fully before any object is created or deleted, so the
            // loops do not enumerate sources they change.
            foreach (var c in criarContatos.ToArray())
            {
                ItemPropostaContato novoContato = new ItemPropostaContato(p.Session);
                novoContato.CodItemProposta = c.item;
                novoContato.CodContato = c.contato;
                listaNotificacoesContatos.Add(novoContato);
                result = true;
            }
            p.NotificacaoContatos.AddRange(listaNotificacoesContatos);

            foreach (var c in removerContatos.ToArray())
            {
                // Each surplus pair is looked up again in the session and deleted if it is found.
                var contato = p.Session.FindObject<ItemPropostaContato>(CriteriaOperator.Parse("CodItemProposta = ? and CodContato = ?", c.CodItemProposta, c.CodContato));
                if (contato != null)
                {
                    contato.Delete();
                }
                result = true;
            }

            return result;
        }

        private void saPopulaItemPropostaContato_Execute(object sender, DevExpress.ExpressApp.Actions.SimpleActionExecuteEventArgs e)
        {
            if (View is ListView)
            {
                // The list is nested in the proposal's detail view, so the proposal is its master
                // object.
                PropertyCollectionSource pcs = (PropertyCollectionSource)(View as ListView).CollectionSource;
                Proposta selectedObject = pcs.MasterObject as Proposta;

                if (selectedObject != null)
                {
                    // Reloads the items so that the pairing uses the stored item list.
                    selectedObject.Itens.Reload();
                    if (CriaNotificacoes(selectedObject))
                    {
                        ObjectSpace.CommitChanges();
                        selectedObject.UpdateNotificacaoContatos();
                    }
                }
            }
        }

        /// <summary>
        /// Each selected row is flipped individually, so a mixed selection stays mixed; for
        /// example, true and false become false and true. Each row is saved, then everything is
        /// committed once.
        /// </summary>
        private void saNotificacaoLaudo_Execute(object sender, DevExpress.ExpressApp.Actions.SimpleActionExecuteEventArgs e)
        {
            foreach (ItemPropostaContato c in e.SelectedObjects)
            {
                c.NotificacaoLaudo = !c.NotificacaoLaudo;
                c.Save();
            }
            ObjectSpace.CommitChanges();
        }

        /// <summary>
        /// Same per-row toggle as the laudo action, applied to NotificacaoRecebimento.
        /// </summary>
        private void saNotificacaoRecebimento_Execute(object sender, DevExpress.ExpressApp.Actions.SimpleActionExecuteEventArgs e)
        {
            foreach (ItemPropostaContato c in e.SelectedObjects)
            {
                c.NotificacaoRecebimento = !c.NotificacaoRecebimento;
                c.Save();
            }
            ObjectSpace.CommitChanges();
        }
    }
}
