// Stand-in for the XAF Windows Forms view controls: plain WinForms controls drawn from the non-visual list editors and property editors.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.TreeListEditors.Win;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp.Win.SystemModule;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;
using DevExpress.ExpressApp.Scheduler.Win;
using DevExpress.XtraScheduler;
using ListView = DevExpress.ExpressApp.ListView;
using View = DevExpress.ExpressApp.View;

namespace DevExpress.ExpressApp.Win
{
    interface IViewRenderer : IDisposable
    {
        Control Control { get; }
        void Sync();
    }

    static class ViewRenderers
    {
        public static IViewRenderer Create(WinApplication app, Frame frame, View view)
        {
            var lv = view as ListView;
            if (lv != null && lv.Editor is GridListEditor) return new GridRenderer(app, frame, lv);
            if (lv != null && lv.Editor is TreeListEditor) return new TreeRenderer(app, lv);
            if (lv != null && lv.Editor is SchedulerListEditor) return new SchedulerRenderer(app, lv);
            if (view is DetailView) return new DetailRenderer(app, frame, (DetailView)view);
            return new LabelRenderer(view.Caption);
        }
    }

    class LabelRenderer : IViewRenderer
    {
        public LabelRenderer(string text) { Control = new Label { Text = text }; }
        public Control Control { get; private set; }
        public void Sync() { }
        public void Dispose() { }
    }

    // ListView + GridListEditor: a virtual-mode DataGridView over the GridView's rows (its sort order, row styles and view caption).
    class GridRenderer : IViewRenderer
    {
        readonly WinApplication app;
        readonly Frame frame;
        readonly ListView view;
        readonly GridListEditor editor;
        readonly GridView gridView;
        readonly Panel panel = new Panel();
        readonly Label caption = new Label { Dock = DockStyle.Top, Height = 24, TextAlign = ContentAlignment.MiddleLeft, Visible = false };
        readonly DataGridView grid;
        readonly Dictionary<long, XtraGrid.AppearanceObject> styles = new Dictionary<long, XtraGrid.AppearanceObject>();
        List<GridColumn> columns = new List<GridColumn>();
        bool syncing;

        public GridRenderer(WinApplication app, Frame frame, ListView view)
        {
            this.app = app;
            this.frame = frame;
            this.view = view;
            editor = (GridListEditor)view.Editor;
            gridView = editor.GridView;
            caption.Font = new Font(caption.Font, FontStyle.Bold);
            // Cells can never be edited in place, because ReadOnly is fixed to true whatever the
            // list view allows. XAF's grid list editor supports inline editing where the list
            // view's model allows edit.
            grid = new DataGridView
            {
                Dock = DockStyle.Fill, VirtualMode = true, ReadOnly = true, AllowUserToAddRows = false, AllowUserToDeleteRows = false,
                AllowUserToResizeRows = false, SelectionMode = DataGridViewSelectionMode.FullRowSelect, MultiSelect = gridView.OptionsSelection.MultiSelect,
                RowHeadersVisible = false, BackgroundColor = SystemColors.Window
            };
            panel.Controls.Add(grid);
            panel.Controls.Add(caption);
            grid.BringToFront();
            grid.CellValueNeeded += Grid_CellValueNeeded;
            grid.CellFormatting += Grid_CellFormatting;
            grid.ColumnHeaderMouseClick += (s, e) => gridView.ToggleSort(columns[e.ColumnIndex]);
            grid.SelectionChanged += Grid_SelectionChanged;
            grid.CellEnter += (s, e) => { if (!syncing && e.ColumnIndex >= 0 && e.ColumnIndex < columns.Count) gridView.FocusedColumn = columns[e.ColumnIndex]; };
            grid.CellDoubleClick += (s, e) => { if (e.RowIndex >= 0) Process(); };
            grid.KeyDown += (s, e) => { if (e.KeyCode == Keys.Enter) { e.Handled = true; Process(); } };
            gridView.DataChanged += GridView_DataChanged;
            gridView.LayoutChanged += GridView_LayoutChanged;
            if (view.ObjectSpace != null) view.ObjectSpace.ObjectChanged += ObjectSpace_ObjectChanged;
            BuildColumns();
            Rebind();
            Sync();
        }
        public Control Control { get { return panel; } }

