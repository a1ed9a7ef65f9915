/*
 * Persists a scheduler event for planned work, built on the XAF Event class. It links the event to
 * a current proposal, an optional service order and a companion EventoPlanejamentoOBJ that holds
 * items, analyses, sample count and the responsible user. Most non-persistent properties read
 * through to that companion or to the service order, and the service order takes priority once
 * linked. Subject, Description and Label derive display text and a status number from these links;
 * Description is cached until ResponsavelOS is set. OnChanged keeps start and end ordered, pushes
 * the start to the service order, and stores a Portuguese recurrence text on a newly linked order.
 */
using System;
using System.Collections.Generic;
using System.Text;
using DevExpress.Xpo;
using DevExpress.ExpressApp;
using DevExpress.Data.Filtering;
using DevExpress.Persistent.Base;
using DevExpress.Xpo.Metadata;
using DevExpress.Persistent.Validation;
using DevExpress.Persistent.BaseImpl;
using DevExpress.ExpressApp.ConditionalAppearance;
using DevExpress.ExpressApp.Editors;
using System.ComponentModel;

namespace BeltaTia.Module
{
    /// <summary>
    /// The SimpleEditors layout item is shown when Conflitos has entries, and
    /// SimpleEditors_Conflitos when Conflitos is null or empty. Delete is disabled once a service
    /// order is linked.
    /// </summary>
    [OptimisticLocking(false)]
    [Appearance("caSimpleEditors", AppearanceItemType = "LayoutItem", TargetItems = "SimpleEditors",
        Visibility = ViewItemVisibility.Show, Criteria = "Conflitos.Count > 0")]
    [Appearance("caSimpleEditors_Conflitos", AppearanceItemType = "LayoutItem", TargetItems = "SimpleEditors_Conflitos",
        Visibility = ViewItemVisibility.Show, Criteria = "IsNull(Conflitos) or (Conflitos.Count=0)")]
    [Appearance("caEventoPlanejamentoDelete", AppearanceItemType = "Action", TargetItems = "Delete", Enabled = false, Criteria = "not IsNull(CodOrdemServico)")]
    public class EventoPlanejamento : Event
    {
        Guid _CodEventoPlanejamento;
        [PersistentAlias("oid")]
        public Guid CodEventoPlanejamento
        {
            // The getter evaluates the oid alias, not the backing field written by the setter.
            get { return (Guid)EvaluateAlias("CodEventoPlanejamento"); }
            set { SetPropertyValue<Guid>("CodEventoPlanejamento", ref _CodEventoPlanejamento, value); }
        }


        PropostaAtual fCodPropostaAtual;
        [Appearance("caRecurrenceInfoXml", Criteria = "Type=3", Visibility = ViewItemVisibility.Show)]
        [Association("EventoPlanejamento-PropostaAtual")]
        public PropostaAtual CodPropostaAtual
        {
            get { return fCodPropostaAtual; }
            set { SetPropertyValue<PropostaAtual>("CodPropostaAtual", ref fCodPropostaAtual, value); }
        }

        EventoPlanejamentoOBJ _CodEventoPlanejamentoOBJ;
        /// <summary>
        /// Lazily creates a companion in the same session the first time it is read outside
        /// loading, so merely reading it on a new event creates that object. While loading, it can
        /// return null.
        /// </summary>
        public EventoPlanejamentoOBJ CodEventoPlanejamentoOBJ
        {
            get
            {
                if (_CodEventoPlanejamentoOBJ == null && !IsLoading)
                {
                    _CodEventoPlanejamentoOBJ = new EventoPlanejamentoOBJ(Session);
                }
                return _CodEventoPlanejamentoOBJ;
            }
            set
            {
                SetPropertyValue<EventoPlanejamentoOBJ>("CodEventoPlanejamentoOBJ", ref _CodEventoPlanejamentoOBJ, value);
            }
        }

