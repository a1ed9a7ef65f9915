/*
 * Adds a "Publica" action to the m_RelLimite_ListView list view. The action runs the Oracle stored
 * procedure pkgmigramylims.publica_rellimite through the session of the view's object space, then
 * reloads the view. InitializeComponent creates the action and its Execute handler, and the
 * constructor must call it before RegisterActions so the component container already holds the
 * action.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Actions;

using DevExpress.Xpo;


using DevExpress.Data.Filtering;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.ExpressApp.Model;
using DevExpress.Utils;
using DevExpress.XtraReports.UI;
using DevExpress.ExpressApp.Reports;

using System.Data.OracleClient;
using System.Data.Common;
using DevExpress.ExpressApp.Xpo;

namespace BeltaTia.Module.DataObjects.Migracao
{
    public class VC_m_RelLimite_ListView : ViewController
    {
        private IContainer components;

        private SimpleAction saPublicaRelLimite;
        public VC_m_RelLimite_ListView()
        {
            InitializeComponent();
            RegisterActions(components);

            // Limits this controller, and so its action, to the view with this id; other views
            // never show Publica.
            base.TargetViewId = "m_RelLimite_ListView";
        }

        private void saPublicaRelLimite_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            XPObjectSpace objOS = base.ObjectSpace as XPObjectSpace;
            Session objSess = objOS.Session;

            // Gets the database command through the XPO session behind this view's object space.
            DbCommand comm = UniLIMSXPOOracleProvider.ObterComandoDaSessao(objSess);

            comm.CommandType = System.Data.CommandType.StoredProcedure;
            comm.CommandText = "pkgmigramylims.publica_rellimite";
            comm.ExecuteNonQuery();
            // Reloads the objects from the database so rows changed by the procedure appear;
            // without it the list keeps its cached values.
            base.ObjectSpace.Refresh();
        }

        #region "Código gerado pelo designer"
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
            this.saPublicaRelLimite = new DevExpress.ExpressApp.Actions.SimpleAction(components);
            // 
            // saPublicaRelLimite
            // 
            this.saPublicaRelLimite.Caption = "Publica";
            this.saPublicaRelLimite.Category = "RecordEdit";
            this.saPublicaRelLimite.ConfirmationMessage = null;
            this.saPublicaRelLimite.Id = "saPublicaRelGrpVs";
            this.saPublicaRelLimite.ImageName = null;
            this.saPublicaRelLimite.Shortcut = null;
            this.saPublicaRelLimite.Tag = null;
            this.saPublicaRelLimite.TargetObjectsCriteria = null;
            this.saPublicaRelLimite.TargetViewId = null;
            this.saPublicaRelLimite.ToolTip = null;
            this.saPublicaRelLimite.TypeOfView = null;
            this.saPublicaRelLimite.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saPublicaRelLimite_Execute);

        }
        #endregion
    }
}
