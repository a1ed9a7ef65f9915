/*
 * Runs a database stored procedure from a list-view action and then reloads the view's objects.
 * The designer part creates the "Publica" simple action and wires its Execute event to the handler
 * here. The constructor registers that action and limits this controller to the view with ID
 * m_RelSitProcesso_ListView.
 */
using System.Data.Common;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Xpo;
using BeltaTia.Module;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Model;
using DevExpress.XtraReports.UI;
using System.Data;

namespace BeltaTia.Module.DataObjects.Migracao
{
    public partial class VC_m_RelSitProcesso_ListView : DevExpress.ExpressApp.ViewController
    {
        public VC_m_RelSitProcesso_ListView()
        {
            InitializeComponent();
            this.RegisterActions(components);
            this.TargetViewId = "m_RelSitProcesso_ListView";
        }

        private void saPublicaRelSitProcesso_Execute(object sender, SimpleActionExecuteEventArgs e)
        {
            XPObjectSpace vXPObjectSpace = this.ObjectSpace as XPObjectSpace;
            // The procedure runs on a command taken from the view's own XPO session rather than on
            // a separate connection.
            DbCommand vCommand = UniLIMSXPOOracleProvider.ObterComandoDaSessao(vXPObjectSpace.Session);
            vCommand.CommandType = CommandType.StoredProcedure;
            vCommand.CommandText = "pkgmigramylims.publica_relsitprocesso";
            vCommand.ExecuteNonQuery();
            // Refresh reloads the objects so rows changed by the procedure appear in the list.
            this.ObjectSpace.Refresh();
        }
    }
}
