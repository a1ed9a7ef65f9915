// Stand-in for DevExpress.Data.ColumnSortOrder (sort order of model columns): written from the callers in BeltaTia.
namespace DevExpress.Data
{
    public enum ColumnSortOrder { None, Ascending, Descending }
}
