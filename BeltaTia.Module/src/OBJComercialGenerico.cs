/*
 * Defines a generic product or service that is priced either at a fixed amount or from cost,
 * margin and tax. New records start in fixed mode. The ModoPreco choice drives appearance rules
 * that hide the fields of the other mode, and ImmediatePostData on ModoPreco makes the view
 * re-evaluate those rules as soon as the user changes it. The overridden descriptive members
 * supply the item's name, notes, type tag, grid caption and icon. TipoItemProposta returns
 * ItemOBJGenerico as its item type.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Utils;
using DevExpress.Persistent.Validation;
using System.Drawing;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.ConditionalAppearance;

namespace BeltaTia.Module
{
    public class OBJComercialGenerico : BeltaTia.Module.OBJComercial, BeltaTia.Module.IPreco
    {
        private string _Nome;
        private string _Observ;
        private BasePreco _modoPreco;
        private decimal _PrecoFixo;
        private decimal _Custo;
        private int _Margem;

        public OBJComercialGenerico(Session session) : base(session) { }
        /// <summary>
        /// In XPO this runs only when a new object is created, not when one is loaded, so stored
        /// records keep their saved mode while new ones default to Fixo.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            ModoPreco = BasePreco.Fixo;
        }

        public override string DescOBJComercial
        {
            get { return Nome; }
        }

        public override string Detalhe
        {
            get { return Observ; }
        }

        /// <summary>
        /// The price description is hidden in Fixo mode. Its text comes from Preco.PegaDescPreco,
        /// called with this object.
        /// </summary>
        [Appearance("caDescPreco", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
        public override string DescPreco
        {
            get { return Preco.PegaDescPreco(this); }
        }

        public override string Tipo
        {
            get { return "GENERICO"; }
        }

        public override string DescCabecalhoGrid
        {
            get { return "Outros Produtos / Serviços"; }
        }

        public override string DetalheGrid
        {
            get { return ""; }
        }

        /// <summary>
        /// The image and the web URL both come from the same IconeProduto entry in the image
        /// loader.
        /// </summary>
        public override Image GetImage(out string imageName)
        {
            imageName = "IconeProduto";
            return ImageLoader.Instance.GetImageInfo(imageName).Image;
        }

        public override string ImageUrl
        {
            get
            {
                string imageName = "IconeProduto";
                return ImageLoader.Instance.GetImageInfo(imageName).ImageUrl;
            }
        }

        public override string Identificacao
        {
            get { return Nome; }
        }

        /// <summary>
        /// Nome is both the display text and the identification, so uniqueness is enforced twice:
        /// by a validation rule on save and by a unique database index.
        /// </summary>
        [RuleRequiredField("", DefaultContexts.Save)]
        [RuleUniqueValue(DefaultContexts.Save)]
        [Indexed(Unique = true)]
        [ImmediatePostData(true)]
        public string Nome
        {
            get { return _Nome; }
            set { SetPropertyValue<string>("Nome", ref _Nome, value); }
        }

        [Size(SizeAttribute.Unlimited)]
        public string Observ
        {
            get { return _Observ; }
            set { SetPropertyValue<string>("Observ", ref _Observ, value); }
        }

        [ImmediatePostData()]
        public BasePreco ModoPreco
        {
            get { return _modoPreco; }
            set { SetPropertyValue<BasePreco>("ModoPreco", ref _modoPreco, value); }
        }

        /// <summary>
        /// PrecoFixo is shown only outside Custo mode. Custo, Margem and Imposto below are shown
        /// only outside Fixo mode, so each mode sees its own inputs.
        /// </summary>
        [Appearance("caPreco", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Custo'")]
        public decimal PrecoFixo
        {
            get { return _PrecoFixo; }
            set { SetPropertyValue("PrecoFixo", ref _PrecoFixo, value); }
        }

        [Appearance("caPrecoCusto", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
        public decimal Custo
        {
            get { return _Custo; }
            set { SetPropertyValue("Custo", ref _Custo, value); }
        }

        [Appearance("caPrecoMargem", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
        public int Margem
        {
            get { return _Margem; }
            set { SetPropertyValue("Margem", ref _Margem, value); }
        }

        public Type TipoItemProposta()
        {
            return typeof(ItemOBJGenerico);
        }

        [Appearance("caImposto", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
        [NonPersistent]
        public decimal Imposto
        {
            get
            {
                // Not stored. Read from the current user's business unit, and 0 when there is no
                // user, the user is not a Usuario or has no unit. The empty setter lets the view
                // bind to it without storing anything.
                Usuario user = SecuritySystem.CurrentUser as Usuario;
                if (user != null && user.UN != null)
                    return user.UN.ImpostoTotal;

                return 0;
            }
            set { }
        }
    }
}
