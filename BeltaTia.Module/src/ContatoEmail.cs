/*
 * Stores one email address of a contact, along with its TipoEmail, as the many side of the
 * ContatoEmail-Contato association. With optimistic locking and deferred deletion turned off,
 * saves are not checked against a version column and deletes remove the row at once.
 */
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module {
    [OptimisticLocking(false), DefaultProperty("Email"), DeferredDeletion(false)]
    public class ContatoEmail : XPCustomObject, ICadastroUnimaster {
        public ContatoEmail(Session session) : base(session) {
        }

        private int _CodContatoEmail;
        [Browsable(false), Key(true)]
        public int CodContatoEmail {
            get {
                return _CodContatoEmail;
            }
            set {
                SetPropertyValue("CodContatoEmail", ref _CodContatoEmail, value);
            }
        }

        private Contato _CodContato;
        /// <summary>
        /// Hidden from views; adding this object to the contact's side of the association fills
        /// this reference.
        /// </summary>
        [Association("ContatoEmail-Contato"), Browsable(false)]
        public Contato CodContato {
            get {
                return _CodContato;
            }
            set {
                SetPropertyValue<Contato>("CodContato", ref _CodContato, value);
            }
        }

        private TipoEmail _Tipo;
        public TipoEmail Tipo {
            get {
                return _Tipo;
            }
            set {
                SetPropertyValue<TipoEmail>("Tipo", ref _Tipo, value);
            }
        }

        private string _Email;
        /// <summary>
        /// On save the address must be: letters, digits, dots, underscores, percent signs or
        /// hyphens; then an at sign; then letters, digits, dots or hyphens; then a final dot
        /// followed by at least two letters. A final part of one letter fails with the message
        /// Email inválido.
        /// </summary>
        [RuleRegularExpression("", DefaultContexts.Save, @"^[A-z0-9._%-]+@[A-z0-9.-]+\.[A-z]{2,}$", CustomMessageTemplate = "Email inválido")]
        public string Email {
            get {
                return _Email;
            }
            set {
                SetPropertyValue<string>("Email", ref _Email, value);
            }
        }
    }
}