        // In a dialog's own list view a double click accepts the dialog; elsewhere it processes the current object.
        void Process()
        {
            var dialog = frame is Window ? frame.GetController<DialogController>() : null;
            if (dialog != null && dialog.AcceptAction.Available) WinUI.RunAction(app, () => dialog.AcceptAction.DoExecute());
            else WinUI.RunAction(app, () => editor.OnProcessSelectedItem());
        }
        static bool IsBool(GridColumn c) { return c.ColumnType == typeof(bool) || c.ColumnType == typeof(bool?); }

        void BuildColumns()
        {
            syncing = true;
            try
            {
                grid.RowCount = 0;
                grid.Columns.Clear();
                columns = gridView.VisibleColumns.ToList();
                foreach (GridColumn c in columns)
                {
                    DataGridViewColumn col = IsBool(c) ? (DataGridViewColumn)new DataGridViewCheckBoxColumn() : new DataGridViewTextBoxColumn();
                    col.HeaderText = c.GetCaption();
                    col.SortMode = DataGridViewColumnSortMode.Programmatic;
                    col.Width = c.Width > 0 ? c.Width : 140;
                    grid.Columns.Add(col);
                }
                UpdateSortGlyphs();
            }
            finally { syncing = false; }
        }
        void UpdateSortGlyphs()
        {
            for (int i = 0; i < columns.Count; i++)
                grid.Columns[i].HeaderCell.SortGlyphDirection = columns[i].SortOrder == DevExpress.Data.ColumnSortOrder.Ascending ? SortOrder.Ascending
                    : columns[i].SortOrder == DevExpress.Data.ColumnSortOrder.Descending ? SortOrder.Descending : SortOrder.None;
        }

        // Rows again from the GridView; the editor's focused and selected objects stay selected.
        void Rebind()
        {
            styles.Clear();
            if (grid.ColumnCount == 0) return;
            syncing = true;
            try
            {
                IList selected = editor.GetSelectedObjects();
                object focused = editor.FocusedObject;
                grid.RowCount = 0;
                grid.RowCount = gridView.RowCount;
                grid.ClearSelection();
                int focusedRow = focused == null ? -1 : gridView.FindRow(focused);
                if (focusedRow >= 0) grid.CurrentCell = grid[0, focusedRow];
                foreach (object o in selected)
                {
                    int h = gridView.FindRow(o);
                    if (h >= 0) grid.Rows[h].Selected = true;
                }
                grid.Invalidate();
            }
            finally { syncing = false; }
        }

        void GridView_DataChanged(object sender, EventArgs e) { Rebind(); }
        void GridView_LayoutChanged(object sender, EventArgs e)
        {
            if (!gridView.VisibleColumns.SequenceEqual(columns)) { BuildColumns(); Rebind(); }
            else UpdateSortGlyphs();
            Sync();
        }
        void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e) { styles.Clear(); grid.Invalidate(); }

        void Grid_CellValueNeeded(object sender, DataGridViewCellValueEventArgs e)
        {
            if (e.ColumnIndex >= columns.Count || !gridView.IsValidRowHandle(e.RowIndex)) return;
            GridColumn c = columns[e.ColumnIndex];
            e.Value = IsBool(c) ? (object)(gridView.GetRowCellValue(e.RowIndex, c) as bool? ?? false) : gridView.GetRowCellDisplayText(e.RowIndex, c);
        }
        void Grid_CellFormatting(object sender, DataGridViewCellFormattingEventArgs e)
        {
            if (e.ColumnIndex >= columns.Count || !gridView.IsValidRowHandle(e.RowIndex)) return;
            long key = (long)e.RowIndex * 10000 + e.ColumnIndex;
            XtraGrid.AppearanceObject a;
            if (!styles.TryGetValue(key, out a))
            {
                var appearance = frame.GetController<AppearanceController>();
                styles[key] = a = editor.GetCellAppearance(e.RowIndex, columns[e.ColumnIndex], appearance != null && appearance.IsActive ? appearance : null);
            }
            bool keepColours = !gridView.OptionsSelection.EnableAppearanceFocusedCell;
            if (a.Options.UseBackColor && !a.BackColor.IsEmpty)
            {
                e.CellStyle.BackColor = a.BackColor;
                if (keepColours) { e.CellStyle.SelectionBackColor = a.BackColor; e.CellStyle.SelectionForeColor = a.Options.UseForeColor ? a.ForeColor : SystemColors.ControlText; }
            }
            if (a.Options.UseForeColor && !a.ForeColor.IsEmpty) e.CellStyle.ForeColor = a.ForeColor;
        }
        void Grid_SelectionChanged(object sender, EventArgs e)
        {
            if (syncing) return;
            syncing = true;
            try
            {
                object current = grid.CurrentRow == null ? null : gridView.GetRow(grid.CurrentRow.Index);
                List<object> selected = grid.SelectedRows.Cast<DataGridViewRow>().OrderBy(r => r.Index).Select(r => gridView.GetRow(r.Index)).Where(o => o != null).ToList();
                editor.FocusedObject = current;
                editor.SetSelection(selected);
            }
            finally { syncing = false; }
        }

