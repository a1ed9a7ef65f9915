using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module
{
    /// <summary>
    /// Payment term, deleted physically and saved without optimistic locking, so the last save
    /// wins.
    /// </summary>
    [DefaultClassOptions]
    [DeferredDeletion(false)]
    [OptimisticLocking(false)]
    [DefaultProperty("DescCondPagamento")]
    public class CondPagamento : XPCustomObject
    {
        public CondPagamento(Session session) : base(session) { }

        int _CodCondPagamento;
        [Key(true)]
        [Browsable(false)]
        public int CodCondPagamento
        {
            get { return _CodCondPagamento; }
            set { SetPropertyValue<int>("CodCondPagamento", ref _CodCondPagamento, value); }
        }

        string _DescCondPagamento;
        /// <summary>
        /// Description is required on save and limited to 255 characters.
        /// </summary>
        [Size(255)]
        [RuleRequiredField("", DefaultContexts.Save)]
        public string DescCondPagamento
        {
            get { return _DescCondPagamento; }
            set { SetPropertyValue<string>("DescCondPagamento", ref _DescCondPagamento, value); }
        }
    }
}
