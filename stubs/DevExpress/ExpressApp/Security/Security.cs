// Stand-in for XAF security (SecuritySystem, SecurityComplex, standard authentication, password hashing): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using DevExpress.ExpressApp.DC;
using DevExpress.ExpressApp.Security;
using DevExpress.Persistent.Base.Security;
using DevExpress.Xpo;

namespace DevExpress.ExpressApp
{
    public static class SecuritySystem
    {
        static ISecurityStrategyBase instance;
        public static ISecurityStrategyBase Instance { get { return instance; } }
        public static void SetInstance(ISecurityStrategyBase security) { instance = security; }
        public static object CurrentUser { get { return instance == null ? null : instance.User; } }
        public static string CurrentUserName { get { return instance == null ? "" : instance.UserName; } }
        public static object LogonParameters { get { return instance == null ? null : instance.LogonParameters; } }
        public static Type UserType { get { return instance == null ? null : instance.UserType; } }
        public static bool IsGranted(IPermission permission) { return instance == null || instance.IsGranted(permission); }
        public static void Demand(IPermission permission) { if (!IsGranted(permission)) throw new SecurityException("Permission denied: " + permission); }
        public static void ReloadPermissions() { if (instance != null) instance.ReloadPermissions(); }
    }
}

namespace DevExpress.ExpressApp.Security
{
    public interface ISecurityStrategyBase
    {
        object User { get; }
        string UserName { get; }
        Type UserType { get; }
        Type RoleType { get; }
        Type LogonParametersType { get; }
        object LogonParameters { get; }
        bool NeedLogonParameters { get; }
        IObjectSpace LogonObjectSpace { get; }
        void SetLogonParameters(object logonParameters);
        void Logon(IObjectSpace objectSpace);
        void Logoff();
        bool IsGranted(IPermission permission);
        void ReloadPermissions();
    }

    public class AuthenticationException : Exception
    {
        public AuthenticationException(string userName, string message) : base(message) { UserName = userName; }
        public string UserName { get; private set; }
    }

    public abstract class AuthenticationBase
    {
        public abstract object LogonParameters { get; }
        public abstract Type LogonParametersType { get; }
        public virtual bool AskLogonParametersViaUI { get { return true; } }
        public virtual void SetLogonParameters(object logonParameters) { }
        public abstract object Authenticate(IObjectSpace objectSpace);
        public virtual void Logoff() { }
        public virtual IList<Type> GetBusinessClasses() { return LogonParametersType == null ? new Type[0] : new[] { LogonParametersType }; }
    }

