// Stand-in for the XPO persistent base classes (XPBaseObject, XPLiteObject, XPCustomObject, XPObject): written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.Data.Filtering;
using DevExpress.Data.Filtering.Helpers;
using DevExpress.Xpo.Metadata;

namespace DevExpress.Xpo
{
    public interface IXPSimpleObject
    {
        Session Session { get; }
        XPClassInfo ClassInfo { get; }
    }

    [NonPersistent]
    public abstract class XPBaseObject : IXPSimpleObject, INotifyPropertyChanged
    {
        readonly Session session;
        XPClassInfo classInfo;
        internal int loading;
        internal bool isNew, isModified, isDeleted, isDeleting, isInvalidated, isSaving;
        internal object StoredKey;
        internal readonly Dictionary<string, XPCollection> collections = new Dictionary<string, XPCollection>();
        readonly Dictionary<string, object> values = new Dictionary<string, object>();
        internal readonly Dictionary<string, object[]> delayed = new Dictionary<string, object[]>();

        protected XPBaseObject() : this(XpoDefault.Session) { }
        /// <summary>
        /// The classInfo argument is ignored in this stub, and ClassInfo is always taken from the
        /// object's runtime type, unlike XPO, which uses the class info passed in.
        /// </summary>
        protected XPBaseObject(Session session, XPClassInfo classInfo) : this(session) { }
        protected XPBaseObject(Session session)
        {
            this.session = session ?? XpoDefault.Session;
            if (!this.session.AttachObject(this)) AfterConstruction();
        }

        public Session Session { get { return session; } }
        public XPClassInfo ClassInfo { get { return classInfo ?? (classInfo = session.Dictionary.GetClassInfo(GetType())); } }
        [Browsable(false)] public bool IsLoading { get { return loading > 0; } }
        [Browsable(false)] public bool IsSaving { get { return isSaving; } }
        [Browsable(false)] public bool IsDeleted { get { return isDeleted; } }
        [Browsable(false)] public bool IsInvalidated { get { return isInvalidated; } }

        public event ObjectChangeEventHandler Changed;
        public event PropertyChangedEventHandler PropertyChanged;

        public virtual void AfterConstruction() { }
        protected virtual void OnLoaded() { }
        protected virtual void OnSaving() { }
        protected virtual void OnSaved() { }
        protected virtual void OnDeleting() { }
        protected virtual void OnDeleted() { }
        internal void CallOnLoaded() { OnLoaded(); }
        internal void CallOnSaving() { isSaving = true; try { OnSaving(); } finally { isSaving = false; } }
        internal void CallOnSaved() { isSaving = true; try { OnSaved(); } finally { isSaving = false; } }
        internal void CallOnDeleting() { OnDeleting(); }
        internal void CallOnDeleted() { OnDeleted(); }

        protected virtual void OnChanged(string propertyName, object oldValue, object newValue)
        {
            if (loading > 0) return;
            session.OnObjectChanged(this, propertyName, oldValue, newValue);
            var args = new ObjectChangeEventArgs(this, propertyName, oldValue, newValue);
            if (Changed != null) Changed(this, args);
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            session.RaiseObjectChanged(this, args);
        }
        protected void OnChanged(string propertyName) { if (loading == 0) OnChanged(propertyName, null, null); }
        internal void RaiseChanged(string propertyName, object oldValue, object newValue) { OnChanged(propertyName, oldValue, newValue); }
        // Its values were read again (a rollback or refresh put them back): its Changed listeners hear of it, no property named.
        internal void RaiseReloaded() { if (Changed != null) Changed(this, new ObjectChangeEventArgs(this, null, null, null)); }

        // Association ends follow a changed reference, then OnChanged runs (never while loading).
        void AfterSet(string propertyName, object oldValue, object newValue)
        {
            if (loading > 0) return;
            var m = ClassInfo.FindMember(propertyName);
            if (m != null && m.IsAssociation && !m.IsCollection)
            {
                var other = m.GetAssociatedMember();
                if (other != null && other.IsCollection)
                {
                    var o = oldValue as XPBaseObject;
                    var n = newValue as XPBaseObject;
                    if (o != null) { var c = o.LoadedCollection(other); if (c != null) c.InternalRemove(this); }
                    if (n != null) { var c = n.LoadedCollection(other); if (c != null) c.InternalAdd(this); }
                }
            }
            OnChanged(propertyName, oldValue, newValue);
        }

