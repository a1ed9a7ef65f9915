/*
 * For list views whose model implements IModelParametrosAdicionais, turns the standard
 * process-current-object action on or off from the model's DoProcessObject flag each time the view
 * activates.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;

namespace BeltaTia.Module
{
    public partial class VC_ListView_ProcessCurrentObject : ViewController
    {
        public VC_ListView_ProcessCurrentObject()
        {
            InitializeComponent();
            RegisterActions(components);
            this.TargetViewType = ViewType.ListView;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            IModelParametrosAdicionais Model = View.Model as IModelParametrosAdicionais;
            if (Model != null)
            {
                ListViewProcessCurrentObjectController Controller =
                    Frame.GetController<ListViewProcessCurrentObjectController>();
                if (Controller != null)
                {
                    // The entry is keyed by this controller's Name, so it combines with entries
                    // set by other code; the action stays enabled only while every entry is true.
                    Controller.ProcessCurrentObjectAction.Enabled[Name] = Model.DoProcessObject;
                }
            }
        }
    }
}
