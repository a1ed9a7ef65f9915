// Stand-in for XPO metadata (DevExpress.Xpo.Metadata): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using DevExpress.Data.Filtering;
using DevExpress.Xpo.Helpers;

namespace DevExpress.Xpo.Metadata
{
    public class XPDictionary
    {
        static XPDictionary() { XpoHooks.Install(); }

        readonly Dictionary<Type, XPClassInfo> classes = new Dictionary<Type, XPClassInfo>();
        readonly Dictionary<string, XPClassInfo> intermediates = new Dictionary<string, XPClassInfo>();
        readonly CustomFunctionCollection customFunctions = new CustomFunctionCollection();

        public CustomFunctionCollection CustomFunctionOperators { get { return customFunctions; } }
        public IEnumerable<XPClassInfo> Classes { get { lock (classes) return classes.Values.Concat(intermediates.Values).ToList(); } }

        public XPClassInfo GetClassInfo(Type type)
        {
            var ci = QueryClassInfo(type);
            if (ci == null) throw new ArgumentException("Not a persistent class: " + type);
            return ci;
        }
        public XPClassInfo GetClassInfo(object obj) { return GetClassInfo(obj.GetType()); }
        /// <summary>
        /// The assemblyName argument is ignored in this stub: the class is looked up by its full
        /// name across every loaded assembly, unlike XPO, which resolves it in the named assembly.
        /// </summary>
        public XPClassInfo GetClassInfo(string assemblyName, string className)
        {
            var t = XpoHooks.FindType(className);
            return t == null ? null : QueryClassInfo(t);
        }

        public XPClassInfo QueryClassInfo(Type type)
        {
            if (type == null || !type.IsClass || !typeof(IXPSimpleObject).IsAssignableFrom(type)) return null;
            lock (classes)
            {
                XPClassInfo ci;
                if (classes.TryGetValue(type, out ci)) return ci;
                ci = new XPClassInfo(this, type);
                classes[type] = ci;
                ci.Init();
                return ci;
            }
        }

        internal XPClassInfo GetIntermediateClass(XPMemberInfo member)
        {
            var other = member.GetAssociatedMember();
            string assoc = member.AssociationName;
            lock (classes)
            {
                XPClassInfo ci;
                if (intermediates.TryGetValue(assoc, out ci)) return ci;
                var names = new[] { member.Name, other.Name };
                Array.Sort(names, StringComparer.Ordinal);
                bool useAssoc = member.AssociationAttribute.UseAssociationNameAsIntermediateTableName
                    || other.AssociationAttribute.UseAssociationNameAsIntermediateTableName;
                ci = new XPClassInfo(this, useAssoc ? assoc : names[0] + "_" + names[1]);
                ci.AddIntermediateMember("OID", typeof(int), null, true);
                ci.AddIntermediateMember(member.Name, member.CollectionElementType.ClassType, member.CollectionElementType, false);
                if (other.Name != member.Name)
                    ci.AddIntermediateMember(other.Name, other.CollectionElementType.ClassType, other.CollectionElementType, false);
                intermediates[assoc] = ci;
                return ci;
            }
        }
    }

    public class CustomFunctionCollection : List<ICustomFunctionOperator>
    {
        public new void Add(ICustomFunctionOperator function)
        {
            if (function == null) return;
            RemoveAll(f => f.Name == function.Name);
            base.Add(function);
            CriteriaOperator.RegisterCustomFunction(function);
        }
        public new bool Contains(ICustomFunctionOperator function) { return function != null && this.Any(f => f.Name == function.Name); }
        public ICustomFunctionOperator GetCustomFunction(string name) { return this.FirstOrDefault(f => f.Name == name); }
    }

    public class XPClassInfo
    {
        static readonly HashSet<Type> FrameworkBases = new HashSet<Type> { typeof(XPBaseObject), typeof(XPLiteObject), typeof(XPCustomObject) };

        readonly List<XPMemberInfo> members = new List<XPMemberInfo>();
        readonly Dictionary<string, XPMemberInfo> byName = new Dictionary<string, XPMemberInfo>();
        readonly List<Attribute> attributes = new List<Attribute>();
        readonly string name;
        XPMemberInfo keyProperty;
        List<string> subTypeNames;

