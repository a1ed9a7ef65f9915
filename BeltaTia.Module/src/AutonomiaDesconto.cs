/*
 * Records, for one user, the largest discount that user may grant, held in DescontoMaximo.
 * DefaultClassOptions offers the class in the application's navigation.
 */
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Data.Filtering;

namespace BeltaTia.Module {
    [DefaultClassOptions, OptimisticLocking(false), DeferredDeletion(false)]
    public class AutonomiaDesconto : XPCustomObject {
        public AutonomiaDesconto(Session session)
            : base(session) {
        }
        /// <summary>
        /// Key(true) lets XPO generate this integer key when the object is first saved.
        /// </summary>
        private int _CodAutonomiaDesconto;
        [Browsable(false), Key(true)]
        public int CodAutonomiaDesconto {
            get {
                return _CodAutonomiaDesconto;
            }
            set {
                SetPropertyValue("CodAutonomiaDesconto", ref _CodAutonomiaDesconto, value);
            }
        }
        private Usuario _Usuario;
        /// <summary>
        /// The unique index IDX_AUTONOMIADESCONTO_USUARIO lets the database hold at most one row
        /// per user, so inserting a second row for the same user is rejected.
        /// </summary>
        [Indexed(Unique = true, Name="IDX_AUTONOMIADESCONTO_USUARIO")]
        public Usuario Usuario {
            get {
                return _Usuario;
            }
            set {
                SetPropertyValue<Usuario>("Usuario", ref _Usuario, value);
            }
        }

        private decimal _DescontoMaximo;
        public decimal DescontoMaximo {
            get {
                return _DescontoMaximo;
            }
            set {
                SetPropertyValue("DescontoMaximo", ref _DescontoMaximo, value);
            }
        }
    }
}
