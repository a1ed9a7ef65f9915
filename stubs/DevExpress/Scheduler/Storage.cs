// Stand-in for the scheduler storage (appointments read through field mappings over a data source): written from the callers in BeltaTia.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Reflection;
using DevExpress.XtraScheduler.Xml;

namespace DevExpress.XtraScheduler
{
    public class PersistentObjectCancelEventArgs : CancelEventArgs
    {
        public PersistentObjectCancelEventArgs(object obj) { Object = obj; }
        public object Object { get; private set; }
    }
    public delegate void PersistentObjectCancelEventHandler(object sender, PersistentObjectCancelEventArgs e);

    /// <summary>
    /// This stub holds only an appointment storage, while the DevExpress storage also keeps
    /// resources and other storages.
    /// </summary>
    public abstract class SchedulerStorageBase
    {
        readonly AppointmentStorage appointments;
        protected SchedulerStorageBase(AppointmentStorage appointments) { this.appointments = appointments; appointments.Owner = this; }
        public AppointmentStorage Appointments { get { return appointments; } }
        // Raised before an edit of a stored appointment is written; the appointment already shows the new values.
        public event PersistentObjectCancelEventHandler AppointmentChanging;

        public AppointmentBaseCollection GetAppointments(DateTime start, DateTime end) { return GetAppointments(new TimeInterval(start, end)); }
        // Normal events and changed occurrences that touch the interval, plus the occurrences of each series in it
        // (less the ones its exceptions replace or remove), ordered by start.
        public AppointmentBaseCollection GetAppointments(TimeInterval interval)
        {
            appointments.EnsureLoaded();
            var result = new List<Appointment>();
            foreach (Appointment a in appointments.Items)
            {
                if (a.Type == AppointmentType.Normal || a.Type == AppointmentType.ChangedOccurrence)
                {
                    if (interval.IntersectsWith(a.Start, a.End)) result.Add(a);
                }
                else if (a.Type == AppointmentType.Pattern)
                {
                    var replaced = new HashSet<int>(a.Exceptions.Where(x => x.Type != AppointmentType.Normal).Select(x => x.RecurrenceIndex));
                    result.AddRange(OccurrenceCalculator.CreateInstance(a.RecurrenceInfo).CalcOccurrences(interval, a).Where(o => !replaced.Contains(o.RecurrenceIndex)));
                }
            }
            return new AppointmentBaseCollection(result.OrderBy(a => a.Start).ToList());
        }

        /// <summary>
        /// AppointmentChanging is the only event this stub raises. The DevExpress storage also has
        /// events such as AppointmentInserting and AppointmentDeleting, so here DeleteAppointment
        /// removes or marks rows without asking any handler.
        /// </summary>
        internal bool RaiseChanging(Appointment a)
        {
            var e = new PersistentObjectCancelEventArgs(a);
            if (AppointmentChanging != null) AppointmentChanging(this, e);
            return !e.Cancel;
        }

        // An occurrence about to be edited becomes a changed-occurrence exception with a row of its own.
        internal bool PrepareChange(Appointment a)
        {
            if (a.Type != AppointmentType.Occurrence || a.Row != null || a.RecurrencePattern == null || a.RecurrencePattern.Row == null) return false;
            a.Row = appointments.CreateExceptionRow(a.RecurrencePattern, AppointmentType.ChangedOccurrence, a);
            a.SetType(AppointmentType.ChangedOccurrence);
            a.PatternId = a.RecurrencePattern.RecurrenceInfo.Id;
            a.RecurrencePattern.Exceptions.Add(a);
            appointments.Items.Add(a);
            return true;
        }
        internal void UndoPrepareChange(Appointment a)
        {
            appointments.DeleteRow(a.Row);
            a.Row = null;
            a.SetType(AppointmentType.Occurrence);
            a.RecurrencePattern.Exceptions.Remove(a);
            appointments.Items.Remove(a);
        }

