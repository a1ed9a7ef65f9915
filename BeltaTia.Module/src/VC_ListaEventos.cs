/*
 * Controller bound to ListaEventos objects in any view type. It creates an empty component
 * container and registers it as its action source. Its activation does nothing beyond the base
 * class, so it adds no actions or behavior of its own to those views.
 */
using DevExpress.ExpressApp;
using DevExpress.XtraScheduler;
using DevExpress.ExpressApp.Scheduler;
using DevExpress.Web.ASPxScheduler;

namespace BeltaTia.Module
{
    public class VC_ListaEventos : ViewController
    {
        private System.ComponentModel.IContainer components;

        public VC_ListaEventos()
        {
            InitializeComponent();
            RegisterActions(components);
            // With no TargetViewType set, it activates in both list and detail views of
            // ListaEventos.
            TargetObjectType = typeof(ListaEventos);
        }

        protected override void OnActivated()
        {
            base.OnActivated();
        }

        #region Designer generated code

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
        }

        #endregion
    }
}