        /// <summary>
        /// The New action is disabled for this property by an always-true criterion, and a value is
        /// required before saving.
        /// </summary>
        [Appearance("caEventoPlanejamento_ResponsavelOS", AppearanceItemType.Action, "true=true", TargetItems = "New", Enabled = false)]
        [RuleRequiredField("rqResponsavelOS", DefaultContexts.Save)]
        [NonPersistent]
        public Usuario ResponsavelOS
        {
            // Reads prefer the linked service order's responsible and fall back to the
            // companion's.
            get
            {
                Usuario result = null;
                if (CodOrdemServico != null)
                {
                    result = CodOrdemServico.ResponsavelOS;
                }
                else if (CodEventoPlanejamentoOBJ != null)
                {
                    result = CodEventoPlanejamentoOBJ.ResponsavelOS;
                }
                return result;
            }
            // Writes go to both the companion and the service order when each is present. They
            // then clear the cached Description so it is rebuilt with the new name.
            set
            {
                if (CodEventoPlanejamentoOBJ != null)
                {
                    CodEventoPlanejamentoOBJ.ResponsavelOS = value;
                }
                if (CodOrdemServico != null)
                {
                    CodOrdemServico.ResponsavelOS = value;
                }
                if (!IsLoading)
                {
                    _Description = null;
                    OnChanged("Description");
                }
            }
        }

        [NonPersistent]
        public Proposta CodProposta
        {
            // Derived from the current proposal's contract proposal; the setter discards any
            // value.
            get
            {
                if (CodPropostaAtual == null)
                    return null;
                return CodPropostaAtual.CodPropostaContrato;
            }
            set
            {
            }
        }

        [NonPersistent]
        [Browsable(false)]
        public List<ItemOBJ> Itens
        {
            // Maps each current item to its contract item. The list is a fresh copy, so changing
            // it does not change the companion.
            get
            {
                List<ItemOBJ> itens = new List<ItemOBJ>();
                XPCollection<ItemOBJAtual> itensEventoPlan = CodEventoPlanejamentoOBJ.ItensOBJ;
                if (itensEventoPlan != null)
                {
                    foreach (ItemOBJAtual itemAtual in itensEventoPlan)
                    {
                        itens.Add(itemAtual.CodItemOBJContrato);
                    }
                }
                return itens;
            }
            // Deletes the existing current items from the session, then adds each value's
            // NumItemOBJ to the same collection and raises a change for ItensOBJ.
            set
            {
                XPCollection<ItemOBJAtual> itensEventoPlan = CodEventoPlanejamentoOBJ.ItensOBJ;
                if (itensEventoPlan != null)
                {
                    this.Session.Delete(itensEventoPlan);
                    foreach (ItemOBJ item in value)
                    {
                        itensEventoPlan.Add(item.NumItemOBJ);
                    }
                    OnChanged("ItensOBJ");
                }
            }
        }

        [NonPersistent]
        [Browsable(false)]
        public List<IAnaliMetodo> Analises
        {
            // Copies the companion's EventoAnalises into a new list, or returns an empty list when
            // there is no companion.
            get
            {
                List<IAnaliMetodo> analises = new List<IAnaliMetodo>();
                if (this.EventoAnalises != null)
                {
                    foreach (IAnaliMetodo analiMetodo in this.EventoAnalises)
                    {
                        analises.Add(analiMetodo);
                    }
                }
                return analises;
            }
            // Deletes the existing entries and wraps each given analysis in a new
            // EventoAnaliMetodo. A null value only clears, and without a companion nothing happens
            // at all.
            set
            {
                if (this.EventoAnalises != null)
                {
                    this.Session.Delete(this.EventoAnalises);
                    if (value != null)
                    {
                        foreach (IAnaliMetodo analiMetodo in value)
                        {
                            EventoAnalises.Add(new EventoAnaliMetodo(Session, analiMetodo));
                        }
                    }
                    OnChanged("EventoAnalises");
                }
            }
        }