        internal void WriteField(Appointment a, string field, object value)
        {
            if (a.Row == null) return;
            RowAccess.Set(a.Row, appointments.Mappings.MemberOf(field), value);
            RowAccess.Finish(a.Row);
        }

        internal void DeleteAppointment(Appointment a)
        {
            switch (a.Type)
            {
                case AppointmentType.Occurrence:
                    Appointment pattern = a.RecurrencePattern;
                    if (pattern == null || pattern.Row == null) return;
                    var removed = new Appointment(AppointmentType.DeletedOccurrence, a.Start, a.End)
                    { Row = appointments.CreateExceptionRow(pattern, AppointmentType.DeletedOccurrence, a), RecurrencePattern = pattern, RecurrenceIndex = a.RecurrenceIndex };
                    removed.PatternId = pattern.RecurrenceInfo.Id;
                    removed.Storage = this;
                    pattern.Exceptions.Add(removed);
                    appointments.Items.Add(removed);
                    a.SetType(AppointmentType.DeletedOccurrence);
                    break;
                case AppointmentType.ChangedOccurrence:
                    RowAccess.Set(a.Row, appointments.Mappings.Type, (int)AppointmentType.DeletedOccurrence);
                    RowAccess.Finish(a.Row);
                    a.SetType(AppointmentType.DeletedOccurrence);
                    break;
                case AppointmentType.Normal:
                case AppointmentType.Pattern:
                    foreach (Appointment x in a.Exceptions.ToList()) { appointments.DeleteRow(x.Row); appointments.Items.Remove(x); }
                    appointments.DeleteRow(a.Row);
                    appointments.Items.Remove(a);
                    a.Storage = null;
                    break;
            }
        }
    }

    public class SchedulerStorage : SchedulerStorageBase
    {
        public SchedulerStorage() : base(new AppointmentStorage(new AppointmentMappingInfo(), new AppointmentCustomFieldMappingCollection())) { }
    }

    public class AppointmentStorage
    {
        object dataSource;
        bool loaded;
        readonly List<object> createdRows = new List<object>();
        internal readonly List<Appointment> Items = new List<Appointment>();
        internal SchedulerStorageBase Owner;

        protected internal AppointmentStorage(AppointmentMappingInfo mappings, AppointmentCustomFieldMappingCollection customFieldMappings)
        {
            Mappings = mappings; CustomFieldMappings = customFieldMappings; Labels = new AppointmentLabelCollection(); AutoReload = true;
        }
        public AppointmentMappingInfo Mappings { get; private set; }
        public AppointmentCustomFieldMappingCollection CustomFieldMappings { get; private set; }
        public AppointmentLabelCollection Labels { get; private set; }
        // True: the data source is read again on every GetAppointments; false: only when it is (re)assigned.
        public bool AutoReload { get; set; }
        public object DataSource { get { return dataSource; } set { dataSource = value; loaded = false; createdRows.Clear(); } }

        internal void EnsureLoaded() { if (!loaded || AutoReload) Load(); }

        void Load()
        {
            Items.Clear();
            var rows = RowAccess.Rows(dataSource).ToList();
            rows.AddRange(createdRows.Where(r => !rows.Contains(r)));
            foreach (object row in rows.Where(r => !RowAccess.IsDeleted(r))) Items.Add(Read(row));
            foreach (Appointment x in Items.Where(i => i.Type == AppointmentType.ChangedOccurrence || i.Type == AppointmentType.DeletedOccurrence))
            {
                Appointment pattern = Items.FirstOrDefault(p => p.Type == AppointmentType.Pattern && p.RecurrenceInfo.Id == x.PatternId);
                if (pattern == null) continue;
                x.RecurrencePattern = pattern;
                pattern.Exceptions.Add(x);
            }
            loaded = true;
        }

