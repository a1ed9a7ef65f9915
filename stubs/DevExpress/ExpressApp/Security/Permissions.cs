// Stand-in for XAF object access permissions, their XML form and the persistent permission helpers: written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Security;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base.Security;

namespace DevExpress.ExpressApp.Security
{
    [Flags]
    public enum ObjectAccess
    {
        NoAccess = 0, Read = 1, Write = 2, Create = 4, Delete = 8, Navigate = 16,
        ChangeAccess = Write | Create | Delete,
        AllAccess = Read | Write | Create | Delete | Navigate
    }
    public enum ObjectAccessModifier { None, Allow, Deny }

    public abstract class PermissionBase : IPermission
    {
        public abstract IPermission Copy();
        public abstract IPermission Intersect(IPermission target);
        public abstract bool IsSubsetOf(IPermission target);
        public abstract IPermission Union(IPermission target);
        public abstract SecurityElement ToXml();
        public abstract void FromXml(SecurityElement element);
        public void Demand()
        {
            if (!SecuritySystem.IsGranted(this)) throw new SecurityException("Permission denied: " + this);
        }
        // The element names the permission class in its "class" attribute.
        public static IPermission FromXmlString(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return null;
            SecurityElement element = SecurityElement.FromString(xml);
            Type type = ReflectionUtils.FindType(element.Attribute("class"));
            if (type == null) throw new ArgumentException("Unknown permission class in: " + xml);
            var permission = (IPermission)Activator.CreateInstance(type);
            permission.FromXml(element);
            return permission;
        }
        protected static string TypeName(Type t) { return t == null ? "" : t.FullName + ", " + t.Assembly.GetName().Name; }
    }

    public class ParticularAccessItem
    {
        public ParticularAccessItem(Type objectType, ObjectAccess access, ObjectAccessModifier modifier) { ObjectType = objectType; Access = access; Modifier = modifier; }
        public Type ObjectType { get; private set; }
        public ObjectAccess Access { get; private set; }
        public ObjectAccessModifier Modifier { get; internal set; }
    }

    // A list of (type, single access, Allow/Deny) items; for a type the most specific declared type decides, Deny winning ties.
    public class ObjectAccessPermission : PermissionBase
    {
        static readonly ObjectAccess[] singleAccesses = { ObjectAccess.Read, ObjectAccess.Write, ObjectAccess.Create, ObjectAccess.Delete, ObjectAccess.Navigate };
        readonly List<ParticularAccessItem> items = new List<ParticularAccessItem>();
        Type objectType;

        public ObjectAccessPermission() { }
        public ObjectAccessPermission(Type objectType, ObjectAccess access) : this(objectType, access, ObjectAccessModifier.Allow) { }
        public ObjectAccessPermission(Type objectType, ObjectAccess access, ObjectAccessModifier modifier)
        {
            this.objectType = objectType;
            foreach (ObjectAccess a in singleAccesses) if ((access & a) == a) SetModifier(objectType, a, modifier);
        }
        public Type ObjectType
        {
            get { return objectType ?? (items.Count == 0 ? null : items[0].ObjectType); }
            set
            {
                var old = items.ToList();
                items.Clear();
                objectType = value;
                foreach (var i in old) SetModifier(value, i.Access, i.Modifier);
            }
        }
        public IList<ParticularAccessItem> AccessItemList { get { return items.AsReadOnly(); } }
        public ObjectAccessModifier ReadAccess { get { return GetModifier(ObjectType, ObjectAccess.Read); } set { SetModifier(ObjectType, ObjectAccess.Read, value); } }
        public ObjectAccessModifier WriteAccess { get { return GetModifier(ObjectType, ObjectAccess.Write); } set { SetModifier(ObjectType, ObjectAccess.Write, value); } }
        public ObjectAccessModifier CreateAccess { get { return GetModifier(ObjectType, ObjectAccess.Create); } set { SetModifier(ObjectType, ObjectAccess.Create, value); } }
        public ObjectAccessModifier DeleteAccess { get { return GetModifier(ObjectType, ObjectAccess.Delete); } set { SetModifier(ObjectType, ObjectAccess.Delete, value); } }
        public ObjectAccessModifier NavigateAccess { get { return GetModifier(ObjectType, ObjectAccess.Navigate); } set { SetModifier(ObjectType, ObjectAccess.Navigate, value); } }

        public ObjectAccessModifier GetModifier(Type type, ObjectAccess access)
        {
            ParticularAccessItem i = items.FirstOrDefault(x => x.ObjectType == type && x.Access == access);
            return i == null ? ObjectAccessModifier.None : i.Modifier;
        }
        public void SetModifier(Type type, ObjectAccess access, ObjectAccessModifier modifier)
        {
            items.RemoveAll(x => x.ObjectType == type && x.Access == access);
            if (type != null && modifier != ObjectAccessModifier.None) items.Add(new ParticularAccessItem(type, access, modifier));
        }
        static int Depth(Type t) { int d = 0; for (Type b = t; b != null && b.BaseType != null; b = b.BaseType) d++; return d; }
        public ObjectAccessModifier GetEffectiveModifier(Type type, ObjectAccess access)
        {
            var candidates = items.Where(i => i.Access == access && i.ObjectType.IsAssignableFrom(type)).ToList();
            if (candidates.Count == 0) return ObjectAccessModifier.None;
            int depth = candidates.Max(i => Depth(i.ObjectType));
            var best = candidates.Where(i => Depth(i.ObjectType) == depth).ToList();
            return best.Any(i => i.Modifier == ObjectAccessModifier.Deny) ? ObjectAccessModifier.Deny : ObjectAccessModifier.Allow;
        }

