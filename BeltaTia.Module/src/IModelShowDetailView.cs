/*
 * XAF model extension adding a ShowDetailView flag with no declared default.
 */
namespace BeltaTia.Module {
    using DevExpress.Data;
    using DevExpress.ExpressApp;
    using DevExpress.ExpressApp.Model;

    public interface IModelShowDetailView : IModelNode {
        bool ShowDetailView { get; set; }
    }
}
