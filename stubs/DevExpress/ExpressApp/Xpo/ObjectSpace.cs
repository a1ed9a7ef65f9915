// Stand-in for XAF object spaces (IObjectSpace, XPObjectSpace over a UnitOfWork, nested spaces, provider): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Xpo;
using DevExpress.Xpo.DB;
using DevExpress.Xpo.Metadata;

namespace DevExpress.ExpressApp
{
    /// <summary>
    /// Wraps an XPO UnitOfWork in the IObjectSpace contract. Session object changes, except those
    /// raised while objects load, become ObjectChanged and mark the space modified. Commit,
    /// rollback and refresh raise a cancellable event before acting and a completion event after.
    /// Every live XPObjectSpace sits in a static list of weak references, pruned on construction
    /// and disposal, so FindObjectSpaceByObject can find the space whose session holds an object. A
    /// nested space runs over a NestedUnitOfWork of its parent, and GetObject maps objects between
    /// parent and nested sessions directly and between other sessions by key.
    /// </summary>
    public class ObjectChangedEventArgs : EventArgs
    {
        public ObjectChangedEventArgs(object obj, string propertyName, object oldValue, object newValue)
        {
            Object = obj; PropertyName = propertyName; OldValue = oldValue; NewValue = newValue;
        }
        public object Object { get; private set; }
        public string PropertyName { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }
        public IMemberInfo MemberInfo
        {
            get { return Object == null || PropertyName == null ? null : XafTypesInfo.Instance.FindTypeInfo(Object.GetType()).FindMember(PropertyName); }
        }
    }

    public class ObjectManipulatingEventArgs : EventArgs
    {
        public ObjectManipulatingEventArgs(object obj) { Object = obj; }
        public object Object { get; private set; }
    }

    public interface IObjectSpace : IDisposable
    {
        ITypesInfo TypesInfo { get; }
        object Owner { get; set; }
        bool IsModified { get; }
        bool IsDisposed { get; }
        IList ModifiedObjects { get; }
        void CommitChanges();
        void Rollback();
        bool Refresh();
        void ReloadObject(object obj);
        T CreateObject<T>();
        object CreateObject(Type type);
        T GetObject<T>(T obj);
        object GetObject(object obj);
        T GetObjectByKey<T>(object key);
        object GetObjectByKey(Type type, object key);
        object GetKeyValue(object obj);
        T FindObject<T>(CriteriaOperator criteria);
        T FindObject<T>(CriteriaOperator criteria, bool inTransaction);
        object FindObject(Type type, CriteriaOperator criteria);
        IList<T> GetObjects<T>();
        IList<T> GetObjects<T>(CriteriaOperator criteria);
        IList GetObjects(Type type, CriteriaOperator criteria);
        IList CreateCollection(Type objectType);
        IList CreateCollection(Type objectType, CriteriaOperator criteria);
        void Delete(object obj);
        bool IsNewObject(object obj);
        bool IsDeletedObject(object obj);
        bool IsObjectToSave(object obj);
        IList GetObjectsToSave(bool includeParent);
        IList GetObjectsToDelete(bool includeParent);
        void SetModified(object obj);
        void SetModified(object obj, IMemberInfo memberInfo);
        IObjectSpace CreateNestedObjectSpace();
        event EventHandler<ObjectChangedEventArgs> ObjectChanged;
        event EventHandler<CancelEventArgs> Committing;
        event EventHandler Committed;
        event EventHandler<ObjectManipulatingEventArgs> ObjectSaving;
        event EventHandler<ObjectManipulatingEventArgs> ObjectDeleted;
        event EventHandler<CancelEventArgs> RollingBack;
        event EventHandler Rolledback;
        event EventHandler<CancelEventArgs> Refreshing;
        event EventHandler Reloaded;
        event EventHandler ModifiedChanged;
        event EventHandler Disposed;
    }

    public interface INestedObjectSpace : IObjectSpace
    {
        IObjectSpace ParentObjectSpace { get; }
    }

    public interface IObjectSpaceProvider
    {
        ITypesInfo TypesInfo { get; }
        string ConnectionString { get; set; }
        IObjectSpace CreateObjectSpace();
        IObjectSpace CreateUpdatingObjectSpace(bool allowUpdateSchema);
        void UpdateSchema();
    }
}

