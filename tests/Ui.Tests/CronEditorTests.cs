/*
 * Drives the cron editor form on a UI thread through `UiThread`. `Run` executes the test body
 * there, `Show` displays the form, and `Field` reaches a private control by name. Each case picks
 * a frequency and its settings as a user would. It then checks the built expression, the English
 * description and the Danish description, and finally saves and reads back the status and
 * expression. Two further tests cover saving a given expression unchanged and rejecting invalid
 * ones.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using KonvUiToolbox;
using Xunit;
using static Tests.Support.UiThread;

namespace Ui.Tests
{
    public class CronEditorTests
    {
        /// <summary>
        /// Only its clock time reaches the expressions: hour 8, minute 0, or minute 30 after
        /// `AddMinutes(30)`.
        /// </summary>
        private static readonly DateTime Eight = new DateTime(2019, 2, 22, 8, 0, 0);

        /// <summary>Picks a frequency and its settings as a user does, then saves with "Gem Cron".</summary>
        [Theory]
        [InlineData("Årligt", "0 0 8 24 3 ? *", "On the 24th of March at 08:00", "Den 24. i marts kl. 08:00")]
        [InlineData("Minutter", "0 0/15 * 1/1 * ? *", "Every 15 minutes", "Hvert 15. minut")]
        [InlineData("Timer", "0 30 8/3 1/1 * ? *", "Every 3 hours from 08:30", "Hver 3. time fra kl. 08:30")]
        [InlineData("Dagligt", "0 0 8 1/2 * ? *", "Every 2nd day of the month at 08:00", "Hver 2. dag i måneden kl. 08:00")]
        [InlineData("Ugentligt", "0 0 8 ? * MON,FRI *", "Every Monday and Friday at 08:00", "Hver mandag og fredag kl. 08:00")]
        [InlineData("Månedligt", "0 0 8 1,15,L JAN,FEB ? *", "On the 1st, 15th and last day of January and February at 08:00", "Den 1., 15. og sidste dag i januar og februar kl. 08:00")]
        public void BuildsDescribesAndReturnsTheExpression(string frequency, string cron, string description, string beskrivelse)
        {
            Run(() =>
            {
                // English culture fixes the `textBox1` description language, while the Danish
                // description is expected as given.
                Thread.CurrentThread.CurrentCulture = new CultureInfo("en-US");
                using (var editor = new CronEditor())
                {
                    Show(editor);
                    switch (frequency)
                    {
                        case "Årligt":
                            // Årligt is checked from the start: only the date and time are picked.
                            Field<TimeEdit>(editor, "GentagTimePick").EditValue = Eight;
                            // Only the day and month reach the expression, as "24 3".
                            Field<DateTimePicker>(editor, "GentagDatePick").Value = new DateTime(2025, 3, 24);
                            break;
                        case "Minutter":
                            // A step of 15 gives the minute field "0/15", meaning from minute 0
                            // every 15.
                            Field<RadioButton>(editor, "GentagMinutRB").Checked = true;
                            Field<NumericUpDown>(editor, "GentagMinutEdt").Value = 15;
                            break;
                        case "Timer":
                            Field<RadioButton>(editor, "GentagTimerRB").Checked = true;
                            // The start time 08:30 and a step of 3 give minute 30 and hour "8/3".
                            Field<TimeEdit>(editor, "GentagTimePick").EditValue = Eight.AddMinutes(30);
                            Field<NumericUpDown>(editor, "GentagTimeEdt").Value = 3;
                            break;
                        case "Dagligt":
                            Field<RadioButton>(editor, "GentagDagligRB").Checked = true;
                            Field<TimeEdit>(editor, "GentagTimePick").EditValue = Eight;
                            // A step of 2 gives the day-of-month field "1/2", meaning from day 1
                            // every second day.
                            Field<NumericUpDown>(editor, "GentagDageEdt").Value = 2;
                            break;
                        case "Ugentligt":
                            Field<RadioButton>(editor, "GentagUgentligRB").Checked = true;
                            Field<TimeEdit>(editor, "GentagTimePick").EditValue = Eight;
                            var days = Field<CheckedListBoxControl>(editor, "GentagUgentligDageCheckList");
                            // The items are checked in reverse index order, yet the expression
                            // still lists MON before FRI.
                            days.SetItemChecked(1, true);
                            days.SetItemChecked(0, true);
                            break;
                        case "Månedligt":
                            Field<RadioButton>(editor, "GentagMdlRB").Checked = true;
                            Field<TimeEdit>(editor, "GentagTimePick").EditValue = Eight;
                            // The space in the combo's "JAN, FEB" does not survive: the month
                            // field becomes "JAN,FEB".
                            Field<CheckedComboBoxEdit>(editor, "GentagMdlListCombo").EditValue = "JAN, FEB";
                            var monthDays = Field<CheckedListBoxControl>(editor, "GentagMdlDageCheckList");
                            // Checking indices 14, 0 and 31 yields "1,15,L": indices 0 and 14 give
                            // days 1 and 15, index 31 gives the last day, and the output is in
                            // ascending order.
                            monthDays.SetItemChecked(14, true);
                            monthDays.SetItemChecked(0, true);
                            monthDays.SetItemChecked(31, true);
                            break;
                    }
                    Assert.Equal(cron, Field<TextBox>(editor, "CronOutputEdt").Text);
                    Assert.Equal(description, Field<TextBox>(editor, "textBox1").Text);
                    Assert.Equal(beskrivelse, Field<TextBox>(editor, "GentagBeskrivelseEdt").Text);
                    // Building an expression alone does not set the saved status.
                    Assert.False(editor.getCronStatus());

                    // `DoEvents` runs any messages the click queued before the status is read.
                    Field<SimpleButton>(editor, "simpleButton1").PerformClick();
                    Application.DoEvents();
                    Assert.True(editor.getCronStatus());
                    Assert.Equal(cron, editor.getCronOutput());
                }
            });
        }

        [Fact]
        public void AGivenExpressionIsReturnedWhenSavedStraightAway()
        {
            Run(() =>
            {
                // An expression passed to the constructor is saved unchanged when no setting is
                // touched.
                using (var editor = new CronEditor("0 0 8 1/2 * ? *"))
                {
                    Show(editor);
                    Field<SimpleButton>(editor, "simpleButton1").PerformClick();
                    Application.DoEvents();
                    Assert.True(editor.getCronStatus());
                    Assert.Equal("0 0 8 1/2 * ? *", editor.getCronOutput());
                }
            });
        }

        [Fact]
        public void AnInvalidExpressionIsNotDescribedAndNotSaved()
        {
            Run(() =>
            {
                using (var editor = new CronEditor("0 0 8 * * ? *"))
                {
                    // The constructor puts the given expression in the input box. The `CronString`
                    // setter throws `FormatException` for hour 25, and `GetDescription` throws
                    // `FormatException` for the malformed string.
                    Assert.Equal("0 0 8 * * ? *", Field<TextBox>(editor, "CronInputEdt").Text);
                    Assert.Throws<FormatException>(() => editor.CronString = "0 0 25 * * ? *");
                    Assert.Throws<FormatException>(() => editor.GetDescription("0 0 8 * *  * * *"));
                    // Closing without saving leaves the status false and the output empty.
                    editor.Close();
                    Assert.False(editor.getCronStatus());
                    Assert.Equal("", editor.getCronOutput());
                }
            });
        }
    }
}
