/*
 * Maps a persistent record with a decimal key and a description. Deferred deletion and optimistic
 * locking are switched off, so a delete removes the row outright and a save does not check a lock
 * field.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo.DB;
using System.ComponentModel;

namespace BeltaTia.Module
{
    [DeferredDeletion(false), OptimisticLocking(false)]
    public class NivelOrganog : XPCustomObject
    {

        public NivelOrganog(Session session) : base(session) { }
        private decimal _CODNIVELORGANOG;
        [Key, Browsable(false)]
        public decimal CODNIVELORGANOG
        {
            get { return _CODNIVELORGANOG; }
            set { SetPropertyValue("CODNIVELORGANOG", ref _CODNIVELORGANOG, value); }
        }
        private string _DESCNIVELORGANOG;

        public string DESCNIVELORGANOG
        {
            get { return _DESCNIVELORGANOG; }
            set { SetPropertyValue<string>("DESCNIVELORGANOG", ref _DESCNIVELORGANOG, value); }
        }
    }
}