        internal XPClassInfo(XPDictionary dictionary, Type type)
        {
            Dictionary = dictionary; ClassType = type; name = type.Name;
            attributes.AddRange(Attribute.GetCustomAttributes(type, true));
            IsPersistent = !type.IsDefined(typeof(NonPersistentAttribute), false) && !FrameworkBases.Contains(type) && type != typeof(XPObject);
        }
        internal XPClassInfo(XPDictionary dictionary, string intermediateName)
        {
            Dictionary = dictionary; name = intermediateName; IsPersistent = true; IsIntermediate = true;
        }

        internal void Init()
        {
            BaseClass = Dictionary.QueryClassInfo(ClassType.BaseType);
            if (BaseClass != null) foreach (var m in BaseClass.members) Register(m);
            if (FrameworkBases.Contains(ClassType)) return;
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            foreach (var p in ClassType.GetProperties(flags))
            {
                if (p.GetIndexParameters().Length > 0 || byName.ContainsKey(p.Name)) continue;
                var getter = p.GetGetMethod(true);
                bool isPublic = getter != null && getter.IsPublic;
                if (!isPublic && !p.IsDefined(typeof(PersistentAttribute), true)) continue;
                Register(new XPMemberInfo(this, p, p.PropertyType, isPublic));
            }
            foreach (var f in ClassType.GetFields(flags))
            {
                if (byName.ContainsKey(f.Name) || f.IsInitOnly || f.IsLiteral) continue;
                if (!f.IsPublic && !f.IsDefined(typeof(PersistentAttribute), true)) continue;
                Register(new XPMemberInfo(this, f, f.FieldType, f.IsPublic));
            }
        }

        void Register(XPMemberInfo m) { members.Add(m); byName[m.Name] = m; }

        internal void AddIntermediateMember(string memberName, Type type, XPClassInfo referenceType, bool key)
        {
            Register(new XPMemberInfo(this, memberName, type, referenceType, key));
        }

        public XPDictionary Dictionary { get; private set; }
        public Type ClassType { get; private set; }
        public string FullName { get { return ClassType != null ? ClassType.FullName : name; } }
        public string ClassName { get { return name; } }
        public bool IsPersistent { get; private set; }
        public bool IsAbstract { get { return ClassType != null && ClassType.IsAbstract; } }
        internal bool IsIntermediate { get; private set; }
        public XPClassInfo BaseClass { get; private set; }

        // The class whose table holds this class's rows: the topmost persistent class of the chain.
        public XPClassInfo TableRoot
        {
            get
            {
                var c = this;
                while (c.BaseClass != null && c.BaseClass.IsPersistent) c = c.BaseClass;
                return c;
            }
        }
        public string TableName
        {
            get
            {
                var root = TableRoot;
                var p = root.ClassType == null ? null : (PersistentAttribute)Attribute.GetCustomAttribute(root.ClassType, typeof(PersistentAttribute), false);
                return p != null && !string.IsNullOrEmpty(p.MapTo) ? p.MapTo : root.name;
            }
        }

        public XPMemberInfo KeyProperty
        {
            get
            {
                if (keyProperty == null) keyProperty = members.FirstOrDefault(m => m.IsKey);
                return keyProperty;
            }
        }

        public IEnumerable<XPMemberInfo> Members { get { return members; } }
        public IEnumerable<XPMemberInfo> OwnMembers { get { return members.Where(m => m.Owner == this); } }
        public IEnumerable<XPMemberInfo> PersistentProperties { get { return members.Where(m => m.IsPersistent); } }
        public IEnumerable<XPMemberInfo> CollectionProperties { get { return members.Where(m => m.IsAssociationList); } }
        public IEnumerable<XPMemberInfo> ObjectProperties { get { return members.Where(m => m.IsPersistent && m.ReferenceType != null); } }
        public IEnumerable<XPMemberInfo> AssociationListProperties { get { return members.Where(m => m.IsAssociationList); } }

