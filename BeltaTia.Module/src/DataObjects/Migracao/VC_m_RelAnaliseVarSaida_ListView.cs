/*
 * Adds a "Publica" button to the list view with id m_RelAnaliseVarSaida_ListView. The button runs
 * a database stored procedure and then reloads the list. The constructor builds the action through
 * InitializeComponent and registers it. The click handler gets a command from the view's XPO
 * session, so the procedure runs on that session's connection.
 */
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Utils;
namespace BeltaTia.Module.DataObjects.Migracao {
    public class VC_m_RelAnaliseVarSaida_ListView : ViewController {
        private System.ComponentModel.IContainer components;
        private DevExpress.ExpressApp.Actions.SimpleAction saPublicaRelAnaliseVarSaida;
        protected override void Dispose(bool disposing) {
            if(disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        #region Component Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.saPublicaRelAnaliseVarSaida = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saPublicaRelAnaliseVarSaida
            // 
            this.saPublicaRelAnaliseVarSaida.Caption = "Publica";
            this.saPublicaRelAnaliseVarSaida.Category = "RecordEdit";
            this.saPublicaRelAnaliseVarSaida.ConfirmationMessage = null;
            this.saPublicaRelAnaliseVarSaida.Id = "saPublicaRelAnaliseVarSaida";
            this.saPublicaRelAnaliseVarSaida.ImageName = null;
            this.saPublicaRelAnaliseVarSaida.Shortcut = null;
            this.saPublicaRelAnaliseVarSaida.Tag = null;
            this.saPublicaRelAnaliseVarSaida.TargetObjectsCriteria = null;
            this.saPublicaRelAnaliseVarSaida.TargetViewId = null;
            this.saPublicaRelAnaliseVarSaida.ToolTip = null;
            this.saPublicaRelAnaliseVarSaida.TypeOfView = null;
            this.saPublicaRelAnaliseVarSaida.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saPublicaRelAnaliseVarSaida_Execute);
        }
        #endregion
        public VC_m_RelAnaliseVarSaida_ListView() {
            InitializeComponent();
            RegisterActions(components);
            // The controller activates only on a view with this id, so the button appears nowhere
            // else.
            TargetViewId = "m_RelAnaliseVarSaida_ListView";
        }
        private void saPublicaRelAnaliseVarSaida_Execute(object sender, SimpleActionExecuteEventArgs e) {
            XPObjectSpace os = ObjectSpace as XPObjectSpace;
            System.Data.Common.DbCommand cmd = UniLIMSXPOOracleProvider.ObterComandoDaSessao(os.Session);
            cmd.CommandType = System.Data.CommandType.StoredProcedure;
            cmd.CommandText = "pkgmigramylims.publica_relanalisevarsaida";
            cmd.ExecuteNonQuery();

            // Refresh reloads objects from the database so that rows changed by the procedure show
            // up in the list.
            ObjectSpace.Refresh();
        }
    }
}
