/*
 * XAF model extension adding a redirect detail view name to a node, empty by default.
 */
namespace BeltaTia.Module {
    using System.ComponentModel;
    using DevExpress.Data;
    using DevExpress.ExpressApp;
    using DevExpress.ExpressApp.Model;

    public interface IModelRedirectDetailView : IModelNode {
        [DefaultValue("")]
        string RedirectDetailView { get; set; }
    }
}
