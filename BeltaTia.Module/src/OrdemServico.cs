/*
 * Models a service order as a persistent object. The creation and execution times are set on
 * construction. On the first save it gets a year and a number from a sequence for that year, moves
 * an open contract to Andamento, and creates a planning event if none exists yet. Changing the
 * execution date moves the linked events to the new day. Read-only properties build the display
 * number, the spreadsheet label, the status and the unbilled quantity from the order's fields and
 * its ItensOBJ.
 */
using System;
using System.Linq;
using DevExpress.Xpo;
using DevExpress.Persistent.Base;
using DevExpress.Data.Filtering;
using System.ComponentModel;
using DevExpress.Xpo.Metadata;
using DevExpress.ExpressApp.DC;
using DevExpress.Persistent.Validation;
using DevExpress.Xpo.DB;
using DevExpress.XtraScheduler;
using DevExpress.XtraScheduler.Localization;
using DevExpress.ExpressApp.Xpo;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Actions;
using TalnerenLib;
using System.Data.Common;


namespace BeltaTia.Module {
    /// <summary>
    /// The Delete action is disabled while OsAmostras returns at least one sample, so an order with
    /// samples can't be deleted from the UI.
    /// </summary>
    [VisibleInReports(true)]
    [FiltroPeriodo("DhExecucao")]
    [DefaultProperty("NumeroOrdemServico")]
    [Appearance("caOSDeleteAppearance", AppearanceItemType = "Action",
                                        TargetItems = "Delete",
                                        Criteria = "OsAmostras.Count > 0",
                                        Enabled = false)]
    public class OrdemServico : XPLiteObject {
        #region XPPP

        public OrdemServico(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();

            // Both timestamps start at the same moment, and OnSaving takes the order's year from
            // DhCriacao. CodPlanilha starts null, so NumPlanilha shows its "no spreadsheet" text.
            DhCriacao = DateTime.Now;
            DhExecucao = DateTime.Now;
            CodPlanilha = null;
        }

        private int _CodOrdemServico; [Browsable(false)]
        [Key(true)]
        public int CodOrdemServico
        {
            get { return _CodOrdemServico; }
            set { SetPropertyValue("CodOrdemServico", ref _CodOrdemServico, value); }
        }

        private int _AnoOrdemServico;
        /// <summary>
        /// The unique index covers AnoOrdemServico together with NumOrdemServico, so a number may
        /// repeat across years but not within one year.
        /// </summary>
        [Indexed("NumOrdemServico", Unique = true, Name = "IDX_ORDEMSERVICO_ANO_NUMORDEM")]
        public int AnoOrdemServico
        {
            get { return _AnoOrdemServico; }
            set { SetPropertyValue("AnoOrdemServico", ref _AnoOrdemServico, value); }
        }
        

        private int _NumOrdemServico; 
        public int NumOrdemServico
        {
            get { return _NumOrdemServico; }
            set { SetPropertyValue("NumOrdemServico", ref _NumOrdemServico, value); }
        }

        
        public string NumeroOrdemServico
        {
            get { 
                // Both parts are zero until OnSaving numbers the order. Example: NumOrdemServico
                // 12 and AnoOrdemServico Y display as "12/Y".
                if (NumOrdemServico != 0 || AnoOrdemServico != 0)
                    return NumOrdemServico + "/" + AnoOrdemServico;

                return "Salve para gerar o número da OS";
            }
        }

        private PropostaAtual _CodPropostaAtual; 
        [Appearance("caOrdemServico_CodPropostaAtual")]
        [RuleRequiredField("RQ_OrdemServico_CodPropostaAtual", DefaultContexts.Save)]
        [Association("OrdensServico-PropostaAtual")]
        public PropostaAtual CodPropostaAtual
        {
            get { return _CodPropostaAtual; }
            set { 
                SetPropertyValue("CodPropostaAtual", ref _CodPropostaAtual, value);

                // The company is copied from the proposal's contract only while CodEmpresaSolicit
                // is still empty, so a company that is already set is kept when the proposal
                // changes.
                if (value != null && value.CodPropostaContrato != null && CodEmpresaSolicit == null)
                {
                    CodEmpresaSolicit = value.CodPropostaContrato.CodEmpresaSolicit;
                }
    
            
            }
        }

