// Stand-in for the CronExpressionDescriptor package (not served here): ExpressionDescriptor.GetDescription
// checks a cron expression (5, 6 or 7 fields: [seconds] minutes hours day-of-month month day-of-week
// [year]) and describes its fields in words, in Danish for a "da" locale and in English otherwise.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CronExpressionDescriptor
{
    public class Options
    {
        /// <summary>Also says "every day" when no day is restricted.</summary>
        public bool Verbose { get; set; }

        /// <summary>A culture name such as "da-DK" or "en-US".</summary>
        public string Locale { get; set; }
    }

    public static class ExpressionDescriptor
    {
        private enum Part { Second, Minute, Hour, DayOfMonth, Month, DayOfWeek, Year }

        private static readonly string[] MonthNames = { "JAN", "FEB", "MAR", "APR", "MAY", "JUN", "JUL", "AUG", "SEP", "OCT", "NOV", "DEC" };
        private static readonly string[] DayNames = { "SUN", "MON", "TUE", "WED", "THU", "FRI", "SAT" };
        private static readonly int[] Min = { 0, 0, 0, 1, 1, 0, 1970 };
        private static readonly int[] Max = { 59, 59, 23, 31, 12, 7, 2099 };

        /// <summary>The expression in words; a FormatException for an expression that is not valid.</summary>
        public static string GetDescription(string expression, Options options)
        {
            var f = Parse(expression);
            var w = Words.For(options?.Locale);
            var parts = new List<string>();

            if (IsNumber(f[0]) && IsNumber(f[1]) && IsNumber(f[2]))
                parts.Add(string.Format(w.AtTime, Time(f[2], f[1], f[0])));
            else
            {
                if (f[0] != "0") parts.Add(Unit(f[0], w.EverySecond, w.EveryNSeconds, w.StartingAtSecond, w.SecondsRange, w.AtSeconds, w));
                if (f[1] != "*" || f[0] == "0") parts.Add(Unit(f[1], w.EveryMinute, w.EveryNMinutes, w.StartingAtMinute, w.MinutesRange, w.AtMinutes, w));
                if (f[2] != "*" || (f[1] != "*" && !f[1].Contains("/"))) parts.Add(Hours(f[2], f[1], w));
            }

            var dayOfMonth = DayOfMonth(f[3], w);
            var dayOfWeek = DayOfWeek(f[5], w);
            if (dayOfMonth != null) parts.Add(dayOfMonth);
            if (dayOfWeek != null) parts.Add(dayOfWeek);
            if (dayOfMonth == null && dayOfWeek == null && options != null && options.Verbose) parts.Add(w.EveryDay);
            var month = Range(f[4], Part.Month, w.EveryNMonths, w.OnlyIn, w, v => w.Culture.DateTimeFormat.GetMonthName(v));
            if (month != null) parts.Add(month);
            var year = Range(f[6], Part.Year, w.EveryNYears, w.OnlyIn, w, v => v.ToString(CultureInfo.InvariantCulture));
            if (year != null) parts.Add(year);

            var text = string.Join(", ", parts.Where(p => !string.IsNullOrEmpty(p)));
            return text.Length == 0 ? text : char.ToUpper(text[0], w.Culture) + text.Substring(1);
        }

        private static string[] Parse(string expression)
        {
            if (string.IsNullOrWhiteSpace(expression)) throw new FormatException("The cron expression is empty.");
            var p = expression.Trim().ToUpperInvariant().Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
            string[] f;
            if (p.Length == 5) f = new[] { "0" }.Concat(p).Concat(new[] { "*" }).ToArray();
            else if (p.Length == 6) f = p.Concat(new[] { "*" }).ToArray();
            else if (p.Length == 7) f = p;
            else throw new FormatException($"The cron expression \"{expression}\" has {p.Length} fields; 5, 6 or 7 are expected.");
            for (var i = 0; i < 7; i++)
                if (!Valid(f[i], (Part)i)) throw new FormatException($"The cron expression \"{expression}\" has an invalid {(Part)i} field \"{f[i]}\".");
            return f;
        }

        private static bool Valid(string field, Part part)
        {
            foreach (var token in field.Split(','))
            {
                if (token == "*" || (token == "?" && (part == Part.DayOfMonth || part == Part.DayOfWeek))) continue;
                if (part == Part.DayOfMonth && (token == "L" || token == "LW" || (token.EndsWith("W") && IsValue(token.TrimEnd('W'), part)))) continue;
                if (part == Part.DayOfWeek && (token == "L" || (token.EndsWith("L") && IsValue(token.TrimEnd('L'), part)))) continue;
                if (part == Part.DayOfWeek && token.Contains("#"))
                {
                    var nth = token.Split('#');
                    if (nth.Length == 2 && IsValue(nth[0], part) && int.TryParse(nth[1], out var k) && k >= 1 && k <= 5) continue;
                    return false;
                }
                var step = token.Split('/');
                if (step.Length > 2) return false;
                if (step.Length == 2 && (!int.TryParse(step[1], out var n) || n <= 0)) return false;
                if (step.Length == 2 && step[0] == "*") continue;
                var range = step[0].Split('-');
                if (range.Length > 2 || !range.All(r => IsValue(r, part))) return false;
                if (range.Length == 2 && Value(range[0], part) > Value(range[1], part)) return false;
            }
            return true;
        }

        private static bool IsValue(string text, Part part) { var v = Value(text, part); return v >= Min[(int)part] && v <= Max[(int)part]; }

        /// <summary>The number a field value stands for; month and day names count too; -1 otherwise.</summary>
        private static int Value(string text, Part part)
        {
            if (int.TryParse(text, NumberStyles.None, CultureInfo.InvariantCulture, out var v)) return v;
            if (part == Part.Month && Array.IndexOf(MonthNames, text) >= 0) return Array.IndexOf(MonthNames, text) + 1;
            if (part == Part.DayOfWeek && Array.IndexOf(DayNames, text) >= 0) return Array.IndexOf(DayNames, text);
            return -1;
        }

        private static bool IsNumber(string text) { return text.All(char.IsDigit); }

        private static string Time(string hour, string minute, string second)
        {
            var t = int.Parse(hour).ToString("00") + ":" + int.Parse(minute).ToString("00");
            return second == "0" ? t : t + ":" + int.Parse(second).ToString("00");
        }

        private static string List(IEnumerable<string> items, Words w)
        {
            var list = items.ToList();
            return list.Count < 2 ? list.FirstOrDefault() ?? "" : string.Join(", ", list.Take(list.Count - 1)) + " " + w.And + " " + list.Last();
        }

        /// <summary>Seconds or minutes: every, every n, a range or listed values.</summary>
        private static string Unit(string field, string every, string everyN, string startingAt, string range, string at, Words w)
        {
            if (field == "*") return every;
            var step = field.Split('/');
            if (step.Length == 2)
            {
                var text = string.Format(everyN, step[1]);
                return step[0] == "*" || step[0] == "0" ? text : text + ", " + string.Format(startingAt, step[0]);
            }
            var r = field.Split('-');
            if (r.Length == 2) return string.Format(range, r[0], r[1]);
            return string.Format(at, List(field.Split(','), w));
        }

        private static string Hours(string field, string minute, Words w)
        {
            if (field == "*") return w.EveryHour;
            var step = field.Split('/');
            if (step.Length == 2)
            {
                var text = string.Format(w.EveryNHours, step[1]);
                return step[0] == "*" || step[0] == "0" ? text : text + ", " + string.Format(w.StartingAtTime, Time(step[0].Split('-')[0], "0", "0"));
            }
            var r = field.Split('-');
            if (r.Length == 2) return string.Format(w.BetweenTimes, Time(r[0], "0", "0"), Time(r[1], "59", "0"));
            if (IsNumber(field) && !IsNumber(minute)) return string.Format(w.BetweenTimes, Time(field, "0", "0"), Time(field, "59", "0"));
            var minutes = IsNumber(minute) ? minute : "0";
            return string.Format(w.AtTimes, List(field.Split(',').Select(h => Time(h, minutes, "0")), w));
        }

        private static string DayOfMonth(string field, Words w)
        {
            if (field == "*" || field == "?") return null;
            if (field == "L") return w.LastDay;
            if (field == "LW") return w.LastWeekday;
            if (field.EndsWith("W")) return string.Format(w.NearestWeekday, field.TrimEnd('W'));
            var step = field.Split('/');
            if (step.Length == 2)
            {
                var text = step[1] == "1" ? w.EveryDay : string.Format(w.EveryNDays, step[1]);
                return step[0] == "*" || step[0] == "1" ? text : text + ", " + string.Format(w.StartingOnDay, step[0]);
            }
            var r = field.Split('-');
            if (r.Length == 2) return string.Format(w.DaysRange, r[0], r[1]);
            return string.Format(w.OnDays, List(field.Split(',').Select(d => d == "L" ? w.Last : d), w));
        }

        private static string DayName(string text, Words w) { return w.Culture.DateTimeFormat.GetDayName((System.DayOfWeek)(Value(text, Part.DayOfWeek) % 7)); }

        private static string DayOfWeek(string field, Words w)
        {
            if (field == "*" || field == "?") return null;
            if (field.EndsWith("L") && field.Length > 1) return string.Format(w.LastDayOfWeek, DayName(field.TrimEnd('L'), w));
            if (field == "L") return string.Format(w.OnlyOn, DayName("6", w));
            if (field.Contains("#"))
            {
                var nth = field.Split('#');
                return string.Format(w.NthDayOfWeek, w.Ordinals[int.Parse(nth[1]) - 1], DayName(nth[0], w));
            }
            return Range(field, Part.DayOfWeek, w.EveryNDaysOfWeek, w.OnlyOn, w, v => DayName(v.ToString(), w));
        }

        /// <summary>Months, weekdays or years: every n, a range or listed values, named by name.</summary>
        private static string Range(string field, Part part, string everyN, string only, Words w, Func<int, string> name)
        {
            if (field == "*") return null;
            var step = field.Split('/');
            if (step.Length == 2)
            {
                var text = string.Format(everyN, step[1]);
                return step[0] == "*" ? text : text + ", " + string.Format(w.StartingIn, name(Value(step[0].Split('-')[0], part)));
            }
            var r = field.Split('-');
            if (r.Length == 2 && !field.Contains(",")) return string.Format(w.RangeOf, name(Value(r[0], part)), name(Value(r[1], part)));
            return string.Format(only, List(field.Split(',').Select(v => v.Contains("-")
                ? string.Format(w.RangeOf, name(Value(v.Split('-')[0], part)), name(Value(v.Split('-')[1], part)))
                : name(Value(v, part))), w));
        }

        private sealed class Words
        {
            public CultureInfo Culture;
            public string AtTime, EverySecond, EveryMinute, EveryHour, EveryDay, EveryNSeconds, EveryNMinutes, EveryNHours, EveryNDays,
                EveryNMonths, EveryNYears, EveryNDaysOfWeek, StartingAtSecond, StartingAtMinute, StartingAtTime, StartingOnDay, StartingIn,
                SecondsRange, MinutesRange, AtSeconds, AtMinutes, BetweenTimes, AtTimes, LastDay, LastWeekday, NearestWeekday, DaysRange,
                OnDays, Last, LastDayOfWeek, NthDayOfWeek, OnlyOn, OnlyIn, RangeOf, And;
            public string[] Ordinals;

            public static Words For(string locale)
            {
                return (locale ?? "").StartsWith("da", StringComparison.OrdinalIgnoreCase) ? Danish : English;
            }

            private static readonly Words English = new Words
            {
                Culture = new CultureInfo("en-US"), AtTime = "At {0}", EverySecond = "every second", EveryMinute = "every minute", EveryHour = "every hour",
                EveryDay = "every day", EveryNSeconds = "every {0} seconds", EveryNMinutes = "every {0} minutes", EveryNHours = "every {0} hours",
                EveryNDays = "every {0} days", EveryNMonths = "every {0} months", EveryNYears = "every {0} years", EveryNDaysOfWeek = "every {0} days of the week",
                StartingAtSecond = "starting at second {0}", StartingAtMinute = "starting at minute {0}", StartingAtTime = "starting at {0}",
                StartingOnDay = "starting on day {0} of the month", StartingIn = "starting in {0}", SecondsRange = "seconds {0} through {1} past the minute",
                MinutesRange = "minutes {0} through {1} past the hour", AtSeconds = "at {0} seconds past the minute", AtMinutes = "at {0} minutes past the hour",
                BetweenTimes = "between {0} and {1}", AtTimes = "at {0}", LastDay = "on the last day of the month", LastWeekday = "on the last weekday of the month",
                NearestWeekday = "on the weekday nearest day {0} of the month", DaysRange = "between day {0} and {1} of the month", OnDays = "on day {0} of the month",
                Last = "the last day", LastDayOfWeek = "on the last {0} of the month", NthDayOfWeek = "on the {0} {1} of the month", OnlyOn = "only on {0}",
                OnlyIn = "only in {0}", RangeOf = "{0} through {1}", And = "and", Ordinals = new[] { "first", "second", "third", "fourth", "fifth" }
            };

            private static readonly Words Danish = new Words
            {
                Culture = new CultureInfo("da-DK"), AtTime = "Kl. {0}", EverySecond = "hvert sekund", EveryMinute = "hvert minut", EveryHour = "hver time",
                EveryDay = "hver dag", EveryNSeconds = "hvert {0}. sekund", EveryNMinutes = "hvert {0}. minut", EveryNHours = "hver {0}. time",
                EveryNDays = "hver {0}. dag", EveryNMonths = "hver {0}. måned", EveryNYears = "hvert {0}. år", EveryNDaysOfWeek = "hver {0}. ugedag",
                StartingAtSecond = "startende ved sekund {0}", StartingAtMinute = "startende ved minut {0}", StartingAtTime = "startende kl. {0}",
                StartingOnDay = "startende på dag {0} i måneden", StartingIn = "startende i {0}", SecondsRange = "sekund {0} til {1} efter minuttet",
                MinutesRange = "minut {0} til {1} efter timen", AtSeconds = "ved sekund {0} efter minuttet", AtMinutes = "ved minut {0} efter timen",
                BetweenTimes = "mellem kl. {0} og {1}", AtTimes = "kl. {0}", LastDay = "på den sidste dag i måneden", LastWeekday = "på den sidste hverdag i måneden",
                NearestWeekday = "på hverdagen nærmest dag {0} i måneden", DaysRange = "mellem dag {0} og {1} i måneden", OnDays = "på dag {0} i måneden",
                Last = "den sidste dag", LastDayOfWeek = "på den sidste {0} i måneden", NthDayOfWeek = "på den {0} {1} i måneden", OnlyOn = "kun {0}",
                OnlyIn = "kun i {0}", RangeOf = "{0} til {1}", And = "og", Ordinals = new[] { "første", "anden", "tredje", "fjerde", "femte" }
            };
        }
    }
}
