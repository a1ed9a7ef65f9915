/*
 * Declares the Windows Forms module. The constructor fills RequiredModuleTypes with the shared
 * BeltaTiaModule and the platform modules for tree lists, reports, scheduler, HTML editing, file
 * attachments, pivot charts and view variants, so the framework loads them first. It adds no
 * database updaters and no setup steps beyond those of the base class.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Win.SystemModule;
using DevExpress.ExpressApp.TreeListEditors.Win;
using DevExpress.ExpressApp.Reports.Win;
using DevExpress.ExpressApp.Scheduler.Win;
using DevExpress.ExpressApp.HtmlPropertyEditor.Win;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.FileAttachments.Win;
using DevExpress.ExpressApp.PivotChart.Win;
using DevExpress.ExpressApp.ViewVariantsModule;
using DevExpress.ExpressApp.Updating;
namespace BeltaTia.Module.Win {
    /// <summary>
    /// Windows Forms half of the application; it loads only after the shared BeltaTiaModule and the
    /// platform modules listed in InitializeComponent.
    /// </summary>
    [ToolboxItemFilter("Xaf.Platform.Win")]
    public sealed class BeltaTiaWindowsFormsModule : ModuleBase {
        private System.ComponentModel.IContainer components;
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            this.RequiredModuleTypes.Add(typeof(BeltaTia.Module.BeltaTiaModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Win.SystemModule.SystemWindowsFormsModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.TreeListEditors.Win.TreeListEditorsWindowsFormsModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Reports.Win.ReportsWindowsFormsModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Scheduler.Win.SchedulerWindowsFormsModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.HtmlPropertyEditor.Win.HtmlPropertyEditorWindowsFormsModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.FileAttachments.Win.FileAttachmentsWindowsFormsModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.PivotChart.Win.PivotChartWindowsFormsModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ViewVariantsModule.ViewVariantsModule));
        }
        public BeltaTiaWindowsFormsModule() {
            InitializeComponent();
        }
        /// <summary>
        /// Returns the framework's empty updater set, so this module adds no database update steps
        /// for any stored version, whatever versionFromDB holds.
        /// </summary>
        public override IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) {
            return ModuleUpdater.EmptyModuleUpdaters;
        }
        public override void Setup(XafApplication application) {
            base.Setup(application);
        }
    }
}
