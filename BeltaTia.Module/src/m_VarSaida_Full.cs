using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.ConditionalAppearance;
namespace BeltaTia.Module
{
    /// <summary>
    /// Lists and lookups show NmVs as the record's display text.
    /// </summary>
    [DefaultProperty("NmVs")]
    [Appearance("caHideActions", TargetItems = "New, Edit, Delete, SwitchToEditMode", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide, AppearanceItemType = "Action")]
    public class m_VarSaida_Full : XPLiteObject
    {
        /// <summary>
        /// Key(true) makes the database generate CdVs, so new objects must not assign it.
        /// Browsable(false) keeps the surrogate key off the screen.
        /// </summary>
        private int _CdVs;
        [Key(true), Browsable(false)]
        public int CdVs
        {
            get { return _CdVs; }
            set { SetPropertyValue("CdVs", ref _CdVs, value); }
        }
        private string _NmVs;
        public string NmVs
        {
            get { return _NmVs; }
            set { SetPropertyValue("NmVs", ref _NmVs, value); }
        }


        public m_VarSaida_Full(Session session) : base(session) { }

    }
}
