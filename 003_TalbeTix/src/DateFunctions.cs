/*
 * Provides date arithmetic for a business calendar: week numbers, Easter-based holidays, bank-day
 * tests and adjustments, parsing of typed dates and relative date commands, and periodic term
 * dates. ErBankDag joins IsWeekend with IsDKHolyDay, which finds movable holidays by their
 * distance from GetEastern. GetBankDatoKonvention and the B unit of RelativeDate both step through
 * days with it. Text enters at ValidateDateCommandStr, which tries ValidateDateCommand first and
 * falls back to ValidateDateStr when that returns DateTime.MinValue. The only instance state is
 * ArbejdsDato, and GetNextTermin and GetLastTermin walk a schedule that TerminDato builds from a
 * fixed start date.
 */
using System;
using System.Text;

namespace TalbeTix
{
	public class DateFunctions
	{
        public string CopyRights()
        {
            return "All rights reserved Norvale Data as";
        }

        public string Version()
        {
            return "1.0.0.0";
        }

        /// <summary>
        /// Set once when the object is created and not assigned again in this class.
        /// ValidateDateCommand uses it as the base for commands starting with A, so two instances
        /// created at different times give different results for the same command.
        /// </summary>
        private DateTime ArbejdsDato = System.DateTime.Now;

        private enum HelligdagePaaske
        {
            hdSkaerTorsdag,
            hdLangFredag,
            hd2Paaskedag,
            hdBededag,
            hdKristiHimmelfart,
            hd2Pinsedag
        }

        /// <summary>
        /// Scans the whole array without stopping early. It returns true when any element equals Ch
        /// and false for an empty array; RelativeDate uses it to test for a decimal digit.
        /// </summary>
        private bool In(char Ch, char[] Chars)
        {
            char l;
            bool result = false;

            int k;
            for (k = (0); k < (Chars.Length); k++)
            {
                l = Chars[k];
                if (Ch == l) result = true;
            }
            return result;
        }

        /// <summary>
        /// The Monday of week 1, the week that holds the year's first Thursday; it can fall in late
        /// December of the year before.
        /// </summary>
        private DateTime MandagUge1(int AktAar)
        {
            DateTime nytaarsdag = new System.DateTime(AktAar, 1, 1);
            // DayOfWeek counts Sunday as 0, so adding 6 modulo 7 gives Monday 0 through Sunday 6.
            // A New Year on Monday to Thursday (0 to 3) lies in week 1, so the code steps back to
            // its Monday; Friday to Sunday step forward. Example: 1 January 2021 is a Friday,
            // value 4, so week 1 starts on 4 January.
            int dageEfterMandag = ((System.Int32)nytaarsdag.DayOfWeek + 6) % 7;
            return dageEfterMandag <= 3 ? nytaarsdag.AddDays(-dageEfterMandag) : nytaarsdag.AddDays(7 - dageEfterMandag);
        }

        private DateTime PrimoNextYear(DateTime aDate)
        {
            return PrimoThisYear(aDate.AddYears(1));
        }

        private DateTime PrimoThisYear(DateTime aDate)
        {
            return new DateTime(aDate.Year, 1, 1);
        }

        private DateTime PrimoNextWeek(DateTime aDate)
        {
            return PrimoThisWeek(aDate.AddDays(7.0));
        }

        /// <summary>
        /// Uses AddDays, so the time of day is kept, unlike the month, quarter and year versions.
        /// </summary>
        private DateTime PrimoThisWeek(DateTime aDate)
        {
            // Weeks run Monday to Sunday, so a Sunday goes back six days. Example: Wednesday 10th
            // gives Monday 8th.
            return aDate.AddDays(-(((int)aDate.DayOfWeek + 6) % 7));
        }

        private DateTime PrimoNextQuarter(DateTime aDate)
        {
            return PrimoThisQuarter(aDate.AddMonths(3));
        }

