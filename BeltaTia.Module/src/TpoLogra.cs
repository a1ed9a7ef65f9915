/*
 * Persistent lookup of street types with a description limited to 30 characters and an
 * abbreviation limited to 10. The key is assigned lazily: reading CodTpoLogra while it is zero
 * fetches the next "TPOLOGRA" sequence value. Identificacao is a display label; for example, a
 * description of "Rua" gives "Tipo de Logradouro(Rua)".
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using System.Reflection;
using System.ComponentModel;
using DevExpress.ExpressApp.Model;

namespace BeltaTia.Module
{
    [DeferredDeletion(false), OptimisticLocking(false)]
    public class TpoLogra : XPCustomObject
    {
        int codTpoLogra;
        string descTpoLogra;
        string abrevTpoLogra;

        [Browsable(false), Key(true)]
        public int CodTpoLogra
        {
            get
            {
                // Any read while the key is zero triggers this, whether from code, a binding or
                // XPO at save time. The value goes straight into the field, bypassing
                // SetPropertyValue, so no change notification is raised.
                if (this.codTpoLogra == 0)
                {
                    this.codTpoLogra = UserFriendlyID.XpoSequencer.GetNextValue(Session.DataLayer, "TPOLOGRA");
                }
                return codTpoLogra;
            }
            set { SetPropertyValue("CodTpoLogra", ref codTpoLogra, value); }
        }
        
        [Size(30)]
        public string DescTpoLogra
        {
            get { return descTpoLogra; }
            set { SetPropertyValue<string>("DescTpoLogra", ref descTpoLogra, value); }
        }
	
        [Size(10)]	
        public string AbrevTpoLogra
        {
            get { return abrevTpoLogra; }
            set { SetPropertyValue<string>("AbrevTpoLogra", ref abrevTpoLogra, value); }
        }

        [NonPersistent, Browsable(false)]
        public string Identificacao
        {
            get { return "Tipo de Logradouro(" + this.DescTpoLogra + ")"; }
        }

        public TpoLogra(Session session) : base(session) { }

    }

}
