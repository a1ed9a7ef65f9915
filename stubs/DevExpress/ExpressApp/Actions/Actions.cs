// Stand-in for XAF actions (SimpleAction, ParametrizedAction, SingleChoiceAction, PopupWindowShowAction): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Base;

namespace DevExpress.ExpressApp.Actions
{
    public class ActionChangedEventArgs : EventArgs
    {
        public ActionChangedEventArgs(string propertyName) { PropertyName = propertyName; }
        public string PropertyName { get; private set; }
    }

    public class ActionBaseEventArgs : EventArgs
    {
        public ActionBaseEventArgs(ActionBase action) { Action = action; ShowViewParameters = new ShowViewParameters(); }
        public ActionBase Action { get; private set; }
        public ShowViewParameters ShowViewParameters { get; private set; }
    }

    public abstract class ActionBase : Component
    {
        public const string ControllerActiveKey = "Controller active";
        public const string RequireSelectionKey = "ByContext_RequireSelection";
        public const string TargetCriteriaKey = "ByContext_TargetObjectsCriteria";
        string id, caption, targetObjectsCriteria;
        CriteriaOperator parsedCriteria;
        int updateCount;

        protected ActionBase()
        {
            Active = new BoolList(true);
            Enabled = new BoolList(true);
            Active.ResultValueChanged += (s, e) => { if (Active.ResultValue) UpdateSelectionState(SelectionContext); OnChanged("Active"); };
            Enabled.ResultValueChanged += (s, e) => OnChanged("Enabled");
            Category = PredefinedCategory.Unspecified.ToString();
            PaintStyle = ActionItemPaintStyle.Default;
            TargetViewType = ViewType.Any;
            TargetViewNesting = Nesting.Any;
        }
        protected ActionBase(IContainer container) : this() { if (container != null) container.Add(this); }
        protected ActionBase(Controller owner, string id, PredefinedCategory category) : this(owner, id, category.ToString()) { }
        protected ActionBase(Controller owner, string id, string category) : this()
        {
            Id = id;
            Category = category;
            if (owner != null) owner.Actions.Add(this);
        }

        public string Id { get { return id; } set { id = value; CaptionHelper.RegisterActionCaption(id, caption); } }
        public string Caption
        {
            get { return caption ?? id; }
            set { caption = value; CaptionHelper.RegisterActionCaption(id, value); OnChanged("Caption"); }
        }
        public string ToolTip { get; set; }
        public string ImageName { get; set; }
        public string Shortcut { get; set; }
        public object Tag { get; set; }
        public string Category { get; set; }
        public string ConfirmationMessage { get; set; }
        public string TargetViewId { get; set; }
        public Type TypeOfView { get; set; }
        public ViewType TargetViewType { get; set; }
        public Nesting TargetViewNesting { get; set; }
        public Type TargetObjectType { get; set; }
        public string TargetObjectsCriteria
        {
            get { return targetObjectsCriteria; }
            set { targetObjectsCriteria = value; parsedCriteria = null; }
        }
        public TargetObjectsCriteriaMode TargetObjectsCriteriaMode { get; set; }
        public SelectionDependencyType SelectionDependencyType { get; set; }
        public ActionItemPaintStyle PaintStyle { get; set; }
        public ActionMeaning ActionMeaning { get; set; }
        public BoolList Active { get; private set; }
        public BoolList Enabled { get; private set; }
        public Controller Controller { get; internal set; }
        public XafApplication Application { get { return Controller == null ? null : Controller.Application; } }
        public Frame Frame { get { return Controller == null ? null : Controller.Frame; } }
        public View SelectionContext { get { return Frame == null ? null : Frame.View; } }
        public bool Available { get { return Active.ResultValue && Enabled.ResultValue; } }

        public event CancelEventHandler Executing;
        public event EventHandler<ActionBaseEventArgs> ExecuteCompleted;
        public event EventHandler<ActionChangedEventArgs> Changed;

        public void BeginUpdate() { updateCount++; }
        public void EndUpdate() { if (--updateCount == 0) OnChanged("Update"); }
        protected void OnChanged(string propertyName)
        {
            if (updateCount == 0 && Changed != null) Changed(this, new ActionChangedEventArgs(propertyName));
        }

