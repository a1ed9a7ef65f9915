/*
 * Controls whether the Valor and ValorTotal items are visible in the Proposta detail view: they
 * are shown in View mode and hidden in Edit mode. On activation it subscribes to the frame's
 * AppearanceController AppearanceApplied event, and on deactivation it unsubscribes. Because the
 * handler runs after an appearance is applied, its visibility setting replaces the one the
 * appearance rules chose for those two items.
 */
using System;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Xpo;
using BeltaTia.Module;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.Xpo.Metadata;

namespace BeltaTia.Module
{
    public class VC_Proposta_DetailView : DevExpress.ExpressApp.ViewController
    {
        private System.ComponentModel.IContainer components;
        AppearanceController appearanceController;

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

        public VC_Proposta_DetailView()
        {
            InitializeComponent();
            this.RegisterActions(components);
            this.TargetViewId = "Proposta_DetailView";
        }
        protected override void OnActivated()
        {
            base.OnActivated();
            // The controller may be absent from the frame, so the subscription is guarded by a
            // null check.
            appearanceController = Frame.GetController<AppearanceController>();
            if (appearanceController != null)
            {
                appearanceController.AppearanceApplied +=
                  new EventHandler<ApplyAppearanceEventArgs>(
                  appearanceController_AppearanceApplied);
            }
        }
        void appearanceController_AppearanceApplied(object sender, ApplyAppearanceEventArgs e)
        {
            if (e.ItemName == "Valor" || e.ItemName == "ValorTotal")
            {
                if (e.ContextObjects.Length > 0)
                {
                    // Acts only when the object the appearance was applied to is selected in this
                    // view, which for a detail view is the current object.
                    if (this.View.SelectedObjects.Contains(e.ContextObjects[0]))
                    {
                        IAppearanceVisibility vAppearanceVisibility = e.Item as IAppearanceVisibility;
                        if (vAppearanceVisibility != null)
                        {
                            // ViewEditMode.View maps to Show, and any other mode, such as Edit,
                            // maps to Hide.
                            vAppearanceVisibility.Visibility = ((DetailView)this.View).ViewEditMode == DevExpress.ExpressApp.Editors.ViewEditMode.View ? DevExpress.ExpressApp.Editors.ViewItemVisibility.Show : DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide;
                        }
                    }
                }
            }
        }
        protected override void OnDeactivated()
        {
            if (appearanceController != null)
            {
                // Removing the handler here keeps it from running after deactivation and from
                // being added twice on the next activation. A new delegate with the same target
                // and method still matches the old one.
                appearanceController.AppearanceApplied -=
                  new EventHandler<ApplyAppearanceEventArgs>(
                  appearanceController_AppearanceApplied);
            }

            base.OnDeactivated();
        }
    }
}
