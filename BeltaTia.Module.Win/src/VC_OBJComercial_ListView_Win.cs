/*
 * Turns on incremental search in OBJComercial list views that use a tree-list editor. Views with
 * any other editor are left unchanged.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.TreeListEditors.Win;

namespace BeltaTia.Module.Win {
    public class VC_OBJComercial_ListView_Win : ViewController
    {
        public VC_OBJComercial_ListView_Win()
        {
            InitializeComponent();
            RegisterActions(components);
            this.TargetObjectType = typeof(BeltaTia.Module.OBJComercial);
            TargetViewType = ViewType.ListView;
        }
        private IContainer components;

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
        }

        #endregion

        protected override void OnViewControlsCreated() {
            // This runs after the view's controls exist, because the TreeList control is needed
            // here.
            base.OnViewControlsCreated();
            // The cast to ListView is safe only because TargetViewType restricts this controller
            // to list views.
            TreeListEditor editor = (this.View as DevExpress.ExpressApp.ListView).Editor as TreeListEditor;
            if (editor != null) {
                editor.TreeList.OptionsBehavior.AllowIncrementalSearch = true;
            }
        }
    }
}
