/*
 * Models one contracted item on a service order: a quantity plus an aggregated set of
 * per-operation execution records. Changing Qtd outside loading grows or shrinks that set so its
 * size follows Qtd, renumbers the operations 1..n and flags the linked item's Saldo as changed.
 * The executed, billed and sampled counts and the overall status are worked out from the execution
 * records on each read, not stored. Saving rejects a negative Qtd or, for items not sold on
 * demand, a negative balance on the linked item. Deleting is blocked once any sample exists.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using TalnerenLib;
using System.ServiceModel;
using System.ServiceModel.Channels;
using DevExpress.Xpo.DB;
using DevExpress.ExpressApp.DC;
using TalnerenLib.DevExpress;
using DevExpress.XtraReports.UI;
using System.ServiceModel.Activities;
using System.ServiceModel.Activities.Description;
using System.Activities;
using System.Activities.Statements;
using System.Activities.Hosting;
using System.Activities.Tracking;

namespace BeltaTia.Module
{
    /// <summary>
    /// The New action is hidden in views of this type, so rows come from code, such as the
    /// service-order action in the list controller that sets Qtd on a fresh instance.
    /// </summary>
    [DefaultProperty("NumItemOBJ.CodItemOBJContrato.CodOBJComercial")]
    [Appearance("caOsItemOBJExec_HideActions", AppearanceItemType = "Action", TargetItems = "New", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
    public class OrdemServicoItemOBJ : DevExpress.Xpo.XPLiteObject
    {
        private int _CodOrdemServicoItemOBJ;

        /// <summary>
        /// Key(true) makes the database generate this key, and the key is hidden from views.
        /// </summary>
        [Browsable(false)]
        [Key(true)]
        public int CodOrdemServicoItemOBJ
        {
            get { return _CodOrdemServicoItemOBJ; }
            set { SetPropertyValue("CodOrdemServicoItemOBJ", ref _CodOrdemServicoItemOBJ, value); }
        }

        private OrdemServico _CodOrdemServico;
        [Association("OrdemServicoItemOBJ-OrdemServico")]
        public OrdemServico CodOrdemServico
        {
            get { return _CodOrdemServico; }
            set { SetPropertyValue<OrdemServico>("CodOrdemServico", ref _CodOrdemServico, value); }
        }

        private ItemOBJAtual fNumItemOBJ;
        [Association("ItemOrdemServico-ItemObjAtual")]
        public ItemOBJAtual NumItemOBJ
        {
            get { return fNumItemOBJ; }
            set { SetPropertyValue<ItemOBJAtual>("NumItemOBJ", ref fNumItemOBJ, value); }
        }

        private int _Qtd;
        /// <summary>
        /// Setting Qtd starts the resizing in OnChanged below; a negative value is only rejected at
        /// save.
        /// </summary>
        public int Qtd
        {
            get { return _Qtd; }
            set { SetPropertyValue("Qtd", ref _Qtd, value); }
        }

        [NonPersistent]
        public int Executado
        {
            get
            {
                // Counts the execution records flagged Executado in one criteria evaluation; a
                // null result reads as 0.
                object objRet = Evaluate("OsItemOBJExecs[Executado == true].Count");
                if (objRet != null) return Convert.ToInt32(objRet);
                return 0;
            }
        }

        [NonPersistent]
        public int Faturado
        {
            get
            {
                // Counts the same way as Executado, over the records flagged Faturado.
                object objRet = Evaluate("OsItemOBJExecs[Faturado == true].Count");
                if (objRet != null) return Convert.ToInt32(objRet);
                return 0;
            }
        }

        private string _Observacao;
        [Size(SizeAttribute.Unlimited)]
        public string Observacao
        {
            get { return _Observacao; }
            set { SetPropertyValue<string>("Observacao", ref _Observacao, value); }
        }

        [NonPersistent, Browsable(false)]
        public int SaldoAmostras
        {
            get
            {
                // Example: Qtd 5 with 2 sampled executions gives 3. The result is not clamped, so
                // it goes negative if samples outnumber Qtd.
                return Qtd - QtdAmostras;
            }
        }

        [NonPersistent, Browsable(true)]
        public int QtdAmostras
        {
            get
            {
                // The <OsItemOBJExecAmostra> upcast reaches Amostra, which only that subtype has;
                // records of other types yield null there and are not counted.
                object obj = Evaluate("OsItemOBJExecs[(!IsNull(<OsItemOBJExecAmostra>Amostra))].Count");
                if (obj == null)
                    return 0;
                return Convert.ToInt32(obj);
            }
        }

        /// <summary>
        /// Aggregated marks the executions as parts owned by this item rather than shared records.
        /// </summary>
        [Association("OsItemOBJExec-OrdemServicoItemOBJ"), Aggregated]
        public XPCollection<OsItemOBJExec> OsItemOBJExecs
        {
            get { return GetCollection<OsItemOBJExec>("OsItemOBJExecs"); }
        }

        public OrdemServicoItemOBJ(DevExpress.Xpo.Session session)
            : base(session)
        { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            // Keeps the execution collection the same size as Qtd: it adds records when Qtd grows
            // and removes unfilled ones when it shrinks. Loading leaves both as they are stored.
            if (propertyName == "Qtd" && !IsLoading)
            {
                if (Qtd > OsItemOBJExecs.Count)
                {
                    int i;
                    // The next number is one past the highest existing NumOperacao. With no
                    // records the Max yields no number, TryParse fails and numbering starts at 1.
                    // Example: records 1..3 with Qtd raised to 5 add records 4 and 5.
                    if (!int.TryParse(Convert.ToString(Evaluate("OsItemOBJExecs.Max(NumOperacao)+1")), out i)) i = 1;

                    // Starting at the current count adds exactly Qtd minus Count records.
                    for (int iContador = OsItemOBJExecs.Count; iContador < Qtd; iContador++)
                    {
                        OsItemOBJExec obj = new OsItemOBJExec(Session);
                        obj.NumOperacao = i;
                        OsItemOBJExecs.Add(obj);
                        i++;
                    }

                    // Renumbering after the adds keeps the numbers contiguous even if gaps existed
                    // before.
                    ConsertaNumOperacao();
                    // Raises a change notification for the collection so bound views pick up the
                    // new records.
                    OnChanged("OsItemOBJExecs");
                }
                else if (Qtd < OsItemOBJExecs.Count)
                {
                    int ContDel = 0;
                    int DifDel = OsItemOBJExecs.Count - Qtd;

                    // Only records with no Descricao may be removed, highest NumOperacao first, so
                    // filled operations and the lowest numbers survive. Example: Qtd 5 to 2 tries
                    // to delete three unfilled records.
                    foreach (OsItemOBJExec obj in OsItemOBJExecs.Where(o => o.Descricao == null).OrderByDescending(o => o.NumOperacao))
                    {
                        obj.Delete();
                        ContDel++;
                        // Stops as soon as enough records are gone; DifDel is at least 1 in this
                        // branch.
                        if (ContDel == DifDel)
                            break;
                    }

                    // A rejected or partial reduction puts back the Qtd that matches the records
                    // kept.
                    if (ContDel < DifDel)
                        Qtd = Convert.ToInt32(oldValue) - ContDel;

                    // Nothing could be deleted. Qtd has already been put back to oldValue above,
                    // and the change is refused.
                    if (ContDel == 0)
                        throw new Exception("Impossível diminuir a Qtd, todas operações estão preenchidas.");

                    // Closes the gaps left by the deletions, e.g. 1,2,4 becomes 1,2,3.
                    ConsertaNumOperacao();
                    OnChanged("OsItemOBJExecs");

                    // Example: Qtd 5 to 2 with a single unfilled record deletes it, sets Qtd to 4,
                    // then reports that only 1 could be removed.
                    if (ContDel < DifDel)
                        throw new Exception(String.Format("Foi possível diminuir apenas {0} Qtd, as operações restantes estão preenchidas.", ContDel));
                }

                // Runs after every Qtd change outside loading, so the linked item's Saldo is
                // signalled as changed even when the count already matched.
                if (NumItemOBJ != null)
                    NumItemOBJ.SetChanged("Saldo");
            }
        }

        private void ConsertaNumOperacao()
        {
            int i = 1;
            // Orders by the current numbers, so relative order is kept while the values become
            // 1..n; each record is saved as it is renumbered.
            foreach (OsItemOBJExec o in OsItemOBJExecs.OrderBy(c => c.NumOperacao))
            {
                o.NumOperacao = i;
                o.Save();
                i++;
            }
        }

        protected override void OnSaving()
        {
            base.OnSaving();

            // Both checks are skipped when the object is being deleted.
            if (!IsDeleted)
            {
                /*Validar Qnt*/
                if (Qtd < 0)
                    throw new Exception("Quantidade inválida");
                /*Validar Qtd atrelada com saldo do ItemOBJ*/
                if (NumItemOBJ != null && !NumItemOBJ.CodItemOBJContrato.ItemPorDemanda && NumItemOBJ.Saldo < 0)
                    throw new Exception("Quantidade inválida, Não existe saldo");
            }
        }

        protected override void OnDeleting()
        {
            // Checked before the base call, so an item with any sampled execution cannot be
            // deleted and no deletion step runs.
            if (QtdAmostras > 0)
                throw new Exception(CaptionHelper.GetLocalizedText("Messages", "msgExistemAmostrasGeradas_AcaoNaoPermitida"));
            base.OnDeleting();
        }

        #region PersistentAlias 

        /// <summary>
        /// Hidden from every view; worked out again on each read.
        /// </summary>
        [NonPersistent, VisibleInListView(false), VisibleInLookupListView(false), VisibleInDetailView(false)]
        public StatusOrdemServico Status
        {
            get
            {
                int executadas = 0;
                int faturadas = 0;
                int total = 0;
                // Only a non-generic item counts its executions. For a generic one every counter
                // stays 0 and the status reads Pendente.
                if (NumItemOBJ.CodItemOBJ.AsItemOBJGenerico == null)
                {
                    foreach (OsItemOBJExec os in OsItemOBJExecs)
                    {
                        total++;
                        if (os.Executado)
                            executadas++;

                        if (os.Faturado)
                            faturadas++;
                    }
                } 
                // No executed operation means Pendente, which also covers an item with no records
                // at all.
                if (executadas == 0)
                    return StatusOrdemServico.Pendente;
                // Checked before the all-executed test, so an item whose operations are all billed
                // reads Faturada; one with operations still pending or unbilled does not.
                if (faturadas == total)
                    return StatusOrdemServico.Faturada;
                else if (executadas == total)
                    return StatusOrdemServico.Executada;
                else
                    return StatusOrdemServico.Executando;
            }
        }

        #endregion
    }
}
