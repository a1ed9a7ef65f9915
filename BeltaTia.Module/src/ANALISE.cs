/*
 * Stores an analysis as a decimal code and a description, with the code as the key and hidden from
 * views. When an analysis is saved without a code, OnSaving assigns the next one above the current
 * maximum.
 */
using System;
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Data.Filtering;

namespace BeltaTia.Module {

    [OptimisticLocking(false), DeferredDeletion(false)]
    public class ANALISE : XPCustomObject {
        public ANALISE(Session session) : base(session) {
        }
        private decimal _CODANALI;
        [Browsable(false), KeyAttribute]
        public decimal CODANALI {
            get {
                return _CODANALI;
            }
            set {
                SetPropertyValue("CODANALI", ref _CODANALI, value);
            }
        }
        private string _DESCANALI;
        public string DESCANALI {
            get {
                return _DESCANALI;
            }
            set {
                SetPropertyValue<string>("DESCANALI", ref _DESCANALI, value);
            }
        }

        protected override void OnSaving() {
            base.OnSaving();
            // A zero code means no key has been set yet. The code becomes Max(CODANALI) over the
            // ANALISE rows plus one, so a maximum of 41 gives 42. If the evaluation yields null,
            // Convert.ToInt32 turns it into 0, which gives 1.
            if (CODANALI == 0) {
                int valor = Convert.ToInt32(Session.Evaluate<ANALISE>(CriteriaOperator.Parse("Max(CODANALI)"), null));
                CODANALI = (valor) + 1;
            }
            
        }
    }

}
