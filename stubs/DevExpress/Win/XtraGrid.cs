// Stand-in for the XtraGrid grid control and grid view (non-visual models the WinForms renderer draws): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.Linq;
using DevExpress.Data;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;

namespace DevExpress.XtraGrid
{
    public enum ColumnSortMode { Default, Value, DisplayText, Custom }

    public class GridControl
    {
        public GridControl() { MainView = new GridView(this); }
        public BaseView MainView { get; private set; }
        public BaseView DefaultView { get { return MainView; } }
        public object DataSource { get { return MainView.DataSource; } set { MainView.DataSource = value; } }
    }

    public class AppearanceOptions
    {
        public bool UseBackColor { get; set; }
        public bool UseForeColor { get; set; }
    }

    public class AppearanceObject
    {
        Color backColor = Color.Empty, foreColor = Color.Empty;
        public AppearanceObject() { Options = new AppearanceOptions(); }
        public AppearanceOptions Options { get; private set; }
        public Color BackColor { get { return backColor; } set { backColor = value; Options.UseBackColor = !value.IsEmpty; } }
        public Color ForeColor { get { return foreColor; } set { foreColor = value; Options.UseForeColor = !value.IsEmpty; } }
    }
}

namespace DevExpress.XtraGrid.Columns
{
    public class GridColumn
    {
        ColumnSortOrder sortOrder;
        int sortIndex = -1;
        /// <summary>
        /// Columns start visible with VisibleIndex 0 in this stub, unlike XtraGrid, where a column
        /// made in code or by AddField stays hidden, with VisibleIndex -1, until it is made
        /// visible.
        /// </summary>
        bool visible = true;
        public GridColumn() { }
        public GridColumn(string fieldName) { FieldName = fieldName; }
        public GridView View { get; internal set; }
        public string FieldName { get; set; }
        public string Caption { get; set; }
        public Type ColumnType { get; set; }
        /// <summary>
        /// DisplayFormat is a plain string in this stub, whereas XtraGrid uses a FormatInfo object
        /// with FormatType and FormatString. FormatValue treats a string that contains a brace as a
        /// composite pattern for string.Format, and any other string as an IFormattable format.
        /// </summary>
        public string DisplayFormat { get; set; }
        public int Width { get; set; }
        public int VisibleIndex { get; set; }
        public ColumnSortMode SortMode { get; set; }
        public bool Visible { get { return visible; } set { if (visible == value) return; visible = value; if (View != null) View.OnLayoutChanged(); } }
        public string GetCaption() { return string.IsNullOrEmpty(Caption) ? FieldName : Caption; }

        // Setting an order adds the column to the sorting (last); None removes it.
        public ColumnSortOrder SortOrder
        {
            get { return sortOrder; }
            set
            {
                if (sortOrder == value) return;
                if (value == ColumnSortOrder.None) { sortOrder = value; SetSortIndex(-1); return; }
                sortOrder = value;
                if (sortIndex < 0) SetSortIndex(View == null ? 0 : View.SortedColumns.Count);
                else if (View != null) View.OnSortChanged();
            }
        }
        public int SortIndex
        {
            get { return sortIndex; }
            set
            {
                if (value >= 0 && sortOrder == ColumnSortOrder.None) sortOrder = ColumnSortOrder.Ascending;
                if (value < 0) sortOrder = ColumnSortOrder.None;
                SetSortIndex(value);
            }
        }
        void SetSortIndex(int value)
        {
            if (View != null) View.MoveSortIndex(this, value); else sortIndex = value;
        }
        internal void SetSortIndexRaw(int value) { sortIndex = value; if (value < 0) sortOrder = ColumnSortOrder.None; }
        public override string ToString() { return FieldName; }
    }

