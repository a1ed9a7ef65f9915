/*
 * Lets a list view open a different detail view than the default when a record is opened. On
 * activation it reads the RedirectDetailView setting from the view's model and, if that is set,
 * subscribes to the list's process-current-object controller. The handler then loads the matching
 * object in a fresh object space and hands back a detail view built from that ID. Deactivation
 * removes the subscription.
 */
using System;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.SystemModule;

namespace BeltaTia.Module
{
    public partial class VC_RedirectDetailView : ViewController
    {
        private DevExpress.ExpressApp.SystemModule.ListViewProcessCurrentObjectController processController;
        private string RedirectDetailViewID;
        public VC_RedirectDetailView()
        {
            InitializeComponent();
            RegisterActions(components);
            // Only list views can carry the redirect, since it hooks the controller that opens a
            // list row.
            this.TargetViewType = ViewType.ListView;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            IModelRedirectDetailView modelRedirectDetailView = this.View.Model as IModelRedirectDetailView;
            if ((modelRedirectDetailView != null) && !String.IsNullOrEmpty(modelRedirectDetailView.RedirectDetailView))
            {
                RedirectDetailViewID = modelRedirectDetailView.RedirectDetailView;
                // Access the Controller using the Frame's GetController method.
                processController = Frame.GetController<ListViewProcessCurrentObjectController>();
                if (processController != null)
                {
                    processController.CustomizeShowViewParameters += new EventHandler<CustomizeShowViewParametersEventArgs>(processController_CustomizeShowViewParameters);
                }
            }
        }

        protected override void OnDeactivated()
        {
            // Unsubscribe from previously subscribed events and release other references and resources.
            if (processController != null)
            {
                // Detaching here stops the handler from firing for the frame after this controller
                // is deactivated.
                processController.CustomizeShowViewParameters -= new EventHandler<CustomizeShowViewParametersEventArgs>(processController_CustomizeShowViewParameters);
            }
            base.OnDeactivated();
        }

        private void processController_CustomizeShowViewParameters(object sender, CustomizeShowViewParametersEventArgs e)
        {
            //Replace the current DetailView with another one, specified by ID
            if (RedirectDetailViewID != "")
            {
                IModelDetailView modelDetailView = Application.Model.Views[RedirectDetailViewID] as IModelDetailView;
                XPBaseObject CurrentObject = View.CurrentObject as XPBaseObject;
                // Initialize a new View
                IObjectSpace newObjectSpace = Application.CreateObjectSpace();
                // The key is read from the list row using the key property name of the target
                // view's class, so the row must have a member with that name. If that member is
                // itself a persistent object, its own key value is used instead; for example, a
                // reference to a record with key 7 gives 7.
                object _key = CurrentObject.GetMemberValue(modelDetailView.ModelClass.KeyProperty);

                if (_key is XPBaseObject)
                    _key = (_key as XPBaseObject).GetMemberValue((_key as XPBaseObject).ClassInfo.KeyProperty.Name);

                object newObject = newObjectSpace.GetObjectByKey(modelDetailView.ModelClass.TypeInfo.Type, _key);
                DetailView newView = Application.CreateDetailView(newObjectSpace,
                      RedirectDetailViewID, true, newObject);
                e.ShowViewParameters.CreatedView = newView;
            }
        }
    }
}
