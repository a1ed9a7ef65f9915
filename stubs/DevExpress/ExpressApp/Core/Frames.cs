// Stand-in for XAF frames, windows and the headless frame template: written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Templates;

namespace DevExpress.ExpressApp.Templates
{
    public interface IActionContainer
    {
        string ContainerId { get; }
        ReadOnlyCollection<ActionBase> Actions { get; }
        void Register(ActionBase action);
        void Clear();
    }
    public interface IFrameTemplate
    {
        ICollection<IActionContainer> GetContainers();
        IActionContainer DefaultContainer { get; }
        void SetView(View view);
    }
    public interface IWindowTemplate : IFrameTemplate
    {
        void SetCaption(string caption);
    }
    public interface ISupportActionsToolbarVisibility
    {
        void SetVisible(bool isVisible);
    }

    public class ActionContainer : IActionContainer
    {
        readonly List<ActionBase> actions = new List<ActionBase>();
        public ActionContainer(string containerId) { ContainerId = containerId; }
        public string ContainerId { get; private set; }
        public ReadOnlyCollection<ActionBase> Actions { get { return actions.AsReadOnly(); } }
        public void Register(ActionBase action) { if (action != null && !actions.Contains(action)) actions.Add(action); }
        public void Clear() { actions.Clear(); }
    }

    // Headless template: one action container per action category, filled from the frame's controllers.
    public class FrameTemplate : IWindowTemplate, ISupportActionsToolbarVisibility
    {
        readonly List<ActionContainer> containers = new List<ActionContainer>();
        public FrameTemplate(Frame frame)
        {
            Frame = frame;
            ToolbarVisible = true;
            foreach (string category in Enum.GetNames(typeof(DevExpress.Persistent.Base.PredefinedCategory))) GetContainer(category);
        }
        public Frame Frame { get; private set; }
        public string Caption { get; private set; }
        public bool ToolbarVisible { get; private set; }
        public View View { get; private set; }
        public ICollection<IActionContainer> GetContainers() { return containers.Cast<IActionContainer>().ToList(); }
        public IActionContainer DefaultContainer { get { return GetContainer("View"); } }
        public IActionContainer GetContainer(string id)
        {
            ActionContainer c = containers.FirstOrDefault(x => x.ContainerId == id);
            if (c == null) { c = new ActionContainer(id); containers.Add(c); }
            return c;
        }
        public virtual void SetView(View view)
        {
            View = view;
            foreach (ActionContainer c in containers) c.Clear();
            if (Frame == null) return;
            foreach (Controller controller in Frame.Controllers)
                foreach (ActionBase a in controller.Actions) GetContainer(string.IsNullOrEmpty(a.Category) ? "Unspecified" : a.Category).Register(a);
        }
        public void SetCaption(string caption) { Caption = caption; }
        public void SetVisible(bool isVisible) { ToolbarVisible = isVisible; }
    }
}

namespace DevExpress.ExpressApp
{
    public class Frame : IDisposable
    {
        readonly List<Controller> controllers = new List<Controller>();
        View view;

        public Frame(XafApplication application, TemplateContext context, params Controller[] controllers) : this(application, context, (IEnumerable<Controller>)controllers) { }
        public Frame(XafApplication application, TemplateContext context, IEnumerable<Controller> controllers)
        {
            Application = application;
            Context = context;
            if (controllers != null) RegisterControllers(controllers);
        }
        public XafApplication Application { get; private set; }
        public TemplateContext Context { get; set; }
        public View View { get { return view; } }
        public IFrameTemplate Template { get; private set; }
        public IList<Controller> Controllers { get { return controllers.AsReadOnly(); } }
        public bool IsDisposed { get; private set; }

        public event EventHandler ViewChanging;
        public event EventHandler ViewChanged;
        public event EventHandler TemplateChanged;
        public event EventHandler Disposing;

        public void RegisterController(Controller controller) { RegisterControllers(new[] { controller }); }
        public void RegisterControllers(IEnumerable<Controller> newControllers)
        {
            var added = newControllers.Where(c => c != null && !controllers.Contains(c)).ToList();
            controllers.AddRange(added);
            foreach (Controller c in added)
            {
                if (c.Application == null) c.Application = Application;
                c.SetFrame(this);
                var vc = c as ViewController;
                if (vc != null && view != null) vc.SetView(view);
                else c.UpdateActionsState();
            }
        }
        public T GetController<T>() where T : Controller { return controllers.OfType<T>().FirstOrDefault(); }
        public Controller GetController(Type controllerType) { return controllers.FirstOrDefault(c => controllerType.IsInstanceOfType(c)); }

        public void SetTemplate(IFrameTemplate template)
        {
            Template = template;
            if (TemplateChanged != null) TemplateChanged(this, EventArgs.Empty);
            if (template != null) template.SetView(view);
        }

