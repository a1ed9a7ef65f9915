/*
 * Persists a Gruponto record with a generated key, CodArea and TipoGruPonto, a description, and
 * two integers, QTDAmoBac and QTDAmoFsq. CodArea and TipoGruPonto are plain integers rather than
 * object references, so any link they express rests on matching numbers and not on XPO
 * associations.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.Xpo;

namespace BeltaTia.Module
{
    /// <summary>
    /// With deferred deletion off, deleting removes the row at once instead of flagging it. With
    /// optimistic locking off, no lock column is kept, so concurrent edits are not detected on
    /// save.
    /// </summary>
    [DeferredDeletion(false), OptimisticLocking(false)]
    public class Gruponto : XPCustomObject
    {
        public Gruponto(Session session) : base(session) { }

        private int _CodGruponto;
        /// <summary>
        /// The property is named CodGruponto in code but is stored in the GRUPONTO column;
        /// Key(true) has the database generate its value.
        /// </summary>
        [Key(true), Browsable(false), Persistent("GRUPONTO")]
        public int CodGruponto
        {
            get
            {
                return _CodGruponto;
            }
            set
            {
                SetPropertyValue("CodGruponto", ref _CodGruponto, value);
            }
        }

        private int _CodArea;
        public int CodArea
        {
            get
            {
                return _CodArea;
            }
            set
            {
                SetPropertyValue("CodArea", ref _CodArea, value);
            }
        }

        private int _TipoGruPonto;
        public int TipoGruPonto
        {
            get
            {
                return _TipoGruPonto;
            }
            set
            {
                SetPropertyValue("TipoGruPonto", ref _TipoGruPonto, value);
            }
        }

        private string _DescGruPonto;
        public string DescGruPonto
        {
            get
            {
                return _DescGruPonto;
            }
            set
            {
                SetPropertyValue<string>("DescGruPonto", ref _DescGruPonto, value);
            }
        }

        private int _QTDAmoBac;
        public int QTDAmoBac
        {
            get
            {
                return _QTDAmoBac;
            }
            set
            {
                SetPropertyValue("QTDAmoBac", ref _QTDAmoBac, value);
            }
        }

        private int _QTDAmoFsq;
        public int QTDAmoFsq
        {
            get
            {
                return _QTDAmoFsq;
            }
            set
            {
                SetPropertyValue("QTDAmoFsq", ref _QTDAmoFsq, value);
            }
        }
    }
}