        private DateTime PrimoThisQuarter(DateTime aDate)
        {
            // Integer division maps months 1-3, 4-6, 7-9 and 10-12 to 1, 4, 7 and 10. Example:
            // August, 8, gives (7/3)*3+1 = 7, so 1 July.
            int lmonth = ((aDate.Month - 1) / 3) * 3 + 1;
            return new DateTime(aDate.Year, lmonth, 1);
        }

        private DateTime PrimoNextMonth(DateTime aDate)
        {
            return PrimoThisMonth(aDate.AddMonths(1));
        }

        private DateTime PrimoThisMonth(DateTime aDate)
        {
            // The year, quarter and month Primo helpers build a new DateTime from its parts, so
            // the result is at midnight whatever the input's time.
            return new DateTime(aDate.Year, aDate.Month, 1);
        }

        /// <summary>
        /// Returns a whole week number held in a double. Late-December days on or after next year's
        /// week-1 Monday are week 1, and early-January days before this year's week-1 Monday count
        /// from last year's. Example: 1 January 2021 comes before 4 January 2021, so it counts 368
        /// days from 30 December 2019; 368/7 = 52, plus 1 gives week 53.
        /// </summary>
        public double UgeNummer(DateTime AktDato)
        {
            DateTime l;
            int k, i, j;

            i = AktDato.Year;
            j = AktDato.Month;
            k = AktDato.Day;
            if ((j == 12) & (AktDato >= MandagUge1(i + 1))) return 1;
            else
            {
                l = MandagUge1(i);
                if ((j == 1) & (AktDato < l)) return (AktDato - MandagUge1(i - 1)).Days / 7 + (1);
                else return (AktDato - l).Days / 7 + (1);
            }
        }

        public DateTime DagsDato()
        {
            return DateTime.Now;
        }

        /// <summary>
        /// Clamps Day to the length of the month, with 29 days for February in leap years. Example:
        /// 2023, 2, 31 gives 28 and 2024, 2, 31 gives 29. A day under 1 passes unchanged, and a
        /// Month outside 1 to 12 indexes past the table and throws IndexOutOfRangeException.
        /// </summary>
        public int MakeValidDay(int Year, int Month, int Day)
        {
            int[] Days = {31, 28, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31};
            int[] LeapYearsDays = {31, 29, 31, 30, 31, 30, 31, 31, 30, 31, 30, 31};

            if (DateTime.IsLeapYear(Year))
            {
                if (LeapYearsDays[Month - 1] < Day)
                {
                    return LeapYearsDays[Month - 1];
                }
                else
                {
                    return Day;
                }
            }
            else
            {
                if (Days[Month - 1] < Day)
                {
                    return Days[Month - 1];
                }
                else
                {
                    return Day;
                }
            }
        }

        public DateTime IncYear(DateTime InputYear, int OffSet)
        {
            return InputYear.AddYears(OffSet);
        }

        public DateTime IncMonth(DateTime InputYear, int OffSet)
        {
            // AddMonths clamps to the end of a shorter month, so 31 January plus one month gives
            // the last day of February.
            return InputYear.AddMonths(OffSet);
        }

        public DateTime IncDay(DateTime InputYear, int OffSet)
        {
            return InputYear.AddDays(OffSet);
        }

        /// <summary>
        /// Computes Gregorian Easter Sunday from the year's place in the 19-year lunar cycle (a1)
        /// and the century (a). Example: 2024 gives a1 = 10, b = c = 4, d = 1 and e = 3, so Month
        /// is 3 and the day is 31, which is 31 March.
        /// </summary>
        public DateTime GetEastern(int Year)
        {
            int aDay, Month, a1, a, b, c, d, e;
            bool lGammelMetode = false;
            a1 = Year % 19;


            if (lGammelMetode)
            {
                c = (19 * a1 + 15) % 30;
                d = (Year + Year / 4 + c) % 7;
            }
            else
            {
                a = Year / 100;
                b = (a - a / 4 - (8 * a + 13) / 25 + 19 * a1 + 15) % 30;
                // Lowers b by one in two cases only: b = 29 becomes 28, and b = 28 with a1 above
                // 10 becomes 27. Otherwise c equals b.
                c = b - (b / 28) * (1 - (b / 28) * (29 / (b + 1)) * ((21 - a1) / 11));
                d = (Year + Year / 4 + c + 2 - a + a / 4) % 7;
            }

            e = c - d;


            // e is the day counted from 28 March. Month becomes 4 once e reaches 4, and the next
            // line then subtracts 31 from the day.
            Month = 3 + (e + 40) / 44;


            aDay = e + 28 - 31 * (Month / 4);
            return new DateTime(Year, Month, aDay);
        }