        public void SetView(View newView) { SetView(newView, true); }
        // Controllers leave the old view first, then take the new one in registration order.
        public virtual void SetView(View newView, bool disposeOldView)
        {
            if (newView == view) return;
            View old = view;
            if (ViewChanging != null) ViewChanging(this, EventArgs.Empty);
            if (old != null) Unsubscribe(old);
            foreach (ViewController vc in controllers.OfType<ViewController>().ToList()) vc.SetView(null);
            view = newView;
            foreach (Controller c in controllers.ToList())
            {
                var vc = c as ViewController;
                if (vc != null) vc.SetView(newView); else c.UpdateActionsState();
            }
            if (newView != null) Subscribe(newView);
            if (Template != null) Template.SetView(newView);
            if (ViewChanged != null) ViewChanged(this, EventArgs.Empty);
            if (disposeOldView && old != null && !old.IsDisposed) old.Dispose();
        }
        void Subscribe(View v)
        {
            v.SelectionChanged += View_SelectionChanged;
            v.CurrentObjectChanged += View_SelectionChanged;
            if (v.ObjectSpace != null) v.ObjectSpace.ObjectChanged += ObjectSpace_ObjectChanged;
        }
        void Unsubscribe(View v)
        {
            v.SelectionChanged -= View_SelectionChanged;
            v.CurrentObjectChanged -= View_SelectionChanged;
            if (v.ObjectSpace != null) v.ObjectSpace.ObjectChanged -= ObjectSpace_ObjectChanged;
        }
        void View_SelectionChanged(object sender, EventArgs e) { UpdateSelection(); }
        void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e) { UpdateSelection(); }
        void UpdateSelection() { foreach (Controller c in controllers.ToList()) c.UpdateSelectionState(); }

        public virtual void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            if (Disposing != null) Disposing(this, EventArgs.Empty);
            View v = view;
            if (v != null) Unsubscribe(v);
            foreach (ViewController vc in controllers.OfType<ViewController>().ToList()) vc.SetView(null);
            foreach (Controller c in controllers.ToList()) c.Dispose();
            view = null;
            if (v != null && !v.IsDisposed) v.Dispose();
        }
        public override string ToString() { return GetType().Name + " " + Context + (view == null ? "" : " [" + view.Id + "]"); }
    }

    public class NestedFrame : Frame
    {
        public NestedFrame(XafApplication application, TemplateContext context, ViewItem viewItem, IEnumerable<Controller> controllers)
            : base(application, context, controllers) { ViewItem = viewItem; }
        public ViewItem ViewItem { get; private set; }
    }

    public class Window : Frame
    {
        bool closed;
        /// <summary>
        /// activateControllersImmediately is ignored in this stub: the controllers are registered
        /// and given the frame straight away either way. XAF uses this flag to decide whether the
        /// window activates its controllers at once.
        /// </summary>
        public Window(XafApplication application, TemplateContext context, IEnumerable<Controller> controllers, bool isMain, bool activateControllersImmediately)
            : base(application, context, null)
        {
            IsMain = isMain;
            if (controllers != null) RegisterControllers(controllers);
        }
        public bool IsMain { get; private set; }
        public virtual bool IsModal { get { return false; } }
        public bool IsClosed { get { return closed; } }
        public event CancelEventHandler Closing;
        public event EventHandler Closed;

        // The view's controls are created as soon as it is shown in a window.
        public override void SetView(View newView, bool disposeOldView)
        {
            View old = View;
            if (old != null) old.Closed -= View_Closed;
            base.SetView(newView, disposeOldView);
            if (newView != null && View == newView)
            {
                newView.Closed += View_Closed;
                if (!newView.IsControlCreated) newView.CreateControls();
            }
        }
        // The main window keeps the views it showed before: closing a view opened over another shows that one again,
        // a list read afresh.
        readonly Stack<View> previous = new Stack<View>();
        internal void ShowOver(View view) { if (View != null && view != View) previous.Push(View); SetView(view, false); }
        internal void ClearPrevious() { while (previous.Count > 0) { View v = previous.Pop(); if (!v.IsDisposed) v.Dispose(); } }
        void View_Closed(object sender, EventArgs e)
        {
            if (!IsMain) { Close(); return; }
            View back = null;
            while (previous.Count > 0 && (back == null || back.IsDisposed)) back = previous.Pop();
            if (back != null && back.IsDisposed) back = null;
            SetView(back);
            if (back is ListView) ((ListView)back).ShowCommittedChanges();
        }
        public override void Dispose() { ClearPrevious(); base.Dispose(); }
        public bool Close()
        {
            if (closed) return true;
            var e = new CancelEventArgs();
            if (Closing != null) Closing(this, e);
            if (e.Cancel) return false;
            closed = true;
            if (Closed != null) Closed(this, EventArgs.Empty);
            Dispose();
            return true;
        }
    }

    public class PopupWindow : Window
    {
        public PopupWindow(XafApplication application, TemplateContext context, IEnumerable<Controller> controllers)
            : base(application, context, controllers, false, true) { }
        public override bool IsModal { get { return true; } }
    }
}
