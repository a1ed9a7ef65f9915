// Stand-in for XAF ShowViewParameters and the headless ShowViewStrategy: written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.SystemModule;

namespace DevExpress.ExpressApp
{
    public class ShowViewParameters
    {
        public ShowViewParameters() { Controllers = new List<Controller>(); CreateAllControllers = true; Context = TemplateContext.Undefined; }
        public ShowViewParameters(View view) : this() { CreatedView = view; }
        public View CreatedView { get; set; }
        public TargetWindow TargetWindow { get; set; }
        public TemplateContext Context { get; set; }
        public List<Controller> Controllers { get; private set; }
        public NewWindowTarget NewWindowTarget { get; set; }
        public bool CreateAllControllers { get; set; }
        public void Assign(ShowViewParameters source)
        {
            CreatedView = source.CreatedView; TargetWindow = source.TargetWindow; Context = source.Context;
            NewWindowTarget = source.NewWindowTarget; CreateAllControllers = source.CreateAllControllers;
            Controllers.Clear(); Controllers.AddRange(source.Controllers);
        }
    }

    public class ShowViewSource
    {
        public ShowViewSource(Frame sourceFrame, ActionBase sourceAction) { SourceFrame = sourceFrame; SourceAction = sourceAction; }
        public Frame SourceFrame { get; private set; }
        public ActionBase SourceAction { get; private set; }
        public View SourceView { get { return SourceFrame == null ? null : SourceFrame.View; } }
    }

    public class WindowEventArgs : EventArgs
    {
        public WindowEventArgs(Window window) { Window = window; }
        public Window Window { get; private set; }
    }

    // Keeps the open windows; ShowWindow is the hook a UI layer overrides to display them.
    public class ShowViewStrategyBase
    {
        readonly List<Window> windows = new List<Window>();
        /// <summary>
        /// This class can be created and used directly. In XAF, ShowViewStrategyBase is abstract,
        /// and each UI platform supplies the strategy that actually displays windows.
        /// </summary>
        public ShowViewStrategyBase(XafApplication application) { Application = application; }
        public XafApplication Application { get; private set; }
        public IList<Window> Windows { get { return windows.ToList().AsReadOnly(); } }
        public Window LastShownWindow { get { return windows.LastOrDefault(); } }
        public event EventHandler<WindowEventArgs> WindowShown;
        public event EventHandler<WindowEventArgs> WindowClosed;

        public virtual void ShowView(ShowViewParameters parameters, ShowViewSource showViewSource)
        {
            View view = parameters.CreatedView;
            if (view == null) return;
            Frame source = showViewSource == null ? null : showViewSource.SourceFrame;
            if (source != null && source.IsDisposed) source = null;
            TargetWindow target = parameters.TargetWindow;
            if (target == TargetWindow.Default || target == TargetWindow.Current)
            {
                Window sourceWindow = source as Window;
                var nested = source as NestedFrame;
                // A list inside a modal window opens its windows modal over it, else they would open behind it.
                if (source != null && sourceWindow == null && target == TargetWindow.Default)
                    target = nested != null && windows.Any(w => w.IsModal && w.View == nested.ViewItem.View) ? TargetWindow.NewModalWindow : TargetWindow.NewWindow;
                else if (sourceWindow != null && sourceWindow.IsModal && target == TargetWindow.Default) target = TargetWindow.NewModalWindow;
                else
                {
                    Frame frame = source ?? (Frame)Application.MainWindow;
                    if (frame == null) frame = ShowStartupWindow();
                    frame.RegisterControllers(parameters.Controllers);
                    // In the main window a view opened from the shown one comes back to it when closed; navigation starts afresh.
                    var main = frame as Window;
                    bool navigation = showViewSource != null && showViewSource.SourceAction != null && showViewSource.SourceAction.Controller is ShowNavigationItemController;
                    if (main != null && main.IsMain && !navigation) main.ShowOver(view);
                    else { if (main != null && main.IsMain) main.ClearPrevious(); frame.SetView(view); }
                    OnViewShown(frame);
                    return;
                }
            }
            Window window = target == TargetWindow.NewModalWindow
                ? Application.CreatePopupWindow(parameters.Context == TemplateContext.Undefined ? TemplateContext.PopupWindow : parameters.Context, parameters.Controllers, parameters.CreateAllControllers)
                : Application.CreateWindow(parameters.Context == TemplateContext.Undefined ? TemplateContext.View : parameters.Context, parameters.Controllers, false, parameters.CreateAllControllers);
            window.SetView(view);
            AddWindow(window);
            ShowWindow(window, target == TargetWindow.NewModalWindow, source);
        }

        public virtual Window ShowStartupWindow()
        {
            Window main = Application.MainWindow;
            if (main == null || main.IsClosed)
            {
                main = Application.CreateWindow(TemplateContext.ApplicationWindow, null, true);
                Application.SetMainWindow(main);
                AddWindow(main);
                ShowWindow(main, false, null);
                ShowNavigationItemController nav = main.GetController<ShowNavigationItemController>();
                if (nav != null && main.View == null) nav.ShowStartupNavigationItem();
            }
            return main;
        }

        protected void AddWindow(Window window)
        {
            if (windows.Contains(window)) return;
            windows.Add(window);
            window.Closed += Window_Closed;
        }
        void Window_Closed(object sender, EventArgs e)
        {
            var w = (Window)sender;
            windows.Remove(w);
            if (w == Application.MainWindow) Application.SetMainWindow(null);
            OnWindowClosed(w);
            if (WindowClosed != null) WindowClosed(this, new WindowEventArgs(w));
        }
        protected virtual void OnWindowClosed(Window window) { }
        protected virtual void OnViewShown(Frame frame) { }
        // Headless: nothing to display; the window stays open in Windows until closed.
        protected virtual void ShowWindow(Window window, bool isModal, Frame sourceFrame)
        {
            if (WindowShown != null) WindowShown(this, new WindowEventArgs(window));
        }
        public virtual void CloseAllWindows()
        {
            foreach (Window w in windows.ToList().AsEnumerable().Reverse()) w.Close();
        }
    }
}
