/*
 * Reads the configuration parameter BELTATIA_CADASTROSDOUNIMASTER whenever a view of objects
 * implementing ICadastroUnimaster is activated. When the value is "S", the standard New and Delete
 * actions are disabled. The controller changes the actions through a keyed entry in their Enabled
 * lists, so other reasons for disabling them are kept. OnDeactivated removes that key, so each
 * activation must be paired with a deactivation to release the actions.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.ExpressApp.SystemModule;

namespace BeltaTia.Module.ViewControllers
{
    public class VC_CadastroBeltatia : ViewController
    {
        #region Métodos gerados automaticamente

        private System.ComponentModel.IContainer components;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
        }

        #endregion
        #region Métodos adicionados pelo usuário

        public VC_CadastroBeltatia()
        {
            InitializeComponent();
            RegisterActions(
                components);
            this.TargetObjectType = typeof(BeltaTia.Module.ICadastroUnimaster);
        }

        protected override void OnActivated()
        {
            base.OnActivated();

            // A separate object space is used for the read and disposed at once, so the view's own
            // object space is left untouched.
            IObjectSpace os = Application.CreateObjectSpace();
            XPObjectSpace ops = os as XPObjectSpace;

            string paramVlr = CFGNetC.ObterValor(ops, "BELTATIA_CADASTROSDOUNIMASTER");
            os.Dispose();

            // Only the exact value "S" disables the actions; "s", "N" or null leave them enabled.
            bool enabled = (paramVlr != "S");

            // Controle do SimpleAction NewObject
            NewObjectViewController FCont_SimpAct_NewObject = Frame.GetController<NewObjectViewController>();
            // The frame may not contain this controller, so the null check skips the step instead
            // of failing.
            if (FCont_SimpAct_NewObject != null)
            {
                // An action is enabled only when every keyed entry is true, so this key can block
                // it but cannot override another reason.
                FCont_SimpAct_NewObject.NewObjectAction.Enabled["BELTATIA_CADASTROSDOUNIMASTER"] = enabled;
            }

            // Controle do SimpleAction DeleteObject
            DeleteObjectsViewController FCont_SimpAct_DeleteObjects = Frame.GetController<DeleteObjectsViewController>();
            if (FCont_SimpAct_DeleteObjects != null)
            {
                FCont_SimpAct_DeleteObjects.DeleteAction.Enabled["BELTATIA_CADASTROSDOUNIMASTER"] = enabled;
            }
        }

        protected override void OnDeactivated()
        {
            base.OnDeactivated();

            NewObjectViewController FCont_SimpAct_NewObject = Frame.GetController<NewObjectViewController>();
            if (FCont_SimpAct_NewObject != null)
            {
                // Removing the key, rather than setting it true, leaves no stale entry for the
                // next view shown in the same frame.
                FCont_SimpAct_NewObject.NewObjectAction.Enabled.RemoveItem("BELTATIA_CADASTROSDOUNIMASTER");
            }

            DeleteObjectsViewController FCont_SimpAct_DeleteObjects = Frame.GetController<DeleteObjectsViewController>();
            if (FCont_SimpAct_DeleteObjects != null)
            {
                FCont_SimpAct_DeleteObjects.DeleteAction.Enabled.RemoveItem("BELTATIA_CADASTROSDOUNIMASTER");
            }
        }
        #endregion
    }
}
