/*
 * XAF model extension that groups popup button settings under the "Popup config" category. The
 * accept and cancel buttons have default captions "OK" and "Cancel" and are shown by default.
 * Popup_ChangeConfig is false by default.
 */
namespace BeltaTia.Module {
    using System.ComponentModel;
    using DevExpress.ExpressApp.Model;

    public interface IModelPopupBntConfig : IModelNode {
        
        [DefaultValue(false)]
        [Category("Popup config")]
        bool Popup_ChangeConfig { get; set; }

        [DefaultValue("OK")]
        [Category("Popup config")]
        string Popup_BntAccept_Caption { get; set; }

        [DefaultValue("Cancel")]
        [Category("Popup config")]
        string Popup_BntCancel_Caption { get; set; }

        [DefaultValue(true)]
        [Category("Popup config")]
        bool Popup_BntAccept_Show { get; set; }

        [DefaultValue(true)]
        [Category("Popup config")]
        bool Popup_BntCancel_Show { get; set; }

    }
}
