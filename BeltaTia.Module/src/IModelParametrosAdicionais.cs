/*
 * XAF model extension adding an extra-parameters string, empty by default, and a DoProcessObject
 * flag, true by default.
 */
namespace BeltaTia.Module {
    using System.ComponentModel;
    using DevExpress.Data;
    using DevExpress.ExpressApp;
    using DevExpress.ExpressApp.Model;

    public interface IModelParametrosAdicionais : IModelNode {
        [DefaultValue("")]
        string ParametrosAdicionais { get; set; }

        [DefaultValue(true)]
        bool DoProcessObject { get; set; }
    }
}
