// Stand-in for scheduler appointments, labels and field mappings: written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace DevExpress.XtraScheduler
{
    // Values are what the events store in their Type column (the project writes (int)AppointmentType.DeletedOccurrence).
    public enum AppointmentType { Normal = 0, Pattern = 1, Occurrence = 2, ChangedOccurrence = 3, DeletedOccurrence = 4 }

    public class Appointment
    {
        AppointmentType type;
        DateTime start, end;
        string subject, description, location;
        bool allDay;
        int labelId, statusId;
        RecurrenceInfo recurrenceInfo;
        internal SchedulerStorageBase Storage;   // set once the appointment belongs to a storage
        internal object Row;                     // the data-source row (null for plain occurrences)
        internal Guid PatternId;                 // exceptions: the series they belong to
        internal readonly List<Appointment> Exceptions = new List<Appointment>();
        internal readonly Dictionary<string, object> CustomFields = new Dictionary<string, object>();
        internal bool HasTimes;

        public Appointment(AppointmentType type) : this(type, DateTime.MinValue, DateTime.MinValue) { HasTimes = false; }
        public Appointment(AppointmentType type, DateTime start, DateTime end)
        {
            this.type = type; this.start = start; this.end = end < start ? start : end; HasTimes = true;
            RecurrenceIndex = -1;
            if (type == AppointmentType.Pattern) recurrenceInfo = new RecurrenceInfo { Start = start, End = start };
        }

        public AppointmentType Type { get { return type; } }
        public object Id { get; internal set; }
        public DateTime Start
        {
            get { return start; }
            set   // moves the appointment, keeping its length
            {
                HasTimes = true;
                if (value == start) return;
                bool split = Storage != null && Storage.PrepareChange(this);
                DateTime oldStart = start, oldEnd = end;
                end = value + Duration; start = value;
                if (Storage == null) return;
                if (!Storage.RaiseChanging(this)) { start = oldStart; end = oldEnd; if (split) Storage.UndoPrepareChange(this); return; }
                Storage.WriteField(this, "Start", start);
                Storage.WriteField(this, "End", end);
            }
        }
        public DateTime End { get { return end; } set { HasTimes = true; Change(ref end, value < start ? start : value, "End"); } }
        public TimeSpan Duration { get { return end - start; } }
        public bool AllDay { get { return allDay; } set { Change(ref allDay, value, "AllDay"); } }
        public string Subject { get { return subject; } set { Change(ref subject, value, "Subject"); } }
        public string Description { get { return description; } set { Change(ref description, value, "Description"); } }
        public string Location { get { return location; } set { Change(ref location, value, "Location"); } }
        public int LabelId { get { return labelId; } set { Change(ref labelId, value, "Label"); } }
        public int StatusId { get { return statusId; } set { Change(ref statusId, value, "Status"); } }
        public object ResourceId { get; internal set; }
        public Appointment RecurrencePattern { get; internal set; }
        public int RecurrenceIndex { get; internal set; }
        public IRecurrenceInfo RecurrenceInfo
        {
            get { return type == AppointmentType.Normal ? null : recurrenceInfo ?? (RecurrencePattern != null ? RecurrencePattern.RecurrenceInfo : null); }
        }

        public object GetRow(SchedulerStorageBase storage) { return Row == null || storage == null ? null : Row; }
        public object GetSourceObject(SchedulerStorageBase storage) { return GetRow(storage); }

        // In a storage: a normal event loses its row; an occurrence becomes a deleted-occurrence exception of its series;
        // a changed occurrence turns into a deleted one; a pattern goes with its exceptions.
        public void Delete() { if (Storage != null) Storage.DeleteAppointment(this); }

        void Change<T>(ref T field, T value, string mapping)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            bool split = Storage != null && Storage.PrepareChange(this);
            T old = field;
            field = value;
            if (Storage == null) return;
            if (!Storage.RaiseChanging(this)) { field = old; if (split) Storage.UndoPrepareChange(this); return; }
            Storage.WriteField(this, mapping, value);
        }

        internal void SetType(AppointmentType value) { type = value; }
        internal void SetRecurrenceInfo(RecurrenceInfo value) { recurrenceInfo = value; }
        internal void Load(DateTime s, DateTime e, string subj, string descr, string loc, bool allDay, int label, int status)
        {
            start = s; end = e < s ? s : e; subject = subj; description = descr; location = loc; this.allDay = allDay; labelId = label; statusId = status;
        }

        internal static Appointment CreateOccurrence(Appointment pattern, int index, DateTime s, DateTime e)
        {
            var o = new Appointment(AppointmentType.Occurrence, s, e) { RecurrencePattern = pattern, RecurrenceIndex = index };
            if (pattern == null) return o;
            o.Load(s, e, pattern.subject, pattern.description, pattern.location, pattern.allDay, pattern.labelId, pattern.statusId);
            o.Id = pattern.Id; o.ResourceId = pattern.ResourceId;
            foreach (var kv in pattern.CustomFields) o.CustomFields[kv.Key] = kv.Value;
            o.Storage = pattern.Storage;
            return o;
        }
        public override string ToString() { return type + " " + start.ToString("g") + " - " + end.ToString("g") + " " + subject; }
    }

    public class AppointmentBaseCollection : Collection<Appointment>
    {
        public AppointmentBaseCollection() { }
        internal AppointmentBaseCollection(IList<Appointment> items) : base(items) { }
    }

    public class AppointmentLabel
    {
        public AppointmentLabel(Color color, string displayName) { Color = color; DisplayName = displayName; }
        public Color Color { get; set; }
        public string DisplayName { get; set; }
    }
    public class AppointmentLabelCollection : Collection<AppointmentLabel> { }

    public class AppointmentCustomFieldMapping
    {
        public AppointmentCustomFieldMapping(string name, string member) { Name = name; Member = member; }
        public string Name { get; set; }
        public string Member { get; set; }   // a trailing '!' (XAF style) names the reference member itself
    }
    public class AppointmentCustomFieldMappingCollection : Collection<AppointmentCustomFieldMapping> { }

    // Names of the data-source members that feed each appointment field; unmapped or missing members read as empty.
    public class AppointmentMappingInfo
    {
        public string AppointmentId { get; set; }
        public string Start { get; set; }
        public string End { get; set; }
        public string AllDay { get; set; }
        public string Subject { get; set; }
        public string Description { get; set; }
        public string Location { get; set; }
        public string Label { get; set; }
        public string Status { get; set; }
        public string Type { get; set; }
        public string ResourceId { get; set; }
        public string RecurrenceInfo { get; set; }

        internal string MemberOf(string field)
        {
            switch (field)
            {
                case "AppointmentId": return AppointmentId;
                case "Start": return Start;
                case "End": return End;
                case "AllDay": return AllDay;
                case "Subject": return Subject;
                case "Description": return Description;
                case "Location": return Location;
                case "Label": return Label;
                case "Status": return Status;
                case "Type": return Type;
                case "ResourceId": return ResourceId;
                case "RecurrenceInfo": return RecurrenceInfo;
            }
            return null;
        }
    }
}
