/*
 * Stores a file record linked to a PropostaAtual. It holds a timestamp, a description, the file
 * content as FileData, a Usuario, and the EnviaPorEmail flag, which is false by default. When a
 * new record is created, AfterConstruction sets the current user and the current local time.
 */
using System;
using System.ComponentModel;

using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.BaseImpl;



namespace BeltaTia.Module
{
    public class PropostaArquivo : XPCustomObject
    {
        //Atributos Privados
        private int _CodPropostaArquivo;
        private PropostaAtual _CodPropostaAtual;
        private DateTime _DhPropostaArquivo;
        private string _DescPropostaArquivo;
        private FileData _Arquivo;
        private Usuario _UsuarioLogado;
        private bool _EnviaPorEmail;

        //Construtor
        public PropostaArquivo(Session session): base(session) { }

        //Atributos Publicos 
        [Key(true),
        Browsable(false)]
        public int CodPropostaArquivo
        {
            get { return _CodPropostaArquivo; }
            set { SetPropertyValue<int>("CodPropostaArquivo", ref _CodPropostaArquivo, value); }
        }

        /// <summary>
        /// XPO pairs this reference with the collection on PropostaAtual that is declared under the
        /// same association name.
        /// </summary>
        [Association("PropostaArquivo-PropostaAtual", typeof(PropostaAtual)),
        Browsable(false)]
        public PropostaAtual CodPropostaAtual
        {
            get { return _CodPropostaAtual; }
            set { SetPropertyValue<PropostaAtual>("CodPropostaAtual", ref _CodPropostaAtual, value); }
        }

        public DateTime DhPropostaArquivo
        {
            get { return _DhPropostaArquivo; }
            set { SetPropertyValue<DateTime>("DhPropostaArquivo", ref _DhPropostaArquivo, value); }
        }

        public string DescPropostaArquivo
        {
            get { return _DescPropostaArquivo; }
            set { SetPropertyValue<string>("DescPropostaArquivo", ref _DescPropostaArquivo, value); }
        }

        public DevExpress.Persistent.BaseImpl.FileData Arquivo
        {
            get { return _Arquivo; }
            set { SetPropertyValue<DevExpress.Persistent.BaseImpl.FileData>("Arquivo", ref _Arquivo, value); }
        }

        public Usuario UsuarioLogado
        {
            get { return _UsuarioLogado; }
            set { SetPropertyValue<Usuario>("UsuarioLogado", ref _UsuarioLogado, value); }
        }

        [DefaultValue(false)]
        public bool EnviaPorEmail
        {
            get { return _EnviaPorEmail; }
            set { SetPropertyValue<bool>("EnviaPorEmail", ref _EnviaPorEmail, value); }
        }

        //sobreescrita do "AfterContruction" para inclusão do usuário logado
        public override void AfterConstruction()
        {
            base.AfterConstruction();
            // The cast yields null when no user is logged on or the security user is not a
            // Usuario, and UsuarioLogado is then left unset.
            Usuario objCurrentUser = SecuritySystem.CurrentUser as Usuario;
            if (objCurrentUser != null)
                UsuarioLogado = base.Session.FindObject<Usuario>(CriteriaOperator.Parse("Registro = ?", objCurrentUser.Registro));
            // Uses local time, not UTC.
            DhPropostaArquivo = DateTime.Now;
        }
    }
}
