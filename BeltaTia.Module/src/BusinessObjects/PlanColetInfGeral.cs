/*
 * Persists one collection-sheet record through XPO. The record holds a manually assigned decimal
 * key, a link to a PLANOFINALIDADE object, four pairs of a Constantes reference with a free-text
 * string, and one Constantes reference with no text. Every setter goes through SetPropertyValue,
 * so the owning Session learns of each change and saves the object with the rest of its unit of
 * work. As an XPLiteObject it has no optimistic-locking field, and deleting it removes it outright
 * rather than marking it deleted.
 */
using System.ComponentModel;
using DevExpress.Xpo;

namespace BeltaTia.Module.BusinessObjects
{
    /// <summary>
    /// General information of a collection sheet in the lab system; saving a proposal's sampling plan
    /// copies the plan into the sheets of its collected samples.
    /// </summary>
    public class PlanColetInfGeral : XPLiteObject
    {
        /// <summary>
        /// Objects are always created inside a Session, which tracks their changes and saves them.
        /// </summary>
        public PlanColetInfGeral(Session session) : base(session) { }

        private decimal _CODPLANCOLET;
        [Key, Browsable(false)]
        public decimal CODPLANCOLET
        {
            get { return _CODPLANCOLET; }
            // The name passed to SetPropertyValue must stay equal to the property name, because it
            // is the name reported in the change notification.
            set { SetPropertyValue("CODPLANCOLET", ref _CODPLANCOLET, value); }
        }

        private PLANOFINALIDADE _CODPLANOFINALI;
        public PLANOFINALIDADE CODPLANOFINALI
        {
            get { return _CODPLANOFINALI; }
            set { SetPropertyValue("CODPLANOFINALI", ref _CODPLANOFINALI, value); }
        }

        private Constantes _ConsAcessibilidade;
        public Constantes ConsAcessibilidade
        {
            get { return _ConsAcessibilidade; }
            set { SetPropertyValue("ConsAcessibilidade", ref _ConsAcessibilidade, value); }
        }

        private string _DescAcompanhamento;
        public string DescAcompanhamento
        {
            get { return _DescAcompanhamento; }
            set { SetPropertyValue("DescAcompanhamento", ref _DescAcompanhamento, value); }
        }

        private Constantes _ConsEspecificacao;
        public Constantes ConsEspecificacao
        {
            get { return _ConsEspecificacao; }
            set { SetPropertyValue("ConsEspecificacao", ref _ConsEspecificacao, value); }
        }

        private string _DescEspecificacao;
        public string DescEspecificacao
        {
            get { return _DescEspecificacao; }
            set { SetPropertyValue("DescEspecificacao", ref _DescEspecificacao, value); }
        }

        private Constantes _ConsTransAmostragem;
        public Constantes ConsTransAmostragem
        {
            get { return _ConsTransAmostragem; }
            set { SetPropertyValue("ConsTransAmostragem", ref _ConsTransAmostragem, value); }
        }

        private string _DescTransAmoOutros;
        public string DescTransAmoOutros
        {
            get { return _DescTransAmoOutros; }
            set { SetPropertyValue("DescTransAmoOutros", ref _DescTransAmoOutros, value); }
        }

        private Constantes _ConsCondicoes;
        public Constantes ConsCondicoes
        {
            get { return _ConsCondicoes; }
            set { SetPropertyValue("ConsCondicoes", ref _ConsCondicoes, value); }
        }

        private string _DescDificilAcesso;
        public string DescDificilAcesso
        {
            get { return _DescDificilAcesso; }
            set { SetPropertyValue("DescDificilAcesso", ref _DescDificilAcesso, value); }
        }

        private Constantes _ConsTransAteLocal;
        public Constantes ConsTransAteLocal
        {
            get { return _ConsTransAteLocal; }
            set { SetPropertyValue("ConsTransAteLocal", ref _ConsTransAteLocal, value); }
        }
    }
}
