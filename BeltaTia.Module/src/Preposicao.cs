/*
 * Persistent lookup of prepositions with a hidden integer key and a description. The
 * non-persistent Identificacao wraps the description for display; for example, DescPrep "de" gives
 * "Preposição(de)". A null description gives "Preposição()", because string concatenation treats
 * null as empty.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using System.ComponentModel;

namespace BeltaTia.Module
{
    [DeferredDeletion(false), OptimisticLocking(false)]
    public class Preposicao : XPCustomObject
    {
        int codPrep;
        string descPrep;

        [Browsable(false), Key(true), SelectMax()]        
        public int CodPrep
        {
          get
          {
            return codPrep;
          }
          set
          {
              SetPropertyValue("CodPrep", ref codPrep, value);
          }
        
        }
        public string DescPrep
        {
          get
          {
              return descPrep;
          }
          set
          {
              SetPropertyValue<string>("DescPrep", ref descPrep, value);
          }
        
        }
	
        [NonPersistent, Browsable(false)]
        public string Identificacao
        {
            get { return "Preposição("+ this.DescPrep + ")"; }
        }

        public Preposicao(Session session) : base(session) { }

    }
}
