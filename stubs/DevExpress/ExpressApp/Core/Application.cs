// Stand-in for XafApplication (modules, types, model, database update, logon, views, windows): written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Model.Core;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Updating;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Xpo;

namespace DevExpress.ExpressApp
{
    /// <summary>
    /// Imitates the XAF application object: Setup gathers modules, registers entity types, builds
    /// the model and the controller list and updates the database, after which Start logs on and
    /// shows the startup window, while the Create methods build object spaces, views, controllers
    /// and frames.
    /// </summary>
    public enum DatabaseUpdateMode { Never, UpdateDatabaseAlways, UpdateOldDatabase }

    public class ViewCreatedEventArgs : EventArgs
    {
        public ViewCreatedEventArgs(View view) { View = view; }
        public View View { get; private set; }
    }
    public class ObjectSpaceCreatedEventArgs : EventArgs
    {
        public ObjectSpaceCreatedEventArgs(IObjectSpace objectSpace) { ObjectSpace = objectSpace; }
        public IObjectSpace ObjectSpace { get; private set; }
    }

    public class XafApplication : IDisposable
    {
        ShowViewStrategyBase showViewStrategy;
        ISecurityStrategyBase security;
        List<Type> controllerTypes = new List<Type>();

        public XafApplication()
        {
            Modules = new ModuleList();
            DatabaseUpdateMode = DatabaseUpdateMode.UpdateDatabaseAlways;
        }
        public string ApplicationName { get; set; }
        public string Title { get { return Model != null && !string.IsNullOrEmpty(Model.Title) ? Model.Title : ApplicationName; } }
        public string ConnectionString { get; set; }
        public ModuleList Modules { get; private set; }
        public ApplicationModulesManager ModuleManager { get; private set; }
        public IModelApplication Model { get; private set; }
        public ITypesInfo TypesInfo { get { return XafTypesInfo.Instance; } }
        public IObjectSpaceProvider ObjectSpaceProvider { get; set; }
        public DatabaseUpdateMode DatabaseUpdateMode { get; set; }
        public ISecurityStrategyBase Security
        {
            get { return security; }
            set { security = value; SecuritySystem.SetInstance(value); }
        }
        public Window MainWindow { get; private set; }
        internal void SetMainWindow(Window window) { MainWindow = window; }
        public ShowViewStrategyBase ShowViewStrategy
        {
            get { if (showViewStrategy == null) showViewStrategy = CreateShowViewStrategy(); return showViewStrategy; }
            set { showViewStrategy = value; }
        }
        public IList<Type> ControllerTypes { get { return controllerTypes.AsReadOnly(); } }
        public bool IsSetupComplete { get; private set; }
        public bool IsLoggedOn { get; private set; }

        public event EventHandler SetupComplete;
        public event EventHandler LoggingOn;
        public event EventHandler LoggedOn;
        public event EventHandler LoggedOff;
        public event EventHandler<ObjectSpaceCreatedEventArgs> ObjectSpaceCreated;
        public event EventHandler<ViewCreatedEventArgs> ViewCreated;
        public event EventHandler<WindowEventArgs> WindowCreated;

        protected virtual ShowViewStrategyBase CreateShowViewStrategy() { return new ShowViewStrategyBase(this); }
        protected virtual IObjectSpaceProvider CreateDefaultObjectSpaceProvider() { return new XPObjectSpaceProvider(ConnectionString); }

        public void Setup()
        {
            if (IsSetupComplete) return;
            SecuritySystem.SetInstance(security);
            List<ModuleBase> modules = CollectModules();
            Modules.Clear();
            Modules.AddRange(modules);
            ModuleManager = new ApplicationModulesManager(this, modules);
            foreach (ModuleBase m in modules) m.Setup(this);

            var entities = new List<Type>();
            foreach (ModuleBase m in modules) entities.AddRange(m.GetExportedTypes());
            if (security != null) entities.AddRange(new[] { security.UserType, security.RoleType, security.LogonParametersType }.Where(t => t != null && t != typeof(object)));
            entities = entities.Distinct().ToList();
            foreach (Type t in entities) TypesInfo.RegisterEntity(t);
            foreach (ModuleBase m in modules) m.CustomizeTypesInfo(TypesInfo);
            foreach (ModuleBase m in modules) m.Setup(ModuleManager);

            Model = CreateModel(modules, entities);
            CaptionHelper.Setup(Model);

            var types = modules.SelectMany(m => m.GetControllerTypes()).Distinct().ToList();
            // A controller class whose descendant is also collected is replaced by the descendant.
            controllerTypes = types.Where(t => !types.Any(o => o != t && t.IsAssignableFrom(o))).ToList();

            if (ObjectSpaceProvider == null) ObjectSpaceProvider = CreateDefaultObjectSpaceProvider();
            // In this stub, any mode other than Never runs the full update on every Setup, so
            // UpdateOldDatabase behaves the same as UpdateDatabaseAlways. In XAF,
            // UpdateOldDatabase updates only when the module versions stored in the database are
            // older than those of the running modules.
            if (DatabaseUpdateMode != DatabaseUpdateMode.Never) UpdateDatabase();
            IsSetupComplete = true;
            if (SetupComplete != null) SetupComplete(this, EventArgs.Empty);
        }

