// Stand-in for the XAF Windows Forms system module, its controllers and the Win platform modules: written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.Persistent.Base;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.ExpressApp.Win.SystemModule
{
    /// <summary>
    /// The body is empty, so this module brings no controllers, editors or required modules of its
    /// own. The XAF Windows Forms system module declares these itself.
    /// </summary>
    public sealed class SystemWindowsFormsModule : ModuleBase { }

    // Tools > Edit Model: edits the user's model differences (Model.xafml beside the program), merged at the next start.
    public class EditModelController : WindowController
    {
        public EditModelController()
        {
            TargetWindowType = WindowType.Main;
            EditModelAction = new SimpleAction(this, "EditModel", PredefinedCategory.Tools) { Caption = "Edit Model" };
            EditModelAction.Execute += (s, e) => EditModel();
        }
        public SimpleAction EditModelAction { get; private set; }
        protected virtual void EditModel()
        {
            var app = Application as WinApplication;
            if (app != null && app.IsUIStarted) WinUI.EditModel(app);
        }
    }

    // Shows and hides the list view's columns: one item per column, executing an item toggles that column.
    public abstract class ColumnChooserControllerBase : ViewController<ListView>
    {
        protected ColumnChooserControllerBase()
        {
            ColumnChooserAction = new SingleChoiceAction(this, "ColumnChooser", PredefinedCategory.View)
            { Caption = "Column Chooser", ItemType = SingleChoiceActionItemType.ItemIsOperation };
            ColumnChooserAction.Execute += (s, e) =>
            {
                var column = e.SelectedChoiceActionItem == null ? null : e.SelectedChoiceActionItem.Data as GridColumn;
                if (column != null) column.Visible = !column.Visible;
                FillItems();
            };
        }
        public SingleChoiceAction ColumnChooserAction { get; private set; }
        protected abstract GridView GridView { get; }
        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
            FillItems();
        }
        void FillItems()
        {
            ColumnChooserAction.Items.Clear();
            GridView view = GridView;
            if (view != null)
                foreach (GridColumn c in view.Columns)
                    ColumnChooserAction.Items.Add(new ChoiceActionItem(c.FieldName, (c.Visible ? "[x] " : "[ ] ") + c.GetCaption(), c));
            ColumnChooserAction.Active.SetItemValue("HasColumns", ColumnChooserAction.Items.Count > 0);
        }
    }

    public class ColumnChooserController : ColumnChooserControllerBase
    {
        protected override GridView GridView { get { var e = View == null ? null : View.Editor as GridListEditor; return e == null ? null : e.GridView; } }
    }

    // Opens the object referenced by the focused property editor (detail views) or the focused grid cell (list views) in a new window.
    public class OpenObjectController : ViewController
    {
        PropertyEditor focusedEditor;
        GridView gridView;
        public OpenObjectController()
        {
            TypeOfView = typeof(ObjectView);
            OpenObjectAction = new SimpleAction(this, "OpenObject", PredefinedCategory.OpenObject) { Caption = "Open Related Record" };
            OpenObjectAction.Execute += (s, e) => OpenObject(e);
        }
        public SimpleAction OpenObjectAction { get; private set; }
        public PropertyEditor FocusedEditor { get { return focusedEditor; } set { focusedEditor = value; UpdateActionState(); } }
        protected override void OnActivated()
        {
            base.OnActivated();
            View.CurrentObjectChanged += View_Changed;
            if (View.ObjectSpace != null) View.ObjectSpace.ObjectChanged += View_Changed;
            UpdateActionState();
        }
        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
            var editor = View is ListView ? ((ListView)View).Editor as GridListEditor : null;
            gridView = editor == null ? null : editor.GridView;
            if (gridView != null) gridView.FocusedColumnChanged += View_Changed;
            UpdateActionState();
        }
        protected override void OnDeactivated()
        {
            View.CurrentObjectChanged -= View_Changed;
            if (View.ObjectSpace != null) View.ObjectSpace.ObjectChanged -= View_Changed;
            if (gridView != null) gridView.FocusedColumnChanged -= View_Changed;
            gridView = null;
            focusedEditor = null;
            base.OnDeactivated();
        }
        void View_Changed(object sender, EventArgs e) { UpdateActionState(); }
        void UpdateActionState() { OpenObjectAction.Enabled.SetItemValue("HasRelatedObject", GetRelatedObject() != null); }

        public object GetRelatedObject()
        {
            object value = null;
            if (View is DetailView && focusedEditor != null && focusedEditor.View == View) value = focusedEditor.PropertyValue;
            else if (View is ListView && gridView != null && gridView.FocusedColumn != null && View.CurrentObject != null)
                value = gridView.ValueGetter(View.CurrentObject, gridView.FocusedColumn.FieldName);
            if (value == null || Application == null || Application.Model == null) return null;
            return Application.FindDetailViewId(value.GetType()) == null ? null : value;
        }
        protected virtual void OpenObject(SimpleActionExecuteEventArgs e)
        {
            object related = GetRelatedObject();
            if (related == null) return;
            IObjectSpace os = Application.CreateObjectSpace();
            e.ShowViewParameters.CreatedView = Application.CreateDetailView(os, os.GetObject(related), true);
            e.ShowViewParameters.TargetWindow = TargetWindow.NewWindow;
        }
    }
}

namespace DevExpress.ExpressApp.TreeListEditors.Win
{
    // With this module, list views of ITreeNode classes use the TreeListEditor.
    public sealed class TreeListEditorsWindowsFormsModule : ModuleBase { }
}

namespace DevExpress.ExpressApp.HtmlPropertyEditor.Win
{
    /// <summary>
    /// The body is empty here, so adding this module registers no HTML property editor. XAF's
    /// module contributes one for Windows Forms.
    /// </summary>
    public sealed class HtmlPropertyEditorWindowsFormsModule : ModuleBase { }
}

namespace DevExpress.ExpressApp.FileAttachments.Win
{
    public sealed class FileAttachmentsWindowsFormsModule : ModuleBase { }
}

namespace DevExpress.ExpressApp.PivotChart.Win
{
    public sealed class PivotChartWindowsFormsModule : ModuleBase { }
}

namespace DevExpress.ExpressApp.ViewVariantsModule
{
    /// <summary>
    /// The body is empty here, so no view-variant controller or model extensions come with this
    /// module. XAF's module supplies these.
    /// </summary>
    public sealed class ViewVariantsModule : ModuleBase { }
}