        // Runs confirmation, Executing, the typed Execute event, ExecuteCompleted, then shows the created view.
        protected bool BeforeExecute()
        {
            if (!string.IsNullOrEmpty(ConfirmationMessage) && Application != null && !Application.AskConfirmation(this, ConfirmationMessage)) return false;
            var cancel = new CancelEventArgs();
            if (Executing != null) Executing(this, cancel);
            return !cancel.Cancel;
        }
        protected bool ExecuteCore(Action raiseExecute, ActionBaseEventArgs args)
        {
            if (!BeforeExecute()) return false;
            raiseExecute();
            if (ExecuteCompleted != null) ExecuteCompleted(this, args);
            ShowViewParameters svp = args.ShowViewParameters;
            if (svp.CreatedView != null && Application != null)
                Application.ShowViewStrategy.ShowView(svp, new ShowViewSource(Frame, this));
            return true;
        }

        internal object CurrentObjectOfContext { get { View v = SelectionContext; return v == null ? null : v.CurrentObject; } }
        internal IList SelectedObjectsOfContext
        {
            get { View v = SelectionContext; return v == null ? (IList)new object[0] : v.SelectedObjects; }
        }

        // Target filters (view type, object type, id, nesting) against the frame's view.
        public void UpdateTargetState(View view)
        {
            Active.BeginUpdate();
            Active.SetItemValue("ViewType", ViewTargets.FitsViewType(TargetViewType, view));
            Active.SetItemValue("ObjectType", ViewTargets.FitsObjectType(TargetObjectType, view));
            Active.SetItemValue("ViewId", ViewTargets.FitsViewId(TargetViewId, view));
            Active.SetItemValue("TypeOfView", ViewTargets.FitsTypeOfView(TypeOfView, view));
            Active.SetItemValue("Nesting", ViewTargets.FitsNesting(TargetViewNesting, view));
            Active.EndUpdate();
            UpdateSelectionState(view);
        }

        // Selection dependency and TargetObjectsCriteria evaluated on the selected objects.
        public void UpdateSelectionState(View view)
        {
            if (!Active.ResultValue) return;
            IList selected = view == null ? (IList)new object[0] : view.SelectedObjects;
            int count = selected == null ? 0 : selected.Count;
            bool bySelection = SelectionDependencyType == SelectionDependencyType.Independent
                || (SelectionDependencyType == SelectionDependencyType.RequireSingleObject ? count == 1 : count >= 1);
            Enabled.SetItemValue(RequireSelectionKey, bySelection);
            if (string.IsNullOrEmpty(TargetObjectsCriteria)) { Enabled.RemoveItem(TargetCriteriaKey); return; }
            if (parsedCriteria == null) parsedCriteria = CriteriaOperator.Parse(TargetObjectsCriteria);
            var evaluator = new ExpressionEvaluator(parsedCriteria);
            var objects = selected == null ? new List<object>() : selected.Cast<object>().ToList();
            bool fits = TargetObjectsCriteriaMode == TargetObjectsCriteriaMode.TrueForAll
                ? objects.All(o => evaluator.Fit(o)) : objects.Any(o => evaluator.Fit(o));
            Enabled.SetItemValue(TargetCriteriaKey, fits);
        }

        public override string ToString() { return Id + " (" + Caption + ")"; }
    }

    public static class ViewTargets
    {
        public static bool FitsViewType(ViewType type, View view)
        {
            switch (type)
            {
                case ViewType.ListView: return view is ListView;
                case ViewType.DetailView: return view is DetailView;
                // A DashboardView target never matches in this stub, so the action stays inactive,
                // whereas XAF activates such an action in dashboard views.
                case ViewType.DashboardView: return false;
            }
            return true;
        }
        public static bool FitsObjectType(Type type, View view)
        {
            if (type == null) return true;
            var ov = view as ObjectView;
            return ov != null && ov.ObjectTypeInfo != null && type.IsAssignableFrom(ov.ObjectTypeInfo.Type);
        }
        public static bool FitsViewId(string ids, View view)
        {
            if (string.IsNullOrEmpty(ids)) return true;
            return view != null && ids.Split(';', ',').Select(s => s.Trim()).Contains(view.Id);
        }
        public static bool FitsTypeOfView(Type type, View view) { return type == null || (view != null && type.IsInstanceOfType(view)); }
        public static bool FitsNesting(Nesting nesting, View view)
        {
            if (nesting == Nesting.Any) return true;
            return view != null && (nesting == Nesting.Root ? view.IsRoot : !view.IsRoot);
        }
    }

