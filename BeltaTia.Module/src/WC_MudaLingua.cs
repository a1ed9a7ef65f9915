/*
 * Offers a toolbar choice of eight interface languages and keeps it in step with the language in
 * effect. The constructor builds the action and its items in InitializeComponent and registers
 * them. On each activation and after every pick, UpdateAction finds the item whose code prefixes
 * the current model aspect, then shows that item as selected with its flag icon. Picking an item
 * passes its code to both SetLanguage and SetFormattingCulture on the application.
 */
using System;
using System.Data;
using System.Web;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Web;
using DevExpress.Web;
using DevExpress.Persistent.Validation;
using System.Drawing;
using System.Linq;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Localization;

namespace BeltaTia.Module
{    
    public class WC_MudaLingua : ViewController
    {
        private System.ComponentModel.IContainer components;

        private SingleChoiceAction scEscolheLingua;

        public WC_MudaLingua()
        {
            InitializeComponent();
            // InitializeComponent must run first, otherwise the container holds no action to
            // register with this controller.
            RegisterActions(components);

        }

        protected override void OnActivated()
        {
            base.OnActivated();
            UpdateAction();
        }
        
        private void UpdateAction()
        {
            // The model's current aspect is used first. When it is empty, the aspect provider's
            // value is used.
            string savedLang = "";
            DevExpress.ExpressApp.Model.IModelApplicationServices ms = Application.Model as DevExpress.ExpressApp.Model.IModelApplicationServices;
            savedLang = ms.CurrentAspect;
            if (savedLang == "")
            {
                savedLang = ms.CurrentAspectProvider.CurrentAspect;
            }
            // Prefix match, so a culture such as "pt-BR" selects the "pt" item. With no match, the
            // selection and icon stay as they were.
            ChoiceActionItem choice = scEscolheLingua.Items.Where(c => savedLang.StartsWith(c.Data.ToString())).FirstOrDefault();
            if (choice != null)
            {
                scEscolheLingua.SelectedIndex =  scEscolheLingua.Items.IndexOf(choice);
                scEscolheLingua.ImageName = choice.ImageName;
            }
        }
        

        private void scEscolheLingua_Execute(object sender, SingleChoiceActionExecuteEventArgs e)
        {
            // Data holds the two-letter code set in InitializeComponent, for example "es" for the
            // Espanhol item.
            string lang = e.SelectedChoiceActionItem.Data as string;
            // UI language and formatting culture are both switched to the same code.
            this.Application.SetLanguage(lang);
            this.Application.SetFormattingCulture(lang);

            // Re-syncs the selected item and the toolbar icon with the language now in effect.
            UpdateAction();
        }

