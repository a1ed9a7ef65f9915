/*
 * Drives the address detail view: its actions, its focus moves and its postal-code (CEP) lookup.
 * The actions from the designer file are active only while the view is in Edit mode, and they are
 * refreshed whenever the edit mode changes. The municipality, neighborhood and street actions set
 * creation flags on the address and move focus to a description or lookup item. The CEP action
 * checks the typed code and searches VCEP records, then existing addresses. With one match it
 * fills the address, and with more it opens a modal list whose accept handler fills it.
 * SetupInterface runs on the address at activation and whenever the current object changes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Editors;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using System.Text.RegularExpressions;

namespace BeltaTia.Module
{
    public partial class VC_DXAF_Endereco_DetailView : ViewController
    {
   

        public VC_DXAF_Endereco_DetailView()
        {
            InitializeComponent();

            RegisterActions(components);

            this.TargetObjectType = typeof(DXAF_Endereco);
            this.TargetViewType = ViewType.DetailView;
        }


        protected override void OnActivated()
        {
            base.OnActivated();

            // A current object of another type gives null, and then SetupInterface is skipped.
            DXAF_Endereco obj = View.CurrentObject as DXAF_Endereco;

            if (obj != null)
                obj.SetupInterface();

            if (View is DetailView)
                ((DetailView)View).ViewEditModeChanged += new EventHandler<EventArgs>(VC_DXAF_Endereco_DetailView_ViewEditModeChanged);

            // Runs once here so the actions match the mode at activation, before any mode-change
            // event fires.
            UpdateActionsViewstate();
            View.CurrentObjectChanged += new EventHandler(View_CurrentObjectChanged);
        }


        void View_CurrentObjectChanged(object sender, EventArgs e)
        {
            DXAF_Endereco obj = View.CurrentObject as DXAF_Endereco;

            if (obj != null)
                obj.SetupInterface();
        }

        void VC_DXAF_Endereco_DetailView_ViewEditModeChanged(object sender, EventArgs e)
        {
            UpdateActionsViewstate();
        }

        /// <summary>
        /// Writes one key, named after this controller, into every action's Active list: true in
        /// Edit mode and false in any other mode, which hides the actions while viewing.
        /// </summary>
        private void UpdateActionsViewstate()
        {
            if (View is DetailView)
            {
                Actions.ToList().ForEach(a =>
                    a.Active[Name] = ((DetailView)View).ViewEditMode == ViewEditMode.Edit
                    );
            }
        }


         /// <summary>
         /// A cleared property takes focus back to itself. A value in CodUF moves focus to
         /// CodLocalidade, and a value in CodLocalidade moves it to CodBairro. A null property name
         /// is ignored.
         /// </summary>
         void currEnd_Changed(object sender, ObjectChangeEventArgs e)
        {
            if (e.PropertyName != null)
            {
                if (e.NewValue == null)
                    SetFocus(e.PropertyName);
                else
                    if (e.PropertyName == "CodUF")
                    {
                    SetFocus("CodLocalidade");
                    }
                else if (e.PropertyName == "CodLocalidade")
                    SetFocus("CodBairro");
            }
        }



        protected override void OnDeactivated()
        {
            if (View is DetailView)
            {
                ((DetailView)View).ViewEditModeChanged -= new EventHandler<EventArgs>(VC_DXAF_Endereco_DetailView_ViewEditModeChanged);
                // The controller's key is removed from the actions only when leaving in View mode;
                // in Edit mode the key stays at its last value.
                if (((DetailView)View).ViewEditMode == ViewEditMode.View)
                {
                    Actions.ToList().ForEach(a => a.Active.RemoveItem(Name));
                }
            }
            View.CurrentObjectChanged -= new EventHandler(View_CurrentObjectChanged);


            base.OnDeactivated();
        }
        /// <summary>
        /// The same flag goes to CriarBairro. Choosing a new municipality therefore also switches
        /// the neighborhood to new and clears CodBairro. Selecting an existing municipality turns
        /// both flags off and keeps CodBairro.
        /// </summary>
        private static void CriarMunicipio(SimpleActionExecuteEventArgs e, bool bCriarMunicipio)
        {
            if (e.CurrentObject is DXAF_Endereco)
            {
                ((DXAF_Endereco)e.CurrentObject).CriarMunicipio = bCriarMunicipio;
                ((DXAF_Endereco)e.CurrentObject).CriarBairro = bCriarMunicipio;
                if (bCriarMunicipio == true)
                    ((DXAF_Endereco)e.CurrentObject).CodBairro = null;
            }
        }

        /// <summary>
        /// Touches only the neighborhood flag, and the municipality flag keeps its value.
        /// </summary>
        private static void CriarBairro(SimpleActionExecuteEventArgs e, bool bCriarBairro)
        {
            if (e.CurrentObject is DXAF_Endereco)
            {
                ((DXAF_Endereco)e.CurrentObject).CriarBairro = bCriarBairro;
            }
        }

        private static void CriarLogra(SimpleActionExecuteEventArgs e, bool bCriarLogra)
        {
            if (e.CurrentObject is DXAF_Endereco)
            {
                ((DXAF_Endereco)e.CurrentObject).CriarLogra = bCriarLogra;
            }
        }
        private void saNovoMunicipio_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            CriarMunicipio(e, true);
            SetFocus("DescMunicipio");
        }

        private void saSelecMunicipio_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            CriarMunicipio(e, false);
            SetFocus("CodLocalidade");
        }

        private void saNovoBairro_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            CriarBairro(e, true);
            SetFocus("DescBairro");
        }

        private void saSelecBairro_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            CriarBairro(e, false);
            SetFocus("CodBairro");
        }

        private void saNovoLogra_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            CriarLogra(e, true);
            SetFocus("DescLogra");
            // Only this action reloads the view from its model after changing the flag.
            View.LoadModel();

        }

        private void saSelecLogra_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            
             CriarLogra(e, false);
            SetFocus("CodLogra");
        }

        /// <summary>
        /// Takes the object found by the CEP search, either a VCEP or an existing DXAF_Endereco.
        /// Any other type fills nothing, but SetupInterface still runs and focus still moves to
        /// Numero.
        /// </summary>
        private void PreencheCEP(object vCEP)
        {
            
            DXAF_Endereco objEntity = View.CurrentObject as DXAF_Endereco;
            if (objEntity != null)
            {
                if (vCEP is VCEP)
                    {
                        objEntity.PreencheCEP((VCEP)vCEP);
                    }
                if (vCEP is DXAF_Endereco)
                    {
                        objEntity.PreencheCEP((DXAF_Endereco)vCEP);
                    }
                
                objEntity.SetupInterface();
                SetFocus("Numero");

            }
        }

        /// <summary>
        /// Builds a list view of cepSource in a new object space separate from the view's own, adds
        /// the criteria under this controller's Name key, and returns the match count. The list
        /// view goes out for reuse as the popup.
        /// </summary>
        private int PesquisaCEP(Type cepSource, CriteriaOperator cepCriteria, out ListView lvCeps)
        {
            IObjectSpace newObjectSpace = Application.CreateObjectSpace();
            lvCeps = Application.CreateListView(newObjectSpace, cepSource, false);
            lvCeps.CollectionSource.Criteria.Add(Name, cepCriteria);
            return lvCeps.CollectionSource.GetCount();
        }


        private int PesquisaCEP_AllSources(string sCep, out ListView lvCeps)
        {
            IObjectSpace newObjectSpace = Application.CreateObjectSpace();
            // The two sources store CEP differently. For example, "12345-678" is looked up in VCEP
            // as "12345678"; if nothing matches, it is looked up in DXAF_Endereco as "12345-678".
            int count = PesquisaCEP(typeof(VCEP), new DevExpress.Data.Filtering.BinaryOperator("CEP", sCep.Replace("-", "")), out lvCeps);
            if (count == 0)
                count = PesquisaCEP(typeof(DXAF_Endereco), new DevExpress.Data.Filtering.BinaryOperator("Cep", sCep.Replace("-", "").Insert(5,"-")), out lvCeps);
            
            return count;
        }

        private void saBuscarCEP_PopupAction_Execute(object sender, ParametrizedActionExecuteEventArgs e)
        {
            String vCEP = e.ParameterCurrentValue.ToString();
            // An empty parameter does nothing and raises no error.
            if (vCEP != "")
            {
                // Accepts exactly eight digits, with or without a dash after the fifth. "12345678"
                // and "12345-678" pass, and "1234-5678" fails. The match guarantees that Insert(5,
                // "-") in the search has enough characters.
                Regex regex = new Regex("^([0-9]{5}-[0-9]{3}|[0-9]{8})$");
                if (regex.IsMatch(vCEP))
                {
                    ListView lvCeps;
                    // No match raises an error, one match fills the address at once, and several
                    // matches open the list in a modal window.
                    switch (PesquisaCEP_AllSources(vCEP, out lvCeps))
                    {
                        case 0:
                            throw new Exception("CEP não encontrado");
                        case 1:
                            PreencheCEP(lvCeps.CollectionSource.List[0]);
                            break;
                        default:
                            lvCeps.Caption = "Mais de um endereço nesse CEP foi encontrado, selecione um";
                            e.ShowViewParameters.CreatedView = lvCeps;
                            e.ShowViewParameters.TargetWindow = TargetWindow.NewModalWindow;
                            e.ShowViewParameters.Context = TemplateContext.View;
                            DevExpress.ExpressApp.SystemModule.DialogController dcPesquisaCEP = new DevExpress.ExpressApp.SystemModule.DialogController();

                            // Accept requires exactly one selected row, which lets
                            // dcPesquisaCEP_Accepting read col[0] directly.
                            dcPesquisaCEP.AcceptAction.SelectionDependencyType = SelectionDependencyType.RequireSingleObject;
                            dcPesquisaCEP.Accepting += new EventHandler<DialogControllerAcceptingEventArgs>(dcPesquisaCEP_Accepting);
                            e.ShowViewParameters.Controllers.Add(dcPesquisaCEP);  
                            break;
                    }



                }
                else
                {
                    throw new Exception("CEP inválido");
                }
            }
        }

        /// <summary>
        /// Acts only on web property editors found by item name. Lookup editors focus their
        /// drop-down, and other editors focus their control. Missing items, other editor kinds or
        /// editors without a control are left alone.
        /// </summary>
        private void SetFocus(string itemName)
        {
            if (View is DetailView)
            {
                ViewItem viewItem = ((DetailView)View).FindItem(itemName);
                if (viewItem != null && viewItem is DevExpress.ExpressApp.Web.Editors.WebPropertyEditor)
                {
                    DevExpress.ExpressApp.Web.Editors.WebPropertyEditor webProperty = ((DevExpress.ExpressApp.Web.Editors.WebPropertyEditor)viewItem);
                    if (webProperty is DevExpress.ExpressApp.Web.Editors.ASPx.ASPxLookupPropertyEditor)
                    {
                        if (((DevExpress.ExpressApp.Web.Editors.ASPx.ASPxLookupPropertyEditor)webProperty).DropDownEdit != null)
                        {
                            ((DevExpress.ExpressApp.Web.Editors.ASPx.ASPxLookupPropertyEditor)webProperty).DropDownEdit.DropDown.Focus();
                        }
                    }
                    else
                        if (webProperty != null)
                        {
                            if (webProperty.Editor != null)
                                webProperty.Editor.Focus();
                        }
                }
            }
        }

        private void dcPesquisaCEP_Accepting(object sender, DialogControllerAcceptingEventArgs e)
        {
            // Reads the selection from the popup dialog's frame, then fills the current object of
            // this controller's address view.
            System.Collections.IList col = ((DevExpress.ExpressApp.SystemModule.DialogController)sender).Frame.View.SelectedObjects;
            PreencheCEP(col[0]);
        }


    }
}
