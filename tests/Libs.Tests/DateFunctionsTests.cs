/*
 * Checks DateFunctions against known Danish calendar facts: holidays around Easter 2025, bank-day
 * shifting, relative-date codes, date commands, culture-dependent parsing, recurring term dates
 * and ISO week numbers. Each test gets a fresh instance and uses fixed dates, except the command
 * test, which compares with DateTime.Today.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using TalbeTix;
using Xunit;

namespace Libs.Tests
{
    public class DateFunctionsTests
    {
        private readonly DateFunctions _dates = new DateFunctions();

        [Fact]
        public void HolidaysAndBankDays()
        {
            // Easter 2025 is 20 April.
            Assert.True(_dates.IsDKHolyDay(new DateTime(2025, 4, 17)));
            // Whit Monday: Easter Sunday 20 April plus 50 days.
            Assert.True(_dates.IsDKHolyDay(new DateTime(2025, 6, 9)));
            Assert.True(_dates.IsDKHolyDay(new DateTime(2025, 12, 24)));
            Assert.False(_dates.IsDKHolyDay(new DateTime(2025, 4, 22)));
            // Easter Monday is no bank day; the Tuesday after it is.
            Assert.False(_dates.ErBankDag(new DateTime(2025, 4, 21)));
            Assert.True(_dates.ErBankDag(new DateTime(2025, 4, 22)));
            // A time of day does not move the days before Easter.
            Assert.False(_dates.ErBankDag(new DateTime(2025, 4, 18, 12, 0, 0)));
            Assert.False(_dates.IsDKHolyDay(new DateTime(2025, 4, 16, 12, 0, 0)));
        }

        [Fact]
        public void BankDateConventions()
        {
            // Saturday 31 May 2025: the next bank day is in June, the previous one in May.
            var saturday = new DateTime(2025, 5, 31);
            // From Saturday 31 May convention 0 moves forward to Monday 2 June, while 1 and 2 both
            // go back to Friday 30 May, which is still in May.
            Assert.Equal(new DateTime(2025, 6, 2), _dates.GetBankDatoKonvention(saturday, 0));
            Assert.Equal(new DateTime(2025, 5, 30), _dates.GetBankDatoKonvention(saturday, 1));
            Assert.Equal(new DateTime(2025, 5, 30), _dates.GetBankDatoKonvention(saturday, 2));
            // Saturday 1 March 2025: backwards would leave the month, so it moves forward.
            Assert.Equal(new DateTime(2025, 3, 3), _dates.GetBankDatoKonvention(new DateTime(2025, 3, 1), 3));
        }

        [Fact]
        public void RelativeDates()
        {
            var start = new DateTime(2025, 3, 15);
            // Traced from 15 March: +1M gives 15 April, +0LM the last day of March, +0PÅ 1
            // January, +1LK the last day of the next quarter, 30 June, and -5 five days back.
            Assert.Equal(new DateTime(2025, 4, 15), _dates.RelativeDate(start, "+1M"));
            Assert.Equal(new DateTime(2025, 3, 31), _dates.RelativeDate(start, "+0LM"));
            Assert.Equal(new DateTime(2025, 1, 1), _dates.RelativeDate(start, "+0PÅ"));
            Assert.Equal(new DateTime(2025, 6, 30), _dates.RelativeDate(start, "+1LK"));
            Assert.Equal(new DateTime(2025, 3, 10), _dates.RelativeDate(start, "-5"));
            // Friday 18 April 2025 (Good Friday) + 1 bank day skips Easter Monday.
            Assert.Equal(new DateTime(2025, 4, 22), _dates.RelativeDate(new DateTime(2025, 4, 17), "+1B"));
            // Codes chain left to right: one month forward to 15 April, then one week back to 8
            // April.
            Assert.Equal(new DateTime(2025, 4, 8), _dates.RelativeDate(start, "+1M-1U"));
        }

        [Fact]
        public void DateCommands()
        {
            // Only the date part is compared, so the time the test runs does not matter; a
            // lowercase command padded with spaces still works, while a bare number or blank text
            // yields DateTime.MinValue.
            Assert.Equal(DateTime.Today.AddDays(3), _dates.ValidateDateCommand("D+3").Date);
            Assert.Equal(DateTime.Today.AddMonths(1), _dates.ValidateDateCommandStr(" u+1M ").Date);
            Assert.Equal(DateTime.MinValue, _dates.ValidateDateCommand("15"));
            Assert.Equal(DateTime.MinValue, _dates.ValidateDateCommandStr("  "));
        }

        [Fact]
        public void ASundayEndsItsWeek()
        {
            // Sunday 17 March 2024 is the last day of the week that began on Monday 11 March.
            Assert.Equal(new DateTime(2024, 3, 11), _dates.RelativeDate(new DateTime(2024, 3, 17), "+0PU"));
            Assert.Equal(new DateTime(2024, 3, 17), _dates.RelativeDate(new DateTime(2024, 3, 17), "+0LU"));
        }

        [Fact]
        public void TypedDatesFollowTheDanishCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo("da-DK");
            try
            {
                // Under da-DK six digits read as day, month and two-digit year, four digits take
                // the current year, and 31 February makes ValidateDateStr throw.
                Assert.Equal(new DateTime(2024, 5, 1), _dates.ValidateDateStr("010524"));
                Assert.Equal(new DateTime(2024, 5, 1), _dates.ValidateDateCommandStr("1.5.2024"));
                Assert.Equal(new DateTime(DateTime.Today.Year, 5, 1), _dates.ValidateDateStr("0105"));
                Assert.Throws<ArgumentNullException>(() => _dates.ValidateDateStr("310224"));
            }
            finally
            {
                // Restored in finally so later tests on this thread parse with the original
                // culture.
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void TermDates()
        {
            var init = new DateTime(2025, 1, 1);
            // Four terms a year from 1 January fall on 1 April, 1 July and 1 October; 20 May lies
            // between April and July, and 2 September 2024, before the start, still finds the 2024
            // quarter terms.
            Assert.Equal(new DateTime(2025, 7, 1), _dates.GetNextTermin(init, new DateTime(2025, 5, 20), 4));
            Assert.Equal(new DateTime(2025, 4, 1), _dates.GetLastTermin(init, new DateTime(2025, 5, 20), 4));
            Assert.Equal(new DateTime(2024, 10, 1), _dates.GetNextTermin(init, new DateTime(2024, 9, 2), 4));
            Assert.Equal(new DateTime(2024, 7, 1), _dates.GetLastTermin(init, new DateTime(2024, 9, 2), 4));
            // A start on the 31st keeps the month's last day, past February.
            var ultimo = new DateTime(2025, 1, 31);
            // Monthly terms from 31 January fall on 30 April in April, so the term before 30 May
            // is 30 April; quarterly terms reach back to 31 January 2024.
            Assert.Equal(new DateTime(2025, 4, 30), _dates.GetNextTermin(ultimo, new DateTime(2025, 4, 15), 12));
            Assert.Equal(new DateTime(2025, 4, 30), _dates.GetLastTermin(ultimo, new DateTime(2025, 5, 30), 12));
            Assert.Equal(new DateTime(2024, 1, 31), _dates.GetNextTermin(ultimo, new DateTime(2024, 1, 2), 4));
            // Weekly terms step a week.
            var ugentlig = Task.Run(() => _dates.GetNextTermin(init, new DateTime(2025, 1, 10), 52));
            Assert.True(ugentlig.Wait(5000));
            // Weekly from Wednesday 1 January: 8 and 15 January follow; going back two weeks gives
            // 18 December 2024 as the last term before the 20th.
            Assert.Equal(new DateTime(2025, 1, 15), ugentlig.Result);
            Assert.Equal(new DateTime(2024, 12, 18), _dates.GetLastTermin(init, new DateTime(2024, 12, 20), 52));
        }

        [Fact]
        public void WeekNumbersAreIsoWeeks()
        {
            // Monday 6 January 2025 starts week 2; Sunday 3 January 2021 still belongs to week 53
            // of 2020, and Monday 29 December 2025 to week 1 of 2026.
            Assert.Equal(2, _dates.UgeNummer(new DateTime(2025, 1, 6)));
            Assert.Equal(1, _dates.UgeNummer(new DateTime(2025, 1, 5)));
            Assert.Equal(53, _dates.UgeNummer(new DateTime(2021, 1, 3)));
            Assert.Equal(1, _dates.UgeNummer(new DateTime(2025, 12, 29)));
            Assert.Equal(52, _dates.UgeNummer(new DateTime(2025, 12, 28)));
            Assert.Equal(11, _dates.UgeNummer(new DateTime(2024, 3, 15)));
        }
    }
}
