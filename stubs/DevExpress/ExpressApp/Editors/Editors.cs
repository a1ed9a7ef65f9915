// Stand-in for XAF view items and the headless list editor: written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp.Editors
{
    public abstract class ViewItem : IDisposable
    {
        object currentObject;
        protected ViewItem(Type objectType, string id) { ObjectType = objectType; Id = id; Visible = true; }
        public string Id { get; private set; }
        public Type ObjectType { get; private set; }
        public ITypeInfo ObjectTypeInfo { get { return ObjectType == null ? null : XafTypesInfo.Instance.FindTypeInfo(ObjectType); } }
        public virtual string Caption { get; set; }
        public bool Visible { get; set; }
        public View View { get; private set; }
        public object Control { get; private set; }
        public bool IsControlCreated { get { return Control != null; } }
        public event EventHandler ControlCreated;
        public event EventHandler CurrentObjectChanged;

        public virtual void SetView(View view) { View = view; }
        public object CurrentObject
        {
            get { return currentObject; }
            set
            {
                if (currentObject == value) return;
                currentObject = value;
                OnCurrentObjectChanged();
                if (CurrentObjectChanged != null) CurrentObjectChanged(this, EventArgs.Empty);
            }
        }
        protected virtual void OnCurrentObjectChanged() { }
        public void CreateControl()
        {
            if (IsControlCreated) return;
            Control = CreateControlCore() ?? new object();
            OnControlCreated();
            if (ControlCreated != null) ControlCreated(this, EventArgs.Empty);
        }
        /// <summary>
        /// In XAF, CreateControlCore is abstract, and each platform editor builds a real control.
        /// This stub returns a bare object, so IsControlCreated becomes true and ControlCreated
        /// fires with no UI behind it.
        /// </summary>
        protected virtual object CreateControlCore() { return new object(); }
        protected virtual void OnControlCreated() { }
        public virtual void Refresh() { }
        public virtual void Dispose() { Control = null; }
        public override string ToString() { return GetType().Name + " " + Id; }
    }

    public class StaticText : ViewItem
    {
        string text;
        public StaticText(IModelStaticText model, Type objectType) : base(objectType, model.Id) { Model = model; text = model.Text; Caption = model.Caption; }
        public IModelStaticText Model { get; private set; }
        public string Text { get { return text; } set { text = value; if (TextChanged != null) TextChanged(this, EventArgs.Empty); } }
        public event EventHandler TextChanged;
    }

    // Headless property editor: the control value is kept here; ReadValue/WriteValue move it from/to the object.
    public class PropertyEditor : ViewItem
    {
        object controlValue;
        string caption;
        bool readingValue;
        public PropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model.Id)
        {
            Model = model;
            PropertyName = model.PropertyName;
            AllowEdit = new BoolList(true);
            AllowEdit.SetItemValue("ModelAllowEdit", model.AllowEdit);
            AllowEdit.ResultValueChanged += (s, e) => OnAllowEditChanged();
        }
        public IModelMemberViewItem Model { get; private set; }
        public string PropertyName { get; private set; }
        public IMemberInfo MemberInfo { get { ITypeInfo ti = ObjectTypeInfo; return ti == null ? null : ti.FindMember(PropertyName); } }
        public override string Caption { get { return caption ?? Model.Caption; } set { caption = value; } }
        public BoolList AllowEdit { get; private set; }
        public bool ImmediatePostData { get { return Model.ImmediatePostData; } }
        public string DisplayFormat { get { return Model.DisplayFormat; } }
        public event EventHandler ControlValueChanged;
        public event EventHandler ValueStored;
        public event EventHandler AllowEditChanged;

        public object PropertyValue
        {
            get { IMemberInfo mi = MemberInfo; return mi == null || CurrentObject == null ? null : mi.GetValue(CurrentObject); }
            set { IMemberInfo mi = MemberInfo; if (mi != null && CurrentObject != null) mi.SetValue(CurrentObject, value); }
        }
        public object ControlValue { get { return GetControlValueCore(); } }
        /// <summary>
        /// In XAF, GetControlValueCore and ReadValueCore are abstract, and each platform editor
        /// reads its own control. Here the value only lives in the controlValue field, and
        /// ReadValue copies the property value into it.
        /// </summary>
        protected virtual object GetControlValueCore() { return controlValue; }
        protected virtual void SetControlValueCore(object value) { controlValue = value; }
        // Sets the editor value as a user would; with ImmediatePostData the value goes to the object at once.
        public void SetControlValue(object value)
        {
            SetControlValueCore(value);
            OnControlValueChanged();
        }
        protected void OnControlValueChanged()
        {
            if (readingValue) return;
            if (ControlValueChanged != null) ControlValueChanged(this, EventArgs.Empty);
            if (ImmediatePostData) WriteValue();
        }
        public void ReadValue()
        {
            readingValue = true;
            try { ReadValueCore(); } finally { readingValue = false; }
        }
        protected virtual void ReadValueCore() { SetControlValueCore(PropertyValue); }
        public void WriteValue()
        {
            if (CurrentObject == null || !AllowEdit.ResultValue) return;
            WriteValueCore();
            if (View != null && View.ObjectSpace != null && !(CurrentObject is DevExpress.Xpo.XPBaseObject))
                View.ObjectSpace.SetModified(CurrentObject, MemberInfo);
            if (ValueStored != null) ValueStored(this, EventArgs.Empty);
        }
        protected virtual void WriteValueCore() { PropertyValue = GetControlValueCore(); }
        protected override void OnCurrentObjectChanged() { ReadValue(); }
        protected override void OnControlCreated() { ReadValue(); }
        public override void Refresh() { ReadValue(); }
        protected virtual void OnAllowEditChanged() { if (AllowEditChanged != null) AllowEditChanged(this, EventArgs.Empty); }
    }

    // Shows a collection member in a nested list view inside its own frame.
    public class ListPropertyEditor : PropertyEditor
    {
        public ListPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        public ListView ListView { get; private set; }
        public NestedFrame Frame { get; private set; }
        public PropertyCollectionSource CollectionSource { get { return ListView == null ? null : ListView.CollectionSource as PropertyCollectionSource; } }
        protected override object CreateControlCore()
        {
            XafApplication app = View == null ? null : View.Application;
            IModelListView model = Model.View as IModelListView;
            if (app == null || model == null || MemberInfo == null) return new object();
            var cs = new PropertyCollectionSource(View.ObjectSpace, ObjectType, CurrentObject, MemberInfo);
            ListView = app.CreateListView(model, cs, false);
            Frame = app.CreateNestedFrame(this, TemplateContext.NestedFrame);
            Frame.SetView(ListView);
            ListView.CreateControls();
            return ListView.Control;
        }
        protected override void ReadValueCore() { if (CollectionSource != null) CollectionSource.MasterObject = CurrentObject; }
        // The same master's collection may hold other items now: the list reads it again.
        public override void Refresh() { if (CollectionSource != null && CollectionSource.MasterObject == CurrentObject) ListView.Refresh(); else base.Refresh(); }
        protected override void WriteValueCore() { }
        public override void Dispose()
        {
            if (Frame != null) Frame.Dispose();
            base.Dispose();
        }
    }

    // Headless list editor: keeps the objects, the focused object and the selection.
    public class ListEditor : IDisposable
    {
        /// <summary>
        /// In XAF, ListEditor is abstract, and the platform editor (a grid, for example) holds the
        /// focused object and the selection. This stub keeps the objects, the focus and the
        /// selection in these fields.
        /// </summary>
        IList list = new object[0];
        object focusedObject;
        List<object> selection = new List<object>();
        public ListEditor(IModelListView model) { Model = model; }
        public IModelListView Model { get; private set; }
        public object Control { get; private set; }
        public bool IsControlCreated { get { return Control != null; } }
        public IList List { get { return list; } }
        public object DataSource
        {
            get { return list; }
            set
            {
                list = value as IList ?? (value as IEnumerable ?? new object[0]).Cast<object>().ToList();
                OnDataSourceChanged();
            }
        }
        public event EventHandler FocusedObjectChanged;
        public event EventHandler SelectionChanged;
        public event EventHandler ProcessSelectedItem;
        public event EventHandler ControlsCreated;

        public void CreateControls()
        {
            if (IsControlCreated) return;
            Control = CreateControlsCore() ?? new object();
            if (ControlsCreated != null) ControlsCreated(this, EventArgs.Empty);
        }
        protected virtual object CreateControlsCore() { return new object(); }
        protected virtual void OnDataSourceChanged()
        {
            var items = list.Cast<object>().ToList();
            List<object> kept = selection.Where(items.Contains).ToList();
            if (focusedObject == null || !items.Contains(focusedObject)) FocusedObject = items.FirstOrDefault();
            if (kept.Count != selection.Count) SetSelection(kept.Count == 0 && focusedObject != null ? new[] { focusedObject } : kept.ToArray());
        }
        public virtual object FocusedObject
        {
            get { return focusedObject; }
            set
            {
                if (focusedObject == value) return;
                focusedObject = value;
                if (FocusedObjectChanged != null) FocusedObjectChanged(this, EventArgs.Empty);
                SetSelection(value == null ? new object[0] : new[] { value });
            }
        }
        public virtual IList GetSelectedObjects() { return selection.ToList(); }
        public IList SelectedObjects { get { return GetSelectedObjects(); } }
        public virtual void SetSelection(IEnumerable objects)
        {
            selection = (objects ?? new object[0]).Cast<object>().ToList();
            if (SelectionChanged != null) SelectionChanged(this, EventArgs.Empty);
        }
        public void OnProcessSelectedItem() { if (ProcessSelectedItem != null) ProcessSelectedItem(this, EventArgs.Empty); }
        public virtual void Refresh() { OnDataSourceChanged(); }
        public virtual void Dispose() { Control = null; }
    }
}
