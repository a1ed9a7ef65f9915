/*
 * Maps each m_Udmetodo01 to a METODO, with a unique index allowing at most one row per
 * m_Udmetodo01. New and Delete actions are hidden and CdUDMetodo01 is read-only in the UI, leaving
 * CODMET as the editable field.
 */
using System;
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.Persistent.Base;

namespace BeltaTia.Module
{
    [AppearanceAttribute("caHideActions", AppearanceItemType = "Action", TargetItems = "New, Delete", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
    [DefaultProperty("CdUDMetodo01")]
    public class m_RelMetodoUdmetodo01 : DevExpress.Xpo.XPLiteObject
    {

        int _CodRelMetodoUdmetodo01;
        /// <summary>
        /// Key(false) means XPO does not generate this key, unlike m_RelLimite, so the value must
        /// be assigned before saving.
        /// </summary>
        [Key(false), Browsable(false)]
        public int CodRelMetodoUdmetodo01
        {
            get { return _CodRelMetodoUdmetodo01; }
            set { SetPropertyValue<int>("CodRelMetodoUdmetodo01", ref _CodRelMetodoUdmetodo01, value); }
        }

        public m_RelMetodoUdmetodo01(Session session) : base(session) { }
        m_Udmetodo01 _CdUDMetodo01;
        /// <summary>
        /// UK_M_RELMETODOUDMETODO01_CDUD makes a second row for the same m_Udmetodo01 fail on save,
        /// and the UI editor for it is disabled.
        /// </summary>
        [AppearanceAttribute("ca_CdUDMetodo01", Enabled = false)]
        [Indexed(Unique = true, Name = "UK_M_RELMETODOUDMETODO01_CDUD")]
        public m_Udmetodo01 CdUDMetodo01
        {
            get { return _CdUDMetodo01; }
            set { SetPropertyValue<m_Udmetodo01>("CdUDMetodo01", ref _CdUDMetodo01, value); }
        }
        METODO _CODMET;
        public METODO CODMET
        {
            get { return _CODMET; }
            set { SetPropertyValue<METODO>("CODMET", ref _CODMET, value); }
        }
    } // Fecha a classe
}
