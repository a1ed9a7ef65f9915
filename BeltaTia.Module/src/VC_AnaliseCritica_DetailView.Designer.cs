namespace BeltaTia.Module
{
    partial class VC_AnaliseCritica_DetailView
    {
        private System.ComponentModel.IContainer components = null;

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
            this.saConcluir = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saRefazer = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.scaVersoesAnaliseCritica = new DevExpress.ExpressApp.Actions.SingleChoiceAction(this.components);
            this.saAprovado = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saReprovado = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            this.saEnviaEmail = new DevExpress.ExpressApp.Actions.SimpleAction(this.components);
            // 
            // saConcluir
            // 
            this.saConcluir.Caption = "Concluir";
            this.saConcluir.Category = "RecordEdit";
            this.saConcluir.ConfirmationMessage = null;
            this.saConcluir.Id = "saConcluir";
            this.saConcluir.ImageName = "State_Validation_Valid";
            this.saConcluir.Shortcut = null;
            this.saConcluir.Tag = null;
            this.saConcluir.TargetObjectsCriteria = null;
            this.saConcluir.TargetViewId = null;
            this.saConcluir.ToolTip = null;
            this.saConcluir.TypeOfView = null;
            this.saConcluir.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saConcluir_Execute);
            // 
            // saRefazer
            // 
            this.saRefazer.Caption = "Refazer";
            this.saRefazer.Category = "RecordEdit";
            this.saRefazer.ConfirmationMessage = null;
            this.saRefazer.Id = "saRefazer";
            this.saRefazer.ImageName = "Action_Reload";
            this.saRefazer.Shortcut = null;
            this.saRefazer.Tag = null;
            this.saRefazer.TargetObjectsCriteria = null;
            this.saRefazer.TargetViewId = null;
            this.saRefazer.ToolTip = null;
            this.saRefazer.TypeOfView = null;
            this.saRefazer.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saRefazer_Execute);
            // 
            // scaVersoesAnaliseCritica
            // 
            this.scaVersoesAnaliseCritica.Caption = "Outras versões";
            this.scaVersoesAnaliseCritica.ConfirmationMessage = null;
            this.scaVersoesAnaliseCritica.Id = "scaVersoesAnaliseCritica";
            this.scaVersoesAnaliseCritica.ImageName = "NovaVersao";
            this.scaVersoesAnaliseCritica.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image;
            this.scaVersoesAnaliseCritica.Shortcut = null;
            this.scaVersoesAnaliseCritica.ShowItemsOnClick = true;
            this.scaVersoesAnaliseCritica.Tag = null;
            this.scaVersoesAnaliseCritica.TargetObjectsCriteria = null;
            this.scaVersoesAnaliseCritica.TargetViewId = null;
            this.scaVersoesAnaliseCritica.ToolTip = null;
            this.scaVersoesAnaliseCritica.TypeOfView = null;
            this.scaVersoesAnaliseCritica.Execute += new DevExpress.ExpressApp.Actions.SingleChoiceActionExecuteEventHandler(this.scaVersoesAnaliseCritica_Execute);
            // 
            // saAprovado
            // 
            this.saAprovado.Caption = "Aprovado";
            this.saAprovado.Category = "RecordEdit";
            this.saAprovado.ConfirmationMessage = null;
            this.saAprovado.Id = "saAprovado";
            this.saAprovado.ImageName = "State_Validation_Valid";
            this.saAprovado.Shortcut = null;
            this.saAprovado.Tag = null;
            this.saAprovado.TargetObjectsCriteria = null;
            this.saAprovado.TargetViewId = null;
            this.saAprovado.ToolTip = null;
            this.saAprovado.TypeOfView = null;
            this.saAprovado.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saAprovado_Execute);
            // 
            // saReprovado
            // 
            this.saReprovado.Caption = "Reprovado";
            this.saReprovado.Category = "RecordEdit";
            this.saReprovado.ConfirmationMessage = null;
            this.saReprovado.Id = "saReprovado";
            this.saReprovado.ImageName = "State_Validation_Invalid";
            this.saReprovado.Shortcut = null;
            this.saReprovado.Tag = null;
            this.saReprovado.TargetObjectsCriteria = null;
            this.saReprovado.TargetViewId = null;
            this.saReprovado.ToolTip = null;
            this.saReprovado.TypeOfView = null;
            this.saReprovado.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saReprovado_Execute);
            // 
            // saEnviaEmail
            // 
            this.saEnviaEmail.Caption = "Reenviar e-mail";
            this.saEnviaEmail.ConfirmationMessage = null;
            this.saEnviaEmail.Id = "saEnviaEmail";
            this.saEnviaEmail.ImageName = null;
            this.saEnviaEmail.Shortcut = null;
            this.saEnviaEmail.Tag = null;
            this.saEnviaEmail.TargetObjectsCriteria = null;
            this.saEnviaEmail.TargetViewId = null;
            this.saEnviaEmail.ToolTip = null;
            this.saEnviaEmail.TypeOfView = null;
            this.saEnviaEmail.Execute += new DevExpress.ExpressApp.Actions.SimpleActionExecuteEventHandler(this.saEnviaEmail_Execute);
        }

        private DevExpress.ExpressApp.Actions.SimpleAction saConcluir;
        private DevExpress.ExpressApp.Actions.SimpleAction saRefazer;
        private DevExpress.ExpressApp.Actions.SingleChoiceAction scaVersoesAnaliseCritica;
        private DevExpress.ExpressApp.Actions.SimpleAction saAprovado;
        private DevExpress.ExpressApp.Actions.SimpleAction saReprovado;
        private DevExpress.ExpressApp.Actions.SimpleAction saEnviaEmail;
    }
}
