// Stand-in for the XAF system controllers the project reaches with Frame.GetController: written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Templates;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.SystemModule
{
    public class DialogControllerAcceptingEventArgs : CancelEventArgs
    {
        public DialogControllerAcceptingEventArgs(SimpleActionExecuteEventArgs acceptActionArgs, ShowViewParameters showViewParameters)
        {
            AcceptActionArgs = acceptActionArgs; ShowViewParameters = showViewParameters;
        }
        public SimpleActionExecuteEventArgs AcceptActionArgs { get; private set; }
        public ShowViewParameters ShowViewParameters { get; private set; }
    }

    // Accept: Accepting, commit of the popup view's object space when SaveOnAccept, then the window closes.
    public class DialogController : WindowController
    {
        public DialogController()
        {
            AcceptAction = new SimpleAction(this, "DialogOK", PredefinedCategory.PopupActions) { Caption = "OK", ActionMeaning = ActionMeaning.Accept };
            CancelAction = new SimpleAction(this, "DialogCancel", PredefinedCategory.PopupActions) { Caption = "Cancel", ActionMeaning = ActionMeaning.Cancel };
            AcceptAction.Execute += (s, e) => Accept(e);
            CancelAction.Execute += (s, e) => Cancel(e);
            SaveOnAccept = true;
            CanCloseWindow = true;
        }
        public SimpleAction AcceptAction { get; private set; }
        public SimpleAction CancelAction { get; private set; }
        public bool SaveOnAccept { get; set; }
        public bool CanCloseWindow { get; set; }
        public event EventHandler<DialogControllerAcceptingEventArgs> Accepting;
        public event EventHandler Cancelling;
        protected virtual void Accept(SimpleActionExecuteEventArgs args)
        {
            var e = new DialogControllerAcceptingEventArgs(args, args.ShowViewParameters);
            if (Accepting != null) Accepting(this, e);
            if (e.Cancel) return;
            View view = Frame == null ? null : Frame.View;
            if (SaveOnAccept && view != null && view.ObjectSpace != null && !view.ObjectSpace.IsDisposed) view.ObjectSpace.CommitChanges();
            if (CanCloseWindow && Window != null) Window.Close();
        }
        protected virtual void Cancel(SimpleActionExecuteEventArgs args)
        {
            if (Cancelling != null) Cancelling(this, EventArgs.Empty);
            if (CanCloseWindow && Window != null) Window.Close();
        }
    }

    public class ObjectCreatedEventArgs : EventArgs
    {
        public ObjectCreatedEventArgs(object createdObject, IObjectSpace objectSpace) { CreatedObject = createdObject; ObjectSpace = objectSpace; }
        public object CreatedObject { get; private set; }
        public IObjectSpace ObjectSpace { get; private set; }
    }

    public class NewObjectViewController : ViewController
    {
        public NewObjectViewController()
        {
            TypeOfView = typeof(ObjectView);
            NewObjectAction = new SingleChoiceAction(this, "New", PredefinedCategory.ObjectsCreation) { Caption = "New", ItemType = SingleChoiceActionItemType.ItemIsOperation };
            NewObjectAction.Execute += (s, e) => New(e);
        }
        public SingleChoiceAction NewObjectAction { get; private set; }
        public event EventHandler<ObjectCreatedEventArgs> ObjectCreated;
        protected override void OnActivated()
        {
            base.OnActivated();
            var ov = (ObjectView)View;
            NewObjectAction.Items.Clear();
            ITypeInfo ti = ov.ObjectTypeInfo;
            if (ti != null)
                foreach (ITypeInfo t in new[] { ti }.Concat(ti.Descendants).Where(t => !t.IsAbstract && !t.IsInterface && t.IsDomainComponent
                    && (typeof(DevExpress.Xpo.IXPSimpleObject).IsAssignableFrom(t.Type) || t.Type.GetConstructor(Type.EmptyTypes) != null)))
                {
                    CreatableItemAttribute ci = t.FindAttribute<CreatableItemAttribute>();
                    if (t != ti && ci != null && !ci.Value) continue;
                    NewObjectAction.Items.Add(new ChoiceActionItem(t.FullName, DevExpress.ExpressApp.Utils.CaptionHelper.GetClassCaption(t.FullName), t.Type));
                }
            NewObjectAction.Active.SetItemValue("HasItems", NewObjectAction.Items.Count > 0);
            NewObjectAction.Enabled.SetItemValue("AllowNew", View.AllowNew.ResultValue);
            View.AllowNew.ResultValueChanged += AllowNew_Changed;
            // A root detail view outside a dialog (whose own code rolls its template back as it closes) is watched for
            // rollbacks and refreshes that let its never-saved object go.
            watched = View is DetailView && View.IsRoot && !(Frame is Window && ((Window)Frame).IsModal) ? View.ObjectSpace : null;
            if (watched != null) { watched.Rolledback += ShowNewIfDropped; watched.Reloaded += ShowNewIfDropped; }
        }
        protected override void OnDeactivated()
        {
            View.AllowNew.ResultValueChanged -= AllowNew_Changed;
            if (watched != null) { watched.Rolledback -= ShowNewIfDropped; watched.Reloaded -= ShowNewIfDropped; watched = null; }
            base.OnDeactivated();
        }
        IObjectSpace watched;
        // The view then shows a new object of its class, made as New makes it (ObjectCreated included): what a Save stores.
        void ShowNewIfDropped(object sender, EventArgs e)
        {
            var xo = View.CurrentObject as DevExpress.Xpo.XPBaseObject;
            if (xo == null || !xo.IsInvalidated || xo.IsDeleted || !watched.IsNewObject(xo)) return;
            object obj = watched.CreateObject(xo.GetType());
            if (ObjectCreated != null) ObjectCreated(this, new ObjectCreatedEventArgs(obj, watched));
            View.CurrentObject = obj;
        }
        void AllowNew_Changed(object sender, EventArgs e) { NewObjectAction.Enabled.SetItemValue("AllowNew", View.AllowNew.ResultValue); }
        // Root views: the object goes to a new object space; nested list views: into the master's space and collection.
        protected virtual void New(SingleChoiceActionExecuteEventArgs e)
        {
            Type type = (e.SelectedChoiceActionItem == null ? null : e.SelectedChoiceActionItem.Data as Type) ?? ((ObjectView)View).ObjectTypeInfo.Type;
            IObjectSpace os = View.IsRoot ? Application.CreateObjectSpace() : View.ObjectSpace;
            object obj = os.CreateObject(type);
            var lv = View as ListView;
            if (!View.IsRoot && lv != null) lv.CollectionSource.Add(obj);
            if (ObjectCreated != null) ObjectCreated(this, new ObjectCreatedEventArgs(obj, os));
            e.ShowViewParameters.CreatedView = Application.CreateDetailView(os, obj, View.IsRoot);
            e.ShowViewParameters.TargetWindow = View is DetailView ? TargetWindow.Current : TargetWindow.Default;
        }
    }

    public class DeleteObjectsViewController : ViewController
    {
        public DeleteObjectsViewController()
        {
            TypeOfView = typeof(ObjectView);
            DeleteAction = new SimpleAction(this, "Delete", PredefinedCategory.Edit)
            {
                Caption = "Delete", SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects,
                ConfirmationMessage = "You are about to delete the selected record(s). Do you want to proceed?"
            };
            DeleteAction.Execute += (s, e) => Delete(e);
        }
        public SimpleAction DeleteAction { get; private set; }
        protected override void OnActivated()
        {
            base.OnActivated();
            DeleteAction.Enabled.SetItemValue("AllowDelete", View.AllowDelete.ResultValue);
            View.AllowDelete.ResultValueChanged += AllowDelete_Changed;
        }
        protected override void OnDeactivated() { View.AllowDelete.ResultValueChanged -= AllowDelete_Changed; base.OnDeactivated(); }
        void AllowDelete_Changed(object sender, EventArgs e) { DeleteAction.Enabled.SetItemValue("AllowDelete", View.AllowDelete.ResultValue); }
        protected virtual void Delete(SimpleActionExecuteEventArgs e)
        {
            var objects = e.SelectedObjects.Cast<object>().ToList();
            var lv = View as ListView;
            // The object is deleted first (its OnDeleting still sees its owner); an owner's collection loses it through the deletion,
            // a plain collection is left to the list.
            foreach (object o in objects)
            {
                View.ObjectSpace.Delete(o);
                if (lv != null && (!View.IsRoot || !lv.ObjectTypeInfo.IsPersistent) && lv.CollectionSource.List.Contains(o)) lv.CollectionSource.Remove(o);
            }
            if (View.IsRoot) View.ObjectSpace.CommitChanges();
            if (View is DetailView && View.IsRoot) View.Close();
            else if (lv != null) lv.CollectionSource.Reload();
        }
    }

    public class ModificationsController : ViewController
    {
        public ModificationsController()
        {
            TypeOfView = typeof(ObjectView);
            SaveAction = new SimpleAction(this, "Save", PredefinedCategory.Save) { Caption = "Save" };
            SaveAndCloseAction = new SimpleAction(this, "SaveAndClose", PredefinedCategory.Save) { Caption = "Save and Close" };
            SaveAndNewAction = new SingleChoiceAction(this, "SaveAndNew", PredefinedCategory.Save) { Caption = "Save and New", ItemType = SingleChoiceActionItemType.ItemIsOperation };
            CancelAction = new SimpleAction(this, "Cancel", PredefinedCategory.Save) { Caption = "Cancel" };
            SaveAction.Execute += (s, e) => Save();
            SaveAndCloseAction.Execute += (s, e) => { Save(); View.Close(); };
            SaveAndNewAction.Execute += (s, e) => SaveAndNew(e);
            CancelAction.Execute += (s, e) => View.ObjectSpace.Rollback();
        }
        public SimpleAction SaveAction { get; private set; }
        public SimpleAction SaveAndCloseAction { get; private set; }
        public SingleChoiceAction SaveAndNewAction { get; private set; }
        public SimpleAction CancelAction { get; private set; }
        protected override void OnActivated()
        {
            base.OnActivated();
            bool root = View.IsRoot;
            foreach (ActionBase a in new ActionBase[] { SaveAction, SaveAndCloseAction, SaveAndNewAction, CancelAction }) a.Active.SetItemValue("IsRoot", root);
            SaveAndCloseAction.Active.SetItemValue("DetailView", View is DetailView);
            SaveAndNewAction.Active.SetItemValue("DetailView", View is DetailView);
        }
        protected virtual void Save() { View.ObjectSpace.CommitChanges(); }
        protected virtual void SaveAndNew(SingleChoiceActionExecuteEventArgs e)
        {
            Save();
            Type type = ((ObjectView)View).ObjectTypeInfo.Type;
            IObjectSpace os = Application.CreateObjectSpace();
            e.ShowViewParameters.CreatedView = Application.CreateDetailView(os, os.CreateObject(type), true);
            e.ShowViewParameters.TargetWindow = TargetWindow.Current;
        }
    }

    public class RefreshController : ViewController
    {
        public RefreshController()
        {
            RefreshAction = new SimpleAction(this, "Refresh", PredefinedCategory.View) { Caption = "Refresh" };
            RefreshAction.Execute += (s, e) => Refresh();
        }
        public SimpleAction RefreshAction { get; private set; }
        protected virtual void Refresh()
        {
            if (View.IsRoot && View.ObjectSpace != null) View.ObjectSpace.Refresh();
            View.Refresh();
        }
    }

    // Items come from the list view model's Filters node (Filter: Id, Caption, Criteria) or from code; Data is the criteria text.
    public class FilterController : ViewController<ListView>
    {
        public const string FilterKey = "SetFilterAction";
        public FilterController()
        {
            SetFilterAction = new SingleChoiceAction(this, "SetFilter", PredefinedCategory.Filters) { Caption = "Filter", ItemType = SingleChoiceActionItemType.ItemIsMode };
            SetFilterAction.Execute += (s, e) => ApplyFilter(e.SelectedChoiceActionItem);
        }
        /// <summary>
        /// This is the only action here; XAF's FilterController also offers a full-text search
        /// action, which this stub does not have.
        /// </summary>
        public SingleChoiceAction SetFilterAction { get; private set; }
        protected override void OnActivated()
        {
            base.OnActivated();
            SetFilterAction.Items.Clear();
            IModelNode filters = View.Model.GetNode("Filters");
            if (filters != null)
            {
                for (int i = 0; i < filters.NodeCount; i++)
                {
                    IModelNode f = filters.GetNode(i);
                    string id = f.GetValue<string>("Id");
                    SetFilterAction.Items.Add(new ChoiceActionItem(id, f.GetValue<string>("Caption") ?? id, f.GetValue<string>("Criteria") ?? ""));
                }
                string current = filters.GetValue<string>("CurrentFilterId");
                ChoiceActionItem item = current == null ? null : SetFilterAction.Items.FindItemByID(current);
                if (item != null) { SetFilterAction.SelectedItem = item; ApplyFilter(item); }
            }
            SetFilterAction.Active.SetItemValue("HasItems", SetFilterAction.Items.Count > 0);
            SetFilterAction.Items.CollectionChanged += Items_Changed;
        }
        protected override void OnDeactivated() { SetFilterAction.Items.CollectionChanged -= Items_Changed; base.OnDeactivated(); }
        void Items_Changed(object sender, EventArgs e) { SetFilterAction.Active.SetItemValue("HasItems", SetFilterAction.Items.Count > 0); }
        protected virtual void ApplyFilter(ChoiceActionItem item)
        {
            string criteria = item == null ? null : item.Data as string;
            if (string.IsNullOrEmpty(criteria)) View.CollectionSource.Criteria.Remove(FilterKey);
            else View.CollectionSource.Criteria[FilterKey] = CriteriaOperator.Parse(criteria);
        }
    }

    // Nested list views of an association: Link adds objects chosen in a popup lookup list, Unlink removes the selected ones.
    public class LinkUnlinkController : ViewController<ListView>
    {
        public LinkUnlinkController()
        {
            LinkAction = new PopupWindowShowAction(this, "Link", PredefinedCategory.Link) { Caption = "Link" };
            UnlinkAction = new SimpleAction(this, "Unlink", PredefinedCategory.Unlink) { Caption = "Unlink", SelectionDependencyType = SelectionDependencyType.RequireMultipleObjects };
            LinkAction.CustomizePopupWindowParams += LinkAction_CustomizePopupWindowParams;
            LinkAction.Execute += (s, e) => Link(e);
            UnlinkAction.Execute += (s, e) => Unlink(e);
        }
        public PopupWindowShowAction LinkAction { get; private set; }
        public SimpleAction UnlinkAction { get; private set; }
        PropertyCollectionSource Source { get { return View == null ? null : View.CollectionSource as PropertyCollectionSource; } }
        protected override void OnActivated()
        {
            base.OnActivated();
            // Nested lists of an association or of a plain collection (such as a parameters object's list).
            LinkAction.Active.SetItemValue("IsNested", Source != null);
            UnlinkAction.Active.SetItemValue("IsNested", Source != null);
            bool aggregated = Source != null && Source.MemberInfo.IsAggregated;
            LinkAction.Active.SetItemValue("NotAggregated", !aggregated);
            UnlinkAction.Active.SetItemValue("NotAggregated", !aggregated);
        }
        void LinkAction_CustomizePopupWindowParams(object sender, CustomizePopupWindowParamsEventArgs e)
        {
            Type type = View.ObjectTypeInfo.Type;
            IObjectSpace os = Application.CreateObjectSpace();
            var cs = new CollectionSource(os, type);
            DataSourceCriteriaAttribute dsc = Source == null ? null : Source.MemberInfo.FindAttribute<DataSourceCriteriaAttribute>();
            if (dsc != null) cs.Criteria["DataSourceCriteria"] = CriteriaOperator.Parse(dsc.DataSourceCriteria);
            string id = Application.FindLookupListViewId(type) ?? Application.FindListViewId(type);
            e.View = Application.CreateListView(id, cs, true);
            e.DialogController.SaveOnAccept = false;
        }
        protected virtual void Link(PopupWindowShowActionExecuteEventArgs e)
        {
            foreach (object o in e.PopupWindowViewSelectedObjects)
            {
                object own = View.ObjectSpace.GetObject(o);
                if (own != null && !Source.List.Contains(own)) Source.Add(own);
            }
            View.ObjectSpace.SetModified(Source.MasterObject);
        }
        protected virtual void Unlink(SimpleActionExecuteEventArgs e)
        {
            foreach (object o in e.SelectedObjects.Cast<object>().ToList()) Source.Remove(o);
            View.ObjectSpace.SetModified(Source.MasterObject);
        }
    }

    public class CustomizeShowViewParametersEventArgs : EventArgs
    {
        public CustomizeShowViewParametersEventArgs(ShowViewParameters showViewParameters, object obj) { ShowViewParameters = showViewParameters; Object = obj; }
        public ShowViewParameters ShowViewParameters { get; private set; }
        public object Object { get; private set; }
    }

    // Opens the current object's detail view (the list view model's DetailView) when a row is processed.
    public class ListViewProcessCurrentObjectController : ViewController<ListView>
    {
        public ListViewProcessCurrentObjectController()
        {
            ProcessCurrentObjectAction = new SimpleAction(this, "ListViewShowObject", PredefinedCategory.ObjectsCreation)
            { Caption = "Open", SelectionDependencyType = SelectionDependencyType.RequireSingleObject };
            ProcessCurrentObjectAction.Execute += (s, e) => ProcessCurrentObject(e);
        }
        public SimpleAction ProcessCurrentObjectAction { get; private set; }
        public event EventHandler<CustomizeShowViewParametersEventArgs> CustomizeShowViewParameters;
        protected override void OnActivated() { base.OnActivated(); View.Editor.ProcessSelectedItem += Editor_ProcessSelectedItem; }
        protected override void OnDeactivated() { if (View != null) View.Editor.ProcessSelectedItem -= Editor_ProcessSelectedItem; base.OnDeactivated(); }
        void Editor_ProcessSelectedItem(object sender, EventArgs e) { if (ProcessCurrentObjectAction.Available) ProcessCurrentObjectAction.DoExecute(); }
        protected virtual void ProcessCurrentObject(SimpleActionExecuteEventArgs e)
        {
            object current = View.CurrentObject;
            if (current == null) return;
            IModelDetailView model = View.Model.DetailView;
            // An object of a descendant class opens in the detail view of its own class.
            if (model != null && model.ModelClass != null && model.ModelClass.TypeInfo != null && model.ModelClass.TypeInfo.Type != current.GetType()) model = null;
            IObjectSpace os = View.IsRoot ? Application.CreateObjectSpace() : View.ObjectSpace;
            DetailView created = model == null ? Application.CreateDetailView(os, current, View.IsRoot) : Application.CreateDetailView(os, model, View.IsRoot, current);
            ShowViewParameters svp = e.ShowViewParameters;
            svp.CreatedView = created;
            if (CustomizeShowViewParameters != null) CustomizeShowViewParameters(this, new CustomizeShowViewParametersEventArgs(svp, current));
            if (svp.CreatedView != created) created.Dispose();
        }
    }

    public class ShowNavigationItemController : WindowController
    {
        public ShowNavigationItemController()
        {
            TargetWindowType = WindowType.Main;
            ShowNavigationItemAction = new SingleChoiceAction(this, "ShowNavigationItem", "ViewsNavigation") { Caption = "Navigation", ItemType = SingleChoiceActionItemType.ItemIsMode };
            ShowNavigationItemAction.Execute += (s, e) => ShowNavigationItem(e);
        }
        public SingleChoiceAction ShowNavigationItemAction { get; private set; }
        public event EventHandler ItemsInitialized;
        protected override void OnActivated()
        {
            base.OnActivated();
            InitializeItems();
        }
        // Mirrors the model's navigation items; items whose class may not be navigated are left out.
        protected virtual void InitializeItems()
        {
            ShowNavigationItemAction.Items.Clear();
            if (Application != null && Application.Model != null) AddItems(ShowNavigationItemAction.Items, Application.Model.NavigationItems.Items);
            OnItemsInitialized();
        }
        void AddItems(ChoiceActionItemCollection target, IModelNavigationItems source)
        {
            foreach (IModelNavigationItem m in source)
            {
                if (!m.Visible) continue;
                var ov = m.View as IModelObjectView;
                if (ov != null && ov.ModelClass != null && ov.ModelClass.TypeInfo != null
                    && !SecuritySystem.IsGranted(new ObjectAccessPermission(ov.ModelClass.TypeInfo.Type, ObjectAccess.Navigate))) continue;
                var item = new ChoiceActionItem(m.Id, m.Caption, m) { ImageName = m.ImageName, ToolTip = m.ToolTip, Model = m };
                AddItems(item.Items, m.Items);
                if (m.View == null && item.Items.Count == 0) continue;
                target.Add(item);
            }
        }
        protected virtual void OnItemsInitialized() { if (ItemsInitialized != null) ItemsInitialized(this, EventArgs.Empty); }
        protected virtual void ShowNavigationItem(SingleChoiceActionExecuteEventArgs e)
        {
            var m = e.SelectedChoiceActionItem == null ? null : e.SelectedChoiceActionItem.Data as IModelNavigationItem;
            View view = m == null ? null : CreateViewFor(m);
            if (view == null) return;
            e.ShowViewParameters.CreatedView = view;
            e.ShowViewParameters.TargetWindow = TargetWindow.Current;
        }
        View CreateViewFor(IModelNavigationItem item)
        {
            IObjectSpace os = Application.CreateObjectSpace();
            var lv = item.View as IModelListView;
            if (lv != null) return Application.CreateListView(lv, new CollectionSource(os, lv.ModelClass.TypeInfo.Type), true);
            var dv = item.View as IModelDetailView;
            if (dv == null) return null;
            object obj = string.IsNullOrEmpty(item.ObjectKey) ? null
                : os.GetObjectByKey(dv.ModelClass.TypeInfo.Type, DevExpress.ExpressApp.DC.ReflectionUtils.ConvertTo(item.ObjectKey, dv.ModelClass.TypeInfo.KeyMember.MemberType));
            return Application.CreateDetailView(os, dv, true, obj ?? os.CreateObject(dv.ModelClass.TypeInfo.Type));
        }
        public void ShowStartupNavigationItem()
        {
            IModelNavigationItem startup = Application.Model.NavigationItems.StartupNavigationItem;
            ChoiceActionItem item = startup == null ? null : ShowNavigationItemAction.Items.FindItemByID(startup.Id);
            if (item == null) item = FirstLeaf(ShowNavigationItemAction.Items);
            if (item != null && ShowNavigationItemAction.Available) ShowNavigationItemAction.DoExecute(item);
        }
        static ChoiceActionItem FirstLeaf(ChoiceActionItemCollection items)
        {
            foreach (ChoiceActionItem i in items)
            {
                if (i.Items.Count == 0) return i;
                ChoiceActionItem leaf = FirstLeaf(i.Items);
                if (leaf != null) return leaf;
            }
            return null;
        }
    }

    public class WindowCaption
    {
        string text;
        public WindowCaption(string firstPart, string secondPart) { FirstPart = firstPart; SecondPart = secondPart; Separator = " - "; }
        public string FirstPart { get; set; }
        public string SecondPart { get; set; }
        public string Separator { get; set; }
        public string Text
        {
            get { return text ?? string.Join(Separator, new[] { FirstPart, SecondPart }.Where(s => !string.IsNullOrEmpty(s))); }
            set { text = value; }
        }
    }
    public class CustomizeWindowCaptionEventArgs : EventArgs
    {
        public CustomizeWindowCaptionEventArgs(WindowCaption windowCaption) { WindowCaption = windowCaption; }
        public WindowCaption WindowCaption { get; private set; }
    }

    // Caption = view caption - application title; handlers may change it before it goes to the template.
    public class WindowTemplateController : WindowController
    {
        View subscribed;
        public event EventHandler<CustomizeWindowCaptionEventArgs> CustomizeWindowCaption;
        public string Caption { get; private set; }
        protected override void OnActivated()
        {
            base.OnActivated();
            Frame.ViewChanged += Frame_ViewChanged;
            Frame_ViewChanged(this, EventArgs.Empty);
        }
        protected override void OnDeactivated()
        {
            Frame.ViewChanged -= Frame_ViewChanged;
            if (subscribed != null) subscribed.CaptionChanged -= View_CaptionChanged;
            subscribed = null;
            base.OnDeactivated();
        }
        void Frame_ViewChanged(object sender, EventArgs e)
        {
            if (subscribed != null) subscribed.CaptionChanged -= View_CaptionChanged;
            subscribed = Frame.View;
            if (subscribed != null) subscribed.CaptionChanged += View_CaptionChanged;
            UpdateWindowCaption();
        }
        void View_CaptionChanged(object sender, EventArgs e) { UpdateWindowCaption(); }
        public void UpdateWindowCaption()
        {
            var caption = new WindowCaption(Frame.View == null ? null : Frame.View.Caption, Application == null ? null : Application.Title);
            if (CustomizeWindowCaption != null) CustomizeWindowCaption(this, new CustomizeWindowCaptionEventArgs(caption));
            Caption = caption.Text;
            var template = Frame.Template as IWindowTemplate;
            if (template != null) template.SetCaption(Caption);
        }
    }
}
