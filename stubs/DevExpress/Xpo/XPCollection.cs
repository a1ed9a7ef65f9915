// Stand-in for XPO collections (XPCollection, XPCollection<T>, ProxyCollection): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    // A query (session + criteria), an association end (owner + member) or a filtered copy of another collection.
    public class XPCollection : IList, IBindingList, IDisposable
    {
        readonly XPBaseObject owner;
        readonly XPMemberInfo ownerMember;
        readonly XPCollection source;
        List<object> items = new List<object>();
        List<object> view;
        int viewSortVersion, viewDeleteVersion, viewChangeVersion;
        bool loaded;
        CriteriaOperator criteria, filter;
        SortingCollection sorting = new SortingCollection();
        int top;

        public XPCollection(Session session, Type objType) : this(session, objType, null) { }
        public XPCollection(Session session, Type objType, CriteriaOperator criteria, params SortProperty[] sortProperties)
            : this(session, session.GetClassInfo(objType), criteria, sortProperties) { }
        public XPCollection(Session session, XPClassInfo objInfo) : this(session, objInfo, null) { }
        public XPCollection(Session session, XPClassInfo objInfo, CriteriaOperator criteria, params SortProperty[] sortProperties)
        {
            Session = session; ObjectClassInfo = objInfo; this.criteria = criteria;
            if (sortProperties != null) foreach (var p in sortProperties) sorting.Add(p);
        }
        public XPCollection(Session session, XPBaseObject theOwner, XPMemberInfo refProperty)
        {
            Session = session; owner = theOwner; ownerMember = refProperty; ObjectClassInfo = refProperty.CollectionElementType;
        }
        public XPCollection(XPCollection originalCollection, CriteriaOperator filter)
        {
            Session = originalCollection.Session; ObjectClassInfo = originalCollection.ObjectClassInfo; source = originalCollection; criteria = filter;
        }

        public Session Session { get; private set; }
        public XPClassInfo ObjectClassInfo { get; private set; }
        public Type ObjectType { get { return ObjectClassInfo.ClassType; } }
        public bool IsLoaded { get { return loaded; } }
        internal List<object> Items { get { return items; } }

        public CriteriaOperator Criteria
        {
            get { return criteria; }
            set { criteria = value; if (owner == null && source == null) Reset(); else view = null; }
        }
        public CriteriaOperator Filter { get { return filter; } set { filter = value; view = null; } }
        public SortingCollection Sorting { get { return sorting; } set { sorting = value ?? new SortingCollection(); view = null; } }
        public int TopReturnedObjects { get { return top; } set { top = value; view = null; } }

        /// <summary>
        /// AllowNew is fixed at false and AddNew throws here. The real XPCollection has a settable
        /// AllowNew that defaults to true, and its AddNew creates an object of ObjectType in the
        /// session.
        /// </summary>
        bool IBindingList.AllowNew { get { return false; } }
        bool IBindingList.AllowEdit { get { return true; } }
        bool IBindingList.AllowRemove { get { return true; } }
        bool IBindingList.SupportsChangeNotification { get { return true; } }
        bool IBindingList.SupportsSearching { get { return false; } }
        /// <summary>
        /// Sorting through the binding-list interface is switched off here, and ApplySort throws.
        /// The real XPCollection supports it by setting its Sorting from the property descriptor.
        /// </summary>
        bool IBindingList.SupportsSorting { get { return false; } }
        bool IBindingList.IsSorted { get { return false; } }
        PropertyDescriptor IBindingList.SortProperty { get { return null; } }
        ListSortDirection IBindingList.SortDirection { get { return ListSortDirection.Ascending; } }
        object IBindingList.AddNew() { throw new NotSupportedException(); }
        void IBindingList.AddIndex(PropertyDescriptor property) { }
        void IBindingList.ApplySort(PropertyDescriptor property, ListSortDirection direction) { throw new NotSupportedException(); }
        int IBindingList.Find(PropertyDescriptor property, object key) { throw new NotSupportedException(); }
        void IBindingList.RemoveIndex(PropertyDescriptor property) { }
        void IBindingList.RemoveSort() { }
        public event ListChangedEventHandler ListChanged;
        public event XPCollectionChangedEventHandler CollectionChanged;

        public void Load() { EnsureLoaded(); }
        public void Reload() { Reset(); }
        internal void Reset()
        {
            loaded = false; items = new List<object>(); view = null;
            if (ListChanged != null) ListChanged(this, new ListChangedEventArgs(ListChangedType.Reset, -1));
        }

        void EnsureLoaded()
        {
            if (loaded) return;
            loaded = true;
            try
            {
                if (owner != null) items = Session.AssociatedObjects(owner, ownerMember).Cast<object>().ToList();
                else if (source != null) items = new List<object>(source.View);
                // A query lists what is stored: objects new in this session are in it only when added to it.
                else items = Session.QueryObjects(ObjectClassInfo, criteria).Where(o => !o.isNew).Cast<object>().ToList();
            }
            catch { loaded = false; throw; }
            view = null;
        }

        internal List<object> View
        {
            get
            {
                EnsureLoaded();
                // A sorted view follows changes of its objects' values.
                if (view == null || viewSortVersion != sorting.Version || viewDeleteVersion != Session.DeleteVersion
                    || (sorting.Count > 0 && viewChangeVersion != Session.ChangeVersion))
                {
                    IEnumerable<object> v = items.Where(o => { var x = o as XPBaseObject; return x == null || !x.IsDeleted; });
                    if ((owner != null || source != null) && !ReferenceEquals(criteria, null)) { var ev = new ExpressionEvaluator(criteria); v = v.Where(ev.Fit).ToList(); }
                    if (!ReferenceEquals(filter, null)) { var ev = new ExpressionEvaluator(filter); v = v.Where(ev.Fit).ToList(); }
                    var list = Sort(v.ToList(), sorting);
                    // TopReturnedObjects is applied in memory, after every matching object has
                    // been loaded and sorted. XPO sends it with the query, so the database returns
                    // only that many rows.
                    if (top > 0 && list.Count > top) list = list.Take(top).ToList();
                    view = list; viewSortVersion = sorting.Version; viewDeleteVersion = Session.DeleteVersion; viewChangeVersion = Session.ChangeVersion;
                }
                return view;
            }
        }

        /// <summary>
        /// Sorting always happens in memory with ValueComparer. Strings follow the current culture,
        /// values of different numeric types are compared as decimals, and other mismatched types
        /// are compared by their ToString text. XPO hands the sorting of an unloaded query to the
        /// database, so there the database collation decides the order.
        /// </summary>
        internal static List<object> Sort(List<object> list, SortingCollection sorting)
        {
            if (sorting == null || sorting.Count == 0) return list;
            IOrderedEnumerable<object> q = null;
            foreach (var sp in sorting)
            {
                var ev = new ExpressionEvaluator(sp.Property);
                Func<object, object> key = o => ev.Evaluate(o);
                bool desc = sp.Direction == SortingDirection.Descending;
                q = q == null ? (desc ? list.OrderByDescending(key, ValueComparer.Instance) : list.OrderBy(key, ValueComparer.Instance))
                              : (desc ? q.ThenByDescending(key, ValueComparer.Instance) : q.ThenBy(key, ValueComparer.Instance));
            }
            return q.ToList();
        }

        sealed class ValueComparer : IComparer<object>
        {
            public static readonly ValueComparer Instance = new ValueComparer();
            public int Compare(object a, object b)
            {
                if (a == null || b == null) return a == null ? (b == null ? 0 : -1) : 1;
                if (a is string && b is string) return string.Compare((string)a, (string)b, StringComparison.CurrentCulture);
                if (a.GetType() == b.GetType() && a is IComparable) return ((IComparable)a).CompareTo(b);
                if (a is IConvertible && b is IConvertible && !(a is string) && !(b is string))
                    return Convert.ToDecimal(a, CultureInfo.InvariantCulture).CompareTo(Convert.ToDecimal(b, CultureInfo.InvariantCulture));
                return string.Compare(a.ToString(), b.ToString(), StringComparison.CurrentCulture);
            }
        }

        void Raise(XPCollectionChangedType type, object o)
        {
            if (CollectionChanged != null) CollectionChanged(this, new XPCollectionChangedEventArgs(type, o));
        }

        internal void InternalAdd(object o)
        {
            if (items.Contains(o)) return;
            Raise(XPCollectionChangedType.BeforeAdd, o);
            items.Add(o);
            view = null;
            Raise(XPCollectionChangedType.AfterAdd, o);
            if (ListChanged != null) ListChanged(this, new ListChangedEventArgs(ListChangedType.ItemAdded, items.Count - 1));
        }
        internal void InternalRemove(object o)
        {
            int i = items.IndexOf(o);
            if (i < 0) return;
            Raise(XPCollectionChangedType.BeforeRemove, o);
            items.RemoveAt(i);
            view = null;
            Raise(XPCollectionChangedType.AfterRemove, o);
            if (ListChanged != null) ListChanged(this, new ListChangedEventArgs(ListChangedType.ItemDeleted, i));
        }

        // Add/Remove on an association end keep the other end in step (reference or link).
        internal void BaseAdd(object o)
        {
            EnsureLoaded();
            if (owner == null) { InternalAdd(o); return; }
            var x = (XPBaseObject)o;
            var back = ownerMember.GetAssociatedMember();
            if (ownerMember.IsManyToMany)
            {
                if (items.Contains(o)) return;
                InternalAdd(o);
                Session.AddLink(owner, ownerMember, x, true);
                var other = x.LoadedCollection(back);
                if (other != null) other.InternalAdd(owner);
                return;
            }
            // The element refers to its owner before the list announces it.
            if (!ReferenceEquals(back.GetValue(o), owner)) back.SetValue(o, owner);
            InternalAdd(o);
        }
        internal bool BaseRemove(object o)
        {
            EnsureLoaded();
            if (!items.Contains(o)) return false;
            InternalRemove(o);
            if (owner == null) return true;
            var back = ownerMember.GetAssociatedMember();
            if (ownerMember.IsManyToMany)
            {
                Session.AddLink(owner, ownerMember, (XPBaseObject)o, false);
                var other = ((XPBaseObject)o).LoadedCollection(back);
                if (other != null) other.InternalRemove(owner);
            }
            else if (ReferenceEquals(back.GetValue(o), owner)) back.SetValue(o, null);
            return true;
        }

        public int Count { get { return View.Count; } }
        public object this[int index] { get { return View[index]; } set { throw new NotSupportedException(); } }
        public int Add(object newObject) { BaseAdd(newObject); return View.IndexOf(newObject); }
        public void AddRange(ICollection objects) { foreach (var o in objects.Cast<object>().ToList()) BaseAdd(o); }
        public void Remove(object theObject) { BaseRemove(theObject); }
        public void RemoveAt(int index) { BaseRemove(View[index]); }
        public void Insert(int index, object value) { BaseAdd(value); }
        public void Clear() { foreach (var o in View.ToList()) BaseRemove(o); }
        public bool Contains(object value) { return View.Contains(value); }
        public int IndexOf(object value) { return View.IndexOf(value); }
        public bool IsReadOnly { get { return false; } }
        public bool IsFixedSize { get { return false; } }
        public object SyncRoot { get { return this; } }
        public bool IsSynchronized { get { return false; } }
        public void CopyTo(Array array, int index) { ((ICollection)View).CopyTo(array, index); }
        public IEnumerator GetEnumerator() { return View.GetEnumerator(); }
        public void Dispose() { }
    }

    public class XPCollection<T> : XPCollection, IList<T>
    {
        public XPCollection(Session session) : base(session, typeof(T)) { }
        public XPCollection(Session session, CriteriaOperator theCriteria, params SortProperty[] sortProperties) : base(session, typeof(T), theCriteria, sortProperties) { }
        public XPCollection(Session session, XPBaseObject theOwner, XPMemberInfo refProperty) : base(session, theOwner, refProperty) { }
        public XPCollection(XPCollection<T> originalCollection, CriteriaOperator filter) : base(originalCollection, filter) { }

        public new T this[int index] { get { return (T)View[index]; } set { throw new NotSupportedException(); } }
        public IList<T> Objects { get { return View.Cast<T>().ToList(); } }
        public void Add(T newObject) { BaseAdd(newObject); }
        public void AddRange(IEnumerable<T> objects) { foreach (var o in objects.ToList()) BaseAdd(o); }
        public bool Remove(T theObject) { return BaseRemove(theObject); }
        public bool Contains(T item) { return View.Contains(item); }
        public int IndexOf(T item) { return View.IndexOf(item); }
        public void Insert(int index, T item) { BaseAdd(item); }
        public void CopyTo(T[] array, int arrayIndex) { View.Cast<T>().ToList().CopyTo(array, arrayIndex); }
        public new IEnumerator<T> GetEnumerator() { return View.Cast<T>().GetEnumerator(); }
        bool ICollection<T>.IsReadOnly { get { return false; } }
    }

    // A list standing for a collection inside another list (XAF collection sources); the wrapped list stays reachable.
    public class ProxyCollection : IList
    {
        public ProxyCollection(Session session, XPClassInfo objectClassInfo, IList originalCollection)
        {
            Session = session; ObjectClassInfo = objectClassInfo; OriginalCollection = originalCollection;
        }
        public Session Session { get; private set; }
        public XPClassInfo ObjectClassInfo { get; private set; }
        public IList OriginalCollection { get; private set; }
        public object this[int index] { get { return OriginalCollection[index]; } set { OriginalCollection[index] = value; } }
        public int Count { get { return OriginalCollection.Count; } }
        public bool IsReadOnly { get { return OriginalCollection.IsReadOnly; } }
        public bool IsFixedSize { get { return OriginalCollection.IsFixedSize; } }
        public object SyncRoot { get { return OriginalCollection.SyncRoot; } }
        public bool IsSynchronized { get { return false; } }
        public int Add(object value) { return OriginalCollection.Add(value); }
        public void Clear() { OriginalCollection.Clear(); }
        public bool Contains(object value) { return OriginalCollection.Contains(value); }
        public int IndexOf(object value) { return OriginalCollection.IndexOf(value); }
        public void Insert(int index, object value) { OriginalCollection.Insert(index, value); }
        public void Remove(object value) { OriginalCollection.Remove(value); }
        public void RemoveAt(int index) { OriginalCollection.RemoveAt(index); }
        public void CopyTo(Array array, int index) { OriginalCollection.CopyTo(array, index); }
        public IEnumerator GetEnumerator() { return OriginalCollection.GetEnumerator(); }
    }
}
