/*
 * Adds a Criar Follow action to the root Empresa list view that creates the same follow-up for
 * every selected company. Execute opens a modal detail view on a template EmpresaFollow in a
 * nested object space and stores the selection in empresasSelecionadas. On accept, dc_Accepting
 * copies the template's description, date and category into one new EmpresaFollow per stored
 * company in the list's object space. It then deletes the template and commits. Execute must run
 * before accept, because only Execute stores the selection.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Web;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;

namespace BeltaTia.Module
{
    public partial class VC_Empresa_ListView : ViewController
    {
        public VC_Empresa_ListView()
        {
            InitializeComponent();
            RegisterActions(components);
            
            this.TargetObjectType = typeof(Empresa);
            this.TargetViewType = ViewType.ListView;
            this.TargetViewNesting = DevExpress.ExpressApp.Nesting.Root;
        }

        private void saEmpresaCriarFollow_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            IObjectSpace nestedObjectSpace = this.ObjectSpace.CreateNestedObjectSpace();


            // Only the first selected company is used here, to get the nested session in which the
            // template follow is built; the full selection is kept for dc_Accepting.
            Empresa empresa = nestedObjectSpace.GetObject(e.SelectedObjects[0]) as Empresa;
            EmpresaFollow empresafollow = new EmpresaFollow(empresa.Session);
            empresasSelecionadas = e.SelectedObjects;
            DetailView dView = Application.CreateDetailView(nestedObjectSpace, "EmpresaFollow_DetailView_Criar", true, empresafollow);

            e.ShowViewParameters.CreatedView = dView;
            e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;

            DialogController dc = new DialogController();
            e.ShowViewParameters.Controllers.Add(dc);

            dc.AcceptAction.ConfirmationMessage = "Deseja criar um follow desse para todos os clientes selecionados?";
            dc.Accepting += new EventHandler<DialogControllerAcceptingEventArgs>(dc_Accepting);
            dc.Cancelling += new EventHandler(dc_Cancelling);
        }

        private void dc_Cancelling(object sender, EventArgs e)
        {
            // Cancelling discards pending changes in the list's object space.
            this.ObjectSpace.Rollback();
        }

        private void dc_Accepting(object sender, DialogControllerAcceptingEventArgs e)
        {
            EmpresaFollow empresafollowacriar = e.AcceptActionArgs.CurrentObject as EmpresaFollow;
            if (empresafollowacriar != null)
            {
                 foreach (Empresa empselecionada in empresasSelecionadas)
                 {
                    EmpresaFollow empresafollow = this.ObjectSpace.CreateObject<EmpresaFollow>();
                    empresafollow.DescEmpresaFollow = empresafollowacriar.DescEmpresaFollow;
                    empresafollow.DataFollow = empresafollowacriar.DataFollow;
                    // GetObject re-fetches the category and the company in this object space,
                    // because the template's references belong to the nested one.
                    empresafollow.CodCategoriaFollow = ObjectSpace.GetObject(empresafollowacriar.CodCategoriaFollow);
                    empresafollow.CodEmpresa = ObjectSpace.GetObject(empselecionada);
                    empresafollow.Save();
                 }
                 empresafollowacriar.Delete();
                 this.ObjectSpace.CommitChanges();
                 UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, "Follow(s) criado(s) com sucesso!");
            }
        }

        IList empresasSelecionadas;
    }
}
