// Stand-in for XAF controllers (Controller, ViewController, WindowController): written from the callers in BeltaTia.
using System;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Utils;

namespace DevExpress.ExpressApp
{
    public class Controller : Component
    {
        public const string FrameAssignedKey = "Frame is assigned";
        bool isActive;

        public Controller()
        {
            Active = new BoolList(true);
            Active.SetItemValue(FrameAssignedKey, false);
            Actions = new ActionList(this);
            Active.ResultValueChanged += (s, e) => OnActiveChanged();
        }
        public BoolList Active { get; private set; }
        public ActionList Actions { get; private set; }
        public Frame Frame { get; private set; }
        public XafApplication Application { get; set; }
        public virtual string Name { get { return GetType().FullName; } }
        public bool IsActive { get { return isActive; } }

        public event EventHandler Activated;
        public event EventHandler Deactivated;
        public event EventHandler FrameAssigned;
        public event EventHandler AfterConstruction;

        protected virtual void OnActivated() { }
        protected virtual void OnDeactivated() { }
        protected virtual void OnFrameAssigned() { if (FrameAssigned != null) FrameAssigned(this, EventArgs.Empty); }
        protected virtual void OnAfterConstruction() { if (AfterConstruction != null) AfterConstruction(this, EventArgs.Empty); }
        internal void RaiseAfterConstruction() { OnAfterConstruction(); }

        protected void RegisterActions(IContainer container)
        {
            if (container == null) return;
            foreach (ActionBase a in container.Components.OfType<ActionBase>()) Actions.Add(a);
        }
        protected void RegisterActions(params ActionBase[] actions) { foreach (ActionBase a in actions) Actions.Add(a); }
        internal void OnActionAdded(ActionBase action)
        {
            action.Controller = this;
            action.Active.SetItemValue(ActionBase.ControllerActiveKey, isActive);
            if (Frame != null) UpdateActionState(action);
        }

        public void SetFrame(Frame frame)
        {
            Frame = frame;
            if (frame != null && Application == null) Application = frame.Application;
            OnFrameAssigned();
            UpdateActivity();
        }

        // Re-evaluates the activation keys that depend on the frame and its view.
        internal virtual void UpdateActivity()
        {
            Active.SetItemValue(FrameAssignedKey, Frame != null);
        }
        internal virtual void UpdateActionState(ActionBase action)
        {
            action.UpdateTargetState(Frame == null ? null : Frame.View);
        }
        internal void UpdateActionsState()
        {
            foreach (ActionBase a in Actions.ToList()) UpdateActionState(a);
        }
        internal void UpdateSelectionState()
        {
            View v = Frame == null ? null : Frame.View;
            foreach (ActionBase a in Actions.ToList()) a.UpdateSelectionState(v);
        }

        void OnActiveChanged()
        {
            bool value = Active.ResultValue;
            if (value == isActive) return;
            isActive = value;
            if (value)
            {
                foreach (ActionBase a in Actions.ToList()) a.Active.SetItemValue(ActionBase.ControllerActiveKey, true);
                OnActivated();
                if (Activated != null) Activated(this, EventArgs.Empty);
                AfterActivated();
            }
            else
            {
                BeforeDeactivated();
                OnDeactivated();
                if (Deactivated != null) Deactivated(this, EventArgs.Empty);
                foreach (ActionBase a in Actions.ToList()) a.Active.SetItemValue(ActionBase.ControllerActiveKey, false);
            }
        }
        internal virtual void AfterActivated() { }
        internal virtual void BeforeDeactivated() { }

        protected override void Dispose(bool disposing)
        {
            if (disposing && isActive) Active.SetItemValue("Disposed", false);
            base.Dispose(disposing);
        }
        public override string ToString() { return Name; }
    }

    public class ViewController : Controller
    {
        public const string ViewAssignedKey = "View is assigned";
        string targetViewId;
        Type targetObjectType, typeOfView;
        ViewType targetViewType = ViewType.Any;
        Nesting targetViewNesting = Nesting.Any;
        View view;

