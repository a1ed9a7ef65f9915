using DevExpress.Xpo;
using System.ComponentModel;

namespace BeltaTia.Module {
    [OptimisticLocking(false), DeferredDeletion(false)]
    public class TitLogra : XPCustomObject
    {
        int codTitLogra;
        string descTitLogra;
        string abrevTitLogra;
        public TitLogra(Session session) : base(session) { }

        [Key(true), SelectMax(), System.ComponentModel.Browsable(false)]
        public int CodTitLogra //Chave primária
        {
            get { return codTitLogra; }
            set { SetPropertyValue("CodTitLogra", ref codTitLogra, value); }
        }

        [Size(30)]
        public string DescTitLogra
        {
            get { return descTitLogra; }
            set { SetPropertyValue("DescTitLogra", ref descTitLogra, value); }
        }

        [Size(30)]
        public string AbrevTitLogra
        {
            get { return abrevTitLogra; }
            set { SetPropertyValue("AbrevTitLogra", ref abrevTitLogra, value); }
        }

		/// <summary>
		/// Hidden and not stored. It is rebuilt from DescTitLogra on each read, so a null
		/// description yields "Título de Logradouro()".
		/// </summary>
		[Browsable(false)]
		[NonPersistent]
        public string Identificacao
        {
            get
            {
                return "Título de Logradouro(" + this.DescTitLogra + ")";
            }
        }
    }
	
}
