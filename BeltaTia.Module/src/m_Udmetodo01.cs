/*
 * Maps a lookup record made of an integer code and a name of up to 250 characters. An appearance
 * rule hides the New, Edit, Delete and SwitchToEditMode actions, so its views only display records
 * that already exist.
 */
using System;
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using System.Reflection;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.DC;
using TalnerenLib;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.Helpers;


namespace BeltaTia.Module
{
    [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caHideNew", AppearanceItemType = "Action", TargetItems = "New, Edit, Delete, SwitchToEditMode", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide)]
    [System.ComponentModel.DefaultProperty("NmLimite")]

	public class m_Udmetodo01 : XPLiteObject
    {
        public m_Udmetodo01(Session session) : base(session) { }

        
        private int _CdUDMetodo01;
        /// <summary>
        /// With Key(false), XPO does not generate the code, so the value must be assigned before
        /// the record is saved. The key is also hidden from views.
        /// </summary>
        [Browsable(false), Key(false)]
        public int CdUDMetodo01
        {
            get
            {
                return _CdUDMetodo01;
            }
            set
            {
                SetPropertyValue("CdUDMetodo01", ref _CdUDMetodo01, value);
            }
        }

        private string _NmUDMetodo01;
        [Size(250)]
        public string NmUDMetodo01
        {
            get
            {
                return _NmUDMetodo01;
            }
            set
            {
                SetPropertyValue("NmUDMetodo01", ref _NmUDMetodo01, value);
            }
        }       
    }
}
