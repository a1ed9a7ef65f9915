/*
 * Adds a "Publica" action to the list view whose ID is m_RelUsuario_ListView. Running the action
 * calls the stored procedure pkgmigramylims.publica_relusuario through a command built from the
 * view's XPO session, then reloads the view's objects.
 */
using System.Data;
using System.Data.Common;
using System.Web;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Web;
using DevExpress.Web;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module.DataObjects.Migracao
{
    public class VC_m_RelUsuario_ListView : ViewController
    {
        private System.ComponentModel.IContainer components;

        private SimpleAction saPublicaRelUsuario;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.saPublicaRelUsuario = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saPublicaRelUsuario
            // 
            this.saPublicaRelUsuario.Caption = "Publica";
            this.saPublicaRelUsuario.Category = "RecordEdit";
            this.saPublicaRelUsuario.ConfirmationMessage = null;
            this.saPublicaRelUsuario.Id = "saPublicaRelUsuario";
            this.saPublicaRelUsuario.ImageName = null;
            this.saPublicaRelUsuario.Shortcut = null;
            this.saPublicaRelUsuario.Tag = null;
            this.saPublicaRelUsuario.TargetObjectsCriteria = null;
            this.saPublicaRelUsuario.TargetViewId = null;
            this.saPublicaRelUsuario.ToolTip = null;
            this.saPublicaRelUsuario.TypeOfView = null;
            this.saPublicaRelUsuario.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saPublicaRelUsuario_Execute);

        }

        public VC_m_RelUsuario_ListView()
        {
            InitializeComponent();
            // RegisterActions must come after InitializeComponent, because the action and its
            // container only exist once InitializeComponent has run.
            RegisterActions(components);

            TargetViewId = "m_RelUsuario_ListView";
        }

        private void saPublicaRelUsuario_Execute(object sender, DevExpress.ExpressApp.Actions.SimpleActionExecuteEventArgs e)
        {
            XPObjectSpace os = ObjectSpace as XPObjectSpace;
            // The view's object space must be an XPObjectSpace, because the helper builds the
            // command from that object space's Session.
            DbCommand dc = UniLIMSXPOOracleProvider.ObterComandoDaSessao(os.Session);
            dc.CommandType = CommandType.StoredProcedure;
            dc.CommandText = "pkgmigramylims.publica_relusuario";            
            dc.ExecuteNonQuery();
            // Reloads the objects so that rows changed by the procedure in the database appear in
            // the list.
            ObjectSpace.Refresh();
        }
    }
}
