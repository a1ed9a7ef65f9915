using System.ComponentModel;
using DevExpress.Xpo;

namespace BeltaTia.Module
{
    /// <summary>
    /// Stock record of the lab system; it gives the product its name.
    /// </summary>
    [DefaultProperty("NomeProd")]
    public class Estoque : XPLiteObject
    {
        public Estoque(Session session) : base(session) { }

        private decimal _CodProd;
        [Key, Browsable(false)]
        public decimal CodProd
        {
            get { return _CodProd; }
            set { SetPropertyValue("CodProd", ref _CodProd, value); }
        }

        private string _NomeProd;
        public string NomeProd
        {
            get { return _NomeProd; }
            set { SetPropertyValue<string>("NomeProd", ref _NomeProd, value); }
        }
    }
}
