/*
 * Adds a Publica button to the m_RelMatriz_ListView list. Pressing it runs a database stored
 * procedure on the list's own session connection and then reloads the list.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using System.Data.Common;
using System.Data;

namespace BeltaTia.Module.DataObjects.Migracao
{
    public class VC_m_RelMatriz_ListView : ViewController
    {
        private System.ComponentModel.IContainer components;
        private SimpleAction saPublicaRelMatriz;

        public VC_m_RelMatriz_ListView()
        {
            InitializeComponent();
            RegisterActions(components);
            this.TargetViewId = "m_RelMatriz_ListView";
        }
     
        /// <summary>
        /// Assumes the view's object space is an XPObjectSpace. The command comes from that space's
        /// session, so the procedure runs with no parameters on the same connection. Refresh then
        /// rereads the objects so the published data shows in the list.
        /// </summary>
        private void saPublicaRelMatriz_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            XPObjectSpace x = ObjectSpace as XPObjectSpace;
            DbCommand cmd = UniLIMSXPOOracleProvider.ObterComandoDaSessao(x.Session);
            cmd.CommandType = CommandType.StoredProcedure;
            cmd.CommandText = "pkgmigramylims.publica_relmatriz";
            cmd.ExecuteNonQuery();

            base.ObjectSpace.Refresh();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.saPublicaRelMatriz = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saPublicaRelMatriz.Caption = "Publica";
            this.saPublicaRelMatriz.Category = "RecordEdit";
            this.saPublicaRelMatriz.ConfirmationMessage = null;
            this.saPublicaRelMatriz.Id = "saPublicaRelMatriz";
            this.saPublicaRelMatriz.ImageName = null;
            this.saPublicaRelMatriz.Shortcut = null;
            this.saPublicaRelMatriz.Tag = null;
            this.saPublicaRelMatriz.TargetObjectsCriteria = null;
            this.saPublicaRelMatriz.TargetViewId = null;
            this.saPublicaRelMatriz.ToolTip = null;
            this.saPublicaRelMatriz.TypeOfView = null;
            this.saPublicaRelMatriz.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saPublicaRelMatriz_Execute);
        }
    }
}
