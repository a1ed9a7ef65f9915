/*
 * Maps three persistent types with optimistic locking and deferred deletion turned off, so a
 * delete removes the row rather than marking it. INSTRUM has a single decimal key.
 * HISTNORMAANALIMET is keyed by HISTNORMAANALIMET_Key, a struct that combines references to
 * ANALISE, METODO, INSTRUM and Normatecnica with an inclusion date. The struct's members use the
 * same column names as the separate reference and date properties on HISTNORMAANALIMET, and the
 * struct's equality compares the referenced objects by their keys.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.Model;

namespace BeltaTia.Module
{
    [OptimisticLocking(false),
    DeferredDeletion(false)]
    public class INSTRUM : XPCustomObject
    {
       

        
        decimal _CODINST;
        /// <summary>
        /// Key() without auto-generation means CODINST must be assigned before the object is first
        /// saved.
        /// </summary>
        [Key(),Browsable(false)]
        public decimal CODINST
        {
            get { return _CODINST; }
            set { SetPropertyValue("CODINST", ref _CODINST, value); }
        }

        string _IDINSTRUM;
        public string IDINSTRUM
        {
            get { return _IDINSTRUM; }
            set { SetPropertyValue("IDINSTRUM", ref _IDINSTRUM, value); }
        }

        string _CODMODELO;
        public string CODMODELO
        {
            get { return _CODMODELO; }
            set { SetPropertyValue("CODMODELO", ref _CODMODELO, value); }
        }

        public INSTRUM(Session session) : base(session) { }
    }


    /// <summary>
    /// Composite key: two keys are equal when the four referenced objects have equal key values and
    /// the DataInc values match exactly, including the time part.
    /// </summary>
    public struct HISTNORMAANALIMET_Key
    {
        [PersistentAttribute("CODANALI"), Browsable(false)]
        public ANALISE CodAnali { get; set; }
        [PersistentAttribute("CODMET"), Browsable(false)]
        public METODO CodMet { get; set; }
        [PersistentAttribute("CODINST"), Browsable(false)]
        public INSTRUM CodInst { get; set; }
        [PersistentAttribute("CODNORMATECNICA"), Browsable(false)]
        public Normatecnica CodNormaTecnica { get; set; }
        [PersistentAttribute("DATAINC"), Browsable(false)]
        public DateTime DataInc { get; set; }

        /// <summary>
        /// Compares by each referenced object's key, not by reference, so two loaded copies of the
        /// same rows count as equal. Every reference must be non-null, because each one is
        /// dereferenced.
        /// </summary>
        public static bool operator ==(HISTNORMAANALIMET_Key key1, HISTNORMAANALIMET_Key key2)
        {


            return ((key1.CodAnali.CODANALI == key2.CodAnali.CODANALI) &&
                (key1.CodMet.CODMET == key2.CodMet.CODMET) &&
                (key1.CodInst.CODINST == key2.CodInst.CODINST) &&
                (key1.CodNormaTecnica.CodNormaTecnica == key2.CodNormaTecnica.CodNormaTecnica) &&
                (key1.DataInc == key2.DataInc));
        }

        /// <summary>
        /// Exact negation of ==: any single differing member makes the keys unequal. The same
        /// non-null precondition applies.
        /// </summary>
        public static bool operator !=(HISTNORMAANALIMET_Key key1, HISTNORMAANALIMET_Key key2)
        {
            return ((key1.CodAnali.CODANALI != key2.CodAnali.CODANALI) ||
                (key1.CodMet.CODMET != key2.CodMet.CODMET) ||
                (key1.CodInst.CODINST != key2.CodInst.CODINST) ||
                (key1.CodNormaTecnica.CodNormaTecnica != key2.CodNormaTecnica.CodNormaTecnica) ||
                (key1.DataInc != key2.DataInc));
        }

        /// <summary>
        /// Returns false for null or any other type; otherwise it defers to ==, so Equals and the
        /// operators always agree.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null || !(obj is HISTNORMAANALIMET_Key))
            {
                return false;
            }
            HISTNORMAANALIMET_Key toCompare = (HISTNORMAANALIMET_Key)obj;
            return this == toCompare;
        }

        /// <summary>
        /// Adds the four key values and the date's hash, then hashes the result. Keys that are
        /// equal under == produce the same hash, but different keys can collide.
        /// </summary>
        public override int GetHashCode()
        {
            return (CodAnali.CODANALI + CodMet.CODMET + CodInst.CODINST + CodNormaTecnica.CodNormaTecnica  + DataInc.GetHashCode()).GetHashCode();
        }


    }

    [DeferredDeletion(false)]
    [OptimisticLocking(false)]
    public class HISTNORMAANALIMET : XPCustomObject
    {
        /// KeyMember Property
        [Persistent(), Key(false), Browsable(false)]
        HISTNORMAANALIMET_Key _XPOPK;
        /// declaração de Variáveis

        ANALISE _CodAnali;
        METODO _CodMet;
        INSTRUM _CodInst;
        
        Normatecnica _CodNormaTecnica;
        DateTime _DataInc;

        /// <summary>
        /// The setter assigns the field directly, so unlike the other properties, changing the key
        /// raises no change notification.
        /// </summary>
        [Browsable(false)]
        public HISTNORMAANALIMET_Key XPOPK
        {
            get { return _XPOPK; }
            set { _XPOPK = value; }
        }

        [PersistentAttribute("CODANALI")]
        public ANALISE CodAnali
        {
            get { return _CodAnali; }
            set { SetPropertyValue("CodAnali", ref _CodAnali, value); }
        }

        [PersistentAttribute("CODMET")]
        public METODO CodMet
        {
            get { return _CodMet; }
            set { SetPropertyValue("CODMET", ref _CodMet, value); }
        }

        [PersistentAttribute("CODINST")]
        public INSTRUM CodInst
        {
            get { return _CodInst; }
            set { SetPropertyValue("CODINST", ref _CodInst, value); }
        }

        [PersistentAttribute("CODNORMATECNICA")]
        public Normatecnica CodNormaTecnica
        {
            get { return _CodNormaTecnica; }
            set { SetPropertyValue("CodNormaTecnica", ref _CodNormaTecnica, value); }
        }

        /// <summary>
        /// Stored in the DATAINC column, which is also the date part of the composite key.
        /// </summary>
        [PersistentAttribute("DATAINC")]
        public DateTime DataInc
        {
            get { return _DataInc; }
            set { SetPropertyValue("DataInc", ref _DataInc, value); }
        }

       

        DateTime? _DataFim;
        public DateTime? DataFim
        {
            get { return _DataFim; }
            set { SetPropertyValue("DataFim", ref _DataFim, value); }
        }
        string _AnoNormaTec;
        public string AnoNormaTec
        {
            get { return _AnoNormaTec; }
            set { SetPropertyValue("AnoNormaTec", ref _AnoNormaTec, value); }
        }
        string _Edicao;
        public string Edicao
        {
            get { return _Edicao; }
            set { SetPropertyValue("Edicao", ref _Edicao, value); }
        }
        public HISTNORMAANALIMET(Session session) : base(session) { }
    }
}
