// Stand-in for XAF types info (ITypesInfo/ITypeInfo/IMemberInfo) over reflection and XPO metadata: written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;

namespace DevExpress.ExpressApp.DC
{
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class DomainLogicAttribute : Attribute
    {
        public DomainLogicAttribute(Type interfaceType) { InterfaceType = interfaceType; }
        public Type InterfaceType { get; private set; }
    }

    public interface ITypesInfo
    {
        ITypeInfo FindTypeInfo(Type type);
        ITypeInfo FindTypeInfo(string typeName);
        ITypeInfo RegisterEntity(Type type);
        IEnumerable<ITypeInfo> PersistentTypes { get; }
        void RefreshInfo(Type type);
    }

    public interface ITypeInfo
    {
        Type Type { get; }
        string Name { get; }
        string FullName { get; }
        ITypeInfo Base { get; }
        IEnumerable<ITypeInfo> Descendants { get; }
        IEnumerable<IMemberInfo> Members { get; }
        IEnumerable<IMemberInfo> OwnMembers { get; }
        IMemberInfo FindMember(string name);
        IMemberInfo KeyMember { get; }
        IMemberInfo DefaultMember { get; }
        bool IsPersistent { get; }
        bool IsAbstract { get; }
        bool IsInterface { get; }
        bool IsDomainComponent { get; }
        bool IsVisible { get; }
        T FindAttribute<T>() where T : Attribute;
        T FindAttribute<T>(bool recursive) where T : Attribute;
        IEnumerable<T> FindAttributes<T>() where T : Attribute;
        IEnumerable<T> FindAttributes<T>(bool recursive) where T : Attribute;
        void AddAttribute(Attribute attribute);
        bool IsAssignableFrom(ITypeInfo typeInfo);
        bool Implements<T>();
        object CreateInstance(params object[] args);
    }

    public interface IMemberInfo
    {
        string Name { get; }
        string BindingName { get; }
        string DisplayName { get; }
        Type MemberType { get; }
        ITypeInfo MemberTypeInfo { get; }
        ITypeInfo Owner { get; }
        bool IsPersistent { get; }
        bool IsList { get; }
        Type ListElementType { get; }
        ITypeInfo ListElementTypeInfo { get; }
        bool IsAssociation { get; }
        bool IsAggregated { get; }
        bool IsKey { get; }
        bool IsVisible { get; }
        bool IsReadOnly { get; }
        bool IsPublic { get; }
        bool IsProperty { get; }
        int Size { get; }
        IMemberInfo AssociatedMemberInfo { get; }
        object GetValue(object obj);
        void SetValue(object obj, object value);
        T FindAttribute<T>() where T : Attribute;
        T FindAttribute<T>(bool recursive) where T : Attribute;
        IEnumerable<T> FindAttributes<T>() where T : Attribute;
        IEnumerable<T> FindAttributes<T>(bool recursive) where T : Attribute;
        void AddAttribute(Attribute attribute);
    }

    public class TypesInfo : ITypesInfo
    {
        readonly Dictionary<Type, TypeInfo> infos = new Dictionary<Type, TypeInfo>();
        readonly List<Type> entities = new List<Type>();
        public ITypeInfo FindTypeInfo(Type type)
        {
            if (type == null) return null;
            lock (infos)
            {
                TypeInfo info;
                if (!infos.TryGetValue(type, out info)) { info = new TypeInfo(this, type); infos[type] = info; }
                return info;
            }
        }
        public ITypeInfo FindTypeInfo(string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return null;
            lock (infos)
            {
                TypeInfo found = infos.Values.FirstOrDefault(t => t.FullName == typeName) ?? infos.Values.FirstOrDefault(t => t.Name == typeName);
                if (found != null) return found;
            }
            Type type = ReflectionUtils.FindType(typeName);
            return type == null ? null : FindTypeInfo(type);
        }
        public ITypeInfo RegisterEntity(Type type)
        {
            TypeInfo info = (TypeInfo)FindTypeInfo(type);
            lock (infos)
            {
                if (!entities.Contains(type))
                {
                    entities.Add(type);
                    if (typeof(IXPSimpleObject).IsAssignableFrom(type) && !type.IsInterface) XpoDefault.Dictionary.GetClassInfo(type);
                }
                info.IsDomainComponentCore = true;
            }
            return info;
        }
        public IEnumerable<ITypeInfo> RegisteredEntities { get { lock (infos) return entities.Select(t => FindTypeInfo(t)).ToList(); } }
        public IEnumerable<ITypeInfo> PersistentTypes { get { return RegisteredEntities; } }
        internal IEnumerable<TypeInfo> AllInfos { get { lock (infos) return infos.Values.ToList(); } }
        public void RefreshInfo(Type type) { TypeInfo info = (TypeInfo)FindTypeInfo(type); info.Reset(); }
    }


