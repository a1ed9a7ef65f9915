/*
 * Non-persistent object shown in a popup view, carrying a single integer MigracaoContext. Its
 * appearance rule hides the DialogOK and DialogCancel actions, so the popup shows no standard
 * OK/Cancel buttons.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.DC;
using TalnerenLib;

using DevExpress.ExpressApp.ConditionalAppearance;

namespace BeltaTia.Module
{
    [NonPersistent]
    [Appearance("caHidePopupactions", AppearanceItemType = "Action", TargetItems = "DialogOK, DialogCancel", Visibility = ViewItemVisibility.Hide)]
    public class UIMigracao
    {
        /// <summary>
        /// Plain auto-property: it is not persisted and raises no change notification.
        /// </summary>
        public int MigracaoContext { get; set; }
        public UIMigracao()
        {
             
        }
    }
}
