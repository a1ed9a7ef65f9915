// Stand-in for the XtraTreeList tree list (non-visual model of a tree of ITreeNode objects the WinForms renderer draws): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DevExpress.Persistent.Base.General;

namespace DevExpress.XtraTreeList
{
    public class TreeListOptionsBehavior { public bool AllowIncrementalSearch { get; set; } }

    public class TreeListNode
    {
        internal TreeListNode(object data, TreeListNode parent) { Data = data; ParentNode = parent; Nodes = new List<TreeListNode>(); }
        public object Data { get; private set; }
        public TreeListNode ParentNode { get; private set; }
        public List<TreeListNode> Nodes { get; private set; }
        public bool Expanded { get; set; }
        public override string ToString() { return Convert.ToString(Data); }
    }

    // Roots are the data source's objects whose ITreeNode parent is not in the data source; children come from ITreeNode.Children.
    public class TreeList
    {
        IList dataSource = new object[0];
        List<TreeListNode> nodes;
        TreeListNode focusedNode;

        public TreeList()
        {
            OptionsBehavior = new TreeListOptionsBehavior();
            DisplayTextGetter = o => o is ITreeNode ? ((ITreeNode)o).Name : Convert.ToString(o);
        }
        public TreeListOptionsBehavior OptionsBehavior { get; private set; }
        public Func<object, string> DisplayTextGetter { get; set; }
        public event EventHandler DataChanged;
        public event EventHandler FocusedNodeChanged;

        public object DataSource
        {
            get { return dataSource; }
            // A DataTable or another IListSource is not enumerable itself, so it gives an empty
            // tree in this stub, unlike XtraTreeList, which binds to the list the source provides.
            // A plain enumerable is copied once, so later changes to it are not seen.
            set { dataSource = value as IList ?? (value as IEnumerable ?? new object[0]).Cast<object>().ToList(); RefreshDataSource(); }
        }
        public void RefreshDataSource()
        {
            object focused = focusedNode == null ? null : focusedNode.Data;
            nodes = null;
            focusedNode = focused == null ? null : FindNodeByData(focused);
            if (DataChanged != null) DataChanged(this, EventArgs.Empty);
        }
        public List<TreeListNode> Nodes
        {
            get
            {
                if (nodes != null) return nodes;
                var all = dataSource.Cast<object>().ToList();
                var set = new HashSet<object>(all);
                nodes = all.Where(o => !(o is ITreeNode) || ((ITreeNode)o).Parent == null || !set.Contains(((ITreeNode)o).Parent))
                    .Select(o => Build(o, null, new HashSet<object>())).ToList();
                return nodes;
            }
        }
        static TreeListNode Build(object data, TreeListNode parent, HashSet<object> path)
        {
            var node = new TreeListNode(data, parent);
            var tn = data as ITreeNode;
            if (tn != null && tn.Children != null && path.Add(data))
            {
                foreach (object child in tn.Children) node.Nodes.Add(Build(child, node, path));
                path.Remove(data);
            }
            return node;
        }
        public IEnumerable<TreeListNode> AllNodes() { return Walk(Nodes); }
        static IEnumerable<TreeListNode> Walk(IEnumerable<TreeListNode> list)
        {
            foreach (TreeListNode n in list)
            {
                yield return n;
                foreach (TreeListNode c in Walk(n.Nodes)) yield return c;
            }
        }
        public TreeListNode FindNodeByData(object data) { return AllNodes().FirstOrDefault(n => Equals(n.Data, data)); }
        public string GetDisplayText(TreeListNode node) { return node == null ? "" : DisplayTextGetter(node.Data) ?? ""; }

        public TreeListNode FocusedNode
        {
            get { return focusedNode; }
            set
            {
                if (focusedNode == value) return;
                focusedNode = value;
                for (TreeListNode p = value == null ? null : value.ParentNode; p != null; p = p.ParentNode) p.Expanded = true;
                if (FocusedNodeChanged != null) FocusedNodeChanged(this, EventArgs.Empty);
            }
        }

        // Typing while incremental search is allowed: the first node (from the focused one on, in tree order) whose text starts with the typed text.
        public TreeListNode IncrementalSearch(string text)
        {
            if (!OptionsBehavior.AllowIncrementalSearch || string.IsNullOrEmpty(text)) return null;
            List<TreeListNode> all = AllNodes().ToList();
            int start = Math.Max(0, all.IndexOf(focusedNode));
            for (int i = 0; i < all.Count; i++)
            {
                TreeListNode n = all[(start + i) % all.Count];
                if (GetDisplayText(n).StartsWith(text, StringComparison.CurrentCultureIgnoreCase)) { FocusedNode = n; return n; }
            }
            return null;
        }
    }
}
