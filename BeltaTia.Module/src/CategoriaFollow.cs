/*
 * Persists follow-up categories as XPO objects with a database-generated integer key and a
 * description, which DefaultProperty makes the caption shown in lookups. Optimistic locking and
 * deferred deletion are both off, so concurrent edits are not version-checked and a delete removes
 * the row.
 */
using System.ComponentModel;
using DevExpress.Xpo;

namespace BeltaTia.Module
{
    /// <summary>
    /// Category of a company follow-up.
    /// </summary>
    [DefaultProperty("DescCategoriaFollow")]
    [OptimisticLocking(false), DeferredDeletion(false)]
    public class CategoriaFollow : XPCustomObject
    {
        public CategoriaFollow(Session session) : base(session) { }

        private int _CodCategoriaFollow;
        [Key(true), Browsable(false)]
        public int CodCategoriaFollow
        {
            get { return _CodCategoriaFollow; }
            set { SetPropertyValue("CodCategoriaFollow", ref _CodCategoriaFollow, value); }
        }

        private string _DescCategoriaFollow;
        public string DescCategoriaFollow
        {
            get { return _DescCategoriaFollow; }
            set { SetPropertyValue("DescCategoriaFollow", ref _DescCategoriaFollow, value); }
        }
    }
}
