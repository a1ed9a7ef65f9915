using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;


namespace BeltaTia.Module
{
    /// <summary>
    /// Listed in navigation and shown by its description.
    /// </summary>
    [DefaultClassOptions,
    System.ComponentModel.DefaultProperty("DescTipoAmostra"),
    RuleCriteria("rcConsLiquida", DefaultContexts.Save, "ConsLiquida.GruConsts = 0", CustomMessageTemplate = "Somente é permitido constantes do grupo 0 (Sim/Não)",
                 TargetContextIDs = "ConsLiquida")]
    public class TipoAmostra : XPLiteObject
    {
        private int fCodTipoAmostra;
        [Key(true), Browsable(false)]
        public int CodTipoAmostra
        {
            get { return fCodTipoAmostra; }
            set { SetPropertyValue<int>("CodTipoAmostra", ref fCodTipoAmostra, value); }
        }

        private string fDescTipoAmostra;
        [RuleRequiredField(DefaultContexts.Save)]
        public string DescTipoAmostra
        {
            get { return fDescTipoAmostra; }
            set { SetPropertyValue<string>("DescTipoAmostra", ref fDescTipoAmostra, value); }
        }

        public TipoAmostra(Session session) : base(session) { }


        private Constantes _ConsLiquida;
        /// <summary>
        /// ConsLiquida must be set on Save; DataSourceCriteria shows only constants whose GruConsts
        /// is 0.
        /// </summary>
        [RuleRequiredField(DefaultContexts.Save)]
        [DataSourceCriteria("GruConsts = 0")]
        public Constantes ConsLiquida
        {
            get { return _ConsLiquida; }
            set { SetPropertyValue("ConsLiquida", ref _ConsLiquida, value); }
        }

    }
}
