/*
 * Stores one mask text per Estado. It is an XPLiteObject, so it has no optimistic locking field
 * and no deferred deletion: a delete removes the row directly.
 */
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module {
    [DefaultClassOptions]
    public class MascaraIE : XPLiteObject {
        public MascaraIE() {
        }
        public MascaraIE(Session session) : base(session) {
        }
        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        private int _CodMascaraIE;
        [Key(true), Browsable(false)]
        public int CodMascaraIE {
            get {
                return _CodMascaraIE;
            }
            set {
                SetPropertyValue("CodMascaraIE", ref _CodMascaraIE, value);
            }
        }
        private Estado _CodEstado;
        /// <summary>
        /// RuleRequiredField blocks saving without a state. The unique index UK_MASCARAIE_CODESTADO
        /// lets the database hold at most one mask per state, so a second mask for a state that
        /// already has one is rejected.
        /// </summary>
        [RuleRequiredField]
        [Indexed(Unique = true, Name = "UK_MASCARAIE_CODESTADO")]
        public Estado CodEstado {
            get {
                return _CodEstado;
            }
            set {
                SetPropertyValue<Estado>("CodEstado", ref _CodEstado, value);
            }
        }
        private string _TextoMascaraIE;
        public string TextoMascaraIE {
            get {
                return _TextoMascaraIE;
            }
            set {
                SetPropertyValue<string>("TextoMascaraIE", ref _TextoMascaraIE, value);
            }
        }
    }
}
