using System;
using System.Linq;
using System.Text;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.Editors;
using System.ComponentModel;
using DevExpress.Xpo.Metadata;

using DevExpress.ExpressApp.Security.Strategy;
using TalnerenLib;


namespace BeltaTia.Module
{
    /// <summary>
    /// Deletes remove rows physically instead of marking them, and no optimistic-locking field is
    /// kept.
    /// </summary>
    [DeferredDeletion(false), OptimisticLocking(false)]
    public class ItemOBJPacote : ItemOBJ, IPreco
    {
        private BasePreco _modoPreco;
        private decimal _PrecoFixo;
        private decimal _Custo;
        private int _Margem;

        /// <summary>
        /// Holds the result of CalcNovaPorcentDesconto for CalcValorUnitario to read; it is not
        /// stored in the database.
        /// </summary>
        [NonPersistent]
        private decimal valorDosItens;

        public ItemOBJPacote(Session session) : base(session) { }

        public ItemOBJPacote(Session session, OBJComercialPacote Obj)
            : base(session, Obj)
        {

        }

        public ItemOBJPacote(Session session, OBJComercial Obj)
            : base(session, Obj)
        {

        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
        }

        /// <summary>
        /// Any exception in either path, such as a division by zero or a null ValorUnitario, makes
        /// the result 0 and sets ValorDoItem to 0.
        /// </summary>
        public override decimal? CalcValor()
        {
            decimal preco;

            try
            {
                // Live pricing applies only while the proposal version is Parcial and
                // BELTATIA_DESCONTOPACOTEPORPESO is "S". Otherwise the else branch reprices from
                // the stored ValorUnitario and DescontoConsiderado.
                if (CodItemProposta.CodProposta.VersaoStatus == StatusVersao.Parcial && CFGNetC.ObterValor(Session, "BELTATIA_DESCONTOPACOTEPORPESO") == "S")
                {
                    if (IncompletoUsarPrecoSubItens)
                    {
                        decimal modalidadePreco = (this).ModoPreco == BasePreco.Custo ? ((this).Custo) : ((this).PrecoFixo);

                        // This is the share of the package still included. For example, included
                        // items worth 600 out of 800 give 0.75.
                        decimal percentualAnalises = (this).ValorAnalisesRemanescentes / (this).ValorTodasAnalises;

                        decimal descontoN = (this).AplicarDesconto ? (this).Desconto : 0;

                        valorDosItens = 0;
                        // The discount is scaled by the included share as well. With price 1000,
                        // share 0.75 and a 10% discount, this gives 1000*0.75*(1-0.075) = 693.75.
                        preco  = modalidadePreco * percentualAnalises * (1 - descontoN / 100M * percentualAnalises);
                                                
                        // In this branch ValorMinimo is compared with the per-unit value, before
                        // it is multiplied by Qtd.
                        if (preco < (this).ValorMinimo)
                        {
                            minimoAtingido = true;
                            preco = (this).ValorMinimo;
                            DescontoConsiderado = (this).ValorUnitario != 0 ? 100M - ((this).ValorMinimo * 100M) / (this).ValorUnitario.Value : DescontoConsiderado;
                        }
                        else
                        {
                            // Expresses the achieved price as an effective discount against
                            // ValorUnitario. With ValorUnitario 800 and price 693.75, the result
                            // is 100-86.71875 = 13.28125.
                            DescontoConsiderado = (this).ValorUnitario != 0 ? 100M - (preco * 100M) / (this).ValorUnitario.Value : DescontoConsiderado;
                            minimoAtingido = false;
                        }
                        
                        preco = preco * Convert.ToDecimal(this.Qtd);
                        ValorDoItem = preco;
                    }
                    else
                    {

                        // Here the minimum is checked against the total after Qtd is applied, and
                        // DescontoConsiderado keeps the nominal Desconto even when the minimum
                        // replaces the price.
                        if ((this).AplicarDesconto)
                        {
                            preco = 
                            Preco.CalculaPreco(this) * (100M - (this).Desconto) / 100M * ((decimal)this.Qtd);
                        }
                        else
                        {
                            preco =
                            Preco.CalculaPreco(this) * ((decimal)this.Qtd);
                        }
                           
                        minimoAtingido = preco < (this).ValorMinimo;
                        DescontoConsiderado = (this).Desconto;

                        if (minimoAtingido)
                        {
                            preco = (this).ValorMinimo;
                        }

                    }

                    return preco;
                    
                }
                else
                {
                    if ((this).AplicarDesconto)
                    {
                        // Reprices from the stored ValorUnitario and DescontoConsiderado. A null
                        // ValorUnitario throws here, and the catch below then returns 0.
                        preco = (this).ValorUnitario.Value * (100M - DescontoConsiderado) / 100M * ((decimal)this.Qtd);
                    }
                    else
                    {
                        preco = (this).ValorUnitario.Value * ((decimal)this.Qtd);
                    }

                    // ValorDoItem receives the total before the minimum is applied, so it can
                    // differ from the value returned.
                    ValorDoItem = preco;

                    minimoAtingido = preco < (this).ValorMinimo;
                    if (minimoAtingido)
                    {
                        preco = (this).ValorMinimo;
                        // The effective discount is taken from the per-unit ValorMinimo against
                        // ValorUnitario, without Qtd.
                        DescontoConsiderado = (this).ValorUnitario != 0 ? 100M - (this).ValorMinimo * 100M / (this).ValorUnitario.Value : DescontoConsiderado;
                    }

                    return preco;
                }

            }
            catch
            {
                ValorDoItem = 0;
                return 0;
            }
        }

