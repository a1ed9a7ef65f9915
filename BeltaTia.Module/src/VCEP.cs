/*
 * Maps postal-code rows for XPO, and is the type that BuscaCEP queries by CEP. Each row carries a
 * state, a locality, a neighborhood, a street type and name, and the CEP, keyed by a hidden
 * CodLogradouro integer. Setters go through SetPropertyValue so that changes raise notifications.
 * Descrição joins the parts into one line, and ToString returns it, so lookups and captions show
 * that line.
 */
using System.ComponentModel;
using DevExpress.Xpo;
using DevExpress.Data.Filtering;

namespace BeltaTia.Module
{
    /// <summary>
    /// With DeferredDeletion(false) a delete removes the row instead of marking it, and
    /// OptimisticLocking(false) drops the lock column, so the table needs only the mapped fields.
    /// </summary>
    [DeferredDeletion(false)]
    [OptimisticLocking(false)]
    public class VCEP : XPCustomObject
    {
        private int _CodLogradouro;
        [Browsable(false)]
        [Key]
        public int CodLogradouro
        {
            get { return _CodLogradouro; }
            set { SetPropertyValue<int>("CodLogradouro", ref _CodLogradouro, value); }
        }

        [Size(2)]
        private string _SiglaUF;
        public string SiglaUF
        {
            get { return _SiglaUF; }
            set { SetPropertyValue<string>("SIGLAUF", ref _SiglaUF, value); }
        }

        private string _UF;
        public string UF
        {
            get { return _UF; }
            set { SetPropertyValue<string>("UF", ref _UF, value); }
        }

        private string _Localidade;
        public string Localidade
        {
            get { return _Localidade; }
            set { SetPropertyValue<string>("LOCALIDADE", ref _Localidade, value); }
        }

        private string _Bairro;
        public string Bairro
        {
            get { return _Bairro; }
            set { SetPropertyValue<string>("BAIRRO", ref _Bairro, value); }
        }

        private string _TipoLogradouro;
        public string TipoLogradouro
        {
            get { return _TipoLogradouro; }
            set { SetPropertyValue<string>("TIPOLOGRADOURO", ref _TipoLogradouro, value); }
        }

        private string _AbrevTipoLogradouro;
        public string AbrevTipoLogradouro
        {
            get { return _AbrevTipoLogradouro; }
            set { SetPropertyValue<string>("ABREVTIPOLOGRADOURO", ref _AbrevTipoLogradouro, value); }
        }

        private string _Logradouro;
        public string Logradouro
        {
            get { return _Logradouro; }
            set { SetPropertyValue<string>("LOGRADOURO", ref _Logradouro, value); }
        }

        private string _CEP;
        public string CEP
        {
            get { return _CEP; }
            set { SetPropertyValue<string>("CEP", ref _CEP, value); }
        }

        public string Descrição
        {
            // String concatenation turns a null part into empty text, so a missing part leaves a
            // gap such as "T L /  / C / Z" instead of throwing.
            get { return TipoLogradouro + " " + Logradouro + " / " + Bairro + " / " + Localidade + " / " + CEP; }
        }

        public override string ToString()
        {
            return Descrição;
        }

        public VCEP(Session session) : base(session) { }
    }
}
