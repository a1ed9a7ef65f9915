using System.ComponentModel;
using DevExpress.Xpo;

namespace BeltaTia.Module
{
    /// <summary>
    /// Group of proposal items: items sharing a group are summed and listed together in the proposal printout.
    /// </summary>
    [DefaultProperty("Descgrupoitemproposta")]
    [OptimisticLocking(false), DeferredDeletion(false)]
    public class Grupoitemproposta : XPCustomObject
    {
        public Grupoitemproposta(Session session) : base(session) { }

        private int _Codgrupoitemproposta;
        [Key(true), Browsable(false)]
        public int Codgrupoitemproposta
        {
            get { return _Codgrupoitemproposta; }
            set { SetPropertyValue("Codgrupoitemproposta", ref _Codgrupoitemproposta, value); }
        }

        private string _Descgrupoitemproposta;
        public string Descgrupoitemproposta
        {
            get { return _Descgrupoitemproposta; }
            set { SetPropertyValue("Descgrupoitemproposta", ref _Descgrupoitemproposta, value); }
        }
    }
}
