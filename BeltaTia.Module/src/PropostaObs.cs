/*
 * Timestamped note on a Proposta, with up to 500 characters of text and the Usuario who wrote it.
 * Unlike ItemPropostaOBS, nothing here fills in the time or the user, so callers must set
 * DhPropostaOBS and UsuarioLogado themselves. No attributes override XPCustomObject's default
 * optimistic locking and deferred deletion.
 */
using System;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;
using System.ComponentModel;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module
{
    public class PropostaOBS : XPCustomObject
    {
        int _CodPropostaOBS;
        Proposta _CodProposta;
        DateTime _DhPropostaOBS;
        string _DescPropostaOBS;
        Usuario _UsuarioLogado;

        public PropostaOBS(DevExpress.Xpo.Session session) : base(session) { }

        [Browsable(false)]
        [Key(true)]
        public int CodPropostaOBS
        {
            get { return _CodPropostaOBS; }
            set { SetPropertyValue<int>("CodPropostaOBS", ref _CodPropostaOBS, value); }
        }

        /// <summary>
        /// Many side of the PropostaOBS-Proposta association; the name must match the collection on
        /// Proposta.
        /// </summary>
        [Association("PropostaOBS-Proposta", typeof(Proposta))]
        public Proposta CodProposta
        {
            get { return _CodProposta; }
            set { SetPropertyValue<Proposta>("CodProposta", ref _CodProposta, value); }
        }

        
        public DateTime DhPropostaOBS
        {
            get { return _DhPropostaOBS; }
            set { SetPropertyValue<DateTime>("DhPropostaOBS", ref _DhPropostaOBS, value); }
        }

        /// <summary>
        /// Column length of 500 characters.
        /// </summary>
        [Size(500)]
        public string DescPropostaOBS
        {
            get { return _DescPropostaOBS; }
            set { SetPropertyValue<string>("DescPropostaOBS", ref _DescPropostaOBS, value); }
        }
        public Usuario UsuarioLogado
        {
            get { return _UsuarioLogado; }
            set { SetPropertyValue<Usuario>("UsuarioLogado", ref _UsuarioLogado, value); }
        }
    }


    
}
