/*
 * User entity for the application's security system, persisted with a Registro key, a login and a
 * name, and taking its roles and permissions from the Regras association. Most other profile
 * fields are non-persistent and forwarded to a companion UsuarioDXAF object found by Registro.
 * Property getters call InitUsuarioDXAF, which loads or creates that companion, and also creates a
 * default UnidadeDeNegocio if none exists. Setters only forward when the companion is already
 * loaded, and OnSaved saves the companion after the user itself. Password checks and changes also
 * go through the companion.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.Persistent.Base.Security;
using System.Security;
using System.Collections;
using DevExpress.Persistent.Base.General;
using System.Linq.Expressions;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.Persistent.Base;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp;
using System.Data.Common;
using DevExpress.Persistent.BaseImpl;
/// <summary>
/// Essa classe não é mantida no banco de dados e serve somente para organizar na interface os campos da classe de estrutura do DXAF
/// </summary>
/// 
namespace BeltaTia.Module
{
    [DefaultProperty("Nome")]
    public class Usuario : XPLiteObject, IUserWithRoles, IAuthenticationActiveDirectoryUser, IAuthenticationStandardUser, IContato
    {
        // Fields...
        UsuarioDXAF _UsuarioDXAF;
        /// <summary>
        /// Reused by the Permissions getter, which clears and refills this list on every read
        /// rather than allocating a new one.
        /// </summary>
        List<IPermission> permissions;
        private int _Registro;
        private String _NomeLogin;
        private String _Nome;
        int _CodOrganog;
        //criado unicamente para atender forms
        Constantes _CONSSTATUS;
        public Usuario(Session session)
            : base(session)
        {
            permissions = new List<IPermission>();
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }
        /// <summary>
        /// Garante que o processo sempre terá a classe estrutura do beltatia, e atualiza persistencia dos objetos
        /// </summary>
        public void InitUsuarioDXAF()
        {
            // Does nothing while XPO is loading the object, so property reads during loading
            // trigger no queries or inserts and the getters return their empty defaults.
            if (!IsLoading)
            {
                if (_UsuarioDXAF == null)
                {
                    // The lookup runs only until a companion is cached; later calls reuse it.
                    _UsuarioDXAF = Session.FindObject<UsuarioDXAF>(new BinaryOperator("Registro", Registro));
                }

                if (_UsuarioDXAF == null)
                {
                    _UsuarioDXAF = new UsuarioDXAF(Session);
                    _UsuarioDXAF.Registro = this;
                    // A new companion needs a business unit. The first existing UnidadeDeNegocio
                    // is used, and a "Unidade Principal" unit is created only when none exists.
                    XPCollection<UnidadeDeNegocio> UNsExistentes = new XPCollection<UnidadeDeNegocio>(Session);
                    UnidadeDeNegocio UNUsuario;
                    if (UNsExistentes.Count == 0)
                    {
                        UNUsuario = new UnidadeDeNegocio(Session);
                        UNUsuario.Nome = "Unidade Principal";
                        UNUsuario.NomeFantasia = "Unidade Principal";
                        UNUsuario.Save();
                        // The new unit is committed right away unless the session is already
                        // saving objects.
                        if (!Session.IsObjectsSaving)
                            Session.CommitTransaction();
                    }
                    else
                    {
                        UNUsuario = UNsExistentes[0];
                    }

                    _UsuarioDXAF.UN = UNUsuario;

                    // The companion is saved here but not committed; OnSaved saves it again after
                    // this user is saved.
                    _UsuarioDXAF.Save();
                }


            }
        }

        [Key(true)]
        public Int32 Registro
        {
            get
            {
                return _Registro;
            }
            set
            {
                SetPropertyValue<Int32>("Registro", ref _Registro, value);
            }
        }

        [Association("RelUsuarioRegraAcesso", UseAssociationNameAsIntermediateTableName = true)]
        public XPCollection<RegraAcesso> Regras
        {
            get { return GetCollection<RegraAcesso>("Regras"); }
        }
        #region IUser Members

        /// <summary>
        /// Roles are copied into a new list and wrapped read-only, so callers cannot change Regras
        /// through the returned list.
        /// </summary>
        IList<IRole> IUserWithRoles.Roles
        {
            get {
                IList<IRole> list = new List<IRole>();
                foreach (IRole role in Regras)
                {
                    list.Add(role);
                }
                return new System.Collections.ObjectModel.ReadOnlyCollection<IRole>(list);
            }
        }

        /// <summary>
        /// Always reports active, and assignments are ignored.
        /// </summary>
        [NonPersistent]
        public bool IsActive
        {
            get
            {
                return true;
            }
            set { }
        }
        
        public IList<IPermission> Permissions
        {
            get
            {
                // Rebuilt from scratch on each read by concatenating the permissions of every rule
                // in Regras, so a permission present in two rules appears twice.
                permissions.Clear();
                foreach (RegraAcesso role in Regras)
                {
                    permissions.AddRange(role.Permissions);
                }
                return permissions.AsReadOnly();
            }
        }

        /// <summary>
        /// Reloads Regras and then each rule's PermissoesAcesso from the database, so the next
        /// Permissions read sees current data.
        /// </summary>
        public void ReloadPermissions()
        {
            Regras.Reload();
            foreach (RegraAcesso UR in Regras)
            {
                UR.PermissoesAcesso.Reload();
            }
        }
        #endregion

        #region IAuthenticationStandardUser Members
        [Size(255)]
        [Appearance("caNomeLogin")]
        public String NomeLogin
        {
            get
            {
                return _NomeLogin;
            }
            set
            {
                SetPropertyValue<String>("NomeLogin", ref _NomeLogin, value);
            }
        }

        [Size(150)]
        public String Nome
        {
            get
            {
                return _Nome;
            }
            set
            {
                SetPropertyValue<String>("Nome", ref _Nome, value);
            }
        }

        [NonPersistent]
        public string UserName { get {return NomeLogin; } set { NomeLogin = value; } }

        [NonPersistent]
        public bool ChangePasswordOnFirstLogon { get { return false; } set { } }

        public bool ComparePassword(string password)
        {
            if (Beltatia.IntegracaoUnilims)
                return true;
            InitUsuarioDXAF();
            // Compares the typed password against the companion's stored Senha using
            // UsuarioDXAF.ComparePassword, the counterpart of GeneratePassword in SetPassword.
            return UsuarioDXAF.ComparePassword(_UsuarioDXAF.Senha, password);
        }

        public void SetPassword(string password)
        {
            InitUsuarioDXAF();
            // The stored value comes from UsuarioDXAF.GeneratePassword; it lives on the companion
            // and is persisted when the companion is saved.
            _UsuarioDXAF.Senha = UsuarioDXAF.GeneratePassword(password);
        }


        public int CodOrganog
        {
            get
            {
                return _CodOrganog;
            }
            set
            {
                SetPropertyValue<int>("CodOrganog", ref _CodOrganog, value);
            }
        }
        /// <summary>
        /// Colocado recentemente para evitar recriar essa lógica, uma vez que essa classe deveria ser apenas uma visão com os campos do UsuarioDXAF
        /// </summary>
        #endregion
        #region Propriedades do UsuarioDXAF
        [NonPersistent]
        public UnidadeDeNegocio UN
        {
            // Reading UN may create the companion and a default business unit. While the object is
            // loading, the getter returns null.
            get
            {
                InitUsuarioDXAF();
                if (_UsuarioDXAF == null) return null;
                return _UsuarioDXAF.UN;
            }
            set
            {
                // Setters do not call InitUsuarioDXAF, so on an instance whose companion was never
                // loaded the value is dropped. Read any companion-backed property first.
                if (_UsuarioDXAF != null)
                    _UsuarioDXAF.UN = value;
            }
        }
        [NonPersistent]
        [Appearance("caCanalVenda")]
        public CanaldeVenda CanalVenda
        {
            get
            {
                InitUsuarioDXAF();
                if (_UsuarioDXAF == null) return null;
                return _UsuarioDXAF.CanalVenda;
            }
            set
            {
                if (_UsuarioDXAF != null)
                    _UsuarioDXAF.CanalVenda = value;
            }
        }

        [NonPersistent]
        public FileData ArquivoAssinatura
        {
            get
            {
                InitUsuarioDXAF();
                if (_UsuarioDXAF == null) return null;
                return _UsuarioDXAF.ArquivoAssinatura;
            }
            set
            {
                if (_UsuarioDXAF != null)
                    _UsuarioDXAF.ArquivoAssinatura = value;
            }
        }

        [NonPersistent]
        public byte[] AssinaturaContent
        {
            get
            {
                // Reads through ArquivoAssinatura, so it also triggers companion initialisation.
                // It returns null when no signature file is attached.
                if(this.ArquivoAssinatura != null)
                    return this.ArquivoAssinatura.Content;
                else
                    return null;
            }
        }

        [NonPersistent]
        public ModeloEmail ModeloEmailProposta
        {
            get
            {
                InitUsuarioDXAF();
                if (_UsuarioDXAF == null) return null;
                return _UsuarioDXAF.ModeloEmailProposta;
            }
            set
            {
                if (_UsuarioDXAF != null)
                    _UsuarioDXAF.ModeloEmailProposta = value;
            }
        }

        [NonPersistent]
        public string AssinaturaEmail
        {
            get
            {
                InitUsuarioDXAF();
                if (_UsuarioDXAF == null) return null;
                return _UsuarioDXAF.AssinaturaEmail;
            }
            set
            {
                if (_UsuarioDXAF != null)
                    _UsuarioDXAF.AssinaturaEmail = value;
            }
        }

        [NonPersistent]
        public int IdDomainUser
        {
            get
            {
                InitUsuarioDXAF();
                if (_UsuarioDXAF == null) return 0;
                return _UsuarioDXAF.IdDomainUser;
            }
            set
            {
                if (_UsuarioDXAF != null)
                    _UsuarioDXAF.IdDomainUser = value;
            }
        }

        [NonPersistent]
        [Appearance("caUsuario-ResponsavelOS")]
        public bool ResponsavelOS
        {
            get
            {
                InitUsuarioDXAF();
                // With integration on, responsibility is derived from membership in at least one
                // team in Equipes, and the companion flag is not read.
                if (Beltatia.IntegracaoUnilims)
                    return Equipes != null && Equipes.Count > 0;

                if (_UsuarioDXAF == null) return false;
                return _UsuarioDXAF.ResponsavelOS;
            }
            set
            {
                // Under integration, the assigned value is stored on the companion but the getter
                // never reads it back.
                if (_UsuarioDXAF != null)
                    _UsuarioDXAF.ResponsavelOS = value;
            }
        }

        [Aggregated, Association("EqpUsuario-Usuario"), Browsable(false), NonPersistent]
        public XPCollection<V_EQPUSUARIO_DXAF> Equipes
        {
            get
            {
                return GetCollection<V_EQPUSUARIO_DXAF>("Equipes");
            }
        }

        protected override void OnSaved()
        {
            base.OnSaved();
            // Saves the companion after the user, so values forwarded to it by the setters are
            // persisted too.
            if (_UsuarioDXAF != null)
                _UsuarioDXAF.Save();
        }

        [NonPersistent]
        [Appearance("caUsuario-Email")]
        public string Email
        {
            get
            {
                InitUsuarioDXAF();
                // Email and Cargo fall back to an empty string rather than null when no companion
                // is available.
                if (_UsuarioDXAF == null) return string.Empty;
                return _UsuarioDXAF.Email;
            }
            set
            {
                if (_UsuarioDXAF != null)
                    _UsuarioDXAF.Email = value;
            }
        }

        [NonPersistent]
        public string Cargo
        {
            get
            {
                InitUsuarioDXAF();
                if (_UsuarioDXAF == null) return string.Empty;
                return _UsuarioDXAF.Cargo;
            }
            set
            {
                if(_UsuarioDXAF != null)
                    _UsuarioDXAF.Cargo = value;
            }
        }

        /// <summary>
        /// Usado somente nos proc mobile
        /// </summary>
        [NonPersistent]
        public bool AprovaProposta
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Criado somente para a funcioanlidade de forms
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DataSourceCriteria("GruConsts = 44")]
        public Constantes ConsStatus
        {
            get
            {
                return _CONSSTATUS;
            }
            set
            {
                SetPropertyValue<Constantes>("ConsStatus", ref _CONSSTATUS, value);
            }
        }

        #endregion

    }
}
