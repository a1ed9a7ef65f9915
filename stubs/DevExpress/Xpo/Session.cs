// Stand-in for XPO sessions (Session, UnitOfWork, NestedUnitOfWork): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.DB.Helpers;
using DevExpress.Xpo.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    /// <summary>
    /// Keeps an in-memory model of XPO sessions: objects are tracked per table root and by stored
    /// key, changes wait in toSave, toDelete and links, and CommitCore writes them through the
    /// SimpleDataLayer store in rounds of OnSaving, row writes and OnSaved. Loading turns store
    /// rows into objects through MaterializeRow, which reuses an object already held for the same
    /// key. Queries join store selects, narrowed by plain equalities, with tracked objects and then
    /// filter all of them with ExpressionEvaluator. Session commits on every Save or Delete unless
    /// a transaction is open, UnitOfWork waits for CommitChanges, and NestedUnitOfWork mirrors its
    /// parent's objects and hands its changes to the parent rather than to the store.
    /// </summary>
    internal sealed class RefEq : IEqualityComparer<object>
    {
        public static readonly RefEq Instance = new RefEq();
        public new bool Equals(object a, object b) { return ReferenceEquals(a, b); }
        public int GetHashCode(object o) { return RuntimeHelpers.GetHashCode(o); }
    }

    // Insertion-ordered set of objects compared by reference.
    internal sealed class ObjectSet : IEnumerable<XPBaseObject>
    {
        readonly List<XPBaseObject> list = new List<XPBaseObject>();
        readonly HashSet<object> set = new HashSet<object>(RefEq.Instance);
        public int Count { get { return list.Count; } }
        public bool Contains(XPBaseObject o) { return set.Contains(o); }
        public void Add(XPBaseObject o) { if (set.Add(o)) list.Add(o); }
        public void Remove(XPBaseObject o) { if (set.Remove(o)) list.Remove(o); }
        public void Clear() { list.Clear(); set.Clear(); }
        public List<XPBaseObject> ToList() { return new List<XPBaseObject>(list); }
        public IEnumerator<XPBaseObject> GetEnumerator() { return list.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return list.GetEnumerator(); }
    }

    internal sealed class LinkChange
    {
        public XPBaseObject Owner; public XPMemberInfo Member; public XPBaseObject Element; public bool Add;
    }

    public class Session : IDisposable
    {
        static Session() { XpoHooks.Install(); }

        readonly Dictionary<Tuple<XPClassInfo, object>, XPBaseObject> identity = new Dictionary<Tuple<XPClassInfo, object>, XPBaseObject>();
        readonly Dictionary<XPClassInfo, ObjectSet> byRoot = new Dictionary<XPClassInfo, ObjectSet>();
        internal readonly ObjectSet toSave = new ObjectSet();
        internal readonly ObjectSet toDelete = new ObjectSet();
        internal readonly List<LinkChange> links = new List<LinkChange>();
        bool explicitTransaction;
        XPClassInfo constructingForLoad;
        int loadingDepth;
        internal int DeleteVersion, ChangeVersion;

        public Session() : this(XpoDefault.DataLayer) { }
        public Session(IDataLayer layer)
        {
            DataLayer = layer;
            Dictionary = layer != null ? layer.Dictionary : XpoDefault.Dictionary;
            IsObjectModifiedOnNonPersistentPropertyChange = true;
        }

        public IDataLayer DataLayer { get; private set; }
        public XPDictionary Dictionary { get; private set; }
        public IDbConnection Connection { get { return DataLayer == null ? null : DataLayer.Connection; } }
        internal SimpleDataLayer Layer { get { return DataLayer as SimpleDataLayer; } }
        public bool IsObjectModifiedOnNonPersistentPropertyChange { get; set; }
        public bool IsObjectsSaving { get; private set; }
        public bool IsObjectsLoading { get { return loadingDepth > 0; } }
        public virtual bool InTransaction { get { return explicitTransaction; } }
        internal virtual bool TracksChanges { get { return false; } }
        public bool IsDisposed { get; private set; }

        public event ObjectChangeEventHandler ObjectChanged;
        public event EventHandler BeforeCommitTransaction;
        public event EventHandler AfterCommitTransaction;

        public XPClassInfo GetClassInfo(Type classType) { return Dictionary.GetClassInfo(classType); }
        public XPClassInfo GetClassInfo(object theObject) { return Dictionary.GetClassInfo(theObject.GetType()); }
        public XPClassInfo GetClassInfo<T>() { return Dictionary.GetClassInfo(typeof(T)); }

        #region tracking
        // Called from the XPBaseObject constructor; true when the session is building that object to load it.
        internal bool AttachObject(XPBaseObject o)
        {
            if (constructingForLoad != null) { constructingForLoad = null; o.loading = 1; return true; }
            o.isNew = true;
            var ci = o.ClassInfo;
            if (!ci.IsPersistent) return false;
            if (Layer != null) Layer.Ensure(ci);
            Track(o);
            var k = ci.KeyProperty;
            if (k != null && k.IsAutoGenerate && XpoStorage.StorageType(k) == typeof(Guid))
            {
                o.loading++;
                try { k.SetValue(o, Guid.NewGuid()); } finally { o.loading--; }
            }
            if (TracksChanges) toSave.Add(o);
            return false;
        }

        internal static object Construct(XPClassInfo ci, Session session)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var t = ci.ClassType;
            var ctor = t.GetConstructor(flags, null, new[] { typeof(Session) }, null);
            object[] args = { session };
            if (ctor == null) { ctor = t.GetConstructor(flags, null, new[] { typeof(Session), typeof(XPClassInfo) }, null); args = new object[] { session, ci }; }
            if (ctor == null) throw new InvalidOperationException(t.FullName + " has no (Session) constructor.");
            try { return ctor.Invoke(args); }
            catch (TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
        }
        internal object CreateObjectOfClass(XPClassInfo ci) { return Construct(ci, this); }

        // A fresh instance filled by the session itself: no AfterConstruction, IsLoading until the caller ends it.
        internal XPBaseObject NewForLoad(XPClassInfo ci)
        {
            constructingForLoad = ci;
            XPBaseObject o;
            try { o = (XPBaseObject)Construct(ci, this); } finally { constructingForLoad = null; }
            Track(o);
            return o;
        }

        internal void Track(XPBaseObject o)
        {
            var root = o.ClassInfo.TableRoot;
            ObjectSet set;
            if (!byRoot.TryGetValue(root, out set)) byRoot[root] = set = new ObjectSet();
            set.Add(o);
        }
        void Untrack(XPBaseObject o)
        {
            ObjectSet set;
            if (byRoot.TryGetValue(o.ClassInfo.TableRoot, out set)) set.Remove(o);
            if (o.StoredKey != null) identity.Remove(Tuple.Create(o.ClassInfo.TableRoot, o.StoredKey));
        }
        internal IEnumerable<XPBaseObject> TrackedOf(XPClassInfo ci)
        {
            ObjectSet set;
            if (!byRoot.TryGetValue(ci.TableRoot, out set)) return Enumerable.Empty<XPBaseObject>();
            return set.ToList().Where(o => ci.ClassType.IsInstanceOfType(o));
        }
        internal void Register(XPBaseObject o, object key)
        {
            var root = o.ClassInfo.TableRoot;
            if (o.StoredKey != null && !Equals(o.StoredKey, key)) identity.Remove(Tuple.Create(root, o.StoredKey));
            o.StoredKey = key;
            if (key != null) identity[Tuple.Create(root, key)] = o;
        }

        internal void OnObjectChanged(XPBaseObject o, string propertyName, object oldValue, object newValue)
        {
            if (o.isDeleted || o.Session != this || !o.ClassInfo.IsPersistent) return;
            ChangeVersion++;
            var m = o.ClassInfo.FindMember(propertyName);
            if ((m == null || !(m.IsPersistent || m.IsAliased || m.IsAssociationList)) && !IsObjectModifiedOnNonPersistentPropertyChange) return;
            o.isModified = true;
            if (TracksChanges) toSave.Add(o);
        }
        internal void RaiseObjectChanged(XPBaseObject o, ObjectChangeEventArgs e) { if (ObjectChanged != null) ObjectChanged(o, e); }
        #endregion

        #region loading
        internal XPBaseObject MaterializeRow(XPClassInfo ci, Dictionary<string, object> row, DataStoreBase store)
        {
            object typeName;
            row.TryGetValue(store.ObjectTypeColumn, out typeName);
            var cls = ci;
            if (typeName is string && (string)typeName != ci.FullName)
            {
                var c2 = Dictionary.QueryClassInfo(XpoHooks.FindType((string)typeName));
                if (c2 != null && c2.IsAssignableTo(ci)) cls = c2;
            }
            var km = cls.KeyProperty;
            object raw, key;
            if (km.IsPersistent)
            {
                row.TryGetValue(store.Ident(km.MappingField), out raw);
                key = XpoStorage.FromStore(XpoStorage.StorageType(km), raw);
            }
            else key = CompositeKey(km.MemberType, row, store);
            XPBaseObject o;
            if (identity.TryGetValue(Tuple.Create(cls.TableRoot, key), out o)) return o;
            if (cls.IsAbstract) return null;
            o = NewForLoad(cls);
            Register(o, key);
            if (!km.IsPersistent) km.SetValue(o, key);
            loadingDepth++;
            try { ApplyRow(o, cls, row, store); }
            finally { loadingDepth--; o.loading = 0; }
            o.CallOnLoaded();
            return o;
        }

        // A struct key over several columns: each [Persistent("COL")] property of it read from the row (references as objects).
        object CompositeKey(Type keyType, Dictionary<string, object> row, DataStoreBase store)
        {
            object key = Activator.CreateInstance(keyType);
            foreach (PropertyInfo p in keyType.GetProperties())
            {
                var pa = (PersistentAttribute)Attribute.GetCustomAttribute(p, typeof(PersistentAttribute));
                object raw;
                if (!row.TryGetValue(store.Ident(pa != null && pa.MapTo != null ? pa.MapTo : p.Name), out raw)) continue;
                XPClassInfo rc = Dictionary.QueryClassInfo(p.PropertyType);
                p.SetValue(key, rc == null ? XpoStorage.FromStore(p.PropertyType, raw)
                    : raw == null ? null : GetObjectByKey(rc, XpoStorage.FromStore(XpoStorage.StorageType(rc.KeyProperty), raw)));
            }
            return key;
        }

        void ApplyRow(XPBaseObject o, XPClassInfo ci, Dictionary<string, object> row, DataStoreBase store)
        {
            foreach (var m in ci.PersistentProperties)
            {
                object raw;
                if (!row.TryGetValue(store.Ident(m.MappingField), out raw)) continue;
                if (m.IsDelayed) { o.delayed[m.Name] = new object[] { raw, null }; continue; }
                object v = m.ReferenceType != null ? HeldOrLoaded(m.ReferenceType, raw) : XpoStorage.FromStore(m.MemberType, raw);
                m.SetValue(o, v);
            }
        }

        internal List<XPBaseObject> Materialize(XPClassInfo ci, List<Dictionary<string, object>> rows)
        {
            var store = Layer.Store;
            return rows.Select(r => MaterializeRow(ci, r, store)).Where(o => o != null).ToList();
        }

        static Dictionary<string, object> Where(string column, object value) { return new Dictionary<string, object> { { column, value } }; }

        // Rows of the class and its subclasses; plain "member = value" parts of the criteria narrow the
        // select (the criteria is still checked on every object afterwards).
        internal virtual List<XPBaseObject> LoadObjects(XPClassInfo ci, CriteriaOperator criteria)
        {
            var layer = Layer;
            if (layer == null || !ci.IsPersistent) return new List<XPBaseObject>();
            layer.Ensure(ci);
            var where = new Dictionary<string, object>();
            CollectEqualities(ci, criteria, where);
            return Materialize(ci, layer.Store.Select(layer.Table(ci), where, ci.TableRoot == ci ? null : ci.SubTypeNames));
        }

        static void CollectEqualities(XPClassInfo ci, CriteriaOperator criteria, Dictionary<string, object> where)
        {
            var g = criteria as GroupOperator;
            if (g != null && g.OperatorType == GroupOperatorType.And) { foreach (var op in g.Operands) CollectEqualities(ci, op, where); return; }
            var b = criteria as BinaryOperator;
            if (b == null || b.OperatorType != BinaryOperatorType.Equal) return;
            var prop = (b.LeftOperand as OperandProperty) ?? (b.RightOperand as OperandProperty);
            var val = (b.LeftOperand as OperandValue) ?? (b.RightOperand as OperandValue);
            if (prop == null || val == null || val.Value == null || val.Value is string && ((string)val.Value).StartsWith("@")) return;
            var m = ci.FindMember(prop.PropertyName);
            if (m == null || !m.IsPersistent || m.IsDelayed || where.ContainsKey(m.MappingField)) return;
            object v = val.Value;
            var o = v as XPBaseObject;
            if (o != null) { if (m.ReferenceType == null) return; v = XpoStorage.KeyOf(o); }
            else if (v is Enum) v = Convert.ToInt32(v);
            var storage = XpoStorage.StorageType(m);
            if (v == null) return;
            if (!storage.IsInstanceOfType(v))
            {
                if (!IsNumber(v.GetType()) || !IsNumber(storage)) return;
                var c = Convert.ChangeType(v, storage, System.Globalization.CultureInfo.InvariantCulture);
                if (Convert.ToDecimal(c) != Convert.ToDecimal(v)) return;
                v = c;
            }
            where[m.MappingField] = v;
        }
        static bool IsNumber(Type t)
        {
            var c = Type.GetTypeCode(t);
            return c >= TypeCode.SByte && c <= TypeCode.Decimal && !t.IsEnum;
        }

        internal virtual XPBaseObject LoadObjectByKey(XPClassInfo ci, object key)
        {
            var layer = Layer;
            if (layer == null || !ci.IsPersistent) return null;
            layer.Ensure(ci);
            var t = layer.Table(ci);
            var rows = layer.Store.Select(t, Where(t.KeyColumn.Name, key), null);
            return rows.Count == 0 ? null : MaterializeRow(ci.TableRoot, rows[0], layer.Store);
        }

        internal virtual void LoadReferencing(XPBaseObject owner, XPMemberInfo collection)
        {
            var layer = Layer;
            if (layer == null || owner.isNew || owner.StoredKey == null) return;
            var elem = collection.CollectionElementType;
            var refm = collection.GetAssociatedMember();
            if (refm == null || !refm.IsPersistent) return;
            layer.Ensure(elem);
            Materialize(elem, layer.Store.Select(layer.Table(elem), Where(refm.MappingField, owner.StoredKey), elem.TableRoot == elem ? null : elem.SubTypeNames));
        }

        internal virtual IEnumerable<XPBaseObject> LoadLinked(XPBaseObject owner, XPMemberInfo m)
        {
            var layer = Layer;
            if (layer == null || owner.isNew || owner.StoredKey == null) return Enumerable.Empty<XPBaseObject>();
            var im = m.IntermediateClass;
            layer.Ensure(im);
            var t = layer.Table(im);
            string ownerCol = im.GetMember(m.GetAssociatedMember().Name).MappingField, elemCol = im.GetMember(m.Name).MappingField;
            var rows = layer.Store.Select(t, Where(ownerCol, owner.StoredKey), null);
            return rows.Select(r => GetObjectByKey(m.CollectionElementType, r[layer.Store.Ident(elemCol)]) as XPBaseObject).Where(o => o != null).ToList();
        }

        // Objects of an association end: what the store holds, as the session currently sees it.
        internal List<XPBaseObject> AssociatedObjects(XPBaseObject owner, XPMemberInfo collection)
        {
            if (collection.IsManyToMany)
            {
                var result = LoadLinked(owner, collection).ToList();
                var back = collection.GetAssociatedMember();
                foreach (var l in links)
                {
                    XPBaseObject other = l.Owner == owner && l.Member == collection ? l.Element : l.Element == owner && l.Member == back ? l.Owner : null;
                    if (other == null) continue;
                    if (!l.Add) result.Remove(other);
                    else if (!result.Contains(other)) result.Add(other);
                }
                return result.Where(o => !o.isDeleted).ToList();
            }
            LoadReferencing(owner, collection);
            var refm = collection.GetAssociatedMember();
            if (refm == null) return new List<XPBaseObject>();
            return TrackedOf(collection.CollectionElementType).Where(o => !o.isDeleted && ReferenceEquals(refm.GetValue(o), owner)).ToList();
        }

        internal List<XPBaseObject> QueryObjects(XPClassInfo ci, CriteriaOperator criteria)
        {
            var loaded = LoadObjects(ci, criteria);
            var seen = new HashSet<object>(loaded, RefEq.Instance);
            var all = loaded.Concat(TrackedOf(ci).Where(o => !seen.Contains(o))).ToList();
            var ev = ReferenceEquals(criteria, null) ? null : new ExpressionEvaluator(criteria);
            return all.Where(o => !o.isDeleted && ci.ClassType.IsInstanceOfType(o) && (ev == null || ev.Fit(o))).ToList();
        }
        #endregion

        #region queries
        public object GetObjectByKey(XPClassInfo classInfo, object id)
        {
            var o = HeldOrLoaded(classInfo, id);
            return o != null && !o.isDeleted ? o : null;
        }
        // The object of a key, held or read; a row being read names it so even while it is deleted (its aggregated parts are read then).
        XPBaseObject HeldOrLoaded(XPClassInfo classInfo, object id)
        {
            if (id == null) return null;
            var key = XpoStorage.NormalizeKey(classInfo, id);
            XPBaseObject o;
            if (!identity.TryGetValue(Tuple.Create(classInfo.TableRoot, key), out o))
            {
                if (!XpoStorage.IsEmptyKey(key)) o = TrackedOf(classInfo.TableRoot).FirstOrDefault(x => x.isNew && Equals(XpoStorage.KeyOf(x), key));
                if (o == null) o = LoadObjectByKey(classInfo, key);
            }
            return o != null && classInfo.ClassType.IsInstanceOfType(o) ? o : null;
        }
        public object GetObjectByKey(Type classType, object id) { return GetObjectByKey(GetClassInfo(classType), id); }
        public T GetObjectByKey<T>(object id) { return (T)GetObjectByKey(typeof(T), id); }

        public object FindObject(XPClassInfo classInfo, CriteriaOperator criteria) { return QueryObjects(classInfo, criteria).FirstOrDefault(); }
        public object FindObject(Type classType, CriteriaOperator criteria) { return FindObject(GetClassInfo(classType), criteria); }
        public T FindObject<T>(CriteriaOperator criteria) { return (T)FindObject(typeof(T), criteria); }

        /// <summary>
        /// The selectDeleted and force arguments are ignored in this stub. In XPO, selectDeleted
        /// also returns objects that are marked deleted by deferred deletion, and force reloads the
        /// objects from the data store.
        /// </summary>
        public ICollection GetObjects(XPClassInfo classInfo, CriteriaOperator criteria, SortingCollection sorting, int topSelectedRecords, bool selectDeleted, bool force)
        {
            var list = XPCollection.Sort(QueryObjects(classInfo, criteria).Cast<object>().ToList(), sorting);
            return topSelectedRecords > 0 ? list.Take(topSelectedRecords).ToList() : list;
        }
        public ICollection GetObjects(XPClassInfo classInfo, CriteriaOperator criteria) { return GetObjects(classInfo, criteria, null, 0, false, false); }
        public ICollection GetObjects(Type classType, CriteriaOperator criteria) { return GetObjects(GetClassInfo(classType), criteria); }
        public ICollection GetObjects(Type classType) { return GetObjects(GetClassInfo(classType), null); }

        public object Evaluate(XPClassInfo classInfo, CriteriaOperator expression, CriteriaOperator criteria)
        {
            return new ExpressionEvaluator(expression).EvaluateOnObjects(QueryObjects(classInfo, criteria));
        }
        public object Evaluate(Type objectType, CriteriaOperator expression, CriteriaOperator criteria) { return Evaluate(GetClassInfo(objectType), expression, criteria); }
        public object Evaluate<T>(CriteriaOperator expression, CriteriaOperator criteria) { return Evaluate(typeof(T), expression, criteria); }
        #endregion

        #region changes
        public void Save(object theObject)
        {
            var o = theObject as XPBaseObject;
            if (o == null) return;
            if (o.Session != this) { o.Session.Save(o); return; }
            if (o.isDeleted || !o.ClassInfo.IsPersistent) return;
            toSave.Add(o);
            if (!InTransaction && !IsObjectsSaving) CommitCore();
        }
        public void Save(ICollection objects) { foreach (var o in objects.Cast<object>().ToList()) Save(o); }

        public void Delete(object theObject)
        {
            var o = theObject as XPBaseObject;
            if (o == null) return;
            if (o.Session != this) { o.Session.Delete(o); return; }
            if (o.isDeleted || o.isDeleting) return;
            o.isDeleting = true;
            try
            {
                o.CallOnDeleting();
                // Deleted from here on: its aggregated parts, deleted next, see it so.
                o.isDeleted = true;
                var ci = o.ClassInfo;
                foreach (var m in ci.Members.Where(m => m.IsAggregated && !m.HasAttribute(typeof(NonPersistentAttribute))).ToList())
                {
                    if (m.IsAssociationList)
                        foreach (var e in o.GetCollectionCore(m).Cast<object>().ToList()) Delete(e);
                    else if (m.ReferenceType != null && m.IsPersistent)
                        Delete(m.GetValue(o));
                }
                foreach (var m in ci.Members.Where(m => m.IsAssociation && !m.IsCollection && m.IsPersistent))
                {
                    var owner = m.GetValue(o) as XPBaseObject;
                    var c = owner == null ? null : owner.LoadedCollection(m.GetAssociatedMember());
                    if (c != null) c.InternalRemove(o);
                }
                foreach (var m in ci.Members.Where(m => m.IsManyToMany))
                {
                    var c = o.LoadedCollection(m);
                    if (c == null) continue;
                    foreach (XPBaseObject e in c.Cast<object>().ToList())
                    {
                        var back = e.LoadedCollection(m.GetAssociatedMember());
                        if (back != null) back.InternalRemove(o);
                    }
                }
                links.RemoveAll(l => l.Owner == o || l.Element == o);
                toSave.Remove(o);
                DeleteVersion++;
                if (o.isNew) { Untrack(o); o.isInvalidated = true; }
                else toDelete.Add(o);
                o.CallOnDeleted();
            }
            catch { o.isDeleted = false; throw; }
            finally { o.isDeleting = false; }
            if (!InTransaction && !IsObjectsSaving) CommitCore();
        }
        public void Delete(ICollection objects) { foreach (var o in objects.Cast<object>().ToList()) Delete(o); }

        internal void AddLink(XPBaseObject owner, XPMemberInfo member, XPBaseObject element, bool add)
        {
            var back = member.GetAssociatedMember();
            int i = links.FindIndex(l => l.Add != add && ((l.Owner == owner && l.Member == member && l.Element == element) || (l.Owner == element && l.Member == back && l.Element == owner)));
            if (i >= 0) links.RemoveAt(i);
            else links.Add(new LinkChange { Owner = owner, Member = member, Element = element, Add = add });
            owner.isModified = true;
            if (TracksChanges) toSave.Add(owner);
        }

        public virtual void BeginTransaction() { explicitTransaction = true; }
        public virtual void CommitTransaction() { CommitCore(); if (!IsObjectsSaving) explicitTransaction = false; }
        public void FlushChanges() { CommitCore(); }

        public virtual void RollbackTransaction()
        {
            if (IsObjectsSaving) return;
            explicitTransaction = false;
            var toReload = toSave.Where(o => !o.isNew).Concat(toDelete).ToList();
            foreach (var o in toSave.Where(o => o.isNew).ToList()) { Untrack(o); o.isInvalidated = true; }
            foreach (var o in toDelete) o.isDeleted = false;
            toSave.Clear(); toDelete.Clear(); links.Clear();
            DeleteVersion++;
            foreach (var o in toReload) { ReloadObject(o); o.isModified = false; }
            ResetLoadedCollections();
        }
        void ResetLoadedCollections()
        {
            foreach (var set in byRoot.Values.ToList())
                foreach (var o in set.ToList())
                    foreach (var c in o.collections.Values.ToList()) if (c.IsLoaded) c.Reset();
        }

        // Queued saves: OnSaving (which may queue more), then rows, then OnSaved, repeated while work remains.
        internal void CommitCore()
        {
            if (IsObjectsSaving) return;
            if (BeforeCommitTransaction != null) BeforeCommitTransaction(this, EventArgs.Empty);
            IsObjectsSaving = true;
            var store = Layer == null || this is NestedUnitOfWork ? null : Layer.Store;
            bool began = false;
            try
            {
                for (int round = 0; round < 10; round++)
                {
                    var processed = new HashSet<object>(RefEq.Instance);
                    for (var pending = toSave.ToList(); pending.Count > 0; pending = toSave.Where(o => !processed.Contains(o)).ToList())
                        foreach (var next in pending)
                        {
                            processed.Add(next);
                            if (next.isDeleted || !toSave.Contains(next)) continue;
                            if (!began && store != null) { store.Begin(); began = true; }
                            next.CallOnSaving();
                            CollectDependents(next);
                        }
                    if (toSave.Count == 0 && toDelete.Count == 0 && links.Count == 0) break;
                    if (!began && store != null) { store.Begin(); began = true; }
                    var saving = toSave.Where(o => !o.isDeleted).ToList();
                    var deleting = toDelete.ToList();
                    var linkSnap = links.ToList();
                    toSave.Clear(); toDelete.Clear(); links.Clear();
                    var assigned = new List<XPBaseObject>();
                    try { WriteChanges(saving, deleting, linkSnap, assigned); }
                    catch
                    {
                        foreach (var o in assigned)
                        {
                            var k = o.ClassInfo.KeyProperty;
                            o.loading++;
                            try { k.SetValue(o, XpoStorage.FromStore(k.MemberType, null)); } finally { o.loading--; }
                        }
                        foreach (var o in saving) toSave.Add(o);
                        foreach (var o in deleting) toDelete.Add(o);
                        links.InsertRange(0, linkSnap);
                        throw;
                    }
                    foreach (var o in saving)
                    {
                        var key = XpoStorage.KeyOf(o);
                        if (store != null || !XpoStorage.IsEmptyKey(key)) Register(o, key);
                        o.isNew = false; o.isModified = false;
                    }
                    foreach (var o in deleting) { Untrack(o); o.isInvalidated = true; }
                    foreach (var o in saving) o.CallOnSaved();
                }
                if (began) store.Commit();
            }
            catch
            {
                if (began) store.Rollback();
                throw;
            }
            finally { IsObjectsSaving = false; }
            if (AfterCommitTransaction != null) AfterCommitTransaction(this, EventArgs.Empty);
        }

        // New objects referenced by a saved object, and new or changed members of its loaded collections, go with it.
        void CollectDependents(XPBaseObject o)
        {
            var ci = o.ClassInfo;
            foreach (var m in ci.ObjectProperties)
            {
                object v;
                if (m.IsDelayed) { object[] slot; v = o.delayed.TryGetValue(m.Name, out slot) ? slot[1] : null; }
                else v = m.GetValue(o);
                var r = v as XPBaseObject;
                if (r != null && r.Session == this && r.isNew && !r.isDeleted && r.ClassInfo.IsPersistent) toSave.Add(r);
            }
            foreach (var m in ci.AssociationListProperties)
            {
                var c = o.LoadedCollection(m);
                if (c == null) continue;
                foreach (var e in c.Items.OfType<XPBaseObject>())
                    if (e.Session == this && !e.isDeleted && (e.isNew || (m.IsAggregated && e.isModified))) toSave.Add(e);
            }
            foreach (var l in links)
            {
                if (l.Owner.isNew) toSave.Add(l.Owner);
                if (l.Element.isNew) toSave.Add(l.Element);
            }
        }

        internal static object StoredValue(XPBaseObject o, XPMemberInfo m)
        {
            if (m.IsDelayed)
            {
                object[] slot;
                if (!o.delayed.TryGetValue(m.Name, out slot)) return null;
                return slot[1] == null ? slot[0] : XpoStorage.ToStore(m, slot[1]);
            }
            return XpoStorage.ToStore(m, m.GetValue(o));
        }

        internal virtual void WriteChanges(List<XPBaseObject> saving, List<XPBaseObject> deleting, List<LinkChange> linkSnap, List<XPBaseObject> assigned)
        {
            var layer = Layer;
            if (layer == null) return;
            var store = layer.Store;
            foreach (var o in saving)
            {
                var ci = o.ClassInfo;
                layer.Ensure(ci);
                var t = layer.Table(ci);
                if (!o.isNew || !t.AutoKey || !XpoStorage.IsEmptyKey(XpoStorage.KeyOf(o))) continue;
                var k = ci.KeyProperty;
                o.loading++;
                try { k.SetValue(o, XpoStorage.FromStore(k.MemberType, store.NextKey(t))); } finally { o.loading--; }
                assigned.Add(o);
            }
            foreach (var o in saving)
            {
                var ci = o.ClassInfo;
                var t = layer.Table(ci);
                var row = new Dictionary<string, object>();
                if (t.HasObjectType) row[store.ObjectTypeColumn] = ci.FullName;
                foreach (var m in ci.PersistentProperties) row[m.MappingField] = StoredValue(o, m);
                if (o.isNew) store.Insert(t, row);
                else store.Update(t, o.StoredKey, row);
            }
            foreach (var l in linkSnap)
            {
                if (l.Owner.isDeleted || l.Element.isDeleted) continue;
                var im = l.Member.IntermediateClass;
                layer.Ensure(im);
                var t = layer.Table(im);
                var values = new Dictionary<string, object> {
                    { im.GetMember(l.Member.GetAssociatedMember().Name).MappingField, XpoStorage.KeyOf(l.Owner) },
                    { im.GetMember(l.Member.Name).MappingField, XpoStorage.KeyOf(l.Element) } };
                if (!l.Add) { store.Delete(t, values); continue; }
                values[t.KeyColumn.Name] = store.NextKey(t);
                store.Insert(t, values);
            }
            foreach (var o in deleting)
            {
                var ci = o.ClassInfo;
                layer.Ensure(ci);
                var t = layer.Table(ci);
                // In this stub the row is always removed. In XPO, a class with deferred deletion,
                // which XPObject and XPCustomObject have by default, keeps its row and sets the
                // GCRecord column instead.
                store.Delete(t, new Dictionary<string, object> { { t.KeyColumn.Name, o.StoredKey } });
                foreach (var m in ci.Members.Where(m => m.IsManyToMany))
                {
                    var im = m.IntermediateClass;
                    layer.Ensure(im);
                    store.Delete(layer.Table(im), new Dictionary<string, object> { { im.GetMember(m.GetAssociatedMember().Name).MappingField, o.StoredKey } });
                }
            }
        }

        public void Reload(object theObject) { Reload(theObject, false); }
        public void Reload(object theObject, bool forceAggregatesReload)
        {
            var o = theObject as XPBaseObject;
            if (o == null || o.isNew) return;
            if (o.Session != this) { o.Session.Reload(o, forceAggregatesReload); return; }
            ReloadObject(o);
            o.isModified = false;
            toSave.Remove(o);
            if (forceAggregatesReload) foreach (var c in o.collections.Values) c.Reset();
        }

        // False when the object's row is gone.
        internal virtual bool ReloadObject(XPBaseObject o)
        {
            var layer = Layer;
            if (layer == null || o.StoredKey == null) return true;
            var t = layer.Table(o.ClassInfo);
            var rows = layer.Store.Select(t, Where(t.KeyColumn.Name, o.StoredKey), null);
            if (rows.Count == 0) return false;
            o.loading++; loadingDepth++;
            try { ApplyRow(o, o.ClassInfo, rows[0], layer.Store); }
            finally { o.loading--; loadingDepth--; }
            o.RaiseReloaded();
            return true;
        }

        public bool IsNewObject(object theObject) { var o = theObject as XPBaseObject; return o != null && o.isNew; }
        public bool IsObjectToSave(object theObject) { return IsObjectToSave(theObject, false); }
        public virtual bool IsObjectToSave(object theObject, bool includeParent) { var o = theObject as XPBaseObject; return o != null && toSave.Contains(o); }
        public bool IsObjectToDelete(object theObject) { return IsObjectToDelete(theObject, false); }
        public virtual bool IsObjectToDelete(object theObject, bool includeParent) { var o = theObject as XPBaseObject; return o != null && toDelete.Contains(o); }
        public ICollection GetObjectsToSave() { return GetObjectsToSave(false); }
        public virtual ICollection GetObjectsToSave(bool includeParent) { return toSave.Where(o => !o.isDeleted).ToList(); }
        public ICollection GetObjectsToDelete() { return GetObjectsToDelete(false); }
        public virtual ICollection GetObjectsToDelete(bool includeParent) { return toDelete.ToList(); }

        // A refresh: every saved object held is read again from its row (one object per row stays); one whose row is gone is let go,
        // and the collections read since the rollback are read again without it.
        internal void ReloadHeldObjects()
        {
            foreach (var set in byRoot.Values.ToList())
                foreach (var o in set.ToList()) if (!o.isNew && !ReloadObject(o)) { Untrack(o); o.isInvalidated = true; }
            ResetLoadedCollections();
        }

        public void UpdateSchema(params Type[] types)
        {
            var layer = Layer;
            if (layer == null) return;
            var classes = types == null || types.Length == 0 ? Dictionary.Classes.Where(c => c.ClassType != null) : types.Select(t => Dictionary.QueryClassInfo(t)).Where(c => c != null);
            layer.UpdateSchema(classes.ToArray());
        }
        #endregion

        public virtual void Dispose() { IsDisposed = true; }
    }

    public class UnitOfWork : Session
    {
        public UnitOfWork() { }
        public UnitOfWork(IDataLayer layer) : base(layer) { }
        public override bool InTransaction { get { return true; } }
        internal override bool TracksChanges { get { return true; } }
        public override void BeginTransaction() { }
        public virtual void CommitChanges() { CommitTransaction(); }
    }

    // Works over its parent session's objects; CommitChanges hands its changes to the parent (not to the store).
    public class NestedUnitOfWork : UnitOfWork
    {
        readonly Dictionary<object, XPBaseObject> toNested = new Dictionary<object, XPBaseObject>(RefEq.Instance);
        readonly Dictionary<object, XPBaseObject> toParent = new Dictionary<object, XPBaseObject>(RefEq.Instance);

        public NestedUnitOfWork(Session parent) : base(parent.DataLayer) { Parent = parent; }
        public Session Parent { get; private set; }

        public T GetNestedObject<T>(T obj) { return (T)(object)FromParent(obj as XPBaseObject); }
        public T GetParentObject<T>(T obj)
        {
            var o = obj as XPBaseObject;
            if (o == null) return default(T);
            if (o.Session != this) return obj;
            XPBaseObject p;
            return toParent.TryGetValue(o, out p) ? (T)(object)p : default(T);
        }

        internal XPBaseObject FromParent(XPBaseObject p)
        {
            if (p == null || p.Session == this) return p;
            XPBaseObject n;
            if (toNested.TryGetValue(p, out n)) return n;
            n = NewForLoad(p.ClassInfo);
            toNested[p] = n; toParent[n] = p;
            if (!p.isNew) Register(n, p.StoredKey);
            try { CopyValues(p, n, FromParent); }
            finally { n.loading = 0; }
            n.CallOnLoaded();
            return n;
        }

        XPBaseObject ToParent(XPBaseObject n)
        {
            if (n == null || n.Session != this) return n;
            XPBaseObject p;
            if (toParent.TryGetValue(n, out p)) return p;
            p = Parent.NewForLoad(n.ClassInfo);
            p.loading = 0; p.isNew = true;
            if (Parent.TracksChanges) Parent.toSave.Add(p);
            toParent[n] = p; toNested[p] = n;
            CopyValues(n, p, ToParent);
            return p;
        }

        static void CopyValues(XPBaseObject from, XPBaseObject to, Func<XPBaseObject, XPBaseObject> map)
        {
            foreach (var m in from.ClassInfo.PersistentProperties)
            {
                var v = m.GetValue(from);
                if (m.ReferenceType != null) v = map(v as XPBaseObject);
                m.SetValue(to, v);
            }
        }

        internal override List<XPBaseObject> LoadObjects(XPClassInfo ci, CriteriaOperator criteria) { return Parent.QueryObjects(ci, criteria).Select(FromParent).ToList(); }
        internal override XPBaseObject LoadObjectByKey(XPClassInfo ci, object key) { return FromParent(Parent.GetObjectByKey(ci, key) as XPBaseObject); }
        internal override void LoadReferencing(XPBaseObject owner, XPMemberInfo collection)
        {
            XPBaseObject p;
            if (toParent.TryGetValue(owner, out p)) foreach (var e in p.GetCollectionCore(collection).Cast<object>().ToList()) FromParent(e as XPBaseObject);
        }
        internal override IEnumerable<XPBaseObject> LoadLinked(XPBaseObject owner, XPMemberInfo m)
        {
            XPBaseObject p;
            if (!toParent.TryGetValue(owner, out p)) return Enumerable.Empty<XPBaseObject>();
            return p.GetCollectionCore(m).Cast<object>().ToList().Select(e => FromParent(e as XPBaseObject)).ToList();
        }
        internal override bool ReloadObject(XPBaseObject o)
        {
            XPBaseObject p;
            if (!toParent.TryGetValue(o, out p) || p.isDeleted || p.isInvalidated) return false;
            o.loading++;
            try { CopyValues(p, o, FromParent); } finally { o.loading--; }
            o.RaiseReloaded();
            return true;
        }

        internal override void WriteChanges(List<XPBaseObject> saving, List<XPBaseObject> deleting, List<LinkChange> linkSnap, List<XPBaseObject> assigned)
        {
            var parents = saving.Select(ToParent).ToList();
            foreach (var n in saving) CopyValues(n, toParent[n], ToParent);
            foreach (var l in linkSnap)
            {
                var c = ToParent(l.Owner).GetCollectionCore(l.Member);
                if (l.Add) c.Add(ToParent(l.Element)); else c.Remove(ToParent(l.Element));
            }
            foreach (var n in deleting) { XPBaseObject p; if (toParent.TryGetValue(n, out p)) Parent.Delete(p); }
            foreach (var p in parents) Parent.Save(p);
        }

        public override bool IsObjectToSave(object theObject, bool includeParent)
        {
            if (base.IsObjectToSave(theObject, false)) return true;
            var o = theObject as XPBaseObject;
            XPBaseObject p;
            return includeParent && o != null && toParent.TryGetValue(o, out p) && Parent.IsObjectToSave(p, true);
        }
        public override ICollection GetObjectsToSave(bool includeParent)
        {
            var list = base.GetObjectsToSave(false).Cast<object>().ToList();
            if (includeParent) list.AddRange(Parent.GetObjectsToSave(true).Cast<object>().Where(p => !list.Contains(p)));
            return list;
        }
    }
}
