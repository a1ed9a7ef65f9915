using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;

namespace BeltaTia.Module
{
    /// <summary>
    /// State table, deleted physically and saved without optimistic locking.
    /// </summary>
    [DeferredDeletion(false)]
    [OptimisticLocking(false)]
    [DefaultProperty("Descricao")]
    public class Cep_UFs : XPCustomObject
    {
        public Cep_UFs(Session session) : base(session) { }

        int _CodUF;
        [Key(true)]
        [Browsable(false)]
        public int CodUF
        {
            get { return _CodUF; }
            set { SetPropertyValue<int>("CodUF", ref _CodUF, value); }
        }

        string _Descricao;
        public string Descricao
        {
            get { return _Descricao; }
            set { SetPropertyValue<string>("Descricao", ref _Descricao, value); }
        }

        /// <summary>
        /// Short code of the state, stored as free text with no length or format check.
        /// </summary>
        private string _Sigla;
        public string Sigla
        {
            get { return _Sigla; }
            set { SetPropertyValue<string>("Sigla", ref _Sigla, value); }
        }
    }
}
