// Stand-in for the Web ASPxScheduler used off-screen to expand events: written from the callers in BeltaTia.
using DevExpress.XtraScheduler;

namespace DevExpress.Web.ASPxScheduler
{
    public class ASPxScheduler
    {
        public ASPxScheduler() { Storage = new ASPxSchedulerStorage(); }
        public ASPxSchedulerStorage Storage { get; private set; }
        public object AppointmentDataSource { get; set; }
        // Binds the storage to AppointmentDataSource with the mappings set so far.
        public void DataBind() { Storage.Appointments.DataSource = AppointmentDataSource; }
    }

    // An appointment's source object is the item of the data source it came from.
    public class ASPxSchedulerStorage : SchedulerStorageBase
    {
        public ASPxSchedulerStorage() : base(new ASPxAppointmentStorage()) { }
        public new ASPxAppointmentStorage Appointments { get { return (ASPxAppointmentStorage)base.Appointments; } }
    }

    public class ASPxAppointmentStorage : AppointmentStorage
    {
        public ASPxAppointmentStorage() : base(new ASPxAppointmentMappingInfo(), new ASPxAppointmentCustomFieldMappingCollection()) { }
        public new ASPxAppointmentMappingInfo Mappings { get { return (ASPxAppointmentMappingInfo)base.Mappings; } }
        public new ASPxAppointmentCustomFieldMappingCollection CustomFieldMappings { get { return (ASPxAppointmentCustomFieldMappingCollection)base.CustomFieldMappings; } }
    }
    public class ASPxAppointmentMappingInfo : AppointmentMappingInfo { }
    public class ASPxAppointmentCustomFieldMappingCollection : AppointmentCustomFieldMappingCollection { }
}
