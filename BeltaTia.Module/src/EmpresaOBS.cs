using System;
using DevExpress.Xpo;
using System.ComponentModel;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Security;
using DevExpress.Data.Filtering;

namespace BeltaTia.Module
{
    /// <summary>
    /// A note attached to a company, stamped at creation with the current user and time.
    /// </summary>
    public class EmpresaOBS : XPCustomObject
    {
        int _CodEmpresaOBS;
        Empresa _CodBusinessPessoa;
        DateTime _DhEmpresaOBS;
        string _DescEmpresaOBS;
        Usuario _UsuarioLogado;

        public EmpresaOBS(Session session) :
            base(session)
        {
            // This constructor is used when an object is loaded from a persistent storage.
            // Do not place any code here or place it only when the IsLoading property is false:
            // if (!IsLoading){
            //    It is now OK to place your initialization code here.
            // }
            // or as an alternative, move your initialization code into the AfterConstruction method.
        }

        [Browsable(false), Key(true)]
        public int CodEmpresaOBS
        {
            get { return _CodEmpresaOBS; }
            set
            {
                SetPropertyValue<int>("CodEmpresaOBS", ref _CodEmpresaOBS, value);
            }
        }

        [Association("EmpresaOBS-Empresa")]
        public Empresa CodBusinessPessoa
        {
            get 
            { 
                return _CodBusinessPessoa;
            }
            set 
            { 
                SetPropertyValue<Empresa>("CodBusinessPessoa", ref _CodBusinessPessoa, value);              
            }
        }

        public DateTime DhEmpresaOBS
        {
            get { return _DhEmpresaOBS; }
            set 
            { 
                SetPropertyValue<DateTime>("DhEmpresaOBS", ref _DhEmpresaOBS, value);
            }
        }

        [Size(SizeAttribute.Unlimited)]
        public string DescEmpresaOBS
        {
            get { return _DescEmpresaOBS; }
            set 
            { 
                SetPropertyValue<string>("DescEmpresaOBS", ref _DescEmpresaOBS, value);
            }
        }

        public Usuario UsuarioLogado
        {
            get { return _UsuarioLogado; }
            set { SetPropertyValue<Usuario>("UsuarioLogado", ref _UsuarioLogado, value); }
        }

        /// <summary>
        /// Runs only for new objects, so loading a saved note keeps its user and time.
        /// </summary>
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // When there is no current user, or it is not a Usuario, UsuarioLogado stays null.
            Usuario lo = SecuritySystem.CurrentUser as Usuario;

				if (lo != null)
				{
					// Looked up again by Registro in this note's own session so that the reference
					// belongs to the same session. It is null if no Usuario has that Registro.
					this.UsuarioLogado = base.Session.FindObject<Usuario>(CriteriaOperator.Parse("Registro = ?", lo.Registro));
				}

            // Local time of creation. Later edits do not change it.
            DhEmpresaOBS = DateTime.Now;
        }
    }
}
