/*
 * XAF model extension adding a VisibleInRegraAcesso flag, false by default.
 */
namespace BeltaTia.Module {
    using System.ComponentModel;
    using DevExpress.Data;
    using DevExpress.ExpressApp;
    using DevExpress.ExpressApp.Model;

    public interface IModelVisibleInRegraAcesso : IModelNode {
        [DefaultValue(false)]
        bool VisibleInRegraAcesso { get; set; }
    }
}
