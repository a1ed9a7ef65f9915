/*
 * Keeps a distribution component as a generated integer key and a description that must be unique.
 * While the custom criteria function EhIntegracaoUnilims evaluates true, the Appearance rule hides
 * the New, Delete, Edit and SwitchToEditMode actions in this class's views, so users cannot
 * create, delete or edit these records through those actions.
 */
using System;
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.ConditionalAppearance;

namespace BeltaTia.Module {
    [OptimisticLocking(false), DefaultProperty("DESCCOMPDIST"), DeferredDeletion(false)]
    [Appearance("caCOMPDIST_ReadOnlyIntegracao", AppearanceItemType = "Action", 
                TargetItems = "New, Delete, Edit, SwitchToEditMode", 
                Visibility = ViewItemVisibility.Hide, 
                Criteria = "Custom('EhIntegracaoUnilims')")]
    public class COMPDIST : XPCustomObject {
        public COMPDIST(Session session) : base(session) {
        }
        private int _CODCOMPDIST;
        [Browsable(false), Key(true), SelectMax()]
        public int CODCOMPDIST {
            get {
                return _CODCOMPDIST;
            }
            set {
                SetPropertyValue("CODCOMPDIST", ref _CODCOMPDIST, value);
            }
        }
        private string _DESCCOMPDIST;
        /// <summary>
        /// RuleUniqueValue in the Save context blocks saving when another COMPDIST already has the
        /// same description.
        /// </summary>
        [RuleUniqueValue(DefaultContexts.Save)]
        public string DESCCOMPDIST {
            get {
                return _DESCCOMPDIST;
            }
            set {
                SetPropertyValue<string>("DESCCOMPDIST", ref _DESCCOMPDIST, value);
            }
        }
    }

}