        OrdemServico fCodOrdemServico;
        [Association("EventoPlanejamento-OrdemServico")]
        public OrdemServico CodOrdemServico
        {
            get { return fCodOrdemServico; }
            set { SetPropertyValue<OrdemServico>("CodOrdemServico", ref fCodOrdemServico, value); }
        }

        /// <summary>
        /// Read-only pass-through to the companion's aggregated collection, or null when there is
        /// no companion.
        /// </summary>
        public XPCollection<EventoAnaliMetodo> EventoAnalises
        {
            get
            {
                if (CodEventoPlanejamentoOBJ != null)
                {
                    return CodEventoPlanejamentoOBJ.EventoAnalises;
                }
                return null;
            }
        }

        [Appearance("caQtdeAmostras", "not IsNull(CodOrdemServico)", Visibility = ViewItemVisibility.Show)]
        [NonPersistent]
        public int QtdeAmostras
        {
            // Read and written through the companion. Without one, reads give 0 and writes are
            // dropped.
            get
            {
                if (CodEventoPlanejamentoOBJ != null)
                    return CodEventoPlanejamentoOBJ.QtdeAmostras;
                return 0;
            }
            set
            {
                if (CodEventoPlanejamentoOBJ != null)
                {
                    CodEventoPlanejamentoOBJ.QtdeAmostras = value;
                }
            }
        }

        public int Label
        {
            set
            {
            }
            // Without the Unilims integration, returns 1 with a service order and 0 without. With
            // it, a completed collection gives 5 first. Otherwise, with a service order,
            // StatusPlan C, L and A give 2, 3 and 4, and any other value gives 1; without a
            // service order the result is 0. Example: integration on, ColetaEfetuada false, order
            // linked and StatusPlan "L" give 3.
            get
            {
                if (!Beltatia.IntegracaoUnilims)
                {
                    if (this.CodOrdemServico != null)
                    {
                        return 1;
                    }
                    return 0;
                }

                if (this.ColetaEfetuada)
                    return 5;

                if (this.CodOrdemServico != null)
                {
                    switch (this.StatusPlan)
                    {
                        case "C":
                            return 2;
                        case "L":
                            return 3;
                        case "A":
                            return 4;
                    }
                    return 1;
                }
                return 0;
            }
        }

        [Browsable(false)]
        public String Assunto
        {
            get
            {
                return Subject;
            }
        }

        public String Subject
        {
            set
            {
            }
            // Joins the requesting company's Identificacao and the responsible's Nome with " - ".
            // Missing parts become empty, so with neither the result is " - ".
            get
            {
                String identEmpresa = (this.CodProposta != null && this.CodProposta.CodEmpresaSolicit != null ? this.CodProposta.CodEmpresaSolicit.Identificacao : "");
                String nomeResponsavel = (this.ResponsavelOS != null ? this.ResponsavelOS.Nome : "");
                return identEmpresa + " - " + nomeResponsavel;
            }
        }

        [Browsable(false)]
        public String Descricao
        {
            get
            {
                return Description;
            }
        }

        [Browsable(false)]
        public String VerEvento
        {
            get
            {
                return "Visualizar";
            }
        }

