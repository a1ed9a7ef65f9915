/*
 * Runs for Contato views. On activation it calls CFGNetC.ObterRotuloPropriedade once for each of
 * the five additional fields, Adicional1 through Adicional5. The target type is set in
 * InitializeComponent, which the constructor calls.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;

namespace BeltaTia.Module.ViewControllers {
    public class VC_Contato_CamposAdicionais : ViewController {
        private IContainer components;

        public VC_Contato_CamposAdicionais() {
            InitializeComponent();
            RegisterActions(components);
        }
        protected override void OnActivated() {
            base.OnActivated();
            // When the view is not an ObjectView, this cast passes null to each call.
            CFGNetC.ObterRotuloPropriedade(View as ObjectView, "Adicional1");
            CFGNetC.ObterRotuloPropriedade(View as ObjectView, "Adicional2");
            CFGNetC.ObterRotuloPropriedade(View as ObjectView, "Adicional3");
            CFGNetC.ObterRotuloPropriedade(View as ObjectView, "Adicional4");
            CFGNetC.ObterRotuloPropriedade(View as ObjectView, "Adicional5");
        }
        protected override void OnDeactivated() {
            base.OnDeactivated();
        }
        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            TargetObjectType = typeof(Contato);
        }
    }
}
