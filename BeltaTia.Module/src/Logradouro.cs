/*
 * Persistent XPO record whose integer key comes from a named sequence. LograCompleto builds one
 * display string from optional type, title and preposition lookups followed by DescLogra.
 */
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.DB;

namespace BeltaTia.Module
{
    /// <summary>
    /// With optimistic locking off, no lock column is used. With deferred deletion off, deleting
    /// removes the row instead of marking it.
    /// </summary>
    [OptimisticLocking(false)]
    [DeferredDeletion(false)]
    public class Logradouro : XPCustomObject
    {
        public Logradouro(Session session) : base(session) { }


        int codLogra;
        [Key(true)]
        [System.ComponentModel.Browsable(false)]
        public int CodLogra
        {
            get 
            {
                // Zero means the key is unassigned. The first read takes the next value of the
                // "LOGRADOURO" sequence through XpoSequencer and keeps it, so simply reading the
                // key assigns it.
                if (codLogra == 0)
                {
                    codLogra = UserFriendlyID.XpoSequencer.GetNextValue(Session.DataLayer, "LOGRADOURO");
                }
                return codLogra; 
            }
            set
            {
                SetPropertyValue("CodLogra", ref codLogra, value);
            }
        }

        string descLogra;
        [Size(75)]
        public string DescLogra
        {
            get { return descLogra; }
            set { SetPropertyValue<string>("DescLogra", ref descLogra, value); }
        }

        TitLogra codTitLogra;
        public TitLogra CodTitLogra
        {
            get { return codTitLogra; }
            set { SetPropertyValue<TitLogra>("CodTitLogra", ref codTitLogra, value); }
        }

        TpoLogra codTpoLogra;
        public TpoLogra CodTpoLogra
        {
            get { return codTpoLogra; }
            set { SetPropertyValue<TpoLogra>("CodTpoLogra", ref codTpoLogra, value); }
        }

        Preposicao codPrep;
        public Preposicao CodPrep
        {
            get { return codPrep; }
            set { SetPropertyValue<Preposicao>("CodPrep", ref codPrep, value); }
        }

        public string LograCompleto
        {
            get
            {
                // Each missing part is skipped along with its trailing space. For example, type
                // "R", no title, preposition "de" and name "Flores" give "R de Flores".
                string endCompl = ( CodTpoLogra == null ? "" :
                        CodTpoLogra.AbrevTpoLogra + " ");
                endCompl += ( CodTitLogra == null ? "" :
                        CodTitLogra.AbrevTitLogra + " ");
                endCompl += ( CodPrep == null ? "" :
                        CodPrep.DescPrep + " ");
                endCompl += DescLogra;
                


                return endCompl;
            }
        }


    }
}