        /// <summary>
        /// Cache for Description, where null means rebuild on the next read. Only the ResponsavelOS
        /// setter resets it.
        /// </summary>
        string _Description;
        public String Description
        {
            set
            {
            }
            get
            {
                // The companion's items are read before the cache check, so the companion is
                // created here if needed.
                XPCollection<ItemOBJAtual> itensAtual = CodEventoPlanejamentoOBJ.ItensOBJ;
                if (_Description == null)
                {
                    StringBuilder stringFinal = new StringBuilder();
                    string stringRazaoSocial = (CodProposta != null && CodProposta.CodEmpresaSolicit != null ? CodProposta.CodEmpresaSolicit.DescBusinessPessoa : "");

                    // Without a service order, the text lists the companion's items; with one, it
                    // lists the order's items. Both branches start with the company name, when
                    // known, and the responsible line.
                    if (CodOrdemServico == null)
                    {
                        if (stringRazaoSocial != "")
                        {
                            stringFinal.AppendLine(stringRazaoSocial);
                            stringFinal.AppendLine("");
                        }
                        stringFinal.AppendLine("Responsável OS: " + (ResponsavelOS != null ? ResponsavelOS.Nome : ""));
                        stringFinal.AppendLine("");
                        if (itensAtual != null)
                        {
                            string stringDesOBJ = "";
                            // Replaces the collection's sorting so items come grouped by heading.
                            // This changes the sort of the shared collection, not only of this
                            // text.
                            itensAtual.Sorting.Clear();
                            itensAtual.Sorting.Add(new SortingCollection(new SortProperty("CodItemOBJ.CodOBJComercial.DescCabecalhoGrid", DevExpress.Xpo.DB.SortingDirection.Ascending)));
                            // Items are listed only when a proposal is reachable through
                            // CodPropostaAtual.
                            if (CodProposta != null)
                            {
                                foreach (ItemOBJAtual itemA in itensAtual)
                                {
                                    // A heading line is written each time the heading changes, and
                                    // since items are sorted by it, each heading appears once.
                                    // Example: items A/x, A/y, B/z give "A:", "-  x", "-  y", a
                                    // blank line, "B:", "-  z". The responsible line is already in
                                    // the buffer, so a blank line always precedes a heading.
                                    if (stringDesOBJ == "" || stringDesOBJ != itemA.CodItemOBJ.CodOBJComercial.DescCabecalhoGrid)
                                    {
                                        stringDesOBJ = itemA.CodItemOBJ.CodOBJComercial.DescCabecalhoGrid;
                                        if (stringFinal.Length != 0)
                                        {
                                            stringFinal.AppendLine("");
                                        }
                                        stringFinal.AppendLine(stringDesOBJ + ":");
                                    }
                                    stringFinal.AppendLine("-  " + itemA.CodItemOBJ.CodOBJComercial.DescOBJComercial);
                                }
                            }
                        }
                    }
                    else
                    {
                        if (stringRazaoSocial != "")
                        {
                            stringFinal.AppendLine(stringRazaoSocial);
                            stringFinal.AppendLine("");
                        }
                        stringFinal.AppendLine("Responsável OS: " + (CodOrdemServico.ResponsavelOS != null ? CodOrdemServico.ResponsavelOS.Nome : ""));
                        stringFinal.AppendLine("");
                        string stringDesOBJ = "";
                        if (CodOrdemServico.ItensOBJ != null)
                        {
                            CodOrdemServico.ItensOBJ.Sorting.Clear();
                            // Same grouping as above, keyed through each order item's NumItemOBJ.
                            CodOrdemServico.ItensOBJ.Sorting.Add(new SortingCollection(new SortProperty("NumItemOBJ.CodItemOBJ.CodOBJComercial.DescCabecalhoGrid", DevExpress.Xpo.DB.SortingDirection.Ascending)));
                            foreach (OrdemServicoItemOBJ item in CodOrdemServico.ItensOBJ)
                            {
                                if (stringDesOBJ == "" || stringDesOBJ != item.NumItemOBJ.CodItemOBJ.CodOBJComercial.DescCabecalhoGrid)
                                {
                                    stringDesOBJ = item.NumItemOBJ.CodItemOBJ.CodOBJComercial.DescCabecalhoGrid;
                                    if (stringFinal.Length != 0)
                                    {
                                        stringFinal.AppendLine("");
                                    }
                                    stringFinal.AppendLine(stringDesOBJ + ":");
                                }
                                stringFinal.AppendLine("-  " + item.NumItemOBJ.CodItemOBJ.CodOBJComercial.DescOBJComercial);
                            }
                        }

                    }
                    // Cached, so later reads return this text until ResponsavelOS is set again.
                    _Description = stringFinal.ToString();
                }

                return _Description;
            }
        }

