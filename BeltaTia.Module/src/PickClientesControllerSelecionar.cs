/*
 * Manages the Clientes collection of a UIPickClientes master object from its nested Empresa list
 * view. Adicionar opens a modal lookup list of every Empresa in a fresh object space. When that
 * dialog is accepted, the chosen companies not already in Clientes are appended. Remover drops the
 * selected companies. Both directions compare companies by CodBusinessPessoa, not by reference,
 * and both reach the master through the view's PropertyCollectionSource, so the view must be a
 * nested property list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Editors;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base.General;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;

namespace BeltaTia.Module
{
    public class PickClientesControllerSelecionar : ObjectViewController<ListView, Empresa>
    {
        private SimpleAction saAdicionarCliente;
        private SimpleAction saRemoverSelecionado;

        public PickClientesControllerSelecionar()
            : base()
        {
            base.TargetViewId = "UIPickClientes_Clientes_ListView";

            //saAdicionar
            saAdicionarCliente = new SimpleAction(this, "saAdicionarCliente", PredefinedCategory.View);
            saAdicionarCliente.Caption = "Adicionar";
            saAdicionarCliente.Execute += new SimpleActionExecuteEventHandler(saAdicionar_Execute);

            //saRemover
            saRemoverSelecionado = new SimpleAction(this, "saRemoverSelecionado", PredefinedCategory.View);
            saRemoverSelecionado.Caption = "Remover";
            saRemoverSelecionado.Execute += new SimpleActionExecuteEventHandler(saRemover_Execute);
        }

        private void saRemover_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            IList itensSelecionados = e.SelectedObjects;  //lista os objetos no listview que esta selecionados
            PropertyCollectionSource a;

            a = (PropertyCollectionSource)base.View.CollectionSource;

            UIPickClientes uiPc = a.MasterObject as UIPickClientes;

            foreach (Empresa item in itensSelecionados)
            {
                foreach (Empresa empresa in uiPc.Clientes)
                {
                    if (empresa.CodBusinessPessoa == item.CodBusinessPessoa)
                    {
                        uiPc.Clientes.Remove(empresa);
                        // Leaving the inner loop right after Remove is required: changing Clientes
                        // while enumerating it would break the enumerator, and one match per
                        // selected item is enough.
                        break;
                    }
                }

            }


        }

        private void saAdicionar_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            PropertyCollectionSource a = (PropertyCollectionSource)base.View.CollectionSource;
            object t = a.MasterObject;
            // The lookup list gets a new object space of its own instead of the master view's one.
            IObjectSpace os = base.Application.CreateObjectSpace();
            CollectionSourceBase cs = new CollectionSource(os, typeof(Empresa));
            DevExpress.ExpressApp.ListView vs = (DevExpress.ExpressApp.ListView)base.Application.CreateListView("Empresa_LookupListView", cs, false);
            e.ShowViewParameters.CreatedView = vs;
            e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
            e.ShowViewParameters.Context = TemplateContext.PopupWindow;
            DialogController dc = new DialogController();
            // The dialog raises Accepting with its own controller as sender, and dc_Accepting
            // reads the popup's selection from there.
            dc.Accepting += new EventHandler<DialogControllerAcceptingEventArgs>(dc_Accepting);
            e.ShowViewParameters.Controllers.Add(dc);
        }

        void dc_Accepting(object sender, DialogControllerAcceptingEventArgs e)
        {
            // Reads the selection of the popup lookup list, not of this controller's view.
            IList selObjects = ((DialogController)sender).Frame.View.SelectedObjects;
            PropertyCollectionSource pc = (PropertyCollectionSource)base.View.CollectionSource;

            UIPickClientes classePrincipal = pc.MasterObject as UIPickClientes;
            try
            {
                bool add;

                foreach (Empresa emp in selObjects)
                {
                    add = true;

                    // Duplicate check: if Clientes already holds a company with CodBusinessPessoa
                    // 7 and the user picks it again, add becomes false and nothing is appended.
                    foreach (Empresa empresa in classePrincipal.Clientes)
                    {
                        if (emp.CodBusinessPessoa == empresa.CodBusinessPessoa)
                        {
                            add = false;
                            break;
                        }
                    }

                    if (add)
                    {
                        classePrincipal.Clientes.Add(emp);
                    }
                }
            }
            catch (Exception ex)
            {
                // A failure while adding is shown in a modal message instead of propagating;
                // companies added before the failure stay in Clientes.
                UIMessageContainerObject.MostraMensagem(this,e.ShowViewParameters, "Erro ao adicionar clientes: " + ex.Message);
            }

            // Refreshes the master view so the updated Clientes list appears; this runs even after
            // an error.
            classePrincipal.MasterViewController.View.Refresh();
        }
    }
}
