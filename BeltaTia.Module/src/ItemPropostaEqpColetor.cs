/*
 * Persistent link row that pairs one ItemProposta with one EqpColetor. It is the reference end of
 * the named association with ItemProposta. Its integer key is not taken from the database: while
 * it is still zero, OnSaving fills it from the "ITEMPROPOSTAEQPCOLETOR" sequence through
 * XpoSequencer. The key is therefore known only after the first save.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using System.Reflection;
using UnicorpLib;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Validation;
using DevExpress.Data;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Security;
using System.ServiceModel;
using System.Data.OracleClient;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Base.General;
using System.ComponentModel;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;

namespace BeltaTia.Module
{
    /// <summary>
    /// DeferredDeletion(false) makes a delete remove the row outright instead of marking it with a
    /// GCRecord. OptimisticLocking(false) adds no lock column, so concurrent edits are not
    /// detected.
    /// </summary>
    [DeferredDeletion(false), OptimisticLocking(false)]
    public class ItemPropostaEqpColetor : XPCustomObject
    {
        int _CodItemPropostaEqpColetor;
        ItemProposta _CodItemProposta;
        EqpColetor _CodEqpColetor;

        /// <summary>
        /// Browsable(false) hides the key from the UI. It stays zero on a new object until OnSaving
        /// runs.
        /// </summary>
        [Key(true), Browsable(false)]
        public int CodItemPropostaEqpColetor
        {
            get { return _CodItemPropostaEqpColetor; }
            set { SetPropertyValue("CodItemPropostaEqpColetor", ref _CodItemPropostaEqpColetor, value); }
        }

        [Association("ItemPropostaEqpColetor-ItemProposta", typeof(ItemProposta))]
        public ItemProposta CodItemProposta
        {
            get { return _CodItemProposta; }
            set { SetPropertyValue<ItemProposta>("CodItemProposta", ref _CodItemProposta, value); }
        }
	
        public EqpColetor CodEqpColetor
        {
            get { return _CodEqpColetor; }
            set { SetPropertyValue<EqpColetor>("CodEqpColetor", ref _CodEqpColetor, value); }
        }

        public ItemPropostaEqpColetor(Session session) : base(session) { }
        protected override void OnSaving()
        {
            // Only a zero key is replaced, so saving an existing row again keeps its number.
            if (CodItemPropostaEqpColetor == 0)
            {
                this.CodItemPropostaEqpColetor = UserFriendlyID.XpoSequencer.GetNextValue(Session.DataLayer, "ITEMPROPOSTAEQPCOLETOR");
            }
            // The key is set before base.OnSaving, so it is in place when XPO writes the row.
            base.OnSaving();
        }
    }
}