    public class TypeInfo : ITypeInfo
    {
        readonly TypesInfo owner;
        readonly List<Attribute> addedAttributes = new List<Attribute>();
        List<MemberInfo> members;
        internal bool IsDomainComponentCore;
        internal TypeInfo(TypesInfo owner, Type type) { this.owner = owner; Type = type; }
        public Type Type { get; private set; }
        public string Name { get { return Type.Name; } }
        public string FullName { get { return Type.FullName; } }
        public ITypeInfo Base { get { return Type.BaseType == null ? null : owner.FindTypeInfo(Type.BaseType); } }
        public IEnumerable<ITypeInfo> Descendants { get { return owner.AllInfos.Where(t => t.Type != Type && Type.IsAssignableFrom(t.Type)).Cast<ITypeInfo>().ToList(); } }
        internal XPClassInfo ClassInfo { get { return Type.IsInterface ? null : XpoDefault.Dictionary.QueryClassInfo(Type); } }
        public bool IsPersistent { get { XPClassInfo ci = ClassInfo; return ci != null && ci.IsPersistent; } }
        public bool IsAbstract { get { return Type.IsAbstract; } }
        public bool IsInterface { get { return Type.IsInterface; } }
        public bool IsDomainComponent { get { return IsDomainComponentCore || ClassInfo != null || FindAttribute<NonPersistentAttribute>() != null; } }
        public bool IsVisible { get { BrowsableAttribute b = FindAttribute<BrowsableAttribute>(); return b == null || b.Browsable; } }
        internal void Reset() { members = null; }
        List<MemberInfo> MemberList
        {
            get
            {
                if (members == null)
                {
                    var levels = new List<List<MemberInfo>>();
                    var names = new HashSet<string>();
                    // Most derived declaration wins when a class hides an inherited property; order is base first.
                    for (Type t = Type; t != null && t != typeof(object); t = t.BaseType)
                    {
                        // The walk stops at the first class declared in DevExpress.Xpo or one of
                        // its sub-namespaces. Properties declared there, such as the Oid key of
                        // XPObject, are never listed, so FindMember and KeyMember give null for
                        // them. XAF's types info, unlike this stub, includes those inherited
                        // members.
                        if (IsFrameworkBase(t)) break;
                        var level = new List<MemberInfo>();
                        foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                            if (p.GetIndexParameters().Length == 0 && names.Add(p.Name)) level.Add(new MemberInfo(this, p));
                        levels.Add(level);
                    }
                    if (Type.IsInterface)
                    {
                        var level = new List<MemberInfo>();
                        foreach (Type i in Type.GetInterfaces())
                            foreach (PropertyInfo p in i.GetProperties())
                                if (p.GetIndexParameters().Length == 0 && names.Add(p.Name)) level.Add(new MemberInfo(this, p));
                        levels.Insert(0, level);
                    }
                    levels.Reverse();
                    members = levels.SelectMany(l => l).ToList();
                }
                return members;
            }
        }
        static bool IsFrameworkBase(Type t)
        {
            string ns = t.Namespace ?? "";
            return ns == "DevExpress.Xpo" || ns.StartsWith("DevExpress.Xpo.", StringComparison.Ordinal);
        }
        public IEnumerable<IMemberInfo> Members { get { return MemberList.Cast<IMemberInfo>(); } }
        public IEnumerable<IMemberInfo> OwnMembers { get { return MemberList.Where(m => m.Property.DeclaringType == Type).Cast<IMemberInfo>(); } }
        public IMemberInfo FindMember(string name)
        {
            if (string.IsNullOrEmpty(name)) return null;
            if (name.Contains("."))
            {
                var path = new List<IMemberInfo>();
                ITypeInfo current = this;
                foreach (string part in name.Split('.'))
                {
                    IMemberInfo m = current == null ? null : current.FindMember(part);
                    if (m == null) return null;
                    path.Add(m);
                    current = m.MemberTypeInfo;
                }
                return new MemberPathInfo(this, name, path);
            }
            return MemberList.FirstOrDefault(m => m.Name == name);
        }
        public IMemberInfo KeyMember
        {
            get
            {
                XPClassInfo ci = ClassInfo;
                if (ci != null && ci.KeyProperty != null) return FindMember(ci.KeyProperty.Name);
                return MemberList.FirstOrDefault(m => m.IsKey);
            }
        }
        public IMemberInfo DefaultMember
        {
            get
            {
                DefaultPropertyAttribute dp = FindAttribute<DefaultPropertyAttribute>();
                if (dp != null) return FindMember(dp.Name);
                // Without the attribute: the first property named after, else containing, one of these words, in this order.
                foreach (string word in new[] { "Name", "Title", "Subject", "Caption", "Description", "Benennung", "Nombre", "Nome" })
                {
                    MemberInfo m = MemberList.FirstOrDefault(x => string.Equals(x.Name, word, StringComparison.OrdinalIgnoreCase))
                        ?? MemberList.FirstOrDefault(x => x.Name.IndexOf(word, StringComparison.OrdinalIgnoreCase) >= 0);
                    if (m != null) return m;
                }
                return null;
            }
        }
        public T FindAttribute<T>() where T : Attribute { return FindAttribute<T>(true); }
        public T FindAttribute<T>(bool recursive) where T : Attribute { return FindAttributes<T>(recursive).FirstOrDefault(); }
        public IEnumerable<T> FindAttributes<T>() where T : Attribute { return FindAttributes<T>(true); }
        public IEnumerable<T> FindAttributes<T>(bool recursive) where T : Attribute
        {
            return addedAttributes.OfType<T>().Concat(Attribute.GetCustomAttributes(Type, typeof(T), recursive).Cast<T>()).ToList();
        }
        public void AddAttribute(Attribute attribute) { addedAttributes.Add(attribute); }
        public bool IsAssignableFrom(ITypeInfo typeInfo) { return typeInfo != null && Type.IsAssignableFrom(typeInfo.Type); }
        public bool Implements<T>() { return typeof(T).IsAssignableFrom(Type); }
        public object CreateInstance(params object[] args) { return Activator.CreateInstance(Type, args); }
        public override string ToString() { return FullName; }
    }