    public class GridColumnCollection : IEnumerable<GridColumn>
    {
        readonly List<GridColumn> columns = new List<GridColumn>();
        readonly GridView view;
        internal GridColumnCollection(GridView view) { this.view = view; }
        public GridColumn this[string fieldName] { get { return columns.FirstOrDefault(c => c.FieldName == fieldName); } }
        public GridColumn this[int index] { get { return columns[index]; } }
        public int Count { get { return columns.Count; } }
        public GridColumn AddField(string fieldName) { return Add(new GridColumn(fieldName)); }
        public GridColumn Add(GridColumn column)
        {
            column.View = view;
            if (column.VisibleIndex == 0 && columns.Count > 0) column.VisibleIndex = columns.Max(c => c.VisibleIndex) + 1;
            columns.Add(column);
            if (column.SortIndex >= 0) view.MoveSortIndex(column, column.SortIndex);
            view.OnLayoutChanged();
            return column;
        }
        public void Clear() { columns.Clear(); view.OnLayoutChanged(); }
        public IEnumerator<GridColumn> GetEnumerator() { return columns.ToList().GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}

namespace DevExpress.XtraGrid.Views.Base
{
    public abstract class BaseView
    {
        string viewCaption;
        protected BaseView(GridControl gridControl) { GridControl = gridControl; }
        public GridControl GridControl { get; private set; }
        public string ViewCaption { get { return viewCaption; } set { viewCaption = value; OnLayoutChanged(); } }
        public abstract object DataSource { get; set; }
        // Raised when columns, sorting, caption or options change; DataChanged when the rows change.
        public event EventHandler LayoutChanged;
        public event EventHandler DataChanged;
        internal protected void OnLayoutChanged() { if (LayoutChanged != null) LayoutChanged(this, EventArgs.Empty); }
        protected void OnDataChanged() { if (DataChanged != null) DataChanged(this, EventArgs.Empty); }
    }

    public class CustomColumnSortEventArgs : EventArgs
    {
        public CustomColumnSortEventArgs(GridColumn column, object value1, object value2, int listSourceRowIndex1, int listSourceRowIndex2, ColumnSortOrder sortOrder)
        {
            Column = column; Value1 = value1; Value2 = value2; ListSourceRowIndex1 = listSourceRowIndex1; ListSourceRowIndex2 = listSourceRowIndex2; SortOrder = sortOrder;
        }
        public GridColumn Column { get; private set; }
        public object Value1 { get; private set; }
        public object Value2 { get; private set; }
        public int ListSourceRowIndex1 { get; private set; }
        public int ListSourceRowIndex2 { get; private set; }
        public ColumnSortOrder SortOrder { get; private set; }
        public int Result { get; set; }
        public bool Handled { get; set; }
    }
    public delegate void CustomColumnSortEventHandler(object sender, CustomColumnSortEventArgs e);
}

namespace DevExpress.XtraGrid.Views.Grid
{
    public class GridOptionsView { public bool ShowViewCaption { get; set; } }
    public class GridOptionsSelection
    {
        /// <summary>
        /// MultiSelect starts as true in this stub, unlike XtraGrid, where it defaults to false.
        /// </summary>
        public GridOptionsSelection() { EnableAppearanceFocusedCell = true; MultiSelect = true; }
        public bool EnableAppearanceFocusedCell { get; set; }
        public bool MultiSelect { get; set; }
    }
    public class GridViewAppearances
    {
        public GridViewAppearances() { ViewCaption = new AppearanceObject(); Row = new AppearanceObject(); }
        public AppearanceObject ViewCaption { get; private set; }
        public AppearanceObject Row { get; private set; }
    }

    public class RowStyleEventArgs : EventArgs
    {
        public RowStyleEventArgs(int rowHandle, AppearanceObject appearance) { RowHandle = rowHandle; Appearance = appearance; }
        public int RowHandle { get; private set; }
        public AppearanceObject Appearance { get; private set; }
    }
    public delegate void RowStyleEventHandler(object sender, RowStyleEventArgs e);

    // Rows are the data source's items in sort order; a row handle is the position in that order.
    public class GridView : BaseView
    {
        public const int InvalidRowHandle = int.MinValue + 1;
        IList dataSource = new object[0];
        List<int> order;
        GridColumn focusedColumn;

