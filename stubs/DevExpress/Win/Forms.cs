// Stand-in for the XAF Windows Forms templates: plain forms that render windows, frames, actions and views (only created once WinApplication.Start runs).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Templates;
using DevExpress.ExpressApp.Win.Editors;
using ListView = DevExpress.ExpressApp.ListView;
using View = DevExpress.ExpressApp.View;

namespace DevExpress.ExpressApp.Win
{
    static class WinUI
    {
        public static void Run(WinApplication app)
        {
            System.Windows.Forms.Application.ThreadException += (s, e) => app.HandleException(e.Exception);
            ISecurityStrategyBase security = app.Security;
            if (security != null && security.NeedLogonParameters)
            {
                object parameters = security.LogonParameters;
                while (true)
                {
                    if (!ShowLogon(app, parameters)) return;
                    try { app.Logon(parameters); break; }
                    catch (Exception e) { app.HandleException(e); }
                }
            }
            else app.Logon(null);
            Window main = app.ShowViewStrategy.ShowStartupWindow();
            WindowForm form;
            if (main != null && WindowForm.Open.TryGetValue(main, out form)) System.Windows.Forms.Application.Run(form);
        }

        static bool ShowLogon(WinApplication app, object parameters)
        {
            Window window = app.CreateLogonWindow(parameters);
            bool accepted = false;
            DialogController dc = window.GetController<DialogController>();
            if (dc != null) dc.AcceptAction.ExecuteCompleted += (s, e) => accepted = true;
            using (var form = new WindowForm(app, window)) form.ShowDialog();
            if (!window.IsClosed) window.Close();
            return accepted;
        }

        public static void ShowWindow(WinApplication app, Window window, bool isModal)
        {
            if (window.IsClosed) return;
            var form = new WindowForm(app, window);
            // A new window is owned by the main window, so it stays in front when the dialog that opened it closes.
            if (!isModal) { form.Show(window.IsMain ? null : MainForm); return; }
            Form owner = Owner;
            using (form) { if (owner != null) form.ShowDialog(owner); else form.ShowDialog(); }
        }

        static Form MainForm { get { return WindowForm.Open.Where(w => w.Key.IsMain).Select(w => w.Value).FirstOrDefault(); } }
        static Form Owner { get { return Form.ActiveForm ?? WindowForm.Open.Values.LastOrDefault(f => f.Visible && !f.IsDisposed); } }

        // Editors write their pending text before any action runs; errors go to HandleException.
        public static void RunAction(WinApplication app, Action action)
        {
            try { EditorBinding.FlushAll(); action(); }
            catch (Exception e) { app.HandleException(e); }
        }

        // A report's preview: the stand-in has no renderer, so the window lists the report's rows in the columns of the data type's list view.
        public static void ShowPreview(WinApplication app, DevExpress.ExpressApp.Reports.XafReport report)
        {
            var form = new Form { Text = report.Name + " - " + app.Title, Size = new Size(900, 500), StartPosition = FormStartPosition.CenterScreen };
            var grid = new DataGridView { Dock = DockStyle.Fill, ReadOnly = true, AllowUserToAddRows = false, RowHeadersVisible = false, BackgroundColor = SystemColors.Window };
            IModelClass c = report.DataType == null ? null : app.Model.BOModel.GetClass(report.DataType);
            List<IModelColumn> columns = c == null || c.DefaultListView == null ? new List<IModelColumn>()
                : c.DefaultListView.Columns.Where(col => col.Index >= 0).OrderBy(col => col.Index).ToList();
            if (columns.Count == 0) grid.Columns.Add("Row", report.Name);
            foreach (IModelColumn col in columns) grid.Columns.Add(col.Id, col.Caption);
            Func<object, string> text = DevExpress.ExpressApp.Utils.CaptionHelper.GetDisplayText;
            foreach (object row in report.Rows ?? new object[0])
                grid.Rows.Add(columns.Count == 0 ? new object[] { text(row) }
                    : columns.Select(col => { var m = c.TypeInfo.FindMember(col.PropertyName); return (object)(m == null ? "" : text(m.GetValue(row))); }).ToArray());
            form.Controls.Add(grid);
            // Owned by the main window: the dialog that asked for the report closes right after.
            form.Show(MainForm);
        }