    public class MemberInfo : IMemberInfo
    {
        readonly List<Attribute> addedAttributes = new List<Attribute>();
        internal MemberInfo(TypeInfo owner, PropertyInfo property) { OwnerInfo = owner; Property = property; }
        internal TypeInfo OwnerInfo { get; private set; }
        public PropertyInfo Property { get; private set; }
        public string Name { get { return Property.Name; } }
        public string BindingName { get { return Name; } }
        public string DisplayName { get { System.ComponentModel.DisplayNameAttribute d = FindAttribute<System.ComponentModel.DisplayNameAttribute>(); return d == null ? "" : d.DisplayName; } }
        public Type MemberType { get { return Property.PropertyType; } }
        public ITypeInfo MemberTypeInfo { get { return XafTypesInfo.Instance.FindTypeInfo(MemberType); } }
        public ITypeInfo Owner { get { return OwnerInfo; } }
        XPMemberInfo XpoMember { get { XPClassInfo ci = OwnerInfo.ClassInfo; return ci == null ? null : ci.FindMember(Name); } }
        public bool IsPersistent { get { XPMemberInfo m = XpoMember; return m != null && m.IsPersistent; } }
        public bool IsList { get { return ReflectionUtils.IsListType(MemberType); } }
        public Type ListElementType
        {
            get
            {
                if (!IsList) return null;
                Type t = ReflectionUtils.GetElementType(MemberType);
                if (t == typeof(object))
                {
                    XPMemberInfo m = XpoMember;
                    if (m != null && m.CollectionElementType != null) t = m.CollectionElementType.ClassType;
                }
                return t;
            }
        }
        public ITypeInfo ListElementTypeInfo { get { Type t = ListElementType; return t == null ? null : XafTypesInfo.Instance.FindTypeInfo(t); } }
        public bool IsAssociation { get { XPMemberInfo m = XpoMember; return m != null ? m.IsAssociation : FindAttribute<AssociationAttribute>() != null; } }
        public bool IsAggregated { get { XPMemberInfo m = XpoMember; return m != null ? m.IsAggregated : FindAttribute<AggregatedAttribute>() != null; } }
        public bool IsKey { get { XPMemberInfo m = XpoMember; return m != null ? m.IsKey : FindAttribute<KeyAttribute>() != null; } }
        public bool IsVisible
        {
            get
            {
                BrowsableAttribute b = FindAttribute<BrowsableAttribute>();
                if (b != null && !b.Browsable) return false;
                MemberDesignTimeVisibilityAttribute v = FindAttribute<MemberDesignTimeVisibilityAttribute>();
                return v == null || v.IsVisible;
            }
        }
        public bool IsReadOnly
        {
            get
            {
                ReadOnlyAttribute r = FindAttribute<ReadOnlyAttribute>();
                if (r != null) return r.IsReadOnly;
                return !Property.CanWrite || Property.GetSetMethod() == null;
            }
        }
        public bool IsPublic { get { return true; } }
        public bool IsProperty { get { return true; } }
        public int Size { get { SizeAttribute s = FindAttribute<SizeAttribute>(); return s == null ? 100 : s.Size; } }
        public IMemberInfo AssociatedMemberInfo
        {
            get
            {
                XPMemberInfo m = XpoMember;
                XPMemberInfo other = m != null && m.IsAssociation ? m.GetAssociatedMember() : null;
                return other == null ? null : XafTypesInfo.Instance.FindTypeInfo(other.Owner.ClassType).FindMember(other.Name);
            }
        }
        public object GetValue(object obj) { return obj == null ? null : Property.GetValue(obj, null); }
        public void SetValue(object obj, object value)
        {
            if (obj == null) return;
            Property.SetValue(obj, ReflectionUtils.ConvertTo(value, MemberType), null);
        }
        public T FindAttribute<T>() where T : Attribute { return FindAttribute<T>(true); }
        public T FindAttribute<T>(bool recursive) where T : Attribute { return FindAttributes<T>(recursive).FirstOrDefault(); }
        public IEnumerable<T> FindAttributes<T>() where T : Attribute { return FindAttributes<T>(true); }
        public IEnumerable<T> FindAttributes<T>(bool recursive) where T : Attribute
        {
            return addedAttributes.OfType<T>().Concat(Attribute.GetCustomAttributes(Property, typeof(T), recursive).Cast<T>()).ToList();
        }
        public void AddAttribute(Attribute attribute) { addedAttributes.Add(attribute); }
        public override string ToString() { return Owner.Name + "." + Name; }
    }

