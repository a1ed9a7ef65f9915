// Stand-in for the scheduler's recurrence description (English text, time zone, localizer strings): written from the callers in BeltaTia.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using DevExpress.XtraScheduler.Localization;

namespace DevExpress.XtraScheduler
{
    public enum TimeZoneId { CentralBrazilian }

    public class TimeZoneHelper
    {
        public TimeZoneHelper(TimeZoneId id) { Id = id; TimeZone = Find(id); }
        public TimeZoneId Id { get; private set; }
        public TimeZoneInfo TimeZone { get; private set; }

        // Local (machine) time to the helper's time zone.
        public DateTime FromLocal(DateTime local)
        {
            try { return TimeZoneInfo.ConvertTime(DateTime.SpecifyKind(local, DateTimeKind.Unspecified), TimeZoneInfo.Local, TimeZone); }
            catch (ArgumentException) { return local; }
        }

        static TimeZoneInfo Find(TimeZoneId id)
        {
            foreach (string name in new[] { "America/Cuiaba", "Central Brazilian Standard Time" })
                try { return TimeZoneInfo.FindSystemTimeZoneById(name); }
                catch (TimeZoneNotFoundException) { }
                catch (InvalidTimeZoneException) { }
            return TimeZoneInfo.CreateCustomTimeZone("Central Brazilian", TimeSpan.FromHours(-4), "Central Brazilian", "Central Brazilian");
        }
    }
}

namespace DevExpress.XtraScheduler.Localization
{
    public enum SchedulerStringId
    {
        RecurrenceControl_AbbrYearEvery, RecurrenceControl_AbbrYearNthMonth,
        Description_EveryDay, Description_EveryNDays, Description_EveryWeekday, Description_EveryWeekend,
        Description_EveryWeekOn, Description_EveryNWeeksOn, Description_DayOfEveryMonth, Description_DayOfEveryNMonths,
        Description_WeekDayOfEveryMonth, Description_WeekDayOfEveryNMonths, Description_YearDay, Description_YearWeekDay,
        Description_TimeRange, Description_AllDay, Description_RangeEndByDate, Description_RangeNoEndDate, Description_RangeCount,
        Description_And, Description_Day, Description_Weekday, Description_WeekendDay,
        Description_First, Description_Second, Description_Third, Description_Fourth, Description_Last
    }

    // English texts of the description, in the words the project's word-by-word translation knows where it has them.
    public static class SchedulerLocalizer
    {
        static readonly Dictionary<SchedulerStringId, string> strings = new Dictionary<SchedulerStringId, string>
        {
            { SchedulerStringId.RecurrenceControl_AbbrYearEvery, "every year" },
            { SchedulerStringId.RecurrenceControl_AbbrYearNthMonth, "every {0} years" },
            { SchedulerStringId.Description_EveryDay, "every day" },
            { SchedulerStringId.Description_EveryNDays, "every {0} days" },
            { SchedulerStringId.Description_EveryWeekday, "every weekday" },
            { SchedulerStringId.Description_EveryWeekend, "every weekend" },
            { SchedulerStringId.Description_EveryWeekOn, "every week {0}" },
            { SchedulerStringId.Description_EveryNWeeksOn, "every {0} week {1}" },
            { SchedulerStringId.Description_DayOfEveryMonth, "day {0} of every month" },
            { SchedulerStringId.Description_DayOfEveryNMonths, "day {0} of every {1} months" },
            { SchedulerStringId.Description_WeekDayOfEveryMonth, "the {0} {1} of every month" },
            { SchedulerStringId.Description_WeekDayOfEveryNMonths, "the {0} {1} of every {2} months" },
            { SchedulerStringId.Description_YearDay, "{0} {1}" },
            { SchedulerStringId.Description_YearWeekDay, "the {0} {1} of {2}" },
            { SchedulerStringId.Description_TimeRange, "from {0:HH:mm} to {1:HH:mm}" },
            { SchedulerStringId.Description_AllDay, "All day" },
            { SchedulerStringId.Description_RangeEndByDate, "from {0:d} to {1:d}" },
            { SchedulerStringId.Description_RangeNoEndDate, "from {0:d} to unspecified" },
            { SchedulerStringId.Description_RangeCount, "from {0:d} for {1} occurrences" },
            { SchedulerStringId.Description_And, "and" },
            { SchedulerStringId.Description_Day, "day" },
            { SchedulerStringId.Description_Weekday, "weekday" },
            { SchedulerStringId.Description_WeekendDay, "weekend" },
            { SchedulerStringId.Description_First, "first" },
            { SchedulerStringId.Description_Second, "second" },
            { SchedulerStringId.Description_Third, "third" },
            { SchedulerStringId.Description_Fourth, "fourth" },
            { SchedulerStringId.Description_Last, "last" },
        };
        /// <summary>
        /// Always answers from this fixed English table, so the description never follows the
        /// user's language; the library's SchedulerLocalizer.GetString reads from the active
        /// localizer, which an application can replace with one of its own.
        /// </summary>
        public static string GetString(SchedulerStringId id) { string s; return strings.TryGetValue(id, out s) ? s : id.ToString(); }
    }
}