        string fObservacoes;
        [Size(255)]
        public string Observacoes
        {
            get { return fObservacoes; }
            set { SetPropertyValue<string>("Observacoes", ref fObservacoes, value); }
        }

        public Equipe CodEquipe
        {
            get
            {
                // Takes the first team of the responsible user, or null when there is none.
                if (ResponsavelOS != null && ResponsavelOS.Equipes != null && ResponsavelOS.Equipes.Count > 0)
                {
                    return ResponsavelOS.Equipes[0].CODEQUIPE;
                }
                return null;
            }
        }

        /// <summary>
        /// Kept in memory only; the class's appearance rules read it to choose which editor layout
        /// to show.
        /// </summary>
        BindingList<UIEventosConflitos> _Conflitos;
        [NonPersistent]
        public BindingList<UIEventosConflitos> Conflitos
        {
            get
            {
                return _Conflitos;
            }
            set
            {
                _Conflitos = value;
            }
        }

        public EventoPlanejamento(Session session) : base(session) { }

        public override void AfterConstruction()
        {
            base.AfterConstruction();
            ResourceId = "";

        }

        protected override void OnDeleted()
        {
            base.OnDeleted();
        }

        protected override void OnChanged(string propertyName, object oldValue, object newValue)
        {
            base.OnChanged(propertyName, oldValue, newValue);
            // Moving the start also moves the linked service order's execution date and saves it
            // at once. If the end would then be before the start, the end is pushed to start plus
            // 1 hour. Loading changes nothing.
            if (IsLoading)
                return;
            if (propertyName == "StartOn")
            {
                if (CodOrdemServico != null)
                {
                    if (CodOrdemServico.DhExecucao != StartOn)
                    {
                        CodOrdemServico.DhExecucao = StartOn;
                        CodOrdemServico.Save();
                    }
                }
                if (EndOn < StartOn)
                {
                    EndOn = StartOn.AddHours(1);
                }
            }
            else if (propertyName == "EndOn")
            {
                // Mirrors the rule above: a start after the new end is pulled to one hour before
                // it. Example: with StartOn 10:00, setting EndOn to 09:00 gives StartOn 08:00.
                // That re-enters this method as a StartOn change, which updates the service order
                // and stops, since 09:00 is not before 08:00.
                if (StartOn > EndOn)
                {
                    StartOn = EndOn.AddHours(-1);
                }
            }
            else if (propertyName == "CodOrdemServico" && CodOrdemServico != null)
            {
                // Linking a service order stores on that order the recurrence text of this
                // planning's pattern event.
                CodOrdemServico.TextoRecorrencia = PegaTextoRecorrencia();
            }
        }

        private String PegaTextoRecorrencia()
        {
            // Looks up the event sharing this companion with Type 1. When none exists, the caller
            // gets "Sem recorrência".
            EventoPlanejamento ep = Session.FindObject<EventoPlanejamento>(CriteriaOperator.Parse("CodEventoPlanejamentoOBJ = ? and Type = 1", this.CodEventoPlanejamentoOBJ));
            if(ep != null)
            {
                var editAppointment = CreateEditingAppointment(ep);
                // The description builder uses the Central Brazilian time zone and the current
                // culture's first day of week.
                var helper = new DevExpress.XtraScheduler.TimeZoneHelper(DevExpress.XtraScheduler.TimeZoneId.CentralBrazilian);

                String recorrencia = getRecorrenciaTraduzida(DevExpress.XtraScheduler.Native.RecurrenceDescriptionBuilder.CreateInstance(editAppointment, helper, System.Globalization.DateTimeFormatInfo.CurrentInfo.FirstDayOfWeek).BuildString().ToString());
                String horario = String.Format("{0:HH:mm} até {1:HH:mm}",ep.StartOn,ep.EndOn);
                // The builder's English text is first translated word by word. Then any "HH:mm até
                // HH:mm" span is replaced by the found event's own start and end times.
                recorrencia = System.Text.RegularExpressions.Regex.Replace(recorrencia, "[0-9]{2}:[0-9]{2} até [0-9]{2}:[0-9]{2}", horario);
                return recorrencia;
            }
            return "Sem recorrência";
        }