    public class ActionList : Collection<ActionBase>
    {
        readonly Controller owner;
        public ActionList(Controller owner) { this.owner = owner; }
        public ActionBase this[string id] { get { return this.FirstOrDefault(a => a.Id == id); } }
        protected override void InsertItem(int index, ActionBase item)
        {
            if (Contains(item)) return;
            base.InsertItem(index, item);
            if (owner != null) owner.OnActionAdded(item);
        }
    }

    public class SimpleActionExecuteEventArgs : ActionBaseEventArgs
    {
        public SimpleActionExecuteEventArgs(ActionBase action, object currentObject, IList selectedObjects) : base(action)
        {
            CurrentObject = currentObject;
            SelectedObjects = selectedObjects ?? new object[0];
        }
        public object CurrentObject { get; private set; }
        public IList SelectedObjects { get; private set; }
    }
    public delegate void SimpleActionExecuteEventHandler(object sender, SimpleActionExecuteEventArgs e);

    public class SimpleAction : ActionBase
    {
        public SimpleAction() { }
        public SimpleAction(IContainer container) : base(container) { }
        public SimpleAction(Controller owner, string id, PredefinedCategory category) : base(owner, id, category) { }
        public SimpleAction(Controller owner, string id, string category) : base(owner, id, category) { }
        public event SimpleActionExecuteEventHandler Execute;
        public bool DoExecute()
        {
            var args = new SimpleActionExecuteEventArgs(this, CurrentObjectOfContext, SelectedObjectsOfContext);
            return ExecuteCore(() => { if (Execute != null) Execute(this, args); }, args);
        }
    }

    public class ParametrizedActionExecuteEventArgs : SimpleActionExecuteEventArgs
    {
        public ParametrizedActionExecuteEventArgs(ActionBase action, object currentObject, IList selectedObjects, object parameterCurrentValue)
            : base(action, currentObject, selectedObjects) { ParameterCurrentValue = parameterCurrentValue; }
        public object ParameterCurrentValue { get; private set; }
    }
    public delegate void ParametrizedActionExecuteEventHandler(object sender, ParametrizedActionExecuteEventArgs e);

    public class ParametrizedAction : ActionBase
    {
        object value;
        public ParametrizedAction() { ValueType = typeof(string); }
        public ParametrizedAction(IContainer container) : base(container) { ValueType = typeof(string); }
        public ParametrizedAction(Controller owner, string id, PredefinedCategory category, Type valueType) : base(owner, id, category) { ValueType = valueType; }
        public Type ValueType { get; set; }
        public object Value { get { return value; } set { this.value = value; OnChanged("Value"); } }
        public string NullValuePrompt { get; set; }
        public string ShortCaption { get; set; }
        public event ParametrizedActionExecuteEventHandler Execute;
        public bool DoExecute(object value)
        {
            // An empty editor gives no value (null), whatever the value type.
            Value = value == null || value as string == "" ? null : DevExpress.ExpressApp.DC.ReflectionUtils.ConvertTo(value, ValueType);
            var args = new ParametrizedActionExecuteEventArgs(this, CurrentObjectOfContext, SelectedObjectsOfContext, Value);
            return ExecuteCore(() => { if (Execute != null) Execute(this, args); }, args);
        }
    }

    public class ChoiceActionItem
    {
        string id;
        public ChoiceActionItem() { Items = new ChoiceActionItemCollection(this); Active = new BoolList(true); Enabled = new BoolList(true); }
        public ChoiceActionItem(string caption, object data) : this() { Caption = caption; Data = data; }
        public ChoiceActionItem(string id, string caption, object data) : this(caption, data) { this.id = id; }
        public string Id { get { return id ?? Caption; } set { id = value; } }
        public string Caption { get; set; }
        public object Data { get; set; }
        public string ImageName { get; set; }
        public string Shortcut { get; set; }
        public string ToolTip { get; set; }
        public bool BeginGroup { get; set; }
        public BoolList Active { get; private set; }
        public BoolList Enabled { get; private set; }
        public ChoiceActionItem ParentItem { get; internal set; }
        public ChoiceActionItemCollection Items { get; private set; }
        public DevExpress.ExpressApp.Model.IModelNode Model { get; set; }
        public override string ToString() { return Caption; }
    }

