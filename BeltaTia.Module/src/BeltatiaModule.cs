/*
 * Sets up the application module: the constructor declares the modules it depends on and registers
 * a criteria parameter, and the framework then calls the overrides to get the database updater,
 * the exported security types, extra XPO criteria functions, fixed column names for the
 * Empresa–Grupo link table, model extensions, validation rules and a column generator updater.
 * UBModelShowDetailViewLogic supplies the computed value of the ShowDetailView model extension
 * from its parent views node. SelectMaxAttribute is a data-less marker that can be applied only to
 * properties.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using System.Web;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Model.NodeGenerators;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Updating;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Metadata;
using DevExpress.Xpo.DB;
using DevExpress.ExpressApp.DC.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.Validation;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.Model;
using BeltaTia.Module.DatabaseUpdate;
using DevExpress.ExpressApp.SystemModule;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting;
using System.ComponentModel.Design;
namespace BeltaTia.Module
{
    // For more typical usage scenarios, be sure to check out http://documentation.devexpress.com/#Xaf/CustomDocument2811.
    public sealed class BeltaTiaModule : ModuleBase
    {
        /// <summary>
        /// Designer component container. Dispose releases it together with the module when it is
        /// not null.
        /// </summary>
        private IContainer components;

        public BeltaTiaModule()
        {
            // Fills RequiredModuleTypes and ResourcesExportedToModel before the framework reads
            // the module's dependencies and resources.
            InitializeComponent();
            // This registers the parameter so criteria can refer to it throughout the application.
            ParametersFactory.RegisterParameter(new CurrentDate235959Parameter());
            
        }
       
        public override IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB)
        {
            // There is a single updater, which is given the database version so it can decide
            // which schema and data updates to run.
            ModuleUpdater updater = new Updater(objectSpace, versionFromDB);
            return new ModuleUpdater[] { updater };
        }
        protected override IEnumerable<Type> GetDeclaredExportedTypes()
        {
            // The base list is copied and extended rather than replaced, so the types the base
            // class declares stay exported alongside the security user and role.
            List<Type> res = new List<Type>(base.GetDeclaredExportedTypes());
            res.AddRange(new Type[] {
            typeof(DevExpress.ExpressApp.Security.Strategy.SecuritySystemUser),
            typeof(DevExpress.ExpressApp.Security.Strategy.SecuritySystemRole),
            });
            return res;
        }
        public override void CustomizeTypesInfo(ITypesInfo typesInfo)
        {
            // Base customization runs first, so the dictionary already holds the module's own
            // class infos before the changes below.
            base.CustomizeTypesInfo(typesInfo);         
            // The custom functions and the mappings below go into this source's XPDictionary,
            // which both criteria evaluation and persistence read.
            XpoTypeInfoSource xpoTypeInfoSource = XpoTypesInfoHelper.GetXpoTypeInfoSource();

            // Each custom criteria function is added only once, because CustomizeTypesInfo can run
            // on a shared dictionary. This guard depends on Contains, which compares the new
            // instance with those already registered.
            if (!xpoTypeInfoSource.XPDictionary.CustomFunctionOperators.Contains(new UnidadeAtual()))
            {
                xpoTypeInfoSource.XPDictionary.CustomFunctionOperators.Add(new UnidadeAtual());
                
            };
            if (!xpoTypeInfoSource.XPDictionary.CustomFunctionOperators.Contains(new FuncaoVerificarUsuarioGerencial()))
                {
                    xpoTypeInfoSource.XPDictionary.CustomFunctionOperators.Add(new FuncaoVerificarUsuarioGerencial());
                };
                
            if (!xpoTypeInfoSource.XPDictionary.CustomFunctionOperators.Contains(new EhIntegracaoUnilims()))
                {
                    xpoTypeInfoSource.XPDictionary.CustomFunctionOperators.Add(new EhIntegracaoUnilims());
                };

            // This requires Empresa to declare a many-to-many member named Grupos. Otherwise
            // miGrupos is null and the following lines throw NullReferenceException.
            XPClassInfo cInfoGrupos = xpoTypeInfoSource.XPDictionary.GetClassInfo(typeof(Empresa));

            //Empresa : Grupo {relCodEmpresa->CodGrupo; intermediate class EmpresaGrupo}
            XPMemberInfo miGrupos = cInfoGrupos.FindMember("Grupos");

            // The intermediate table of the Empresa.Grupos many-to-many relation is mapped to
            // fixed column names, so it matches an existing schema.
            miGrupos.IntermediateClass.GetMember("OID").AddAttribute(new PersistentAttribute("CodRelEmpresaGrupo"));
            // Grupos and Empresas are the two association ends of the intermediate class, and each
            // is given the column name of its foreign key.
            miGrupos.IntermediateClass.GetMember("Grupos").AddAttribute(new PersistentAttribute("CodEmpresaGrupo"));
            miGrupos.IntermediateClass.GetMember("Empresas").AddAttribute(new PersistentAttribute("CodEmpresa"));

        }


        public override void ExtendModelInterfaces(DevExpress.ExpressApp.Model.ModelInterfaceExtenders extenders)
        {
            base.ExtendModelInterfaces(extenders);
            // The Views node gets the default flag, and list views, whose parent is that Views
            // node, get ShowDetailView. UBModelShowDetailViewLogic computes ShowDetailView from
            // the flag.
            extenders.Add<IModelViews, IModelDefaultShowDetailView>();
            extenders.Add<IModelListView, IModelShowDetailView>();
            extenders.Add<IModelListView, IModelParametrosAdicionais>();
            extenders.Add<IModelDetailView, IModelPopupBntConfig>();
            extenders.Add<IModelListView, IModelPopupBntConfig>();
            // This registers the same extender twice.
            extenders.Add<IModelListView, IModelRedirectDetailView>();
            extenders.Add<IModelListView, IModelRedirectDetailView>();
            // Adds a custom sort setting to each list column node.
            extenders.Add<IModelColumn, IModelColumnCustomSortAlg>();
            extenders.Add<IModelClass, IModelVisibleInRegraAcesso>();
        }
        public override void Setup(DevExpress.ExpressApp.ApplicationModulesManager moduleManager)
        {
            // Each rule class is registered with IRuleBaseProperties as its properties interface,
            // so these custom rule types take the same base rule properties as the built-in rules.
            base.Setup(moduleManager);
            // Manage various aspects of the application UI and behavior at the module level.
            ValidationRulesRegistrator.RegisterRule(moduleManager, typeof(BeltatiaPessoaRule),
                typeof(IRuleBaseProperties));
            ValidationRulesRegistrator.RegisterRule(moduleManager, typeof(OBJComercialRule),
            typeof(DevExpress.Persistent.Validation.IRuleBaseProperties));
            ValidationRulesRegistrator.RegisterRule(moduleManager, typeof(EmpresaRule),
            typeof(DevExpress.Persistent.Validation.IRuleBaseProperties));
            ValidationRulesRegistrator.RegisterRule(moduleManager, typeof(FornecedorDXAFRule),
            typeof(DevExpress.Persistent.Validation.IRuleBaseProperties));           
            ValidationRulesRegistrator.RegisterRule(moduleManager, typeof(OBJComercialPacoteRule),
             typeof(DevExpress.Persistent.Validation.IRuleBaseProperties));

            
        }
        public override void AddGeneratorUpdaters(DevExpress.ExpressApp.Model.Core.ModelNodesGeneratorUpdaters updaters)
        {
            base.AddGeneratorUpdaters(updaters);
            // Runs after the default columns generator, so it can change the column nodes
            // generated for list views.
            updaters.Add(new MyColumnsNodesUpdater());
        }
        protected override void Dispose(bool disposing)
        {
            // The null check covers a container that was never created. Base disposal still runs
            // in every case.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// These modules become dependencies of this one and are loaded with it. The two localizers
        /// expose their strings in the application model.
        /// </summary>
        private void InitializeComponent()
        {            
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.SystemModule.SystemModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Objects.BusinessClassLibraryCustomizationModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.ConditionalAppearance.ConditionalAppearanceModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Validation.ValidationModule));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Scheduler.SchedulerModuleBase));
            this.RequiredModuleTypes.Add(typeof(DevExpress.ExpressApp.Reports.ReportsModule));
           
            this.ResourcesExportedToModel.Add(typeof(DevExpress.ExpressApp.Scheduler.SchedulerModuleBaseLocalizer));
            this.ResourcesExportedToModel.Add(typeof(DevExpress.ExpressApp.Localization.PreviewControlLocalizer));

            
        }
    }

    /// <summary>
    /// Binds Get_ShowDetailView to the ShowDetailView model property. The property takes the
    /// method's result unless the model sets a value for it.
    /// </summary>
    [DomainLogic(typeof(IModelShowDetailView))]
    public static class UBModelShowDetailViewLogic
    {


        /// <summary>
        /// Detail views open from list views unless the parent views node disables
        /// DefaultShowDetailViewFromListView. A parent that lacks the extension counts as enabled.
        /// </summary>
        public static bool Get_ShowDetailView(IModelShowDetailView showDetailView)
        {
            // For a list view, Parent is the Views node. For example, if that node has
            // DefaultShowDetailViewFromListView set to false, the result is false. If the node
            // lacks the extension, the cast gives null and the result is true.
            IModelDefaultShowDetailView parentShowDetailView = showDetailView.Parent as IModelDefaultShowDetailView;
            return parentShowDetailView == null || parentShowDetailView.DefaultShowDetailViewFromListView;
        }
    }
    [AttributeUsage(AttributeTargets.Property)]
    public class SelectMaxAttribute : Attribute
    {
        /// <summary>
        /// The attribute carries no data, so it marks a property only by being present.
        /// </summary>
        public SelectMaxAttribute() { }
    }
}
