/*
 * Adds a general 'Abrir' parametrized action in the Tools category that opens a service order from
 * typed text. The handler parses the text as an order number with an optional four-digit year,
 * looks up the OrdemServico with that year and number in a new object space, and opens its detail
 * view in the current window. When no order matches, it shows a not-found message instead.
 */
using System;
using System.Text.RegularExpressions;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.Data.Filtering;

namespace BeltaTia.Module.Win {
    public class VC_ActionsGerais_Win : ViewController {
        private System.ComponentModel.IContainer components;
        private DevExpress.ExpressApp.Actions.ParametrizedAction paAbrirOrdemServico;
        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.paAbrirOrdemServico = new DevExpress.ExpressApp.Actions.ParametrizedAction(this.components);
            this.paAbrirOrdemServico.Category = "Tools";
            this.paAbrirOrdemServico.ConfirmationMessage = null;
            this.paAbrirOrdemServico.Id = "paAbrirOrdemServico";
            this.paAbrirOrdemServico.ImageName = null;
            this.paAbrirOrdemServico.NullValuePrompt = "Ordem de Serviço";
            this.paAbrirOrdemServico.ShortCaption = "Abrir";
            this.paAbrirOrdemServico.Shortcut = null;
            this.paAbrirOrdemServico.Tag = null;
            this.paAbrirOrdemServico.TargetObjectsCriteria = null;
            this.paAbrirOrdemServico.TargetViewId = null;
            this.paAbrirOrdemServico.ToolTip = "Abre uma ordem de serviço";
            this.paAbrirOrdemServico.TypeOfView = null;
            this.paAbrirOrdemServico.Execute += new DevExpress.ExpressApp.Actions.ParametrizedActionExecuteEventHandler(this.paAbrirOrdemServico_Execute);
        }
        public VC_ActionsGerais_Win() {
            InitializeComponent();
            RegisterActions(components);
        }

        private void paAbrirOrdemServico_Execute(object sender, ParametrizedActionExecuteEventArgs e){
            if (!string.IsNullOrEmpty(Convert.ToString(e.ParameterCurrentValue)))
            {
                // Group 1 is the order number. Group 2 is either empty or '/' followed by exactly
                // four digits. Text that doesn't match is ignored, and no message is shown.
                Regex expressao = new Regex(@"^([0-9]+)(|/[0-9]{4})$" );
                // Spaces are removed before matching, so the input '1 2' is read as '12'.
                Match vMatcher = expressao.Match(e.ParameterCurrentValue.ToString().Replace(" ", ""));
                if (vMatcher.Success)
                {
                    string vNumeroOS = vMatcher.Groups[1].Value;
                    string vAnoOS = vMatcher.Groups[2].Value.Replace("/", "");
                    // When no year was typed, the current year is used, so '12' means order 12 of
                    // this year.
                    if (vAnoOS == ""){
                        DateTime vDataAno = DateTime.Now;
                        vAnoOS = vDataAno.ToString("yyyy");
                    }
                    IObjectSpace os = Application.CreateObjectSpace();
                    OrdemServico vOS = (os as DevExpress.ExpressApp.Xpo.XPObjectSpace).FindObject<OrdemServico>(CriteriaOperator.Parse("AnoOrdemServico = ? and NumOrdemServico = ?", Convert.ToInt32(vAnoOS), Convert.ToInt32(vNumeroOS)));                    
                    if (vOS != null)
                    {
                        // The detail view is created as root over the new object space and takes
                        // it over. That is why the space is disposed only in the not-found branch.
                        e.ShowViewParameters.CreatedView = Application.CreateDetailView(os, "OrdemServico_DetailView", true, vOS);
                        e.ShowViewParameters.TargetWindow = TargetWindow.Current;
                    }
                    else {
                        os.Dispose();
                        UIMessageContainerObject.MostraMensagem(this, e.ShowViewParameters, "Ordem de servico não encontrata"); 
                    }
                }
            }
        }
    }
}