namespace DevExpress.ExpressApp.Xpo
{
    public class XPObjectSpace : IObjectSpace
    {
        static readonly List<WeakReference> liveSpaces = new List<WeakReference>();
        bool isModified;

        public XPObjectSpace(ITypesInfo typesInfo, UnitOfWork unitOfWork)
        {
            TypesInfo = typesInfo ?? XafTypesInfo.Instance;
            Session = unitOfWork;
            unitOfWork.ObjectChanged += Session_ObjectChanged;
            lock (liveSpaces) { liveSpaces.RemoveAll(w => !w.IsAlive); liveSpaces.Add(new WeakReference(this)); }
        }
        public XPObjectSpace(UnitOfWork unitOfWork) : this(XafTypesInfo.Instance, unitOfWork) { }

        public ITypesInfo TypesInfo { get; private set; }
        public UnitOfWork Session { get; private set; }
        public object Owner { get; set; }
        public bool IsDisposed { get; private set; }

        public event EventHandler<ObjectChangedEventArgs> ObjectChanged;
        public event EventHandler<CancelEventArgs> Committing;
        public event EventHandler Committed;
        public event EventHandler<ObjectManipulatingEventArgs> ObjectSaving;
        public event EventHandler<ObjectManipulatingEventArgs> ObjectDeleted;
        public event EventHandler<CancelEventArgs> RollingBack;
        public event EventHandler Rolledback;
        public event EventHandler<CancelEventArgs> Refreshing;
        public event EventHandler Reloaded;
        public event EventHandler ModifiedChanged;
        public event EventHandler Disposed;

        public static XPObjectSpace FindObjectSpaceByObject(object obj)
        {
            Session session = GetSession(obj);
            if (session == null) return null;
            lock (liveSpaces)
                return liveSpaces.Select(w => w.Target as XPObjectSpace).FirstOrDefault(s => s != null && !s.IsDisposed && s.Session == session);
        }
        internal static Session GetSession(object obj)
        {
            var xo = obj as IXPSimpleObject;
            return xo == null ? null : xo.Session;
        }

        void Session_ObjectChanged(object sender, ObjectChangeEventArgs e)
        {
            if (Session.IsObjectsLoading) return;
            OnObjectChanged(new ObjectChangedEventArgs(e.Object, e.PropertyName, e.OldValue, e.NewValue));
        }
        protected virtual void OnObjectChanged(ObjectChangedEventArgs e)
        {
            SetIsModified(true);
            if (ObjectChanged != null) ObjectChanged(this, e);
        }
        void SetIsModified(bool value)
        {
            if (isModified == value) return;
            isModified = value;
            if (ModifiedChanged != null) ModifiedChanged(this, EventArgs.Empty);
        }

        public bool IsModified { get { return isModified || Session.GetObjectsToSave().Count > 0 || Session.GetObjectsToDelete().Count > 0; } }
        public IList ModifiedObjects { get { return GetObjectsToSave(false).Cast<object>().Union(GetObjectsToDelete(false).Cast<object>()).ToList(); } }
        public virtual IList GetObjectsToSave(bool includeParent) { return Session.GetObjectsToSave().Cast<object>().ToList(); }
        public virtual IList GetObjectsToDelete(bool includeParent) { return Session.GetObjectsToDelete().Cast<object>().ToList(); }
        public bool IsNewObject(object obj) { return GetSession(obj) != null && Session.IsNewObject(obj); }
        public bool IsDeletedObject(object obj) { var xo = obj as XPBaseObject; return xo != null && xo.IsDeleted; }
        public bool IsObjectToSave(object obj) { return GetSession(obj) != null && Session.IsObjectToSave(obj); }
        public void SetModified(object obj) { SetModified(obj, null); }
        public void SetModified(object obj, IMemberInfo memberInfo)
        {
            OnObjectChanged(new ObjectChangedEventArgs(obj, memberInfo == null ? null : memberInfo.Name, null, null));
        }

