/*
 * Colours the rows of the AnaliseCritica_Respostas_ListView grid by answer. On activation it hooks
 * the frame's AppearanceController and marks every appearance application as handled. Once the
 * grid controls exist, it hooks the grid's RowStyle event, which paints Sim rows light green and
 * Nao rows light coral. OnDeactivated detaches both handlers.
 */
using System;
using System.Drawing;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Win;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Base;

namespace BeltaTia.Module.Win
{
    public class VC_AnaliseCritica_Respostas_ListView_Win : ViewController{
        private System.ComponentModel.IContainer components;
        private GridListEditor vGridEditor;
        private AppearanceController vAppearanceController;
        protected override void Dispose(bool disposing){
            if (disposing && components != null){
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent(){
            components = new System.ComponentModel.Container();
        }
        public VC_AnaliseCritica_Respostas_ListView_Win(){
            InitializeComponent();
            RegisterActions(components);
            TargetViewId = "AnaliseCritica_Respostas_ListView";
        }
        protected override void OnActivated(){
            base.OnActivated();
            // The controller is kept in a field so OnDeactivated can detach from the same
            // instance. The frame may not hold one, hence the null check.
            vAppearanceController = Frame.GetController<AppearanceController>();
            if (vAppearanceController != null)
                vAppearanceController.CustomApplyAppearance += new EventHandler<ApplyAppearanceEventArgs>(appearanceController_CustomApplyAppearance);
        }
        private void appearanceController_CustomApplyAppearance(object sender, ApplyAppearanceEventArgs e){
            // Marking every application as handled stops the AppearanceController from applying
            // its own appearance in this view.
            e.Handled = true;
        }
        protected override void OnDeactivated(){
            if (vAppearanceController != null)
                vAppearanceController.CustomApplyAppearance -= new EventHandler<ApplyAppearanceEventArgs>(appearanceController_CustomApplyAppearance);
            if (vGridEditor != null)         
                vGridEditor.GridView.RowStyle -= GridView_RowStyle;
            base.OnDeactivated();
        }

        protected override void OnViewControlsCreated(){
            base.OnViewControlsCreated();
            // Assumes the list uses the grid editor. The field is reused by the RowStyle handler
            // and for unsubscribing.
            vGridEditor = (View as ListView).Editor as GridListEditor;
            vGridEditor.GridView.RowStyle +=GridView_RowStyle;
        }

        private void GridView_RowStyle(object sender, RowStyleEventArgs e){
            // This is set again on every RowStyle call, so focused cells get no separate
            // appearance.
            vGridEditor.GridView.OptionsSelection.EnableAppearanceFocusedCell = false;
            var view = sender as DevExpress.XtraGrid.Views.Grid.GridView;
            AnaliseCriticaResposta vObj = view.GetRow(e.RowHandle) as AnaliseCriticaResposta;
            if (vObj != null){
                if (vObj.Resposta == AnaliseCriticaTipoResposta.Sim)
                    e.Appearance.BackColor = Color.LightGreen;
                if (vObj.Resposta == AnaliseCriticaTipoResposta.Nao)
                    e.Appearance.BackColor = Color.LightCoral;
                // This is set for any AnaliseCriticaResposta row. A row with neither answer
                // therefore keeps whatever BackColor e.Appearance already carries.
                e.Appearance.Options.UseBackColor = true;
            }
        }
    }
}