    [NonPersistent]
    public class AuthenticationStandardLogonParameters : INotifyPropertyChanged
    {
        string userName, password;
        public AuthenticationStandardLogonParameters() { }
        public AuthenticationStandardLogonParameters(string userName, string password) { this.userName = userName; this.password = password; }
        public string UserName { get { return userName; } set { if (userName == value) return; userName = value; OnPropertyChanged("UserName"); } }
        [PasswordPropertyText(true)]
        public string Password { get { return password; } set { if (password == value) return; password = value; OnPropertyChanged("Password"); } }
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string propertyName) { if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(propertyName)); }
    }

    // Finds the user by UserName among the users of the class (matched in memory), checks it is active and the password.
    public class AuthenticationStandard : AuthenticationBase
    {
        object logonParameters;
        readonly Type logonParametersType;
        public AuthenticationStandard(Type userType, Type logonParametersType)
        {
            UserType = userType;
            this.logonParametersType = logonParametersType ?? typeof(AuthenticationStandardLogonParameters);
            logonParameters = Activator.CreateInstance(this.logonParametersType);
        }
        public Type UserType { get; set; }
        public override Type LogonParametersType { get { return logonParametersType; } }
        public override object LogonParameters { get { return logonParameters; } }
        public override void SetLogonParameters(object parameters) { if (parameters != null) logonParameters = parameters; }
        public override object Authenticate(IObjectSpace objectSpace)
        {
            var p = logonParameters as AuthenticationStandardLogonParameters;
            string userName = p == null ? null : p.UserName;
            if (string.IsNullOrEmpty(userName)) throw new AuthenticationException(userName, "The user name must not be empty.");
            IMemberInfo nameMember = XafTypesInfo.Instance.FindTypeInfo(UserType).FindMember("UserName");
            object user = null;
            foreach (object u in objectSpace.GetObjects(UserType, null))
            {
                object name = u is IAuthenticationStandardUser ? ((IAuthenticationStandardUser)u).UserName : nameMember == null ? null : nameMember.GetValue(u);
                // The name must match exactly, case included; XAF's AuthenticationStandard looks
                // the user up with a UserName criteria, so whether case matters there follows the
                // data store.
                if (string.Equals(name as string, userName, StringComparison.Ordinal)) { user = u; break; }
            }
            string failed = string.Format("Login failed for '{0}'. Make sure your user name is correct and retype the password in the correct case.", userName);
            if (user == null) throw new AuthenticationException(userName, failed);
            var asUser = user as IUser;
            if (asUser != null && !asUser.IsActive) throw new AuthenticationException(userName, string.Format("The user '{0}' is not active.", userName));
            var standard = user as IAuthenticationStandardUser;
            if (standard == null || !standard.ComparePassword(p.Password ?? "")) throw new AuthenticationException(userName, failed);
            return user;
        }
    }

    public class AuthenticationStandard<UserType, LogonParametersType> : AuthenticationStandard
    {
        public AuthenticationStandard() : base(typeof(UserType), typeof(LogonParametersType)) { }
    }

    public abstract class SecurityStrategyBase : ISecurityStrategyBase
    {
        protected SecurityStrategyBase(Type userType, Type roleType, AuthenticationBase authentication)
        {
            UserType = userType; RoleType = roleType; Authentication = authentication;
            var std = authentication as AuthenticationStandard;
            if (std != null && std.UserType == null) std.UserType = userType;
        }
        public AuthenticationBase Authentication { get; set; }
        public object User { get; private set; }
        public string UserName
        {
            get
            {
                if (User == null) return "";
                var u = User as IUser;
                if (u != null) return u.UserName;
                IMemberInfo m = XafTypesInfo.Instance.FindTypeInfo(User.GetType()).FindMember("UserName");
                return Convert.ToString(m == null ? User : m.GetValue(User));
            }
        }
        public Type UserType { get; private set; }
        public Type RoleType { get; private set; }
        public Type LogonParametersType { get { return Authentication == null ? null : Authentication.LogonParametersType; } }
        public object LogonParameters { get { return Authentication == null ? null : Authentication.LogonParameters; } }
        public bool NeedLogonParameters { get { return Authentication != null && Authentication.AskLogonParametersViaUI; } }
        public IObjectSpace LogonObjectSpace { get; private set; }
        public void SetLogonParameters(object logonParameters) { if (Authentication != null) Authentication.SetLogonParameters(logonParameters); }
        public virtual void Logon(IObjectSpace objectSpace)
        {
            object user = Authentication.Authenticate(objectSpace);
            if (LogonObjectSpace != null && LogonObjectSpace != objectSpace) LogonObjectSpace.Dispose();
            LogonObjectSpace = objectSpace;
            User = user;
        }
        public virtual void Logoff()
        {
            User = null;
            if (Authentication != null) Authentication.Logoff();
            if (LogonObjectSpace != null) { LogonObjectSpace.Dispose(); LogonObjectSpace = null; }
        }
        public virtual void ReloadPermissions() { var u = User as IUser; if (u != null) u.ReloadPermissions(); }
        protected IEnumerable<IPermission> GetUserPermissions()
        {
            var u = User as IUser;
            if (u != null && u.Permissions != null && u.Permissions.Count > 0) return u.Permissions;
            var wr = User as IUserWithRoles;
            return wr == null ? Enumerable.Empty<IPermission>() : wr.Roles.SelectMany(r => r.Permissions);
        }
        // No user: everything granted. Object access: the union of the user's permissions must cover the request.
        public virtual bool IsGranted(IPermission permission)
        {
            if (User == null || permission == null) return true;
            var permissions = GetUserPermissions().ToList();
            if (permission is ObjectAccessPermission)
            {
                IPermission union = new ObjectAccessPermission();
                foreach (ObjectAccessPermission p in permissions.OfType<ObjectAccessPermission>()) union = union.Union(p);
                return permission.IsSubsetOf(union);
            }
            return permissions.Any(p => p.GetType() == permission.GetType() && permission.IsSubsetOf(p));
        }
    }

    public class SecurityComplex : SecurityStrategyBase
    {
        public SecurityComplex(Type userType, Type roleType, AuthenticationBase authentication) : base(userType, roleType, authentication) { }
    }
    public class SecurityComplex<UserType, RoleType> : SecurityComplex
    {
        public SecurityComplex(AuthenticationBase authentication) : base(typeof(UserType), typeof(RoleType), authentication) { }
    }

    // Stored form: base64(salt) + "*" + base64(SHA-256(salt + UTF-8 password)); 69 chars, so it fits a default 100-char column.
    public class PasswordCryptographer
    {
        const int SaltSize = 16;
        public string GenerateSaltedPassword(string password)
        {
            var salt = new byte[SaltSize];
            using (var rng = RandomNumberGenerator.Create()) rng.GetBytes(salt);
            return Convert.ToBase64String(salt) + "*" + Hash(salt, password);
        }
        public bool AreEqual(string saltedPassword, string password)
        {
            if (string.IsNullOrEmpty(saltedPassword)) return string.IsNullOrEmpty(password);
            int star = saltedPassword.IndexOf('*');
            if (star < 0) return saltedPassword == password;
            byte[] salt;
            try { salt = Convert.FromBase64String(saltedPassword.Substring(0, star)); }
            catch (FormatException) { return false; }
            return saltedPassword.Substring(star + 1) == Hash(salt, password);
        }
        static string Hash(byte[] salt, string password)
        {
            byte[] pwd = Encoding.UTF8.GetBytes(password ?? "");
            var data = new byte[salt.Length + pwd.Length];
            Buffer.BlockCopy(salt, 0, data, 0, salt.Length);
            Buffer.BlockCopy(pwd, 0, data, salt.Length, pwd.Length);
            using (var sha = SHA256.Create()) return Convert.ToBase64String(sha.ComputeHash(data));
        }
    }
}

