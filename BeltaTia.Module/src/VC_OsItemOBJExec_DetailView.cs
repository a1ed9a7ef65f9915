/*
 * In OsItemOBJExec detail views, hooks the frame's AppearanceController and clears the background
 * color on every appearance it applies. Conditional-appearance rules can still change other
 * properties, such as font color or visibility, but never the background. Subscription happens on
 * activation and is undone on deactivation, using the controller reference kept in a field.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ConditionalAppearance;

namespace BeltaTia.Module
{
    public class VC_OsItemOBJExec_DetailView : ViewController
    {
        private System.ComponentModel.IContainer components;
        /// <summary>
        /// Kept so OnDeactivated can detach from the same AppearanceController it attached to.
        /// </summary>
        private AppearanceController ap;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        public VC_OsItemOBJExec_DetailView()
        {
            InitializeComponent();
            RegisterActions(components);
            this.TargetObjectType = typeof(BeltaTia.Module.OsItemOBJExec);
            this.TargetViewType = DevExpress.ExpressApp.ViewType.DetailView;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            ap = Frame.GetController<AppearanceController>();
            if (ap != null) {
                ap.CustomApplyAppearance += new EventHandler<ApplyAppearanceEventArgs>(ap_CustomApplyAppearance);
            }
        }

        protected override void OnDeactivated()
        {
            if (ap != null) {
                // A new delegate for the same method and target compares equal to the one added,
                // so this removal works.
                ap.CustomApplyAppearance -= new EventHandler<ApplyAppearanceEventArgs>(ap_CustomApplyAppearance);
            }
            base.OnDeactivated();
        }

        private void ap_CustomApplyAppearance(object sender, ApplyAppearanceEventArgs e)
        {
            // A null BackColor means no background color from any rule reaches the view's items.
            e.AppearanceObject.BackColor = null;
        }
    }
}
