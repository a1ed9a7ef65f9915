/*
 * Trims the application's navigation menu when its items are first built. It removes entries
 * according to appSettings flags, static Beltatia switches, navigate permissions and the current
 * user. Every removal goes through HideNavigationItem, which searches the two-level group/item
 * tree of ShowNavigationItemAction by Id. OnItemsInitialized does all its removals before calling
 * the base. OnActivated wraps base activation in BeginUpdate/EndUpdate. The list of views hidden
 * from sales-channel users is filled by SetaViewsProibidas_UsuarioCanalVenda just before it is
 * read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Security.Permissions;

using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Security.Strategy;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates;
using DevExpress.Persistent.Base;
using DevExpress.Data.Filtering;
using System.Web.UI;
using DevExpress.ExpressApp.Web;

namespace BeltaTia.Module
{
    public class ControlaMenus : DevExpress.ExpressApp.SystemModule.ShowNavigationItemController
    {
        /// <summary>
        /// Container created by InitializeComponent and released in Dispose only when disposing is
        /// true.
        /// </summary>
        private IContainer components;
        /// <summary>
        /// Navigation IDs hidden for users bound to a sales channel. It stays null until
        /// SetaViewsProibidas_UsuarioCanalVenda fills it.
        /// </summary>
        private List<String> viewsProibidas;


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
        }


        protected override void OnItemsInitialized()
        {
            // Each setting is compared to "S" exactly, and a missing key reads as null. For this
            // == check, a missing key leaves the items shown. For the != checks below, a missing
            // key hides their items.
            if (ConfigurationManager.AppSettings["MostrarSomenteRelatorios"] == "S")
            {
                this.HideNavigationItem("AnaliseCritica");
                this.HideNavigationItem("Contrato");
                this.HideNavigationItem("Default");
                this.HideNavigationItem("Reports");
            }

            if (ConfigurationManager.AppSettings["MostrarCadastrosUnimaster"] != "S")
            {
                this.HideNavigationItem("Analise");
                this.HideNavigationItem("Metodo");
            }

            if (ConfigurationManager.AppSettings["MostrarCadastroRole"] != "S")
            {
                this.HideNavigationItem("Usuario_ListView");
                this.HideNavigationItem("RegraAcesso_ListView");
            }

            if (ConfigurationManager.AppSettings["Integracao_Faturamento"] != "S")

                this.HideNavigationItem("IntegraFatur");

            // Only the key's absence hides MigraLims; any value, even one other than "S", keeps
            // it.
            if (ConfigurationManager.AppSettings["Migracao_Schema"] == null)
                this.HideNavigationItem("MigraLims");

            // These two items are controlled by static switches on Beltatia rather than by
            // appSettings.
            if (!Beltatia.MostrarMenuRelatorios)
            {
                this.HideNavigationItem("Relatorios");
            }

            if (!Beltatia.MostrarMenuPropostasAvaliadas)

                this.HideNavigationItem("PropostaAvaliadas");


            // Permissions are reloaded first so the IsGranted checks below use freshly loaded
            // permissions.
            SecuritySystem.ReloadPermissions();
            // Verifica se passa na permissao de navegar no objeto
            bool accessPlanejamento = SecuritySystem.IsGranted(new ObjectAccessPermission(typeof(EventoPlanejamento), DevExpress.ExpressApp.Security.ObjectAccess.Navigate, DevExpress.ExpressApp.Security.ObjectAccessModifier.Allow));
            if (!accessPlanejamento)
            {
                this.HideNavigationItem("Planejamento_NI");
            }

            // Verifica se passa na permissao de navegar no objeto
            bool accessPainelPlanejamento = SecuritySystem.IsGranted(new ObjectAccessPermission(typeof(Proposta), DevExpress.ExpressApp.Security.ObjectAccess.Navigate, DevExpress.ExpressApp.Security.ObjectAccessModifier.Allow));
            if (!accessPainelPlanejamento)
            {
                this.HideNavigationItem("Painel");
            }

            // Verifica se passa na permissao de navegar no objeto
            bool accessAnaliseCriticaListView = SecuritySystem.IsGranted(new ObjectAccessPermission(typeof(AnaliseCritica), DevExpress.ExpressApp.Security.ObjectAccess.Navigate, DevExpress.ExpressApp.Security.ObjectAccessModifier.Allow));
            if (!accessAnaliseCriticaListView)
            {
                this.HideNavigationItem("AnaliseCritica_ListView");
            }

            // A user with a sales channel loses every ID in the fixed list, including several
            // already hidden by the settings above. Hiding an ID that is no longer present finds
            // nothing and removes nothing.
            Usuario user = SecuritySystem.CurrentUser as Usuario;
            if (user.CanalVenda != null)
            {
                SetaViewsProibidas_UsuarioCanalVenda();
                foreach (String v in viewsProibidas)
                {
                    this.HideNavigationItem(v);
                }
            }

            // Reports is also removed whenever Registro is zero or greater, independent of the
            // MostrarSomenteRelatorios setting.
            if (user.Registro >= 0)
                this.HideNavigationItem("Reports");

            // The base is called only after all removals are done.
            base.OnItemsInitialized();
        }
        /// <summary>
        /// Removes only the first top-level item whose Caption equals the given text. Child items
        /// are not searched, and the loop stops after one removal.
        /// </summary>
        private void HideTab(string navigationTabCaption)
        {
            for (int i = 0; i < ShowNavigationItemAction.Items.Count; i++)
            {
                if (ShowNavigationItemAction.Items[i].Caption == navigationTabCaption)
                {
                    ShowNavigationItemAction.Items.RemoveAt(i);
                    break;
                }
            }
        }

        /// <summary>
        /// Walks groups and their items from the end so RemoveAt never shifts an index still to be
        /// visited. Every match is removed, in every group, whether it is a child item or a group;
        /// deeper levels are not searched. Example: an item with Id "Analise" under two groups is
        /// removed from both.
        /// </summary>
        private void HideNavigationItem(string navigationItemID)
        {
            for (int groupIndex = ShowNavigationItemAction.Items.Count - 1; groupIndex >= 0; groupIndex--)
            {
                for (var itemIndex = ShowNavigationItemAction.Items[groupIndex].Items.Count - 1; itemIndex >= 0; itemIndex--)
                {
                    if (ShowNavigationItemAction.Items[groupIndex].Items[itemIndex].Id == navigationItemID)
                    {
                        ShowNavigationItemAction.Items[groupIndex].Items.RemoveAt(itemIndex);
                    }
                }
                // The group itself is checked after its children, so a group whose Id matches is
                // dropped along with any children left in it.
                if (ShowNavigationItemAction.Items[groupIndex].Id == navigationItemID)
                {
                    ShowNavigationItemAction.Items.RemoveAt(groupIndex);
                }
            }
        }

        protected override void OnActivated()
        {
            // Batches the item changes made during base activation so the action applies them
            // together at EndUpdate.
            this.ShowNavigationItemAction.BeginUpdate();

            base.OnActivated();

            this.ShowNavigationItemAction.EndUpdate();
        }

        /// <summary>
        /// Replaces the list on every call, so repeated calls never accumulate duplicates. Entries
        /// mix view IDs and group or item IDs, all matched against navigation Ids by
        /// HideNavigationItem.
        /// </summary>
        protected void SetaViewsProibidas_UsuarioCanalVenda()
        {
            viewsProibidas = new List<String>();
            viewsProibidas.Add("BeltatiaRelat_ListView");
            viewsProibidas.Add("m_RelSitProcesso_ListView");
            viewsProibidas.Add("AnaliseCritica_ListView");
            viewsProibidas.Add("AnaliseCritica_DetailView");
            viewsProibidas.Add("ANALISE_ListView");
            viewsProibidas.Add("AutonomiaDesconto_ListView");
            viewsProibidas.Add("CanaldeVenda_ListView");
            viewsProibidas.Add("Matriz_ListView");
            viewsProibidas.Add("CondPagamento_ListView");
            viewsProibidas.Add("OBJComercial_ListView");
            viewsProibidas.Add("FormaPagamento_ListView");
            viewsProibidas.Add("Ramoativ_ListView");
            viewsProibidas.Add("UnidadeDeNegocio_ListView");
            viewsProibidas.Add("METODO_ListView");
            viewsProibidas.Add("ModeloEmail_ListView");
            viewsProibidas.Add("AnaliseCriticaPergunta_ListView");
            viewsProibidas.Add("FornecedorDXAF_ListView");
            viewsProibidas.Add("Imposto_ListView");
            viewsProibidas.Add("MascaraIE_ListView");
            viewsProibidas.Add("MascaraIM_ListView");
            viewsProibidas.Add("RegraAcesso_ListView");
            viewsProibidas.Add("TipoAmostra_ListView");
            viewsProibidas.Add("Usuario_ListView");
            viewsProibidas.Add("AnaliseCritica_Respostas_ListView");
            viewsProibidas.Add("MigraLims");
            viewsProibidas.Add("IntegraFatur");
            viewsProibidas.Add("Analise");
            viewsProibidas.Add("EventoPlanejamento_ListView");
            viewsProibidas.Add("Metodo");
            viewsProibidas.Add("Relatorios");
            viewsProibidas.Add("Planejamento_NI");

        }
    }


}