        public XPMemberInfo FindMember(string memberName)
        {
            if (memberName == null) return null;
            XPMemberInfo m;
            if (byName.TryGetValue(memberName, out m)) return m;
            return members.FirstOrDefault(x => string.Equals(x.Name, memberName, StringComparison.OrdinalIgnoreCase));
        }
        public XPMemberInfo GetMember(string memberName)
        {
            var m = FindMember(memberName);
            if (m == null) throw new ArgumentException("Member '" + memberName + "' not found in " + FullName);
            return m;
        }

        public object CreateNewObject(Session session) { return session.CreateObjectOfClass(this); }
        public object CreateObject(Session session) { return CreateNewObject(session); }

        public bool IsAssignableTo(XPClassInfo other)
        {
            if (other == null) return false;
            if (ClassType == null || other.ClassType == null) return other == this;
            return other.ClassType.IsAssignableFrom(ClassType);
        }

        public Attribute FindAttributeInfo(Type attributeType) { return attributes.FirstOrDefault(a => attributeType.IsInstanceOfType(a)); }
        public bool HasAttribute(Type attributeType) { return FindAttributeInfo(attributeType) != null; }
        public IEnumerable<Attribute> Attributes { get { return attributes; } }
        public void AddAttribute(Attribute attribute) { attributes.Add(attribute); }

        // Full names of this class and of every loaded subclass (the objecttype values a query reads).
        internal ICollection<string> SubTypeNames
        {
            get
            {
                if (subTypeNames == null)
                    subTypeNames = XpoHooks.AllXpoTypes().Where(t => ClassType.IsAssignableFrom(t)).Select(t => t.FullName).ToList();
                return subTypeNames;
            }
        }

        public override string ToString() { return FullName; }
    }

    public class XPMemberInfo
    {
        static readonly HashSet<Type> SimpleTypes = new HashSet<Type> {
            typeof(string), typeof(int), typeof(long), typeof(short), typeof(byte), typeof(sbyte), typeof(ushort), typeof(uint), typeof(ulong),
            typeof(bool), typeof(decimal), typeof(double), typeof(float), typeof(DateTime), typeof(Guid), typeof(byte[]), typeof(char), typeof(TimeSpan) };

        readonly PropertyInfo property;
        readonly FieldInfo field;
        readonly List<Attribute> attributes = new List<Attribute>();
        bool? isPersistent;
        XPClassInfo referenceType, elementType, intermediate;
        bool referenceResolved;

        internal XPMemberInfo(XPClassInfo owner, MemberInfo member, Type type, bool isPublic)
        {
            Owner = owner; Name = member.Name; MemberType = type; IsPublic = isPublic;
            property = member as PropertyInfo; field = member as FieldInfo;
            attributes.AddRange(Attribute.GetCustomAttributes(member, true));
        }
        internal XPMemberInfo(XPClassInfo owner, string name, Type type, XPClassInfo reference, bool key)
        {
            Owner = owner; Name = name; MemberType = type; IsPublic = true;
            referenceType = reference; referenceResolved = true; isPersistent = true;
            if (key) attributes.Add(new KeyAttribute(true));
        }

        public string Name { get; private set; }
        public Type MemberType { get; private set; }
        public XPClassInfo Owner { get; private set; }
        public bool IsPublic { get; private set; }
        public PropertyInfo PropertyInfo { get { return property; } }

        public Attribute FindAttributeInfo(Type attributeType)
        {
            for (int i = attributes.Count - 1; i >= 0; i--) if (attributeType.IsInstanceOfType(attributes[i])) return attributes[i];
            return null;
        }
        public bool HasAttribute(Type attributeType) { return FindAttributeInfo(attributeType) != null; }
        public IEnumerable<Attribute> Attributes { get { return attributes; } }
        public void AddAttribute(Attribute attribute) { attributes.Add(attribute); isPersistent = null; }

        internal AssociationAttribute AssociationAttribute { get { return (AssociationAttribute)FindAttributeInfo(typeof(AssociationAttribute)); } }
        internal string AssociationName { get { var a = AssociationAttribute; return a == null ? null : a.Name ?? ""; } }