        Appointment Read(object row)
        {
            object typeValue = Get(row, "Type");
            RecurrenceInfo info = RecurrenceInfoXmlPersistenceHelper.ObjectFromXml(Get(row, "RecurrenceInfo") as string, DateSavingType.LocalTime);
            AppointmentType type = typeValue == null || typeValue is DBNull
                ? (info != null && info.Index < 0 ? AppointmentType.Pattern : AppointmentType.Normal)
                : (AppointmentType)Convert.ToInt32(typeValue);
            if ((type == AppointmentType.Pattern && (info == null || info.Index >= 0)) || type == AppointmentType.Occurrence) type = AppointmentType.Normal;
            var a = new Appointment(type) { Row = row, HasTimes = true, Id = Get(row, "AppointmentId"), ResourceId = Get(row, "ResourceId") };
            a.Load(ToDate(Get(row, "Start")), ToDate(Get(row, "End")), Get(row, "Subject") as string, Get(row, "Description") as string,
                Get(row, "Location") as string, ToInt(Get(row, "AllDay")) != 0, ToInt(Get(row, "Label")), ToInt(Get(row, "Status")));
            if (type == AppointmentType.Pattern)
            {
                info.Start = a.Start;   // the series starts with the event's own start
                a.SetRecurrenceInfo(info);
            }
            else if (info != null && (type == AppointmentType.ChangedOccurrence || type == AppointmentType.DeletedOccurrence))
            {
                a.PatternId = info.Id; a.RecurrenceIndex = info.Index;
            }
            foreach (AppointmentCustomFieldMapping m in CustomFieldMappings) a.CustomFields[m.Name] = RowAccess.Get(row, m.Member);
            a.Storage = Owner;
            return a;
        }

        object Get(object row, string field) { return RowAccess.Get(row, Mappings.MemberOf(field)); }
        static DateTime ToDate(object v) { return v == null || v is DBNull ? DateTime.MinValue : Convert.ToDateTime(v); }
        static int ToInt(object v) { return v == null || v is DBNull ? 0 : v is bool ? ((bool)v ? 1 : 0) : Convert.ToInt32(v); }

        // A new row of the pattern's kind that records the exception: times of the occurrence, the pattern's other mapped
        // and custom fields, Type, and <RecurrenceInfo Id="series" Index="n"/>.
        internal object CreateExceptionRow(Appointment pattern, AppointmentType type, Appointment occurrence)
        {
            object row = RowAccess.NewRowLike(pattern.Row);
            if (!(row is DataRowView)) createdRows.Add(row);
            foreach (string f in new[] { "Subject", "Description", "Location", "AllDay", "Label", "Status", "ResourceId" })
                RowAccess.Set(row, Mappings.MemberOf(f), Get(pattern.Row, f));
            foreach (AppointmentCustomFieldMapping m in CustomFieldMappings) RowAccess.Set(row, m.Member, RowAccess.Get(pattern.Row, m.Member));
            RowAccess.Set(row, Mappings.Start, occurrence.Start);
            RowAccess.Set(row, Mappings.End, occurrence.End);
            RowAccess.Set(row, Mappings.Type, (int)type);
            RowAccess.Set(row, Mappings.RecurrenceInfo, RecurrenceInfoXmlPersistenceHelper.ExceptionXml(pattern.RecurrenceInfo.Id, occurrence.RecurrenceIndex));
            RowAccess.Finish(row);
            return row;
        }

        internal void DeleteRow(object row)
        {
            if (row == null) return;
            createdRows.Remove(row);
            if (row is DataRowView) { ((DataRowView)row).Delete(); return; }
            MethodInfo delete = row.GetType().GetMethod("Delete", Type.EmptyTypes);
            if (delete != null) { delete.Invoke(row, null); return; }
            var list = dataSource as IList;
            if (list != null && !list.IsReadOnly && !list.IsFixedSize) list.Remove(row);
        }
    }

    // Member access on data-source rows: DataRowView columns or public properties (the most derived one wins).
    internal static class RowAccess
    {
        internal static IEnumerable<object> Rows(object source)
        {
            if (source is DataSet) source = ((DataSet)source).Tables.Count > 0 ? ((DataSet)source).Tables[0] : null;
            if (source is DataTable) source = ((DataTable)source).DefaultView;
            if (source is IListSource) source = ((IListSource)source).GetList();
            return source is IEnumerable ? ((IEnumerable)source).Cast<object>().Where(r => r != null) : Enumerable.Empty<object>();
        }

