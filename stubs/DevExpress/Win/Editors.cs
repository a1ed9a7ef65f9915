// Stand-in for the XAF Windows Forms list and property editors (grid, tree list) as non-visual models: written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.Data;
using DevExpress.ExpressApp.Actions;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Validation;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraTreeList;

namespace DevExpress.ExpressApp.Win.Editors
{
    // The list view's grid: columns from the model's columns (hidden ones with Visible = false), rows from the collection source.
    public class GridListEditor : ListEditor
    {
        GridControl grid;
        public GridListEditor(IModelListView model) : base(model) { }
        public GridControl Grid { get { return grid; } }
        public GridView GridView { get { return grid == null ? null : (GridView)grid.MainView; } }

        protected override object CreateControlsCore()
        {
            grid = new GridControl();
            GridView view = GridView;
            view.ValueGetter = GetMemberValue;
            view.DisplayTextGetter = CaptionHelper.GetDisplayText;
            ITypeInfo typeInfo = Model.ModelClass == null ? null : Model.ModelClass.TypeInfo;
            List<IModelColumn> columns = Model.Columns.ToList();
            foreach (IModelColumn c in columns.OrderBy(c => c.Index.HasValue && c.Index.Value >= 0 ? c.Index.Value : int.MaxValue))
            {
                IMemberInfo member = typeInfo == null ? null : typeInfo.FindMember(c.PropertyName);
                view.Columns.Add(new GridColumn(c.PropertyName)
                {
                    Caption = c.Caption, Width = c.Width, DisplayFormat = c.DisplayFormat,
                    ColumnType = member == null ? typeof(object) : member.MemberType, Visible = !c.Index.HasValue || c.Index.Value >= 0
                });
            }
            foreach (IModelColumn c in columns.Where(c => c.SortIndex >= 0).OrderBy(c => c.SortIndex))
                view.Columns[c.PropertyName].SortOrder = c.SortOrder == ColumnSortOrder.Descending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            view.DataSource = List;
            return grid;
        }
        static object GetMemberValue(object row, string fieldName)
        {
            IMemberInfo m = XafTypesInfo.Instance.FindTypeInfo(row.GetType()).FindMember(fieldName);
            return m == null ? null : m.GetValue(row);
        }
        protected override void OnDataSourceChanged()
        {
            base.OnDataSourceChanged();
            if (GridView != null) GridView.DataSource = List;
        }
        public override void Refresh()
        {
            base.Refresh();
            if (GridView != null) GridView.RefreshData();
        }

        // A cell's colours: the row style (Appearance.Row and RowStyle handlers), then the conditional appearance rules of the cell's item.
        public XtraGrid.AppearanceObject GetCellAppearance(int rowHandle, GridColumn column, AppearanceController appearanceController)
        {
            XtraGrid.AppearanceObject result = GridView.GetRowAppearance(rowHandle);
            object row = GridView.GetRow(rowHandle);
            if (appearanceController == null || row == null || !appearanceController.Active) return result;
            IAppearanceBase rule = appearanceController.GetCellAppearance(column.FieldName, row);
            if (rule == null) return result;
            if (rule.BackColor.HasValue) result.BackColor = rule.BackColor.Value;
            if (rule.FontColor.HasValue) result.ForeColor = rule.FontColor.Value;
            return result;
        }
    }

    // A property editor whose control value the Windows Forms renderer shows; ValueRead tells it the value was read from the object.
    public class WinPropertyEditor : PropertyEditor
    {
        Frame lookupFrame;
        public WinPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        public event EventHandler ValueRead;
        protected override void ReadValueCore()
        {
            base.ReadValueCore();
            if (ValueRead != null) ValueRead(this, EventArgs.Empty);
        }

