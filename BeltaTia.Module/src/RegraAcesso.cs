/*
 * Persistent security role that implements ICustomizableRole. It stores the role name, owns its
 * PermissaoAcesso rows through an aggregated association (so they are deleted with the role), and
 * links to Usuario records through a many-to-many association whose intermediate table takes the
 * association's name. The security interfaces are served by adapters: Permissions converts the
 * stored rows through a private RoleImpl, IRole.Users copies the users into a read-only list, and
 * AddPermission wraps an incoming permission in a new row.
 */
using System.Collections.Generic;
using DevExpress.Xpo;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Base.Security;
using System.Collections.ObjectModel;
using System.Security;
using System.ComponentModel;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module {
    [DefaultProperty("NomeRegraAcesso")]
    [ImageName("BO_Role")]
    public class RegraAcesso : XPLiteObject, ICustomizableRole {
        int _CodRegraAcesso;
        string _NomeRegraAcesso;

        /// <summary>
        /// Each role keeps its own RoleImpl. It is used only to turn persistent permission rows
        /// into IPermission objects.
        /// </summary>
        RoleImpl role = new RoleImpl();

        #region Construtores
        public RegraAcesso(Session session) : base(session) { }
        #endregion
        #region Propriedades
        [Key(true), Browsable(false)]
        public int CodRegraAcesso {
            get { return _CodRegraAcesso; }

            set { SetPropertyValue<int>("CodRegraAcesso", ref _CodRegraAcesso, value); }
        }

        public override void AfterConstruction() {
            base.AfterConstruction();
        }
        /// <summary>
        /// RuleRequiredField makes validation reject a role with no name. Name reads and writes the
        /// same value.
        /// </summary>
        [RuleRequiredField]
        public string NomeRegraAcesso {
            get { return _NomeRegraAcesso; }
            set { SetPropertyValue<string>("NomeRegraAcesso", ref _NomeRegraAcesso, value); }
        }

        /// <summary>
        /// This maps the interface's Name onto NomeRegraAcesso. NonPersistent keeps it from getting
        /// a column of its own.
        /// </summary>
        [NonPersistent, Browsable(false)]
        public string Name {
            get {
                return NomeRegraAcesso;
            }
            set {
                NomeRegraAcesso = value;
            }
        }

        [Association("RegraAcesso-PermissaoAcessos"), Aggregated]
        public XPCollection<PermissaoAcesso> PermissoesAcesso
        {
            get { return GetCollection<PermissaoAcesso>("PermissoesAcesso"); }
        }
        /// <summary>
        /// The getter builds a new collection on every access, which is why the validator's
        /// "returns new value on each access" issue is ignored here.
        /// </summary>
        [ObjectValidatorIgnoreIssue(typeof(ObjectValidatorCollectionReturnsNewValueOnEachAccess))]            
        [MemberDesignTimeVisibility(false)]//é preciso usar esta anotação para que a XAF não tente renderisar/editar esta propriedade (na Lista já foi usada p/ evitar o NonPersistent)
        public ReadOnlyCollection<IPermission> Permissions
        {
            get
            {
                // The stored rows are copied into an IList<IPersistentPermission> because that is
                // what RoleImpl.GetPermissions takes.
                IList<IPersistentPermission> permissions = new List<IPersistentPermission>();
                foreach (PermissaoAcesso permissionInfo in PermissoesAcesso) {
                    permissions.Add(permissionInfo);
                }
                return role.GetPermissions(permissions);
            }
        }
        [Association("RelUsuarioRegraAcesso", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<Usuario> Usuarios {
            get {
                return GetCollection<Usuario>("Usuarios");
            }
        }

        /// <summary>
        /// Returns a fresh read-only snapshot. Users added to Usuarios afterwards do not appear in
        /// a list already handed out.
        /// </summary>
        IList<IUser> IRole.Users {
            get {
                IList<IUser> users = new List<IUser>();
                foreach (IUser user in Usuarios) {
                    users.Add(user);
                }

                return new ReadOnlyCollection<IUser>(users);
            }
        }
        #endregion
        #region ICustomizableRole
        /// <summary>
        /// The new row is created in this role's own Session and joins the aggregated collection.
        /// It is stored when that session's changes are committed.
        /// </summary>
        void ICustomizableRole.AddPermission(IPermission permission) {
            PermissaoAcesso permissionInfo = new PermissaoAcesso(Session, permission);
            
            PermissoesAcesso.Add(permissionInfo);
        }
        #endregion
    }
}
