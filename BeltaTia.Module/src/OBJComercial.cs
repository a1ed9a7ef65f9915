/*
 * Base of every commercial product kind, arranged as a tree in which each node points at an
 * optional parent through CodOBJComercialPai. The same association fills the aggregated Children
 * collection. The explicit ITreeNode members expose that parent, the children and DescOBJComercial
 * as the node name. Subclasses supply descriptions, the type tag and the image through the
 * abstract members. Caminho joins descriptions from the root down into a backslash path and caches
 * it per instance.
 */
using System;
using System.Collections.Generic;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.Persistent.Base.General;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Editors;
using System.ComponentModel;
using DevExpress.Persistent.Validation;
using System.Drawing;

namespace BeltaTia.Module
{
	#region OBJComercial
	[Serializable]
	[DeferredDeletion(false), OptimisticLocking(false)]
	[DefaultClassOptions, DefaultProperty("DescOBJComercial")]
	public abstract class OBJComercial : XPCustomObject, ITreeNode, ITreeNodeImageProvider
	{
		public OBJComercial(Session session)
			: base(session)
		{
		}
		#region Propriedades persistentes
		private int _CodObjComercial;
		[Key(true)]
		public int CodObjComercial
		{
			get { return _CodObjComercial; }
			set { SetPropertyValue("CodObjComercial", ref _CodObjComercial, value); }
		}

		/// <summary>
		/// Only objects whose Tipo is PASTA are offered as parents. Setting this moves the node
		/// between parents' Children lists through the shared association.
		/// </summary>
		private OBJComercial _CodOBJComercialPai;
		[Association("OBJComercial-OBJComercialFilhos")]
		[DataSourceCriteria("Tipo = 'PASTA'")]
		public OBJComercial CodOBJComercialPai
		{
			get { return _CodOBJComercialPai; }
			set { SetPropertyValue("CodOBJComercialPai", ref _CodOBJComercialPai, value); }
		}

		[NonPersistent, Browsable(false)]
		public int OBJComercialPai
		{
			// Returns -1 for a root node, so callers get a plain int key even without a parent.
			get
			{
				if (_CodOBJComercialPai == null)
					return -1;
				return _CodOBJComercialPai.CodObjComercial;
			}
		}
		#endregion

		#region Coleções
		/// <summary>
		/// Aggregated makes the children part of their parent, so deleting a node deletes its whole
		/// subtree.
		/// </summary>
		[Association("OBJComercial-OBJComercialFilhos"), Aggregated]
		public XPCollection<OBJComercial> Children
		{
			get { return GetCollection<OBJComercial>("Children"); }
		}
		[Association("ItemOBJ-OBJComercial")]
		[Browsable(false)]
		public XPCollection<ItemOBJ> ItemOBJs
		{
			get { return GetCollection<ItemOBJ>("ItemOBJs"); }
		}
		#endregion

		#region Propriedades virtuais para ITreeNode
		System.ComponentModel.IBindingList ITreeNode.Children
		{
			get { return Children; }
		}

		string ITreeNode.Name
		{
			get { return this.DescOBJComercial; }
		}

		ITreeNode ITreeNode.Parent
		{
			get { return CodOBJComercialPai; }
		}
		#endregion

		#region Propriedades virtuais
		/// <summary>
		/// Each of these three casts yields null when the object is not that subclass.
		/// </summary>
		[NonPersistent]
		public OBJComercialAnalise AsAnalise
		{
			get { return this as OBJComercialAnalise; }
		}
		[NonPersistent]
		public OBJComercialPacote AsPacote
		{
			get { return this as OBJComercialPacote; }
		}
		[NonPersistent]
		public OBJComercialGenerico AsGenerico
		{
			get { return this as OBJComercialGenerico; }
		}
		#endregion

		#region Propriedades Abstratas
		/// <summary>
		/// Descrição do objeto comercial
		/// </summary>
		public abstract string DescOBJComercial
		{
			get;
		}
		/// <summary>
		/// Descrição detalhada do objeto comercial
		/// </summary>
		[NonPersistent]
		public abstract string Detalhe
		{
			get;
		}
		/// <summary>
		/// Descrição do preco aplicado ao objeto comercial
		/// </summary>
		[NonPersistent]
		public abstract string DescPreco
		{
			get;
		}
		/// <summary>
		/// Tipo do objeto comercial
		/// </summary>
		[NonPersistent]
		public abstract string Tipo
		{
			get;
		}
		/// <summary>
		/// Descrição detalhada do objeto comercial para grid
		/// </summary>
		[NonPersistent]
		public abstract string DetalheGrid
		{
			get;
		}
		/// <summary>
		/// Descrição do cabeçalho para o grid
		/// </summary>
		[NonPersistent]
		public abstract string DescCabecalhoGrid
		{
			get;
		}
		#endregion

		#region Métodos Abstratos
		/// <summary>
		/// Recupera a imagem da classe.
		/// </summary>
		public abstract System.Drawing.Image GetImage(out string imageName);
		/// <summary>
		/// Recupera a imagem da classe.
		/// </summary>
		[NonPersistent, Browsable(false)]
		public abstract string ImageUrl
		{
			get;
		}

		[NonPersistent, Browsable(false)]
		public abstract string Identificacao
		{
			get;
		}
		#endregion

		#region Propriedades não persistentes
		[NonPersistent]
		public string Caminho
		{
			// Worked out once and kept in _Caminho. The parent's path is built recursively first,
			// so an item two levels under a root gives Root\Sub\Item. Once set, the cached text is
			// returned on every later read.
			get
			{
				try
				{
					if (_Caminho == null)
					{
						if (_CodOBJComercialPai == null)
						{
							_Caminho = this.DescOBJComercial;
						}
						else
						{
							_Caminho = _CodOBJComercialPai.Caminho + @"\" + this.DescOBJComercial;
						}
					}
				}
				catch
				{
					//Existe a probabilidade do _CodOBJComercialPai fazer referência a um objeto não existente no banco de dados
					//Em caso de exceção deixo o Pai nulo e removo o Caminho
					CodOBJComercialPai = null;
					// A single space, not null, so later reads return it from the cache and do not
					// retry the parent lookup.
					_Caminho = " ";
				}
				return _Caminho;
			}
		}
		private string _Caminho = null;
		#endregion

		#region Métodos Helpers
		public void CorrigeOrdemDosItens()
		{
			// Replaces any sort on ItemOBJs with one descending sort by OrdemItemProposta.
			ItemOBJs.Sorting.Clear();
			ItemOBJs.Sorting.Add(new SortProperty("OrdemItemProposta", DevExpress.Xpo.DB.SortingDirection.Descending));
			List<ItemOBJ> list = new List<ItemOBJ>(this.ItemOBJs);
		}
		#endregion

		/// <summary>
		/// New objects start active; OBJComercialAnalise deletes its package links when this goes
		/// from true to false.
		/// </summary>
		private bool _Ativo = true;
		public bool Ativo
		{
			get { return _Ativo; }
			set { SetPropertyValue("Ativo", ref _Ativo, value); }
		}
	}
	#endregion
}
