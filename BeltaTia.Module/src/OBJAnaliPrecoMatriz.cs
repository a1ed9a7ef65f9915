/*
 * Stores a price for one analysis product on one matrix. Each row links an OBJComercialAnalise to
 * a Matriz and carries its own pricing mode, fixed price, cost, margin and accreditation flag, in
 * the same IPreco shape the product uses. The composite unique index and the Codmatriz lookup
 * filter together keep one row per product and matrix. ModoPreco decides which price fields the
 * editor shows. DescPreco and Imposto are worked out on each read and are not stored.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using System.ComponentModel;

namespace BeltaTia.Module
{
	#region OBJAnaliPrecoMatriz
	[DeferredDeletion(false), OptimisticLocking(false)]
	public class OBJAnaliPrecoMatriz : XPCustomObject, IPreco
	{
		public OBJAnaliPrecoMatriz(Session session) : base(session) { }


		#region Propriedades IPreco
		private int _CodOBJPrecoMatriz;
		[Browsable(false), Key(true)]
		public int CodOBJPrecoMatriz
		{
			get { return _CodOBJPrecoMatriz; }
			set { SetPropertyValue("CODOBJPRECOMATRIZ", ref _CodOBJPrecoMatriz, value); }
		}

		private OBJComercialAnalise _codobjcomercial;
		/// <summary>
		/// The index spans Codobjcomercial plus Codmatriz and is unique, so a second price row for
		/// the same product and matrix is rejected by the database.
		/// </summary>
		[Indexed(@"Codmatriz", Unique = true, Name = "IDX_OBJANALIPRECOMATRIZ_OBJ_M"), Association("OBJPrecoAnaliMatriz-OBJComercialAnalise", typeof(OBJComercialAnalise))]
		public OBJComercialAnalise Codobjcomercial
		{
			get { return _codobjcomercial; }
			set { SetPropertyValue<OBJComercialAnalise>("CODOBJCOMERCIAL", ref _codobjcomercial, value); }
		}

		private Matriz _codmatriz;
		/// <summary>
		/// The lookup leaves out matrices that already have a row for this product, so only unused
		/// matrices are offered; the required rule blocks saving without one.
		/// </summary>
		[DataSourceCriteria(@"not [<OBJAnaliPrecoMatriz>][Codobjcomercial = '@This.Codobjcomercial' and Codmatriz = ^.CodMatriz]")]
		[RuleRequiredField("", DefaultContexts.Save)]
		[Association(@"OBJPrecoAnaliMatriz-Matriz", typeof(Matriz))]
		public Matriz Codmatriz
		{
			get { return _codmatriz; }
			set { SetPropertyValue<Matriz>("CODMATRIZ", ref _codmatriz, value); }
		}

		private BasePreco _modoPreco;
		/// <summary>
		/// ImmediatePostData applies a mode change at once, so the Appearance rules on the price
		/// fields below re-evaluate while the editor is still open.
		/// </summary>
		[ImmediatePostData]
		public BasePreco ModoPreco
		{
			get { return _modoPreco; }
			set { SetPropertyValue("ModoPreco", ref _modoPreco, value); }
		}

		private decimal _PrecoFixo;
		/// <summary>
		/// Hidden only when the mode is Custo; Custo, Margem, DescPreco and Imposto use the reverse
		/// rule and hide when the mode is Fixo.
		/// </summary>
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

		[Appearance("caDescPreco", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
		public string DescPreco
		{
			// Preco.PegaDescPreco builds this from the row's IPreco values on every read.
			get { return Preco.PegaDescPreco(this); }
		}

		private bool _Acreditado;
		public bool Acreditado
		{
			get { return _Acreditado; }
			set { SetPropertyValue("Acreditado", ref _Acreditado, value); }
		}

		/// <summary>
		/// Gives the item type a proposal line built from this price uses: ItemOBJAnalise.
		/// </summary>
		public System.Type TipoItemProposta()
		{
			return typeof(ItemOBJAnalise);
		}
		#endregion
		[Appearance("caPrecoImpostos", Visibility = ViewItemVisibility.Hide, Criteria = "ModoPreco='Fixo'")]
		public decimal Imposto
		{
			get
			{
				// Yields the tax total of the signed-in user's UN, or 0 when the current user is
				// not a Usuario or has no UN; the empty setter ignores assignments.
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
	}
	#endregion
}
