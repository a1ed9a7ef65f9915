/*
 * For ModeloEmail detail views, once the editors' controls exist, copies the object's Tags text
 * into the static text item with id "Tags". The text shown there therefore comes from the object
 * each time the controls are built, not from the view model.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;

namespace BeltaTia.Module
{
    public class VC_ModeloEmail_DetailView : ViewController
    {
        private System.ComponentModel.IContainer components;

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
            this.TargetObjectType = typeof(BeltaTia.Module.ModeloEmail);
            this.TargetViewType = DevExpress.ExpressApp.ViewType.DetailView;
            this.TypeOfView = typeof(DevExpress.ExpressApp.DetailView);
        }

        public VC_ModeloEmail_DetailView()
        {
            InitializeComponent();
            RegisterActions(components);
            // The handler is attached to ViewControlsCreated because a StaticText item only has a
            // control to show text after controls are created.
            ViewControlsCreated += new EventHandler(VC_ModeloEmail_DetailView_ControlsCreated);
        }

        private void VC_ModeloEmail_DetailView_ControlsCreated(object sender, EventArgs e) {
            DetailView dv = (DetailView)View;
            // FindItem gives null when no item has that id. The "as" cast also gives null for an
            // item of another kind, and in both cases nothing is written.
            StaticText sttMain = dv.FindItem("Tags") as StaticText;
            
            if (sttMain != null) {
                sttMain.Text = (View.CurrentObject as ModeloEmail).Tags;
            }
        }
    }
}
