/*
 * XAF model extension adding a sort algorithm name to a node, empty by default.
 */
namespace BeltaTia.Module {
    using System.ComponentModel;
    using DevExpress.Data;
    using DevExpress.ExpressApp;
    using DevExpress.ExpressApp.Model;
    public interface IModelColumnCustomSortAlg : IModelNode {
        [DefaultValue("")]
        string SortAlgorithmName { get; set; }
    }
}
