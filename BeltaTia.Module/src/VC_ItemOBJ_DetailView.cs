using System;
using DevExpress.ExpressApp;

namespace BeltaTia.Module
{
    /// <summary>
    /// A line takes its product's catalogue data (price mode, prices, limits, turnaround and a
    /// package's sub-items) when the product is picked on its form; a test item then takes its
    /// turnaround again (SetPrazoReal).
    /// </summary>
    public class VC_ItemOBJ_DetailView : ViewController
    {
        public VC_ItemOBJ_DetailView()
        {
            this.TargetViewType = ViewType.DetailView;
            this.TargetObjectType = typeof(ItemOBJ);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
            View.ObjectSpace.ObjectChanged += ObjectSpace_ObjectChanged;
        }

        void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e)
        {
            if (e.Object == View.CurrentObject && e.PropertyName == "CodOBJComercial" && e.NewValue != null)
            {
                ItemOBJ linha = (ItemOBJ)e.Object;
                linha.CopiaDadosOBJComercial();
                if (linha.CodItemProposta is ItemPropostaEnsaio) linha.CodItemProposta.SetPrazoReal();
            }
        }

        protected override void OnDeactivated()
        {
            View.ObjectSpace.ObjectChanged -= ObjectSpace_ObjectChanged;
            base.OnDeactivated();
        }
    }
}