        public void Sync()
        {
            bool show = gridView.OptionsView.ShowViewCaption && !string.IsNullOrEmpty(gridView.ViewCaption);
            if (caption.Visible != show) caption.Visible = show;
            if (caption.Text != (gridView.ViewCaption ?? "")) caption.Text = gridView.ViewCaption ?? "";
            XtraGrid.AppearanceObject a = gridView.Appearance.ViewCaption;
            Color fore = a.Options.UseForeColor ? a.ForeColor : SystemColors.ControlText;
            if (caption.ForeColor != fore) caption.ForeColor = fore;
        }
        public void Dispose()
        {
            gridView.DataChanged -= GridView_DataChanged;
            gridView.LayoutChanged -= GridView_LayoutChanged;
            if (view.ObjectSpace != null) view.ObjectSpace.ObjectChanged -= ObjectSpace_ObjectChanged;
        }
    }

    // ListView + TreeListEditor: a TreeView of the TreeList's nodes; typing searches incrementally when the tree list allows it.
    class TreeRenderer : IViewRenderer
    {
        readonly WinApplication app;
        readonly TreeListEditor editor;
        readonly TreeList treeList;
        readonly TreeView tree = new TreeView { HideSelection = false };
        readonly Dictionary<TreeListNode, TreeNode> map = new Dictionary<TreeListNode, TreeNode>();
        string typed = "";
        DateTime lastKey;
        bool syncing;

        public TreeRenderer(WinApplication app, ListView view)
        {
            this.app = app;
            editor = (TreeListEditor)view.Editor;
            treeList = editor.TreeList;
            tree.AfterSelect += (s, e) => { if (!syncing && e.Action != TreeViewAction.Unknown) treeList.FocusedNode = e.Node.Tag as TreeListNode; };
            tree.NodeMouseDoubleClick += (s, e) => WinUI.RunAction(app, () => editor.OnProcessSelectedItem());
            tree.KeyPress += Tree_KeyPress;
            treeList.DataChanged += TreeList_DataChanged;
            treeList.FocusedNodeChanged += TreeList_FocusedNodeChanged;
            Fill();
        }
        public Control Control { get { return tree; } }

        void Tree_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (!treeList.OptionsBehavior.AllowIncrementalSearch || char.IsControl(e.KeyChar)) return;
            if ((DateTime.Now - lastKey).TotalSeconds > 1) typed = "";
            lastKey = DateTime.Now;
            typed += e.KeyChar;
            treeList.IncrementalSearch(typed);
            e.Handled = true;
        }
        void TreeList_DataChanged(object sender, EventArgs e) { Fill(); }
        void TreeList_FocusedNodeChanged(object sender, EventArgs e) { SelectFocused(); }
        void Fill()
        {
            tree.BeginUpdate();
            tree.Nodes.Clear();
            map.Clear();
            Add(tree.Nodes, treeList.Nodes);
            tree.EndUpdate();
            SelectFocused();
        }
        void Add(TreeNodeCollection target, IEnumerable<TreeListNode> nodes)
        {
            foreach (TreeListNode n in nodes)
            {
                TreeNode node = target.Add(treeList.GetDisplayText(n));
                node.Tag = n;
                map[n] = node;
                Add(node.Nodes, n.Nodes);
                if (n.Expanded || n.ParentNode == null) node.Expand();
            }
        }
        void SelectFocused()
        {
            TreeNode node;
            if (treeList.FocusedNode == null || !map.TryGetValue(treeList.FocusedNode, out node)) return;
            syncing = true;
            try { tree.SelectedNode = node; node.EnsureVisible(); } finally { syncing = false; }
        }
        public void Sync() { }
        public void Dispose()
        {
            treeList.DataChanged -= TreeList_DataChanged;
            treeList.FocusedNodeChanged -= TreeList_FocusedNodeChanged;
        }
    }

    // ListView + SchedulerListEditor: the appointments from this month on for three months ("date  text"); picking one selects it, double-click opens it.
    class SchedulerRenderer : IViewRenderer
    {
        readonly SchedulerListEditor editor;
        readonly ListBox list = new ListBox { IntegralHeight = false };
        /// <summary>
        /// This date is fixed when the renderer is built and never moves, so the list only ever
        /// covers the three months from the first of that month. The XAF scheduler editor's
        /// calendar can be moved to any date.
        /// </summary>
        readonly DateTime from = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
        readonly IObjectSpace objectSpace;
        object shown;
        int count = -1;
        // The object space committed, rolled back or read its objects again since the box was drawn: its events may have moved.
        bool changed;

        public SchedulerRenderer(WinApplication app, ListView view)
        {
            editor = (SchedulerListEditor)view.Editor;
            objectSpace = view.ObjectSpace;
            if (objectSpace != null) { objectSpace.Committed += ObjectSpace_Changed; objectSpace.Rolledback += ObjectSpace_Changed; objectSpace.Reloaded += ObjectSpace_Changed; }
            list.DisplayMember = "Value";
            list.SelectedIndexChanged += (s, e) => { if (list.SelectedItem != null) editor.SelectAppointments(new[] { ((KeyValuePair<Appointment, string>)list.SelectedItem).Key }); };
            list.DoubleClick += (s, e) => WinUI.RunAction(app, () => editor.OnProcessSelectedItem());
            Sync();
        }
        public Control Control { get { return list; } }
        void ObjectSpace_Changed(object sender, EventArgs e) { changed = true; }
        public void Sync()
        {
            if (editor.List == shown && editor.List.Count == count && !changed) return;
            changed = false;
            shown = editor.List;
            count = editor.List.Count;
            SchedulerControl scheduler = editor.SchedulerControl;
            list.BeginUpdate();
            list.Items.Clear();
            foreach (Appointment a in scheduler.Storage.GetAppointments(from, from.AddMonths(3)))
                list.Items.Add(new KeyValuePair<Appointment, string>(a, a.Start.ToString("d") + "  " + scheduler.GetAppointmentText(a)));
            list.EndUpdate();
        }
        public void Dispose()
        {
            if (objectSpace != null) { objectSpace.Committed -= ObjectSpace_Changed; objectSpace.Rolledback -= ObjectSpace_Changed; objectSpace.Reloaded -= ObjectSpace_Changed; }
        }
    }

    // DetailView: one row per item (caption + editor), static texts as labels, list properties as nested frames.
    class DetailRenderer : IViewRenderer
    {
        // The table takes the height of its rows inside a scrolling panel, so every row can be scrolled to.
        readonly Panel scroller = new Panel { AutoScroll = true };
        readonly TableLayoutPanel layout = new TableLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Dock = DockStyle.Top, ColumnCount = 2, Padding = new Padding(8) };
        readonly List<Tuple<ViewItem, Control[]>> rows = new List<Tuple<ViewItem, Control[]>>();
        readonly List<EditorBinding> bindings = new List<EditorBinding>();

        public DetailRenderer(WinApplication app, Frame frame, DetailView view)
        {
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            layout.SuspendLayout();
            // Only static texts, list property editors and property editors get a row, one row
            // each in item order. Items of any other kind are left out, and the view's layout
            // groups and tabs are not used. XAF's layout manager arranges the items by the view's
            // layout model.
            foreach (ViewItem item in view.Items)
            {
                var staticText = item as StaticText;
                var list = item as ListPropertyEditor;
                var pe = item as PropertyEditor;
                if (staticText != null)
                {
                    var label = new Label { Text = staticText.Text, AutoSize = true, MaximumSize = new Size(900, 0), Margin = new Padding(3, 6, 3, 6) };
                    staticText.TextChanged += (s, e) => label.Text = staticText.Text;
                    AddRow(item, SizeType.AutoSize, label);
                }
                else if (list != null)
                {
                    var box = new GroupBox { Text = list.Caption, Dock = DockStyle.Fill };
                    if (list.Frame != null) box.Controls.Add(new FrameView(app, list.Frame, false) { Dock = DockStyle.Fill });
                    AddRow(item, SizeType.Absolute, box);
                }
                else if (pe != null)
                {
                    var binding = new EditorBinding(app, frame, pe);
                    bindings.Add(binding);
                    var label = new Label { Text = pe.Caption + ":", AutoSize = true, Anchor = AnchorStyles.Left, Margin = new Padding(3, 6, 8, 3) };
                    binding.Control.Anchor = AnchorStyles.Left | AnchorStyles.Right;
                    AddRow(item, SizeType.AutoSize, label, binding.Control);
                }
            }
            layout.RowCount++;
            layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
            layout.ResumeLayout();
            scroller.Controls.Add(layout);
            Sync();
        }
        public Control Control { get { return scroller; } }

        void AddRow(ViewItem item, SizeType sizeType, params Control[] controls)
        {
            int row = layout.RowCount++;
            layout.RowStyles.Add(sizeType == SizeType.Absolute ? new RowStyle(SizeType.Absolute, 260) : new RowStyle(SizeType.AutoSize));
            layout.Controls.Add(controls[0], 0, row);
            if (controls.Length > 1) layout.Controls.Add(controls[1], 1, row);
            else layout.SetColumnSpan(controls[0], 2);
            rows.Add(Tuple.Create(item, controls));
        }
        public void Sync()
        {
            foreach (var row in rows)
                foreach (Control c in row.Item2) if (c.Visible != row.Item1.Visible) c.Visible = row.Item1.Visible;
            foreach (EditorBinding b in bindings) b.SyncEnabled();
        }
        public void Dispose() { foreach (EditorBinding b in bindings) b.Dispose(); }
    }

    // One property editor's control: CheckBox, ComboBox (enums and lookups), DateTimePicker or TextBox; text is written on leave, before actions and at once with ImmediatePostData.
    class EditorBinding : IDisposable
    {
        static readonly List<EditorBinding> live = new List<EditorBinding>();
        public static void FlushAll() { foreach (EditorBinding b in live.ToList()) b.Flush(); }

        class Item
        {
            public Item(object value, string text) { Value = value; Text = text; }
            public object Value { get; private set; }
            public string Text { get; private set; }
            public override string ToString() { return Text; }
        }

        readonly WinApplication app;
        readonly PropertyEditor editor;
        readonly Type type, underlying;
        readonly bool editable;
        readonly CheckBox check;
        readonly ComboBox combo;
        readonly DateTimePicker date;
        readonly TextBox text, objectText;
        readonly bool lookup;
        bool updating, pending, dateChecked;

        public EditorBinding(WinApplication app, Frame frame, PropertyEditor editor)
        {
            this.app = app;
            this.editor = editor;
            IMemberInfo member = editor.MemberInfo;
            type = member == null ? typeof(string) : member.MemberType;
            underlying = Nullable.GetUnderlyingType(type) ?? type;
            ITypeInfo typeInfo = underlying.IsValueType || underlying == typeof(string) ? null : XafTypesInfo.Instance.FindTypeInfo(underlying);
            lookup = typeInfo != null && !typeof(IEnumerable).IsAssignableFrom(underlying) && (typeInfo.IsPersistent || typeInfo.IsDomainComponent);
            // A member whose type falls outside this list is shown but can never be edited, so
            // images, byte arrays and similar types stay read-only here. XAF has dedicated
            // property editors for such types.
            editable = member != null && !member.IsReadOnly && (lookup || underlying.IsPrimitive || underlying.IsEnum || underlying == typeof(string) || underlying == typeof(decimal)
                || underlying == typeof(DateTime) || underlying == typeof(Guid) || underlying == typeof(TimeSpan));
            var objectEditor = editor as ObjectPropertyEditor;
            var win = editor as WinPropertyEditor;
            if (objectEditor != null)
            {
                objectText = new TextBox { ReadOnly = true, Dock = DockStyle.Fill };
                var open = new Button { Text = "...", Dock = DockStyle.Right, Width = 32 };
                open.Click += (s, e) => WinUI.RunAction(app, () => { objectEditor.ShowObject(frame); Read(); });
                Control = new Panel { Width = 300, Height = open.PreferredSize.Height };
                Control.Controls.Add(objectText);
                Control.Controls.Add(open);
            }
            else if (underlying == typeof(bool))
            {
                Control = check = new CheckBox { AutoSize = true };
                check.CheckedChanged += (s, e) => Commit(check.Checked);
            }
            else if (underlying.IsEnum || lookup)
            {
                Control = combo = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList, Width = 300 };
                combo.SelectedIndexChanged += (s, e) => { var i = combo.SelectedItem as Item; if (i != null) Commit(i.Value); };
                if (lookup) { combo.DropDown += (s, e) => FillLookup(); combo.Enter += (s, e) => FillLookup(); }
                else
                {
                    if (type != underlying) combo.Items.Add(new Item(null, ""));
                    foreach (object v in Enum.GetValues(underlying)) combo.Items.Add(new Item(v, CaptionHelper.GetDisplayText(v)));
                }
                // An editable lookup offers New for its class, beside the list, where its lookup list view allows it.
                if (lookup && editable && win != null && win.LookupNewAction.Available)
                {
                    var strip = new ToolStrip { Dock = DockStyle.Right, GripStyle = ToolStripGripStyle.Hidden, AutoSize = true };
                    Toolbar.Fill(app, strip, new ActionBase[] { win.LookupNewAction });
                    combo.Dock = DockStyle.Fill;
                    Control = new Panel { Width = 380, Height = Math.Max(combo.PreferredHeight, strip.PreferredSize.Height) };
                    Control.Controls.Add(combo);
                    Control.Controls.Add(strip);
                }
            }
            else if (underlying == typeof(DateTime))
            {
                Control = date = new DateTimePicker { Format = DateTimePickerFormat.Custom, ShowCheckBox = true, Width = 200 };
                date.CustomFormat = CultureInfo.CurrentCulture.DateTimeFormat.ShortDatePattern + " " + CultureInfo.CurrentCulture.DateTimeFormat.ShortTimePattern;
                date.ValueChanged += (s, e) => CommitDate();
                // Ticking the check box alone raises no ValueChanged under Mono: the click or key that changed it writes the date.
                date.MouseUp += (s, e) => { if (date.Checked != dateChecked) CommitDate(); };
                date.KeyUp += (s, e) => { if (date.Checked != dateChecked) CommitDate(); };
            }
            else
            {
                Control = text = new TextBox { Width = 300 };
                if (member != null && member.Size == -1 && underlying == typeof(string)) { text.Multiline = true; text.Height = 64; text.ScrollBars = ScrollBars.Vertical; text.AcceptsReturn = true; }
                var password = member == null ? null : member.FindAttribute<PasswordPropertyTextAttribute>();
                text.UseSystemPasswordChar = password != null && password.Password;
                text.TextChanged += (s, e) => { if (updating) return; pending = true; if (editor.ImmediatePostData) Flush(); };
                text.Leave += (s, e) => Flush();
            }
            Control.Enter += (s, e) =>
            {
                var open = frame.GetController<OpenObjectController>();
                if (open != null) open.FocusedEditor = editor;
            };
            if (win != null) win.ValueRead += Editor_ValueRead;
            live.Add(this);
            Read();
        }
        public Control Control { get; private set; }

        void Editor_ValueRead(object sender, EventArgs e) { Read(); }
        void Read()
        {
            if (updating) return;
            updating = true;
            try
            {
                object value = editor.ControlValue;
                pending = false;
                if (check != null) check.Checked = value is bool && (bool)value;
                else if (combo != null)
                {
                    if (lookup && value != null && !combo.Items.Cast<Item>().Any(i => Equals(i.Value, value))) combo.Items.Add(new Item(value, CaptionHelper.GetDisplayText(value)));
                    combo.SelectedItem = combo.Items.Cast<Item>().FirstOrDefault(i => Equals(i.Value, value));
                }
                else if (objectText != null) objectText.Text = CaptionHelper.GetDisplayText(value);
                else if (date != null)
                {
                    bool has = value is DateTime && (DateTime)value >= date.MinDate && (DateTime)value <= date.MaxDate;
                    if (has) date.Value = (DateTime)value;
                    date.Checked = dateChecked = has;
                }
                else
                {
                    string s = value == null ? "" : Convert.ToString(value, CultureInfo.CurrentCulture);
                    string[] lines = s.Split(new[] { "\r\n", "\n" }, StringSplitOptions.None);
                    // A value with line breaks shows every line.
                    if (lines.Length > 1 && !text.Multiline) { text.Multiline = true; text.ScrollBars = ScrollBars.Vertical; text.AcceptsReturn = true; }
                    if (lines.Length > 1) { text.Lines = lines; text.Height = Math.Max(text.Height, Math.Min(lines.Length, 12) * text.Font.Height + 8); }
                    else text.Text = s;
                    text.BackColor = SystemColors.Window;
                }
            }
            finally { updating = false; }
        }

        void FillLookup()
        {
            IObjectSpace os = editor.View == null ? null : editor.View.ObjectSpace;
            if (os == null || updating) return;
            IEnumerable source;
            // Only DataSourceProperty and DataSourceCriteria narrow the lookup list here. XAF's
            // lookup editor also honours DataSourceCriteriaProperty and the null mode of
            // DataSourceProperty, and neither is applied by this code.
            string property = editor.Model.DataSourceProperty;
            if (!string.IsNullOrEmpty(property))
            {
                IMemberInfo m = editor.CurrentObject == null ? null : XafTypesInfo.Instance.FindTypeInfo(editor.CurrentObject.GetType()).FindMember(property);
                source = (m == null ? null : m.GetValue(editor.CurrentObject) as IEnumerable) ?? new object[0];
            }
            else source = os.GetObjects(underlying, null);
            string criteria = editor.Model.DataSourceCriteria;
            if (!string.IsNullOrEmpty(criteria)) source = new ExpressionEvaluator(CriteriaOperator.Parse(criteria)) { ThisObject = editor.CurrentObject }.Filter(source);
            updating = true;
            try
            {
                combo.BeginUpdate();
                combo.Items.Clear();
                combo.Items.Add(new Item(null, ""));
                foreach (Item i in source.Cast<object>().Select(o => new Item(o, CaptionHelper.GetDisplayText(o))).OrderBy(i => i.Text, StringComparer.CurrentCulture)) combo.Items.Add(i);
                combo.EndUpdate();
            }
            finally { updating = false; }
            Read();
        }

        void CommitDate()
        {
            dateChecked = date.Checked;
            Commit(date.Checked ? (object)date.Value : type != underlying ? null : (object)DateTime.MinValue);
        }
        void Commit(object value)
        {
            if (updating) return;
            updating = true;
            try { editor.SetControlValue(value); editor.WriteValue(); }
            catch (Exception e) { app.HandleException(e); }
            finally { updating = false; }
            // The object may have changed the value it took (a date cut to midnight); a text box keeps what is typed.
            if (text == null) Read();
        }

        public void Flush()
        {
            if (text == null || !pending) return;
            pending = false;
            object value;
            if (!TryParse(text.Text, out value)) { text.BackColor = Color.MistyRose; return; }
            text.BackColor = SystemColors.Window;
            Commit(value);
        }
        bool TryParse(string s, out object value)
        {
            value = null;
            if (underlying == typeof(string)) { value = s; return true; }
            if (s.Trim().Length == 0) { value = type.IsValueType && type == underlying ? Activator.CreateInstance(type) : null; return true; }
            try
            {
                value = underlying.IsPrimitive || underlying == typeof(decimal) ? Convert.ChangeType(s.Trim(), underlying, CultureInfo.CurrentCulture) : ReflectionUtils.ConvertTo(s.Trim(), underlying);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is OverflowException || e is InvalidCastException || e is ArgumentException || e is NotSupportedException) { return false; }
        }

        public void SyncEnabled()
        {
            bool allow = editable && editor.AllowEdit.ResultValue;
            if (text != null) { if (text.ReadOnly == allow) text.ReadOnly = !allow; }
            else if (Control.Enabled != allow) Control.Enabled = allow;
        }
        public void Dispose()
        {
            live.Remove(this);
            var win = editor as WinPropertyEditor;
            if (win != null) win.ValueRead -= Editor_ValueRead;
        }
    }
}
