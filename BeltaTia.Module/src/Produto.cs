/*
 * Maps a product row with its unit and category, keyed by a decimal product code that is not
 * generated on insert. The display name is not stored here: it is read from the stock record that
 * shares the same code.
 */
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Data.Filtering;

namespace BeltaTia.Module {
    /// <summary>
    /// Product whose display name comes from the matching stock record.
    /// </summary>
    [DefaultProperty("NomeProd")]
    public class Produto : XPLiteObject {
        public Produto(Session session) : base(session) {
        }

        decimal fCodProd;
        [Key, Browsable(false)]
        public decimal CodProd {
            get { return fCodProd; }
            set { SetPropertyValue("CodProd", ref fCodProd, value); }
        }

        public string NomeProd {
            // Empty when no Estoque record exists for this product code.
            get {
                // Runs a session lookup on every read, matching on CodProd. With no setter, the
                // name is never kept on this object.
                Estoque estoque = Session.FindObject<Estoque>(new BinaryOperator("CodProd", this.CodProd));
                // When nothing matches, the result is null rather than an empty string.
                return estoque == null ? null : estoque.NomeProd;
            }
        }

        string fUnidmed;
        public string Unidmed {
            get { return fUnidmed; }
            set { SetPropertyValue<string>("Unidmed", ref fUnidmed, value); }
        }

        ProdCategoria fCodProdCategoria;
        public ProdCategoria CodProdCategoria {
            get { return fCodProdCategoria; }
            set { SetPropertyValue<ProdCategoria>("CodProdCategoria", ref fCodProdCategoria, value); }
        }
    }
}
