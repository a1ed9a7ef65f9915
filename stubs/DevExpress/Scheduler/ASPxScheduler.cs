// Stand-in for the Web ASPxScheduler used off-screen to expand events: written from the callers in BeltaTia.
using System.Data;
using System.Runtime.CompilerServices;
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

    // Rows come back as DataRowView: a data-row source as it is, any other object in column 0 of a one-column row.
    public class ASPxSchedulerStorage : SchedulerStorageBase
    {
        readonly DataTable wrappers = new DataTable("SourceObjects");
        readonly ConditionalWeakTable<object, DataRowView> wrapped = new ConditionalWeakTable<object, DataRowView>();
        public ASPxSchedulerStorage() : base(new ASPxAppointmentStorage()) { wrappers.Columns.Add("Object", typeof(object)); }
        public new ASPxAppointmentStorage Appointments { get { return (ASPxAppointmentStorage)base.Appointments; } }

        internal override object WrapRow(object row)
        {
            if (row is DataRowView) return row;
            return wrapped.GetValue(row, o =>
            {
                DataRowView v = wrappers.DefaultView.AddNew();
                v[0] = o;
                v.EndEdit();
                return v;
            });
        }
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
