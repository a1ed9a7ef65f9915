/*
 * Persistent XPO record with a generated integer key, an abbreviation and a description, plus a
 * non-persistent Identificacao label built from the description.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;

namespace BeltaTia.Module
{
    [OptimisticLocking(false)]
    [DeferredDeletion(false)]
    public class Pais : XPCustomObject
    {
        public Pais(Session session) : base(session) { }

        int codPais;
        /// <summary>
        /// Key(true) has XPO generate the key on insert. Browsable(false) keeps the key out of
        /// generated views.
        /// </summary>
        [Key(true)]
        [System.ComponentModel.Browsable(false)]
        public int CodPais
        {
            get
            {
                return codPais;
            }
            set
            {
                SetPropertyValue("CodPais", ref codPais, value);
            }
        }

        string abrevPais;
        public string AbrevPais
        {
            get
            {
                return this.abrevPais;
            }
            set
            {
                SetPropertyValue<string>("AbrevPais", ref abrevPais, value);
            }
        }

        string descPais;
        public string DescPais
        {
            get { return this.descPais; }
            set
            {
                SetPropertyValue<string>("DescPais", ref descPais, value);
            }
        }

        [NonPersistent]  [System.ComponentModel.Browsable(false)]
     
        public string Identificacao
        {
            get
            {
                // For example, DescPais "Brasil" gives "Pais(Brasil)". A null description
                // concatenates as empty and gives "Pais()".
                return "Pais(" + DescPais + ")";
            }
        }
    }
}
