/*
 * XAF model extension adding a flag for showing the detail view from a list view, true by default.
 */
namespace BeltaTia.Module {
    using System.ComponentModel;
    using DevExpress.Data;
    using DevExpress.ExpressApp;
    using DevExpress.ExpressApp.Model;

    public interface IModelDefaultShowDetailView : IModelNode {
        [DefaultValue(true)]
        bool DefaultShowDetailViewFromListView { get; set; }
    }
}