        /// <summary>
        /// Fixed dates are matched first. For any other date, the day distance from that year's
        /// Easter Sunday is compared with the seven entries of Before, which include 0 for Easter
        /// Sunday itself. Example: Easter 2024 fell on 31 March, so 29 March (-2) and 26 April
        /// (+26) are holidays. Weekends are not tested here; ErBankDag adds them.
        /// </summary>
        public bool IsDKHolyDay(DateTime InputYear)
        {
            int[] Before = {-3, -2, 0, 1, 26, 39, 50}; // the days is : skaerTortsdag, langfredag, 2 paaskedag, bede dag, kristi himmelfart, 2 pinsedag
            bool isHolyDay = false;
            int Day, Year;
            int Month, i;
            TimeSpan aDiff;
            Day = InputYear.Day;
            Year = InputYear.Year;
            Month = InputYear.Month;
            if (Month == 12 && (Day == 24 || Day == 25 || Day == 26 || Day == 31))
            {
                isHolyDay = true;
            }
            else
            {
                if (Month == 1 && Day == 1)
                {
                    isHolyDay = true;
                }
                else
                {
                    if (Month == 6 && Day == 5)
                    {
                        isHolyDay = true;
                    }
                    else
                    {
                        // The time of day is dropped first: TimeSpan.Days truncates toward zero,
                        // so 12:00 on Good Friday would count as -1 and not -2.
                        aDiff = InputYear.Date - GetEastern(Year);

                        for (i = 0; i <= 6; i++)
                        {
                            if (aDiff.Days == Before[i])
                            {
                                isHolyDay = true;
                            }
                        }
                    }
                }
            }
            return isHolyDay;
        }

        public bool IsWeekend(DateTime InputYear)
        {
            return (InputYear.DayOfWeek == DayOfWeek.Saturday) || (InputYear.DayOfWeek == DayOfWeek.Sunday);
        }

        public bool ErBankDag(DateTime InputYear)
        {
            // A bank day is any day that is neither Saturday, Sunday nor a holiday from
            // IsDKHolyDay. The time of day plays no part.
            return !(IsWeekend(InputYear) || IsDKHolyDay(InputYear));
        }

        /// <summary>
        /// A date that is already a bank day comes back unchanged. Convention 0 moves forward to
        /// the next bank day; 2 does the same but takes the previous bank day if that crosses into
        /// another month. Convention 3 moves back and moves forward instead on a month change, and
        /// any other value, 1 included, moves back with no month check. Example: Saturday 30
        /// November 2024 under 2 first reaches Monday 2 December, a new month, so the result is
        /// Friday 29 November.
        /// </summary>
        public DateTime GetBankDatoKonvention(DateTime Dato, int BankDageKonvention)
        {
            bool ErResultBankDag = false;
            DateTime ResultDato = Dato;
            while (!(ErResultBankDag))
            {
                ErResultBankDag = ErBankDag(ResultDato);
                if (!(ErResultBankDag))
                {
                    if ((BankDageKonvention == 0) || (BankDageKonvention == 2))
                    {
                        ResultDato = ResultDato.AddDays(1);
                    }
                    else
                    {
                        ResultDato = ResultDato.AddDays(-1);
                    }
                }
            }
            if (ResultDato != Dato)
            {
                if (BankDageKonvention == 2)
                {
                    if (Dato.Month != ResultDato.Month)
                    {
                        // The recursive call restarts from the original Dato, not from the date
                        // already reached.
                        ResultDato = GetBankDatoKonvention(Dato, 1);
                    }
                }
                else
                {
                    if ((BankDageKonvention == 3) && (Dato.Month != ResultDato.Month))
                    {
                        ResultDato = GetBankDatoKonvention(Dato, 0);
                    }
                }
            }

            return ResultDato;
        }

