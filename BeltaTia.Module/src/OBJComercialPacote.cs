/*
 * A package is a commercial object that owns a set of PacoteOBJ items and is priced either at a
 * fixed price or from cost plus margin, chosen by ModoPreco. Appearance rules hide the fields of
 * whichever mode is not in use. SomatoriaPrecoProdutos totals the prices of the items, and every
 * collection the object creates is hooked to ListChanged, so any change to Objetos raises a change
 * notification for that total. Imposto is not stored; it is read from the current user's UN on
 * each access. OBJComercialPacoteRule runs on Save and compares the package price with ValorMinimo
 * only when IncompletoUsarPrecoSubItens is set.
 */
using System;
using System.Linq;
using System.Drawing;
using System.Text;
using System.ComponentModel;
using DevExpress.Persistent.Base;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using System.Reflection;
using DevExpress.ExpressApp.DC;
using TalnerenLib;
using System.Collections.ObjectModel;
using BeltaTia.Module;

namespace BeltaTia.Module
{
    /// <summary>
    /// Package of commercial objects; priced at a fixed price or at cost plus margin, chosen by
    /// ModoPreco.
    /// </summary>
    public class OBJComercialPacote : OBJComercial, IPreco
    {
        public OBJComercialPacote(Session session) : base(session) { }

        /// <summary>
        /// AfterConstruction runs only for objects created in code, not for ones loaded from the
        /// database, so saved packages keep their stored ModoPreco.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // New packages start with fixed pricing, which hides the cost, margin and tax fields.
            ModoPreco = BasePreco.Fixo;
        }

        /// <summary>
        /// The package has no description of its own; it uses Nome, as Identificacao does.
        /// </summary>
        public override string DescOBJComercial
        {
            get { return this.Nome; }
        }

        public override string Detalhe
        {
            get { return ""; }
        }

        /// <summary>
        /// The text comes from Preco.PegaDescPreco, which is given the whole package. It is hidden
        /// in fixed mode.
        /// </summary>
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caDescPreco", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
        public override string DescPreco
        {
            get
            {
                return Preco.PegaDescPreco(this);
            }
        }

        public override string Tipo
        {
            get { return "PACOTE";}
        }

        public override string DescCabecalhoGrid
        {
            get { return "Pacotes"; }
        }

        public override string DetalheGrid
        {
            get
            {
                StringBuilder s = new StringBuilder();
                // Only items that are analyses are listed; other commercial objects in the package
                // are skipped.
                foreach (PacoteOBJ po in Objetos)
                {
                    // Each item goes through its commercial object's AsAnalise; names are joined
                    // with ", ", e.g. "A, B".
                    if (po.CodObjComercial.AsAnalise != null)
                    {
                        if (s.Length > 0)
                            s.Append(", ");
                        s.Append(po.CodObjComercial.AsAnalise.Analise.DESCANALI);
                    }
                }
                return s.ToString();
            }
        }

        /// <summary>
        /// Both GetImage and ImageUrl resolve the same "IconePacote" image name through the
        /// ImageLoader, so every view shows the same icon.
        /// </summary>
        public override System.Drawing.Image GetImage(out string imageName)
        {
            imageName = "IconePacote";
            return DevExpress.ExpressApp.Utils.ImageLoader.Instance.GetImageInfo(imageName).Image;
        }

        public override string ImageUrl
        {
            get
            {
                string imgname = "IconePacote";
                return DevExpress.ExpressApp.Utils.ImageLoader.Instance.GetImageInfo(imgname).ImageUrl;
            }
        }

        public override string Identificacao
        {
            get {
                return this.Nome;
            }
        }


        /// <summary>
        /// Aggregated makes the PacoteOBJ items part of the package, so they are saved and deleted
        /// along with it.
        /// </summary>
        [Association("PacoteOBJ-OBJComercialPacote", typeof(PacoteOBJ)), Aggregated]
        public XPCollection<PacoteOBJ> Objetos
        {
            get { return GetCollection<PacoteOBJ>("Objetos"); }
        }

