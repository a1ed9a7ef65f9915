/*
 * Defines a payment method by a generated key and a description; DefaultProperty makes that
 * description the text shown for the object in lookups and captions.
 */
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module {
    [DefaultClassOptions, OptimisticLocking(false), DeferredDeletion(false), DefaultProperty("DescFormaPagamento")]
    public class FormaPagamento : XPCustomObject {
        public FormaPagamento(Session session)
            : base(session) {
        }
        private int _CodFormaPagamento;
        [Browsable(false), Key(true)]
        public int CodFormaPagamento {
            get {
                return _CodFormaPagamento;
            }
            set {
                SetPropertyValue("CodFormaPagamento", ref _CodFormaPagamento, value);
            }
        }
        private string _DescFormaPagamento;
        /// <summary>
        /// RuleRequiredField in the Save context blocks saving while the description is empty, and
        /// Size(255) sets the column length to 255 characters.
        /// </summary>
        [RuleRequiredField("", DefaultContexts.Save), Size(255)]
        public string DescFormaPagamento {
            get {
                return _DescFormaPagamento;
            }
            set {
                SetPropertyValue<string>("DescFormaPagamento", ref _DescFormaPagamento, value);
            }
        }

    }

}
