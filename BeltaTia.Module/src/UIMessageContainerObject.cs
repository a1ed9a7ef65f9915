/*
 * Wraps a message string in a non-persistent object so a detail view of it can act as a modal
 * message box. Each helper builds that view in a nested object space of the calling controller's
 * view. They differ only in how the dialog is set up. One fills popup window arguments, one shows
 * a dialog without Cancel, and one shows a Yes/No dialog that runs the supplied accept handler.
 */
using System;

using DevExpress.Xpo;

using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.Utils;
using System.Data.OracleClient;

namespace BeltaTia.Module
{
    [NonPersistent]
    public class UIMessageContainerObject
    {
        private string _Mensagem;

        public UIMessageContainerObject(string Msg)
        {
            Mensagem = Msg;
        }

        public string Mensagem
        {
            get { return _Mensagem; }
            set { _Mensagem = value; }
        }

        public static void MostraMensagem(ViewController vc, CustomizePopupWindowParamsEventArgs popUpEventArgs, string Msg)
        {
            IObjectSpace objOS = vc.View.ObjectSpace.CreateNestedObjectSpace();

            popUpEventArgs.View = vc.Application.CreateDetailView(objOS, new UIMessageContainerObject(Msg));
            // Deactivates the popup's Cancel button under this key; it stays hidden unless
            // something sets the same key back to true.
            popUpEventArgs.DialogController.CancelAction.Active["VC_OBJComercialAnalise"] = false;
        }

        public static void MostraMensagem(ViewController vc, ShowViewParameters showViewParameters, string Msg)
        {
            IObjectSpace objOS = vc.View.ObjectSpace.CreateNestedObjectSpace();

            showViewParameters.CreatedView = vc.Application.CreateDetailView(objOS, new UIMessageContainerObject(Msg));
            showViewParameters.TargetWindow = TargetWindow.NewModalWindow;

            DialogController dc = new DialogController();
            // Hides Cancel, leaving only the accept button on the dialog.
            dc.CancelAction.Active.SetItemValue("semCancel", false);

            showViewParameters.Controllers.Add(dc);
        }

        public static void MostraMensagemConfirmacao(ViewController vc, ShowViewParameters showViewParameters, string Msg, EventHandler<DialogControllerAcceptingEventArgs> EventoAccept)
        {
            IObjectSpace objOS = vc.View.ObjectSpace.CreateNestedObjectSpace();

            showViewParameters.CreatedView = vc.Application.CreateDetailView(objOS, new UIMessageContainerObject(Msg));
            showViewParameters.TargetWindow = TargetWindow.NewModalWindow;

            DialogController dc = new DialogController();
            // Captions come from the localized DialogButtons group, so Cancel reads as No and
            // Accept as Yes in the current language.
            dc.CancelAction.Caption = DevExpress.ExpressApp.Utils.CaptionHelper.GetLocalizedText("DialogButtons", "No");
            dc.AcceptAction.Caption = DevExpress.ExpressApp.Utils.CaptionHelper.GetLocalizedText("DialogButtons", "Yes");

            // The caller's handler runs only when the user accepts; choosing No just closes the
            // dialog.
            dc.Accepting += EventoAccept;

            showViewParameters.Controllers.Add(dc);
        }
    }
}