        public DateTime GetBankDato(DateTime Dato)
        {
            // Follows convention 0: the date itself if it is a bank day, otherwise the next bank
            // day after it.
            return GetBankDatoKonvention(Dato, 0);
        }

        public DateTime DateTo4Year(DateTime InputDate)
        {
            return InputDate;
        }

        /// <summary>
        /// Normalises loose date text so Convert.ToDateTime can read it, and the current culture
        /// decides the field order. Letters are dropped, the first two other non-digit characters
        /// become '-', and every non-digit is counted in MinusCount.
        /// </summary>
        public DateTime ValidateDateStr(string aDate)
        {
            int Day, Month, Year, ColonCount, MinusCount;
            string aDate2;
            aDate2 = aDate;

            string Tal2;
            Tal2 = "";
            MinusCount = 0;
            ColonCount = 0;

          for (Int32 i = 0; (i < (aDate2.Length)); ++i)
            {
                if (!Char.IsLetter(aDate2[i]))
                {
                    Tal2 = Tal2 + aDate2[i];
                }
            }

            for (Int32 i = 0; (i < (Tal2.Length)); ++i)
            {
                if (!Char.IsNumber(Tal2[i]))
                {
                  if (Tal2[i] == ':')
                  {
                        ColonCount++;
                  }
                  if (MinusCount < 2)
                  {
                        // Replace with start i and count 1 rewrites only this position. Example:
                        // '24.12.2024 10:30' becomes '24-12-2024 10:30'; the space and colon are
                        // counted but kept, because only the first two are replaced.
                        Tal2 = new StringBuilder(Tal2).Replace(Tal2[i], '-', i, 1).ToString();
                    }
                  MinusCount++;
                }
            }
            // Input of digits only gets separators: five or more digits split 2-2-rest, and three
            // or four split 2-rest. Example: '241224' becomes '24-12-24' and '2412' becomes
            // '24-12'.
            if (MinusCount == 0)
                if (Tal2.Length > 4)
                {
                    Tal2 = new StringBuilder(Tal2).Insert(4, '-').ToString();
                    Tal2 = new StringBuilder(Tal2).Insert(2, '-').ToString();
                    MinusCount = 2;
                }
                else
                {
                    if (Tal2.Length > 2)
                    {
                        Tal2 = new StringBuilder(Tal2).Insert(2, '-').ToString();
                        MinusCount = 1;
                    }
                }

            Day = DateTime.Now.Day;
            Month = DateTime.Now.Month;
            Year = DateTime.Now.Year;


            // One or two digits get the current month appended, and a two-part date gets the
            // current year. In a day-first culture, '5' typed in March reads as 5 March.
            if (MinusCount == 0)
            {
                Tal2 = Tal2 + '-' + Convert.ToString(Month);
            }
            if (MinusCount == 1)
            {
                Tal2 = Tal2 + '-' + Convert.ToString(Year);
            }

            // Any conversion failure leaves as ArgumentNullException and not FormatException, so
            // callers have to catch that type.
            try
            {
                if (ColonCount > 0)
                    return DateTo4Year(System.Convert.ToDateTime(Tal2));
                else
                    return DateTo4Year(System.Convert.ToDateTime(Tal2));
            }
            catch
            {
                throw (new System.ArgumentNullException());
            }
        }