    public class ChoiceActionItemCollection : Collection<ChoiceActionItem>
    {
        readonly ChoiceActionItem owner;
        public ChoiceActionItemCollection() { }
        internal ChoiceActionItemCollection(ChoiceActionItem owner) { this.owner = owner; }
        public event EventHandler CollectionChanged;
        public ChoiceActionItem FindItemByID(string id)
        {
            foreach (ChoiceActionItem i in this)
            {
                if (i.Id == id) return i;
                ChoiceActionItem found = i.Items.FindItemByID(id);
                if (found != null) return found;
            }
            return null;
        }
        protected override void InsertItem(int index, ChoiceActionItem item) { item.ParentItem = owner; base.InsertItem(index, item); Raise(); }
        protected override void SetItem(int index, ChoiceActionItem item) { item.ParentItem = owner; base.SetItem(index, item); Raise(); }
        protected override void RemoveItem(int index) { base.RemoveItem(index); Raise(); }
        protected override void ClearItems() { base.ClearItems(); Raise(); }
        void Raise() { if (CollectionChanged != null) CollectionChanged(this, EventArgs.Empty); }
    }

    public abstract class ChoiceActionBase : ActionBase
    {
        protected ChoiceActionBase() { Init(); }
        protected ChoiceActionBase(IContainer container) : base(container) { Init(); }
        protected ChoiceActionBase(Controller owner, string id, PredefinedCategory category) : base(owner, id, category) { Init(); }
        protected ChoiceActionBase(Controller owner, string id, string category) : base(owner, id, category) { Init(); }
        void Init()
        {
            Items = new ChoiceActionItemCollection();
            Items.CollectionChanged += (s, e) => OnItemsChanged();
        }
        public ChoiceActionItemCollection Items { get; private set; }
        public event EventHandler ItemsChanged;
        protected virtual void OnItemsChanged() { if (ItemsChanged != null) ItemsChanged(this, EventArgs.Empty); OnChanged("Items"); }
    }

    public class SingleChoiceActionExecuteEventArgs : SimpleActionExecuteEventArgs
    {
        public SingleChoiceActionExecuteEventArgs(ActionBase action, object currentObject, IList selectedObjects, ChoiceActionItem selectedChoiceActionItem)
            : base(action, currentObject, selectedObjects) { SelectedChoiceActionItem = selectedChoiceActionItem; }
        public ChoiceActionItem SelectedChoiceActionItem { get; private set; }
    }
    public delegate void SingleChoiceActionExecuteEventHandler(object sender, SingleChoiceActionExecuteEventArgs e);

