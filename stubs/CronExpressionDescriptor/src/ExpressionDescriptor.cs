// Stand-in for the CronExpressionDescriptor package (not served here), written from its callers in 002
// (CronEditor, CronUtility): ExpressionDescriptor.GetDescription reads the 7-field expressions CronEditor
// builds (seconds minutes hours day-of-month month day-of-week year) and says when they fire, in Danish for
// a "da" locale and in English otherwise; any other expression is a FormatException.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CronExpressionDescriptor
{
    public class Options
    {
        /// <summary>Taken for the callers' sake; the descriptions here always name the days.</summary>
        public bool Verbose { get; set; }

        /// <summary>A culture name such as "da-DK" or "en-US".</summary>
        public string Locale { get; set; }
    }

    public static class ExpressionDescriptor
    {
        private static readonly string[] Months = { "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };
        private static readonly string[] Days = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };

        /// <summary>The expression in words; a FormatException for an expression CronEditor does not build.</summary>
        public static string GetDescription(string expression, Options options)
        {
            var f = (expression ?? "").Trim().ToUpperInvariant().Split(' ');
            if (f.Length != 7 || f[6] != "*") throw Invalid(expression);
            var w = (options?.Locale ?? "").StartsWith("da", StringComparison.OrdinalIgnoreCase) ? Words.Danish : Words.English;

            // The time of day: every n minutes round the clock, every n hours from a time, or a fixed time.
            var second = Number(f[0], 0, 59);
            var repeats = f[2] == "*" || f[2].Contains("/");
            string time;
            if (f[2] == "*")
            {
                var n = Step(f[1], "0", 59);
                time = n == 1 ? w.EveryMinute : string.Format(w.EveryMinutes, n);
            }
            else
            {
                var hour = f[2].Split('/');
                if (hour.Length > 2) throw Invalid(f[2]);
                var at = Clock(Number(hour[0], 0, 23), Number(f[1], 0, 59), second);
                var n = hour.Length == 2 ? Number(hour[1], 1, 23) : 0;
                time = string.Format(n == 0 ? w.At : n == 1 ? w.EveryHour : w.EveryHours, at, n);
            }

            // The days: checked weekdays (the editor leaves the field empty when none is), every n-th day of the
            // month, listed days of the month (L the last), or every day; then the months, if not all.
            var months = f[4] == "*" ? null : List(f[4].Split(',').Select(m => w.Culture.DateTimeFormat.GetMonthName(Month(m))), w);
            var inMonths = months == null ? "" : string.Format(w.In, months);
            string days;
            if (f[3] == "?")
                days = f[5] == "" ? w.EveryDay + inMonths
                    : string.Format(w.EveryWeekday, List(f[5].Split(',').Select(d => w.Culture.DateTimeFormat.GetDayName(Day(d))), w)) + inMonths;
            else if (f[5] != "?") throw Invalid(f[5]);
            else if (f[3] == "*") days = w.EveryDay + inMonths;
            else if (f[3].Contains("/"))
            {
                var n = Step(f[3], "1", 31);
                days = (n == 1 ? w.EveryDay : string.Format(w.EveryNthDay, w.Ordinal(n))) + inMonths;
            }
            else days = string.Format(w.OnDays, List(f[3].Split(',').Select(d => d == "L" ? w.LastDay : w.Ordinal(Number(d, 1, 31))), w), months ?? w.EveryMonth);

            var text = !repeats ? days + " " + time : days == w.EveryDay ? time : time + ", " + days;
            return char.ToUpper(text[0], w.Culture) + text.Substring(1);
        }

        private static FormatException Invalid(string part)
        {
            return new FormatException($"The cron stand-in does not read \"{part}\": it reads the expressions CronEditor builds.");
        }

        private static int Number(string text, int min, int max)
        {
            if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var v) && v >= min && v <= max) return v;
            throw Invalid(text);
        }

        /// <summary>The n of a "start/n" field whose start must be the given one.</summary>
        private static int Step(string field, string start, int max)
        {
            var p = field.Split('/');
            if (p.Length != 2 || p[0] != start) throw Invalid(field);
            return Number(p[1], 1, max);
        }

        private static int Month(string text)
        {
            var i = Array.IndexOf(Months, text);
            return i >= 0 ? i + 1 : Number(text, 1, 12);
        }

        private static DayOfWeek Day(string text)
        {
            var i = Array.IndexOf(Days, text);
            if (i < 0) throw Invalid(text);
            return (DayOfWeek)i;
        }

        private static string Clock(int hour, int minute, int second)
        {
            return second == 0 ? $"{hour:00}:{minute:00}" : $"{hour:00}:{minute:00}:{second:00}";
        }

        private static string List(IEnumerable<string> items, Words w)
        {
            var a = items.ToArray();
            return a.Length == 1 ? a[0] : string.Join(", ", a.Take(a.Length - 1)) + " " + w.And + " " + a.Last();
        }

        private sealed class Words
        {
            public CultureInfo Culture;
            public Func<int, string> Ordinal;
            // At/EveryHour/EveryHours take the time as {0}, EveryHours the count as {1}.
            public string At, EveryMinute, EveryMinutes, EveryHour, EveryHours, EveryDay, EveryNthDay, EveryWeekday, OnDays, EveryMonth, In, LastDay, And;

            public static readonly Words English = new Words
            {
                Culture = new CultureInfo("en-US"),
                Ordinal = n => n + (n / 10 == 1 ? "th" : n % 10 == 1 ? "st" : n % 10 == 2 ? "nd" : n % 10 == 3 ? "rd" : "th"),
                At = "at {0}", EveryMinute = "every minute", EveryMinutes = "every {0} minutes", EveryHour = "every hour from {0}",
                EveryHours = "every {1} hours from {0}", EveryDay = "every day", EveryNthDay = "every {0} day of the month",
                EveryWeekday = "every {0}", OnDays = "on the {0} of {1}", EveryMonth = "every month", In = " in {0}", LastDay = "last day", And = "and"
            };

            public static readonly Words Danish = new Words
            {
                Culture = new CultureInfo("da-DK"),
                Ordinal = n => n + ".",
                At = "kl. {0}", EveryMinute = "hvert minut", EveryMinutes = "hvert {0}. minut", EveryHour = "hver time fra kl. {0}",
                EveryHours = "hver {1}. time fra kl. {0}", EveryDay = "hver dag", EveryNthDay = "hver {0} dag i måneden",
                EveryWeekday = "hver {0}", OnDays = "den {0} i {1}", EveryMonth = "hver måned", In = " i {0}", LastDay = "sidste dag", And = "og"
            };
        }
    }
}
