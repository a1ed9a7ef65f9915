/*
 * Maps a table whose primary key is the pair PONTO and CODEQPCOL. The key struct holds both
 * columns and defines value equality. The entity stores the struct as one persistent key field and
 * exposes each part through a non-persistent property that reads and writes the struct.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Xpo;


using DevExpress.ExpressApp.DC;

using DevExpress.Xpo.DB;


using DevExpress.ExpressApp.DC.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.Base;

namespace BeltaTia.Module
{
    public struct PontoEqpCol_Key
    {
        [Persistent("PONTO")]
        public decimal PONTO { get; set; }

        [Persistent("CODEQPCOL")]
        public int CODEQPCOL { get; set; }

        public static bool operator ==(PontoEqpCol_Key c1, PontoEqpCol_Key c2)
        {
            return c1.PONTO == c2.PONTO && c1.CODEQPCOL == c2.CODEQPCOL;
        }
        public static bool operator !=(PontoEqpCol_Key c1, PontoEqpCol_Key c2)
        {
            return c1.PONTO != c2.PONTO || c1.CODEQPCOL != c2.CODEQPCOL;
        }
        public override bool Equals(object obj)
        {
            if ((obj == null) || !(obj is PontoEqpCol_Key))
            {
                return false;
            }
            PontoEqpCol_Key temp = (PontoEqpCol_Key)obj;
            // Equals defers to ==, so two keys match only when both PONTO and CODEQPCOL are equal.
            return this == temp;
        }
        public override int GetHashCode()
        {
            // Hashes the sum of both parts, so (10, 3) and (12, 1) both give 13; equal keys always
            // share a hash, and == settles which keys actually match.
            return (PONTO + CODEQPCOL).GetHashCode();
        }
    }
    [Browsable(false),
    DeferredDeletion(false),
    OptimisticLocking(false)]
    public class PontoEqpCol : XPCustomObject
    {
        [Browsable(false),
        Persistent,
        Key(false)]
        private PontoEqpCol_Key _XPOPK;

        public PontoEqpCol(Session session) : base(session) { }

        public PontoEqpCol_Key XPOPK { get { return _XPOPK; } set { _XPOPK = value; } }

        /// <summary>
        /// The setter writes into the struct field itself, so changing either part changes the
        /// stored key.
        /// </summary>
        [NonPersistent]
        public decimal PONTO { get { return _XPOPK.PONTO; } set { _XPOPK.PONTO = value; } }

        [NonPersistent]
        public int CODEQPCOL { get { return _XPOPK.CODEQPCOL; } set { _XPOPK.CODEQPCOL = value; } }
    }
}
