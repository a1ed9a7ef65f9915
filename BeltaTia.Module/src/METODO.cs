/*
 * Persists a record with a decimal key, a description, a detail, a number and a Normatecnica link,
 * and derives display texts from them. Analises lazily loads the V_ANALIMETODO_DXAF rows for the
 * current CODMET and caches them until CODMET changes. GetDescLimites filters that cached
 * collection to one ANALISE to describe its limits, then clears the filter. DescMetodo reads a
 * configuration value on every access to choose between a detailed and a short text.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using System.ComponentModel;
using UnicorpLib;

namespace BeltaTia.Module
{
    [DeferredDeletion(false), OptimisticLocking(false)]
    [DefaultProperty("DescMetodo")]
    public class METODO : XPCustomObject
    {
        public METODO(Session session) : base(session) { }
        [Key, Browsable(false)]
        public decimal CODMET
        {
            get { return _CODMET; }
            // Clearing the cache makes the next Analises read rebuild the collection with the new
            // code.
            set { SetPropertyValue("CODMET", ref _CODMET, value); _Analises = null; }
        }

        public string DESCRICAO
        {
            get { return _DESCRICAO; }
            set { SetPropertyValue<string>("DESCRICAO", ref _DESCRICAO, value); }
        }

        public string DETMETODO
        {
            get { return _DETMETODO; }
            set { SetPropertyValue<string>("DETMETODO", ref _DETMETODO, value); }
        }

        public string NUMMETODO
        {
            get { return _NUMMETODO; }
            set { SetPropertyValue<string>("NUMMETODO", ref _NUMMETODO, value); }
        }

        public Normatecnica CodNormaTecnica
        {
            get { return _CodNormaTecnica; }
            set { SetPropertyValue<Normatecnica>("CodNormaTecnica", ref _CodNormaTecnica, value); }
        }

        [NonPersistent]
        public String Referencia
        {
            get {
                // A standard with SiglaNormaTec "ABC" and NUMMETODO "12" give "ABC - 12"; with no
                // standard the result is just the number, or empty when that is missing too.
                string Ref = (CodNormaTecnica == null ? string.Empty : CodNormaTecnica.SiglaNormaTec + " - ");
                Ref += NUMMETODO;
                return Ref;
            }
        }

        public string GetDescLimites(ANALISE anali)
        {
            string res = "";
            // Reading the Analises property first creates the collection if needed, so the later
            // direct uses of _Analises are not null.
            Analises.Filter = CriteriaOperator.Parse("CODANALI = ?", anali);
            // Text is built only when exactly one row matches; zero or several matches give an
            // empty string.
            if (Analises.Count == 1)
            {
                if (_Analises[0].MaxMetodo != null &&  _Analises[0].MinMetodo != null)
                {
                    // MinMetodo 5, MaxMetodo 10 and UnidEng "mg/L" give " (5 a 10 mg/L)"; with
                    // only a minimum the result is " (5 mg/L min.)".
                    res = string.Format("{0} a {1} {2}", _Analises[0].MinMetodo, _Analises[0].MaxMetodo, _Analises[0].UnidEng);
                }
                else if (_Analises[0].MinMetodo != null)
                {
                    res = string.Format("{0} {1} min.", _Analises[0].MinMetodo, _Analises[0].UnidEng);
                }
                else if (_Analises[0].MaxMetodo != null)
                {
                    res = string.Format("{0} {1} max.", _Analises[0].MaxMetodo, _Analises[0].UnidEng); 
                }

                if(res != "")
                    res = " (" + res + ")"; 
            }
            // Removing the filter leaves the shared cached collection unfiltered for other
            // readers.
            _Analises.Filter = null;
            return res;
        }

        private XPCollection<V_ANALIMETODO_DXAF> _Analises = null;

        [NonPersistent]
        public XPCollection<V_ANALIMETODO_DXAF> Analises
        {
            get
            {
                if (_Analises == null)
                {
                   // A method with CODMET 0 gets a collection with no criteria, so it is not
                   // limited to this method; setting CODMET builds the collection again.
                   if(CODMET != new decimal(0))
                   {
                       CriteriaOperator Criteria = CriteriaOperator.Parse("CODMET = ?", CODMET);
                       _Analises = new XPCollection<V_ANALIMETODO_DXAF>(this.Session, Criteria);
                   }
                   else
                       _Analises = new XPCollection<V_ANALIMETODO_DXAF>(Session);
                }
                return _Analises;
            }
        }

        private decimal _CODMET;
        private string _DESCRICAO;
        private string _DETMETODO;
        private string _NUMMETODO;
        private Normatecnica _CodNormaTecnica;

        [NonPersistent]
        public string DescMetodo
        {
            get
            {
                // Only the value "S" selects the long form, and the setting is read again on every
                // call.
                if (CFGNetC.ObterValor(Session, "BELTATIA_MOSTRADETALHEMETODO") == "S")
                {
                    // Empty parts and their separators are dropped, so "ABC - 12", "Desc" and
                    // "Det" give "ABC - 12 - Desc - Det".
                    return (string.IsNullOrEmpty(Referencia) ? string.Empty : Referencia + " - ")
                        + DESCRICAO + (string.IsNullOrEmpty(DETMETODO) ? string.Empty : " - " + DETMETODO);
                }
                else if (!String.IsNullOrEmpty(Referencia))
                {
                    return Referencia;
                }
                else
                {
                    return DESCRICAO;
                }
            }
        }
    }
}
