/*
 * Current-state record for a proposal. It links a Proposta, a contract Proposta and an
 * AnaliseCritica, and owns aggregated collections of files, planning events and service orders.
 * AnoProposta and NumProposta form a unique pair. AdicionaEvento adds an event, saves this object
 * and raises a change notification for Eventos.
 */
using TalnerenLib;
using DevExpress.ExpressApp;
using DevExpress.Xpo;
using DevExpress.Xpo.Metadata;
using DevExpress.Data.Filtering;
using System.ComponentModel;
using DevExpress.ExpressApp.SystemModule;
using DevExpress.Persistent.Base;
using DevExpress.Persistent.Validation;
using DevExpress.ExpressApp.Model;

namespace BeltaTia.Module
{
    [OptimisticLocking(false)]
    [DeferredDeletion(false)]
    [VisibleInReports()]
    public class PropostaAtual : XPCustomObject
    {
        

        public PropostaAtual(DevExpress.Xpo.Session session) : base(session) { }

        int _CodPropostaAtual;

        [Key(true)]
        [Browsable(false)]
        public int CodPropostaAtual
        {
            get { return _CodPropostaAtual; }
            set { SetPropertyValue<int>("CodPropostaAtual", ref _CodPropostaAtual, value); }
        }

        Proposta _CodProposta; 

        public Proposta CodProposta
        {
            get { return _CodProposta; }
            set { SetPropertyValue<Proposta>("CodProposta", ref _CodProposta, value); }
        }

        Proposta _CodPropostaContrato;

        public Proposta CodPropostaContrato
        {
            get { return _CodPropostaContrato; }
            set { SetPropertyValue<Proposta>("CodPropostaContrato", ref _CodPropostaContrato, value); }
        }

        AnaliseCritica _CodAnaliseCritica; 

        public AnaliseCritica CodAnaliseCritica
        {
            get { return _CodAnaliseCritica; }
            set { SetPropertyValue<AnaliseCritica>("CodAnaliseCritica", ref _CodAnaliseCritica, value); }
        }

        [Browsable(false)]
        [Indexed("NumProposta", Unique = true, Name = "IDX_PROPOSTAATUAL_ANO_NUMPROP")]
        public int AnoProposta
        {
            get { return _AnoProposta; }
            set { SetPropertyValue<int>("AnoProposta", ref _AnoProposta, value); }
        }
        int _AnoProposta;

        [Browsable(false)]
        public int NumProposta
        {
            get { return _NumProposta; }
            set { SetPropertyValue<int>("NumProposta", ref _NumProposta, value); }
        }
        int _NumProposta;

        /// <summary>
        /// Aggregated: the files are owned by this record and are deleted with it.
        /// </summary>
        [Association("PropostaArquivo-PropostaAtual"), Aggregated]
        public XPCollection<PropostaArquivo> Arquivos
        {
            get { return GetCollection<PropostaArquivo>("Arquivos"); }
        }

        /// <summary>
        /// Also aggregated, so events are deleted with this record.
        /// </summary>
        [Association("EventoPlanejamento-PropostaAtual"), Aggregated]
        public XPCollection<EventoPlanejamento> Eventos
        {
            get { return GetCollection<EventoPlanejamento>("Eventos"); }
        }

        protected override XPCollection<T> CreateCollection<T>(XPMemberInfo property)
        {


            return base.CreateCollection<T>(property);
        }

        public void AdicionaEvento(EventoPlanejamento evt)
        { 
            // Adding to the association collection sets the event's back-reference to this record.
            // Save and the Eventos notification follow, so bound views refresh.
            Eventos.Add(evt);
            Save();
            OnChanged("Eventos");
        }


        [Association("OrdensServico-PropostaAtual"), Aggregated]
        public XPCollection<OrdemServico> OrdensServico
        {
            // Also aggregated, so service orders are deleted with this record.
            get { return GetCollection<OrdemServico>("OrdensServico"); }
        }

        protected override void OnDeleting()
        {
            base.OnDeleting();
        }

    }
}
