/*
 * Shows a small edit form that asks the user for one text value under a message. Each Execute
 * overload creates a nested object space from the calling view and opens a detail view of a
 * non-persistent UIInputBox in edit mode. It then hooks the caller's Accepting handler to the
 * dialog. One overload fills the view of a popup window action; the other opens a new modal window
 * from a simple action and supplies its own DialogController.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Data.Filtering;

namespace BeltaTia.Module
{
	/// <summary>
	/// NonPersistent keeps this object out of the database; it exists only while its view is open.
	/// </summary>
	[NonPersistent]
	public class UIInputBox : XPBaseObject
	{
        public UIInputBox(DevExpress.Xpo.Session session) : base(session) { }
		public UIInputBox(DevExpress.Xpo.Session session, string Msg, string Vlr) : base(session) { _Valor = Vlr; _Mensagem = Msg; }

		private string _Mensagem;
		/// <summary>
		/// Mensagem has no setter and is filled only by the constructor that takes a message and a
		/// value.
		/// </summary>
		public string Mensagem { get { return _Mensagem; } }

		private string _Valor;
		public string Valor { get { return _Valor; } set { SetPropertyValue<string>("Valor", ref _Valor, value); } }

		protected override void OnChanged(string propertyName, Object oldValue, Object newValue) { base.OnChanged(propertyName, oldValue, newValue); }

		public override void AfterConstruction() { base.AfterConstruction(); }


		public static void Execute(ViewController vc, DevExpress.ExpressApp.Actions.CustomizePopupWindowParamsEventArgs e, string Msg, string Vlr, System.EventHandler<DevExpress.ExpressApp.SystemModule.DialogControllerAcceptingEventArgs> accepting)
		{
			// A nested object space keeps the dialog's edits apart from the calling view's
			// objects.
			XPObjectSpace os = (XPObjectSpace)vc.View.ObjectSpace.CreateNestedObjectSpace();

			e.View = vc.Application.CreateDetailView(os, new UIInputBox(os.Session, Msg, Vlr));
			e.View.Caption = Msg;
			((DetailView)e.View).ViewEditMode = DevExpress.ExpressApp.Editors.ViewEditMode.Edit;
			// SaveOnAccept is false, so accepting the dialog does not commit the nested object
			// space.
			e.DialogController.SaveOnAccept = false;
			e.DialogController.Accepting += accepting;
		}

		public static void Execute(ViewController vc, DevExpress.ExpressApp.Actions.SimpleActionExecuteEventArgs e, string Msg, string Vlr, System.EventHandler<DevExpress.ExpressApp.SystemModule.DialogControllerAcceptingEventArgs> accepting)
		{
			XPObjectSpace os = (XPObjectSpace)vc.View.ObjectSpace.CreateNestedObjectSpace();

			e.ShowViewParameters.CreatedView = vc.Application.CreateDetailView(os, new UIInputBox(os.Session, Msg, Vlr));
			e.ShowViewParameters.CreatedView.Caption = Msg;
			((DetailView)e.ShowViewParameters.CreatedView).ViewEditMode = DevExpress.ExpressApp.Editors.ViewEditMode.Edit;
			// Without the new modal window and the added DialogController, a simple action would
			// show the view with no accept step for the handler to hook into.
			e.ShowViewParameters.TargetWindow = DevExpress.ExpressApp.TargetWindow.NewModalWindow;

			DevExpress.ExpressApp.SystemModule.DialogController DC = new DevExpress.ExpressApp.SystemModule.DialogController();
			DC.Accepting += accepting;
			DC.SaveOnAccept = false;
			e.ShowViewParameters.Controllers.Add(DC);
		}
	}
}