        public virtual void CommitChanges()
        {
            var e = new CancelEventArgs();
            if (Committing != null) Committing(this, e);
            if (e.Cancel) return;
            if (ObjectSaving != null)
                foreach (object o in GetObjectsToSave(false)) ObjectSaving(this, new ObjectManipulatingEventArgs(o));
            var deleted = GetObjectsToDelete(false);
            Session.CommitChanges();
            SetIsModified(false);
            if (ObjectDeleted != null) foreach (object o in deleted) ObjectDeleted(this, new ObjectManipulatingEventArgs(o));
            if (Committed != null) Committed(this, EventArgs.Empty);
        }

        public virtual void Rollback()
        {
            var e = new CancelEventArgs();
            if (RollingBack != null) RollingBack(this, e);
            if (e.Cancel) return;
            Session.RollbackTransaction();
            SetIsModified(false);
            if (Rolledback != null) Rolledback(this, EventArgs.Empty);
        }

        // Drops pending changes and reads the objects held again; views show their current values.
        public virtual bool Refresh()
        {
            var e = new CancelEventArgs();
            if (Refreshing != null) Refreshing(this, e);
            if (e.Cancel) return false;
            Session.RollbackTransaction();
            Session.ReloadHeldObjects();
            SetIsModified(false);
            if (Reloaded != null) Reloaded(this, EventArgs.Empty);
            return true;
        }
        public void ReloadObject(object obj) { if (GetSession(obj) == Session) Session.Reload(obj); }

        static bool IsXpoType(Type type) { return type != null && !type.IsInterface && XpoDefault.Dictionary.QueryClassInfo(type) != null; }
        static bool IsPersistentType(Type type)
        {
            XPClassInfo ci = type == null || type.IsInterface ? null : XpoDefault.Dictionary.QueryClassInfo(type);
            return ci != null && ci.IsPersistent;
        }

        public T CreateObject<T>() { return (T)CreateObject(typeof(T)); }
        public virtual object CreateObject(Type type)
        {
            object obj = IsXpoType(type) ? Session.GetClassInfo(type).CreateNewObject(Session) : Activator.CreateInstance(type);
            SetIsModified(true);
            return obj;
        }

        public T GetObject<T>(T obj) { return (T)GetObject((object)obj); }
        public virtual object GetObject(object obj)
        {
            if (obj == null) return null;
            Session owner = GetSession(obj);
            if (owner == null || owner == Session) return obj;
            if (!IsPersistentType(obj.GetType())) return obj;
            var nested = Session as NestedUnitOfWork;
            if (nested != null && nested.Parent == owner) return nested.GetNestedObject(obj);
            var ownerNested = owner as NestedUnitOfWork;
            if (ownerNested != null && ownerNested.Parent == Session) return ownerNested.GetParentObject(obj);
            object key = GetKeyValue(obj);
            return key == null ? null : Session.GetObjectByKey(obj.GetType(), key);
        }
        public object GetKeyValue(object obj)
        {
            if (obj == null) return null;
            XPClassInfo ci = IsXpoType(obj.GetType()) ? XpoDefault.Dictionary.GetClassInfo(obj.GetType()) : null;
            if (ci != null && ci.KeyProperty != null) return ci.KeyProperty.GetValue(obj);
            IMemberInfo key = TypesInfo.FindTypeInfo(obj.GetType()).KeyMember;
            return key == null ? null : key.GetValue(obj);
        }
        public T GetObjectByKey<T>(object key) { return (T)GetObjectByKey(typeof(T), key); }
        public object GetObjectByKey(Type type, object key) { return key == null || !IsXpoType(type) ? null : Session.GetObjectByKey(type, key); }

        public T FindObject<T>(CriteriaOperator criteria) { return (T)FindObject(typeof(T), criteria); }
        /// <summary>
        /// inTransaction is ignored in this stub, so only the session's own FindObject is used; in
        /// XAF a true value also matches objects created or changed in the space but not yet saved.
        /// </summary>
        public T FindObject<T>(CriteriaOperator criteria, bool inTransaction) { return FindObject<T>(criteria); }
        public object FindObject(Type type, CriteriaOperator criteria) { return IsPersistentType(type) ? Session.FindObject(type, criteria) : null; }

