/*
 * Stores per-user settings in a record whose key is a reference to a Usuario, so each Usuario can
 * have at most one such record. The settings are business unit, signature file, e-mail template
 * and signature, sales channel and flags. When Beltatia.IntegracaoUnilims is set, Email is read
 * from the database on each access and assignments to it are ignored. When the flag is off, Email
 * is an ordinary stored field, and new objects create their own Usuario in AfterConstruction. The
 * static password helpers use the XAF PasswordCryptographer.
 */
using System;
using System.ComponentModel;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.ExpressApp.Model;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Xpo;

namespace BeltaTia.Module
{
    /// <summary>
    /// Captions show the login name of the linked Usuario.
    /// </summary>
    [System.ComponentModel.DefaultProperty("Registro.NomeLogin")]
    public class UsuarioDXAF : XPLiteObject
    {
        public UsuarioDXAF(Session session)
            : base(session)
        {
        }

        private UnidadeDeNegocio un;

        private Usuario _Registro;
        /// <summary>
        /// The linked Usuario is the key and is edited inline as a nested detail.
        /// </summary>
        [DevExpress.Persistent.Base.EditorAlias("DetailProperty")]
        [Key]
        public Usuario Registro
        {
            get { return _Registro; }
            set { SetPropertyValue("Registro", ref _Registro, value); }
        }

        [Association("BeltatiaUser-UnideDeNegocio")]
        [Browsable(false)]
        public UnidadeDeNegocio UN
        {
            get { return un; }
            set { SetPropertyValue("UN", ref un, value); }
        }

        #region Assinatura

        private FileData _ArquivoAssinatura;
        public FileData ArquivoAssinatura
        {
            get { return _ArquivoAssinatura; }
            set { SetPropertyValue("ArquivoAssinatura", ref _ArquivoAssinatura, value); }
        }
        public byte[] AssinaturaContent
        {
            get
            {
                // Returns null when no signature file is attached.
                if (ArquivoAssinatura != null)
                    return ArquivoAssinatura.Content;

                return null;
            }
        }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // Runs only for newly created objects. A Usuario is created only when integration is
            // off and none is assigned yet.
            if ((!Beltatia.IntegracaoUnilims) && (Registro == null))
                Registro = new Usuario(Session);
            
        }

        protected override void OnLoaded()
        {
            base.OnLoaded();
        }

        #endregion        

        private ModeloEmail _ModeloEmailProposta;
        public ModeloEmail ModeloEmailProposta
        {
            get { return _ModeloEmailProposta; }
            set { SetPropertyValue("ModeloEmailProposta", ref _ModeloEmailProposta, value); }
        }

        private string _AssinaturaEmail;
        [Size(SizeAttribute.Unlimited)]
        public string AssinaturaEmail
        {
            get { return _AssinaturaEmail; }
            set { SetPropertyValue("AssinaturaEmail", ref _AssinaturaEmail, value); }
        }

        private bool _ResponsavelOS;
        public bool ResponsavelOS
        {
            get { return _ResponsavelOS; }
            set { SetPropertyValue("ResponsavelOS", ref _ResponsavelOS, value); }
        }

        private string _Senha;
        public static string GeneratePassword(string password)
        {
            // Returns a salted hash of the given text. Each call yields a different string for the
            // same input because of the salt.
            return new PasswordCryptographer().GenerateSaltedPassword(password);
        }
        public static bool ComparePassword(string storedPassword, string password)
        {
            // Checks a plain password against a stored salted value, so two salted strings are not
            // compared directly.
            return new PasswordCryptographer().AreEqual(storedPassword, password);
        }
        public string Senha
        {
            get
            {
                return _Senha;
            }
            set
            {
                SetPropertyValue<string>("Senha", ref _Senha, value);
            }
        }

        private string _Email;
        public string Email
        {
            get
            {
                if (Beltatia.IntegracaoUnilims)
                {
                    // A query is sent to the database on every read, and the result is not cached.
                    // Registro must be set, or reading Registro.Registro fails.
                    System.Data.Common.DbCommand command = UniLIMSXPOOracleProvider.ObterComandoDaSessao(Session);
                    try
                    {
                        command.CommandText = "select EMAIL from "+
                            "PESSOA p, USUARIO u where "+
                            "u.REGISTRO=:registro and p.codpessoa = u.codpessoa";
                        System.Data.Common.DbParameter parametro = command.CreateParameter();
                        parametro.ParameterName = "registro";
                        parametro.Value = Registro.Registro;
                        command.Parameters.Add(parametro);
                        Object result = command.ExecuteScalar();
                        // No matching row gives null, and a null EMAIL column gives DBNull. Both
                        // cases return an empty string.
                        if ((result == null) || (result is DBNull))
                            return string.Empty;

                        return (string)result;
                    }
                    finally
                    {
                        // The command is disposed in finally, so it is released even when the
                        // query throws.
                        command.Dispose();
                    }

                }
                else
                {
                    return _Email;
                }
            }
            set
            {
                // Assignments are dropped while integration is on, because the getter then reads
                // the external tables instead of the field.
                if (!Beltatia.IntegracaoUnilims)
                    SetPropertyValue<string>("Email", ref _Email, value);
            }
        }

        private CanaldeVenda _CanalVenda;
        public CanaldeVenda CanalVenda
        {
            get { return _CanalVenda; }
            set { SetPropertyValue("CanalVenda", ref _CanalVenda, value); }
        }

        private int _IdDomainUser;
        [Browsable(false)]
        public int IdDomainUser
        {
            get
            {
                return _IdDomainUser;
            }
            set
            {
                SetPropertyValue("IdDomainUser", ref _IdDomainUser, value);
            }
        }

        
        private string _Cargo;
        public string Cargo
        {
            get { return _Cargo; }
            set { SetPropertyValue("Cargo", ref _Cargo, value); }
        }
        
    }
}
