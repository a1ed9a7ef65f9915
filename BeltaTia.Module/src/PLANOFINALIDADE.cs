using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.ComponentModel;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;

namespace BeltaTia.Module
{
    /// <summary>
    /// Read-only list: new, delete, edit and switch-to-edit actions are hidden.
    /// </summary>
    [DefaultProperty("DESCPLANOFINALI")]
    [OptimisticLocking(false)]
    [DeferredDeletion(false)]
    [Appearance("appearPLANOFINALIDADE_ReadOnlyIntegracao", AppearanceItemType = "Action", TargetItems = "New, Delete, Edit, SwitchToEditMode", Visibility = ViewItemVisibility.Hide)]
    public class PLANOFINALIDADE : XPCustomObject
    {
        public PLANOFINALIDADE(Session session) : base(session) { }

        int _CODPLANOFINALI;

        [Key(true)]
        [Browsable(false)]
        public int CODPLANOFINALI
        {
            get { return _CODPLANOFINALI; }
            set { SetPropertyValue("CODPLANOFINALI", ref _CODPLANOFINALI, value); }
        }

        string _DESCPLANOFINALI;

        public string DESCPLANOFINALI
        {
            get { return _DESCPLANOFINALI; }
            set { SetPropertyValue<string>("DESCPLANOFINALI", ref _DESCPLANOFINALI, value); }
        }
    }
}
