/*
 * Models a line item of a commercial proposal, stored through XPO, and derives its prices, margin
 * and test deadline from the ItemOBJ products aggregated under it. The abstract ItemProposta holds
 * the product collection and the discount fields. Its calculated properties walk OBJs each time
 * they are read, so nothing is cached. ItemPropostaEnsaio adds a matrix and deadline fields, which
 * the base class reaches through AsItemEnsaio. The first save assigns a sequence number, and
 * SetPrazoReal, MaiorPrazoProdutos and the CodMatriz setter keep Prazo and PrazoReal in step
 * according to the BELTATIA_PRAZOPORENSAIO setting.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
namespace BeltaTia.Module
{
	/// <summary>
	/// DeferredDeletion(false) makes a delete remove the row instead of marking it, and
	/// OptimisticLocking(false) turns off the lock check on update.
	/// </summary>
	[DeferredDeletion(false)]
	[OptimisticLocking(false)]
	public abstract class ItemProposta : XPCustomObject
	{
		private int _CodItemProposta;
		private Proposta _CodProposta;
		private string _DescitemProposta;
		private Grupoitemproposta _Codgrupoitemproposta;
		private int _OrdemItemProposta;
		private decimal _Desconto;
		private bool _AplicarDesconto;
		private bool _AnomaliaUrgente;
		private bool _ConformidadeLaudo;
		
        public ItemProposta(DevExpress.Xpo.Session session) : base(session) { }

	[Browsable(false)]
	[Key(true)]
	public int CodItemProposta { 
		get {
			return _CodItemProposta;
		}
		set {
			SetPropertyValue<int>("CodItemProposta", ref _CodItemProposta, value);
		}
	}
	
	[Association("ItemProposta-Proposta")]
	public BeltaTia.Module.Proposta CodProposta { 
		get {
			return _CodProposta;
		}
		set {
			SetPropertyValue<Proposta>("CodProposta", ref _CodProposta, value);
		}
	}
	public string DescitemProposta { 
		get {
			return _DescitemProposta;
		}
		set {
			SetPropertyValue<string>("DescitemProposta", ref _DescitemProposta, value);
		}
	}
	public BeltaTia.Module.Grupoitemproposta Codgrupoitemproposta { 
		get {
			return _Codgrupoitemproposta;
		}
		set {
			SetPropertyValue<Grupoitemproposta>("Codgrupoitemproposta", ref _Codgrupoitemproposta, value);
		}
	}
	public string OrdemDescItemProposta {
		// Writes the order as at least two zero-padded digits, then the description; for example,
		// order 3 with "Coleta" gives "03 - Coleta".
		get { return string.Format("{0:00} - {1}", OrdemItemProposta, DescitemProposta); }
	}
	public int OrdemItemProposta { 
		get {
			return _OrdemItemProposta;
		}
		set {
			SetPropertyValue<int>("OrdemItemProposta", ref _OrdemItemProposta, value);
		}
	}

	/// <summary>
	/// Aggregated makes the ItemOBJ rows part of this item, so they are deleted along with it.
	/// </summary>
	[Association("ItemOBJ-ItemProposta"), Aggregated]
	public XPCollection<BeltaTia.Module.ItemOBJ> OBJs {
		get {
			return GetCollection<BeltaTia.Module.ItemOBJ>("OBJs");
		}
	}

		[NonPersistent()]
		public decimal? Valor
		{
			get 
			{
				// When AplicarDesconto is set, Desconto is a percentage off the total. For
				// example, ValorTotal 200 with Desconto 10 gives 200 * 90 / 100 = 180; otherwise
				// the total is returned unchanged.
				return (AplicarDesconto == true) ? (ValorTotal * (new decimal(100) - Desconto)) / new decimal(100) : ValorTotal;
			}
		}

		[NonPersistent()]
		public decimal? ValorTotal
		{
			get
			{
				//Corrige erro - Tentando pegar a soma depois de deletado
                if (!this.IsInvalidated && IsDeleted)
						return 0;

					decimal _total = 0;
				// A product with a null Valor counts as zero, and an item with no products totals
				// 0.
				foreach (ItemOBJ ITEM in OBJs)
				{
					_total += ((ITEM.Valor == null) ? 0 : ITEM.Valor.Value);
				}

				return _total;
			}
		}

		[NonPersistent()]
		public int? OrdemItemRelat
		{
			get
			{
				// Loads every item of the same proposal, matched by its proposal code, to find the
				// smallest order in this item's group.
				DevExpress.Xpo.XPCollection<ItemProposta> ITs = new XPCollection<ItemProposta>(Session,
						CriteriaOperator.Parse("CodProposta == " + Convert.ToString(CodProposta.CodProposta)));
				int ordemrelat = 0;
				foreach (ItemProposta ITEM in ITs)
				{
					if (ITEM.Codgrupoitemproposta != null && this.Codgrupoitemproposta != null)
						if (ITEM.CodProposta == this.CodProposta && ITEM.Codgrupoitemproposta.Codgrupoitemproposta == this.Codgrupoitemproposta.Codgrupoitemproposta)
						{
							// The group's report order is the smallest nonzero OrdemItemProposta
							// among items of this proposal that share the group. For example,
							// orders 5, 2 and 0 give 2. Items without a group are skipped.
							if (ordemrelat == 0)
							{
								ordemrelat = ITEM.OrdemItemProposta;
							}
							else if (ITEM.OrdemItemProposta != 0 && ITEM.OrdemItemProposta < ordemrelat)
							{
								ordemrelat = ITEM.OrdemItemProposta;
							}
						}
				}
				// If no grouped item had a nonzero order, including when this item has no group,
				// the item's own order is used.
				if (ordemrelat == 0) ordemrelat = this.OrdemItemProposta;

				return ordemrelat;
			}
		}

		[NonPersistent()]
		public decimal? ValorDesconto
		{
			get
			{
				// Adds up each product's discounted unit price times its quantity; products
				// without a discounted price add nothing.
				decimal _total = 0;
				foreach (ItemOBJ ITEM in OBJs)
				{
					_total += ((ITEM.ValorUnitarioDesconto == null) ? 0
						: ITEM.ValorUnitarioDesconto.Value * (decimal)ITEM.Qtd);
				}

				return _total;
			}
		}

	public decimal Desconto {
		get { return _Desconto; }
		set { SetPropertyValue<decimal>("Desconto", ref _Desconto, value); }
	}

	public bool AplicarDesconto {
		get { return _AplicarDesconto; }
		set { SetPropertyValue<bool>("AplicarDesconto", ref _AplicarDesconto, value); }
	}

	public bool AnomaliaUrgente { 
		get {
			return _AnomaliaUrgente;
		}
		set {
			SetPropertyValue<bool>("AnomaliaUrgente", ref _AnomaliaUrgente, value);
		}
	}

	public bool ConformidadeLaudo { 
		get {
			return _ConformidadeLaudo;
		}
		set {
			SetPropertyValue<bool>("ConformidadeLaudo", ref _ConformidadeLaudo, value);
		}
	}

		[NonPersistent()]
		public IList<OBJComercial> Produtos
		{
			get
			{
				List<OBJComercial> retorno = new List<OBJComercial>();

				// Lists each product and, for a package, its contained objects right after it. The
				// package and its contents therefore both appear, and duplicates are kept.
				foreach (ItemOBJ Item in OBJs)
				{
					retorno.Add(Item.CodOBJComercial);

					if (Item is ItemOBJPacote)
					{
						ItemOBJPacote pacote = ((ItemOBJPacote)Item);
						foreach (ItemOBJPacoteOBJ Objeto in pacote.Objetos)
						{
							retorno.Add(Objeto.CodObjComercial);
						}
					}
				}

				return retorno;
			}
		}
		
		[NonPersistent()]
		public BeltaTia.Module.ItemPropostaEnsaio AsItemEnsaio 
		{ 
			get 
			{ 
				// Null when the item is not an ItemPropostaEnsaio.
				return this as ItemPropostaEnsaio; 
			} 
		}
	

	[Association("ItemPropostaOBS-ItemProposta"), Aggregated]
	public XPCollection<BeltaTia.Module.ItemPropostaOBS> Observacoes {
		get {
			return GetCollection<BeltaTia.Module.ItemPropostaOBS>("Observacoes");
		}
	}

	[Association("ItemPropostaEqpColetor-ItemProposta"), Aggregated]
	public XPCollection<BeltaTia.Module.ItemPropostaEqpColetor> EquipamentosColeta {
		get {
			return GetCollection<BeltaTia.Module.ItemPropostaEqpColetor>("EquipamentosColeta");
		}
	}

	[Association("ItemPropostaContato-ItemProposta"), Aggregated]
	public XPCollection<BeltaTia.Module.ItemPropostaContato> Contatos {
		get {
			return GetCollection<BeltaTia.Module.ItemPropostaContato>("Contatos");
		}
	}

        int numItemProposta;

        protected override void OnSaving()
        {
            // A zero number means the item has never been numbered. The first save then takes the
            // next value from the ITEMPROPOSTA sequence and sets the version to 1, and later saves
            // keep both.
            if (numItemProposta == 0)
            {
                VersaoNumero = 1;
                NumItemProposta = UserFriendlyID.XpoSequencer.GetNextValue(Session.DataLayer, "ITEMPROPOSTA");
            }

            base.OnSaving();
        }

        public int NumItemProposta
        {
            get { return numItemProposta; }
            set { SetPropertyValue<int>("NumItemProposta", ref numItemProposta, value); }
        }

        int versaoNumero;

        [Browsable(false)]
        public int VersaoNumero
        {
            get { return versaoNumero; }
            set { SetPropertyValue<int>("VersaoNumero", ref versaoNumero, value); }
        }

		/// <summary>
		/// Adds one unit of a commercial object to this item. Every existing product with the same
		/// code has its Qtd raised by one and is saved; otherwise a new ItemOBJ is created. Returns
		/// the last match or the new ItemOBJ, or null when nothing matches and addOBJ does not
		/// implement IPreco.
		/// </summary>
		public ItemOBJ AdicionaProduto(OBJComercial addOBJ)
		{
			//Procura para ver se já tem
			ItemOBJ itemProposta = null;
			bool encontrou = false;
			foreach (ItemOBJ ItemObj in OBJs)
			{
				if (ItemObj.CodOBJComercial.CodObjComercial == addOBJ.CodObjComercial)
				{
					encontrou = true;
					ItemObj.Qtd = ItemObj.Qtd + 1;
					ItemObj.Save();
					itemProposta = ItemObj;
				}
			}

			if (!encontrou)
			{
				if (addOBJ is IPreco)
				{
					// The price interface names the concrete ItemOBJ subtype. That type must
					// declare a public constructor that takes only a Session, and the new object
					// is built in addOBJ's session.
					Type tbobj = (addOBJ as IPreco).TipoItemProposta();
					ItemOBJ ItemProposta = null;
					//Cria o item para a Lista de Análises
					Type[] types5 = new Type[] { typeof(DevExpress.Xpo.Session) };
					System.Reflection.ConstructorInfo construcao5 = tbobj.GetConstructor(types5);
					object[] args5 = new object[] { addOBJ.Session };
					ItemProposta = (ItemOBJ)construcao5.Invoke(args5);
					if (ItemProposta != null)
					{
						ItemProposta.CodOBJComercial = addOBJ;
						ItemProposta.Qtd = 1;
						this.OBJs.Add(ItemProposta);
						ItemProposta.CopiaDadosOBJComercial();
						itemProposta = ItemProposta;
					}
				}

				// Only the new-product path saves this item; the increment path saves just the
				// matching ItemOBJ.
				Save();
			}
			return itemProposta;
		}

		[NonPersistent()]
		public decimal? Margem
		{
			get
			{
				decimal BuyingPriceTotal = 0;
				decimal salePriceTotal = 0;
				decimal Margem = 0;

				foreach (ItemOBJ ITEM in OBJs)
				{
					IPreco ip = ITEM as IPreco;
					if (ip != null)
					{
						// Only products that are priced by cost count toward the margin.
						if (ip.ModoPreco == BasePreco.Custo)
						{
							if (ITEM.ValorUnitarioDesconto != null)
							{
								// The net sale price takes the tax percentage off the discounted
								// unit price; for example, 100 with Imposto 20 gives 80. Products
								// whose net price is zero are left out of both totals.
								decimal _salePrice = Convert.ToDecimal(ITEM.ValorUnitarioDesconto) * (1 - (ITEM.Imposto / 100));
								if (_salePrice != 0)
								{
									BuyingPriceTotal += ip.Custo;
									salePriceTotal += _salePrice;
								}
							}
						}
					}
				}
				if (salePriceTotal != (decimal)0 && BuyingPriceTotal != (decimal)0)
				{
					// With a cost of 60 and a net sale of 80, the margin is (1 - 60 / 80) * 100 =
					// 25. When either total is zero, the result stays 0.
					Margem = (1 - (BuyingPriceTotal / salePriceTotal)) * 100;
				}

				return Margem;
			}
		}

		public void SetPrazoReal()
		{
			// Skipped while the object loads or saves. With BELTATIA_PRAZOPORENSAIO set to "S",
			// both deadlines take the longest product deadline when it is positive. Otherwise both
			// copy the matrix deadline when a matrix is set.
			if (!IsLoading && !IsSaving)
			{
				if (CFGNetC.ObterValor(Session, "BELTATIA_PRAZOPORENSAIO") == "S")
				{
					int TempoDeEnsaioTotal = MaiorPrazoProdutos();
					if (TempoDeEnsaioTotal > 0)
					{
						AsItemEnsaio.Prazo = TempoDeEnsaioTotal;
						AsItemEnsaio.PrazoReal = TempoDeEnsaioTotal;
					}
				}
				else if (this.AsItemEnsaio.CodMatriz != null)
				{
					AsItemEnsaio.Prazo = AsItemEnsaio.CodMatriz.Prazo;
					AsItemEnsaio.PrazoReal = AsItemEnsaio.CodMatriz.Prazo;
				}
			}
		}

		/// <summary>
		/// Returns the longest test deadline among the item's analyses; inside packages, only
		/// analyses marked Incluido count. For each analysis, a deadline configured for the
		/// matrix's sample type is used when positive, and the analysis's own Prazo is used
		/// otherwise.
		/// </summary>
		public int MaiorPrazoProdutos()
		{
			int PrazoEnsaio = 0;
			int PrazoEnsaioAnalise = 0;

			foreach (ItemOBJ Obj in OBJs)
			{
				if (Obj is ItemOBJPacote)
				{
					ItemOBJPacote ItemPacote = (ItemOBJPacote)Obj;
					foreach (ItemOBJPacoteOBJ Analises in ItemPacote.Objetos)
					{
						if (Analises.Incluido)
						{
							//Tem método multiplicado e tem que pesquisar pelo que tem na proposta
							if (Analises.CodObjComercial != null &&
								Analises.CodObjComercial.AsAnalise != null &&
								Analises.CodObjComercial.AsAnalise.RelObjAnaliseTipoAmostras != null &&
								this.AsItemEnsaio.CodMatriz != null)
							{
								PrazoEnsaioAnalise = 0;
								foreach (RelObjAnaliseTipoAmostra item in Analises.CodObjComercial.AsAnalise.RelObjAnaliseTipoAmostras)
								{
									// When several entries match the sample type, the last one
									// wins.
									if (this.AsItemEnsaio.CodMatriz.CodTipoAmostra == item.CodTipoAmostra)
										PrazoEnsaioAnalise = item.Prazo;
								}
							}

							if (PrazoEnsaioAnalise <= 0)
							{
								if (Analises.CodObjComercial != null && Analises.CodObjComercial.AsAnalise != null &&
									(PrazoEnsaio < Analises.CodObjComercial.AsAnalise.Prazo))
								{
									PrazoEnsaio = Analises.CodObjComercial.AsAnalise.Prazo;
								}
							}
							else
							{
								if (PrazoEnsaio < PrazoEnsaioAnalise)
									PrazoEnsaio = PrazoEnsaioAnalise;
							}
						}
					}
				}
				else if (Obj is ItemOBJAnalise)
				{
					if (((ItemOBJAnalise)Obj).AsItemOBJAnalise != null &&
						((ItemOBJAnalise)Obj).AsItemOBJAnalise.CodOBJComercial != null &&
						((ItemOBJAnalise)Obj).AsItemOBJAnalise.CodOBJComercial.AsAnalise != null &&
						((ItemOBJAnalise)Obj).AsItemOBJAnalise.CodOBJComercial.AsAnalise.RelObjAnaliseTipoAmostras != null &&
								this.AsItemEnsaio.CodMatriz != null)
					{
						PrazoEnsaioAnalise = 0;
						foreach (RelObjAnaliseTipoAmostra item in ((ItemOBJAnalise)Obj).AsItemOBJAnalise.CodOBJComercial.AsAnalise.RelObjAnaliseTipoAmostras)
						{
							if (this.AsItemEnsaio.CodMatriz.CodTipoAmostra == item.CodTipoAmostra)
								PrazoEnsaioAnalise = item.Prazo;
						}
					}

					if (PrazoEnsaioAnalise <= 0)
					{
						if (((ItemOBJAnalise)Obj).AsItemOBJAnalise != null
							&& PrazoEnsaio < ((ItemOBJAnalise)Obj).AsItemOBJAnalise.Prazo)
						{
							PrazoEnsaio = ((ItemOBJAnalise)Obj).AsItemOBJAnalise.Prazo;
						}
					}
					else
					{
						if (PrazoEnsaio < PrazoEnsaioAnalise)
							PrazoEnsaio = PrazoEnsaioAnalise;
					}
				}
			}

			//Quando o IItemOBJ.Prazo estiver com prazo 0 deve gravar o prazo da matriz
			//se não o prazo retornado deve ser o prazo da matriz caso o retorno seja 0
			if (PrazoEnsaio <= 0 && AsItemEnsaio.Prazo <= 0 && AsItemEnsaio.CodMatriz != null)
				PrazoEnsaio = AsItemEnsaio.CodMatriz.Prazo;

			return PrazoEnsaio;
		}

		[NonPersistent()]
		public string Legenda
		{
			get
			{
				//Buscar nas CFG a função do legenda
				string _retorno = string.Empty;
				// The setting names a database function. The label stays empty when the setting is
				// unset or is not a dotted identifier made of letters, digits, underscores, $ and
				// #.
				string _funcao = CFGNetC.ObterValor(Session, "BELTATIA_FUNCAOLEGENDAITEMPROPOSTA");
				if (!string.IsNullOrEmpty(_funcao) && Regex.IsMatch(_funcao, @"^[A-Za-z_][A-Za-z0-9_$#]*(\.[A-Za-z_][A-Za-z0-9_$#]*)*$"))
				{
					System.Data.Common.DbCommand cmd = UniLIMSXPOOracleProvider.ObterComandoDaSessao(Session);
					try
					{
						cmd.CommandType = System.Data.CommandType.Text;
						// Calls the function against Oracle's dual table with this item's key
						// bound as a parameter, and converts the single returned value to text.
						cmd.CommandText = "select " + _funcao + "(:pCodItemProposta) from dual";
						cmd.Parameters.Clear();
						System.Data.Common.DbParameter paramCodItemProposta = cmd.CreateParameter();
						paramCodItemProposta.ParameterName = "pCodItemProposta";
						paramCodItemProposta.Value = CodItemProposta;
						cmd.Parameters.Add(paramCodItemProposta);
						_retorno = cmd.ExecuteScalar().ToString();
					}
					finally
					{
						// The command is disposed even when the query throws.
						cmd.Dispose();
					}
				}

				return _retorno;
			}
		}
	}

	/// <summary>
	/// Item variant that carries a matrix, a regulatory body and two deadlines; these are the
	/// members the base class reaches through AsItemEnsaio.
	/// </summary>
	[DeferredDeletion(false)]
	[OptimisticLocking(false)]
	public class ItemPropostaEnsaio : ItemProposta {
		private Matriz _CodMatriz;
		private int _Prazo;
		private int _PrazoReal;
		private ORGREGULA _CODORG;
		
        public ItemPropostaEnsaio(DevExpress.Xpo.Session session) : base(session) { }

	public BeltaTia.Module.Matriz CodMatriz { 
		get {
			return _CodMatriz;
		}
		set {
			// Assigning the same matrix again does nothing, so the deadlines are not recomputed.
			if (value != _CodMatriz)
			{
				SetPropertyValue<Matriz>("CodMatriz", ref _CodMatriz, value);

				//quando não configurado para alterar o prazo não recalcular o prazo
				if (!IsLoading && CFGNetC.ObterValor(Session, "BELTATIA_PRAZOPORENSAIO") != "S")
				{
					// Clearing the matrix leaves both deadlines as they were.
					if (value != null)
					{
						this.Prazo = value.Prazo;
						this.PrazoReal = this.Prazo;
					}
				}
			}
		}
	}

	public int Prazo { 
		get {
			return _Prazo;
		}
		set {
			SetPropertyValue<int>("Prazo", ref _Prazo, value);
		}
	}

	public int PrazoReal { 
		get {
			return _PrazoReal;
		}
		set {
			SetPropertyValue<int>("PrazoReal", ref _PrazoReal, value);
		}
	}

	public BeltaTia.Module.ORGREGULA CODORG {
		get {
			return _CODORG;
		}
		set {
			SetPropertyValue<ORGREGULA>("CODORG", ref _CODORG, value);
		}
	}

	[Association("ItemPropostaOrgregula-ItemPropostaEnsaio"), Aggregated]
	public XPCollection<BeltaTia.Module.ItemPropostaOrgregula> Regulamentacoes {
		get {
			return GetCollection<BeltaTia.Module.ItemPropostaOrgregula>("Regulamentacoes");
		}
	}

	public string ListaRegulamentacoes
	{
		get
		{
			// Lists the regulations sorted by description, one per line, each with a "›› " prefix.
			// For example, B and A give "›› A" and then "›› B" on the next line.
			return string.Join(Environment.NewLine, Regulamentacoes
				.OrderBy(c => c.CodOrg.DESCORG)
				.Select(c => "›› " + c.CodOrg.DESCORG)
				.ToArray());
		}
	}
  }
}
