// Stand-in for XAF collection sources (CollectionSource, PropertyCollectionSource): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp
{
    /// <summary>
    /// Keeps the list a list editor binds to. Named criteria are joined with And, and any change to
    /// them reloads the source. Collection and List are built lazily and cleared by Reload or
    /// ResetList, which raise CollectionChanged. CollectionSource queries the object space for
    /// persistent classes and otherwise keeps added objects in memory, filtering them with an
    /// expression evaluator. PropertyCollectionSource reads one member of a master object and
    /// follows that value's ListChanged events.
    /// </summary>
    public class CriteriaDictionary : LightDictionary<string, CriteriaOperator>
    {
        public event EventHandler Changed;
        protected override void OnChanged() { if (Changed != null) Changed(this, EventArgs.Empty); }
        public CriteriaOperator GetTotalCriteria() { return CriteriaOperator.And(Values.Where(v => !ReferenceEquals(v, null)).ToArray()); }
    }

    public abstract class CollectionSourceBase : IDisposable
    {
        object collection;
        IList list;
        protected CollectionSourceBase(IObjectSpace objectSpace)
        {
            ObjectSpace = objectSpace;
            Criteria = new CriteriaDictionary();
            Criteria.Changed += (s, e) => Reload();
            Sorting = new List<SortProperty>();
        }
        public IObjectSpace ObjectSpace { get; private set; }
        public CriteriaDictionary Criteria { get; private set; }
        public List<SortProperty> Sorting { get; private set; }
        public abstract ITypeInfo ObjectTypeInfo { get; }
        public bool IsDisposed { get; private set; }
        public event EventHandler CollectionChanged;
        public event EventHandler CollectionReloaded;

        public object Collection { get { if (collection == null) collection = CreateCollection(); return collection; } }
        // What the list editor shows: the collection, filtered by the criteria when the collection itself cannot be.
        public IList List
        {
            get
            {
                if (list == null) list = CreateList(Collection);
                return list;
            }
        }
        protected abstract object CreateCollection();
        protected virtual IList CreateList(object coll)
        {
            IList l = coll as IList ?? (coll as IEnumerable ?? new object[0]).Cast<object>().ToList();
            return l;
        }
        protected IList Filter(IEnumerable items)
        {
            CriteriaOperator total = Criteria.GetTotalCriteria();
            if (ReferenceEquals(total, null)) return items as IList ?? items.Cast<object>().ToList();
            return new ExpressionEvaluator(total).Filter(items).Cast<object>().ToList();
        }
        public int GetCount() { return List.Count; }
        public virtual void Add(object obj)
        {
            IList l = Collection as IList;
            if (l != null && !l.Contains(obj)) l.Add(obj);
            ResetList();
        }
        public virtual void Remove(object obj)
        {
            IList l = Collection as IList;
            if (l != null) l.Remove(obj);
            ResetList();
        }
        public virtual void Reload() { collection = null; list = null; RaiseChanged(); if (CollectionReloaded != null) CollectionReloaded(this, EventArgs.Empty); }
        protected void ResetList() { list = null; RaiseChanged(); }
        protected void RaiseChanged() { if (CollectionChanged != null) CollectionChanged(this, EventArgs.Empty); }
        public virtual void Dispose() { IsDisposed = true; }
    }

    public class CollectionSource : CollectionSourceBase
    {
        readonly List<object> memory = new List<object>();
        readonly ITypeInfo typeInfo;
        public CollectionSource(IObjectSpace objectSpace, Type objectType) : base(objectSpace)
        {
            typeInfo = XafTypesInfo.Instance.FindTypeInfo(objectType);
        }
        /// <summary>
        /// isServerMode is ignored in this stub, so the source always holds an ordinary collection;
        /// in XAF a true value gives a server-mode collection.
        /// </summary>
        public CollectionSource(IObjectSpace objectSpace, Type objectType, bool isServerMode) : this(objectSpace, objectType) { }
        public override ITypeInfo ObjectTypeInfo { get { return typeInfo; } }
        bool IsPersistent { get { return typeInfo.IsPersistent; } }

        // Persistent classes: an object space query with the combined criteria; others: the objects given to Add.
        protected override object CreateCollection()
        {
            if (!IsPersistent) return memory;
            IList coll = ObjectSpace.CreateCollection(typeInfo.Type, Criteria.GetTotalCriteria());
            var xp = coll as XPCollection;
            if (xp != null) foreach (SortProperty s in Sorting) xp.Sorting.Add(s);
            return coll;
        }
        protected override IList CreateList(object coll) { return IsPersistent ? base.CreateList(coll) : Filter(memory); }
        public override void Add(object obj)
        {
            if (IsPersistent) base.Add(obj);
            else { if (!memory.Contains(obj)) memory.Add(obj); ResetList(); }
        }
        public override void Remove(object obj)
        {
            if (IsPersistent) base.Remove(obj);
            else { memory.Remove(obj); ResetList(); }
        }
    }

    public class PropertyCollectionSource : CollectionSourceBase
    {
        object masterObject;
        IBindingList followed;
        public PropertyCollectionSource(IObjectSpace objectSpace, Type masterObjectType, object masterObject, IMemberInfo memberInfo) : base(objectSpace)
        {
            MasterObjectType = masterObjectType;
            MemberInfo = memberInfo;
            this.masterObject = masterObject;
            // The master object announcing a change of the property makes the list read it again.
            if (objectSpace != null) objectSpace.ObjectChanged += ObjectSpace_ObjectChanged;
        }
        void ObjectSpace_ObjectChanged(object sender, ObjectChangedEventArgs e)
        {
            if (masterObject != null && e.Object == masterObject && e.PropertyName == MemberInfo.Name) Reload();
        }
        public override void Dispose()
        {
            if (ObjectSpace != null) ObjectSpace.ObjectChanged -= ObjectSpace_ObjectChanged;
            Follow(null);
            base.Dispose();
        }
        public Type MasterObjectType { get; private set; }
        public IMemberInfo MemberInfo { get; private set; }
        public override ITypeInfo ObjectTypeInfo { get { return MemberInfo.ListElementTypeInfo; } }
        public object MasterObject
        {
            get { return masterObject; }
            set
            {
                if (masterObject == value) return;
                masterObject = value;
                if (MasterObjectChanged != null) MasterObjectChanged(this, EventArgs.Empty);
                Reload();
            }
        }
        public event EventHandler MasterObjectChanged;
        protected override object CreateCollection()
        {
            object value = masterObject == null ? null : MemberInfo.GetValue(masterObject);
            Follow(value as IBindingList);
            return value ?? new List<object>();
        }
        // A collection that announces its changes (a BindingList, an XPCollection) is shown again when its items change.
        void Follow(IBindingList list)
        {
            if (followed == list) return;
            if (followed != null) followed.ListChanged -= Followed_ListChanged;
            followed = list;
            if (followed != null) followed.ListChanged += Followed_ListChanged;
        }
        void Followed_ListChanged(object sender, ListChangedEventArgs e) { if (e.ListChangedType != ListChangedType.ItemChanged) ResetList(); }
        protected override IList CreateList(object coll) { return Filter((IEnumerable)coll); }
    }
}