        private DateTime _DhCriacao; 
        public DateTime DhCriacao
        {
            get { return _DhCriacao; }
            set { SetPropertyValue("DhCriacao", ref _DhCriacao, value); }
        }

        private DateTime _DhExecucao; 
        public DateTime DhExecucao
        {
            get { return _DhExecucao; }
            set { SetPropertyValue("DhExecucao", ref _DhExecucao, value); }
        }

        /// <summary>
        /// Size(15) matches the 15-digit case that NumPlanilha formats.
        /// </summary>
        private decimal? _CodPlanilha; [Size(15)][Browsable(false)]
        public decimal? CodPlanilha
        {
            get { return _CodPlanilha; }
            set { SetPropertyValue("CodPlanilha", ref _CodPlanilha, value); }
        }

        public string NumPlanilha
        {
            get
            { 
                if (CodPlanilha == null)
                    return "Nenhuma planilha gerada";

                // Example: 123456789012345 passes the digits from index 7 on ("89012345") through
                // RemoverZerosEsquerda and puts the first four digits ("1234") after the slash. A
                // value of any other length is shown as its plain digits.
                if (CodPlanilha.Value.ToString().Length == 15)
	            {
                    return string.Format("{0}/{1}",CodPlanilha.Value.ToString().Substring(7).RemoverZerosEsquerda(),CodPlanilha.Value.ToString().Substring(0,4));
	            }

                return CodPlanilha.Value.ToString();
            }
        }

        private string _Observacao; [Size(SizeAttribute.Unlimited)]
        public string Observacao
        {
            get { return _Observacao; }
            set { SetPropertyValue("Observacao", ref _Observacao, value); }
        }

        private Empresa _CodEmpresaSolicit; 
        /// <summary>
        /// A company is offered only when it is the company requesting this order's proposal
        /// contract, that company's holding, a company with the same holding, or the holding of
        /// that company.
        /// </summary>
        [RuleRequiredField("RQ_OrdemServico_CodEmpresaSolicit", DefaultContexts.Save)]
        [DataSourceCriteria("[<PropostaAtual>][(CodPropostaAtual = '@This.CodPropostaAtual') and \r\n                                (CodPropostaContrato.CodEmpresaSolicit = ^.CodBusinessPessoa or \r\n                                 CodPropostaContrato.CodEmpresaSolicit = ^.Holding or\r\n                                 CodPropostaContrato.CodEmpresaSolicit.Holding = ^.Holding or \r\n                                 CodPropostaContrato.CodEmpresaSolicit.Holding = ^.CodBusinessPessoa)]")]
        public Empresa CodEmpresaSolicit
        {
            get { return _CodEmpresaSolicit; }
            set { SetPropertyValue("CodEmpresaSolicit", ref _CodEmpresaSolicit, value); }
        }
        #endregion 

        protected override void OnSaving()
        {
            base.OnSaving();

            // A zero number marks an order that has never been numbered, so this block runs once
            // per order, however many times it is saved.
            if (NumOrdemServico == 0)
            {
                AnoOrdemServico = DhCriacao.Year;
                // The sequence name includes the year, so each year draws from its own sequence.
                NumOrdemServico = UserFriendlyID.XpoSequencer.GetNextValue(this.Session.DataLayer, String.Format("ORDEMSERVICO_{0}", AnoOrdemServico));

                // Only a contract in Aberto moves to Andamento. Contracts in any other status are
                // left unchanged.
                if (CodPropostaAtual != null && CodPropostaAtual.CodPropostaContrato != null && CodPropostaAtual.CodPropostaContrato.StatusContrato == StatusContrato.Aberto)
                    CodPropostaAtual.CodPropostaContrato.StatusContrato = StatusContrato.Andamento;

               
                bool existeEvento = Session.FindObject<EventoPlanejamento>(new BinaryOperator("CodOrdemServico", this)) != null;
                if (!existeEvento)
                {
                    
                    // An event created in the same session but not yet saved may not be found by
                    // the lookup above. This loop counts it, so a second event isn't created.
                    foreach (var objeto in this.Session.GetObjectsToSave())
                        if (objeto is EventoPlanejamento && (objeto as EventoPlanejamento).CodOrdemServico == this)  
                        {
                            existeEvento = true;
                            break;
                        }
                }

                if (!existeEvento)
                {
                    // The new event is saved along with the order.
                    EventoPlanejamento ev = CriaPlanejamento();
                    ev.Save();
                }
            }
        }