        public IList<T> GetObjects<T>() { return GetObjects<T>(null); }
        public IList<T> GetObjects<T>(CriteriaOperator criteria) { return GetObjects(typeof(T), criteria).Cast<T>().ToList(); }
        public IList GetObjects(Type type, CriteriaOperator criteria) { return CreateCollection(type, criteria); }
        public IList CreateCollection(Type objectType) { return CreateCollection(objectType, null); }
        public virtual IList CreateCollection(Type objectType, CriteriaOperator criteria)
        {
            if (!IsPersistentType(objectType)) return new List<object>();
            return new XPCollection(Session, objectType, criteria);
        }

        public virtual void Delete(object obj)
        {
            if (obj == null) return;
            var list = obj as IList;
            if (list != null && !(obj is XPBaseObject)) { foreach (object o in list.Cast<object>().ToList()) Delete(o); return; }
            if (GetSession(obj) == Session) Session.Delete(obj);
            SetIsModified(true);
        }

        public virtual IObjectSpace CreateNestedObjectSpace() { return new XPNestedObjectSpace(this); }

        public void Dispose()
        {
            if (IsDisposed) return;
            IsDisposed = true;
            Session.ObjectChanged -= Session_ObjectChanged;
            lock (liveSpaces) liveSpaces.RemoveAll(w => !w.IsAlive || w.Target == this);
            if (Disposed != null) Disposed(this, EventArgs.Empty);
            Session.Dispose();
        }
        public override string ToString() { return GetType().Name; }
    }

    public class XPNestedObjectSpace : XPObjectSpace, INestedObjectSpace
    {
        public XPNestedObjectSpace(XPObjectSpace parent) : base(parent.TypesInfo, new NestedUnitOfWork(parent.Session)) { ParentObjectSpace = parent; }
        public IObjectSpace ParentObjectSpace { get; private set; }
        public new NestedUnitOfWork Session { get { return (NestedUnitOfWork)base.Session; } }
        public override IList GetObjectsToSave(bool includeParent)
        {
            IList own = base.GetObjectsToSave(false);
            return includeParent ? own.Cast<object>().Union(ParentObjectSpace.GetObjectsToSave(true).Cast<object>()).ToList() : own;
        }
        // Changes go into the parent space, which then counts as modified.
        public override void CommitChanges()
        {
            base.CommitChanges();
            ParentObjectSpace.SetModified(null);
        }
    }

    public class XPObjectSpaceProvider : IObjectSpaceProvider
    {
        IDataLayer dataLayer;
        public XPObjectSpaceProvider(string connectionString) { ConnectionString = connectionString; }
        /// <summary>
        /// The connection argument is ignored in this stub, and the data layer is built from the
        /// connection string alone; in XAF the given connection is used.
        /// </summary>
        public XPObjectSpaceProvider(string connectionString, System.Data.IDbConnection connection) : this(connectionString) { }
        public XPObjectSpaceProvider(IDataLayer dataLayer) { this.dataLayer = dataLayer; }
        public string ConnectionString { get; set; }
        public ITypesInfo TypesInfo { get { return XafTypesInfo.Instance; } }
        public IDataLayer DataLayer
        {
            get
            {
                if (dataLayer == null) dataLayer = XpoDefault.GetDataLayer(ConnectionString, AutoCreateOption.DatabaseAndSchema);
                return dataLayer;
            }
        }
        public IObjectSpace CreateObjectSpace() { return new XPObjectSpace(TypesInfo, new UnitOfWork(DataLayer)); }
        public IObjectSpace CreateUpdatingObjectSpace(bool allowUpdateSchema)
        {
            if (allowUpdateSchema) UpdateSchema();
            return CreateObjectSpace();
        }
        // Creates the table and the missing columns of every persistent class known to the XPO dictionary.
        public void UpdateSchema()
        {
            XPClassInfo[] classes = XpoDefault.Dictionary.Classes.Where(c => c.IsPersistent).ToArray();
            var simple = DataLayer as SimpleDataLayer;
            if (simple != null) simple.UpdateSchema(classes);
            else using (var uow = new UnitOfWork(DataLayer)) uow.UpdateSchema(classes.Where(c => c.ClassType != null).Select(c => c.ClassType).ToArray());
        }
    }
}
