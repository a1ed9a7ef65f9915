/*
 * Links a tax (Imposto) to a business unit with a value, storing one row per tax and unit pair.
 * Save rules require all three fields. A lookup filter and a unique index keep the same tax from
 * being linked twice to one unit. DescImpostoUN builds the caption shown wherever the record is
 * displayed.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.ComponentModel;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module
{
    [DefaultProperty("DescImpostoUN")]
    [DeferredDeletion(false)]
    [OptimisticLocking(false)]
    public class ImpostoUN : XPCustomObject
    {
        private int _CodImpostoUN;
        private Imposto _CodImposto;
        private UnidadeDeNegocio _UN;
        private decimal _Valor;

        public ImpostoUN(Session session) : base(session) { }

        [Key(true), System.ComponentModel.Browsable(false)]
        public int CodImpostoUN
        {
            get { return _CodImpostoUN; }
            set { SetPropertyValue("CodImpostoUN", ref _CodImpostoUN, value); }
        }

        /// <summary>
        /// The lookup lists only taxes not yet linked to this record's unit. The index on this
        /// column plus UN also makes the pair unique in the database.
        /// </summary>
        [RuleRequiredField("", DefaultContexts.Save)]
        [DataSourceCriteria("not [<ImpostoUN>][UN = '@This.UN' and CodImposto = ^.CodImposto]")]
        [Indexed("UN", Unique = true, Name = "UK_ImpostoUN_CodImposto_UN")]
        public Imposto CodImposto
        {
            get { return _CodImposto; }
            set { SetPropertyValue<Imposto>("CodImposto", ref _CodImposto, value); }
        }

        [RuleRequiredField("", DefaultContexts.Save)]
        [Association("ImpostosUN-UnidadeDeNegocio")]
        public UnidadeDeNegocio UN
        {
            get { return _UN; }
            set { SetPropertyValue<UnidadeDeNegocio>("UN", ref _UN, value); }
        }

        [RuleRequiredField("", DefaultContexts.Save)]
        public decimal Valor
        {
            get { return _Valor; }
            set { SetPropertyValue("Valor", ref _Valor, value); }
        }

        public string DescImpostoUN
        {
            get
            {
                // Missing parts become empty text, so unit Matriz with tax ISS gives "Matriz -
                // ISS", and with neither set gives " - ".
                string un = UN != null ? UN.Identificacao : "";
                string cimp = CodImposto != null ? CodImposto.DescImposto : "";
                return un + " - " + cimp;
            }
        }
    }
}