        /// <summary>
        /// Aggregated makes the items part of the order, so they are saved and deleted together
        /// with it.
        /// </summary>
        [Association("OrdemServicoItemOBJ-OrdemServico"), Aggregated]
        public XPCollection<OrdemServicoItemOBJ> ItensOBJ
        {
            get { return GetCollection<OrdemServicoItemOBJ>("ItensOBJ"); }
        }

        [Association("EventoPlanejamento-OrdemServico"), Aggregated]
        public XPCollection<EventoPlanejamento> Eventos
        {
            get { return GetCollection<EventoPlanejamento>("Eventos"); }
        }


        [Browsable(true)]
        public XPCollection<Amostra> OsAmostras
        {
            get
            {
                // A new collection is built on each read. It holds samples whose
                // OrdemServicoAmostra entries point to this order's key.
                return new XPCollection<Amostra>(this.Session, CriteriaOperator.Parse(
                    "OrdemServicoAmostra[CodOrdemServico.CodOrdemServico = ?]"
                    , this.CodOrdemServico));
            }

        }

        [NonPersistent]
        public int QtdExecutadoNaoFaturado
        {
            get
            {
                // An invalidated object returns 0 instead of evaluating its items. Example: items
                // with Executado 5/Faturado 3 and Executado 2/Faturado 4 give 2 + 0 = 2, because
                // an item billed beyond what was executed adds 0, not a negative amount.
                if (!IsInvalidated)
                {
                    object Result = Evaluate("ItensOBJ.Sum(Iif(Executado > Faturado, Executado - Faturado, 0))");
                    if (Result != null)
                        return Convert.ToInt32(Result);
                    else
                        return 0;
                }
                else
                    return 0;
            }
        }

        private Usuario _ResponsavelOS; 
        /// <summary>
        /// Only users with status abbreviation 'A' and the ResponsavelOS flag set appear in the
        /// lookup.
        /// </summary>
        [DataSourceCriteria("ConsStatus.Abrev = 'A' and ResponsavelOS = True")]
        [RuleRequiredField("caOrdemServico_ResponsavelOS", DefaultContexts.Save)]
        public Usuario ResponsavelOS
        {
            get { return _ResponsavelOS; }
            set { SetPropertyValue("ResponsavelOS", ref _ResponsavelOS, value); }
        }

        private string _TextoRecorrencia; [Size(SizeAttribute.Unlimited)]
        public string TextoRecorrencia
        {
            get { return _TextoRecorrencia; }
            set { SetPropertyValue("TextoRecorrencia", ref _TextoRecorrencia, value); }
        }

        public void FixaTextoRecorrencia()
        {
            TextoRecorrencia = Recorrencia;
        }

        public string Recorrencia 
        { 
            get 
            {
                return TextoRecorrencia;
            }            
        }

        [NonPersistent]
        public Boolean todosFaturados
        {
            get
            {
                // The result is true only when at least one execution exists and every execution
                // is billed. An order with no executions gives false.
                bool result = false;
                
                foreach (OrdemServicoItemOBJ item in ItensOBJ)
                {
                    foreach (OsItemOBJExec osItemObj in item.OsItemOBJExecs)
                    {
                        if (!osItemObj.Faturado)
                            return false;
                        else
                            result = true;
                    }
                }

                return result;
            }
        }

        protected internal virtual SchedulerStringId GetAbbrYearsStringId(RecurrenceInfo r)
        {
            // A periodicity of 1 selects the "every year" string id. Any other periodicity selects
            // the Nth-month one.
            if (r.Periodicity == 1)
                return SchedulerStringId.RecurrenceControl_AbbrYearEvery;
            else
                return SchedulerStringId.RecurrenceControl_AbbrYearNthMonth;
        }


