/*
 * Lets the user edit the product list of a report-parameter object in a modal popup.
 * MostraPickProdutos wraps the calling view's current object in a non-persistent UIPickProdutos,
 * taking Produtos from it, and shows that wrapper's detail view. PickProdutosControllerSelecionar
 * works on the wrapper's Produtos list view: one action opens a second popup to add products, and
 * another removes the selected ones. After a change it tells the original object that the property
 * named in PickLabelProperty changed; after adding, it also refreshes the calling view.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using Microsoft.Win32;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.Data.Filtering;
using System.Collections;
using DevExpress.ExpressApp.Validation;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Utils;
using System.Reflection;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Web;
using System.ComponentModel;

namespace BeltaTia.Module
{
    [NonPersistent]
    public class UIPickProdutos
    {
        /// <summary>
        /// Name of the property on PickObjectHolder that is reported as changed after the list is
        /// edited.
        /// </summary>
        [Browsable(false)]
        public string PickLabelProperty;
        /// <summary>
        /// The calling view's current object, which receives the change notification.
        /// </summary>
        [Browsable(false)]
        public Object PickObjectHolder;
        ViewController _MasterViewController;
        public IList<OBJComercial> Produtos
        {
            get;
            set;
        }

        public ViewController MasterViewController
        {
            get { return _MasterViewController; }
            set { _MasterViewController = value; }
        }
        public static void MostraPickProdutos(ViewController vc, ShowViewParameters showViewParameters, string LabelProperty)
        {
            // The popup works in a child of the calling view's object space.
            IObjectSpace nestedListOS = vc.View.ObjectSpace.CreateNestedObjectSpace();
            UIPickProdutos criterios = new UIPickProdutos();
            criterios.PickLabelProperty = LabelProperty;
            criterios.PickObjectHolder = vc.View.CurrentObject;
            criterios.MasterViewController = vc;
            // These checks are separate ifs, not else-ifs: if a type matched more than one, the
            // last match would win. If none match, Produtos stays null.
            if (vc.View.CurrentObject is PropostaAtualReportParameters)
            {
                PropostaAtualReportParameters prAtu = vc.View.CurrentObject as PropostaAtualReportParameters;
                criterios.Produtos = prAtu.Produtos;
            }
            if (vc.View.CurrentObject is PropostaAtualReportParameters_Contrato)
            {
                PropostaAtualReportParameters_Contrato prAtuCont = vc.View.CurrentObject as PropostaAtualReportParameters_Contrato;
                criterios.Produtos = prAtuCont.Produtos;
            }

            if (vc.View.CurrentObject is RPProdutos)
            {
                RPProdutos rpProdutos = vc.View.CurrentObject as RPProdutos;
                criterios.Produtos = rpProdutos.Produtos;
            }


            showViewParameters.CreatedView = vc.Application.CreateDetailView(nestedListOS, criterios);
            showViewParameters.TargetWindow = TargetWindow.NewModalWindow;
            showViewParameters.Context = TemplateContext.PopupWindow;
            showViewParameters.CreatedView.Caption = CaptionHelper.GetLocalizedText("VC_ReportParams", "TituloPropostaFiltersProds");
            DialogController dc = new DialogController();
            // Deactivates Cancel under the calling controller's name, so the popup is closed
            // through its accept button.
            dc.CancelAction.Active[vc.Name] = false;
            showViewParameters.Controllers.Add(dc);
        }
    }
    /// <summary>
    /// Active only on the Produtos list view nested in the UIPickProdutos detail view. Its
    /// MasterObject gives access to the wrapper and, through it, to the holder and calling
    /// controller.
    /// </summary>
    public class PickProdutosControllerSelecionar : ObjectViewController<ListView, OBJComercial>
    {
        SimpleAction saAdicionar;
        SimpleAction saRemover;
        public PickProdutosControllerSelecionar()
        {
            TargetViewId = "UIPickProdutos_Produtos_ListView";
            saAdicionar = new SimpleAction(this, "saAdicionar", PredefinedCategory.View);
            saAdicionar.Caption = "Adicionar";
            saAdicionar.Execute += new SimpleActionExecuteEventHandler(saAdicionar_Execute);
            saRemover = new SimpleAction(this, "saRemover", PredefinedCategory.View);
            saRemover.Caption = "Remover";
            saRemover.Execute += new SimpleActionExecuteEventHandler(saRemover_Execute);
        }

        /// <summary>
        /// Matches by CodObjComercial, not by reference, so a listed product is removed even when
        /// it is a different instance with the same key. The inner loop breaks right after Remove,
        /// which removes only the first match and stops enumerating the list it just changed.
        /// </summary>
        void saRemover_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            IList selecionados = e.SelectedObjects;
            PropertyCollectionSource pcs = (PropertyCollectionSource)View.CollectionSource;
            UIPickProdutos criterios = pcs.MasterObject as UIPickProdutos;
            foreach (OBJComercial u in selecionados)
            {
                foreach (OBJComercial cr in criterios.Produtos)
                {
                    if (cr.CodObjComercial == u.CodObjComercial)
                    {
                        criterios.Produtos.Remove(cr);
                        break;
                    }
                }
            }
            // Notifies only holders that implement IPropertyChanged; the calling view is not
            // refreshed here, unlike after adding.
            if (criterios.PickObjectHolder is IPropertyChanged)
            {
                (criterios.PickObjectHolder as IPropertyChanged).ChangedProperty(criterios.PickLabelProperty);
            }
        }

        void saAdicionar_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            // The candidates come from a fresh object space, separate from the popup's nested one.
            // Objects whose Tipo is PASTA are filtered out, and the criterion is stored under this
            // controller's name.
            IObjectSpace newObjectSpace = Application.CreateObjectSpace();
            CollectionSourceBase collectionSource = new CollectionSource(newObjectSpace, typeof(OBJComercial));
            collectionSource.Criteria.Add(this.Name, CriteriaOperator.Parse("[Tipo] <> 'PASTA'"));

            ListView nestedListView = Application.CreateListView("OBJComercial_LookupListView_Pacote", collectionSource, false);
            e.ShowViewParameters.CreatedView = nestedListView;
            e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
            e.ShowViewParameters.Context = TemplateContext.View;
            DialogController dc = new DialogController();
            // Accepting the candidate popup runs dc_Accepting, which copies the selection into the
            // list.
            dc.Accepting += new EventHandler<DialogControllerAcceptingEventArgs>(dc_Accepting);
            e.ShowViewParameters.Controllers.Add(dc);
        }

        /// <summary>
        /// Adds each picked product whose CodObjComercial is not yet listed. For example, with 10
        /// and 12 listed and 12 and 15 picked, only 15 is added. An exception is shown as a message
        /// instead of propagating, and the calling view is refreshed either way.
        /// </summary>
        void dc_Accepting(object sender, DialogControllerAcceptingEventArgs e)
        {
            IList criteriosFromPopupListView = ((DialogController)sender).Frame.View.SelectedObjects;
            PropertyCollectionSource pcs = (PropertyCollectionSource)View.CollectionSource;
            UIPickProdutos criterios = pcs.MasterObject as UIPickProdutos;
            try
            {
                bool objAdicionar = true;
                foreach (OBJComercial u in criteriosFromPopupListView)
                {
                    objAdicionar = true;
                    foreach (OBJComercial cr in criterios.Produtos)
                    {
                        if (u.CodObjComercial == cr.CodObjComercial)
                        {
                            objAdicionar = false;
                            break;
                        }
                    }
                    if (objAdicionar)
                    {
                        criterios.Produtos.Add(u);
                    }
                }
                if (criterios.PickObjectHolder is IPropertyChanged)
                {
                    (criterios.PickObjectHolder as IPropertyChanged).ChangedProperty(criterios.PickLabelProperty);
                }

            }
            catch (Exception ex)
            {
                UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, "Erro ao adicionar produtos: " + ex.Message);
            }

            criterios.MasterViewController.View.Refresh();
        }
    }
}
