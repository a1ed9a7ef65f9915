/*
 * Maps each m_UltLimite to an ORGREGULA record, with a unique index allowing at most one row per
 * m_UltLimite. Appearance rules hide the New and Delete actions and disable the IdAuxLimite
 * editor, leaving CodOrg as the editable field on existing rows.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.Persistent.Base;

namespace BeltaTia.Module
{
    /// <summary>
    /// DefaultProperty makes IdAuxLimite the caption shown for a row in lookups and titles.
    /// </summary>
    [AppearanceAttribute("caHideActions", AppearanceItemType = "Action", TargetItems = "New, Delete", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
    [DefaultProperty("IdAuxLimite")]
    public class m_RelLimite : DevExpress.Xpo.XPLiteObject
    {

        int _CodRelLimite;
        /// <summary>
        /// Key(true) lets XPO generate the integer key, and Browsable(false) hides it from views.
        /// </summary>
        [Key(true), Browsable(false)]
        public int CodRelLimite
        {
            get { return _CodRelLimite; }
            set { SetPropertyValue<int>("CodRelLimite", ref _CodRelLimite, value); }
        }

        public m_RelLimite(Session session) : base(session) { }

        m_UltLimite _IdAuxLimite;
        /// <summary>
        /// The editor is disabled in the UI, and UK_M_RELLIMITE_IDAUXLIMITE rejects a second row
        /// for the same m_UltLimite on save.
        /// </summary>
        [AppearanceAttribute("ca_IdAuxLimite", Enabled = false)]
        [Indexed(Unique = true, Name = "UK_M_RELLIMITE_IDAUXLIMITE")]
        public m_UltLimite IdAuxLimite
        {
            get { return _IdAuxLimite; }
            set { SetPropertyValue<m_UltLimite>("IdAuxLimite", ref _IdAuxLimite, value); }
        }
        ORGREGULA _CodOrg;
        public ORGREGULA CodOrg
        {
            get { return _CodOrg; }
            set { SetPropertyValue<ORGREGULA>("CodOrg", ref _CodOrg, value); }
        }
    } // Fecha a classe
}
