/*
 * Holds a team as a generated integer key, hidden from views, plus a free-text description. With
 * optimistic locking and deferred deletion turned off, deleting a team removes its row at once.
 */
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Data.Filtering;

namespace BeltaTia.Module {
    [OptimisticLocking(false), DeferredDeletion(false)]
    public class Equipe : XPCustomObject {
        public Equipe(Session session)
            : base(session) {
        }
        private int _CODEQUIPE;
        [Browsable(false), Key(true)]
        public int CODEQUIPE {
            get {
                return _CODEQUIPE;
            }
            set {
                SetPropertyValue("CODEQUIPE", ref _CODEQUIPE, value);
            }
        }
        private string _DESCEQUIPE;
        public string DESCEQUIPE {
            get {
                return _DESCEQUIPE;
            }
            set {
                SetPropertyValue<string>("DESCEQUIPE", ref _DESCEQUIPE, value);
            }
        }
    }

}
