/*
 * Carries a list of companies into a modal detail view for picking clients, together with the
 * quotation and the controller that opened it. MostraPickClientes fills this non-persistent holder
 * from the calling controller, then writes the created view, a modal target window and a dialog
 * controller into the ShowViewParameters it receives.
 */
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.SystemModule;

namespace BeltaTia.Module{
    [NonPersistent]
    public class UIPickClientes{
        public UIPickClientes() {
        }

        public IList<Empresa> Clientes {
            get;
            set;
        }

        /// <summary>
        /// Null when the calling view's current object is not an RPCotacoes.
        /// </summary>
        [Browsable(false)]
        public RPCotacoes currentObject;

        private ViewController _MasterViewController;
        public ViewController MasterViewController {
            get { return _MasterViewController; }
            set { _MasterViewController = value; }
        }

        public static void MostraPickClientes(ViewController vc, ShowViewParameters showViewParameters, IList<Empresa> ListaEmpresas) {
            // The popup works in a nested object space of the caller's, so changes made there
            // reach the caller's space only when committed.
            IObjectSpace os = vc.View.ObjectSpace.CreateNestedObjectSpace();

            RPCotacoes current = null;

            if (vc.View.CurrentObject is RPCotacoes) {
                current = vc.View.CurrentObject as RPCotacoes;
            }

            
            UIPickClientes un = new UIPickClientes();
            un.Clientes = ListaEmpresas;
            un.MasterViewController = vc;
            un.currentObject = current;

            // Show the target View in a Popup Window.
            showViewParameters.CreatedView = vc.Application.CreateDetailView(os, un);
            showViewParameters.CreatedView.Caption = CaptionHelper.GetLocalizedText("VC_ReportParams", "Titulo_SelectClientes");
            showViewParameters.TargetWindow = TargetWindow.NewModalWindow;
            
            // Add dialog controller.
            DialogController dialogController = new DialogController();
            // Setting the Active entry keyed by the calling controller's name to false deactivates
            // the dialog's cancel action and leaves the accept action available.
            dialogController.CancelAction.Active[vc.Name] = false;
            showViewParameters.Controllers.Add(dialogController);
        }
    }
}