        /// <summary>
        /// Blank or whitespace input returns DateTime.MinValue without parsing. Otherwise, when
        /// ValidateDateCommand returns MinValue for text that is not a command, the trimmed text
        /// goes to ValidateDateStr, whose exception propagates.
        /// </summary>
        public DateTime ValidateDateCommandStr(string aDate)
        {
            DateTime Result;
            string NewDateStr;
            NewDateStr = aDate.Trim();
            Result = DateTime.MinValue;
            if (NewDateStr != "")
            {
                Result = ValidateDateCommand(aDate);
                if (Result <= System.DateTime.MinValue) Result = ValidateDateStr(NewDateStr);
            }
            return Result;
        }

        /// <summary>
        /// After trimming and upper-casing, a leading A starts from ArbejdsDato and a leading D or
        /// U starts from the current time. A following + or - sequence goes to RelativeDate. Text
        /// such as '24-12' returns DateTime.MinValue, and '+2B' starts from MinValue, which
        /// RelativeDate replaces with the current time.
        /// </summary>
        public DateTime ValidateDateCommand(string aCommand)
        {
            string Command;
            Command = aCommand;

            DateTime Result = DateTime.MinValue;
            if (Command != "")
            {
                Command = aCommand.Trim();
                Command = Command.ToUpper();
                if (Command[0] == 'A')
                {
                    Command = new StringBuilder(Command).Remove(0, 1).ToString();
                    Result = ArbejdsDato;
                }
                else
                {
                    if ((Command[0] == 'D') || (Command[0] == 'U'))
                    {
                        Command = new StringBuilder(Command).Remove(0, 1).ToString();
                        Result = System.DateTime.Now;
                    }
                }
                if (Command != "")
                {
                    if ((Command[0] == '+') || (Command[0] == '-'))
                    {
                        Result = RelativeDate(Result, Command);
                    }
                }
            }
            return Result;
        }