    // A dotted path ("A.B.C") seen as one member; reads through nulls.
    public class MemberPathInfo : IMemberInfo
    {
        readonly List<IMemberInfo> path;
        internal MemberPathInfo(ITypeInfo owner, string name, List<IMemberInfo> path) { Owner = owner; Name = name; this.path = path; }
        IMemberInfo Last { get { return path[path.Count - 1]; } }
        public string Name { get; private set; }
        public string BindingName { get { return Name; } }
        public string DisplayName { get { return Last.DisplayName; } }
        public Type MemberType { get { return Last.MemberType; } }
        public ITypeInfo MemberTypeInfo { get { return Last.MemberTypeInfo; } }
        public ITypeInfo Owner { get; private set; }
        public bool IsPersistent { get { return false; } }
        public bool IsList { get { return Last.IsList; } }
        public Type ListElementType { get { return Last.ListElementType; } }
        public ITypeInfo ListElementTypeInfo { get { return Last.ListElementTypeInfo; } }
        public bool IsAssociation { get { return false; } }
        public bool IsAggregated { get { return false; } }
        public bool IsKey { get { return false; } }
        public bool IsVisible { get { return path.All(p => p.IsVisible); } }
        public bool IsReadOnly { get { return Last.IsReadOnly; } }
        public bool IsPublic { get { return true; } }
        public bool IsProperty { get { return true; } }
        public int Size { get { return Last.Size; } }
        public IMemberInfo AssociatedMemberInfo { get { return null; } }
        public object GetValue(object obj)
        {
            foreach (IMemberInfo m in path) { if (obj == null) return null; obj = m.GetValue(obj); }
            return obj;
        }
        public void SetValue(object obj, object value)
        {
            for (int i = 0; i < path.Count - 1 && obj != null; i++) obj = path[i].GetValue(obj);
            if (obj != null) Last.SetValue(obj, value);
        }
        public T FindAttribute<T>() where T : Attribute { return Last.FindAttribute<T>(); }
        public T FindAttribute<T>(bool recursive) where T : Attribute { return Last.FindAttribute<T>(recursive); }
        public IEnumerable<T> FindAttributes<T>() where T : Attribute { return Last.FindAttributes<T>(); }
        public IEnumerable<T> FindAttributes<T>(bool recursive) where T : Attribute { return Last.FindAttributes<T>(recursive); }
        public void AddAttribute(Attribute attribute) { Last.AddAttribute(attribute); }
    }

