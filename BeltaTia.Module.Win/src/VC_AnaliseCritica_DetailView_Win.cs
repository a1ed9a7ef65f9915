/*
 * Opens a filtered preview of one configured report from the AnaliseCritica detail view. The
 * constructor builds the "Visualizar Proposta" action and registers it, then limits the controller
 * to that view. When the action runs, the handler reads the report key from configuration and
 * loads that ReportData from the view's object space. It then asks the frame's
 * ReportServiceController to preview the report, filtered by the current analysis's proposal code.
 */
using System;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.Reports;
using DevExpress.Persistent.Base.General;

namespace BeltaTia.Module.Win {
    /// <summary>
    /// Previews the proposal report filtered to the current analysis's proposal code.
    /// </summary>
    public class VC_AnaliseCritica_DetailView_Win : ViewController
    {
        public VC_AnaliseCritica_DetailView_Win()
        {
            InitializeComponent();
            // RegisterActions needs the action that InitializeComponent creates, so the two calls
            // must keep this order.
            RegisterActions(components);
			
			this.TargetViewId = "AnaliseCritica_DetailView";
        }
        private IContainer components;

        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.VisualizarProposta = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // VisualizarProposta
            // 
            this.VisualizarProposta.Caption = "Visualizar Proposta";
            this.VisualizarProposta.ConfirmationMessage = null;
            this.VisualizarProposta.Id = "VisualizarProposta";
            this.VisualizarProposta.ImageName = null;
            this.VisualizarProposta.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.CaptionAndImage;
            this.VisualizarProposta.Shortcut = null;
            this.VisualizarProposta.Tag = null;
            this.VisualizarProposta.TargetObjectsCriteria = null;
            this.VisualizarProposta.TargetViewId = null;
            this.VisualizarProposta.ToolTip = null;
            this.VisualizarProposta.TypeOfView = null;
            this.VisualizarProposta.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.VisualizarProposta_Execute);

        }

        #endregion
        private SimpleAction VisualizarProposta;
        private void VisualizarProposta_Execute(object sender, SimpleActionExecuteEventArgs e) {
             // The report's key comes from the BELTATIA_OIDRELATPROPOSTA setting. When it is
             // missing or empty, the action does nothing.
             string OidProposta = CFGNetC.ObterValor(this.ObjectSpace as DevExpress.ExpressApp.Xpo.XPObjectSpace, "BELTATIA_OIDRELATPROPOSTA");
             if (!string.IsNullOrEmpty(OidProposta)) {
                 // ac.CodProposta is a referenced object, and its own CodProposta value is used as
                 // the filter below.
                 BeltaTia.Module.AnaliseCritica ac = this.View.CurrentObject as BeltaTia.Module.AnaliseCritica;
                 // The setting must hold an integer, because Convert.ToInt32 throws on any other
                 // text.
                 ReportData rd = this.ObjectSpace.GetObjectByKey<ReportData>(Convert.ToInt32(OidProposta));
                 ReportServiceController controller = this.Frame.GetController<ReportServiceController>();
                 // The filter limits the preview to the proposal whose code matches this analysis.
                 controller.ShowPreview(rd, new DevExpress.Data.Filtering.BinaryOperator("CodProposta", ac.CodProposta.CodProposta));

             }


        }
    }
}
