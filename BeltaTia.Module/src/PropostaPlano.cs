/*
 * Persistent sampling-plan record keyed by its Proposta. It holds five Constantes choices, each
 * limited to one GruConsts group, and four of them have a matching free-text field. Choosing a
 * value whose Abrev differs from the one that needs text clears that text. ImmediatePostData on
 * those choices makes the editor post the change at once. Every field is disabled once the
 * proposal's VersaoStatus is 'Finalizada'. After each save, AtualizaPlano collects the plan codes
 * of the proposal's samples whose STATUSAMO is "C". It then copies the proposal's plan values onto
 * each matching PlanColetInfGeral sheet.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using BeltaTia.Module.BusinessObjects;
using System.Xml.Serialization;

namespace BeltaTia.Module
{
    [DeferredDeletion(false)]
    [OptimisticLocking(false)]
    [Appearance("appearPropostaPlano_ReadOnly", TargetItems = "New, Delete, Edit, SwitchToEditMode", AppearanceItemType="Action", Visibility=ViewItemVisibility.Hide)]

    public class PropostaPlano : XPCustomObject
    {
        public PropostaPlano(Session session) : base(session) { }

        private Proposta _CodProposta;
        /// <summary>
        /// Key(false) means the key is not generated, so the referenced Proposta is the primary
        /// key. That allows at most one plan per proposal, and CodProposta must be set before
        /// saving.
        /// </summary>
        [Key(false)]
        public Proposta CodProposta
        {
            get { return _CodProposta; }
            set { SetPropertyValue<Proposta>("CodProposta", ref _CodProposta, value); }
        }

        private Constantes _ConsAcessibilidade;
        /// <summary>
        /// The lookup offers only Constantes whose GruConsts is 121.
        /// </summary>
        [DataSourceCriteria("GruConsts = 121")]
        [ImmediatePostData()]
        [Appearance("appearPropostaPlano-ConsAcessibilidade-Enabled", Enabled = false, Criteria = "CodProposta.VersaoStatus='Finalizada'")]
        public Constantes ConsAcessibilidade
        {
            get { return _ConsAcessibilidade; }
            set
            {
                SetPropertyValue<Constantes>("ConsAcessibilidade", ref _ConsAcessibilidade, value);
                // Any choice other than "ACOM" empties DescAcompanhamento. Setting the choice to
                // null leaves the text unchanged.
                if (_ConsAcessibilidade != null && _ConsAcessibilidade.Abrev != "ACOM")
                {
                    this.DescAcompanhamento = string.Empty;
                }
            }
        }

        private string _DescAcompanhamento;
        [Appearance("appearPropostaPlano-DescAcompanhamento-Visiblie", Visibility = ViewItemVisibility.Show, Criteria = "ConsAcessibilidade.Abrev<>'ACOM'")]
        [Appearance("appearPropostaPlano-DescAcompanhamento-Enabled", Enabled = false, Criteria="CodProposta.VersaoStatus='Finalizada'")]
        [Size(50)]
        public String DescAcompanhamento
        {
            get { return _DescAcompanhamento; }
            set { SetPropertyValue<String>("DescAcompanhamento", ref _DescAcompanhamento, value); }
        }


        private Constantes _ConsEspecificacao;
        /// <summary>
        /// The lookup offers only Constantes whose GruConsts is 0.
        /// </summary>
        [DataSourceCriteria("GruConsts = 0")]
        [ImmediatePostData()]
        [Appearance("appearPropostaPlano-ConsEspecificacao-Enabled", Enabled = false, Criteria = "CodProposta.VersaoStatus='Finalizada'")]
        public Constantes ConsEspecificacao
        {
            get { return _ConsEspecificacao; }
            set
            {
                SetPropertyValue<Constantes>("ConsEspecificacao", ref _ConsEspecificacao, value);
                // Any choice other than "S" empties DescEspecificacao. A null choice keeps the
                // text.
                if (_ConsEspecificacao != null && _ConsEspecificacao.Abrev != "S")
                {
                    this.DescEspecificacao = string.Empty;
                }
            }
        }

        private string _DescEspecificacao;
        [Appearance("appearPropostaPlano-DescEspecificacao-Visiblie", Visibility = ViewItemVisibility.Show, Criteria = "ConsEspecificacao.Abrev<>'S'")]
        [Appearance("appearPropostaPlano-DescEspecificacao-Enabled", Enabled = false, Criteria = "CodProposta.VersaoStatus='Finalizada'")]
        [Size(50)]
        public String DescEspecificacao
        {
            get { return _DescEspecificacao; }
            set { SetPropertyValue<String>("DescEspecificacao", ref _DescEspecificacao, value); }
        }

        private Constantes _ConsTransAmostragem;
        /// <summary>
        /// The lookup offers only Constantes whose GruConsts is 122.
        /// </summary>
        [DataSourceCriteria("GruConsts = 122")]
        [ImmediatePostData()]
        [Appearance("appearPropostaPlano-ConsTransAmostragem-Enabled", Enabled = false, Criteria = "CodProposta.VersaoStatus='Finalizada'")]
        public Constantes ConsTransAmostragem
        {
            get { return _ConsTransAmostragem; }
            set
            {
                SetPropertyValue<Constantes>("ConsTransAmostragem", ref _ConsTransAmostragem, value);
                // Any choice other than "OUTR" empties DescTransAmoOutros. A null choice keeps the
                // text.
                if (_ConsTransAmostragem != null && _ConsTransAmostragem.Abrev != "OUTR")
                {
                    this.DescTransAmoOutros = string.Empty;
                }
            }
        }

        private string _DescTransAmoOutros;
        [Appearance("appearPropostaPlano-DescTransAmoOutros-Visiblie", Visibility = ViewItemVisibility.Show, Criteria = "ConsTransAmostragem.Abrev<>'OUTR'")]
        [Appearance("appearPropostaPlano-DescTransAmoOutros-Enabled", Enabled = false, Criteria = "CodProposta.VersaoStatus='Finalizada'")]
        [Size(50)]
        public String DescTransAmoOutros
        {
            get { return _DescTransAmoOutros; }
            set { SetPropertyValue<String>("DescTransAmoOutros", ref _DescTransAmoOutros, value); }
        }

        private Constantes _ConsCondicoes;
        /// <summary>
        /// The lookup offers only Constantes whose GruConsts is 124.
        /// </summary>
        [DataSourceCriteria("GruConsts = 124")]
        [ImmediatePostData()]
        [Appearance("appearPropostaPlano-ConsCondicoes-Enabled", Enabled = false, Criteria = "CodProposta.VersaoStatus='Finalizada'")]
        public Constantes ConsCondicoes
        {
            get { return _ConsCondicoes; }
            set
            {
                SetPropertyValue<Constantes>("ConsCondicoes", ref _ConsCondicoes, value);
                // Any choice other than "DIFI" empties DescDificilAcesso. A null choice keeps the
                // text.
                if (_ConsCondicoes != null && _ConsCondicoes.Abrev != "DIFI")
                {
                    this.DescDificilAcesso = string.Empty;
                }
            }
        }

        private string _DescDificilAcesso;
        [Size(100)]
        [Appearance("appearPropostaPlano-DescDificilAcesso-Enabled", Enabled = false, Criteria = "CodProposta.VersaoStatus='Finalizada'")]
        [Appearance("appearPropostaPlano-DescDificilAcesso-Visiblie", Visibility = ViewItemVisibility.Show, Criteria = "ConsCondicoes.Abrev<>'DIFI'")]
        public String DescDificilAcesso
        {
            get { return _DescDificilAcesso; }
            set { SetPropertyValue<String>("DescDificilAcesso", ref _DescDificilAcesso, value); }
        }

        private Constantes _ConsTransAteLocal;
        /// <summary>
        /// This choice is limited to GruConsts 123. It has no linked text field and no
        /// ImmediatePostData, so its setter clears nothing.
        /// </summary>
        [DataSourceCriteria("GruConsts = 123")]
        [Appearance("appearPropostaPlano-ConsTransAteLocal-Enabled", Enabled = false, Criteria = "CodProposta.VersaoStatus='Finalizada'")]
        public Constantes ConsTransAteLocal
        {
            get { return _ConsTransAteLocal; }
            set { SetPropertyValue<Constantes>("ConsTransAteLocal", ref _ConsTransAteLocal, value); }
        }


        /// <summary>
        /// Método que atualiza as planilhas dependentes com as informações do plano de amostragem a cada save do 
        /// objeto PropostaPlano
        /// </summary>
        protected override void OnSaved()
        {
            // The base save handling runs first, then the dependent sheets are updated in this
            // object's session.
            base.OnSaved();
            AtualizaPlano();
        }

        internal void AtualizaPlano()
        {
            // The list keeps each plan code once, so a sheet shared by several samples is looked
            // up and updated only once.
            List<decimal> codPlanos = new List<decimal>();
            // CodProposta must be set here. The finally block disposes the collection even if
            // reading a sample throws.
            XPCollection<Amostra> Amostras = CodProposta.Amostras;

            try
            {
                foreach (Amostra amostra in Amostras)
                {
                    // Only samples whose STATUSAMO equals "C" add their CODPLANCOLET. For example,
                    // three such samples with codes 5, 5 and 8 yield the list [5, 8].
                    if (amostra.STATUSAMO == "C")
                    {
                        if (!codPlanos.Contains(amostra.CODPLANCOLET))
                            codPlanos.Add(amostra.CODPLANCOLET);
                    }
                }
            }
            finally
            {
                Amostras.Dispose();
            }

            foreach (decimal codPlanoColet in codPlanos)
            {
                // Finds the sheet by plan code in this object's session. A code with no matching
                // sheet is skipped.
                PlanColetInfGeral planilha = (PlanColetInfGeral)base.Session.FindObject(typeof(PlanColetInfGeral), CriteriaOperator.Parse("CODPLANCOLET = ?", codPlanoColet));
                if (planilha != null)
                {
                    AtualizaInfoPlanoPlanilha(planilha);
                }
            }
        }

        public void AtualizaInfoPlanoPlanilha(PlanColetInfGeral InfPlanoPlanilha)
        {
            // Values are read through CodProposta.Plano rather than this instance, so that
            // reference must be non-null. FinalidadeProcesso also comes from the proposal itself.
            InfPlanoPlanilha.CODPLANOFINALI = this.CodProposta.FinalidadeProcesso;
            InfPlanoPlanilha.ConsAcessibilidade = this.CodProposta.Plano.ConsAcessibilidade;
            InfPlanoPlanilha.DescAcompanhamento = this.CodProposta.Plano.DescAcompanhamento;
            InfPlanoPlanilha.ConsEspecificacao = this.CodProposta.Plano.ConsEspecificacao;
            InfPlanoPlanilha.DescEspecificacao = this.CodProposta.Plano.DescEspecificacao;
            InfPlanoPlanilha.ConsTransAmostragem = this.CodProposta.Plano.ConsTransAmostragem;
            InfPlanoPlanilha.DescTransAmoOutros = this.CodProposta.Plano.DescTransAmoOutros;
            InfPlanoPlanilha.ConsCondicoes = this.CodProposta.Plano.ConsCondicoes;
            InfPlanoPlanilha.DescDificilAcesso = this.CodProposta.Plano.DescDificilAcesso;
            InfPlanoPlanilha.ConsTransAteLocal = this.CodProposta.Plano.ConsTransAteLocal;
            InfPlanoPlanilha.Save();
        }

        /// <summary>
        /// True when at least one of the five choices is set. Text fields are ignored, so a plan
        /// that holds only text counts as not filled.
        /// </summary>
        public bool Preenchido
        {
            get
            {
                return ( (_ConsAcessibilidade != null) || (_ConsCondicoes != null) || (_ConsEspecificacao != null) || (_ConsTransAmostragem != null) ||
                        (_ConsTransAteLocal != null) );
            }
        }
    }
}