    public class SingleChoiceAction : ChoiceActionBase
    {
        ChoiceActionItem selectedItem;
        public SingleChoiceAction() { }
        public SingleChoiceAction(IContainer container) : base(container) { }
        public SingleChoiceAction(Controller owner, string id, PredefinedCategory category) : base(owner, id, category) { }
        public SingleChoiceAction(Controller owner, string id, string category) : base(owner, id, category) { }
        public SingleChoiceActionItemType ItemType { get; set; }
        public bool ShowItemsOnClick { get; set; }
        public ChoiceActionItem SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (selectedItem == value) return;
                selectedItem = value;
                if (SelectedItemChanged != null) SelectedItemChanged(this, EventArgs.Empty);
                OnChanged("SelectedItem");
            }
        }
        public int SelectedIndex
        {
            get { return selectedItem == null ? -1 : Items.IndexOf(selectedItem); }
            set { SelectedItem = value >= 0 && value < Items.Count ? Items[value] : null; }
        }
        public event EventHandler SelectedItemChanged;
        public event SingleChoiceActionExecuteEventHandler Execute;
        public bool DoExecute(ChoiceActionItem selectedChoiceActionItem)
        {
            if (ItemType == SingleChoiceActionItemType.ItemIsMode) SelectedItem = selectedChoiceActionItem;
            var args = new SingleChoiceActionExecuteEventArgs(this, CurrentObjectOfContext, SelectedObjectsOfContext, selectedChoiceActionItem);
            return ExecuteCore(() => { if (Execute != null) Execute(this, args); }, args);
        }
    }

    public class CustomizePopupWindowParamsEventArgs : EventArgs
    {
        public CustomizePopupWindowParamsEventArgs(PopupWindowShowAction action, XafApplication application, DialogController dialogController)
        {
            Action = action; Application = application; DialogController = dialogController; Context = TemplateContext.PopupWindow;
        }
        public PopupWindowShowAction Action { get; private set; }
        public XafApplication Application { get; private set; }
        public View View { get; set; }
        public DialogController DialogController { get; set; }
        public TemplateContext Context { get; set; }
        public bool IsSizeable { get; set; }
    }
    public delegate void CustomizePopupWindowParamsEventHandler(object sender, CustomizePopupWindowParamsEventArgs e);

    public class PopupWindowShowActionExecuteEventArgs : SimpleActionExecuteEventArgs
    {
        public PopupWindowShowActionExecuteEventArgs(ActionBase action, object currentObject, IList selectedObjects, Window popupWindow)
            : base(action, currentObject, selectedObjects) { PopupWindow = popupWindow; }
        public Window PopupWindow { get; private set; }
        public View PopupWindowView { get { return PopupWindow == null ? null : PopupWindow.View; } }
        public object PopupWindowViewCurrentObject { get { return PopupWindowView == null ? null : PopupWindowView.CurrentObject; } }
        public IList PopupWindowViewSelectedObjects { get { return PopupWindowView == null ? new object[0] : PopupWindowView.SelectedObjects; } }
    }
    public delegate void PopupWindowShowActionExecuteEventHandler(object sender, PopupWindowShowActionExecuteEventArgs e);

    public class PopupWindowShowAction : ActionBase
    {
        public PopupWindowShowAction() { }
        public PopupWindowShowAction(IContainer container) : base(container) { }
        public PopupWindowShowAction(Controller owner, string id, PredefinedCategory category) : base(owner, id, category) { }
        public PopupWindowShowAction(Controller owner, string id, string category) : base(owner, id, category) { }
        public string AcceptButtonCaption { get; set; }
        public string CancelButtonCaption { get; set; }
        public event CustomizePopupWindowParamsEventHandler CustomizePopupWindowParams;
        public event PopupWindowShowActionExecuteEventHandler Execute;
        public event EventHandler Cancel;

        // Asks the handlers for the popup view, then shows it in a modal window with a DialogController; Execute runs on accept.
        public Window ShowPopupWindow()
        {
            XafApplication app = Application;
            if (!BeforeExecute()) return null;
            DialogController dc = app.CreateController<DialogController>();
            var args = new CustomizePopupWindowParamsEventArgs(this, app, dc);
            if (CustomizePopupWindowParams != null) CustomizePopupWindowParams(this, args);
            if (args.View == null) return null;
            dc = args.DialogController ?? dc;
            if (!string.IsNullOrEmpty(AcceptButtonCaption)) dc.AcceptAction.Caption = AcceptButtonCaption;
            if (!string.IsNullOrEmpty(CancelButtonCaption)) dc.CancelAction.Caption = CancelButtonCaption;
            var svp = new ShowViewParameters(args.View) { TargetWindow = TargetWindow.NewModalWindow, Context = args.Context };
            svp.Controllers.Add(dc);
            dc.Accepting += (s, e) => { if (!e.Cancel) RaiseExecute(dc.Window, e.AcceptActionArgs.ShowViewParameters); };
            dc.Cancelling += (s, e) => { if (Cancel != null) Cancel(this, EventArgs.Empty); };
            app.ShowViewStrategy.ShowView(svp, new ShowViewSource(Frame, this));
            return dc.Window;
        }
        public void DoExecute() { ShowPopupWindow(); }
        public void DoExecute(Window popupWindow) { RaiseExecute(popupWindow, null); }
        void RaiseExecute(Window popupWindow, ShowViewParameters target)
        {
            var args = new PopupWindowShowActionExecuteEventArgs(this, CurrentObjectOfContext, SelectedObjectsOfContext, popupWindow);
            if (Execute != null) Execute(this, args);
            ShowViewParameters svp = args.ShowViewParameters;
            if (svp.CreatedView == null) return;
            if (target != null && target.CreatedView == null) { target.CreatedView = svp.CreatedView; target.TargetWindow = svp.TargetWindow; target.Context = svp.Context; foreach (Controller c in svp.Controllers) target.Controllers.Add(c); }
            else Application.ShowViewStrategy.ShowView(svp, new ShowViewSource(Frame, this));
        }
    }
}
