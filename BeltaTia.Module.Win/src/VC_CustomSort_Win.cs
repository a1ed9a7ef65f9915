/*
 * Lets grid list views order columns by a custom algorithm named in the column model. When view
 * controls are created it subscribes to the grid's CustomColumnSort event, switches each matching
 * column to custom sort mode and records its algorithm name by field name; on deactivation it
 * clears that map and unsubscribes. Only "NUMERO/ANO" is compared here: year first, then number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.ExpressApp.Win.Editors;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Model;

namespace BeltaTia.Module.Win
{
    public partial class VC_CustomSort_Win : DevExpress.ExpressApp.ViewController
    {
        public VC_CustomSort_Win()
        {
            InitializeComponent();
            RegisterActions(components);
            TargetViewType = ViewType.ListView;
        }

        /// <summary>
        /// Maps grid column field name to sort algorithm name; filled in OnViewControlsCreated and
        /// cleared in OnDeactivated.
        /// </summary>
        private Dictionary<string, string> vSortAlgName = new Dictionary<string, string>();
        protected override void OnDeactivated()
        {
            vSortAlgName.Clear();
            if ((View is ListView) && ((View as ListView).Editor is GridListEditor))
            {
                var editor = (GridListEditor)((ListView)View).Editor;
                editor.GridView.CustomColumnSort -= GridView_CustomColumnSort;
            }
            base.OnDeactivated();
        }

        protected override void OnViewControlsCreated()
        {
            base.OnViewControlsCreated();
            if ((View is ListView) && ((View as ListView).Editor is GridListEditor))
            {
                var editor = (GridListEditor)((ListView)View).Editor;
                editor.GridView.CustomColumnSort += GridView_CustomColumnSort;
                var colAlg = (View as ListView).Model.Columns
                   .Where(c => c is IModelColumnCustomSortAlg && (c as IModelColumnCustomSortAlg).SortAlgorithmName != "");
                foreach (var col in colAlg)
                {
                    // Model columns with no matching grid column are ignored.
                    if (editor.GridView.Columns[col.PropertyName] != null)
                    {
                        editor.GridView.Columns[col.PropertyName].SortMode = ColumnSortMode.Custom;
                        vSortAlgName.Add(col.PropertyName, (col as IModelColumnCustomSortAlg).SortAlgorithmName);
                    }
                }
            }
        }

        void GridView_CustomColumnSort(object sender, CustomColumnSortEventArgs e)
        {
            // The grid raises this event for columns in custom sort mode, which are the ones given
            // an entry in the map above.
            if (vSortAlgName[e.Column.FieldName] == "NUMERO/ANO")
            {
                int v1Num, v1Ano, v2Num, v2Ano;
                ExtraiNumero(Convert.ToString(e.Value1), out v1Num, out v1Ano);
                ExtraiNumero(Convert.ToString(e.Value2), out v2Num, out v2Ano);
                // Year decides first, so "12/2020" sorts before "3/2021"; for other algorithm
                // names Handled stays false and the grid sorts normally.
                e.Result = v1Ano.CompareTo(v2Ano);
                if (e.Result == 0) e.Result = v1Num.CompareTo(v2Num);
                e.Handled = true;
            }
        }

        private static void ExtraiNumero(string v1, out int v1Num, out int v1Ano)
        {
            try {
                // The number is the text before the first slash and the year is the four
                // characters after it, so "15/2023" gives 15 and 2023; a missing slash, short text
                // or non-numeric part yields 0 and 0.
                v1Num = Convert.ToInt32(v1.Substring(0,v1.IndexOf("/")));
                v1Ano = Convert.ToInt32(v1.Substring(v1.IndexOf("/") + 1, 4));
            }
            catch
            { v1Num = 0; v1Ano = 0; }
                
        }
    }
}
