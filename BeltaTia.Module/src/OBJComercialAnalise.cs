/*
 * Models a product for a single analysis. It pairs an ANALISE with one of its active METODO rows
 * and adds IPreco pricing, turnaround time, quantification and detection limits, an optional
 * supplier, sample types and per-matrix prices held in OBJAnaliPrecoMatriz rows. Changing Analise
 * clears Metodo. If the product is already used by an ItemOBJ, OnChanged records the original
 * analysis and method, and OnSaving then rejects the save with a message that names the proposal.
 * Turning Ativo off deletes the product's PacoteAssociado links.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.ConditionalAppearance;
using System.Drawing;
using DevExpress.ExpressApp.Editors;
using System.ComponentModel;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Base.Security;

namespace BeltaTia.Module
{
	#region OBJComercialAnalise
	/// <summary>
	/// Acreditado is part of the unique key, so the same analysis and method may exist twice, once
	/// accredited and once not.
	/// </summary>
	[RuleCombinationOfPropertiesIsUnique(DefaultContexts.Save, "Analise, Metodo, Acreditado", MessageTemplateCombinationOfPropertiesMustBeUnique = "Um produto com essa combinação de análise, método e acreditação já foi cadastrado")]
	public class OBJComercialAnalise : OBJComercial, IPreco, IAnaliMetodo
	{
		public OBJComercialAnalise(Session session) : base(session) { }
		#region Propriedades Persistentes
		private ANALISE analise;
		[Persistent("CODANALI"), CustomAttribute("Caption", "Análise")]
		[RuleRequiredField("", DefaultContexts.Save)]
		[ImmediatePostData(true)]
		public ANALISE Analise
		{
			get { return analise; }
			set { SetPropertyValue("Analise", ref analise, value); }
		}

		private METODO metodo;
		/// <summary>
		/// Methods come from MetodosPossiveis, and the method editor stays disabled until an
		/// analysis is chosen.
		/// </summary>
		[Persistent("CODMET"), DataSourceProperty("MetodosPossiveis")]
		[Appearance("caMetodo", Enabled = false, Criteria = "IsNull(Analise)")]
		[ImmediatePostData(true)]
		public METODO Metodo
		{
			get { return metodo; }
			set { SetPropertyValue("Metodo", ref metodo, value); }
		}

		private BasePreco _modoPreco;
		[ImmediatePostData]
		public BasePreco ModoPreco
		{
			get { return _modoPreco; }
			set { SetPropertyValue("ModoPreco", ref _modoPreco, value); }
		}

		private decimal _PrecoFixo;
		[Appearance("caPreco", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Custo'")]
		public decimal PrecoFixo
		{
			get { return _PrecoFixo; }
			set { SetPropertyValue("PrecoFixo", ref _PrecoFixo, value); }
		}

		private decimal _Custo;
		[Appearance("caPrecoCusto", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
		public decimal Custo
		{
			get { return _Custo; }
			set { SetPropertyValue("Custo", ref _Custo, value); }
		}


		private int _Margem;
		[Appearance("caPrecoMargem", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
		public int Margem
		{
			get { return _Margem; }
			set { SetPropertyValue("Margem", ref _Margem, value); }
		}

		private bool _EnsaioTerceirizado;
		public bool EnsaioTerceirizado
		{
			get { return _EnsaioTerceirizado; }
			set { SetPropertyValue("EnsaioTerceirizado", ref _EnsaioTerceirizado, value); }
		}

		private int _Prazo;
		public int Prazo
		{
			get { return _Prazo; }
			set { SetPropertyValue("Prazo", ref _Prazo, value); }
		}

		/// <summary>
		/// Runs only for newly created objects, not for loaded ones: new products start in Fixo
		/// mode as an in-house test.
		/// </summary>
		public override void AfterConstruction()
		{
			base.AfterConstruction();
			this.ModoPreco = BasePreco.Fixo;
			this.EnsaioTerceirizado = false; 
		}

		public string PrazoText
		{
			// Example: Prazo 5 gives "5 dia(s)".
			get { return String.Format("{0} {1}", Prazo, @"dia(s)"); }
		}

        public System.Type TipoItemProposta()
        {
            return typeof(ItemOBJAnalise);
        }

        private bool _Acreditado;
        public bool Acreditado
        {
            get { return _Acreditado; }
            set { SetPropertyValue("Acreditado", ref _Acreditado, value); }
        }

        #endregion

        #region IAnaliMetodo Members

        [Browsable(false)]
        public XPCollection<METODO> MetodosPossiveis
        {
            get
            {
                // Built fresh on each read: methods linked to the current analysis whose status
                // abbreviation is A, sorted by DESCRICAO.
                return new XPCollection<METODO>(Session, CriteriaOperator.Parse("Analises[CODANALI = ? and ConsStatusIM.Abrev = 'A']", Analise),
                    new SortProperty("DESCRICAO", DevExpress.Xpo.DB.SortingDirection.Ascending));
            }
        }

		[NonPersistent]
        [Appearance("caImposto", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
		public decimal Imposto
		{
            get
            {
                // Tax total of the current user's UN, or 0 when there is no Usuario or no UN;
                // assignments are ignored.
                Usuario uContexto = (SecuritySystem.CurrentUser as Usuario);
                if (uContexto != null && uContexto.UN != null)
                    return uContexto.UN.ImpostoTotal;
                else
                    return 0;
            }
            set
            {
            }
		}
		#endregion

		#region Critérios de ensaios
		private double? _LIQ;
		public double? LIQ
		{
			get { return _LIQ; }
			set { SetPropertyValue<double?>("LIQ", ref _LIQ, value); }
		}

		private double? _LSQ;
		public double? LSQ
		{
			get { return _LSQ; }
			set { SetPropertyValue<double?>("LSQ", ref _LSQ, value); }
		}

		private double? _LID;
		public double? LID
		{
			get { return _LID; }
			set { SetPropertyValue<double?>("LID", ref _LID, value); }
		}

		private double? _LSD;
		public double? LSD
		{
			get { return _LSD; }
			set { SetPropertyValue<double?>("LSD", ref _LSD, value); }
		}

		private NotEng _CodEng;
		/// <summary>
		/// A NotEng is required on save only when a lower quantification limit or a lower detection
		/// limit is set.
		/// </summary>
		[RuleRequiredField("rfNotEng", DefaultContexts.Save, TargetCriteria = "(LID != null) or (LIQ != null)")]
		public NotEng CodEng
		{
			get { return _CodEng; }
			set { SetPropertyValue<NotEng>("CodEng", ref _CodEng, value); }
		}

		private string _UnidEng;
		public string UnidEng
		{
			get { return _UnidEng; }
			set { SetPropertyValue<string>("UnidEng", ref _UnidEng, value); }
		}

		private int? _nSignif;
		public int? nSignif
		{
			// Reads back the absolute value, so a stored -3 gives 3 and null stays null; the field
			// keeps the sign as it was set.
			get
			{
				if (_nSignif != null)
					return Math.Abs(_nSignif.Value);
				else
					return _nSignif;
			}
			set { SetPropertyValue<int?>("nSignif", ref _nSignif, value); }
		}

		/// <summary>
		/// Empty without an analysis. With unit mg/L: LID 0.1 and LSD 5 give "0.1 ~ 5 mg/L"; LID
		/// alone gives "0.1 mg/L"; LSD alone gives "&gt; 5 mg/L"; neither gives empty. Numbers
		/// follow the current culture's format.
		/// </summary>
		public string DescLD
		{
			get
			{
				if (analise != null)
				{
					// A missing unit becomes empty, which leaves a trailing space after the
					// number.
					string unidade = UnidEng != null ? UnidEng : string.Empty;
					if (LID != null && LSD != null)
						return LID.ToString() + " ~ " + LSD.ToString() + " " + unidade;
					else if (LID != null)
						return LID.ToString() + " " + unidade;
					else if (LSD != null)
						return "> " + LSD.ToString() + " " + unidade;
				}
				return string.Empty;
			}
		} 
		#endregion

		#region Descrições Calculadas
		public string FormatDescAnali(bool lAcreditado)
		{
			// Marks are chosen in order: subcontracted and accredited adds " ***", subcontracted
			// alone " **", accredited alone " *". Example: description X, lAcreditado true and not
			// subcontracted gives "X *".
			String desc = analise == null ? "" : analise.DESCANALI;
			//Acrescenta indicador visual
			//Analisa somente os dois indicadores atualmente utilizados
			if (lAcreditado && this.EnsaioTerceirizado)
			{
                desc += " ***";
            }
			else if (this.EnsaioTerceirizado)
				desc += " **";
			else if (lAcreditado)
				desc += " *";
			return desc;
		}
		
		public override string DescOBJComercial
		{
            get
            {
                // Shows a prompt while no analysis is chosen; otherwise marks the description
                // using this product's own Acreditado flag.
                if (analise == null)
                    return "Selecione uma análise";
                return FormatDescAnali(this.Acreditado);
            }
		}

		public override string Detalhe
		{
			get
			{
				// The method description plus its limits for this analysis, then one suffix.
				// Subcontracting is checked first, so a product that is both subcontracted and
				// accredited gets only " - Subcontratado".
				if (metodo != null && analise != null)
				{
					string detalhe = this.metodo.DescMetodo + metodo.GetDescLimites(analise);

					if (this.EnsaioTerceirizado)
						return detalhe + " - Subcontratado";
					else if (this.Acreditado)
						return detalhe + " - Acreditado";
					else
						return detalhe;
				}
				return string.Empty;
			}
		}

		[NonPersistent]
		public string DetalheDescLimites
		{
			get
			{
				if (metodo != null && analise != null)
				{
					return this.metodo.GetDescLimites(analise);
				}
				return string.Empty;
			}
		}

		[Appearance("caDescPreco", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
		public override string DescPreco
		{
			get { return Preco.PegaDescPreco(this); }
		}

		/// <summary>
		/// Always ANALISE, so the parent lookup in OBJComercial, which filters on Tipo = 'PASTA',
		/// never offers analysis products as parents.
		/// </summary>
		public override string Tipo
		{
			get { return @"ANALISE"; }
		}
		public override string DescCabecalhoGrid
		{
			get { return "Análises Individuais"; }
		}
		public override string DetalheGrid
		{
			get { return ""; }
		}
		#endregion

		#region Preços Matriz
		/// <summary>
		/// Per-matrix price rows; the other end of the association is
		/// OBJAnaliPrecoMatriz.Codobjcomercial.
		/// </summary>
		[Association("OBJPrecoAnaliMatriz-OBJComercialAnalise", typeof(OBJAnaliPrecoMatriz))]
		public XPCollection<OBJAnaliPrecoMatriz> PrecoMatriz
		{
			get { return GetCollection<OBJAnaliPrecoMatriz>("PrecoMatriz"); }
		}
		#endregion

		#region IImageUrl Members

		/// <summary>
		/// Returns the image name through the out parameter and loads the image under that name.
		/// </summary>
		public override Image GetImage(out string imageName)
		{
			imageName = @"IconeAnalise";
			return ImageLoader.Instance.GetImageInfo(imageName).Image;
		}

		public override string ImageUrl
		{
			get
			{
				string imageName = "IconeAnalise";
				return ImageLoader.Instance.GetImageInfo(imageName).ImageUrl;
			}
		}

		public override string Identificacao
		{
			get { return "Análise(" + DescOBJComercial + ")"; }
		}

		#endregion

		#region Validação
		/// <summary>
		/// Snapshot of the analysis and method taken before a blocked edit; both null means no such
		/// edit has been recorded. Only OnChanged sets them.
		/// </summary>
		private ANALISE _AnaliseOriginal;
		private METODO _MetodoOriginal;

		/// <summary>
		/// True once a snapshot exists and the current analysis or method differs from it.
		/// InvertResult makes the save rule fail when it is true. Example: snapshot A/M and current
		/// B/null give true.
		/// </summary>
		[RuleFromBoolProperty("ruleProdutoEmUso", DefaultContexts.Save, "Produto está sendo utilizado e não pode ser alterado", UsedProperties="Analise, Metodo", InvertResult = true)]
		private bool _HouveAlteracaoCritica
		{
			get
			{
				// Verifica se o item já foi salvo e seu valor alterado
				bool retorno = ((_AnaliseOriginal != null) || (_MetodoOriginal != null)) &&
					   ((!(_AnaliseOriginal == Analise)) || (!(_MetodoOriginal == Metodo)));
				//alteração realizada 
				return retorno;
			}
		}

        //Trecho de codigo igual ao da classe OBJComercialGenerico
        //IMPORTANTE MANTER OS DOIS METODO IGUAIS POREM COM VALIDACAO PARA DADOS 
        //DIFERENTES NAS DUAS CLASSES
        private void VerificarPodeSerAlterado()
        {
            // Loads at most one ItemOBJ that points at this product. If one exists, it throws a
            // ValidationException built from the localized msgProdutoEmUso text, filled with that
            // item's proposal number and the original analysis and method. The collection is
            // disposed in either case.
            XPCollection<ItemOBJ> items = new XPCollection<ItemOBJ>(Session);
            try
            {
                items.Criteria = CriteriaOperator.Parse("CodOBJComercial.CodObjComercial = ?", CodObjComercial);
                items.TopReturnedObjects = 1;
                items.Load();
                if (items.Count > 0)
                {
                    throw new ValidationException(String.Format(CaptionHelper.GetLocalizedText("Messages", "msgProdutoEmUso"),new object[] {
                        items.Objects[0].CodItemProposta.CodProposta.NumeroProposta,
                        _AnaliseOriginal == null ? string.Empty : _AnaliseOriginal.DESCANALI,
                        _MetodoOriginal == null ? string.Empty : _MetodoOriginal.DescMetodo
                    }), null);
                }
            }
            finally
            {
                items.Dispose();
            }
        }

		/// <summary>
		/// Runs the usage check only when a critical edit was recorded. A throw stops the save
		/// before base.OnSaving runs.
		/// </summary>
		protected override void OnSaving()
		{
			if (_HouveAlteracaoCritica)
			{
				VerificarPodeSerAlterado();
			}
			base.OnSaving();
		}
		#endregion
		#region ALTERAÇÃO HISTNORMAANALIMET
		[NonPersistent]
		public HISTNORMAANALIMET HistNormaAnaliMet
		{
			// Picks the norm history row for this analysis and method that is valid on the date a
			// new proposal gets. Among the latest-starting rows, the lowest instrument code wins.
			// Analysis and method must be set. With no match, histColDataMax is empty and reading [0]
			// throws.
			get
			{
				//OBS: existe uma possibilidade de múltiplos resultados pois quando a norma é revogada o sistema
				//cria uma cópia o método mas sem o vínculo com a norma
				//Muito provavelmente por esse motivo está sendo buscado o método e o código dos instrumentos
				string sCodNormaTec = Metodo.CodNormaTecnica != null ? " AND CodNormaTecnica.CodNormaTecnica = " + Metodo.CodNormaTecnica.CodNormaTecnica : null;
				// The norm filter is added only when the method has a norm. A null DataFim is
				// replaced by one second from now, so open-ended rows count as current.
				CriteriaOperator filter = CriteriaOperator.Parse("CodAnali.CODANALI = " + Analise.CODANALI + 
																" AND CodMet.CODMET = " + Metodo.CODMET + 
																sCodNormaTec + 
																" AND ? between (DataInc, IsNull(DataFim, ?))"
                                                                , DateTime.Now
                                                                , DateTime.Now.AddSeconds(1)
				);
				List<HISTNORMAANALIMET> histCol = new List<HISTNORMAANALIMET>(new XPCollection<HISTNORMAANALIMET>(Session, filter));

				// Two passes: find the latest DataInc, then keep only the rows that start on that
				// date.
				DateTime dataMax = DateTime.MinValue;
				decimal instrumMin = Decimal.MaxValue;
				histCol.ForEach(maxData =>
				{
					if (maxData.DataInc > dataMax)
						dataMax = maxData.DataInc;
				});
				List<HISTNORMAANALIMET> histColDataMax = new List<HISTNORMAANALIMET>(histCol.FindAll(x => x.DataInc == dataMax));

				// Example: two rows sharing the latest DataInc with instruments 12 and 7 return
				// the row with 7.
				if (histColDataMax.Count > 1)
				{
					histColDataMax.ForEach(minCodInst =>
					{
						if (minCodInst.CodInst.CODINST < instrumMin)
							instrumMin = minCodInst.CodInst.CODINST;
					});
					return histColDataMax.Find(x => x.CodInst.CODINST == instrumMin);
				}
				return histColDataMax[0];
			}
		}
		#endregion

		#region CasasDecimais
		private bool? _CasasDecimais;
		public bool? CasasDecimais
		{
			get { return _CasasDecimais; }
			set
			{
				_CasasDecimais = value;
				if (value != null && value == true)
					SetPropertyValue<int>("CasasDecimais", 1);
				else
					SetPropertyValue<int>("CasasDecimais", 0);
			}
		}
		#endregion

		#region Pacote Associado
        [NonPersistent]
        public XPCollection<PacoteOBJ> PacoteAssociado
        {
            get
            {
                // Queried anew on every read, so each access runs its own database load and
                // returns a separate collection.
                XPCollection<PacoteOBJ> xp = new XPCollection<PacoteOBJ>(base.Session);
                xp.Criteria = CriteriaOperator.Parse("CodObjComercial.CodObjComercial = ?", this.CodObjComercial);
                xp.Load();
                return xp;
            }
        }

		protected override void OnChanged(string propertyName, object oldValue, object newValue)
		{
            base.OnChanged(propertyName, oldValue, newValue);

            // Loading from the database also raises OnChanged; this guard limits the checks to
            // changes made after loading.
            if (!this.IsLoading)
            {
                //Aqui está sendo verificado se o OBJComercial mudou a Análise ou o Método.
                //Se ele já foi incluso em uma proposta o sistema não vai permitir a alteração.
                if ((propertyName == "Analise") || (propertyName == "Metodo"))
                {
                    //Uma exceção será gerada caso o OBJ já tenha sido incluso em uma Proposta
                    try
                    {
                        // A throw means the product is already in a proposal. The edit still goes
                        // through, but the first original analysis and method are kept so that
                        // OnSaving blocks the save. Later edits leave that first snapshot as it
                        // is.
                        VerificarPodeSerAlterado();
                    }
                    catch
                    {
                        //Armazena os dados originais no objeto
                        //para poder mostrar ao usuario na mensagem ao salvar.
                        if (_AnaliseOriginal == null && _MetodoOriginal == null)
                        {
                            // The snapshot takes the current values, then swaps in oldValue for
                            // the property just changed, which gives the pair as it was before
                            // this edit.
                            _AnaliseOriginal = this.Analise;
                            _MetodoOriginal = this.Metodo;

                            if (propertyName == "Analise")
                                _AnaliseOriginal = oldValue as ANALISE;

                            if (propertyName == "Metodo")
                                _MetodoOriginal = oldValue as METODO;
                        }
                       
                    }

                    // Clearing the method keeps it from pointing at a method of the previous
                    // analysis; Metodo is then announced as changed.
                    if (propertyName == "Analise")
                    {
                        //Como a análise mudou.
                        //Atualiza automaticamente o método, pra não ficar referenciando um método
                        //que não pertence a análise atual.
                        this.Metodo = null;

                        //Notifica a alteração do método
                        OnChanged("Metodo");
                    }
                }

            }

			// Acts only on a true-to-false change of Ativo after loading: every package link for
			// this product is deleted. Setting Ativo back to true does not restore them.
			if (!this.IsLoading && (propertyName == "Ativo") && (oldValue.Equals(true)) && (newValue.Equals(false)))
			{
				if (this.PacoteAssociado.Count > 0)
				{
					for (int f = PacoteAssociado.Count - 1; f >= 0; f--)
					{
						PacoteAssociado[f].Delete();
					}
				}
			}
		}
		#endregion

		#region FORNECEDOR
		private FornecedorDXAF _Fornecedor;
        /// <summary>
        /// The editor is shown when EnsaioTerceirizado is false; only suppliers whose status
        /// abbreviation is A are offered.
        /// </summary>
        [Appearance("caOBJComercialAnalise-Fornecedor", Visibility = ViewItemVisibility.Show, Criteria = "EnsaioTerceirizado=false")]
		[DataSourceCriteria("ConsStatus.Abrev = 'A'")]
        public FornecedorDXAF Fornecedor
        {
            get { return _Fornecedor; }
            set { SetPropertyValue<FornecedorDXAF>("Fornecedor", ref _Fornecedor, value); }
        }
		#endregion FORNECEDOR

		#region TIPO DE AMOSTRA
		/// <summary>
		/// Aggregated, so the sample type links are deleted along with the product.
		/// </summary>
		[Association("RelObjAnaliseTipoAmostra-OBJComercialAnalise")]
        [Aggregated]
		public XPCollection<RelObjAnaliseTipoAmostra> RelObjAnaliseTipoAmostras
		{
			get { return GetCollection<RelObjAnaliseTipoAmostra>("RelObjAnaliseTipoAmostras"); }
		}
        #endregion TIPO DE AMOSTRA
    }
    #endregion
}