        /// <summary>
        /// Applies each signed segment of IndexStr to the start date in turn, left to right, and
        /// uses the current time when the start is MinValue or earlier. Segments are cut from
        /// IndexStr as passed, so unit letters must already be upper case; ValidateDateCommand
        /// upper-cases before calling. Example: from 15 March 2024, '+1LM-2D' gives 30 April and
        /// then 28 April.
        /// </summary>
        public DateTime RelativeDate(DateTime InputOffSetDate, string IndexStr)
        {
            string LastChars;
            int k, TempIndex;
            DateTime ResultDato;

            if (InputOffSetDate <= System.DateTime.MinValue)
                ResultDato = System.DateTime.Now;
            else
                ResultDato = InputOffSetDate;

            // LastChars only seeds the loop guard here; each pass overwrites it with the next
            // segment cut from IndexStr.
            LastChars = IndexStr.Trim();
            LastChars = LastChars.ToUpper();
            if (LastChars != "")
            {
                if (!((LastChars[0] == '+') | (LastChars[0] == '-')))
                {
                    LastChars = '+' + LastChars;
                }
            }
            int Pos = -1; Int32 Count; Int32 StartCount; Int32 OffSet;
            string Tal = "";
            char bogstav;
            bool Positiv;
            bool isUltimo, isPrimo;

            while (LastChars != "")
            {
                // Tal is searched from one past StartCount, which skips the segment's own sign, so
                // Pos ends on the character before the next sign. Example: '+1M-2D' gives Pos 2
                // and segment '+1M', then StartCount 3, Pos 5 and segment '-2D'.
                StartCount = Pos + 1;
                Int32 PlusPos, MinusPos;
                OffSet = StartCount + 1;
                Count = IndexStr.Length - StartCount - 1;
                if (OffSet < IndexStr.Length)
                {
                    Tal = new StringBuilder(IndexStr).ToString(OffSet, Count);
                }
                else
                {
                    StartCount = IndexStr.Length;
                    Tal = "";
                }
                PlusPos = Tal.IndexOf('+');
                MinusPos = Tal.IndexOf('-');
                if ((PlusPos >= 0) | (MinusPos >= 0))
                {
                    // When only one sign occurs, the missing one is set to Tal's last index, which
                    // never comes before the found one, so the found one wins.
                    if (PlusPos == -1) PlusPos = Tal.Length - 1;
                    if (MinusPos == -1) MinusPos = Tal.Length - 1;
                    if (PlusPos < MinusPos) Pos = PlusPos + StartCount;
                    else
                        Pos = MinusPos + StartCount;
                }
                else
                {
                    Pos = IndexStr.Length - 1;
                }

                // A trailing lone sign, or the end of IndexStr, ends the loop without changing the
                // date.
                if (StartCount >= Pos)
                {
                    LastChars = "";
                }
                else
                {
                    OffSet = StartCount;
                    Count = Pos - StartCount + 1;
                    LastChars = new StringBuilder(IndexStr).ToString(OffSet, Count);
                }
                if (LastChars != "")
                {
                    TempIndex = 0;
                    isPrimo = false;
                    isUltimo = false;
                    Positiv = true;
                    // Digits anywhere in the segment are joined into the count, so '+1L2M' counts
                    // 12. Characters other than digits, L, P and '-' are ignored.
                    for (k = 0; k < LastChars.Length; k++)
                    {
                        bogstav = LastChars[k];
                        if (In(bogstav, new char[] {'0', '1', '2', '3', '4', '5', '6', '7', '8', '9'}))
                        {
                            TempIndex = TempIndex * 10 + (bogstav - '0');
                        }
                        else
                        {
                            switch (bogstav)
                            {
                                case 'L':
                                    isUltimo = true;
                                    break;
                                case 'P':
                                    isPrimo = true;
                                    break;
                                case '-':
                                    Positiv = false;
                                    break;
                            }
                        }
                    }

                    // Only the final character selects the unit. Anything not listed, including a
                    // digit, means days, so '+5' adds five days.
                    bogstav = LastChars[LastChars.Length - 1];
                    switch (bogstav)
                    {
                        case 'Å': // Year
                            if (Positiv)
                                ResultDato = ResultDato.AddYears(TempIndex);
                            else
                                ResultDato = ResultDato.AddYears(-TempIndex);
                            // Ultimo is the day before the next unit's first day. When a segment
                            // has both L and P, P is applied last and wins.
                            if (isUltimo)
                            {
                                ResultDato = PrimoNextYear(ResultDato);
                                ResultDato = ResultDato.AddDays(-1);
                            }
                            if (isPrimo)
                                ResultDato = PrimoThisYear(ResultDato);
                            break;
                        case 'M': // Month
                            if (Positiv)
                                ResultDato = ResultDato.AddMonths(TempIndex);
                            else
                                ResultDato = ResultDato.AddMonths(-TempIndex);
                            if (isUltimo)
                            {
                                ResultDato = PrimoNextMonth(ResultDato);
                                ResultDato = ResultDato.AddDays(-1);
                            }
                            if (isPrimo)
                                ResultDato = PrimoThisMonth(ResultDato);
                            break;
                        case 'K': // Quarter
                            if (Positiv)
                                ResultDato = ResultDato.AddMonths(TempIndex * 3);
                            else
                                ResultDato = ResultDato.AddMonths(-TempIndex * 3);
                            if (isUltimo)
                            {
                                ResultDato = PrimoNextQuarter(ResultDato);
                                ResultDato = ResultDato.AddDays(-1);
                            }
                            if (isPrimo)
                                ResultDato = PrimoThisQuarter(ResultDato);
                            break;
                        case 'U': // Week
                            if (Positiv)
                                ResultDato = ResultDato.AddDays(TempIndex * 7);
                            else
                                ResultDato = ResultDato.AddDays(-TempIndex * 7);
                            if (isUltimo)
                            {
                                ResultDato = PrimoNextWeek(ResultDato);
                                ResultDato = ResultDato.AddDays(-1);
                            }
                            if (isPrimo)
                                ResultDato = PrimoThisWeek(ResultDato);
                            break;
                        // Steps one calendar day at a time and counts only bank days, so a count
                        // of 0 leaves the date unchanged even on a holiday. Example: from Good
                        // Friday, 29 March 2024, '+1B' skips the weekend and Easter Monday and
                        // stops on 2 April.
                        case 'B': // Bank Day
                            if (Positiv)
                            {
                                while (TempIndex > 0)
                                {
                                    ResultDato = ResultDato.AddDays(1);
                                    if (ErBankDag(ResultDato)) TempIndex--;
                                }
                            }
                            else
                            {
                                while (TempIndex > 0)
                                {
                                    ResultDato = ResultDato.AddDays(-1);
                                    if (ErBankDag(ResultDato)) TempIndex--;
                                }
                            }
                            break;
                        default: // Day
                            if (Positiv)
                                ResultDato = ResultDato.AddDays(TempIndex);
                            else
                                ResultDato = ResultDato.AddDays(-TempIndex);
                            break;
                    }
                }
            }
            return ResultDato;
        }

