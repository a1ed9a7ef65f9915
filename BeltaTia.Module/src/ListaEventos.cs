/*
 * ListaEventos turns EventoPlanejamento records into a flat, date-filtered list of appointments.
 * It binds a new ASPxScheduler to a given data source, or to a filtered collection it builds
 * itself. It asks the scheduler's storage for appointments in the filter range, which expands
 * recurring series into single occurrences. Each appointment is traced back to its
 * EventoPlanejamento and wrapped in an EventoPlanejamentoAppointment. Lista and ListaScheduler are
 * null until FiltrarEventos has run once.
 */
using DevExpress.Data.Filtering;
using DevExpress.ExpressApp;
using DevExpress.ExpressApp.Utils;
using DevExpress.ExpressApp.Web;
using DevExpress.ExpressApp.Web.Editors;
using DevExpress.ExpressApp.Xpo;
using DevExpress.Persistent.BaseImpl;
using DevExpress.Persistent.Validation;
using DevExpress.Web.ASPxScheduler;
using DevExpress.XtraScheduler;
using System;
using System.ComponentModel;
using System.Data;
using DevExpress.Data.Filtering;
using DevExpress.Xpo;
using System.Drawing;

namespace BeltaTia.Module
{
  [NonPersistent]
  public class ListaEventos
  {
    public ListaEventos(XPObjectSpace os)
    {
      // The default range is the current month, from day 1 at 00:00:00 to the last second of its
      // last day.
      _FiltroInicio = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
      _FiltroFim = _FiltroInicio.AddMonths(1).AddSeconds(-1);
      _CodPropostaAtual = null;
      _ObjectSpace = os;
    }

    private PropostaAtual _CodPropostaAtual;
    public PropostaAtual CodPropostaAtual
    {
      get { return _CodPropostaAtual; }
      set { _CodPropostaAtual = value; }
    }

    private DateTime _FiltroFim;
    public DateTime FiltroFim
    {
      get { return _FiltroFim; }
      set { _FiltroFim = value; }
    }

    private DateTime _FiltroInicio;
    public DateTime FiltroInicio
    {
      get { return _FiltroInicio; }
      set { _FiltroInicio = value; }
    }

    private bool _FiltroSomentePlanejamento;
    public bool FiltroSomentePlanejamento
    {
      get { return _FiltroSomentePlanejamento; }
      set { _FiltroSomentePlanejamento = value; }
    }

    private BindingList<EventoPlanejamentoAppointment> _Lista;
    public BindingList<EventoPlanejamentoAppointment> Lista
    {
      get
      {
        return _Lista;
      }
    }

    private ASPxScheduler _ListaScheduler;
    public ASPxScheduler ListaScheduler
    {
      get
      {
        return _ListaScheduler;
      }
    }

    private XPObjectSpace _ObjectSpace;
    public XPObjectSpace ObjectSpace
    {
      get { return _ObjectSpace; }
    }

    public void FiltrarEventos(object pDataSource = null)
    {
      MontaListaScheduler(pDataSource);

      // Moves the end to the last second of its day, so an end of 10:30 on the 15th becomes
      // 23:59:59 on the 15th. Calling it again leaves the value unchanged.
      FiltroFim = FiltroFim.Date.AddDays(1).AddSeconds(-1);
      // The storage returns single occurrences of recurring series in this range, not only the
      // series masters.
      AppointmentBaseCollection apps = _ListaScheduler.Storage.GetAppointments(FiltroInicio, FiltroFim);

      int key = 0;
      _Lista = new BindingList<EventoPlanejamentoAppointment>();
      foreach (Appointment a in apps)
      {
        EventoPlanejamentoAppointment eda = new EventoPlanejamentoAppointment();
        EventoPlanejamento eo = null;
        object row;

        if (a.Type == AppointmentType.Occurrence)
        {
          // An occurrence has no data row of its own, so its recurrence pattern's row leads back
          // to the source event.
          row = a.RecurrencePattern.GetRow(_ListaScheduler.Storage);
        }
        else
        {
          row = a.GetRow(_ListaScheduler.Storage);
        }
        // The row can be a DataRowView whose first column holds either an oid Guid, which is then
        // looked up, or the event object itself. It can also be the EventoPlanejamento directly.
        if (row is DataRowView)
        {
          if ((row as DataRowView)[0] is Guid)
          {
            Guid g = (Guid)(row as DataRowView)[0];
            eo = ObjectSpace.FindObject<EventoPlanejamento>(CriteriaOperator.Parse("oid = ?", g));
          }
          else
            eo = (row as DataRowView)[0] as EventoPlanejamento;
        }
        else
          if (row is EventoPlanejamento)
            eo = row as EventoPlanejamento;

        bool add = true;
        if (FiltroSomentePlanejamento)
        {
          // With the planning-only filter on, events already tied to a service order are skipped.
          add = eo.CodOrdemServico == null;
        }

        if (add)
        {
          eda.CodEventoPlanejamento = eo;
          // The running index keeps keys unique when several occurrences of one recurring event
          // share an Oid, for example "0|oid" and "1|oid". The counter goes up only for rows that
          // are added.
          eda.Key = key.ToString() + "|" + eda.CodEventoPlanejamento.Oid.ToString();
          eda.Evento = a;
          eda.DhEvento = a == null ? DateTime.MinValue : a.Start;
          _Lista.Add(eda);
          key++;
        }
      }
    }