        protected override void Dispose(bool disposing)
        {
            // Disposing the container also disposes the action that was created in it.
            if (disposing && components != null) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DevExpress.ExpressApp.Actions.ChoiceActionItem choiceActionItem1 = new DevExpress.ExpressApp.Actions.ChoiceActionItem();
            DevExpress.ExpressApp.Actions.ChoiceActionItem choiceActionItem2 = new DevExpress.ExpressApp.Actions.ChoiceActionItem();
            DevExpress.ExpressApp.Actions.ChoiceActionItem choiceActionItem3 = new DevExpress.ExpressApp.Actions.ChoiceActionItem();
            DevExpress.ExpressApp.Actions.ChoiceActionItem choiceActionItem4 = new DevExpress.ExpressApp.Actions.ChoiceActionItem();
            DevExpress.ExpressApp.Actions.ChoiceActionItem choiceActionItem5 = new DevExpress.ExpressApp.Actions.ChoiceActionItem();
            DevExpress.ExpressApp.Actions.ChoiceActionItem choiceActionItem6 = new DevExpress.ExpressApp.Actions.ChoiceActionItem();
            DevExpress.ExpressApp.Actions.ChoiceActionItem choiceActionItem7 = new DevExpress.ExpressApp.Actions.ChoiceActionItem();
            DevExpress.ExpressApp.Actions.ChoiceActionItem choiceActionItem8 = new DevExpress.ExpressApp.Actions.ChoiceActionItem();
            this.scEscolheLingua = new DevExpress.ExpressApp.Actions.SingleChoiceAction(this.components);
            // 
            // scEscolheLingua
            // 
            this.scEscolheLingua.Caption = "Língua";
            this.scEscolheLingua.Category = "Localization";
            this.scEscolheLingua.ConfirmationMessage = null;
            this.scEscolheLingua.Id = "scEscolheLingua";
            this.scEscolheLingua.ImageName = null;
            choiceActionItem1.Caption = "Português";
            choiceActionItem1.Data = "pt";
            choiceActionItem1.ImageName = "flag_br";
            choiceActionItem1.Shortcut = null;
            choiceActionItem1.ToolTip = null;
            choiceActionItem2.Caption = "Inglês";
            choiceActionItem2.Data = "en";
            choiceActionItem2.ImageName = "flag_us";
            choiceActionItem2.Shortcut = null;
            choiceActionItem2.ToolTip = null;
            choiceActionItem3.Caption = "Espanhol";
            choiceActionItem3.Data = "es";
            choiceActionItem3.ImageName = "flag_es";
            choiceActionItem3.Shortcut = null;
            choiceActionItem3.ToolTip = null;
            choiceActionItem4.Caption = "Francês";
            choiceActionItem4.Data = "fr";
            choiceActionItem4.ImageName = "flag_fr";
            choiceActionItem4.Shortcut = null;
            choiceActionItem4.ToolTip = null;
            choiceActionItem5.Caption = "Alemão";
            choiceActionItem5.Data = "de";
            choiceActionItem5.ImageName = "flag_de";
            choiceActionItem5.Shortcut = null;
            choiceActionItem5.ToolTip = null;
            choiceActionItem6.Caption = "Italiano";
            choiceActionItem6.Data = "it";
            choiceActionItem6.ImageName = "flag_it";
            choiceActionItem6.Shortcut = null;
            choiceActionItem6.ToolTip = null;
            choiceActionItem7.Caption = "Mandarim";
            choiceActionItem7.Data = "zh";
            choiceActionItem7.ImageName = "flag_cn";
            choiceActionItem7.Shortcut = null;
            choiceActionItem7.ToolTip = null;
            choiceActionItem8.Caption = "Japonês";
            choiceActionItem8.Data = "ja";
            choiceActionItem8.ImageName = "flag_jp";
            choiceActionItem8.Shortcut = null;
            choiceActionItem8.ToolTip = null;
            this.scEscolheLingua.Items.Add(choiceActionItem1);
            this.scEscolheLingua.Items.Add(choiceActionItem2);
            this.scEscolheLingua.Items.Add(choiceActionItem3);
            this.scEscolheLingua.Items.Add(choiceActionItem4);
            this.scEscolheLingua.Items.Add(choiceActionItem5);
            this.scEscolheLingua.Items.Add(choiceActionItem6);
            this.scEscolheLingua.Items.Add(choiceActionItem7);
            this.scEscolheLingua.Items.Add(choiceActionItem8);
            this.scEscolheLingua.ItemType = DevExpress.ExpressApp.Actions.SingleChoiceActionItemType.ItemIsOperation;
            this.scEscolheLingua.PaintStyle = DevExpress.ExpressApp.Templates.ActionItemPaintStyle.Image;
            this.scEscolheLingua.Shortcut = null;
            this.scEscolheLingua.ShowItemsOnClick = true;
            this.scEscolheLingua.Tag = null;
            this.scEscolheLingua.TargetObjectsCriteria = null;
            this.scEscolheLingua.TargetViewId = null;
            this.scEscolheLingua.ToolTip = null;
            this.scEscolheLingua.TypeOfView = null;
            this.scEscolheLingua.Execute += new DevExpress.ExpressApp.Actions.SingleChoiceActionExecuteEventHandler(this.scEscolheLingua_Execute);

        }

    }
}