        protected override void OnSaved()
        {
            base.OnSaved();
        }

        public EventoPlanejamento CriaPlanejamento()
        {
            // The event is created in the order's session but not saved here. OnSaving saves it,
            // and so must any other caller.
            EventoPlanejamento _evento = new EventoPlanejamento(this.Session);
            _evento.CodPropostaAtual = CodPropostaAtual;

            _evento.StartOn = this.DhExecucao;
            // The event starts at DhExecucao and lasts one hour.
            _evento.EndOn = this.DhExecucao.AddHours(1);
            _evento.QtdeAmostras = 0;
            _evento.ResponsavelOS = ResponsavelOS;

            // Items are grouped by proposal item, quantities are averaged within each group, and
            // the averages are summed. Example: Qtd 4 and 6 in one group and 3 in another give 5 +
            // 3 = 8.
            double _medStatusQtdAmostrasOS = ItensOBJ
                  .GroupBy(i => i.NumItemOBJ.CodItemOBJContrato.CodItemProposta)
                  .Sum(qtdOS => qtdOS.Average(qtdItem => qtdItem.Qtd));

            // Convert.ToInt32 rounds halves to the even number, so 7.5 becomes 8 and 6.5 becomes
            // 6.
            _evento.QtdeAmostras = Convert.ToInt32(_medStatusQtdAmostrasOS);

            // Each order item adds its contract item to the list, duplicates included.
            _evento.Itens = ItensOBJ.Select(c => c.NumItemOBJ.CodItemOBJContrato).ToList<ItemOBJ>();
            _evento.CodOrdemServico = this;

            return _evento;

        }

        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);

            // When the execution date moves to a different day, each linked event starts at the
            // new date and time and keeps its original duration. Events already on that day are
            // left unchanged, and so are all of them while the order is loading.
            if (propertyName == "DhExecucao" && newValue is DateTime && !IsLoading)
            {
                // Events are found through the order's key, so each match is moved and then saved
                // one by one.
                XPCollection<EventoPlanejamento> xpc = new XPCollection<EventoPlanejamento>(Session, new BinaryOperator("CodOrdemServico", CodOrdemServico));

                if (xpc.Count > 0)
                {
                    foreach (EventoPlanejamento ev in xpc)
                    {
                        if (ev.StartOn.Date != Convert.ToDateTime(newValue).Date)
                        {
                            var durationTimespan = ev.EndOn.Subtract(ev.StartOn);
                            ev.StartOn = Convert.ToDateTime(newValue);
                            ev.EndOn = ev.StartOn.Add(durationTimespan);
                            ev.Save();

                        }
                    }
                }
            }
        }

        [NonPersistent]
        [VisibleInListView(false)]
        [VisibleInLookupListView(false)]
        [VisibleInDetailView(false)]
        public StatusOrdemServico Status
        {
            // Only items that are not generic count. Despite its name, qtdPendente counts items
            // whose status is Executada; qtdFaturada counts those whose status is Faturada.
            get
            {
                int qtdPendente = 0;
                int qtdFaturada = 0;
                int qtdTotal = 0;
                
                foreach (var item in ItensOBJ)
                {
                    if (item.NumItemOBJ.CodItemOBJ.AsItemOBJGenerico == null)
                    {
                        qtdTotal++;
                        if (item.Status == StatusOrdemServico.Executada)
                            qtdPendente++;

                        if (item.Status == StatusOrdemServico.Faturada)
                            qtdFaturada++;
                    }
                }


                // Worked example: 4 items with 2 executed and 0 billed gives Executando; 4
                // executed gives Executada, and so do 2 executed and 2 billed; 4 billed gives
                // Faturada.
                if (qtdPendente == 0 && qtdFaturada == 0)
                    return StatusOrdemServico.Pendente;

                // This test comes before the Executada test, so a fully billed order is Faturada.
                // With no countable items every counter is 0, and the first test returns Pendente.
                if (qtdFaturada == qtdTotal)
                    return StatusOrdemServico.Faturada;

                if (qtdPendente + qtdFaturada == qtdTotal)
                    return StatusOrdemServico.Executada;

                return StatusOrdemServico.Executando;
                
            }
        }
    }
}