        private string _Nome;
        /// <summary>
        /// Nome must be filled and unique among packages on Save. ImmediatePostData posts each edit
        /// at once, so values derived from Nome, such as DescOBJComercial, refresh right away.
        /// </summary>
        [RuleRequiredField(DefaultContexts.Save)]
        [RuleUniqueValueAttribute(DefaultContexts.Save)]
        [ImmediatePostData(true)]
        public string Nome
        {
            get
            {
                return _Nome;
            }
            set
            {
                SetPropertyValue("Nome", ref _Nome, value);
            }
        }

        private BasePreco _modoPreco;
        /// <summary>
        /// ImmediatePostData posts a mode change at once, so the appearance rules that hide the
        /// fields of the other mode are evaluated again immediately.
        /// </summary>
        [ImmediatePostData]
        public BasePreco ModoPreco
        {
            get
            {
                return _modoPreco;
            }
            set
            {
                SetPropertyValue("ModoPreco", ref _modoPreco, value);
            }
        }


        private decimal _Custo;
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caPrecoCusto", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
        public decimal Custo
        {
            get
            {
                return _Custo;
            }
            set
            {
                SetPropertyValue("Custo", ref _Custo, value);
            }
        }

        private int _Margem;
        /// <summary>
        /// Margem is an integer percentage of the sale price, not of cost; see how
        /// SomatoriaPrecoProdutos turns cost and margin into a price.
        /// </summary>
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caPrecoMargem", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
        public int Margem
        {
            get
            {
                return _Margem;
            }
            set
            {
                SetPropertyValue("Margem", ref _Margem, value);
            }
        }

