/*
 * Holds in memory only the inputs for creating samples: a planning event, a proposal, a service
 * order, a matrix, item and analysis lists, point entries, a count and an execution date. The
 * service order's responsible user and that user's first team are derived on each read rather than
 * stored, so they follow whatever CodOrdemServico is set to.
 */
using System;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using System.Collections.Generic;
using UnicorpLib;
using DevExpress.Persistent.Base;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.ExpressApp.Security;
using DevExpress.ExpressApp.Editors;
using DevExpress.ExpressApp.Scheduler;

namespace BeltaTia.Module
{
    [NonPersistent]
    public class CriarAmostrasOBJWin
    {
        /// <summary>
        /// Pontos starts with three entries holding numbered text, so a new instance never has an
        /// empty point list; Itens and Analises stay null until assigned.
        /// </summary>
        public CriarAmostrasOBJWin()
        {
            Pontos = new List<CriarAmostrasOBJ_Ponto>();
            Pontos.Add(new CriarAmostrasOBJ_Ponto { IdentPonto = "IdentPonto1", Complemento = "Complemento1", Observacao = "Observacao1" });
            Pontos.Add(new CriarAmostrasOBJ_Ponto { IdentPonto = "IdentPonto2", Complemento = "Complemento2", Observacao = "Observacao2" });
            Pontos.Add(new CriarAmostrasOBJ_Ponto { IdentPonto = "IdentPonto3", Complemento = "Complemento3", Observacao = "Observacao3" });
        }

        private EventoPlanejamento _CodEventoPlanejamento;
        public EventoPlanejamento CodEventoPlanejamento
        {
            get { return _CodEventoPlanejamento; }
            set { _CodEventoPlanejamento = value; }
        }

        private Proposta _CodProposta;
        public Proposta CodProposta
        {
            get { return _CodProposta; }
            set { _CodProposta = value; }
        }



        private OrdemServico _CodOrdemServico;
        public OrdemServico CodOrdemServico { get { return _CodOrdemServico; } set { _CodOrdemServico = value; } }

        private Matriz _CodMatriz;
        public Matriz CodMatriz
        {
            get { return _CodMatriz; }
            set { _CodMatriz = value; }
        }

        public Equipe CodEquipe
        {
            get
            {
                // Each link is checked in turn, so a missing service order, user or team list, or
                // an empty team list, yields null instead of an exception; with several teams only
                // the first is used.
                if ((ResponsavelOS != null) && (ResponsavelOS.Equipes != null) && (ResponsavelOS.Equipes.Count > 0))
                    return ResponsavelOS.Equipes[0].CODEQUIPE;
                return null;
            }
        }

        public Usuario ResponsavelOS
        {
            get
            {
                // Null when no service order is set, which in turn makes CodEquipe null.
                if (CodOrdemServico != null)
                    return CodOrdemServico.ResponsavelOS;
                return null;
            }
        }

        private List<ItemOBJ> _Itens;
        public List<ItemOBJ> Itens
        {
            get { return _Itens; }
            set { _Itens = value; }
        }

        private List<IAnaliMetodo> _Analises;
        public List<IAnaliMetodo> Analises
        {
            get { return _Analises; }
            set { _Analises = value; }
        }

        public List<CriarAmostrasOBJ_Ponto> Pontos { get; set; }

        /// <summary>
        /// Stored as given; nothing here checks it against the number of entries in Pontos.
        /// </summary>
        private int _QtdeAmostras;
        public int QtdeAmostras
        {
            get { return _QtdeAmostras; }
            set { _QtdeAmostras = value; }
        }


        private DateTime _DataExecucao;
        public DateTime DataExecucao
        {
            get { return _DataExecucao; }
            set { _DataExecucao = value; }
        }



    }

    [NonPersistent]
    public class CriarAmostrasOBJ_Ponto
    {
        public CriarAmostrasOBJ_Ponto() { }
        /// <summary>
        /// The size attributes declare 20 characters, 60 characters and unlimited text for the
        /// three point fields.
        /// </summary>
        [Size(20)]
        public string IdentPonto { get; set; }
        [Size(60)]
        public string Complemento { get; set; }
        [Size(SizeAttribute.Unlimited)]
        public string Observacao { get; set; }
    }
}
