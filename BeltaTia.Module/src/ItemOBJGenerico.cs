/*
 * Persistent XPO item that stores pricing data (price mode, fixed price, cost and integer margin)
 * on top of ItemOBJ. CopiaDadosOBJComercial fills these fields from the linked commercial object
 * through Preco.Copy.
 */
using System;
using DevExpress.Xpo;
using TalnerenLib;

namespace BeltaTia.Module
{
	/// <summary>
	/// Turns off XPO's optimistic-lock column, and makes deletes remove rows outright instead of
	/// marking them deleted.
	/// </summary>
	[OptimisticLocking(false), DeferredDeletion(false)]
	public class ItemOBJGenerico : ItemOBJ, IPreco
	{
        private BasePreco _modoPreco;
        public System.Type TipoItemProposta() 
        {
            return typeof(ItemOBJGenerico);
        }
		
		public ItemOBJGenerico(Session session) : base(session) { }

        public ItemOBJGenerico(Session session, OBJComercialGenerico Obj)
            : base(session, Obj)
        {}
        public override void CopiaDadosOBJComercial()
        {
            // The as cast yields null when the linked commercial object is not an
            // OBJComercialGenerico, and that null is still handed to Preco.Copy.
            Preco.Copy(this.CodOBJComercial as OBJComercialGenerico, this);
        }

		public BasePreco ModoPreco
		{
			get
			{
				return _modoPreco;
			}
			set
			{
				// Routing through SetPropertyValue lets the session track the change so XPO saves
				// it.
				SetPropertyValue<BasePreco>("ModoPreco", ref _modoPreco, value);
                return;
			}
		}
		private decimal _PrecoFixo;
		public decimal PrecoFixo
		{
			get
			{
				return _PrecoFixo;
			}
			set
			{
				SetPropertyValue("PrecoFixo", ref _PrecoFixo, value);
				return;
			}
		}
		private decimal _Custo;
		public decimal Custo
		{
			get
			{
				return _Custo;
			}
			set
			{
				SetPropertyValue("Custo", ref _Custo, value);
				return;
			}
		}
		private int _Margem;
		public int Margem
		{
			get
			{
				return _Margem;
			}
			set
			{
				SetPropertyValue("Margem", ref _Margem, value);
				return;
			}
		}

	}
}