        private decimal _PrecoFixo;
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caPreco", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Custo'")]
        public decimal PrecoFixo
        {
            get
            {
                return _PrecoFixo;
            }
            set
            {
                SetPropertyValue("PrecoFixo", ref _PrecoFixo, value);
            }
        }

        private decimal _ValorMinimo;
        /// <summary>
        /// ValorMinimo is used only by OBJComercialPacoteRule, and only when
        /// IncompletoUsarPrecoSubItens is set.
        /// </summary>
        public decimal ValorMinimo
        {
            get { return _ValorMinimo; }
            set { SetPropertyValue("ValorMinimo", ref _ValorMinimo, value); }
        }
        /// <summary>
        /// The total is shown in gray and hidden while the package has no items.
        /// </summary>
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caSomatoriaPrecoProdutos", FontColor = "Gray")]        
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caSomatoriaPrecoProdutos_Visibility", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide, Criteria = "Objetos.Count <= 0")]
        public decimal SomatoriaPrecoProdutos
        {
            get
            {
                decimal retorno = 0;
                foreach (PacoteOBJ itemPacote in Objetos)
                {
                    // Items deleted but not yet committed are still in the collection and must not
                    // count.
                    if (!itemPacote.IsDeleted)
                    {
                        // Items whose commercial object does not implement IPreco add nothing to
                        // the total.
                        IPreco objPreco = itemPacote.CodObjComercial as IPreco;                        
                        if (objPreco != null)
                        {
                            // A cost-based item is priced by grossing cost up to the margin on the
                            // sale price, e.g. cost 80 with margin 20 gives 80 / 0.8 = 100. A
                            // margin of 100 adds nothing, as it gives no price.
                            if (objPreco.ModoPreco == BasePreco.Fixo)
                                retorno += objPreco.PrecoFixo;
                            else if (objPreco.Margem != 100)
                                retorno += (objPreco.Custo / (1-((decimal)objPreco.Margem / (decimal)100)));
                        }
                    }
                }
                return retorno;
            }
        }

        /// <summary>
        /// Every collection of this object is hooked up so that the computed total can be
        /// refreshed.
        /// </summary>
        protected override XPCollection<T> CreateCollection<T>(XPMemberInfo property)
        {
            XPCollection<T> result = base.CreateCollection<T>(property);
            result.ListChanged += new ListChangedEventHandler(coll_ListChanged);
            return result;
        }

        private void coll_ListChanged(object sender, ListChangedEventArgs e)
        {
            // Only changes to Objetos affect the total; other collections are ignored.
            if (sender == Objetos)
            {
                // Raises a change notification for the total so that bound views re-read it.
                OnChanged("SomatoriaPrecoProdutos");
            }
        }
        
        /// <summary>
        /// Returns the ItemOBJPacote type itself, not an instance.
        /// </summary>
        public Type TipoItemProposta()
        {
            return typeof(ItemOBJPacote);
        }
   
        // no pacote, o imposto não é variavel
        [NonPersistent]
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caImposto", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
        public decimal Imposto
        {
            get {
                // Computed on each read for the signed-in user: 0 when the current user is not a
                // Usuario or has no UN, otherwise the UN's ImpostoTotal. The setter discards any
                // value, so nothing assigned here is kept.
                Usuario user = SecuritySystem.CurrentUser as Usuario;
                if (user != null && user.UN != null)
                {
                    return user.UN.ImpostoTotal;
                }
                return 0;                
            }
            set {}
        }
        
        private bool _IncompletoUsarPrecoSubItens;
        /// <summary>
        /// The flag is hidden in cost mode, but it keeps its value there, and the rule below also
        /// checks the cost branch when it is set.
        /// </summary>
        [DevExpress.ExpressApp.ConditionalAppearance.Appearance("caIncomplUsarPrecSubItm", Visibility = DevExpress.ExpressApp.Editors.ViewItemVisibility.Hide, Criteria = "ModoPreco='Custo'")]
        [ImmediatePostData]
        public bool IncompletoUsarPrecoSubItens
        {
            get
            {
                return _IncompletoUsarPrecoSubItens;
            }
            set
            {
                SetPropertyValue("IncompletoUsarPrecoSubItens", ref _IncompletoUsarPrecoSubItens, value);
            }
        }
    }

    [CodeRule]
    public class OBJComercialPacoteRule : RuleBase<OBJComercialPacote>
    {
        /// <summary>
        /// Names ValorMinimo as the property the rule uses, so a failed check is reported against
        /// that field.
        /// </summary>
        public override ReadOnlyCollection<string> UsedProperties
        {
            get
            {
                return new ReadOnlyCollection<string>(new String[] { "ValorMinimo" });
            }
        }

        public OBJComercialPacoteRule()
            : base("ValidaPrecos", "Save")
        {
            // The rule must also run when ValorMinimo is zero.
            Properties.SkipNullOrEmptyValues = false;
        }

        /// <summary>
        /// Like the parameterless constructor, this one turns off skipping of null or empty values,
        /// so zero values are still checked.
        /// </summary>
        public OBJComercialPacoteRule(IRuleBaseProperties properties)
            : base(properties)
        {
            properties.SkipNullOrEmptyValues = false;
        }

        /// <summary>
        /// The minimum price is checked only when IncompletoUsarPrecoSubItens is set. With cost
        /// pricing, the raw cost is compared with the minimum, not the grossed-up price.
        /// </summary>
        protected override bool IsValidInternal(OBJComercialPacote target, out string errorMessageTemplate)
        {            
            // The message is loaded before any check and cleared only when the flag is set and the
            // price passes. For example, with the flag set, fixed mode, PrecoFixo 90 and
            // ValorMinimo 100, the rule fails with this message; with PrecoFixo 120 it passes.
            errorMessageTemplate = DevExpress.ExpressApp.Utils.CaptionHelper.GetLocalizedText("ValidationsRule", "ValorMinimoMenorValor");
            if (target.IncompletoUsarPrecoSubItens)
            {
                if (target.ModoPreco == BasePreco.Fixo && target.PrecoFixo < target.ValorMinimo)
                {
                    return false;                    
                }
                else if (target.ModoPreco == BasePreco.Custo && target.Custo < target.ValorMinimo)
                {
                    return false;
                }
                else
                    errorMessageTemplate = string.Empty;
            }
            return true;
        }        
    }
}