        public bool IsKey { get { return HasAttribute(typeof(KeyAttribute)); } }
        public bool IsAutoGenerate { get { var k = (KeyAttribute)FindAttributeInfo(typeof(KeyAttribute)); return k != null && k.AutoGenerate; } }
        public bool IsAliased { get { return HasAttribute(typeof(PersistentAliasAttribute)); } }
        public string AliasExpression { get { var a = (PersistentAliasAttribute)FindAttributeInfo(typeof(PersistentAliasAttribute)); return a == null ? null : a.AliasExpression; } }
        public bool IsDelayed { get { return HasAttribute(typeof(DelayedAttribute)); } }
        public bool IsAggregated { get { return HasAttribute(typeof(AggregatedAttribute)); } }
        public bool IsAssociation { get { return HasAttribute(typeof(AssociationAttribute)); } }
        public bool IsCollection { get { return typeof(XPCollection).IsAssignableFrom(MemberType); } }
        public bool IsAssociationList { get { return IsCollection && IsAssociation; } }
        public bool IsReadOnly { get { return property != null ? property.GetSetMethod(true) == null : field == null; } }
        public bool IsManyToMany { get { if (!IsAssociationList) return false; var o = GetAssociatedMember(); return o != null && o.IsAssociationList; } }

        public bool IsPersistent
        {
            get
            {
                if (isPersistent == null)
                {
                    if (HasAttribute(typeof(NonPersistentAttribute)) || IsAliased || IsCollection) isPersistent = false;
                    else if (property != null && property.GetSetMethod(true) == null && !HasAttribute(typeof(PersistentAttribute))) isPersistent = false;
                    else isPersistent = IsMappable(MemberType) || (ReferenceType != null && ReferenceType.IsPersistent);
                }
                return isPersistent.Value;
            }
        }

        internal static bool IsMappable(Type t)
        {
            t = Nullable.GetUnderlyingType(t) ?? t;
            return t.IsEnum || SimpleTypes.Contains(t);
        }

        public XPClassInfo ReferenceType
        {
            get
            {
                if (!referenceResolved)
                {
                    referenceResolved = true;
                    if (!IsCollection) referenceType = Owner.Dictionary.QueryClassInfo(MemberType);
                }
                return referenceType;
            }
        }

        public XPClassInfo CollectionElementType
        {
            get
            {
                if (elementType == null && IsCollection)
                {
                    var a = AssociationAttribute;
                    Type t = a != null ? a.ElementType : null;
                    for (var mt = MemberType; t == null && mt != null; mt = mt.BaseType)
                        if (mt.IsGenericType && mt.GetGenericTypeDefinition() == typeof(XPCollection<>)) t = mt.GetGenericArguments()[0];
                    elementType = Owner.Dictionary.QueryClassInfo(t);
                }
                return elementType;
            }
        }

        public XPMemberInfo GetAssociatedMember()
        {
            string assoc = AssociationName;
            if (assoc == null) return null;
            var other = IsCollection ? CollectionElementType : ReferenceType;
            if (other == null) return null;
            return other.Members.FirstOrDefault(m => m != this && m.AssociationName == assoc)
                ?? other.Members.FirstOrDefault(m => m.AssociationName == assoc);
        }

        public XPClassInfo IntermediateClass
        {
            get
            {
                if (intermediate == null && IsManyToMany) intermediate = Owner.Dictionary.GetIntermediateClass(this);
                return intermediate;
            }
        }

        public string MappingField
        {
            get
            {
                var p = (PersistentAttribute)FindAttributeInfo(typeof(PersistentAttribute));
                return p != null && !string.IsNullOrEmpty(p.MapTo) ? p.MapTo : Name;
            }
        }
        public int MappingFieldSize
        {
            get { var s = (SizeAttribute)FindAttributeInfo(typeof(SizeAttribute)); return s == null ? 100 : s.Size; }
        }

        public object GetValue(object theObject)
        {
            if (property != null) return property.GetValue(theObject, null);
            if (field != null) return field.GetValue(theObject);
            return null;
        }
        public void SetValue(object theObject, object value)
        {
            if (property != null)
            {
                if (property.GetSetMethod(true) != null) property.SetValue(theObject, value, null);
            }
            else if (field != null) field.SetValue(theObject, value);
        }

        public override string ToString() { return Owner.FullName + "." + Name; }
    }
}
