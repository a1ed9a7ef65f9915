// Stand-in for the scheduler's recurrence rules (info, XML, occurrence expansion): written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Linq;

namespace DevExpress.XtraScheduler
{
    public enum RecurrenceType { Daily, Weekly, Monthly, Yearly }
    public enum RecurrenceRange { NoEndDate, OccurrenceCount, EndByDate }
    public enum WeekOfMonth { None, First, Second, Third, Fourth, Last }
    public enum DateSavingType { LocalTime, Utc }
    [Flags]
    public enum WeekDays
    {
        Sunday = 1, Monday = 2, Tuesday = 4, Wednesday = 8, Thursday = 16, Friday = 32, Saturday = 64,
        WeekendDays = Sunday | Saturday, WorkDays = Monday | Tuesday | Wednesday | Thursday | Friday, EveryDay = 127
    }

    public interface IRecurrenceInfo
    {
        Guid Id { get; set; }
        DateTime Start { get; set; }
        DateTime End { get; set; }
        RecurrenceType Type { get; set; }
        int Periodicity { get; set; }
        WeekDays WeekDays { get; set; }
        int DayNumber { get; set; }
        WeekOfMonth WeekOfMonth { get; set; }
        int Month { get; set; }
        RecurrenceRange Range { get; set; }
        int OccurrenceCount { get; set; }
    }

    // Start: first day (and time) of the series; End: last day of the series when Range is EndByDate.
    public class RecurrenceInfo : IRecurrenceInfo
    {
        int periodicity = 1;
        public RecurrenceInfo() { Id = Guid.NewGuid(); Start = End = DateTime.Today; DayNumber = 1; Month = 1; OccurrenceCount = 1; }
        public Guid Id { get; set; }
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public RecurrenceType Type { get; set; }
        public int Periodicity { get { return periodicity; } set { periodicity = Math.Max(1, value); } }
        public WeekDays WeekDays { get; set; }
        public int DayNumber { get; set; }
        public WeekOfMonth WeekOfMonth { get; set; }
        public int Month { get; set; }
        public RecurrenceRange Range { get; set; }
        public int OccurrenceCount { get; set; }
        internal int Index = -1;   // set on exception records: which occurrence of the series they replace

        internal static void Copy(IRecurrenceInfo from, IRecurrenceInfo to)
        {
            to.Id = from.Id; to.Start = from.Start; to.End = from.End; to.Type = from.Type; to.Periodicity = from.Periodicity;
            to.WeekDays = from.WeekDays; to.DayNumber = from.DayNumber; to.WeekOfMonth = from.WeekOfMonth; to.Month = from.Month;
            to.Range = from.Range; to.OccurrenceCount = from.OccurrenceCount;
        }
        internal static WeekDays DayFlag(DayOfWeek d) { return (WeekDays)(1 << (int)d); }
        internal static bool Matches(WeekDays days, DateTime d) { return (days & DayFlag(d.DayOfWeek)) != 0; }
    }

    public class TimeInterval
    {
        public TimeInterval(DateTime start, DateTime end) { Start = start; End = end < start ? start : end; }
        public DateTime Start { get; private set; }
        public DateTime End { get; private set; }
        public TimeSpan Duration { get { return End - Start; } }
        // Half-open [Start, End); an appointment of no length counts when it falls inside.
        public bool IntersectsWith(DateTime start, DateTime end)
        {
            return (start < End && end > Start) || (start == end && start >= Start && start < End) || (Start == End && start <= Start && Start < end);
        }
        public override string ToString() { return Start + " - " + End; }
    }

    public class OccurrenceCalculator
    {
        readonly IRecurrenceInfo info;
        OccurrenceCalculator(IRecurrenceInfo info) { this.info = info; }
        public static OccurrenceCalculator CreateInstance(IRecurrenceInfo info) { return new OccurrenceCalculator(info); }

