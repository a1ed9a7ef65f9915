/*
 * Lookup of points keyed by a caller-supplied decimal value, with DESCPONTOCLOB as display text.
 */
using DevExpress.Xpo;
using System.ComponentModel;

namespace BeltaTia.Module
{
    [DeferredDeletion(false)]
    [OptimisticLocking(false)]
    [DefaultProperty("DESCPONTOCLOB")]
    public class PontoClob : XPCustomObject
    {
        public PontoClob(Session session) : base(session) { }

        decimal _PONTO;

        [Browsable(false)]
        [Key]
        public decimal PONTO
        {
            get { return _PONTO; }
            set { SetPropertyValue("PONTO", ref _PONTO, value); }
        }

        string _DESCPONTOCLOB;

        public string DESCPONTOCLOB
        {
            get { return _DESCPONTOCLOB; }
            set { SetPropertyValue<string>("DESCPONTOCLOB", ref _DESCPONTOCLOB, value); }
        }
    }
}
