/*
 * Maps a lookup entity keyed by the decimal CODORG and displayed by its DESCORG text. An
 * appearance rule hides the New, Edit, Delete and SwitchToEditMode actions, so users can only view
 * its rows.
 */
using System;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using System.ComponentModel;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;

namespace BeltaTia.Module
{
    /// <summary>
    /// With deferred deletion and optimistic locking turned off, a delete removes the row at once
    /// and no lock-field column is expected in the table.
    /// </summary>
    [
    DefaultProperty("DESCORG"),
    DeferredDeletion(false),
    OptimisticLocking(false),
    Appearance("caHideNew", TargetItems = "New, Edit, Delete, SwitchToEditMode", AppearanceItemType = "Action", Visibility = ViewItemVisibility.Hide)
    ]
    public class ORGREGULA : XPCustomObject
    {
        private decimal _CODORG;
        private string _DESCORG;
        private decimal _CONSORGATIVO;
        private string _ABREVORG;

        public ORGREGULA(Session session) : base(session) { }

        /// <summary>
        /// Key without auto-generation, so CODORG must come from existing data; it is also hidden
        /// from the UI.
        /// </summary>
        [Browsable(false),
        Key]
        public decimal CODORG
        {
            get { return _CODORG; }
            set {
                SetPropertyValue("CODORG", ref _CODORG, value);
            }
        }

        public string DESCORG
        {
            get { return _DESCORG; }
            set { SetPropertyValue<string>("DESCORG", ref _DESCORG, value); }
        }

        [Browsable(false)]        
        public decimal CONSORGATIVO
        {
            get { return _CONSORGATIVO; }
            set { SetPropertyValue<decimal>("CONSORGATIVO", ref _CONSORGATIVO, value); }
        }

        /// <summary>
        /// Size(30) caps the mapped column length at 30 characters.
        /// </summary>
        [Size(30)]
        public string ABREVORG
        {
            get { return _ABREVORG; }
            set { SetPropertyValue<string>("ABREVORG", ref _ABREVORG, value); }
        }

    }
}