        /// <summary>
        /// Gives the package price for the included share, times quantity. For example, share 0.75,
        /// price 1000 and Qtd 2 give 1500.
        /// </summary>
        public decimal? CalcValorPacoteSemAnalises()
        {
            decimal? porcentagem = CalcPorcentagemSemAnalises();
            decimal custo = Preco.CalculaPreco(this);
            decimal? total = porcentagem * custo;

            return total * (decimal)this.Qtd;
        }

        public decimal? CalcPorcentagemSemAnalises()
        {
            decimal ValorTotalAnalises = ValorTodasAnalises;
            // Each included price is divided by the total of all sub-items. An empty Objetos gives
            // 0, while a zero total with any included item throws, and nothing here catches it.
            decimal Soma = (from c in Objetos
                            select c.Preco / ValorTotalAnalises).Sum();
            return Soma;
        }


        public override decimal? CalcValorUnitario()
        {
            // Called only for its side effect of refreshing valorDosItens. Its returned discount
            // amount is discarded.
            CalcNovaPorcentDesconto();

            if (IncompletoUsarPrecoSubItens)
            {
                // With sub-item pricing, ValorMinimo acts as a floor on the proportional value.
                return valorDosItens < ValorMinimo ? (this).ValorMinimo : valorDosItens;
            }
            
            return (this).ModoPreco == BasePreco.Custo ? Custo : PrecoFixo;

        }

        public decimal ValorTodasAnalises
        {
            get
            {
                // Counts excluded sub-items as well, which makes it the denominator for every
                // share calculation.
                return TodosObjetos.Sum(c => c.Preco);
            }
        }
        public decimal ValorAnalisesRemanescentes
        {
            get
            {
                return Objetos.Sum(c => c.Preco);
            }
        }

        public decimal? CalcNovaPorcentDesconto()
        {
            valorDosItens = 0;

            decimal modalidadePreco = (this).ModoPreco == BasePreco.Custo ? Custo : PrecoFixo;

            // Prices each included sub-item and adds its proportional share of the package price
            // to valorDosItens.
            foreach (ItemOBJPacoteOBJ item in Objetos)
            {
                // Only sub-items with no price yet are filled in. The value is written back to the
                // persistent sub-item.
                if (item.Preco == 0)
                {
                    // Takes the first PacoteOBJ whose commercial object matches this sub-item's.
                    PacoteOBJ pac = Session.FindObject<PacoteOBJ>
                    (CriteriaOperator.Parse("CodObjComercial = ?", item.CodObjComercial));
                                        
                    if (pac != null)
                    {
                        IPreco aux = pac.CodObjComercial as IPreco;

                        if (aux != null)
                        {
                            try
                            {
                                if (aux.ModoPreco == BasePreco.Fixo)
                                {
                                    item.Preco = aux.PrecoFixo;
                                }
                                else
                                {
                                    // The price is marked up so that Margem is a percentage of the
                                    // selling price. Custo 60 with Margem 40 gives 100. A Margem
                                    // of 100 divides by zero and falls through to 0.
                                    item.Preco = aux.Custo / (1 - aux.Margem / 100M);
                                }
                            }
                            catch
                            {
                                item.Preco = 0;
                            }
                        }
                    }

                }


                try {
                    // The item's share of the package price. With a package of 1000 and an item of
                    // 200 out of 800 in total, this adds 250. When the total is zero, the catch
                    // leaves the sum unchanged.
                    valorDosItens += (modalidadePreco * item.Preco) / ValorTodasAnalises;
                }
                catch {
                    valorDosItens = valorDosItens;
                }


                
            }

            // Without sub-item pricing, the accumulated sum is thrown away and the full package
            // price is used.
            if (!IncompletoUsarPrecoSubItens)
            {
                valorDosItens = (this).ModoPreco == BasePreco.Custo ? Custo : PrecoFixo;
            }

            // Returns the discount amount, not a percentage. A Desconto of 10 on 750 gives 75.
            return Desconto * valorDosItens / 100;

        }
        public BasePreco ModoPreco
        {
            get
            {
                return _modoPreco;
            }
            set
            {
                // SetPropertyValue raises XPO change notifications, so bound editors and dirty
                // tracking see the new mode.
                SetPropertyValue<BasePreco>("ModoPreco", ref _modoPreco, value);
            }
        }

