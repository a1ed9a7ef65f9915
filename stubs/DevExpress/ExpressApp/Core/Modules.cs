// Stand-in for XAF modules, the modules manager and module updaters: written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Updating;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp.DC
{
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface)]
    public class DomainComponentAttribute : Attribute { }
}

namespace DevExpress.ExpressApp
{
    public class ModuleList : List<ModuleBase>
    {
        public ModuleList() { }
        public ModuleList(IEnumerable<ModuleBase> modules) : base(modules) { }
        public T FindModule<T>() where T : ModuleBase { return this.OfType<T>().FirstOrDefault(); }
        public ModuleBase FindModule(Type moduleType) { return this.FirstOrDefault(m => moduleType.IsInstanceOfType(m)); }
    }

    public class ApplicationModulesManager
    {
        public ApplicationModulesManager(XafApplication application, IEnumerable<ModuleBase> modules)
        {
            Application = application;
            // The constructor keeps only the modules passed in and does not add their
            // RequiredModuleTypes. XAF's modules manager, unlike this stub, also loads each
            // required module.
            Modules = new ModuleList(modules);
        }
        public XafApplication Application { get; private set; }
        public ModuleList Modules { get; private set; }
        public IEnumerable<Type> DomainComponents { get { return Modules.SelectMany(m => m.GetExportedTypes()).Distinct().ToList(); } }
        public IEnumerable<Type> ControllerTypes { get { return Modules.SelectMany(m => m.GetControllerTypes()).Distinct().ToList(); } }
        public ITypesInfo TypesInfo { get { return XafTypesInfo.Instance; } }
    }

    public class ModuleBase : Component
    {
        public ModuleBase()
        {
            RequiredModuleTypes = new List<Type>();
            AdditionalExportedTypes = new List<Type>();
            AdditionalControllerTypes = new List<Type>();
            ResourcesExportedToModel = new List<Type>();
        }
        public List<Type> RequiredModuleTypes { get; private set; }
        public List<Type> AdditionalExportedTypes { get; private set; }
        public List<Type> AdditionalControllerTypes { get; private set; }
        public List<Type> ResourcesExportedToModel { get; private set; }
        public XafApplication Application { get; private set; }
        public ApplicationModulesManager ModuleManager { get; private set; }
        public virtual string Name { get { return GetType().Name; } }
        public Version Version { get { return GetType().Assembly.GetName().Version; } }

        internal static bool IsFrameworkAssembly(Assembly a) { return a == typeof(ModuleBase).Assembly; }
        internal static Type[] SafeGetTypes(Assembly a)
        {
            try { return a.GetTypes(); }
            catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
        }
        // Framework modules share one assembly, so they own the types of their namespace only.
        IEnumerable<Type> OwnTypes()
        {
            Assembly a = GetType().Assembly;
            IEnumerable<Type> types = SafeGetTypes(a).Where(t => t.IsPublic || t.IsNestedPublic);
            if (IsFrameworkAssembly(a)) types = types.Where(t => t.Namespace == GetType().Namespace);
            return types;
        }

        protected virtual IEnumerable<Type> GetDeclaredExportedTypes()
        {
            if (IsFrameworkAssembly(GetType().Assembly)) return Type.EmptyTypes;
            return OwnTypes().Where(t => (t.IsClass || t.IsInterface) && !t.IsGenericTypeDefinition
                && (typeof(XPBaseObject).IsAssignableFrom(t) || t.IsDefined(typeof(NonPersistentAttribute), false)
                    || t.IsDefined(typeof(PersistentAttribute), false) || t.IsDefined(typeof(DomainComponentAttribute), false))).ToList();
        }
        public IEnumerable<Type> GetExportedTypes() { return GetDeclaredExportedTypes().Concat(AdditionalExportedTypes).Distinct().ToList(); }

        protected virtual IEnumerable<Type> GetDeclaredControllerTypes()
        {
            return OwnTypes().Where(t => typeof(Controller).IsAssignableFrom(t) && !t.IsAbstract && !t.IsGenericTypeDefinition
                && t.GetConstructor(Type.EmptyTypes) != null && !typeof(DialogController).IsAssignableFrom(t)).ToList();
        }
        public IEnumerable<Type> GetControllerTypes() { return GetDeclaredControllerTypes().Concat(AdditionalControllerTypes).Distinct().ToList(); }

        public virtual IEnumerable<ModuleUpdater> GetModuleUpdaters(IObjectSpace objectSpace, Version versionFromDB) { return ModuleUpdater.EmptyModuleUpdaters; }
        public virtual void CustomizeTypesInfo(ITypesInfo typesInfo) { }
        public virtual void ExtendModelInterfaces(ModelInterfaceExtenders extenders) { }
        public virtual void AddGeneratorUpdaters(ModelNodesGeneratorUpdaters updaters) { }
        public virtual void Setup(ApplicationModulesManager moduleManager) { ModuleManager = moduleManager; }
        public virtual void Setup(XafApplication application) { Application = application; }
        public override string ToString() { return Name; }
    }
}

namespace DevExpress.ExpressApp.Updating
{
    public class ModuleUpdater
    {
        public static readonly ModuleUpdater[] EmptyModuleUpdaters = new ModuleUpdater[0];
        public ModuleUpdater(IObjectSpace objectSpace, Version currentDBVersion) { ObjectSpace = objectSpace; CurrentDBVersion = currentDBVersion; }
        protected IObjectSpace ObjectSpace { get; private set; }
        public Version CurrentDBVersion { get; private set; }
        public virtual void UpdateDatabaseBeforeUpdateSchema() { }
        public virtual void UpdateDatabaseAfterUpdateSchema() { }
    }
}

namespace DevExpress.ExpressApp.SystemModule
{
    public sealed class SystemModule : ModuleBase { }
}

namespace DevExpress.ExpressApp.Objects
{
    public sealed class BusinessClassLibraryCustomizationModule : ModuleBase { }
}
