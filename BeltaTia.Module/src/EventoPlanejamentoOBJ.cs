/*
 * Holds the planning data that EventoPlanejamento reads and writes through its companion property:
 * current items, responsible user, analyses and sample count. The integer key is generated because
 * of Key(true). EventoAnalises is aggregated, so its entries belong to this object.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module
{
    public class EventoPlanejamentoOBJ : XPLiteObject
    {
        int _CodEventoPlanejamentoOBJ;

        [Key(true)]
        public int CodEventoPlanejamentoOBJ
        {
            get { return _CodEventoPlanejamentoOBJ; }
            set { SetPropertyValue<int>("CodEventoPlanejamentoOBJ", ref _CodEventoPlanejamentoOBJ, value); }
        }

        [Association("EventoPlanejamentoOBJ-ItemOBJAtual")]
        public XPCollection<ItemOBJAtual> ItensOBJ
        {
            get
            {
                return GetCollection<ItemOBJAtual>("ItensOBJ");

            }
        }

        Usuario fResponsavelOS;
        /// <summary>
        /// Lookups offer only users whose ConsStatus.Abrev is 'A' and whose ResponsavelOS flag is
        /// true.
        /// </summary>
        [DataSourceCriteria("ConsStatus.Abrev = 'A' and ResponsavelOS = True")]
        public Usuario ResponsavelOS
        {
            get { return fResponsavelOS; }
            set { SetPropertyValue<Usuario>("ResponsavelOS", ref fResponsavelOS, value); }
        }

        [Association("EventoPlanejamentoOBJ-EventoAnaliMetodo"),Aggregated()]
        public XPCollection<EventoAnaliMetodo> EventoAnalises
        {
            get
            {
                return GetCollection<EventoAnaliMetodo>("EventoAnalises");
            }
        }

        int fQtdeAmostras;
        public int QtdeAmostras
        {
            get { return fQtdeAmostras; }
            set { SetPropertyValue<int>("QtdeAmostras", ref fQtdeAmostras, value); }
        }

        public EventoPlanejamentoOBJ(Session session) : base(session) { }



    }
}