namespace DevExpress.XtraScheduler.Native
{
    // "<pattern> <time> <range>", e.g. "every 2 week Monday and Wednesday from 08:00 to 09:30 from 04/03/2024 to 30/04/2024";
    // times are shown in the helper's time zone, week days and months by their English names.
    public class RecurrenceDescriptionBuilder
    {
        readonly Appointment appointment;
        readonly TimeZoneHelper timeZone;
        readonly DayOfWeek firstDayOfWeek;
        RecurrenceDescriptionBuilder(Appointment appointment, TimeZoneHelper timeZone, DayOfWeek firstDayOfWeek)
        {
            this.appointment = appointment; this.timeZone = timeZone; this.firstDayOfWeek = firstDayOfWeek;
        }
        public static RecurrenceDescriptionBuilder CreateInstance(Appointment appointment, TimeZoneHelper timeZone, DayOfWeek firstDayOfWeek)
        {
            return new RecurrenceDescriptionBuilder(appointment, timeZone, firstDayOfWeek);
        }

        static string L(SchedulerStringId id, params object[] args) { return string.Format(CultureInfo.CurrentCulture, SchedulerLocalizer.GetString(id), args); }

        public string BuildString()
        {
            IRecurrenceInfo r = appointment.RecurrenceInfo;
            if (r == null) return "";
            DateTime start = timeZone != null ? timeZone.FromLocal(appointment.Start) : appointment.Start;
            DateTime end = timeZone != null ? timeZone.FromLocal(appointment.End) : appointment.End;
            string time = appointment.AllDay ? L(SchedulerStringId.Description_AllDay) : L(SchedulerStringId.Description_TimeRange, start, end);
            string range = r.Range == RecurrenceRange.EndByDate ? L(SchedulerStringId.Description_RangeEndByDate, r.Start, r.End)
                : r.Range == RecurrenceRange.OccurrenceCount ? L(SchedulerStringId.Description_RangeCount, r.Start, r.OccurrenceCount)
                : L(SchedulerStringId.Description_RangeNoEndDate, r.Start);
            return Pattern(r) + " " + time + " " + range;
        }

        string Pattern(IRecurrenceInfo r)
        {
            int n = r.Periodicity;
            WeekDays days = r.WeekDays == 0 ? (WeekDays)(1 << (int)r.Start.DayOfWeek) : r.WeekDays;
            switch (r.Type)
            {
                case RecurrenceType.Daily:
                    if (r.WeekDays == WeekDays.WorkDays) return L(SchedulerStringId.Description_EveryWeekday);
                    if (r.WeekDays == WeekDays.WeekendDays) return L(SchedulerStringId.Description_EveryWeekend);
                    return n == 1 ? L(SchedulerStringId.Description_EveryDay) : L(SchedulerStringId.Description_EveryNDays, n);
                case RecurrenceType.Weekly:
                    return n == 1 ? L(SchedulerStringId.Description_EveryWeekOn, Days(days)) : L(SchedulerStringId.Description_EveryNWeeksOn, n, Days(days));
                case RecurrenceType.Monthly:
                    if (r.WeekOfMonth == WeekOfMonth.None)
                        return n == 1 ? L(SchedulerStringId.Description_DayOfEveryMonth, r.DayNumber) : L(SchedulerStringId.Description_DayOfEveryNMonths, r.DayNumber, n);
                    return n == 1 ? L(SchedulerStringId.Description_WeekDayOfEveryMonth, Week(r.WeekOfMonth), Days(days))
                        : L(SchedulerStringId.Description_WeekDayOfEveryNMonths, Week(r.WeekOfMonth), Days(days), n);
                default:
                    string month = CultureInfo.InvariantCulture.DateTimeFormat.GetMonthName(r.Month >= 1 && r.Month <= 12 ? r.Month : r.Start.Month);
                    string day = r.WeekOfMonth == WeekOfMonth.None ? L(SchedulerStringId.Description_YearDay, month, r.DayNumber)
                        : L(SchedulerStringId.Description_YearWeekDay, Week(r.WeekOfMonth), Days(days), month);
                    // the same choice as OrdemServico.GetAbbrYearsStringId
                    return day + " " + L(n == 1 ? SchedulerStringId.RecurrenceControl_AbbrYearEvery : SchedulerStringId.RecurrenceControl_AbbrYearNthMonth, n);
            }
        }

        static string Week(WeekOfMonth w) { return L(SchedulerStringId.Description_First + ((int)w - 1)); }

        string Days(WeekDays days)
        {
            if (days == WeekDays.EveryDay) return L(SchedulerStringId.Description_Day);
            if (days == WeekDays.WorkDays) return L(SchedulerStringId.Description_Weekday);
            if (days == WeekDays.WeekendDays) return L(SchedulerStringId.Description_WeekendDay);
            List<string> names = Enumerable.Range(0, 7).Select(i => (DayOfWeek)(((int)firstDayOfWeek + i) % 7))
                .Where(d => (days & (WeekDays)(1 << (int)d)) != 0).Select(d => CultureInfo.InvariantCulture.DateTimeFormat.GetDayName(d)).ToList();
            if (names.Count == 1) return names[0];
            return string.Join(", ", names.Take(names.Count - 1)) + " " + L(SchedulerStringId.Description_And) + " " + names[names.Count - 1];
        }
    }
}
