/*
 * Puts the EventoPlanejamento_DetailView_Conflitos detail view into View mode whenever it is
 * activated, so its fields are shown read-only. TargetViewId limits the controller to that one
 * view.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.ExpressApp.SystemModule;

namespace BeltaTia.Module
{
    public partial class VC_EventoPlanejamento_DetailView_Conflitos : ViewController
    {
        public VC_EventoPlanejamento_DetailView_Conflitos()
        {
            InitializeComponent();
            RegisterActions(components);
            TargetViewId = "EventoPlanejamento_DetailView_Conflitos";
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            DetailView dv = this.View as DetailView;
            // The cast guards against a view that is not a DetailView; in that case the mode is
            // left unchanged.
            if(dv != null)
                dv.ViewEditMode = ViewEditMode.View;
        }

        protected override void OnAfterConstruction()
        {
            base.OnAfterConstruction();
        }
    }
}