        public override IPermission Copy()
        {
            var p = new ObjectAccessPermission { objectType = objectType };
            foreach (var i in items) p.items.Add(new ParticularAccessItem(i.ObjectType, i.Access, i.Modifier));
            return p;
        }
        public override IPermission Union(IPermission target)
        {
            var result = (ObjectAccessPermission)Copy();
            var other = target as ObjectAccessPermission;
            if (other != null)
                foreach (var i in other.items)
                {
                    ObjectAccessModifier existing = result.GetModifier(i.ObjectType, i.Access);
                    if (existing != ObjectAccessModifier.Deny) result.SetModifier(i.ObjectType, i.Access, i.Modifier);
                }
            return result;
        }
        public override IPermission Intersect(IPermission target)
        {
            var other = target as ObjectAccessPermission;
            var result = new ObjectAccessPermission { objectType = objectType };
            if (other == null) return result;
            foreach (var i in items.Where(x => x.Modifier == ObjectAccessModifier.Allow))
                if (other.GetEffectiveModifier(i.ObjectType, i.Access) == ObjectAccessModifier.Allow) result.SetModifier(i.ObjectType, i.Access, ObjectAccessModifier.Allow);
            return result;
        }
        public override bool IsSubsetOf(IPermission target)
        {
            var other = target as ObjectAccessPermission;
            foreach (var i in items)
            {
                ObjectAccessModifier eff = other == null ? ObjectAccessModifier.None : other.GetEffectiveModifier(i.ObjectType, i.Access);
                if (i.Modifier == ObjectAccessModifier.Allow && eff != ObjectAccessModifier.Allow) return false;
                if (i.Modifier == ObjectAccessModifier.Deny && eff == ObjectAccessModifier.Allow) return false;
            }
            return true;
        }
        public override SecurityElement ToXml()
        {
            var e = new SecurityElement("IPermission");
            e.AddAttribute("class", TypeName(GetType()));
            e.AddAttribute("version", "1");
            if (objectType != null) e.AddAttribute("ObjectType", SecurityElement.Escape(TypeName(objectType)));
            foreach (var i in items)
            {
                var c = new SecurityElement("AccessItem");
                c.AddAttribute("Type", SecurityElement.Escape(TypeName(i.ObjectType)));
                c.AddAttribute("Access", i.Access.ToString());
                c.AddAttribute("Modifier", i.Modifier.ToString());
                e.AddChild(c);
            }
            return e;
        }
        public override void FromXml(SecurityElement element)
        {
            items.Clear();
            string ot = element.Attribute("ObjectType");
            objectType = ot == null ? null : ReflectionUtils.FindType(Unescape(ot));
            if (element.Children == null) return;
            foreach (SecurityElement c in element.Children)
            {
                Type t = ReflectionUtils.FindType(Unescape(c.Attribute("Type")));
                if (t == null) continue;
                SetModifier(t, (ObjectAccess)Enum.Parse(typeof(ObjectAccess), c.Attribute("Access")),
                    (ObjectAccessModifier)Enum.Parse(typeof(ObjectAccessModifier), c.Attribute("Modifier")));
            }
        }
        static string Unescape(string s)
        {
            return s == null ? null : s.Replace("&lt;", "<").Replace("&gt;", ">").Replace("&quot;", "\"").Replace("&apos;", "'").Replace("&amp;", "&");
        }
        public override string ToString()
        {
            var parts = singleAccesses.Select(a => new { a, m = GetModifier(ObjectType, a) }).Where(x => x.m != ObjectAccessModifier.None).Select(x => x.a + "=" + x.m);
            return (ObjectType == null ? "" : ObjectType.Name) + " (" + string.Join(", ", parts) + ")";
        }
    }
}

namespace DevExpress.Persistent.Base.Security
{
    using DevExpress.ExpressApp.Security;

    public interface IUser
    {
        string UserName { get; }
        bool IsActive { get; }
        IList<IPermission> Permissions { get; }
        void ReloadPermissions();
    }
    public interface IUserWithRoles : IUser
    {
        IList<IRole> Roles { get; }
    }
    public interface IRole
    {
        string Name { get; }
        IList<IUser> Users { get; }
        ReadOnlyCollection<IPermission> Permissions { get; }
    }
    public interface ICustomizableRole : IRole
    {
        void AddPermission(IPermission permission);
    }
    public interface IPersistentPermission
    {
        IPermission Permission { get; set; }
    }
    public interface IAuthenticationStandardUser
    {
        string UserName { get; }
        bool ChangePasswordOnFirstLogon { get; set; }
        bool ComparePassword(string password);
        void SetPassword(string password);
    }
    public interface IAuthenticationActiveDirectoryUser
    {
        string UserName { get; set; }
    }

    // Keeps a permission and its XML text in step.
    public class PersistentPermissionImpl
    {
        public IPermission Permission { get; set; }
        public string SerializedPermission
        {
            get { return Permission == null ? null : Permission.ToXml().ToString(); }
            set { Permission = string.IsNullOrEmpty(value) ? null : PermissionBase.FromXmlString(value); }
        }
        public override string ToString() { return Permission == null ? "" : Permission.ToString(); }
    }

    public class RoleImpl
    {
        public ReadOnlyCollection<IPermission> GetPermissions(IList<IPersistentPermission> persistentPermissions)
        {
            return persistentPermissions.Where(p => p != null && p.Permission != null).Select(p => p.Permission).ToList().AsReadOnly();
        }
    }
}
