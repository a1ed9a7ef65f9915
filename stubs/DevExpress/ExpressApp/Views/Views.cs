// Stand-in for XAF views (View, ObjectView, ListView, DetailView): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp
{
    /// <summary>
    /// Models XAF views over an object space. A root view becomes owner of an object space that has
    /// none, and Allow lists carry edit rights from the model and the view edit mode down to
    /// property editors. ListView binds its editor to a collection source and rebinds it on every
    /// collection change. DetailView creates its items through the application and passes the
    /// current object to them. Its editors read again on object changes, commits, rollbacks and
    /// reloads. Dispose raises Disposing and detaches handlers in DisposeCore before it releases an
    /// owned object space.
    /// </summary>
    public abstract class View : IDisposable
    {
        string caption;
        protected View(XafApplication application, IObjectSpace objectSpace, bool isRoot)
        {
            Application = application;
            ObjectSpace = objectSpace;
            IsRoot = isRoot;
            // A root view owns its object space (nested views share their owner's).
            if (isRoot && objectSpace != null && objectSpace.Owner == null) objectSpace.Owner = this;
            AllowNew = new BoolList(true);
            AllowEdit = new BoolList(true);
            AllowDelete = new BoolList(true);
            AllowEdit.ResultValueChanged += (s, e) => OnAllowEditChanged();
        }
        public XafApplication Application { get; private set; }
        public string Id { get; protected set; }
        public IModelView Model { get; private set; }
        protected void SetModel(IModelView model) { Model = model; }
        public IObjectSpace ObjectSpace { get; private set; }
        public bool IsRoot { get; private set; }
        public BoolList AllowNew { get; private set; }
        public BoolList AllowEdit { get; private set; }
        public BoolList AllowDelete { get; private set; }
        public object Control { get; private set; }
        public bool IsControlCreated { get { return Control != null; } }
        public bool IsDisposed { get; private set; }
        public string Caption
        {
            get { return caption ?? (Model == null ? Id : Model.Caption); }
            set { caption = value; if (CaptionChanged != null) CaptionChanged(this, EventArgs.Empty); }
        }
        public abstract object CurrentObject { get; set; }
        public abstract IList SelectedObjects { get; }

        public event EventHandler ControlsCreated;
        public event EventHandler CurrentObjectChanged;
        public event EventHandler SelectionChanged;
        public event EventHandler CaptionChanged;
        public event EventHandler AllowEditChanged;
        public event EventHandler Closing;
        public event EventHandler Closed;
        public event EventHandler Disposing;

        public void CreateControls()
        {
            if (IsControlCreated) return;
            Control = CreateControlsCore() ?? new object();
            if (ControlsCreated != null) ControlsCreated(this, EventArgs.Empty);
        }
        protected abstract object CreateControlsCore();
        protected void OnCurrentObjectChanged() { if (CurrentObjectChanged != null) CurrentObjectChanged(this, EventArgs.Empty); }
        protected void OnSelectionChanged() { if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty); }
        protected virtual void OnAllowEditChanged() { if (AllowEditChanged != null) AllowEditChanged(this, EventArgs.Empty); }
        public virtual void Refresh() { }
        public virtual void LoadModel()
        {
            var ov = Model as IModelObjectView;
            if (ov != null)
            {
                AllowNew.SetItemValue("Model", ov.AllowNew);
                AllowEdit.SetItemValue("Model", ov.AllowEdit);
                AllowDelete.SetItemValue("Model", ov.AllowDelete);
            }
        }
        /// <summary>
        /// SaveModel has an empty body in this stub, so nothing changed in a view is written back
        /// to the model; in XAF it saves the view's settings to the Application Model.
        /// </summary>
        public virtual void SaveModel() { }
        public void Close()
        {
            if (Closing != null) Closing(this, EventArgs.Empty);
            if (Closed != null) Closed(this, EventArgs.Empty);
        }
        public virtual void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            if (Disposing != null) Disposing(this, EventArgs.Empty);
            DisposeCore();
            // A root view owns its object space.
            if (IsRoot && ObjectSpace != null && !ObjectSpace.IsDisposed) ObjectSpace.Dispose();
        }
        protected virtual void DisposeCore() { }
        public override string ToString() { return GetType().Name + " " + Id; }
    }

    public abstract class ObjectView : View
    {
        protected readonly List<ViewItem> items = new List<ViewItem>();
        protected ObjectView(XafApplication application, IObjectSpace objectSpace, ITypeInfo objectTypeInfo, bool isRoot) : base(application, objectSpace, isRoot)
        {
            ObjectTypeInfo = objectTypeInfo;
        }
        public ITypeInfo ObjectTypeInfo { get; private set; }
        public new IModelObjectView Model { get { return (IModelObjectView)base.Model; } }
        public IList<ViewItem> Items { get { return items.AsReadOnly(); } }
        public ViewItem FindItem(string id) { return items.FirstOrDefault(i => i.Id == id); }
        public IList<T> GetItems<T>() { return items.OfType<T>().ToList(); }
    }

    public class ListView : ObjectView
    {
        public ListView(IModelListView model, CollectionSourceBase collectionSource, XafApplication application, bool isRoot)
            : base(application, collectionSource.ObjectSpace, collectionSource.ObjectTypeInfo, isRoot)
        {
            SetModel(model);
            Id = model.Id;
            CollectionSource = collectionSource;
            Editor = application != null ? application.CreateListEditor(model, collectionSource) : new ListEditor(model);
            Editor.FocusedObjectChanged += (s, e) => OnCurrentObjectChanged();
            Editor.SelectionChanged += (s, e) => OnSelectionChanged();
            collectionSource.CollectionChanged += CollectionSource_CollectionChanged;
            if (ObjectSpace != null) ObjectSpace.Reloaded += ObjectSpace_Reloaded;
            LoadModel();
            Editor.DataSource = collectionSource.List;
        }
        public new IModelListView Model { get { return (IModelListView)base.Model; } }
        public CollectionSourceBase CollectionSource { get; private set; }
        public ListEditor Editor { get; private set; }
        public override object CurrentObject { get { return Editor.FocusedObject; } set { Editor.FocusedObject = value; } }
        public override IList SelectedObjects { get { return Editor.GetSelectedObjects(); } }
        void CollectionSource_CollectionChanged(object sender, EventArgs e) { Editor.DataSource = CollectionSource.List; }
        void ObjectSpace_Reloaded(object sender, EventArgs e) { CollectionSource.Reload(); }
        public override void LoadModel()
        {
            base.LoadModel();
            string criteria = Model.Criteria;
            if (!string.IsNullOrEmpty(criteria) && !CollectionSource.Criteria.ContainsKey("ModelCriteria"))
                CollectionSource.Criteria["ModelCriteria"] = CriteriaOperator.Parse(criteria);
        }
        protected override object CreateControlsCore()
        {
            Editor.CreateControls();
            return Editor.Control;
        }
        public override void Refresh()
        {
            CollectionSource.Reload();
            Editor.Refresh();
        }
        // Shows what another object space committed: a root list without pending changes reads its object space again.
        internal void ShowCommittedChanges() { if (IsRoot && !ObjectSpace.IsModified) ObjectSpace.Refresh(); else Refresh(); }
        protected override void DisposeCore()
        {
            CollectionSource.CollectionChanged -= CollectionSource_CollectionChanged;
            if (ObjectSpace != null) ObjectSpace.Reloaded -= ObjectSpace_Reloaded;
            Editor.Dispose();
            CollectionSource.Dispose();
        }
    }

    public class DetailView : ObjectView
    {
        object currentObject;
        ViewEditMode viewEditMode = ViewEditMode.Edit;
        public DetailView(IModelDetailView model, IObjectSpace objectSpace, object obj, XafApplication application, bool isRoot)
            : base(application, objectSpace, model.ModelClass == null ? null : model.ModelClass.TypeInfo, isRoot)
        {
            SetModel(model);
            Id = model.Id;
            Type objectType = ObjectTypeInfo == null ? (obj == null ? typeof(object) : obj.GetType()) : ObjectTypeInfo.Type;
            foreach (IModelViewItem itemModel in model.Items)
            {
                ViewItem item = application != null ? application.CreateDetailViewEditor(itemModel, objectType) : null;
                if (item == null) continue;
                item.SetView(this);
                items.Add(item);
                var pe = item as PropertyEditor;
                if (pe != null) pe.AllowEdit.SetItemValue("View.AllowEdit", AllowEdit.ResultValue);
            }
            if (objectSpace != null)
            {
                objectSpace.ObjectChanged += ObjectSpace_ObjectChanged;
                objectSpace.Committed += ObjectSpace_CommittedOrRolledback;
                objectSpace.Rolledback += ObjectSpace_CommittedOrRolledback;
                objectSpace.Reloaded += ObjectSpace_Reloaded;
            }
            LoadModel();
            CurrentObject = obj;
        }
        public new IModelDetailView Model { get { return (IModelDetailView)base.Model; } }
        public override object CurrentObject
        {
            get { return currentObject; }
            set
            {
                if (currentObject == value) return;
                currentObject = value;
                foreach (ViewItem i in items) i.CurrentObject = value;
                OnCurrentObjectChanged();
                OnSelectionChanged();
            }
        }
        public override IList SelectedObjects { get { return currentObject == null ? new object[0] : new[] { currentObject }; } }
        public ViewEditMode ViewEditMode
        {
            get { return viewEditMode; }
            set
            {
                if (viewEditMode == value) return;
                viewEditMode = value;
                AllowEdit.SetItemValue("ViewEditMode", value == ViewEditMode.Edit);
                if (ViewEditModeChanged != null) ViewEditModeChanged(this, EventArgs.Empty);
            }
        }
        public event EventHandler<EventArgs> ViewEditModeChanged;
        protected override void OnAllowEditChanged()
        {
            foreach (PropertyEditor pe in items.OfType<PropertyEditor>()) pe.AllowEdit.SetItemValue("View.AllowEdit", AllowEdit.ResultValue);
            base.OnAllowEditChanged();
        }
        void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e)
        {
            if (e.Object == null || e.Object != currentObject) return;
            // A change posted at once ([ImmediatePostData]) may have moved other members: every editor reads again.
            bool all = e.PropertyName == null || items.OfType<PropertyEditor>().Any(pe => pe.PropertyName == e.PropertyName && pe.ImmediatePostData);
            foreach (PropertyEditor pe in items.OfType<PropertyEditor>())
                if (all || pe.PropertyName == e.PropertyName || pe.PropertyName.StartsWith(e.PropertyName + ".")) pe.ReadValue();
        }
        // A commit (keys, values set while saving) or a rollback leaves the object with other values: every editor reads again.
        void ObjectSpace_CommittedOrRolledback(object sender, EventArgs e) { Refresh(); }
        // After an object space refresh the current object is taken again by its key; read again, it counts as a new current object.
        void ObjectSpace_Reloaded(object sender, EventArgs e)
        {
            object obj = currentObject;
            if (obj == null) return;
            object key = ObjectSpace.GetKeyValue(obj);
            object fresh = key == null ? null : ObjectSpace.GetObjectByKey(obj.GetType(), key);
            if (fresh != null && fresh != obj) CurrentObject = fresh;
            else Refresh();
            if (fresh == obj) OnCurrentObjectChanged();
        }
        protected override object CreateControlsCore()
        {
            foreach (ViewItem i in items) i.CreateControl();
            return items.Select(i => i.Control).ToList();
        }
        public override void Refresh() { foreach (ViewItem i in items) i.Refresh(); }
        protected override void DisposeCore()
        {
            if (ObjectSpace != null)
            {
                ObjectSpace.ObjectChanged -= ObjectSpace_ObjectChanged;
                ObjectSpace.Committed -= ObjectSpace_CommittedOrRolledback;
                ObjectSpace.Rolledback -= ObjectSpace_CommittedOrRolledback;
                ObjectSpace.Reloaded -= ObjectSpace_Reloaded;
            }
            foreach (ViewItem i in items) i.Dispose();
        }
    }
}