        // Occurrences of the series that fall in the interval. A pattern with times of its own gives each occurrence its
        // time of day and length; one built without times (new Appointment(type)) runs from the info's Start to its End.
        public AppointmentBaseCollection CalcOccurrences(TimeInterval interval, Appointment pattern)
        {
            var result = new AppointmentBaseCollection();
            bool timed = pattern != null && pattern.HasTimes;
            TimeSpan timeOfDay = timed ? pattern.Start.TimeOfDay : info.Start.TimeOfDay;
            TimeSpan length = timed ? pattern.Duration : (info.End > info.Start ? info.End - info.Start : TimeSpan.Zero);
            DateTime limit = interval.End.Date;
            if (info.Range == RecurrenceRange.EndByDate && info.End.Date < limit) limit = info.End.Date;
            int index = 0;
            foreach (DateTime day in Days(limit))
            {
                if (info.Range == RecurrenceRange.OccurrenceCount && index >= info.OccurrenceCount) break;
                DateTime s = day + timeOfDay, e = s + length;
                if (s > interval.End) break;
                if (interval.IntersectsWith(s, e)) result.Add(Appointment.CreateOccurrence(pattern, index, s, e));
                index++;
            }
            return result;
        }

        IEnumerable<DateTime> Days(DateTime limit)
        {
            DateTime first = info.Start.Date;
            int n = Math.Max(1, info.Periodicity);
            WeekDays days = info.WeekDays == 0 ? RecurrenceInfo.DayFlag(first.DayOfWeek) : info.WeekDays;
            switch (info.Type)
            {
                case RecurrenceType.Daily:
                    bool byWeekDay = info.WeekDays != 0 && info.WeekDays != WeekDays.EveryDay;
                    for (DateTime d = first; d <= limit; d = d.AddDays(byWeekDay ? 1 : n))
                        if (!byWeekDay || RecurrenceInfo.Matches(info.WeekDays, d)) yield return d;
                    break;
                case RecurrenceType.Weekly:
                    // Weeks here are aligned to the current culture's first day of the week,
                    // whereas DevExpress takes that day from the recurrence info's own
                    // FirstDayOfWeek. For example, a series starting on a Wednesday under a
                    // Monday-first culture gives (7 + 3 - 1) % 7 = 2, so its first week begins two
                    // days earlier, on the Monday.
                    DayOfWeek firstDay = CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;
                    for (DateTime w = first.AddDays(-((7 + first.DayOfWeek - firstDay) % 7)); w <= limit; w = w.AddDays(7 * n))
                        for (int i = 0; i < 7; i++)
                        {
                            DateTime d = w.AddDays(i);
                            if (d >= first && d <= limit && RecurrenceInfo.Matches(days, d)) yield return d;
                        }
                    break;
                case RecurrenceType.Monthly:
                    for (DateTime m = new DateTime(first.Year, first.Month, 1); m <= limit; m = m.AddMonths(n))
                    {
                        DateTime? d = DayInMonth(m, days);
                        if (d.HasValue && d.Value >= first && d.Value <= limit) yield return d.Value;
                    }
                    break;
                default:
                    int month = info.Month >= 1 && info.Month <= 12 ? info.Month : first.Month;
                    for (int y = first.Year; y <= limit.Year && y <= 9998; y += n)
                    {
                        DateTime? d = DayInMonth(new DateTime(y, month, 1), days);
                        if (d.HasValue && d.Value >= first && d.Value <= limit) yield return d.Value;
                    }
                    break;
            }
        }

        // Day DayNumber of the month (the last day when the month is shorter), or the first..fourth/last matching week day.
        DateTime? DayInMonth(DateTime month, WeekDays days)
        {
            int count = DateTime.DaysInMonth(month.Year, month.Month);
            if (info.WeekOfMonth == WeekOfMonth.None) return month.AddDays(Math.Min(Math.Max(1, info.DayNumber), count) - 1);
            List<DateTime> matching = Enumerable.Range(0, count).Select(i => month.AddDays(i)).Where(d => RecurrenceInfo.Matches(days, d)).ToList();
            if (matching.Count == 0) return null;
            if (info.WeekOfMonth == WeekOfMonth.Last) return matching[matching.Count - 1];
            int k = (int)info.WeekOfMonth - 1;
            return k < matching.Count ? matching[k] : (DateTime?)null;
        }
    }
}