        public GridView(GridControl gridControl) : base(gridControl)
        {
            Columns = new GridColumnCollection(this);
            OptionsView = new GridOptionsView();
            OptionsSelection = new GridOptionsSelection();
            Appearance = new GridViewAppearances();
            ValueGetter = GetPropertyPathValue;
            DisplayTextGetter = v => v == null ? "" : Convert.ToString(v, CultureInfo.CurrentCulture);
        }
        public GridColumnCollection Columns { get; private set; }
        public GridOptionsView OptionsView { get; private set; }
        public GridOptionsSelection OptionsSelection { get; private set; }
        public GridViewAppearances Appearance { get; private set; }
        public Func<object, string, object> ValueGetter { get; set; }
        public Func<object, string> DisplayTextGetter { get; set; }
        public event CustomColumnSortEventHandler CustomColumnSort;
        public event RowStyleEventHandler RowStyle;
        public event EventHandler FocusedColumnChanged;

        public override object DataSource
        {
            get { return dataSource; }
            // Only an IList or another IEnumerable gives rows here; a plain enumerable is copied
            // to a list once, so later changes to it are not seen, and null becomes an empty list.
            // An IListSource such as a DataTable is not itself enumerable, so it gives an empty
            // grid in this stub, unlike XtraGrid, which binds to the list that source provides.
            set { dataSource = value as IList ?? (value as IEnumerable ?? new object[0]).Cast<object>().ToList(); RefreshData(); }
        }
        public void RefreshData() { order = null; OnDataChanged(); }
        public int RowCount { get { return Order.Count; } }
        public bool IsValidRowHandle(int rowHandle) { return rowHandle >= 0 && rowHandle < Order.Count; }
        // A row whose object has left the data source since the order was taken gives nothing.
        public object GetRow(int rowHandle) { return IsValidRowHandle(rowHandle) && order[rowHandle] < dataSource.Count ? dataSource[order[rowHandle]] : null; }
        public int GetDataSourceRowIndex(int rowHandle) { return IsValidRowHandle(rowHandle) ? order[rowHandle] : -1; }
        public int GetRowHandle(int dataSourceIndex) { int h = Order.IndexOf(dataSourceIndex); return h < 0 ? InvalidRowHandle : h; }
        public int FindRow(object row) { int i = dataSource.IndexOf(row); return i < 0 ? InvalidRowHandle : GetRowHandle(i); }
        public object GetRowCellValue(int rowHandle, GridColumn column) { object row = GetRow(rowHandle); return row == null ? null : ValueGetter(row, column.FieldName); }
        public object GetRowCellValue(int rowHandle, string fieldName) { object row = GetRow(rowHandle); return row == null ? null : ValueGetter(row, fieldName); }
        public string GetRowCellDisplayText(int rowHandle, GridColumn column) { return FormatValue(column, GetRowCellValue(rowHandle, column)); }
        public GridColumn FocusedColumn
        {
            get { return focusedColumn; }
            set { if (focusedColumn == value) return; focusedColumn = value; if (FocusedColumnChanged != null) FocusedColumnChanged(this, EventArgs.Empty); }
        }
        public IList<GridColumn> VisibleColumns { get { return Columns.Where(c => c.Visible).OrderBy(c => c.VisibleIndex).ToList(); } }
        public IList<GridColumn> SortedColumns { get { return Columns.Where(c => c.SortIndex >= 0).OrderBy(c => c.SortIndex).ToList(); } }

        // The appearance of a row: Appearance.Row, then the RowStyle handlers.
        public AppearanceObject GetRowAppearance(int rowHandle)
        {
            var a = new AppearanceObject();
            if (Appearance.Row.Options.UseBackColor) a.BackColor = Appearance.Row.BackColor;
            if (Appearance.Row.Options.UseForeColor) a.ForeColor = Appearance.Row.ForeColor;
            if (RowStyle != null) RowStyle(this, new RowStyleEventArgs(rowHandle, a));
            return a;
        }

