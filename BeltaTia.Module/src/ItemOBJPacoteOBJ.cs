/*
 * Persistent XPO record that links an ItemOBJPacote to an OBJComercial and stores a group text, a
 * price and an included flag. It also has two read-only values that are computed on first read and
 * then cached. Acreditado comes from CalcAcreditado. It uses a matrix-specific OBJAnaliPrecoMatriz
 * row when the linked proposal item is an ItemPropostaEnsaio with a matrix. Otherwise it uses the
 * analysis's own flag. DescItemOBJPacoteOBJ formats analysis descriptions with Acreditado, so
 * reading the description can trigger that lookup.
 */
using System;  using DevExpress.Xpo; using DevExpress.ExpressApp.DC; using DevExpress.Data.Filtering; using BeltaTia.Module.BusinessObjects; namespace BeltaTia.Module { 
	public class ItemOBJPacoteOBJ : XPLiteObject { 
		int _CodItemOBJPacoteOBJs; 
		ItemOBJPacote _CodItemOBJ; 
		OBJComercial _CodObjComercial; 
		string _DescGrupo; 
		decimal _Preco; 
		bool _Incluido;  
        string _DescItemOBJPacoteOBJ;  
        /// <summary>
        /// Null means the value has not been computed yet. The first read of Acreditado fills it
        /// and nothing resets it, so later changes to CodItemOBJ or CodObjComercial are not
        /// reflected.
        /// </summary>
        bool? _Acreditado = null;
        
        public ItemOBJPacoteOBJ(Session session) : base(session) { 
		} 
		/// <summary>
		/// Key(true) lets XPO generate this key value when the record is inserted.
		/// </summary>
		[System.ComponentModel.Browsable(false)] 
		[Key(true)] 
		public int CodItemOBJPacoteOBJs { 
			get { 
				return _CodItemOBJPacoteOBJs; 
			} 
			set { 
				SetPropertyValue("CodItemOBJPacoteOBJs", ref _CodItemOBJPacoteOBJs, value); 
			}
		}
		[Association(@"ItemOBJPacoteOBJ-ItemOBJPacote")] 
		public ItemOBJPacote CodItemOBJ { 
			get { 
				return _CodItemOBJ; 
			} 
			set { 
				SetPropertyValue<ItemOBJPacote>("CodItemOBJ", ref _CodItemOBJ, value); 
			}
		}
		public OBJComercial CodObjComercial { 
			get { 
				return _CodObjComercial; 
			} 
			set { 
				SetPropertyValue<OBJComercial>("CodObjComercial", ref _CodObjComercial, value); 
			}
		}
		[Size(500)] 
		public string DescGrupo { 
			get { 
				return _DescGrupo; 
			} 
			set { 
				SetPropertyValue<string>("DescGrupo", ref _DescGrupo, value); 
			}
		}
		public decimal Preco { 
			get { 
				return _Preco; 
			} 
			set { 
				SetPropertyValue("Preco", ref _Preco, value); 
			}
		}
		public bool Incluido { 
			get { 
				return _Incluido; 
			} 
			set { 
				SetPropertyValue<bool>("Incluido", ref _Incluido, value); 
			}
		} 
        
        public bool CalcAcreditado()
        {
            bool bAcreditado = false;
            int? codMatriz = null;
            OBJAnaliPrecoMatriz tabelaAnaliMatriz = null;
            // The matrix lookup needs all four links. For example, a proposal item that is not an
            // ItemPropostaEnsaio goes straight to the analysis flag.
            if (CodItemOBJ != null && CodItemOBJ.CodItemProposta != null && CodItemOBJ.CodItemProposta is ItemPropostaEnsaio && (CodItemOBJ.CodItemProposta as ItemPropostaEnsaio).CodMatriz != null)
            {
                codMatriz = (CodItemOBJ.CodItemProposta as ItemPropostaEnsaio).CodMatriz.CodMatriz;
                // Looks up the row by matrix code and commercial object code. CodObjComercial is
                // dereferenced on both paths, so it must be set before Acreditado is read.
                tabelaAnaliMatriz = Session.FindObject<OBJAnaliPrecoMatriz>(CriteriaOperator.Parse("Codmatriz = ? and Codobjcomercial = ?", codMatriz, CodObjComercial.CodObjComercial));
                // A matrix-specific row takes precedence, and the analysis default applies only
                // when no row exists. If neither source exists, the result stays false.
                if (tabelaAnaliMatriz != null) bAcreditado = tabelaAnaliMatriz.Acreditado;
                else if (CodObjComercial.AsAnalise != null) bAcreditado = CodObjComercial.AsAnalise.Acreditado;
            }
            else if (CodObjComercial.AsAnalise != null) bAcreditado = CodObjComercial.AsAnalise.Acreditado;

            return bAcreditado;
        }

        
        
        public bool Acreditado
        {
            get
            {
                if (!_Acreditado.HasValue)
                {
                    _Acreditado = CalcAcreditado();
                }
                return _Acreditado.Value;
            }
        }

        public string DescItemOBJPacoteOBJ
        {
            get {
                // Both null and empty strings trigger the computation, so an empty description is
                // recomputed on every read.
                if (string.IsNullOrEmpty(_DescItemOBJPacoteOBJ))
                {
                    // Analysis objects get a description formatted with the accreditation flag.
                    // Other objects use their plain DescOBJComercial.
                    if (CodObjComercial is OBJComercialAnalise)
                    {
                        _DescItemOBJPacoteOBJ = CodObjComercial.AsAnalise.FormatDescAnali(this.Acreditado);
                    }
                    else
                    {
                        _DescItemOBJPacoteOBJ = CodObjComercial.DescOBJComercial;
                    }
                }
                return _DescItemOBJPacoteOBJ;
            }
        }


        protected override void OnLoaded()
        {
            base.OnLoaded();            
        }
	} 
}
