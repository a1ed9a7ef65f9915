/*
 * Lookup with a required description, an optional IDRamoAtiv text and two nullable integers. New
 * records get ConsTipoRamo = 417 from AfterConstruction. Records loaded from the database keep
 * their stored value.
 */
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.ComponentModel;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module
{
    [DefaultClassOptions]
    [OptimisticLocking(false)]
    [DeferredDeletion(false)]
    [DefaultProperty("DescRamoativ")]
    public class Ramoativ : XPCustomObject
    {
        public Ramoativ(Session session) : base(session) { }

        int _CodRamoativ;

        [Key(true)]
        [Browsable(false)]
        public int CodRamoativ
        {
            get { return _CodRamoativ; }
            set { SetPropertyValue("CodRamoativ", ref _CodRamoativ, value); }
        }

        string _DescRamoativ;

        /// <summary>
        /// Save-context validation: saving with an empty description is blocked.
        /// </summary>
        [RuleRequiredField(DefaultContexts.Save)]
        public string DescRamoativ
        {
            get { return _DescRamoativ; }
            set { SetPropertyValue<string>("DescRamoativ", ref _DescRamoativ, value); }
        }

        string _IDRamoAtiv;

        public string IDRamoAtiv
        {
            get { return _IDRamoAtiv; }
            set { SetPropertyValue<string>("IDRamoAtiv", ref _IDRamoAtiv, value); }
        }

        /// <summary>
        /// Nullable, so a missing database value stays null instead of becoming 0.
        /// </summary>
        public int? ConsFornProd
        {
            get { return _ConsFornProd; }
            set { SetPropertyValue<int?>("ConsFornProd", ref _ConsFornProd, value); }
        }
        int? _ConsFornProd;


        public int? ConsTipoRamo
        {
            get { return _ConsTipoRamo; }
            set { SetPropertyValue<int?>("ConsTipoRamo", ref _ConsTipoRamo, value); }
        }
        int? _ConsTipoRamo;


        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // A default for new objects only, since XPO calls AfterConstruction on creation but
            // not on load; callers may overwrite it before saving.
            ConsTipoRamo = 417;

        }

    }
}
