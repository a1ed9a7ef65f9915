/*
 * Enables the framework's New action in OBJComercial list views only while no row is current or
 * the current row is an OBJComercialPasta. The check runs once when the controller activates and
 * again on every change of the current object. When the controller deactivates, it detaches that
 * handler and withdraws its own entry from the New action's enabled list. This leaves the New
 * action's state to the other controllers' entries.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Strategy;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;

namespace BeltaTia.Module {
    public class VC_OBJComercial_ListView : ViewController{
        private IContainer components;

        protected override void Dispose(bool disposing) {
            if (disposing && (this.components != null)) {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }
        public VC_OBJComercial_ListView() {
            InitializeComponent();
            RegisterActions(components);
            TargetObjectType = typeof(OBJComercial);
            TargetViewType = ViewType.ListView;
        }

        protected override void OnActivated() {
            base.OnActivated(); 
            HabilitaNewSomenteParaPasta();
            View.CurrentObjectChanged += View_CurrentObjectChanged; 
        }

        protected override void OnDeactivated() {
            View.CurrentObjectChanged -= View_CurrentObjectChanged;
            if (this.Frame.GetController<NewObjectViewController>() != null){
                SingleChoiceAction NewObjectAction = this.Frame.GetController<NewObjectViewController>().NewObjectAction;
                // Removing the entry keyed by this controller's name is what re-enables New in
                // other views; without it the last false vote would stay on the shared action.
                NewObjectAction.Enabled.RemoveItem(this.Name);
            }
            base.OnDeactivated();
        }

        void View_CurrentObjectChanged(object sender, EventArgs e) {
            HabilitaNewSomenteParaPasta();
        }


        private void HabilitaNewSomenteParaPasta(){
            Type TipoCurrentObject = null;
            if (this.View.CurrentObject != null){
                TipoCurrentObject = this.View.CurrentObject.GetType();
            }
            // Uses an exact type comparison, so a subclass of OBJComercialPasta counts as not
            // allowed. For example, a current OBJComercialPasta gives true, a plain OBJComercial
            // gives false, and no current row gives true.
            Boolean EnableNew = (TipoCurrentObject == null) || (TipoCurrentObject == typeof(OBJComercialPasta));
            SingleChoiceAction NewObjectAction = this.Frame.GetController<NewObjectViewController>().NewObjectAction;
            // Enabled is a keyed list: New is enabled only when every key in it is true, so this
            // sets just this controller's vote.
            NewObjectAction.Enabled[this.Name] = EnableNew;
        }
    }

}
