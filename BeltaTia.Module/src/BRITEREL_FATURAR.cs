/*
 * Maps one persistent XPO record per OrdemServico, keyed directly by that reference. Each record
 * carries execution and billing-forecast dates, proposal and service-order year/number pairs,
 * person identifiers and names, and three decimal amounts. Every property uses the same pattern:
 * the getter reads a private field, and the setter writes it through SetPropertyValue so XPO
 * tracks the change and raises a property-change notification. No property computes or checks
 * anything, so the values are whatever the database row or the caller supplies.
 */
using System;
using DevExpress.Xpo.DB;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;

namespace BeltaTia.Module
{
    [DefaultClassOptions]
    [CreatableItem(false)]
    public class BRITEREL_FATURAR : XPLiteObject
    {
        public BRITEREL_FATURAR(Session session)
            : base(session)
        {
        }

        private OrdemServico _CODORDEMSERVICO;
        /// <summary>
        /// Key(false) means the key is not generated: the OrdemServico reference must be assigned
        /// before the first save, and two rows cannot share the same service order.
        /// </summary>
        [Key(false)]
        public OrdemServico CODORDEMSERVICO
        {
            get { return _CODORDEMSERVICO; }
            set { SetPropertyValue<OrdemServico>("CODORDEMSERVICO", ref _CODORDEMSERVICO, value); }
        }

        private DateTime _DHEXECUCAO;
        public DateTime DHEXECUCAO
        {
            get { return _DHEXECUCAO; }
            set { SetPropertyValue("DHEXECUCAO", ref _DHEXECUCAO, value); }
        }

        private DateTime _PREVFATURAMENTO;
        public DateTime PREVFATURAMENTO
        {
            get { return _PREVFATURAMENTO; }
            set { SetPropertyValue("PREVFATURAMENTO", ref _PREVFATURAMENTO, value); }
        }

        /// <summary>
        /// The proposal is held both as this object reference and as the separate integers
        /// ANOPROPOSTA and NUMPROPOSTA, and nothing in this class keeps them consistent.
        /// </summary>
        private Proposta _CODPROPOSTACONTRATO;
        public Proposta CODPROPOSTACONTRATO
        {
            get { return _CODPROPOSTACONTRATO; }
            set { SetPropertyValue<Proposta>("CODPROPOSTACONTRATO", ref _CODPROPOSTACONTRATO, value); }
        }

        private int _ANOPROPOSTA;
        public int ANOPROPOSTA
        {
            get { return _ANOPROPOSTA; }
            set { SetPropertyValue("ANOPROPOSTA", ref _ANOPROPOSTA, value); }
        }

        private int _NUMPROPOSTA;
        public int NUMPROPOSTA
        {
            get { return _NUMPROPOSTA; }
            set { SetPropertyValue("NUMPROPOSTA", ref _NUMPROPOSTA, value); }
        }

        private int _ANOORDEMSERVICO;
        public int ANOORDEMSERVICO
        {
            get { return _ANOORDEMSERVICO; }
            set { SetPropertyValue("ANOORDEMSERVICO", ref _ANOORDEMSERVICO, value); }
        }

        private int _NUMORDEMSERVICO;
        public int NUMORDEMSERVICO
        {
            get { return _NUMORDEMSERVICO; }
            set { SetPropertyValue("NUMORDEMSERVICO", ref _NUMORDEMSERVICO, value); }
        }

        private int _CODBUSINESSPESSOA;
        public int CODBUSINESSPESSOA
        {
            get { return _CODBUSINESSPESSOA; }
            set { SetPropertyValue("CODBUSINESSPESSOA", ref _CODBUSINESSPESSOA, value); }
        }

        private int _TPOPESSOA;
        public int TPOPESSOA
        {
            get { return _TPOPESSOA; }
            set { SetPropertyValue("TPOPESSOA", ref _TPOPESSOA, value); }
        }
        
        private int _CodPropostaAtual;
        public int CodPropostaAtual
        {
            get { return _CodPropostaAtual; }
            set { SetPropertyValue("CodPropostaAtual", ref _CodPropostaAtual, value); }
        }

        /// <summary>
        /// The three decimals are stored as given, and no property derives EXEC_TOTAL from
        /// PRECOFINAL or EXECUTADO.
        /// </summary>
        private decimal _PRECOFINAL;
        public decimal PRECOFINAL
        {
            get { return _PRECOFINAL; }
            set { SetPropertyValue("PRECOFINAL", ref _PRECOFINAL, value); }
        }

        private decimal _EXECUTADO;
        public decimal EXECUTADO
        {
            get { return _EXECUTADO; }
            set { SetPropertyValue("EXECUTADO", ref _EXECUTADO, value); }
        }

        private decimal _EXEC_TOTAL;
        public decimal EXEC_TOTAL
        {
            get { return _EXEC_TOTAL; }
            set { SetPropertyValue("EXEC_TOTAL", ref _EXEC_TOTAL, value); }
        }

        private string _CNPJ_CPF;
        public string CNPJ_CPF
        {
            get { return _CNPJ_CPF; }
            set { SetPropertyValue<string>("CNPJ_CPF", ref _CNPJ_CPF, value); }
        }

        private string _FANTASIA;
        public string FANTASIA
        {
            get { return _FANTASIA; }
            set { SetPropertyValue<string>("FANTASIA", ref _FANTASIA, value); }
        }

        private string _NOME;
        public string NOME
        {
            get { return _NOME; }
            set { SetPropertyValue<string>("NOME", ref _NOME, value); }
        }
    }
}