        // Required modules come before the module that requires them; each module type once.
        List<ModuleBase> CollectModules()
        {
            var result = new List<ModuleBase>();
            var given = Modules.ToList();
            Action<ModuleBase> add = null;
            add = m =>
            {
                if (result.Any(x => x.GetType() == m.GetType())) return;
                foreach (Type required in m.RequiredModuleTypes)
                {
                    if (result.Any(x => x.GetType() == required)) continue;
                    add(given.FirstOrDefault(x => x.GetType() == required) ?? (ModuleBase)Activator.CreateInstance(required));
                }
                if (!result.Any(x => x.GetType() == m.GetType())) result.Add(m);
            };
            add(given.OfType<SystemModule.SystemModule>().FirstOrDefault() ?? new SystemModule.SystemModule());
            foreach (ModuleBase m in given) add(m);
            return result;
        }

        protected virtual IModelApplication CreateModel(IList<ModuleBase> modules, IEnumerable<Type> entities)
        {
            var extenders = new ModelInterfaceExtenders();
            foreach (ModuleBase m in modules) m.ExtendModelInterfaces(extenders);
            var updaters = new ModelNodesGeneratorUpdaters();
            foreach (ModuleBase m in modules) m.AddGeneratorUpdaters(updaters);
            ModelApplication model = ModelApplication.Create(extenders, updaters);
            if (!string.IsNullOrEmpty(ApplicationName)) model.Title = ApplicationName;
            ModelBuilder.Build(model, entities);
            var assemblies = modules.Select(m => m.GetType().Assembly).Concat(new[] { GetType().Assembly }).Distinct();
            foreach (var a in assemblies) ModelDiffsMerger.MergeAssemblyResources(model, a);
            ModelDiffsMerger.MergeFile(model, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Model.xafml"));
            return model;
        }

        // Schema for every persistent class, then each module's updaters, then one commit.
        public virtual void UpdateDatabase()
        {
            using (IObjectSpace os = ObjectSpaceProvider.CreateUpdatingObjectSpace(false))
            {
                var updaters = new List<ModuleUpdater>();
                foreach (ModuleBase m in Modules) updaters.AddRange(m.GetModuleUpdaters(os, new Version(0, 0, 0, 0)) ?? ModuleUpdater.EmptyModuleUpdaters);
                foreach (ModuleUpdater u in updaters) u.UpdateDatabaseBeforeUpdateSchema();
                ObjectSpaceProvider.UpdateSchema();
                foreach (ModuleUpdater u in updaters) u.UpdateDatabaseAfterUpdateSchema();
                os.CommitChanges();
            }
        }

        public virtual void Start()
        {
            Setup();
            object parameters = security == null ? null : security.LogonParameters;
            if (security != null && security.NeedLogonParameters && !ShowLogonWindow(parameters)) return;
            Logon(parameters);
            ShowViewStrategy.ShowStartupWindow();
        }
        // Hook for UI layers: show the logon parameters and return false when the user cancels.
        protected virtual bool ShowLogonWindow(object logonParameters) { return true; }
        public Window CreateLogonWindow(object logonParameters)
        {
            IObjectSpace os = CreateObjectSpace();
            DetailView view = CreateDetailView(os, logonParameters, true);
            DialogController dc = CreateController<DialogController>();
            dc.SaveOnAccept = false;
            Window window = CreatePopupWindow(TemplateContext.LogonWindow, new Controller[] { dc });
            window.SetView(view);
            return window;
        }

        public void Logon(object logonParameters)
        {
            if (LoggingOn != null) LoggingOn(this, EventArgs.Empty);
            if (security != null)
            {
                if (logonParameters != null) security.SetLogonParameters(logonParameters);
                IObjectSpace os = CreateObjectSpace();
                try { security.Logon(os); }
                catch { os.Dispose(); throw; }
            }
            IsLoggedOn = true;
            if (LoggedOn != null) LoggedOn(this, EventArgs.Empty);
        }
        public void Logoff()
        {
            ShowViewStrategy.CloseAllWindows();
            if (security != null) security.Logoff();
            IsLoggedOn = false;
            if (LoggedOff != null) LoggedOff(this, EventArgs.Empty);
        }

        public IObjectSpace CreateObjectSpace()
        {
            if (ObjectSpaceProvider == null) ObjectSpaceProvider = CreateDefaultObjectSpaceProvider();
            IObjectSpace os = ObjectSpaceProvider.CreateObjectSpace();
            if (ObjectSpaceCreated != null) ObjectSpaceCreated(this, new ObjectSpaceCreatedEventArgs(os));
            return os;
        }

        IModelView FindModelView(string id)
        {
            IModelView v = Model.Views[id];
            if (v == null) throw new ArgumentException("The application model has no view with id '" + id + "'.");
            return v;
        }
        public string FindListViewId(Type objectType) { IModelClass c = Model.BOModel.GetClass(objectType); return c == null || c.DefaultListView == null ? null : c.DefaultListView.Id; }
        public string FindLookupListViewId(Type objectType) { IModelClass c = Model.BOModel.GetClass(objectType); return c == null || c.DefaultLookupListView == null ? null : c.DefaultLookupListView.Id; }
        public string FindDetailViewId(Type objectType) { IModelClass c = Model.BOModel.GetClass(objectType); return c == null || c.DefaultDetailView == null ? null : c.DefaultDetailView.Id; }

        public DetailView CreateDetailView(IObjectSpace objectSpace, object obj) { return CreateDetailView(objectSpace, obj, true); }
        public DetailView CreateDetailView(IObjectSpace objectSpace, object obj, bool isRoot)
        {
            string id = FindDetailViewId(obj.GetType());
            if (id == null) throw new ArgumentException("No detail view for " + obj.GetType().FullName);
            return CreateDetailView(objectSpace, id, isRoot, obj);
        }
        public DetailView CreateDetailView(IObjectSpace objectSpace, string detailViewId, bool isRoot) { return CreateDetailView(objectSpace, detailViewId, isRoot, null); }
        public DetailView CreateDetailView(IObjectSpace objectSpace, string detailViewId, bool isRoot, object obj)
        {
            var model = FindModelView(detailViewId) as IModelDetailView;
            if (model == null) throw new ArgumentException("'" + detailViewId + "' is not a detail view.");
            return CreateDetailView(objectSpace, model, isRoot, obj);
        }
        public DetailView CreateDetailView(IObjectSpace objectSpace, IModelDetailView model, bool isRoot, object obj)
        {
            if (objectSpace != null && obj != null) obj = objectSpace.GetObject(obj);
            DetailView view = CreateDetailViewCore(model, objectSpace, obj, isRoot);
            OnViewCreated(view);
            return view;
        }
        protected virtual DetailView CreateDetailViewCore(IModelDetailView model, IObjectSpace objectSpace, object obj, bool isRoot)
        {
            return new DetailView(model, objectSpace, obj, this, isRoot);
        }

        public ListView CreateListView(string listViewId, CollectionSourceBase collectionSource, bool isRoot)
        {
            var model = FindModelView(listViewId) as IModelListView;
            if (model == null) throw new ArgumentException("'" + listViewId + "' is not a list view.");
            return CreateListView(model, collectionSource, isRoot);
        }
        public ListView CreateListView(IObjectSpace objectSpace, Type objectType, bool isRoot)
        {
            string id = FindListViewId(objectType);
            if (id == null) throw new ArgumentException("No list view for " + objectType.FullName);
            return CreateListView(id, CreateCollectionSource(objectSpace, objectType, id), isRoot);
        }
        public ListView CreateListView(IModelListView model, CollectionSourceBase collectionSource, bool isRoot)
        {
            ListView view = CreateListViewCore(model, collectionSource, isRoot);
            OnViewCreated(view);
            return view;
        }
        protected virtual ListView CreateListViewCore(IModelListView model, CollectionSourceBase collectionSource, bool isRoot)
        {
            return new ListView(model, collectionSource, this, isRoot);
        }
        /// <summary>
        /// In this stub, listViewId is ignored and a plain CollectionSource is always returned. XAF
        /// reads the list view's model settings, such as its data access mode, through this id when
        /// it builds the source.
        /// </summary>
        public CollectionSourceBase CreateCollectionSource(IObjectSpace objectSpace, Type objectType, string listViewId) { return new CollectionSource(objectSpace, objectType); }
        /// <summary>
        /// As with CreateCollectionSource, listViewId is ignored in this stub, and the source is
        /// built from the master object and member alone.
        /// </summary>
        public PropertyCollectionSource CreatePropertyCollectionSource(IObjectSpace objectSpace, Type masterObjectType, object masterObject, IMemberInfo memberInfo, string listViewId)
        {
            return new PropertyCollectionSource(objectSpace, masterObjectType, masterObject, memberInfo);
        }
        protected virtual void OnViewCreated(View view) { if (ViewCreated != null) ViewCreated(this, new ViewCreatedEventArgs(view)); }

        // Editor hooks: a UI layer returns its own editors here.
        public virtual ListEditor CreateListEditor(IModelListView modelListView, CollectionSourceBase collectionSource) { return new ListEditor(modelListView); }
        public virtual ViewItem CreateDetailViewEditor(IModelViewItem itemModel, Type objectType)
        {
            var staticText = itemModel as IModelStaticText;
            if (staticText != null) return new StaticText(staticText, objectType);
            var member = itemModel as IModelMemberViewItem;
            if (member == null) return null;
            IMemberInfo mi = TypesInfo.FindTypeInfo(objectType).FindMember(member.PropertyName);
            if (mi != null && mi.IsList && member.View is IModelListView) return new ListPropertyEditor(objectType, member);
            return new PropertyEditor(objectType, member);
        }
        public virtual IFrameTemplate CreateTemplate(Frame frame, TemplateContext context) { return new FrameTemplate(frame); }
        // Hook for UI layers; headless answers yes.
        public virtual bool AskConfirmation(ActionBase action, string message) { return true; }

        public T CreateController<T>() where T : Controller { return (T)CreateController(typeof(T)); }
        public Controller CreateController(Type controllerType)
        {
            var c = (Controller)Activator.CreateInstance(controllerType);
            c.Application = this;
            c.RaiseAfterConstruction();
            return c;
        }
        protected virtual List<Controller> CreateControllers() { return controllerTypes.Select(CreateController).ToList(); }

        public Window CreateWindow(TemplateContext context, ICollection<Controller> controllers, bool isMain, bool createAllControllers = true)
        {
            return InitFrame(new Window(this, context, null, isMain, true), context, controllers, createAllControllers);
        }
        public Window CreatePopupWindow(TemplateContext context, ICollection<Controller> controllers, bool createAllControllers = true)
        {
            return InitFrame(new PopupWindow(this, context, null), context, controllers, createAllControllers);
        }
        public NestedFrame CreateNestedFrame(ViewItem viewItem, TemplateContext context)
        {
            return InitFrame(new NestedFrame(this, context, viewItem, null), context, null, true);
        }
        public Frame CreateFrame(TemplateContext context) { return InitFrame(new Frame(this, context, null), context, null, true); }
        T InitFrame<T>(T frame, TemplateContext context, ICollection<Controller> extra, bool createAll) where T : Frame
        {
            frame.SetTemplate(CreateTemplate(frame, context));
            var list = createAll ? CreateControllers() : new List<Controller>();
            if (extra != null) list.AddRange(extra.Where(c => c != null));
            frame.RegisterControllers(list);
            var w = frame as Window;
            if (w != null && WindowCreated != null) WindowCreated(this, new WindowEventArgs(w));
            return frame;
        }

        public void SetLanguage(string language)
        {
            CultureInfo culture = string.IsNullOrEmpty(language) ? CultureInfo.InvariantCulture : CultureInfo.GetCultureInfo(language);
            Thread.CurrentThread.CurrentUICulture = culture;
            CultureInfo.DefaultThreadCurrentUICulture = culture;
            var services = Model as IModelApplicationServices;
            if (services != null) services.CurrentAspectProvider.CurrentAspect = language ?? "";
        }
        public void SetFormattingCulture(string culture)
        {
            CultureInfo ci = string.IsNullOrEmpty(culture) ? CultureInfo.InvariantCulture : CultureInfo.CreateSpecificCulture(culture);
            Thread.CurrentThread.CurrentCulture = ci;
            CultureInfo.DefaultThreadCurrentCulture = ci;
            if (Model != null) Model.Options.FormattingCulture = culture;
        }

        public virtual void Exit() { ShowViewStrategy.CloseAllWindows(); }
        public virtual void Dispose()
        {
            ShowViewStrategy.CloseAllWindows();
            if (security != null) security.Logoff();
        }
        public override string ToString() { return ApplicationName ?? GetType().Name; }
    }
}