        public static bool Confirm(WinApplication app, string message)
        {
            return MessageBox.Show(Owner, message, app.Title, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
        }

        public static void ShowError(WinApplication app, Exception e)
        {
            Exception shown = e is System.Reflection.TargetInvocationException && e.InnerException != null ? e.InnerException : e;
            Console.Error.WriteLine(e);
            MessageBox.Show(Owner, shown.Message, app.Title ?? "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        /// <summary>
        /// The model differences open as raw XML in a text box, and the text is only checked to
        /// parse before it is written, so text that is not well-formed XML throws before the file
        /// changes; XAF opens its Model Editor instead.
        /// </summary>
        public static void EditModel(WinApplication app)
        {
            string path = app.UserModelDifferenceFilePath;
            using (var form = new Form { Text = "Model differences - " + path, Size = new Size(700, 500), StartPosition = FormStartPosition.CenterParent })
            {
                var text = new TextBox { Multiline = true, ScrollBars = ScrollBars.Both, WordWrap = false, AcceptsReturn = true, AcceptsTab = true, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };
                text.Text = File.Exists(path) ? File.ReadAllText(path) : "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Application>\r\n</Application>\r\n";
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
                var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
                var save = new Button { Text = "Save", DialogResult = DialogResult.OK };
                buttons.Controls.Add(cancel); buttons.Controls.Add(save);
                form.Controls.Add(text); form.Controls.Add(buttons); text.BringToFront();
                form.CancelButton = cancel;
                if (form.ShowDialog(Owner) != DialogResult.OK) return;
                System.Xml.Linq.XDocument.Parse(text.Text);
                File.WriteAllText(path, text.Text);
                MessageBox.Show(form, "The model changes apply at the next start.", app.Title);
            }
        }
    }

    // A window: its frame (toolbar + view), the navigation tree in the main window, OK/Cancel of its DialogController in popups.
    class WindowForm : Form
    {
        internal static readonly Dictionary<Window, WindowForm> Open = new Dictionary<Window, WindowForm>();
        readonly WinApplication app;
        readonly Window window;
        readonly DialogController dialog;
        readonly Button okButton, cancelButton;
        readonly TreeView navigation;
        readonly ShowNavigationItemController nav;
        bool closedByModel, closingByForm;

        public WindowForm(WinApplication app, Window window)
        {
            this.app = app;
            this.window = window;
            Text = app.Title;
            bool popup = window.IsModal || window.Context == TemplateContext.LogonWindow;
            // Each kind of window gets a fixed size here; XAF restores a form's size and position
            // from the model differences.
            Size = window.IsMain ? new Size(1100, 720) : window.Context == TemplateContext.LogonWindow ? new Size(420, 220) : new Size(800, 560);
            StartPosition = popup ? FormStartPosition.CenterParent : FormStartPosition.CenterScreen;
            var frameView = new FrameView(app, window, window.IsMain) { Dock = DockStyle.Fill };
            Controls.Add(frameView);
            nav = window.IsMain ? window.GetController<ShowNavigationItemController>() : null;
            if (nav != null)
            {
                // Navigation is a plain tree of the active items; XAF's Windows templates use a
                // navigation bar or accordion control.
                navigation = new TreeView { Dock = DockStyle.Left, Width = 230, HideSelection = false };
                navigation.AfterSelect += Navigation_AfterSelect;
                Controls.Add(new Splitter { Dock = DockStyle.Left });
                Controls.Add(navigation);
                nav.ItemsInitialized += Nav_ItemsInitialized;
                FillNavigation();
            }
            dialog = window.GetController<DialogController>();
            if (dialog != null)
            {
                var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 38, Padding = new Padding(4) };
                cancelButton = new Button { Text = dialog.CancelAction.Caption, AutoSize = true };
                okButton = new Button { Text = dialog.AcceptAction.Caption, AutoSize = true };
                cancelButton.Click += (s, e) => WinUI.RunAction(app, () => dialog.CancelAction.DoExecute());
                okButton.Click += (s, e) => WinUI.RunAction(app, () => dialog.AcceptAction.DoExecute());
                buttons.Controls.Add(cancelButton);
                buttons.Controls.Add(okButton);
                Controls.Add(buttons);
                AcceptButton = okButton;
            }
            frameView.BringToFront();
            window.Closed += Window_Closed;
            Open[window] = this;
            System.Windows.Forms.Application.Idle += OnIdle;
            OnIdle(this, EventArgs.Empty);
        }

        void Nav_ItemsInitialized(object sender, EventArgs e) { FillNavigation(); }
        void FillNavigation()
        {
            navigation.BeginUpdate();
            navigation.Nodes.Clear();
            AddNavigationNodes(navigation.Nodes, nav.ShowNavigationItemAction.Items);
            navigation.ExpandAll();
            navigation.EndUpdate();
        }
        static void AddNavigationNodes(TreeNodeCollection nodes, ChoiceActionItemCollection items)
        {
            foreach (ChoiceActionItem item in items)
            {
                if (!item.Active.ResultValue) continue;
                TreeNode node = nodes.Add(item.Caption);
                node.Tag = item;
                AddNavigationNodes(node.Nodes, item.Items);
            }
        }
        void Navigation_AfterSelect(object sender, TreeViewEventArgs e)
        {
            var item = e.Node.Tag as ChoiceActionItem;
            var model = item == null ? null : item.Data as IModelNavigationItem;
            if (e.Action == TreeViewAction.Unknown || item == null || (model != null && model.View == null)) return;
            WinUI.RunAction(app, () => nav.ShowNavigationItemAction.DoExecute(item));
        }
        static TreeNode FindNode(TreeNodeCollection nodes, object tag)
        {
            foreach (TreeNode n in nodes)
            {
                if (n.Tag == tag) return n;
                TreeNode found = FindNode(n.Nodes, tag);
                if (found != null) return found;
            }
            return null;
        }

        void OnIdle(object sender, EventArgs e)
        {
            if (IsDisposed || window.IsDisposed) return;
            var template = window.Template as FrameTemplate;
            string caption = template != null && !string.IsNullOrEmpty(template.Caption) ? template.Caption : window.View != null ? window.View.Caption : app.Title;
            if (Text != caption) Text = caption;
            if (dialog != null)
            {
                Sync(okButton, dialog.AcceptAction);
                Sync(cancelButton, dialog.CancelAction);
            }
            if (navigation != null)
            {
                navigation.Visible = nav.ShowNavigationItemAction.Active.ResultValue;
                ChoiceActionItem selected = nav.ShowNavigationItemAction.SelectedItem;
                if (selected != null && (navigation.SelectedNode == null || navigation.SelectedNode.Tag != selected))
                {
                    TreeNode node = FindNode(navigation.Nodes, selected);
                    if (node != null) navigation.SelectedNode = node;
                }
            }
        }
        static void Sync(Button button, ActionBase action)
        {
            button.Visible = action.Active.ResultValue;
            button.Enabled = action.Enabled.ResultValue;
            if (button.Text != action.Caption) button.Text = action.Caption;
        }

        protected override void OnFormClosing(FormClosingEventArgs e)
        {
            base.OnFormClosing(e);
            if (e.Cancel || closedByModel) return;
            // Closed by its title bar: the editor being typed in writes its text first, as before an action.
            EditorBinding.FlushAll();
            closingByForm = true;
            try { if (!window.Close()) e.Cancel = true; }
            finally { closingByForm = false; }
        }
        void Window_Closed(object sender, EventArgs e)
        {
            closedByModel = true;
            if (!closingByForm && !IsDisposed) Close();
        }
        protected override void OnFormClosed(FormClosedEventArgs e)
        {
            System.Windows.Forms.Application.Idle -= OnIdle;
            window.Closed -= Window_Closed;
            if (nav != null) nav.ItemsInitialized -= Nav_ItemsInitialized;
            Open.Remove(window);
            base.OnFormClosed(e);
            if (window.IsMain) app.Exit();
        }
    }

    // A frame: a toolbar with the active actions of its controllers over the control of its view.
    class FrameView : Panel
    {
        readonly WinApplication app;
        readonly Frame frame;
        readonly bool isMain;
        readonly ToolStrip toolbar;
        readonly Panel host;
        IViewRenderer renderer;
        string signature;

        public FrameView(WinApplication app, Frame frame, bool isMain)
        {
            this.app = app;
            this.frame = frame;
            this.isMain = isMain;
            toolbar = new ToolStrip { Dock = DockStyle.Top, GripStyle = ToolStripGripStyle.Hidden, LayoutStyle = ToolStripLayoutStyle.Flow };
            host = new Panel { Dock = DockStyle.Fill };
            Controls.Add(host);
            Controls.Add(toolbar);
            host.BringToFront();
            frame.ViewChanged += Frame_ViewChanged;
            System.Windows.Forms.Application.Idle += OnIdle;
            ShowView();
        }
        void Frame_ViewChanged(object sender, EventArgs e) { ShowView(); }
        void ShowView()
        {
            if (renderer != null) renderer.Dispose();
            renderer = null;
            foreach (Control c in host.Controls.Cast<Control>().ToList()) c.Dispose();
            signature = null;
            View view = frame.View;
            if (view != null)
            {
                if (!view.IsControlCreated) view.CreateControls();
                renderer = ViewRenderers.Create(app, frame, view);
                renderer.Control.Dock = DockStyle.Fill;
                host.Controls.Add(renderer.Control);
            }
            OnIdle(this, EventArgs.Empty);
        }

        // Every window shows the active actions of its controllers (a dialog's OK/Cancel are buttons); the logon window shows none.
        List<ActionBase> ToolbarActions()
        {
            var window = frame as Window;
            if (window != null && window.Context == TemplateContext.LogonWindow) return new List<ActionBase>();
            var dialog = frame.GetController<DialogController>();
            var nav = frame.GetController<ShowNavigationItemController>();
            IEnumerable<ActionBase> all = frame.Template == null ? Enumerable.Empty<ActionBase>() : frame.Template.GetContainers().SelectMany(c => c.Actions);
            // Every active action of the frame's controllers and template containers lands on one
            // flat toolbar, split only by category separators; XAF's templates place each action
            // in the container that matches its category, so some go to menus or are not shown.
            return all.Concat(frame.Controllers.SelectMany(c => c.Actions)).Distinct()
                .Where(a => a.Active.ResultValue && (dialog == null || (a != dialog.AcceptAction && a != dialog.CancelAction)) && !(isMain && nav != null && a == nav.ShowNavigationItemAction))
                .ToList();
        }
        static string Signature(ActionBase a)
        {
            var choice = a as ChoiceActionBase;
            return a.Id + "=" + a.Caption + (choice == null ? "" : "[" + ItemsSignature(choice.Items) + "]");
        }
        static string ItemsSignature(ChoiceActionItemCollection items)
        {
            return string.Join(",", items.Where(i => i.Active.ResultValue).Select(i => i.Caption + (i.Items.Count > 0 ? "(" + ItemsSignature(i.Items) + ")" : "")));
        }

        void OnIdle(object sender, EventArgs e)
        {
            if (IsDisposed || frame.IsDisposed) return;
            var template = frame.Template as FrameTemplate;
            List<ActionBase> actions = ToolbarActions();
            string current = string.Join("|", actions.Select(Signature));
            if (current != signature) { signature = current; Toolbar.Fill(app, toolbar, actions); }
            Toolbar.UpdateState(toolbar);
            toolbar.Visible = toolbar.Items.Count > 0 && (template == null || template.ToolbarVisible);
            if (renderer != null) renderer.Sync();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                frame.ViewChanged -= Frame_ViewChanged;
                System.Windows.Forms.Application.Idle -= OnIdle;
                if (renderer != null) renderer.Dispose();
                renderer = null;
            }
            base.Dispose(disposing);
        }
    }

