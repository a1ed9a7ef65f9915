namespace BeltaTia.Module
{
    partial class PropostaController
    {
        /// <summary> 
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.acFinalizaVersao = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.acNovaVersao = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.acCriarContrato = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.scaVersoes = new DevExpress.ExpressApp.Actions.SingleChoiceAction(this.components);
            this.saCriaAnaliseCritica = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saPropostaChangeOrder = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.acCopiaProposta = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saCancelarContrato = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.paReplicarAlteracoes = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // acFinalizaVersao
            // 
            this.acFinalizaVersao.Caption = "Finalizar Versão";
            this.acFinalizaVersao.ConfirmationMessage = null;
            this.acFinalizaVersao.Id = "acFinalizaVersao";
            this.acFinalizaVersao.ImageName = "FinalizarVersao";
            this.acFinalizaVersao.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireSingleObject;
            this.acFinalizaVersao.Shortcut = null;
            this.acFinalizaVersao.Tag = null;
            this.acFinalizaVersao.TargetObjectsCriteria = null;
            this.acFinalizaVersao.TargetObjectType = typeof(BeltaTia.Module.Proposta);
            this.acFinalizaVersao.TargetViewId = null;
            this.acFinalizaVersao.TargetViewType = DevExpress.ExpressApp.ViewType.DetailView;
            this.acFinalizaVersao.ToolTip = null;
            this.acFinalizaVersao.TypeOfView = typeof(DevExpress.ExpressApp.DetailView);
            this.acFinalizaVersao.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.FinalizaVersao_Execute);
            // 
            // acNovaVersao
            // 
            this.acNovaVersao.Caption = "Criar nova versão";
            this.acNovaVersao.ConfirmationMessage = null;
            this.acNovaVersao.Id = "acNovaVersao";
            this.acNovaVersao.ImageName = "NovaVersao";
            this.acNovaVersao.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireSingleObject;
            this.acNovaVersao.Shortcut = null;
            this.acNovaVersao.Tag = null;
            this.acNovaVersao.TargetObjectsCriteria = null;
            this.acNovaVersao.TargetObjectType = typeof(BeltaTia.Module.Proposta);
            this.acNovaVersao.TargetViewId = null;
            this.acNovaVersao.TargetViewType = DevExpress.ExpressApp.ViewType.DetailView;
            this.acNovaVersao.ToolTip = null;
            this.acNovaVersao.TypeOfView = typeof(DevExpress.ExpressApp.DetailView);
            this.acNovaVersao.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.acNovaVersao_Execute);
            // 
            // acCriarContrato
            // 
            this.acCriarContrato.Caption = "Criar Contrato";
            this.acCriarContrato.ConfirmationMessage = null;
            this.acCriarContrato.Id = "acCriarContrato";
            this.acCriarContrato.ImageName = "CriarContrato";
            this.acCriarContrato.Shortcut = null;
            this.acCriarContrato.Tag = null;
            this.acCriarContrato.TargetObjectsCriteria = null;
            this.acCriarContrato.TargetViewId = null;
            this.acCriarContrato.ToolTip = null;
            this.acCriarContrato.TypeOfView = null;
            this.acCriarContrato.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.acCriarContrato_Execute);
            // 
            // scaVersoes
            // 
            this.scaVersoes.Caption = "Outras versões";
            this.scaVersoes.ConfirmationMessage = null;
            this.scaVersoes.Id = "scaVersoes";
            this.scaVersoes.ImageName = "NovaVersao";
            this.scaVersoes.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.CaptionAndImage;
            this.scaVersoes.Shortcut = null;
            this.scaVersoes.ShowItemsOnClick = true;
            this.scaVersoes.Tag = null;
            this.scaVersoes.TargetObjectsCriteria = null;
            this.scaVersoes.TargetViewId = null;
            this.scaVersoes.ToolTip = null;
            this.scaVersoes.TypeOfView = null;
            this.scaVersoes.Execute += new DevExpress.ExpressApp.Actions.SingleChoiceActionExecuteEventHandler(this.scaVersoes_Execute);
            // 
            // saCriaAnaliseCritica
            // 
            this.saCriaAnaliseCritica.Caption = "Criar Análise Crítica";
            this.saCriaAnaliseCritica.ConfirmationMessage = null;
            this.saCriaAnaliseCritica.Id = "saCriaAnaliseCritica";
            this.saCriaAnaliseCritica.ImageName = "IconeAnaliseCritica";
            this.saCriaAnaliseCritica.Shortcut = null;
            this.saCriaAnaliseCritica.Tag = null;
            this.saCriaAnaliseCritica.TargetObjectsCriteria = null;
            this.saCriaAnaliseCritica.TargetViewId = null;
            this.saCriaAnaliseCritica.ToolTip = null;
            this.saCriaAnaliseCritica.TypeOfView = null;
            this.saCriaAnaliseCritica.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saCriaAnaliseCritica_Execute);
            // 
            // saPropostaChangeOrder
            // 
            this.saPropostaChangeOrder.Caption = "Mudar a Ordem";
            this.saPropostaChangeOrder.ConfirmationMessage = null;
            this.saPropostaChangeOrder.Id = "saPropostaChangeOrder";
            this.saPropostaChangeOrder.ImageName = "MudarOrdem";
            this.saPropostaChangeOrder.Shortcut = null;
            this.saPropostaChangeOrder.Tag = null;
            this.saPropostaChangeOrder.TargetObjectsCriteria = null;
            this.saPropostaChangeOrder.TargetViewId = null;
            this.saPropostaChangeOrder.ToolTip = null;
            this.saPropostaChangeOrder.TypeOfView = null;
            this.saPropostaChangeOrder.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saPropostaChangeOrder_Execute);
            // 
            // acCopiaProposta
            // 
            this.acCopiaProposta.Caption = "Copiar para nova Proposta";
            this.acCopiaProposta.ConfirmationMessage = null;
            this.acCopiaProposta.Id = "acCopiaPropsota";
            this.acCopiaProposta.ImageName = "copy";
            this.acCopiaProposta.Shortcut = null;
            this.acCopiaProposta.Tag = null;
            this.acCopiaProposta.TargetObjectsCriteria = null;
            this.acCopiaProposta.TargetObjectType = typeof(BeltaTia.Module.Proposta);
            this.acCopiaProposta.TargetViewId = null;
            this.acCopiaProposta.TargetViewType = DevExpress.ExpressApp.ViewType.DetailView;
            this.acCopiaProposta.ToolTip = "Irá criar uma nova proposta, com os mesmo ítens desta, sem vínculo com esta propo" +
    "sta ou contrato. ";
            this.acCopiaProposta.TypeOfView = typeof(DevExpress.ExpressApp.DetailView);
            this.acCopiaProposta.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.acCopiaProposta_Execute);
            // 
            // saCancelarContrato
            // 
            this.saCancelarContrato.Caption = "Cancelar Contrato";
            this.saCancelarContrato.ConfirmationMessage = "Deseja realmente cancelar o contrato?\r\nTODAS as OSs que não tiverem ao menos uma " +
    "amostra coletada serão apagagas e suas respectivas planilhas e amostras.\r\nEsse pr" +
    "ocesso é IRREVERSIVEL.";
            this.saCancelarContrato.Id = "saCancelarContrato";
            this.saCancelarContrato.ImageName = "Action_Deny";
            this.saCancelarContrato.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireSingleObject;
            this.saCancelarContrato.Shortcut = null;
            this.saCancelarContrato.Tag = null;
            this.saCancelarContrato.TargetObjectsCriteria = null;
            this.saCancelarContrato.TargetViewId = null;
            this.saCancelarContrato.ToolTip = null;
            this.saCancelarContrato.TypeOfView = null;
            this.saCancelarContrato.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saCancelarContrato_Execute);
            // 
            // paReplicarAlteracoes
            // 
            this.paReplicarAlteracoes.Caption = "Replicar itens nas OS";
            this.paReplicarAlteracoes.ConfirmationMessage = "Confirma a inserção dos itens disponíveis nas:\r\n\r\n1-Ordens de Serviço Programadas" +
    "(Sem planilha de Coleta)\r\n2-Amostras programadas que ainda não foram coletadas";
            this.paReplicarAlteracoes.Id = "paReplicarAlteracoes";
            this.paReplicarAlteracoes.ImageName = "copy";
            this.paReplicarAlteracoes.SelectionDependencyType = DevExpress.ExpressApp.Actions.SelectionDependencyType.RequireSingleObject;
            this.paReplicarAlteracoes.Shortcut = null;
            this.paReplicarAlteracoes.Tag = null;
            this.paReplicarAlteracoes.TargetObjectsCriteria = null;
            this.paReplicarAlteracoes.TargetViewId = null;
            this.paReplicarAlteracoes.ToolTip = null;
            this.paReplicarAlteracoes.TypeOfView = null;
            this.paReplicarAlteracoes.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.paReplicarAlteracoes_Execute);
            // 
            // PropostaController
            // 
            this.TargetObjectType = typeof(BeltaTia.Module.Proposta);
            this.TargetViewNesting = DevExpress.ExpressApp.Nesting.Root;
            this.TargetViewType = DevExpress.ExpressApp.ViewType.DetailView;
            this.TypeOfView = typeof(DevExpress.ExpressApp.DetailView);

        }

        #endregion

        private DevExpress.ExpressApp.Actions.SimpleAction acFinalizaVersao;
        private DevExpress.ExpressApp.Actions.SimpleAction acNovaVersao;
        private DevExpress.ExpressApp.Actions.SimpleAction acCriarContrato;
        private DevExpress.ExpressApp.Actions.SingleChoiceAction scaVersoes;
        private DevExpress.ExpressApp.Actions.SimpleAction saCriaAnaliseCritica;
        private DevExpress.ExpressApp.Actions.SimpleAction saPropostaChangeOrder;
        private DevExpress.ExpressApp.Actions.SimpleAction acCopiaProposta;
        private DevExpress.ExpressApp.Actions.SimpleAction saCancelarContrato;
        private DevExpress.ExpressApp.Actions.SimpleAction paReplicarAlteracoes;
    }
}
