/*
 * Adds a "Publica" button to the list view with id m_RelMetodoUdmetodo01_ListView. Pressing it
 * runs the stored procedure pkgmigramylims.publica_relmetodoudmetodo01, with no parameters, on a
 * command taken from the view's XPO session, then reloads the object space. The action is built in
 * InitializeComponent and registered in the constructor.
 */
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.DB;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.Utils;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Strategy;
using System.Data.Common;

namespace BeltaTia.Module.DataObjects.Migracao
{
    public class VC_m_RelMetodoUdmetodo01_ListView : ViewController
    {
        #region Métodos gerados automaticamente

        private System.ComponentModel.IContainer components;
        private DevExpress.ExpressApp.Actions.SimpleAction saPublicaRelMetodoUdmetodo01;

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
			this.saPublicaRelMetodoUdmetodo01 = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
			// 
			// saPublicaRelMetodoUdmetodo01
			// 
			this.saPublicaRelMetodoUdmetodo01.Caption = "Publica";
			this.saPublicaRelMetodoUdmetodo01.Category = "RecordEdit";
			this.saPublicaRelMetodoUdmetodo01.ConfirmationMessage = null;
			this.saPublicaRelMetodoUdmetodo01.Id = "saPublicaRelMetodoUdmetodo01";
			this.saPublicaRelMetodoUdmetodo01.ImageName = null;
			this.saPublicaRelMetodoUdmetodo01.Shortcut = null;
			this.saPublicaRelMetodoUdmetodo01.Tag = null;
			this.saPublicaRelMetodoUdmetodo01.TargetObjectsCriteria = null;
			this.saPublicaRelMetodoUdmetodo01.TargetViewId = null;
			this.saPublicaRelMetodoUdmetodo01.ToolTip = null;
			this.saPublicaRelMetodoUdmetodo01.TypeOfView = null;
			this.saPublicaRelMetodoUdmetodo01.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saPublicaRelMetodoUdmetodo01_Execute);
		}

        #endregion
		#region Métodos adicionados pelo usuário
		public VC_m_RelMetodoUdmetodo01_ListView()
		{
			InitializeComponent();
			// RegisterActions must come after InitializeComponent, because the container it
			// registers is created there.
			RegisterActions(components);
			// Limits the controller to this one view id, so the button appears nowhere else.
			this.TargetViewId = "m_RelMetodoUdmetodo01_ListView";
			}

		private void saPublicaRelMetodoUdmetodo01_Execute(
			object 
			sender, 
			   SimpleActionExecuteEventArgs e)
		{
			 // The object space must be an XPObjectSpace; the cast gives null otherwise.
			 var objectSpace = ObjectSpace as XPObjectSpace;
			DbCommand cmd = UniLIMSXPOOracleProvider.ObterComandoDaSessao(objectSpace.Session);
			 cmd.CommandType = System.Data.CommandType.StoredProcedure;
			cmd.CommandText = "pkgmigramylims.publica_relmetodoudmetodo01";
			cmd.ExecuteNonQuery();
			// Reloads the objects so that rows changed by the procedure on the database side
			// appear in the list.
			ObjectSpace.Refresh();
			 
		}
		#endregion
	}
}