namespace DevExpress.XtraScheduler.Xml
{
    // The stand-in's own format: <RecurrenceInfo Id=".." Start=".." End=".." Type=".." Periodicity=".." WeekDays=".."
    // DayNumber=".." WeekOfMonth=".." Month=".." Range=".." OccurrenceCount=".." />; exceptions carry only Id and Index.
    public static class RecurrenceInfoXmlPersistenceHelper
    {
        public static RecurrenceInfo ObjectFromXml(string xml, DateSavingType dateSavingType)
        {
            if (string.IsNullOrWhiteSpace(xml)) return null;
            try
            {
                XElement e = XElement.Parse(xml);
                if (e.Name.LocalName != "RecurrenceInfo") return null;
                var r = new RecurrenceInfo();
                Func<string, string> a = n => (string)e.Attribute(n);
                if (a("Id") != null) r.Id = Guid.Parse(a("Id"));
                if (a("Start") != null) r.Start = ReadDate(a("Start"), dateSavingType);
                r.End = a("End") != null ? ReadDate(a("End"), dateSavingType) : r.Start;
                if (a("Type") != null) r.Type = (RecurrenceType)Enum.Parse(typeof(RecurrenceType), a("Type"));
                if (a("Periodicity") != null) r.Periodicity = int.Parse(a("Periodicity"), CultureInfo.InvariantCulture);
                if (a("WeekDays") != null) r.WeekDays = (WeekDays)Enum.Parse(typeof(WeekDays), a("WeekDays"));
                if (a("DayNumber") != null) r.DayNumber = int.Parse(a("DayNumber"), CultureInfo.InvariantCulture);
                if (a("WeekOfMonth") != null) r.WeekOfMonth = (WeekOfMonth)Enum.Parse(typeof(WeekOfMonth), a("WeekOfMonth"));
                if (a("Month") != null) r.Month = int.Parse(a("Month"), CultureInfo.InvariantCulture);
                if (a("Range") != null) r.Range = (RecurrenceRange)Enum.Parse(typeof(RecurrenceRange), a("Range"));
                if (a("OccurrenceCount") != null) r.OccurrenceCount = int.Parse(a("OccurrenceCount"), CultureInfo.InvariantCulture);
                if (a("Index") != null) r.Index = int.Parse(a("Index"), CultureInfo.InvariantCulture);
                return r;
            }
            catch (Exception ex) when (ex is FormatException || ex is ArgumentException || ex is System.Xml.XmlException || ex is OverflowException)
            {
                return null;
            }
        }

        public static string ObjectToXml(IRecurrenceInfo info, DateSavingType dateSavingType)
        {
            if (info == null) return null;
            if (info.Id == Guid.Empty) info.Id = Guid.NewGuid();
            return new XElement("RecurrenceInfo",
                new XAttribute("Id", info.Id.ToString()),
                new XAttribute("Start", WriteDate(info.Start, dateSavingType)),
                new XAttribute("End", WriteDate(info.End, dateSavingType)),
                new XAttribute("Type", info.Type),
                new XAttribute("Periodicity", info.Periodicity),
                new XAttribute("WeekDays", info.WeekDays),
                new XAttribute("DayNumber", info.DayNumber),
                new XAttribute("WeekOfMonth", info.WeekOfMonth),
                new XAttribute("Month", info.Month),
                new XAttribute("Range", info.Range),
                new XAttribute("OccurrenceCount", info.OccurrenceCount)).ToString(SaveOptions.DisableFormatting);
        }

        internal static string ExceptionXml(Guid patternId, int index)
        {
            return new XElement("RecurrenceInfo", new XAttribute("Id", patternId.ToString()), new XAttribute("Index", index)).ToString(SaveOptions.DisableFormatting);
        }

        static DateTime ReadDate(string s, DateSavingType t)
        {
            DateTime d = DateTime.Parse(s, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            return t == DateSavingType.Utc ? DateTime.SpecifyKind(d, DateTimeKind.Utc).ToLocalTime() : DateTime.SpecifyKind(d, DateTimeKind.Unspecified);
        }
        static string WriteDate(DateTime d, DateSavingType t)
        {
            if (t == DateSavingType.Utc) d = d.Kind == DateTimeKind.Utc ? d : DateTime.SpecifyKind(d, DateTimeKind.Local).ToUniversalTime();
            return DateTime.SpecifyKind(d, DateTimeKind.Unspecified).ToString("s", CultureInfo.InvariantCulture);
        }
    }
}