    private void MontaListaScheduler(object pDataSource)
    {
      if (pDataSource == null)
      {
        // With no data source given, all EventoPlanejamento objects are loaded, limited to the
        // selected proposal snapshot when one is set.
        CriteriaOperator afilter = null;
        if (CodPropostaAtual != null)
        {
          afilter = CriteriaOperator.Parse("CodPropostaAtual.CodPropostaAtual = ?", CodPropostaAtual.CodPropostaAtual);
        }

        WebDataSource ds = new WebDataSource(ObjectSpace, XafTypesInfo.Instance.FindTypeInfo(typeof(EventoPlanejamento)), ObjectSpace.CreateCollection(typeof(EventoPlanejamento), afilter));
        pDataSource = ds;
      }

      // A new scheduler is built on every call and replaces the previous one.
      _ListaScheduler = new DevExpress.Web.ASPxScheduler.ASPxScheduler();
      _ListaScheduler.AppointmentDataSource = pDataSource;

      #region Configurar Mapeamento Para Scheduller

      // These maps tie the scheduler's standard appointment fields to EventoPlanejamento property
      // names, such as StartOn and EndOn for start and end.
      _ListaScheduler.Storage.Appointments.Mappings.AllDay = "AllDay";
      _ListaScheduler.Storage.Appointments.Mappings.Description = "Description";
      _ListaScheduler.Storage.Appointments.Mappings.AppointmentId = "AppointmentId";
      _ListaScheduler.Storage.Appointments.Mappings.End = "EndOn";
      _ListaScheduler.Storage.Appointments.Mappings.Label = "Label";
      _ListaScheduler.Storage.Appointments.Mappings.Location = "Location";
      _ListaScheduler.Storage.Appointments.Mappings.Status = "Status";
      _ListaScheduler.Storage.Appointments.Mappings.Subject = "Subject";
      _ListaScheduler.Storage.Appointments.Mappings.Location = "Location";
      _ListaScheduler.Storage.Appointments.Mappings.RecurrenceInfo = "RecurrenceInfoXml";
      _ListaScheduler.Storage.Appointments.Mappings.ResourceId = "ResourceId";
      _ListaScheduler.Storage.Appointments.Mappings.Start = "StartOn";
      _ListaScheduler.Storage.Appointments.Mappings.Type = "Type";

      // The label list is rebuilt so that label index 0 means not collected and index 1 means
      // collected.
      _ListaScheduler.Storage.Appointments.Labels.Clear();
      _ListaScheduler.Storage.Appointments.Labels.Add(new AppointmentLabel(Color.White, "Não Coletada"));
      _ListaScheduler.Storage.Appointments.Labels.Add(new AppointmentLabel(Color.LightGreen, "Coletada"));
      _ListaScheduler.Storage.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("Observacoes", "Observacoes"));
      _ListaScheduler.Storage.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("CodEventoPlanejamentoOBJ", "CodEventoPlanejamentoOBJ!"));
      _ListaScheduler.Storage.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("CodPropostaAtual", "CodPropostaAtual!"));
      _ListaScheduler.Storage.Appointments.CustomFieldMappings.Add(new AppointmentCustomFieldMapping("ResponsavelOS", "ResponsavelOS!"));
      // DataBind fills the storage from the data source, which GetAppointments in FiltrarEventos
      // relies on.
      _ListaScheduler.DataBind();

      #endregion
    }
  }
}
