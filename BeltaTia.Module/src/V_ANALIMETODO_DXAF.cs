/*
 * Maps rows that link an ANALISE to a METODO. Each row also carries a NotEng reference, optional
 * minimum and maximum values, a unit string, an NSignif count and a hidden Constantes status
 * reference. Rows are identified by the string key PK.
 */
using System.ComponentModel;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;

namespace BeltaTia.Module
{
    /// <summary>
    /// Deletes remove the row at once, and no optimistic lock column is used.
    /// </summary>
    [DeferredDeletion(false),
    OptimisticLocking(false)]
    public class V_ANALIMETODO_DXAF : XPCustomObject
    {
        public V_ANALIMETODO_DXAF(Session session) : base(session) { }

        private string _PK;
        private ANALISE _CODANALI;
        private METODO _CODMET;
        private NotEng _CodEng;
        private decimal? _MinMetodo;
        private decimal? _MaxMetodo;
        private string _UnidEng;
        private int _NSignif;

        private Constantes _ConsStatusIM;

        /// <summary>
        /// The string key is not generated, so each row must arrive with its PK already set.
        /// </summary>
        [Browsable(false), Key]
        public string PK
        {
            get { return _PK; }
            set { SetPropertyValue<string>("PK", ref _PK, value); }
        }

        public ANALISE CODANALI
        {
            get { return _CODANALI; }
            set { SetPropertyValue<ANALISE>("CODANALI", ref _CODANALI, value); }
        }

        public METODO CODMET
        {
            get { return _CODMET; }
            set { SetPropertyValue<METODO>("CODMET", ref _CODMET, value); }
        }

        public NotEng CodEng
        {
            get { return _CodEng; }
            set { SetPropertyValue<NotEng>("CodEng", ref _CodEng, value); }
        }

        /// <summary>
        /// Nullable, so a row may hold no minimum; MaxMetodo below works the same way.
        /// </summary>
        public decimal? MinMetodo
        {
            get { return _MinMetodo; }
            set { SetPropertyValue<decimal?>("MinMetodo", ref _MinMetodo, value); }
        }

        public decimal? MaxMetodo
        {
            get { return _MaxMetodo; }
            set { SetPropertyValue<decimal?>("MaxMetodo", ref _MaxMetodo, value); }
        }

        public string UnidEng
        {
            get { return _UnidEng; }
            set { SetPropertyValue<string>("UnidEng", ref _UnidEng, value); }
        }

        public int NSignif
        {
            get { return _NSignif; }
            set { SetPropertyValue<int>("NSignif", ref _NSignif, value); }
        }

        /// <summary>
        /// Hidden from the UI and from IntelliSense; a lookup editor for it would list only
        /// Constantes whose GruConsts equals 44.
        /// </summary>
        [Browsable(false),
        EditorBrowsable(System.ComponentModel.EditorBrowsableState.Never),
        DataSourceCriteria("GruConsts = 44")]
        public Constantes ConsStatusIM
        {
            get { return _ConsStatusIM; }
            set { SetPropertyValue<Constantes>("ConsStatusIM", ref _ConsStatusIM, value); }
        }
    }
}