        internal static bool IsDeleted(object row)
        {
            var drv = row as DataRowView;
            if (drv != null) return drv.Row.RowState == DataRowState.Deleted || drv.Row.RowState == DataRowState.Detached;
            return Get(row, "IsDeleted") as bool? == true;
        }

        static PropertyInfo Property(Type t, string name)
        {
            for (; t != null; t = t.BaseType)
            {
                PropertyInfo p = t.GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (p != null && p.GetIndexParameters().Length == 0) return p;
            }
            return null;
        }

        internal static object Get(object row, string member)
        {
            if (row == null || string.IsNullOrEmpty(member)) return null;
            var drv = row as DataRowView;
            if (drv != null)
            {
                string col = drv.Row.Table.Columns.Contains(member) ? member : member.TrimEnd('!');
                return drv.Row.Table.Columns.Contains(col) && !(drv[col] is DBNull) ? drv[col] : null;
            }
            PropertyInfo p = Property(row.GetType(), member) ?? Property(row.GetType(), member.TrimEnd('!'));
            return p != null && p.CanRead && p.GetGetMethod() != null ? p.GetValue(row, null) : null;
        }

        internal static void Set(object row, string member, object value)
        {
            if (row == null || string.IsNullOrEmpty(member)) return;
            var drv = row as DataRowView;
            if (drv != null)
            {
                string col = drv.Row.Table.Columns.Contains(member) ? member : member.TrimEnd('!');
                if (drv.Row.Table.Columns.Contains(col) && !drv.Row.Table.Columns[col].ReadOnly) drv[col] = Convert(value, drv.Row.Table.Columns[col].DataType) ?? DBNull.Value;
                return;
            }
            PropertyInfo p = Property(row.GetType(), member) ?? Property(row.GetType(), member.TrimEnd('!'));
            if (p == null || !p.CanWrite || p.GetSetMethod() == null) return;
            object v = Convert(value, p.PropertyType);
            if (v != null || !p.PropertyType.IsValueType || Nullable.GetUnderlyingType(p.PropertyType) != null) p.SetValue(row, v, null);
        }

        static object Convert(object value, Type type)
        {
            if (value == null || value is DBNull || type.IsInstanceOfType(value)) return value is DBNull ? null : value;
            Type t = Nullable.GetUnderlyingType(type) ?? type;
            if (t.IsEnum) return Enum.ToObject(t, System.Convert.ToInt32(value));
            if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(t)) return System.Convert.ChangeType(value, t);
            return t == typeof(string) ? value.ToString() : null;
        }

        // A new, empty row like the given one: a new DataRowView of its view, or a new object of its class in its Session.
        internal static object NewRowLike(object row)
        {
            var drv = row as DataRowView;
            if (drv != null) return drv.DataView.AddNew();
            Type t = row.GetType();
            object session = Get(row, "Session");
            if (session != null)
            {
                ConstructorInfo c = t.GetConstructors().FirstOrDefault(k => k.GetParameters().Length == 1 && k.GetParameters()[0].ParameterType.IsInstanceOfType(session));
                if (c != null) return c.Invoke(new[] { session });
            }
            if (t.GetConstructor(Type.EmptyTypes) != null) return Activator.CreateInstance(t);
            throw new InvalidOperationException("The scheduler cannot create a new " + t.Name + " for a recurrence exception.");
        }

        internal static void Finish(object row)
        {
            var drv = row as DataRowView;
            if (drv != null) { if (drv.IsNew || drv.IsEdit) drv.EndEdit(); return; }
            MethodInfo save = row.GetType().GetMethod("Save", Type.EmptyTypes);
            if (save != null) save.Invoke(row, null);
        }
    }
}
