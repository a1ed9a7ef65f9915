/*
 * Reorders the items of a Proposta shown in a nested list view by shifting the selected items one
 * slot up or down. Both actions sort the master's Itens by OrdemItemProposta and then repeat a
 * pass once per item. Each pass copies the collection, swaps the order values of at most one
 * selected item with its unselected neighbour, and renumbers the items it walks past to their
 * 1-based positions. A list of already moved items keeps any item from shifting twice in one
 * click. While active, the controller disables the list's default open-item action.
 */
using System;
using System.Collections.Generic;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Xpo;
using System.ComponentModel;

namespace BeltaTia.Module
{
    public class VC_Proposta_Itens_ListView_MudarOrdem : ViewController
    {
        private IContainer components;
        private SimpleAction saItensPropostaMoveUp;
        private SimpleAction saItensPropostaMoveDown;

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
                this.components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.saItensPropostaMoveUp = new SimpleAction(this.components);
            this.saItensPropostaMoveDown = new SimpleAction(this.components);
            this.saItensPropostaMoveUp.Caption = "Mover para cima";
            this.saItensPropostaMoveUp.Category = "RecordEdit";
            this.saItensPropostaMoveUp.ConfirmationMessage = null;
            this.saItensPropostaMoveUp.Id = "saItensPropostaMoveUp";
            this.saItensPropostaMoveUp.ImageName = "IconeUp";
            this.saItensPropostaMoveUp.Shortcut = null;
            this.saItensPropostaMoveUp.Tag = null;
            this.saItensPropostaMoveUp.TargetObjectsCriteria = null;
            this.saItensPropostaMoveUp.TargetViewId = null;
            this.saItensPropostaMoveUp.ToolTip = null;
            this.saItensPropostaMoveUp.TypeOfView = null;
            this.saItensPropostaMoveUp.Execute += new SimpleActionExecuteEventHandler(this.saItensPropostaMoveUp_Execute);
            this.saItensPropostaMoveDown.Caption = "Mover para baixo";
            this.saItensPropostaMoveDown.Category = "RecordEdit";
            this.saItensPropostaMoveDown.ConfirmationMessage = null;
            this.saItensPropostaMoveDown.Id = "saItensPropostaMoveDown";
            this.saItensPropostaMoveDown.ImageName = "IconeDown";
            this.saItensPropostaMoveDown.Shortcut = null;
            this.saItensPropostaMoveDown.Tag = null;
            this.saItensPropostaMoveDown.TargetObjectsCriteria = null;
            this.saItensPropostaMoveDown.TargetViewId = null;
            this.saItensPropostaMoveDown.ToolTip = null;
            this.saItensPropostaMoveDown.TypeOfView = null;
            this.saItensPropostaMoveDown.Execute += new SimpleActionExecuteEventHandler(this.saItensPropostaMoveDown_Execute);
        }

        public VC_Proposta_Itens_ListView_MudarOrdem()
        {
            this.InitializeComponent();
            this.RegisterActions(this.components);
            // The controller is active only for the view with this id. The handlers cast that
            // view's collection source to PropertyCollectionSource to reach the owning Proposta.
            this.TargetViewId = "Proposta_Itens_ListView_MudarOrdem";
        }

        private bool ItemSelecionado(ItemProposta i, SimpleActionExecuteEventArgs e)
        {
            // Items are matched by CodItemProposta rather than by reference, so an instance with
            // the same key counts as selected.
            foreach (ItemProposta o in e.SelectedObjects)
            {
                if (o.CodItemProposta == i.CodItemProposta)
                    return true;
            }

            return false;
        }

        private bool ItemMovido(ItemProposta i, List<ItemProposta> list)
        {
            foreach (ItemProposta o in list)
            {
                if (o.CodItemProposta == i.CodItemProposta)
                    return true;
            }

            return false;
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            ListViewProcessCurrentObjectController c = this.Frame.GetController<ListViewProcessCurrentObjectController>();
            if (c != null)
            {
                // Disabling under this controller's name stops a double-click or Enter from
                // opening an item during reordering. OnDeactivated removes only that key.
                c.ProcessCurrentObjectAction.Enabled[this.Name] = false;
            }
        }

