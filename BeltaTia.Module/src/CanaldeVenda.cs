/*
 * Persistent sales-channel entity that extends BeltatiaPessoa with one decimal commission value.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.ComponentModel;
using DevExpress.Persistent.Base;

namespace BeltaTia.Module
{
    [DefaultClassOptions]
    [DefaultProperty("Identificacao")]
    public class CanaldeVenda : BeltatiaPessoa
    {
        public CanaldeVenda(Session session)
            : base(session)
        {

        }
        decimal _Comissao;
        /// <summary>
        /// Stored through SetPropertyValue so XPO tracks the change; no range check is made, so
        /// zero or negative commissions are accepted as given.
        /// </summary>
        public decimal Comissao
       {
            get
            {
                return _Comissao;
            }
            set
            {
                SetPropertyValue("Comissao", ref _Comissao, value);

            }
       }
    }
}
