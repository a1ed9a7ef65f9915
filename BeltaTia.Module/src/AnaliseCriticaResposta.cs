/*
 * Persists one answer within an AnaliseCritica: the question it answers, a Resposta enum value and
 * free-text notes. Rows appear in lists colored by answer, and RespostaText turns the stored enum
 * value into its display caption.
 */
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Utils;

namespace BeltaTia.Module
{
    /// <summary>
    /// Objects display the linked question's DescAnaliseCriticaPergunta. The two appearance rules
    /// paint every item of a row green when Resposta is Sim and coral when it is Nao; any other
    /// value keeps the default look.
    /// </summary>
    [DefaultProperty("CodAnaliseCriticaPergunta.DescAnaliseCriticaPergunta")]
    [Appearance("caVerdeSim", FontColor="Black", BackColor="LightGreen", Criteria="Resposta = 'Sim'",TargetItems = "*", Priority = 1)]
    [Appearance("caVermelhoNao", FontColor="Black", BackColor="LightCoral", Criteria="Resposta = 'Nao'",TargetItems = "*", Priority = 1)]
    public class AnaliseCriticaResposta : XPLiteObject
    {
        public AnaliseCriticaResposta(Session session) : base(session) {}
        
        private int _CodAnaliseCriticaResposta;
        /// <summary>
        /// Key(true) has the database generate this key, so code never assigns it and the value is
        /// known only after the object is saved.
        /// </summary>
        [Key(true)]
        [Browsable(false)]
        public int CodAnaliseCriticaResposta
        {
            get
            {
                return _CodAnaliseCriticaResposta;
            }
            set 
            {
                SetPropertyValue("CodAnaliseCriticaResposta", ref _CodAnaliseCriticaResposta, value);
            }
        }

        private AnaliseCritica _CodAnaliseCritica;
        /// <summary>
        /// One side of the AnaliseCriticaResposta-AnaliseCritica association, linking this answer
        /// to its parent analysis.
        /// </summary>
        [Association("AnaliseCriticaResposta-AnaliseCritica")]
        public AnaliseCritica CodAnaliseCritica
        {
            get
            {
                return _CodAnaliseCritica;
            }
            set
            {
                SetPropertyValue<AnaliseCritica>("CodAnaliseCritica", ref _CodAnaliseCritica, value); 
            }
        }

        private AnaliseCriticaPergunta _CodAnaliseCriticaPergunta;
        public AnaliseCriticaPergunta CodAnaliseCriticaPergunta
        {
            get
            {
                return _CodAnaliseCriticaPergunta;
            }
            set
            {
                SetPropertyValue<AnaliseCriticaPergunta>("CodAnaliseCriticaPergunta", ref _CodAnaliseCriticaPergunta, value); 
            }
        }

        private string _Observacao;
        [Size(SizeAttribute.Unlimited)]
        public string Observacao
        {
            get
            {
                return _Observacao;
            }
            set
            {
                SetPropertyValue<string>("Observacao", ref _Observacao, value); 
            }
        }

        private AnaliseCriticaTipoResposta _Resposta;
        public AnaliseCriticaTipoResposta Resposta
        {
            get
            {
                return _Resposta;
            }
            set
            {
                SetPropertyValue<AnaliseCriticaTipoResposta>("Resposta", ref _Resposta, value); 
            }
        }
        /// <summary>
        /// Being read-only, this property is not persisted by XPO. Each read builds an
        /// EnumDescriptor and returns the caption for the current Resposta, for example the
        /// localized caption of Nao instead of the raw enum name.
        /// </summary>
        public string RespostaText
        {
            get
            {
                EnumDescriptor ed = new EnumDescriptor(typeof(AnaliseCriticaTipoResposta));
                return ed.GetCaption(Resposta);
            }
        }

    }
}