        public ViewController() { Active.SetItemValue(ViewAssignedKey, false); }
        public View View { get { return view; } }
        public IObjectSpace ObjectSpace { get { return view == null ? null : view.ObjectSpace; } }
        public string TargetViewId { get { return targetViewId; } set { targetViewId = value; UpdateActivity(); } }
        public Type TargetObjectType { get { return targetObjectType; } set { targetObjectType = value; UpdateActivity(); } }
        public ViewType TargetViewType { get { return targetViewType; } set { targetViewType = value; UpdateActivity(); } }
        public Nesting TargetViewNesting { get { return targetViewNesting; } set { targetViewNesting = value; UpdateActivity(); } }
        public Type TypeOfView { get { return typeOfView; } set { typeOfView = value; UpdateActivity(); } }

        public event EventHandler ViewControlsCreated;
        public event EventHandler ViewChanged;
        public event EventHandler ViewChanging;

        protected virtual void OnViewControlsCreated() { if (ViewControlsCreated != null) ViewControlsCreated(this, EventArgs.Empty); }
        /// <summary>
        /// The newView argument is ignored and handlers get EventArgs.Empty, whereas XAF raises
        /// ViewChanging with a ViewChangingEventArgs that carries the incoming view.
        /// </summary>
        protected virtual void OnViewChanging(View newView) { if (ViewChanging != null) ViewChanging(this, EventArgs.Empty); }
        protected virtual void OnViewChanged() { if (ViewChanged != null) ViewChanged(this, EventArgs.Empty); }
        protected virtual void UpdateActionActivity(ActionBase action) { action.UpdateTargetState(View); }
        internal override void UpdateActionState(ActionBase action) { UpdateActionActivity(action); }

        public void SetView(View newView)
        {
            if (newView == view && newView != null) return;
            OnViewChanging(newView);
            Active.SetItemValue(ViewAssignedKey, false);
            view = newView;
            OnViewChanged();
            if (Frame != null) UpdateActionsState();
            UpdateActivity();
        }

        internal override void UpdateActivity()
        {
            Active.BeginUpdate();
            Active.SetItemValue(FrameAssignedKey, Frame != null);
            Active.SetItemValue("ViewType", ViewTargets.FitsViewType(targetViewType, view));
            Active.SetItemValue("ObjectType", ViewTargets.FitsObjectType(targetObjectType, view));
            Active.SetItemValue("ViewId", ViewTargets.FitsViewId(targetViewId, view));
            Active.SetItemValue("TypeOfView", ViewTargets.FitsTypeOfView(typeOfView, view));
            Active.SetItemValue("Nesting", ViewTargets.FitsNesting(targetViewNesting, view));
            Active.SetItemValue(ViewAssignedKey, view != null);
            Active.EndUpdate();
        }

        internal override void AfterActivated()
        {
            if (view == null) return;
            view.ControlsCreated += View_ControlsCreated;
            if (view.IsControlCreated) OnViewControlsCreated();
        }
        internal override void BeforeDeactivated() { if (view != null) view.ControlsCreated -= View_ControlsCreated; }
        void View_ControlsCreated(object sender, EventArgs e) { OnViewControlsCreated(); }
    }

    public class ViewController<ViewType> : ViewController where ViewType : View
    {
        public ViewController() { TypeOfView = typeof(ViewType); }
        public new ViewType View { get { return (ViewType)base.View; } }
    }

    public class ObjectViewController<ViewType, ObjectType> : ViewController<ViewType> where ViewType : ObjectView
    {
        public ObjectViewController() { TargetObjectType = typeof(ObjectType); }
    }

    public class WindowController : Controller
    {
        WindowType targetWindowType = WindowType.Any;
        public WindowType TargetWindowType { get { return targetWindowType; } set { targetWindowType = value; UpdateActivity(); } }
        public Window Window { get { return Frame as Window; } }
        internal override void UpdateActivity()
        {
            Active.BeginUpdate();
            Active.SetItemValue(FrameAssignedKey, Frame != null);
            Window w = Frame as Window;
            bool fits = w != null && (targetWindowType == WindowType.Any || (targetWindowType == WindowType.Main) == w.IsMain);
            Active.SetItemValue("Window type", fits);
            Active.EndUpdate();
        }
    }
}