        private String getRecorrenciaTraduzida(String recorrenciaIngles)
        {
            String recorrencia = "";
            String[] recorrenciaEmVar = recorrenciaIngles.Split(' ');
            for (int i = 0; i < recorrenciaEmVar.Length; i++)
            {
                if (recorrenciaEmVar[i] == "every")
                    recorrenciaEmVar[i] = "Todos";
                else if (recorrenciaEmVar[i] == "day")
                    recorrenciaEmVar[i] = "dia";
                else if (recorrenciaEmVar[i] == "days")
                    recorrenciaEmVar[i] = "dias";
                else if (recorrenciaEmVar[i] == "weekend")
                    recorrenciaEmVar[i] = "fim de semana";
                else if (recorrenciaEmVar[i] == "weekday")
                    recorrenciaEmVar[i] = "dia da semana";
                else if (recorrenciaEmVar[i] == "week")
                    recorrenciaEmVar[i] = "semana";
                else if (recorrenciaEmVar[i] == "from")
                    recorrenciaEmVar[i] = "de";
                else if (recorrenciaEmVar[i] == "the")
                    recorrenciaEmVar[i] = "o";
                else if (recorrenciaEmVar[i] == "All")
                    recorrenciaEmVar[i] = "todo";
                else if (recorrenciaEmVar[i] == "and")
                    recorrenciaEmVar[i] = "e";
                else if (recorrenciaEmVar[i] == "to")
                    recorrenciaEmVar[i] = "até";
                else if (recorrenciaEmVar[i] == "unspecified")
                    recorrenciaEmVar[i] = "não especificado";
                // Rejoins with one space after each word; Trim drops the trailing one.
                recorrencia += recorrenciaEmVar[i] + " ";
            }
            return recorrencia.Trim();
        }

        private DevExpress.XtraScheduler.Appointment CreateEditingAppointment(DevExpress.Persistent.Base.General.IRecurrentEvent OwnerEvent)
        {
            DevExpress.Persistent.Base.General.IEvent masterEvent = OwnerEvent;
            // Uses a linked pattern's start and end when present, else the event's own. The
            // recurrence rule always comes from the given event's XML.
            if (OwnerEvent.RecurrencePattern != null)
                masterEvent = OwnerEvent.RecurrencePattern;
            DevExpress.XtraScheduler.Appointment result = new DevExpress.XtraScheduler.Appointment(DevExpress.XtraScheduler.AppointmentType.Pattern, masterEvent.StartOn, masterEvent.EndOn);
            DevExpress.ExpressApp.Scheduler.SchedulerRecurrenceInfoPropertyEditorHelper.AssignFromXml(result.RecurrenceInfo, OwnerEvent.RecurrenceInfoXml);
            return result;
        }

        /// <summary>
        /// One-letter planning status read by Label.
        /// </summary>
        string _StatusPlan;
        [Size(1), Browsable(false)]
        public String StatusPlan
        {
            get { return _StatusPlan; }
            set { SetPropertyValue<String>("StatusPlan", ref _StatusPlan, value); }
        }


        /// <summary>
        /// When true and the Unilims integration is on, Label returns 5 whatever the service order
        /// or status.
        /// </summary>
        bool _ColetaEfetuada;
        public bool ColetaEfetuada
        {
            get { return _ColetaEfetuada; }
            set { SetPropertyValue<bool>("ColetaEfetuada", ref _ColetaEfetuada, value); }
        }
    }
}
