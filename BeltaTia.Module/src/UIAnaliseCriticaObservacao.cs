/*
 * A non-persistent holder for one free-text note, given through the constructor. Size(Unlimited)
 * lets XAF show the note as multi-line text of any length.
 */
using DevExpress.Xpo;
using DevExpress.Persistent.Base;

namespace BeltaTia.Module
{
    [NonPersistent]
    public class UIAnaliseCriticaObservacao
    {
        private string _ObservacaoLivre;
        [Size(SizeAttribute.Unlimited)]
        public string ObservacaoLivre
        {
            get { return _ObservacaoLivre;}
            set { _ObservacaoLivre = value;}
        }


        public UIAnaliseCriticaObservacao(string Obs)
        {
            ObservacaoLivre = Obs;
        }
    }
}