        // A lookup's New: the New action of the member's class's lookup list view on a nested object space, in a frame of its own
        // with the application's controllers (appearance rules and the module's own may act on "New"). What a New that was not
        // accepted left there is dropped first.
        public SingleChoiceAction LookupNewAction
        {
            get
            {
                if (lookupFrame != null) return lookupFrame.GetController<NewObjectViewController>().NewObjectAction;
                XafApplication app = View.Application;
                IObjectSpace nested = View.ObjectSpace.CreateNestedObjectSpace();
                lookupFrame = app.CreateFrame(TemplateContext.LookupWindow);
                string id = app.FindLookupListViewId(MemberInfo.MemberType) ?? app.FindListViewId(MemberInfo.MemberType);
                lookupFrame.SetView(app.CreateListView(id, app.CreateCollectionSource(nested, MemberInfo.MemberType, id), false));
                lookupFrame.View.CreateControls();
                SingleChoiceAction action = lookupFrame.GetController<NewObjectViewController>().NewObjectAction;
                action.Executing += (s, e) => nested.Rollback();
                action.ExecuteCompleted += (s, e) =>
                {
                    object obj = e.ShowViewParameters.CreatedView.CurrentObject;
                    JoinDataSource(nested, obj);
                    PickOnAccept(e.ShowViewParameters, nested, obj);
                };
                return action;
            }
        }
        // A New made where the lookup lists an association collection (DataSourceProperty, "A.B" read through A) joins that
        // collection, as the object it was offered among.
        void JoinDataSource(IObjectSpace nested, object obj)
        {
            string path = Model.DataSourceProperty;
            if (string.IsNullOrEmpty(path) || CurrentObject == null) return;
            int dot = path.LastIndexOf('.');
            object owner = nested.GetObject(CurrentObject);
            if (dot > 0) owner = XafTypesInfo.Instance.FindTypeInfo(owner.GetType()).FindMember(path.Substring(0, dot)).GetValue(owner);
            IMemberInfo list = owner == null ? null : XafTypesInfo.Instance.FindTypeInfo(owner.GetType()).FindMember(path.Substring(dot + 1));
            if (list != null && list.IsAssociation && list.IsList) ((System.Collections.IList)list.GetValue(owner)).Add(obj);
        }
        // The object's detail view, on a nested object space of this view's, in a modal window. Accepting commits that space once
        // every object made or changed there keeps its Save rules (a broken one keeps the window open with its message) and keeps
        // the object in the member; cancelling or closing the window leaves this view's object space as it was.
        protected void PickOnAccept(ShowViewParameters svp, IObjectSpace nested, object obj)
        {
            svp.TargetWindow = TargetWindow.NewModalWindow;
            svp.Context = TemplateContext.PopupWindow;
            var dialog = View.Application.CreateController<DialogController>();
            dialog.SaveOnAccept = false;
            dialog.Accepting += (s, e) =>
            {
                Validator.RuleSet.ValidateAll(nested, nested.GetObjectsToSave(false).Cast<object>().Where(o => !nested.IsDeletedObject(o)).ToList(), DefaultContexts.Save);
                nested.CommitChanges();
                object picked = View.ObjectSpace.GetObject(obj);
                if (picked != PropertyValue) { SetControlValue(picked); WriteValue(); } ReadValue();
            };
            svp.Controllers.Add(dialog);
        }
        public override void Dispose()
        {
            if (lookupFrame != null) lookupFrame.Dispose();
            base.Dispose();
        }
    }

    // A member with [EditorAlias("ObjectProperty")] or ("DetailProperty"): the referenced object is edited in its own detail view
    // on a nested object space (a new object when the member is empty); accepting keeps it in the member.
    public class ObjectPropertyEditor : WinPropertyEditor
    {
        public ObjectPropertyEditor(Type objectType, IModelMemberViewItem model) : base(objectType, model) { }
        public void ShowObject(Frame sourceFrame)
        {
            if (View == null || CurrentObject == null) return;
            XafApplication app = View.Application;
            IObjectSpace os = View.ObjectSpace.CreateNestedObjectSpace();
            object obj = os.GetObject(PropertyValue) ?? os.CreateObject(MemberInfo.MemberType);
            var svp = new ShowViewParameters(app.CreateDetailView(os, obj, false));
            PickOnAccept(svp, os, obj);
            app.ShowViewStrategy.ShowView(svp, new ShowViewSource(sourceFrame, null));
        }
    }
}

namespace DevExpress.ExpressApp.TreeListEditors.Win
{
    // List views of ITreeNode classes: the objects as a tree; the focused node is the focused object.
    public class TreeListEditor : ListEditor
    {
        bool syncing;
        public TreeListEditor(IModelListView model) : base(model) { }
        public TreeList TreeList { get; private set; }
        protected override object CreateControlsCore()
        {
            TreeList = new TreeList { DisplayTextGetter = CaptionHelper.GetDisplayText };
            TreeList.DataSource = List;
            TreeList.FocusedNode = FocusedObject == null ? null : TreeList.FindNodeByData(FocusedObject);
            TreeList.FocusedNodeChanged += (s, e) =>
            {
                if (syncing) return;
                syncing = true;
                try { FocusedObject = TreeList.FocusedNode == null ? null : TreeList.FocusedNode.Data; } finally { syncing = false; }
            };
            return TreeList;
        }
        public override object FocusedObject
        {
            get { return base.FocusedObject; }
            set
            {
                base.FocusedObject = value;
                if (TreeList == null || syncing) return;
                syncing = true;
                try { TreeList.FocusedNode = value == null ? null : TreeList.FindNodeByData(value); } finally { syncing = false; }
            }
        }
        protected override void OnDataSourceChanged()
        {
            base.OnDataSourceChanged();
            if (TreeList != null) TreeList.DataSource = List;
        }
        public override void Refresh()
        {
            base.Refresh();
            if (TreeList != null) TreeList.RefreshDataSource();
        }
    }
}
