/*
 * Stores a product name under a decimal key that is not generated, so whoever creates a record
 * must set CodProdNome. NomeProd is the text shown for the record.
 */
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Data.Filtering;

namespace BeltaTia.Module
{
    [DefaultProperty("NomeProd")]
    public class ProdNome : XPLiteObject
    {
        private decimal _CodProdNome;
        private string _NomeProd;
        public ProdNome(Session session) : base(session) { }

        /// <summary>
        /// Hidden from the UI because it serves only as the row key.
        /// </summary>
        [System.ComponentModel.Browsable(false), Key]
        public decimal CodProdNome
        {
            get { return _CodProdNome; }
            set { SetPropertyValue("CodProdNome", ref _CodProdNome, value); }
        }

        public string NomeProd
        {
            get { return _NomeProd; }
            set { SetPropertyValue<string>("NomeProd", ref _NomeProd, value); }
        }
    }
}