        protected override void OnDeactivated()
        {
            ListViewProcessCurrentObjectController c = this.Frame.GetController<ListViewProcessCurrentObjectController>();
            if (c != null)
            {
                c.ProcessCurrentObjectAction.Enabled.RemoveItem(this.Name);
            }
            base.OnDeactivated();
        }

        private void saItensPropostaMoveUp_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            List<ItemProposta> moved = new List<ItemProposta>();

            Proposta prop = (((this.View as ListView).CollectionSource as PropertyCollectionSource).MasterObject as Proposta);

            if (prop != null)
            {
                prop.Itens.Sorting.Clear();
                prop.Itens.Sorting.Add(new SortProperty("OrdemItemProposta", DevExpress.Xpo.DB.SortingDirection.Ascending));

                // Each pass moves at most one item, so one pass per item gives every selected item
                // a chance at its single move.
                for (int j = 0; j < prop.Itens.Count; j++)
                {
                    List<ItemProposta> lista = new List<ItemProposta>(prop.Itens);

                    for (int i = 0; i < lista.Count; i++)
                    {
                        // The first item has no slot above it, so it is never moved up, though it
                        // can still be renumbered below.
                        if (i != 0)
                        {
                            if (this.ItemSelecionado(lista[i], e))
                            {
                                if (!this.ItemMovido(lista[i], moved))
                                {
                                    // A selected item directly below another selected one is not
                                    // swapped with it, so adjacent selected items do not trade
                                    // places.
                                    if (!this.ItemSelecionado(lista[i - 1], e))
                                    {
                                        // i - 1 + 1 is the 1-based position of the slot above.
                                        // Example: with orders 1, 2, 3 and the third item
                                        // selected, that item gets 2 and the second item gets 3.
                                        lista[i].OrdemItemProposta = i - 1 + 1;
                                        lista[i - 1].OrdemItemProposta = i + 1;

                                        lista[i - 1].Save();
                                        lista[i].Save();

                                        moved.Add(lista[i]);

                                        // Because the pass ends here, items after the swap are not
                                        // renumbered in this pass.
                                        break;
                                    }
                                }
                            }
                        }

                        // An item walked past is rewritten with its 1-based position i + 1 when
                        // it holds another value.
                        if (lista[i].OrdemItemProposta != i + 1)
                        {
                            lista[i].OrdemItemProposta = i + 1;
                            lista[i].Save();
                        }
                    }
                }
            }
        }

        private void saItensPropostaMoveDown_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            List<ItemProposta> moved = new List<ItemProposta>();

            Proposta prop = (((this.View as ListView).CollectionSource as PropertyCollectionSource).MasterObject as Proposta);

            if (prop != null)
            {
                prop.Itens.Sorting.Clear();
                prop.Itens.Sorting.Add(new SortProperty("OrdemItemProposta", DevExpress.Xpo.DB.SortingDirection.Ascending));

                for (int j = 0; j < prop.Itens.Count; j++)
                {
                    List<ItemProposta> lista = new List<ItemProposta>(prop.Itens);

                    // This mirrors the move-up pass but walks from the end, so the last item,
                    // which has no slot below it, is only renumbered.
                    for (int i = lista.Count - 1; i >= 0; i--)
                    {
                        if (i != lista.Count - 1)
                        {
                            if (this.ItemSelecionado(lista[i], e))
                            {
                                if (!this.ItemMovido(lista[i], moved))
                                {
                                    if (!this.ItemSelecionado(lista[i + 1], e))
                                    {
                                        // i + 1 + 1 is the 1-based position of the slot below.
                                        // Example: with orders 1, 2, 3 and the first item
                                        // selected, that item gets 2 and the second item gets 1.
                                        lista[i].OrdemItemProposta = i + 1 + 1;
                                        lista[i + 1].OrdemItemProposta = i + 1;
                                        lista[i].Save();
                                        lista[i + 1].Save();

                                        moved.Add(lista[i]);

                                        break;
                                    }
                                }
                            }
                        }

                        // Items walked past get their 1-based position, so gaps or duplicates in
                        // OrdemItemProposta are closed as the pass goes.
                        if (lista[i].OrdemItemProposta != i + 1)
                        {
                            lista[i].OrdemItemProposta = i + 1;
                            lista[i].Save();
                        }


                    }
                }
            }
        }
    }
}
