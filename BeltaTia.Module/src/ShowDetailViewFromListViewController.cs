/*
 * Decides whether a list view's process-current-object action, which opens the detail view for the
 * focused row, is enabled. The decision comes from the view model's
 * IModelShowDetailView.ShowDetailView option. When the model does not carry that interface, the
 * action stays enabled. The setting is written under a named key, so other controllers' keys on
 * the same action still apply.
 */
using System;
using System.Data.OracleClient;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Validation;
using DevExpress.ExpressApp.Xpo;

namespace BeltaTia.Module
{
	public class ShowDetailViewFromListViewController : ViewController<ListView>
    {
		/// <summary>
		/// Public, so other code can read or clear the same key in the action's Enabled list.
		/// </summary>
		public const String EnabledKeyShowDetailView = "ShowDetailViewFromListViewController";

		protected override void OnActivated()
        {
			base.OnActivated();
          	ListViewProcessCurrentObjectController processCurrentObjectController = Frame.GetController<ListViewProcessCurrentObjectController>();
			if (processCurrentObjectController != null)
			{
				IModelShowDetailView modelShowDetailView = View.Model as IModelShowDetailView;
				// Enabled is a keyed list of flags, and the action is enabled only while every key
				// is true. Setting true here therefore cannot override another controller's false.
				processCurrentObjectController.ProcessCurrentObjectAction.Enabled[EnabledKeyShowDetailView] = ((modelShowDetailView == null) || (modelShowDetailView.ShowDetailView));
			}
        }
	}
}