        /// <summary>
        /// Steps by 12 / aTermInYear whole months, so 4 terms a year gives 3-month steps and 5
        /// gives 2-month steps; more than 12 terms step by 365 / aTermInYear days. Each term date
        /// is counted from aInitDate, so a start on the 31st keeps the month's last day. Zero
        /// throws DivideByZeroException. The result is the earliest term date on or after
        /// aInputDate.
        /// </summary>
        public DateTime GetNextTermin(DateTime aInitDate, DateTime aInputDate, int aTermInYear)
        {
            DateTime ResultDate;
            int Termin = 0;
            if (aInputDate >= aInitDate)
            {
                ResultDate = aInitDate;
                // Example: start 31 January 2024, 4 terms a year, input 15 May 2024. Term 1 is 30
                // April, still earlier, and term 2 is 31 July, which is returned. An input equal
                // to the start returns the start.
                while (ResultDate < aInputDate)
                {
                    ResultDate = TerminDato(aInitDate, ++Termin, aTermInYear);
                }
            }
            else
            {
                ResultDate = aInitDate;
                // Before the start, the loop steps back while the previous term still falls on or
                // after aInputDate, so it ends on the earliest such term.
                while (TerminDato(aInitDate, Termin - 1, aTermInYear) >= aInputDate)
                {
                    ResultDate = TerminDato(aInitDate, --Termin, aTermInYear);
                }
            }
            return ResultDate;
        }

        /// <summary>
        /// Returns the latest term date on or before aInputDate. With start 31 January 2024, 4
        /// terms a year and input 15 May 2024, the result is 30 April.
        /// </summary>
        public DateTime GetLastTermin(DateTime aInitDate, DateTime aInputDate, int aTermInYear)
        {
            DateTime ResultDate;
            int Termin = 0;
            if (aInputDate >= aInitDate)
            {
                ResultDate = aInitDate;
                while (TerminDato(aInitDate, Termin + 1, aTermInYear) <= aInputDate)
                {
                    ResultDate = TerminDato(aInitDate, ++Termin, aTermInYear);
                }
            }
            else
            {
                ResultDate = aInitDate;
                while (ResultDate > aInputDate)
                {
                    // Before the start, the loop steps back until a term falls on or before
                    // aInputDate.
                    ResultDate = TerminDato(aInitDate, --Termin, aTermInYear);
                }
            }
            return ResultDate;
        }

        /// <summary>The term date aTermin steps from aInitDate.</summary>
        private static DateTime TerminDato(DateTime aInitDate, int aTermin, int aTermInYear)
        {
            // The day step above 12 terms is truncated, so 26 terms give 14 days and 52 give 7.
            // From 7 to 12 terms the month step is 1, and a negative aTermin steps back from
            // aInitDate.
            return aTermInYear > 12 ? aInitDate.AddDays(aTermin * (365 / aTermInYear)) : aInitDate.AddMonths(aTermin * (12 / aTermInYear));
        }
    }
}
