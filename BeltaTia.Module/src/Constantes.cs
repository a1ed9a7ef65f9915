/*
 * Read-only lookup table of grouped constants, where each row has a numeric code, a group number,
 * a description and an abbreviation. The appearance rule hides the New, Delete, Edit and
 * SwitchToEditMode actions, so users can only browse and pick rows.
 */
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
    /// Deletes remove rows at once instead of marking them, and saves skip the optimistic-lock
    /// version check.
    /// </summary>
    [DeferredDeletion(false)]
    [OptimisticLocking(false)]
    [Appearance("caConstantes_ReadOnly", AppearanceItemType = "Action", TargetItems = "New, Delete, Edit, SwitchToEditMode", Visibility = ViewItemVisibility.Hide)]
    [DefaultProperty("DescConst")]
    public class Constantes : XPCustomObject {
    
        public Constantes(Session session) : base(session) { }

        int _CodConst;

        [Key(true)]
        [Browsable(false)]
        public int CodConst
        {
            get { return _CodConst; }
            set { SetPropertyValue("CodConst", ref _CodConst, value); }
        }

        int _GruConsts;

        public int GruConsts
        {
            get { return _GruConsts; }
            set { SetPropertyValue("GruConsts", ref _GruConsts, value); }
        }

        string _DescConst;

        /// <summary>
        /// Display text of the object, through DefaultProperty.
        /// </summary>
        public string DescConst
        {
            get { return _DescConst; }
            set { SetPropertyValue<string>("DescConst", ref _DescConst, value); }
        }

        string _Abrev;

        public string Abrev
        {
            get { return _Abrev; }
            set { SetPropertyValue<string>("Abrev", ref _Abrev, value); }
        }
    }
}
