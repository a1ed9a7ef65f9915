/*
 * Drives list views of ItemOBJ, offering two parametrized actions on the selected items and
 * keeping the filter choices in step with the listed items. On activation and on every collection
 * change it rebuilds the filter list from the distinct proposal items present. Both actions
 * default to 1 and are active only when the user may create OrdemServico. Planejar OS(s) turns the
 * selection into a planning event edited in a popup over this view's own object space, committed
 * on accept and rolled back on cancel. Criar OS builds a new service order in a separate object
 * space, with one line per selected item, each given the entered quantity.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using System.Collections.Generic;

using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;

using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Xpo;

using TalnerenLib;
using TalnerenLib.DevExpress;

namespace BeltaTia.Module
{
    public partial class VC_Contrato_ItensOBJ_ListView : ViewController
    {
        public VC_Contrato_ItensOBJ_ListView()
        {
            InitializeComponent();
            // Registers the actions built by InitializeComponent with this controller.
            RegisterActions(components);
            // The controller activates only on ItemOBJ list views, and InitializeComponent also
            // ties both actions to the Contrato_ItensOBJ_ListView id.
            TargetObjectType = typeof(ItemOBJ);
            TargetViewType = ViewType.ListView;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            PreencheFiltroItem();
            ListView lvItemOBJ = View as ListView;
            // Re-fills the filter choices whenever the list's collection changes; OnDeactivated
            // removes this handler.
            lvItemOBJ.CollectionSource.CollectionChanged += new EventHandler(RefreshFiltroItem);

            paPlanejarAmostras.Value = 1;
            paCriarOS.Value = 1;

            // A single permission check, create access on OrdemServico, gates both actions.
            bool CanCreateOrdemServico = SecuritySystem.IsGranted(new ObjectAccessPermission(typeof(OrdemServico), ObjectAccess.Create, ObjectAccessModifier.Allow));

            paCriarOS.Active["CanCreateOrdemServico"] = CanCreateOrdemServico;
            paPlanejarAmostras.Active["CanCreateOrdemServico"] = CanCreateOrdemServico;
        }

        protected override void OnDeactivated()
        {
            ListView lvItemOBJ = View as ListView;
            // Removing a freshly built delegate works because delegates compare equal by target
            // and method.
            lvItemOBJ.CollectionSource.CollectionChanged -= new EventHandler(RefreshFiltroItem);
            base.OnDeactivated();
        }

        private void AddAnalises(OBJComercial obj, ref List<IAnaliMetodo> analises)
        {
            // Objects that do not implement IAnaliMetodo are skipped without error.
            if (obj is IAnaliMetodo)
                analises.Add(obj as IAnaliMetodo);
        }

        private static void ValidaEntrada(ParametrizedActionExecuteEventArgs e)
        {
            // A null parameter converts to 0 and is rejected along with negative values.
            if (Convert.ToInt32(e.ParameterCurrentValue) <= 0)
                throw new Exception("Valor inválido");
            if (e.SelectedObjects.Count == 0)
                throw new Exception("É necessário selecionar ao menos um produto");
        }

        private void GeraCriarAmostrasOBJ(IList SelectedObjects, int qtdOSs, CriarAmostrasOBJ obj, bool Validar)
        {
            List<ItemOBJ> ItensOBJ = new List<ItemOBJ>();
            foreach (var o in SelectedObjects)
            {
                ItemOBJ i = o as ItemOBJ;
                // The balance check runs only when Validar is true and the item is not on demand.
                // Example: Saldo 3 with qtdOSs 5 gives -2 and throws, naming the item. The
                // planning action passes false and skips this check.
                if (Validar && !i.NumItemOBJ.CodItemOBJContrato.ItemPorDemanda)//Se o item for por demanda não controla saldo
                    if (i.NumItemOBJ.Saldo - qtdOSs < 0)
                        throw new Exception("Não há saldo suficiente para gerar amostras para o item '" + i.CodOBJComercial.DescOBJComercial + "'");

                ItensOBJ.Add(i);
            }

            List<IAnaliMetodo> analises = new List<IAnaliMetodo>();

            //Montando analises;
            foreach (ItemOBJ o in ItensOBJ)
            {
                if (o is ItemOBJPacote)//Informado ItemOBJPacote
                {
                    // A package contributes the analyses of each object it contains instead of its
                    // own.
                    foreach (ItemOBJPacoteOBJ i in (o as ItemOBJPacote).Objetos)
                        AddAnalises(i.CodObjComercial, ref analises);
                }
                else
                    AddAnalises(o.CodOBJComercial, ref analises);
            }

            // The matrix and the proposal come from the first selected item only, read as
            // ItemPropostaEnsaio.
            ItemOBJ Item = SelectedObjects[0] as ItemOBJ;
            Matriz Matriz = (Item.CodItemProposta as ItemPropostaEnsaio).CodMatriz;
            Proposta Proposta = (Item.CodItemProposta as ItemPropostaEnsaio).CodProposta;
            int qtd = qtdOSs;
            OrdemServico os = null;

            obj.Itens = ItensOBJ;
            obj.Analises = analises;
            obj.CodMatriz = Matriz;
            obj.CodProposta = Proposta;
            obj.QtdeAmostras = qtd;
            // No service order exists yet at planning time, so it stays null.
            obj.CodOrdemServico = os;
        }

        private void RefreshFiltroItem(object sender, EventArgs e)
        {
            PreencheFiltroItem();
        }

        private void PreencheFiltroItem()
        {
            FilterController fc = Frame.GetController<FilterController>();
            ListView lvItemOBJ = View as ListView;

            IEnumerable itensOBJ = null;//Se for utilizado o construtor que recebe uma CriteriaOperator, essa propriedade esta null nesse momento
            // When this list sits in a nested object space under a detail view showing a service
            // order, the choices come from that order's contract items rather than from the list.
            if (View.ObjectSpace is INestedObjectSpace && (View.ObjectSpace as INestedObjectSpace).ParentObjectSpace.Owner is DetailView)
            {
                OrdemServico os = ((View.ObjectSpace as INestedObjectSpace).ParentObjectSpace.Owner as DetailView).CurrentObject as OrdemServico;
                if (os != null)
                    itensOBJ = os.CodPropostaAtual.CodPropostaContrato.ItensOBJ;
            }

            if (itensOBJ == null)
            {
                // Unwraps the proxy so the choices come from its original collection rather than
                // from the proxy itself.
                if (lvItemOBJ.CollectionSource.Collection is ProxyCollection)
                    itensOBJ = (lvItemOBJ.CollectionSource.Collection as ProxyCollection).OriginalCollection as IEnumerable;
                else
                    itensOBJ = lvItemOBJ.CollectionSource.Collection as IEnumerable;
            }

            // Items are ordered by OrdemItemProposta and projected to an id and a label; Distinct
            // on these anonymous values drops repeated pairs.
            var itensProposta = from c in itensOBJ.OfType<ItemOBJ>().OrderBy(c => c.CodItemProposta.OrdemItemProposta) select new { ItemProposta = c.CodItemProposta.CodItemProposta, DescItemProposta = c.CodItemProposta.OrdemDescItemProposta };
        
            fc.SetFilterAction.Items.Clear();

            // The first choice has an empty criterion and shows every item.
            fc.SetFilterAction.Items.Add(new ChoiceActionItem("(Todos)", ""));
            // Each choice filters by proposal item id, e.g. "CodItemProposta.CodItemProposta =
            // 42".
            foreach (var i in itensProposta.Distinct())
                fc.SetFilterAction.Items.Add(new ChoiceActionItem(i.DescItemProposta, "CodItemProposta.CodItemProposta = " + i.ItemProposta.ToString()));

            fc.SetFilterAction.SelectedIndex = 0;
        }

        private void paPlanejarAmostras_Execute(object sender, ParametrizedActionExecuteEventArgs e)
        {
            ValidaEntrada(e);
            IObjectSpace os = ObjectSpace;

            // The helper object is non-persistent and only carries the computed values into the
            // event.
            CriarAmostrasOBJ c = UniDevExpress.CreateNonPersistentObject(typeof(CriarAmostrasOBJ), os) as CriarAmostrasOBJ;

            GeraCriarAmostrasOBJ(e.SelectedObjects, Convert.ToInt32(e.ParameterCurrentValue), c, false);

            EventoPlanejamento ep = os.CreateObject<EventoPlanejamento>();
            ep.CodProposta = c.CodProposta;
            ep.Itens = c.Itens;
            ep.Analises = c.Analises;
            ep.QtdeAmostras = c.QtdeAmostras;
            ep.CodOrdemServico = c.CodOrdemServico;

            ep.Subject = "Novo planejamento";
            ep.StartOn = DateTime.Now;
            ep.EndOn = DateTime.Now.AddHours(1);
            // The event spans one hour from now and is attached to the proposal's current version
            // before it is shown.
            c.CodProposta.CodPropostaAtual.AdicionaEvento(ep);

            DialogController dc = Application.CreateController<DialogController>();

            // The popup edits the event in this list's own object space, so accept and cancel both
            // act on that same space.
            DetailView dv = Application.CreateDetailView(os, ep, false);
            dv.ViewEditMode = ViewEditMode.Edit;

            dc.Accepting += new EventHandler<DialogControllerAcceptingEventArgs>(dc_Accepting);
            // Saving is left to dc_Accepting, which saves the event and commits.
            dc.SaveOnAccept = false;
            dc.Cancelling += new EventHandler(dc_Cancelling);

            e.ShowViewParameters.CreatedView = dv;
            e.ShowViewParameters.Context = TemplateContext.PopupWindow;
            e.ShowViewParameters.Controllers.Add(dc);
            e.ShowViewParameters.TargetWindow = TargetWindow.NewWindow;
        }

        void dc_Cancelling(object sender, EventArgs e)
        {
            DialogController dc = (DialogController)sender;
            // Rollback discards the uncommitted event together with any other pending change in
            // this object space.
            dc.Frame.View.ObjectSpace.Rollback();
        }

        void dc_Accepting(object sender, DialogControllerAcceptingEventArgs e)
        {
            DialogController dc = (DialogController)sender;
            EventoPlanejamento evPlanejamento = dc.Frame.View.CurrentObject as EventoPlanejamento;
            evPlanejamento.Save();
            dc.Frame.View.ObjectSpace.CommitChanges();
            // Reloads the list so it shows the committed state.
            ObjectSpace.Refresh();
        }

        private void paCriarOS_Execute(object sender, ParametrizedActionExecuteEventArgs e)
        {
            if (e.SelectedObjects.Count > 0)//Deve sempre ser maior que 0
            {
                //recupera proposta atual
                PropostaAtual pa = (e.SelectedObjects[0] as ItemOBJ).CodItemProposta.CodProposta.CodPropostaAtual;
                IObjectSpace vObjectSpace = Application.CreateObjectSpace();//vObjectSpace, separar transações das OSs

                // The overdue-client check applies only when the BELTATIA_VALIDARINADIMPLENTES
                // setting is "S".
                string strValidaInadimplencia = CFGNetC.ObterValor(vObjectSpace as XPObjectSpace, "BELTATIA_VALIDARINADIMPLENTES");
                // The client checked is the billing company of the first selected item's contract.
                if (strValidaInadimplencia == "S" && pa.CodPropostaContrato.CodEmpresaFat.ClienteInadimplente)
                {
                    UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, CaptionHelper.GetLocalizedText("Messages", "msgClienteInadimplente_AcaoNaoPermitida"));
                    // Returns after showing the message, so no order is created and the new object
                    // space is left unused.
                    return;
                }
                // Subscribed only after the check passes, so this list is refreshed when the new
                // order is committed.
                vObjectSpace.Committed += new EventHandler(vObjectSpace_Committed);

                OrdemServico os = vObjectSpace.CreateObject<OrdemServico>();
                // The proposal and each item are looked up again by key in the new object space,
                // since objects from this view's space cannot be linked into it.
                os.CodPropostaAtual = vObjectSpace.FindObject<PropostaAtual>(new BinaryOperator("CodPropostaAtual", pa.CodPropostaAtual));
                os.DhExecucao = DateTime.Now;

                foreach (ItemOBJ itemObj in e.SelectedObjects)
                {
                    OrdemServicoItemOBJ osi = vObjectSpace.CreateObject<OrdemServicoItemOBJ>();
                    osi.NumItemOBJ = vObjectSpace.FindObject<ItemOBJAtual>(new BinaryOperator("NumItemOBJ", itemObj.NumItemOBJ.NumItemOBJ));
                    osi.CodOrdemServico = os;
                    // Setting Qtd on the new line makes OrdemServicoItemOBJ create that many
                    // execution records, numbered 1..Qtd.
                    osi.Qtd = Convert.ToInt32(e.ParameterCurrentValue);
                    os.ItensOBJ.Add(osi);
                }

                // The detail view is root over the new object space, so saving there commits the
                // order apart from this list.
                DetailView dv = Application.CreateDetailView(vObjectSpace,os,true);
                dv.ViewEditMode = ViewEditMode.Edit;

                e.ShowViewParameters.CreatedView = dv;
                e.ShowViewParameters.TargetWindow = TargetWindow.Default;
                e.ShowViewParameters.Context = TemplateContext.View;
            }
        }

        void vObjectSpace_Committed(object sender, EventArgs e)
        {
            // Skips the refresh when this controller has no object space at the time of the
            // commit.
            if (ObjectSpace != null)
                ObjectSpace.Refresh();
        }
    }
}