        public decimal PrecoFixo
        {
            get { return _PrecoFixo; }
            set { SetPropertyValue("PrecoFixo", ref _PrecoFixo, value); }
        }
        public decimal Custo
        {
            get { return _Custo; }
            set { SetPropertyValue("Custo", ref _Custo, value); }
        }
        /// <summary>
        /// Margem is a whole-number percentage.
        /// </summary>
        public int Margem
        {
            get { return _Margem; }
            set { SetPropertyValue("Margem", ref _Margem, value); }
        }

        public override void CopiaDadosOBJComercial()
        {
            // Does nothing unless the linked commercial object is a package.
            OBJComercialPacote obj = this.CodOBJComercial as OBJComercialPacote;
            if (obj != null)
            {
                Preco.Copy(obj, this);

                // Existing sub-items, included or not, are deleted before the package's analyses
                // are copied. All copied items start as included.
                this.Session.Delete(this.TodosObjetos);
                foreach (PacoteOBJ o in obj.Objetos)
                {
                    ItemOBJPacoteOBJ item = new ItemOBJPacoteOBJ(this.Session);
                    item.CodItemOBJ = this;

                    item.CodObjComercial = o.CodObjComercial;
                    item.DescGrupo = o.DescGrupo;
                    item.Incluido = true;
                    item.Preco = Preco.CalculaPreco(o.CodObjComercial as IPreco);
                }

                // These flags are copied after the sub-items so that later price calculations use
                // the package's settings.
                this.IncompletoUsarPrecoSubItens = obj.IncompletoUsarPrecoSubItens;
                this.ValorMinimo = obj.ValorMinimo;                
            }
        }

        public Type TipoItemProposta()
        {
            return typeof(ItemOBJPacote);
        }

        XPCollection<ItemOBJPacoteOBJ> _Objetos;
        public XPCollection<ItemOBJPacoteOBJ> Objetos
        {
            get
            {
                if (_Objetos == null)
                {
                    _Objetos = new XPCollection<ItemOBJPacoteOBJ>(this.TodosObjetos, new BinaryOperator("Incluido", true));
                }
                return _Objetos;
            }
        }

        [Association("ItemOBJPacoteOBJ-ItemOBJPacote"), 
        Aggregated]
        public XPCollection<ItemOBJPacoteOBJ> TodosObjetos
        {
            get {
                XPCollection<ItemOBJPacoteOBJ> ret = GetCollection<ItemOBJPacoteOBJ>("TodosObjetos");
                // The filter is cleared so that callers such as ValorTodasAnalises and the Objetos
                // view start from every sub-item.
                ret.Filter = null;

                return GetCollection<ItemOBJPacoteOBJ>("TodosObjetos"); 
            }
        }

        public override string GetDetalheGrid()
        {
            StringBuilder sb = new StringBuilder();
            // Sorting is applied to the cached Objetos collection itself and stays in effect until
            // that cache is rebuilt.
            Objetos.Sorting.Clear();
            Objetos.Sorting.Add(new SortProperty("CodObjComercial.DescOBJComercial", DevExpress.Xpo.DB.SortingDirection.Ascending));
            foreach (ItemOBJPacoteOBJ _o in Objetos)
            {
                if (_o.CodObjComercial != null)
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(", ");
                    }
                    // Generic objects show their Nome; any other object is read as an analysis and
                    // shows its description. Items without a commercial object are skipped.
                    if (_o.CodObjComercial.AsGenerico != null)
                    {
                        sb.Append(_o.CodObjComercial.AsGenerico.Nome);
                    }
                    else
                    {
                        sb.Append(_o.CodObjComercial.AsAnalise.Analise.DESCANALI);
                    }
                }
            }
            return sb.ToString();
        }

        private bool _IncompletoUsarPrecoSubItens;
        public bool IncompletoUsarPrecoSubItens
        {
            get
            {
                return _IncompletoUsarPrecoSubItens;
            }
            set
            {
                SetPropertyValue<bool>("IncompletoUsarPrecoSubItens", ref _IncompletoUsarPrecoSubItens, value);
            }
        }

        private decimal _ValorMinimo;
        public decimal ValorMinimo
        {
            get { return _ValorMinimo; }
            set { SetPropertyValue("ValorMinimo", ref _ValorMinimo, value); }
        }
       

        [NonPersistent] 
        public bool minimoAtingido;

        protected override XPCollection<T> CreateCollection<T>(XPMemberInfo property)
        {
            XPCollection<T> coll = base.CreateCollection<T>(property);
            coll.ListChanged += new ListChangedEventHandler(coll_ListChanged);
            return coll;
        }

        private void coll_ListChanged(object sender, ListChangedEventArgs e)
        {
            if (sender == this.TodosObjetos)
                _Objetos = null;
        }
    }
}