        public void ClearSorting() { foreach (GridColumn c in SortedColumns) c.SetSortIndexRaw(-1); OnSortChanged(); }
        // Header click: this column alone, ascending first, then toggling.
        public void ToggleSort(GridColumn column)
        {
            ColumnSortOrder next = column.SortOrder == ColumnSortOrder.Ascending ? ColumnSortOrder.Descending : ColumnSortOrder.Ascending;
            foreach (GridColumn c in SortedColumns) c.SetSortIndexRaw(-1);
            column.SortOrder = next;
            OnSortChanged();
        }
        internal void MoveSortIndex(GridColumn column, int index)
        {
            List<GridColumn> sorted = SortedColumns.Where(c => c != column).ToList();
            if (index >= 0) sorted.Insert(Math.Min(index, sorted.Count), column); else column.SetSortIndexRaw(-1);
            for (int i = 0; i < sorted.Count; i++) sorted[i].SetSortIndexRaw(i);
            OnSortChanged();
        }
        internal void OnSortChanged() { order = null; OnLayoutChanged(); OnDataChanged(); }

        List<int> Order
        {
            get
            {
                if (order != null) return order;
                List<GridColumn> sorted = SortedColumns.ToList();
                IEnumerable<int> rows = Enumerable.Range(0, dataSource.Count);
                order = sorted.Count == 0 ? rows.ToList() : rows.OrderBy(i => i, Comparer<int>.Create((a, b) => CompareRows(sorted, a, b))).ToList();
                return order;
            }
        }
        int CompareRows(List<GridColumn> sorted, int row1, int row2)
        {
            foreach (GridColumn c in sorted)
            {
                object v1 = ValueGetter(dataSource[row1], c.FieldName), v2 = ValueGetter(dataSource[row2], c.FieldName);
                int result;
                var e = new CustomColumnSortEventArgs(c, v1, v2, row1, row2, c.SortOrder);
                if (c.SortMode == ColumnSortMode.Custom && CustomColumnSort != null) CustomColumnSort(this, e);
                if (e.Handled) result = e.Result;
                else if (c.SortMode == ColumnSortMode.DisplayText) result = string.Compare(FormatValue(c, v1), FormatValue(c, v2), StringComparison.CurrentCulture);
                else result = CompareValues(v1, v2);
                if (c.SortOrder == ColumnSortOrder.Descending) result = -result;
                if (result != 0) return result;
            }
            return 0;
        }
        int CompareValues(object v1, object v2)
        {
            if (v1 == null || v2 == null) return v1 == null ? (v2 == null ? 0 : -1) : 1;
            if (v1 is string && v2 is string) return string.Compare((string)v1, (string)v2, StringComparison.CurrentCulture);
            if (v1.GetType() == v2.GetType() && v1 is IComparable) return ((IComparable)v1).CompareTo(v2);
            if (v1 is IConvertible && v2 is IConvertible && !(v1 is string) && !(v2 is string))
                try { return Convert.ToDecimal(v1).CompareTo(Convert.ToDecimal(v2)); } catch (Exception e) when (e is InvalidCastException || e is OverflowException || e is FormatException) { }
            return string.Compare(DisplayTextGetter(v1), DisplayTextGetter(v2), StringComparison.CurrentCulture);
        }
        public string FormatValue(GridColumn column, object value)
        {
            string format = column.DisplayFormat;
            // An empty date (DateTime.MinValue) shows as an empty cell.
            if (value is DateTime && (DateTime)value == DateTime.MinValue) return "";
            if (value == null || string.IsNullOrEmpty(format)) return DisplayTextGetter(value);
            if (format.Contains("{")) return string.Format(CultureInfo.CurrentCulture, format, value);
            var f = value as IFormattable;
            return f == null ? DisplayTextGetter(value) : f.ToString(format, CultureInfo.CurrentCulture);
        }
        static object GetPropertyPathValue(object row, string path)
        {
            object current = row;
            foreach (string part in (path ?? "").Split('.'))
            {
                if (current == null) return null;
                PropertyDescriptor p = TypeDescriptor.GetProperties(current).Find(part, false);
                if (p == null) return null;
                current = p.GetValue(current);
            }
            return current;
        }
    }
}