    public static class ReflectionUtils
    {
        public static bool IsListType(Type type)
        {
            if (type == null || type == typeof(string) || type.IsArray) return false;
            if (typeof(IList).IsAssignableFrom(type) || typeof(IBindingList).IsAssignableFrom(type)) return true;
            return type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(IList<>) || type.GetGenericTypeDefinition() == typeof(ICollection<>)
                || type.GetGenericTypeDefinition() == typeof(IEnumerable<>));
        }
        public static Type GetElementType(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
                if (t.IsGenericType && t.GetGenericArguments().Length == 1) return t.GetGenericArguments()[0];
            Type list = type.GetInterfaces().FirstOrDefault(i => i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IList<>));
            return list != null ? list.GetGenericArguments()[0] : typeof(object);
        }
        public static Type FindType(string fullName)
        {
            if (string.IsNullOrEmpty(fullName)) return null;
            Type t = Type.GetType(fullName, false);
            if (t != null) return t;
            string name = fullName.Split(',')[0].Trim();
            foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
            {
                t = a.GetType(name, false);
                if (t != null) return t;
            }
            return null;
        }
        public static bool ReadBool(object attribute, bool dflt)
        {
            PropertyInfo p = attribute.GetType().GetProperties().FirstOrDefault(x => x.PropertyType == typeof(bool) && x.Name != "IsDefaultAttribute");
            return p == null ? dflt : (bool)p.GetValue(attribute, null);
        }
        public static object ConvertTo(object value, Type type)
        {
            if (type == null || type == typeof(object)) return value;
            if (value == null || value is DBNull) return type.IsValueType && Nullable.GetUnderlyingType(type) == null ? Activator.CreateInstance(type) : null;
            if (type.IsInstanceOfType(value)) return value;
            Type target = Nullable.GetUnderlyingType(type) ?? type;
            string s = value as string;
            if (s != null)
            {
                if (target == typeof(string)) return s;
                if (s.Length == 0 && (Nullable.GetUnderlyingType(type) != null || !target.IsValueType)) return null;
                if (target.IsEnum) return Enum.Parse(target, s, true);
                if (target == typeof(bool)) return bool.Parse(s);
                if (target == typeof(Type)) return FindType(s);
                if (target == typeof(Guid)) return new Guid(s);
                if (target == typeof(TimeSpan)) return TimeSpan.Parse(s, System.Globalization.CultureInfo.InvariantCulture);
                TypeConverter tc = TypeDescriptor.GetConverter(target);
                if (tc != null && tc.CanConvertFrom(typeof(string))) return tc.ConvertFromInvariantString(s);
            }
            if (target.IsEnum) return Enum.ToObject(target, value);
            if (target == typeof(string)) return Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target)) return Convert.ChangeType(value, target, System.Globalization.CultureInfo.InvariantCulture);
            return value;
        }
    }
}

namespace DevExpress.ExpressApp.DC.Xpo
{
    public class XpoTypeInfoSource
    {
        public XPDictionary XPDictionary { get { return XpoDefault.Dictionary; } }
        public void RegisterEntity(Type type) { XafTypesInfo.Instance.RegisterEntity(type); }
    }
}

namespace DevExpress.ExpressApp.Xpo
{
    using DevExpress.ExpressApp.DC.Xpo;
    public static class XpoTypesInfoHelper
    {
        static readonly XpoTypeInfoSource source = new XpoTypeInfoSource();
        public static XpoTypeInfoSource GetXpoTypeInfoSource() { return source; }
        public static DevExpress.ExpressApp.DC.ITypesInfo GetTypesInfo() { return DevExpress.ExpressApp.XafTypesInfo.Instance; }
    }
}

namespace DevExpress.ExpressApp
{
    using DevExpress.ExpressApp.DC;
    public static class XafTypesInfo
    {
        static ITypesInfo instance = new TypesInfo();
        public static ITypesInfo Instance { get { return instance; } }
        public static void SetInstance(ITypesInfo typesInfo) { instance = typesInfo ?? new TypesInfo(); }
    }
}
