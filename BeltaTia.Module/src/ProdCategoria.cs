/*
 * Maps a persistent record with a decimal key, a description, and a hidden reference to a
 * Module.Constantes object. As an XPLiteObject, it has no deferred-deletion or optimistic-locking
 * fields.
 */
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using System.ComponentModel;

namespace BeltaTia.Module
{
    /// <summary>
    /// The description becomes the text shown for the object in lookups and captions.
    /// </summary>
    [DefaultProperty("DescProdCategoria")]
    public class ProdCategoria : XPLiteObject
    {
        public ProdCategoria(Session session) : base(session) { }
        private decimal _CodProdCategoria;
                [System.ComponentModel.Browsable(false), DevExpress.Xpo.Key]
        public decimal CodProdCategoria
        {
            get { return _CodProdCategoria; }
            set { SetPropertyValue("CodProdCategoria", ref _CodProdCategoria, value); }
        }
        private string _DescProdCategoria;
        public string DescProdCategoria
        {
            get { return _DescProdCategoria; }
            set { SetPropertyValue<string>("DescProdCategoria", ref _DescProdCategoria, value); }
        }
        private Module.Constantes _ConsTipoProdCategoria;
        [Browsable(false)]
        public Module.Constantes ConsTipoProdCategoria
        {
            get { return _ConsTipoProdCategoria; }
            set { SetPropertyValue<Module.Constantes>("ConsTipoProdCategoria", ref _ConsTipoProdCategoria, value); }
        }
    }
}
