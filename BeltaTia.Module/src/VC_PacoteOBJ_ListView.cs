/*
 * Adds a list-view action for PacoteOBJ that sets DescGrupo on all selected rows at once. Execute
 * opens an input box prefilled with the group the selected rows share, and the box's accept
 * handler writes the entered value to each selected row and commits. When the list is nested under
 * an OBJComercialAnalise, the action is active only if the view is the root view.
 */
using System;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Base;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;
using DevExpress.Xpo;

namespace BeltaTia.Module
{
    public partial class VC_PacoteOBJ_ListView : ViewController
    {
        public VC_PacoteOBJ_ListView()
        {
            InitializeComponent();
            RegisterActions(components);
            this.TargetViewType = ViewType.ListView;
            TargetObjectType = typeof(PacoteOBJ);
        }

        private void saMudaGrupo_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            bool iguais = true;
            String ValAtual = "";
            // A row with an empty group does not set the reference, so the next row's group is
            // used instead; groups "A" and "A" prefill "A", while "A" and "B" prefill nothing.
            foreach (PacoteOBJ pkt in e.SelectedObjects)
            {
                if (ValAtual == "")
                    ValAtual = pkt.DescGrupo;
                else
                    iguais = iguais && pkt.DescGrupo == ValAtual;
            }
            if (!iguais)
                ValAtual = "";
            UIInputBox.Execute(
                this, e, 
                CaptionHelper.GetLocalizedText("VC_PacoteOBJ_ListView", "MudaGrupo_DlgCaption"), 
                ValAtual,
                new EventHandler<DialogControllerAcceptingEventArgs>(UIInputBox_Accepting));
        }

        private void UIInputBox_Accepting(object sender, DialogControllerAcceptingEventArgs e)
        {
            UIInputBox box = ((DialogController)sender).Frame.View.CurrentObject as UIInputBox;
            if (box != null)
            {
                foreach (PacoteOBJ pkt in View.SelectedObjects)
                {
                    pkt.DescGrupo = box.Valor;
                    pkt.Save();
                }

                // A single commit after the loop writes every changed row.
                ObjectSpace.CommitChanges(); 
            }
        }

        private void VC_PacoteOBJ_ListView_ViewControlsCreated(object sender, EventArgs e)
        {
            OBJComercialAnalise OBJ = ((View as ListView).CollectionSource as PropertyCollectionSource).MasterObject as OBJComercialAnalise;
            if (OBJ != null)
            {
                saMudaGrupo.Active["default"] = View.IsRoot;
            }
        }
    }

}