        protected bool SetPropertyValue<T>(string propertyName, ref T propertyValueHolder, T newValue)
        {
            T old = propertyValueHolder;
            if (EqualityComparer<T>.Default.Equals(old, newValue)) return false;
            propertyValueHolder = newValue;
            AfterSet(propertyName, old, newValue);
            return true;
        }
        protected bool SetPropertyValue<T>(string propertyName, T newValue)
        {
            object old;
            values.TryGetValue(propertyName, out old);
            if (Equals(old, newValue)) return false;
            values[propertyName] = newValue;
            AfterSet(propertyName, old, newValue);
            return true;
        }
        protected object GetPropertyValue(string propertyName)
        {
            object v;
            values.TryGetValue(propertyName, out v);
            return v;
        }
        protected T GetPropertyValue<T>(string propertyName) { var v = GetPropertyValue(propertyName); return v == null ? default(T) : (T)v; }

        protected T GetDelayedPropertyValue<T>(string propertyName)
        {
            object[] slot;
            if (!delayed.TryGetValue(propertyName, out slot)) return default(T);
            if (slot[1] == null && slot[0] != null)
            {
                var m = ClassInfo.GetMember(propertyName);
                slot[1] = m.ReferenceType != null ? session.GetObjectByKey(m.ReferenceType, slot[0]) : XpoStorage.FromStore(m.MemberType, slot[0]);
                slot[0] = null;
            }
            return slot[1] == null ? default(T) : (T)slot[1];
        }
        protected bool SetDelayedPropertyValue<T>(string propertyName, T newValue)
        {
            if (loading > 0) { delayed[propertyName] = new object[] { null, newValue }; return true; }
            T old = GetDelayedPropertyValue<T>(propertyName);
            if (EqualityComparer<T>.Default.Equals(old, newValue)) return false;
            delayed[propertyName] = new object[] { null, newValue };
            AfterSet(propertyName, old, newValue);
            return true;
        }

        protected XPCollection GetCollection(string propertyName) { return GetCollectionCore(ClassInfo.GetMember(propertyName)); }
        protected XPCollection<T> GetCollection<T>(string propertyName)
        {
            return (XPCollection<T>)GetCollectionCore(ClassInfo.GetMember(propertyName));
        }
        internal XPCollection GetCollectionCore(XPMemberInfo member)
        {
            XPCollection c;
            if (collections.TryGetValue(member.Name, out c)) return c;
            var element = member.CollectionElementType;
            var create = typeof(XPBaseObject).GetMethod("CreateCollection", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .MakeGenericMethod(element.ClassType);
            try { c = (XPCollection)create.Invoke(this, new object[] { member }); }
            catch (System.Reflection.TargetInvocationException e) { System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw(); throw; }
            collections[member.Name] = c;
            return c;
        }
        protected virtual XPCollection<T> CreateCollection<T>(XPMemberInfo property)
        {
            return new XPCollection<T>(session, this, property);
        }
        internal XPCollection LoadedCollection(XPMemberInfo member)
        {
            XPCollection c;
            return member != null && collections.TryGetValue(member.Name, out c) && c.IsLoaded ? c : null;
        }

        public object GetMemberValue(string propertyName)
        {
            var m = ClassInfo.FindMember(propertyName);
            if (m == null) return Evaluate(propertyName);
            if (m.IsAliased) return Evaluate(m.AliasExpression);
            return m.GetValue(this);
        }
        public void SetMemberValue(string propertyName, object newValue) { ClassInfo.GetMember(propertyName).SetValue(this, newValue); }

        public object Evaluate(string expression) { return Evaluate(CriteriaOperator.Parse(expression)); }
        public object Evaluate(CriteriaOperator expression) { return new ExpressionEvaluator(expression).Evaluate(this); }
        public object EvaluateAlias(string memberName) { return Evaluate(ClassInfo.GetMember(memberName).AliasExpression); }

        public virtual void Save() { session.Save(this); }
        public virtual void Delete() { session.Delete(this); }
        public virtual void Reload() { session.Reload(this); }
    }

    [NonPersistent]
    public abstract class XPLiteObject : XPBaseObject
    {
        protected XPLiteObject() { }
        protected XPLiteObject(Session session) : base(session) { }
        protected XPLiteObject(Session session, XPClassInfo classInfo) : base(session, classInfo) { }
    }

    [NonPersistent]
    public abstract class XPCustomObject : XPBaseObject
    {
        protected XPCustomObject() { }
        protected XPCustomObject(Session session) : base(session) { }
        protected XPCustomObject(Session session, XPClassInfo classInfo) : base(session, classInfo) { }
    }

    [NonPersistent]
    public abstract class XPObject : XPCustomObject
    {
        int oid;
        protected XPObject() { }
        protected XPObject(Session session) : base(session) { }
        protected XPObject(Session session, XPClassInfo classInfo) : base(session, classInfo) { }
        [Key(true)]
        public int Oid { get { return oid; } set { SetPropertyValue("Oid", ref oid, value); } }
    }
}
