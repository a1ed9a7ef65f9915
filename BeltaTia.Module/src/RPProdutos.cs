/*
 * Non-persistent XAF report-parameters object that holds a list of chosen OBJComercial items. Both
 * GetCriteria methods build the same filter: rows whose Tipo is 'PASTA' are excluded, and when
 * items are chosen the rows are limited to their codes. ChangedProperty lets a picker mark one
 * member of this object as modified in its object space. ToString and ProdutosLabel render the
 * selection as text for display.
 */
namespace BeltaTia.Module
{
    using System;
    using System.Linq;
    using System.Text;
    using DevExpress.Data.Filtering;
    using DevExpress.Xpo;
    using DevExpress.ExpressApp;
    using DevExpress.Persistent.Base;
    using DevExpress.Persistent.BaseImpl;
    using DevExpress.ExpressApp.Model;
    using System.Collections.Generic;
    using DevExpress.ExpressApp.SystemModule;
    using System.ComponentModel;
    using DevExpress.ExpressApp.Reports;
    using System.Security.Cryptography;
    using DevExpress.ExpressApp.Utils;
    using DevExpress.ExpressApp.Security;

    [NonPersistent()]
    public class RPProdutos : ReportParametersObjectBase, IPropertyChanged
    {
        /// <summary>
        /// The product picker tells which property its list changed; the form reads it again.
        /// </summary>
        public void ChangedProperty(string propertyName)
        {
            // Looks up the member by name in the XAF type info and marks this object modified for
            // that member, so views bound to it refresh.
            ObjectSpace.SetModified(this, XafTypesInfo.Instance.FindTypeInfo(GetType()).FindMember(propertyName));
        }

        /// <summary>
        /// The list is created lazily as a BindingList and there is no setter, so callers add and
        /// remove items on this one instance, and BindingList raises list-change events as they do.
        /// </summary>
        IList<OBJComercial> _Produtos;
        public IList<OBJComercial> Produtos
        {
            get
            {
                if (_Produtos == null)
                {
                    _Produtos = new BindingList<OBJComercial>();
                }
                return _Produtos;
            }
        }

        public RPProdutos(IObjectSpace objectSpace, Type reportDataType) : base(objectSpace, reportDataType) { }

        /// <summary>
        /// The codes are written into the criteria text as they format. For example, items 3 and 7
        /// give "[Tipo] &lt;&gt; 'PASTA' And CodObjComercial in(3, 7)", while an empty list keeps
        /// only the Tipo filter, because an empty "in()" is never built.
        /// </summary>
        public override DevExpress.Data.Filtering.CriteriaOperator GetCriteria()
        {
            CriteriaOperator lCriteria = CriteriaOperator.Parse("[Tipo] <> 'PASTA'");

            string lStrCodigos = string.Empty;
            foreach (OBJComercial lProduto in Produtos)
            {
                if (lStrCodigos != string.Empty) { lStrCodigos += ", "; }
                lStrCodigos += lProduto.CodObjComercial;
            }

            if (Produtos.Count > 0)
            {
                lCriteria = CriteriaOperator.And(lCriteria, CriteriaOperator.Parse(string.Format("CodObjComercial in({0})", lStrCodigos)));
            }
            return lCriteria;
        }

        /// <summary>
        /// Builds the same criteria as the override above; DataType is not used.
        /// </summary>
        public virtual CriteriaOperator GetCriteria(Type DataType)
        {
            CriteriaOperator lCriteria = CriteriaOperator.Parse("[Tipo] <> 'PASTA'");

            string lStrCodigos = string.Empty;
            foreach (OBJComercial lProduto in Produtos)
            {
                if (lStrCodigos != string.Empty) { lStrCodigos += ", "; }
                lStrCodigos += lProduto.CodObjComercial;
            }

            if (Produtos.Count > 0)
            {
                lCriteria = CriteriaOperator.And(lCriteria, CriteriaOperator.Parse(string.Format("CodObjComercial in({0})", lStrCodigos)));
            }
            return lCriteria;
        }

        /// <summary>
        /// Produces, for example, `Produtos: "A", "B" | `, using the member caption and each item's
        /// display text. An empty list gives "".
        /// </summary>
        public override string ToString()
        {
            StringBuilder Result = new StringBuilder();
            if (Produtos.Count > 0)
            {
                Result.Append(CaptionHelper.GetMemberCaption(GetType(), "Produtos") + ": ");
                string str = string.Empty;
                foreach (OBJComercial item in Produtos)
                {
                    if (str != string.Empty) { str += ", "; }
                    str += ('"' + CaptionHelper.GetDisplayText(item) + '"');
                }
                Result.Append(str);
                Result.Append(" | ");
            }
            return Result.ToString();
        }

        /// <summary>
        /// Returns an empty array, so no ordering is imposed on the report data.
        /// </summary>
        public override DevExpress.Xpo.SortProperty[] GetSorting()
        {
            List<SortProperty> Result = new List<SortProperty>();

            return Result.ToArray();
        }

        /// <summary>
        /// Joins the items' descriptions with ", "; an empty list gives "".
        /// </summary>
        public string ProdutosLabel
        {
            get
            {
                string lProds = "";
                foreach (OBJComercial lProd in Produtos)
                {
                    if (lProds != "")
                    {
                        lProds = lProds + ", ";
                    }
                    lProds = lProds + lProd.DescOBJComercial;
                }
                return lProds;
            }
        }
    }
}
