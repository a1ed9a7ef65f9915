/*
 * Persistent security permission that belongs to a RegraAcesso role and stores a
 * System.Security.IPermission as serialized text. A PersistentPermissionImpl instance holds the
 * live permission. The PermissaoSerialiazada column reads and writes its serialized form, while
 * Permission and the explicit IPersistentPermission.Permission expose the object itself. Five
 * boolean properties map Allow/Deny of an ObjectAccessPermission to true/false so views can show
 * them as checkboxes, and they read false for other permission types. CloneTo copies the role and
 * the serialized text into a new instance.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Model;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Utils;
using DevExpress.Persistent.Validation;
using TalnerenLib; 

namespace BeltaTia.Module
{
    [ImageName("BO_Security_Permission")]
    [Appearance("caPermissaoAcesso_HideNewDelete", AppearanceItemType = "Action", TargetItems = "New, Delete, Edit", Visibility = ViewItemVisibility.Hide)]
    public class PermissaoAcesso : XPLiteObject, DevExpress.Persistent.Base.Security.IPersistentPermission, DevExpress.Persistent.Base.IXpoCloneable
    {
        RegraAcesso role;

        int _CodPermissaoAcesso;
        [Key(true)]
        public int CodPermissaoAcesso
        {
            get { return _CodPermissaoAcesso; }
            set { SetPropertyValue("CodPermissaoAcesso", ref _CodPermissaoAcesso, value); }
        }

        /// <summary>
        /// Explicit interface member for the security system. Setting it replaces the wrapped
        /// permission and raises a change notification for "Permission".
        /// </summary>
        [PersistentAlias("Permissao")]
        System.Security.IPermission DevExpress.Persistent.Base.Security.IPersistentPermission.Permission
        {
            set
            {
                PermissaoAcessoImpl.Permission = value;
                // Needed because the assignment bypasses SetPropertyValue, so XPO would not
                // otherwise see the object as modified.
                OnChanged("Permission");
            }
            get
            {
                return PermissaoAcessoImpl.Permission;
            }
        }

        /// <summary>
        /// The only persisted form of the permission: up to 4000 characters of serialized text. The
        /// validator attribute suppresses the large non-delayed member warning for this column.
        /// </summary>
        [Persistent]
        [Size(4000)]
        [ObjectValidatorIgnoreIssue(typeof(ObjectValidatorLargeNonDelayedMember))]
        protected string PermissaoSerialiazada
        {
            get
            {
                // A deleted object reports an empty string instead of serializing the wrapped
                // permission.
                if (IsDeleted) return "";
                return PermissaoAcessoImpl.SerializedPermission;

            }
            set
            {
                // Deserializes into PersistentPermissionImpl, which then drives Permission and the
                // access flags.
                PermissaoAcessoImpl.SerializedPermission = value;
            }
        }
        /// <summary>
        /// The field initializer runs before any constructor body, so the impl already exists when
        /// the two-argument constructor or the loader assigns to it.
        /// </summary>
        DevExpress.Persistent.Base.Security.PersistentPermissionImpl PermissaoAcessoImpl = new DevExpress.Persistent.Base.Security.PersistentPermissionImpl();

        /// <summary>
        /// Has no setter, but the DetailProperty editor with ReadOnly set to false lets users edit
        /// the permission's own properties in place.
        /// </summary>
        [EditorAlias("DetailProperty")]
        [NonPersistent]
        [ModelDefault("ReadOnly", "false")]
        public System.Security.IPermission Permission
        {
            get
            {
                return PermissaoAcessoImpl.Permission;
            }
        }

        DevExpress.Xpo.IXPSimpleObject DevExpress.Persistent.Base.IXpoCloneable.CloneTo(Type targetType)
        {
            // Returns null unless targetType is PermissaoAcesso or a subclass. Otherwise it
            // creates the copy as this object's runtime type, not as targetType, in the same
            // Session.
            if (!typeof(PermissaoAcesso).IsAssignableFrom(targetType))
            {
                return null;
            }
            PermissaoAcesso result = (PermissaoAcesso)ReflectionHelper.CreateObject(this.GetType(), Session);
            result.CodRegraAcesso = CodRegraAcesso;
            // The clone gets its permission from the serialized text into its own impl instance,
            // instead of sharing this object's live permission.
            result.PermissaoSerialiazada = PermissaoSerialiazada;
            return result;
        }

        public string PermissionType
        {
            get
            {
                // Full type name of the wrapped permission, e.g.
                // DevExpress.ExpressApp.Security.ObjectAccessPermission.
                return Permission.GetType().ToString();
            }
        }

        public String ObjectTypeFullName
        {
            get
            {
                // Empty string for permission types other than ObjectAccessPermission.
                if (Permission is DevExpress.ExpressApp.Security.ObjectAccessPermission)
                    return (Permission as DevExpress.ExpressApp.Security.ObjectAccessPermission).ObjectType.FullName;
                return "";
            }
        }

        public Type ClassType
        {
            get
            {
                // Null for other permission types, matching ObjectTypeFullName.
                if (Permission is DevExpress.ExpressApp.Security.ObjectAccessPermission)
                    return (Permission as DevExpress.ExpressApp.Security.ObjectAccessPermission).ObjectType;
                return null;
            }
        }

        [NonPersistent]
        public bool NavigateAccess
        {
            get
            {
                // Any modifier other than Deny reads as true: Allow gives true and Deny gives
                // false. CreateAccess, DeleteAccess, ReadAccess and WriteAccess repeat this
                // pattern.
                if (Permission is DevExpress.ExpressApp.Security.ObjectAccessPermission)
                    return (Permission as DevExpress.ExpressApp.Security.ObjectAccessPermission).NavigateAccess == DevExpress.ExpressApp.Security.ObjectAccessModifier.Deny ? false : true;
                return false;
            }
            set
            {
                // True writes Allow and false writes Deny. For other permission types the value is
                // dropped, but the change notification still fires.
                if (Permission is DevExpress.ExpressApp.Security.ObjectAccessPermission)
                    (Permission as DevExpress.ExpressApp.Security.ObjectAccessPermission).NavigateAccess = value ? DevExpress.ExpressApp.Security.ObjectAccessModifier.Allow : DevExpress.ExpressApp.Security.ObjectAccessModifier.Deny;
                OnChanged("NavigateAccess");
            }
        }

        [NonPersistent]
        public bool CreateAccess
        {
            get
            {
                // Same mapping for CreateAccess: anything but Deny is true, and other permission
                // types read false.
                if (Permission is DevExpress.ExpressApp.Security.ObjectAccessPermission)
                    return (Permission as DevExpress.ExpressApp.Security.ObjectAccessPermission).CreateAccess == DevExpress.ExpressApp.Security.ObjectAccessModifier.Deny ? false : true;
                return false;
            }
            set
            {
                if (Permission is DevExpress.ExpressApp.Security.ObjectAccessPermission)
                    (Permission as DevExpress.ExpressApp.Security.ObjectAccessPermission).CreateAccess = value ? DevExpress.ExpressApp.Security.ObjectAccessModifier.Allow : DevExpress.ExpressApp.Security.ObjectAccessModifier.Deny;
                OnChanged("CreateAccess");
            }
        }

        [NonPersistent]
        public bool DeleteAccess
        {
            get
            {
                // Same mapping for DeleteAccess.
                if (Permission is DevExpress.ExpressApp.Security.ObjectAccessPermission)
                    return (Permission as DevExpress.ExpressApp.Security.ObjectAccessPermission).DeleteAccess == DevExpress.ExpressApp.Security.ObjectAccessModifier.Deny ? false : true;
                return false;
            }
            set
            {
                if (Permission is DevExpress.ExpressApp.Security.ObjectAccessPermission)
                    (Permission as DevExpress.ExpressApp.Security.ObjectAccessPermission).DeleteAccess = value ? DevExpress.ExpressApp.Security.ObjectAccessModifier.Allow : DevExpress.ExpressApp.Security.ObjectAccessModifier.Deny;
                OnChanged("DeleteAccess");
            }
        }

        [NonPersistent]
        public bool ReadAccess
        {
            get
            {
                // Same mapping for ReadAccess.
                if (Permission is DevExpress.ExpressApp.Security.ObjectAccessPermission)
                    return (Permission as DevExpress.ExpressApp.Security.ObjectAccessPermission).ReadAccess == DevExpress.ExpressApp.Security.ObjectAccessModifier.Deny ? false : true;
                return false;

            }
            set
            {
                if (Permission is DevExpress.ExpressApp.Security.ObjectAccessPermission)
                    (Permission as DevExpress.ExpressApp.Security.ObjectAccessPermission).ReadAccess = value ? DevExpress.ExpressApp.Security.ObjectAccessModifier.Allow : DevExpress.ExpressApp.Security.ObjectAccessModifier.Deny;
                OnChanged("ReadAccess");
            }
        }

        [NonPersistent]
        public bool WriteAccess
        {
            get
            {
                // Same mapping for WriteAccess.
                if (Permission is DevExpress.ExpressApp.Security.ObjectAccessPermission)
                    return (Permission as DevExpress.ExpressApp.Security.ObjectAccessPermission).WriteAccess == DevExpress.ExpressApp.Security.ObjectAccessModifier.Deny ? false : true;
                return false;
            }
            set
            {
                if (Permission is DevExpress.ExpressApp.Security.ObjectAccessPermission)
                    (Permission as DevExpress.ExpressApp.Security.ObjectAccessPermission).WriteAccess = value ? DevExpress.ExpressApp.Security.ObjectAccessModifier.Allow : DevExpress.ExpressApp.Security.ObjectAccessModifier.Deny;
                OnChanged("WriteAccess");
            }
        }

        /// <summary>
        /// Owning role. The association name pairs it with a collection on RegraAcesso, and CloneTo
        /// copies this reference to the clone.
        /// </summary>
        [Association("RegraAcesso-PermissaoAcessos")]
        public RegraAcesso CodRegraAcesso
        {
            get { return role; }
            set
            {
                SetPropertyValue("CodRegraAcesso", ref role, value);
            }
        }
        public PermissaoAcesso(Session session) : base(session) { }

        /// <summary>
        /// Wraps an existing permission for a new record; the serialized column is read from it
        /// through PermissaoSerialiazada.
        /// </summary>
        public PermissaoAcesso(Session session, System.Security.IPermission permission) : base(session) { PermissaoAcessoImpl.Permission = permission; }

        public override string ToString()
        {
            // Delegates to the wrapped PersistentPermissionImpl.
            return PermissaoAcessoImpl.ToString();
        }
    }
}