    static class Toolbar
    {
        public static void Fill(WinApplication app, ToolStrip strip, IList<ActionBase> actions)
        {
            foreach (ToolStripItem old in strip.Items.Cast<ToolStripItem>().ToList()) old.Dispose();
            strip.Items.Clear();
            string category = null;
            foreach (ActionBase action in actions)
            {
                if (category != null && action.Category != category) strip.Items.Add(new ToolStripSeparator());
                category = action.Category;
                string caption = action.Caption;
                var simple = action as SimpleAction;
                var popup = action as PopupWindowShowAction;
                var choice = action as SingleChoiceAction;
                var parametrized = action as ParametrizedAction;
                if (simple != null || popup != null)
                {
                    var button = new ToolStripButton(caption) { Tag = action, ToolTipText = action.ToolTip };
                    button.Click += (s, e) => WinUI.RunAction(app, () => { if (simple != null) simple.DoExecute(); else popup.DoExecute(); });
                    strip.Items.Add(button);
                }
                else if (choice != null)
                {
                    var dropDown = new ToolStripDropDownButton(caption) { Tag = action, ToolTipText = action.ToolTip };
                    AddChoiceItems(app, dropDown.DropDownItems, choice.Items, choice);
                    strip.Items.Add(dropDown);
                }
                else if (parametrized != null)
                {
                    // The parameter is always typed as text and handed to DoExecute as a string;
                    // XAF's templates show an editor for the action's value type.
                    var box = new TextBox { Width = 140, MinimumSize = new Size(140, 0), Text = Convert.ToString(parametrized.Value) };
                    var text = new ToolStripControlHost(box) { Tag = action, ToolTipText = parametrized.NullValuePrompt ?? action.ToolTip };
                    var button = new ToolStripButton(parametrized.ShortCaption ?? caption) { Tag = action, ToolTipText = action.ToolTip };
                    Action run = () => WinUI.RunAction(app, () => parametrized.DoExecute(box.Text));
                    button.Click += (s, e) => run();
                    box.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { e.SuppressKeyPress = true; run(); } };
                    strip.Items.Add(text);
                    strip.Items.Add(button);
                }
            }
        }
        static void AddChoiceItems(WinApplication app, ToolStripItemCollection target, ChoiceActionItemCollection items, SingleChoiceAction action)
        {
            foreach (ChoiceActionItem item in items)
            {
                if (!item.Active.ResultValue) continue;
                var menu = new ToolStripMenuItem(item.Caption) { Enabled = item.Enabled.ResultValue, ToolTipText = item.ToolTip };
                menu.Checked = action.ItemType == SingleChoiceActionItemType.ItemIsMode && action.SelectedItem == item;
                if (item.Items.Count > 0) AddChoiceItems(app, menu.DropDownItems, item.Items, action);
                else menu.Click += (s, e) => WinUI.RunAction(app, () => action.DoExecute(item));
                target.Add(menu);
            }
        }
        public static void UpdateState(ToolStrip strip)
        {
            foreach (ToolStripItem item in strip.Items)
            {
                var action = item.Tag as ActionBase;
                if (action != null && item.Enabled != action.Enabled.ResultValue) item.Enabled = action.Enabled.ResultValue;
            }
        }
    }
}
