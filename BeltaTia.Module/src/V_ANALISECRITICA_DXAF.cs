/*
 * Maps one row per CodAnaliseCritica. Each row holds its number, version, timestamp,
 * latest-version flag, Status, Registro, linked proposal code and number, and the requesting and
 * contracting company codes and names. Most properties are bound to their columns by name through
 * Persistent attributes.
 */
using System;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;

namespace BeltaTia.Module
{
    /// <summary>
    /// As an XPLiteObject it expects no deferred-deletion or optimistic-locking columns.
    /// </summary>
    public class V_ANALISECRITICA_DXAF : XPLiteObject
    {
        private AnaliseCriticaStatus _Status;

        public V_ANALISECRITICA_DXAF(Session session)
            : base(session)
        {
        }

        /// <summary>
        /// Key(true) lets XPO generate CodAnaliseCritica when a new object is saved.
        /// </summary>
        [Persistent("CODANALISECRITICA")]
        [Key(true)]
        public int CodAnaliseCritica
        {
            get;
            set;
        }

        /// <summary>
        /// Auto-properties like this one set their value without SetPropertyValue, so XPO raises no
        /// change notification for them, unlike Status.
        /// </summary>
        [Persistent("NUMANALISECRITICA")]
        public int NumAnaliseCritica
        {
            get;
            set;
        }

        [Persistent("VERSAONUMERO")]
        public int VersaoNumero
        {
            get;
            set;
        }

        [Persistent("DHANALISECRITICA")]
        public DateTime DhAnaliseCritica
        {
            get;
            set;
        }

        [Persistent("ULTIMAVERSAO")]
        public bool UltimaVersao
        {
            get;
            set;
        }

        /// <summary>
        /// Status has no Persistent attribute, so XPO maps it to a column named after the property,
        /// and its setter reports changes through SetPropertyValue.
        /// </summary>
        public AnaliseCriticaStatus Status
        {
            get { return _Status; }
            set { SetPropertyValue<AnaliseCriticaStatus>("Status", ref _Status, value); }
        }

        [Persistent("REGISTRO")]
        public int Registro
        {
            get;
            set;
        }

        [Persistent("CODPROPOSTA")]
        public int CodProposta
        {
            get;
            set;
        }
        
        [Persistent("NUMPROPOSTA")]
        public string NumProposta
        {
            get;
            set;
        }

        [Persistent("CODEMPRESASOLICIT")]
        public int CodEmpresaSolicit
        {
            get;
            set;
        }

        [Persistent("SOLICITANTE")]
        public string Solicitante
        {
            get;
            set;
        }

        [Persistent("CODEMPRESACONTR")]
        public int CodEmpresaContr
        {
            get;
            set;
        }

        [Persistent("CONTRATANTE")]
        public string Contratante
        {
            get;
            set;
        }
    }
}