namespace DevExpress.ExpressApp.Security.Strategy
{
    /// <summary>
    /// Unlike XAF's SecuritySystemUser, this class has no stored password, roles or permissions and
    /// does not implement IAuthenticationStandardUser or IUser. AuthenticationStandard therefore
    /// rejects every logon when it is the user type, and IsGranted would find no permissions for
    /// such a user.
    /// </summary>
    [DefaultProperty("UserName")]
    public class SecuritySystemUser : XPCustomObject
    {
        Guid oid; string userName; bool isActive = true;
        public SecuritySystemUser(Session session) : base(session) { }
        [Key(true)] public Guid Oid { get { return oid; } set { SetPropertyValue("Oid", ref oid, value); } }
        public string UserName { get { return userName; } set { SetPropertyValue("UserName", ref userName, value); } }
        public bool IsActive { get { return isActive; } set { SetPropertyValue("IsActive", ref isActive, value); } }
    }

    /// <summary>
    /// XAF's SecuritySystemRole also carries type permissions and further role settings; this stub
    /// keeps only a name and the IsAdministrative flag and grants nothing by itself.
    /// </summary>
    [DefaultProperty("Name")]
    public class SecuritySystemRole : XPCustomObject
    {
        Guid oid; string name; bool isAdministrative;
        public SecuritySystemRole(Session session) : base(session) { }
        [Key(true)] public Guid Oid { get { return oid; } set { SetPropertyValue("Oid", ref oid, value); } }
        public string Name { get { return name; } set { SetPropertyValue("Name", ref name, value); } }
        public bool IsAdministrative { get { return isAdministrative; } set { SetPropertyValue("IsAdministrative", ref isAdministrative, value); } }
    }
}
