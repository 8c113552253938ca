/*
 * Builds a seven-field cron expression (seconds, minutes, hours, day of month, month, day of week,
 * year) from the frequency radio button and the controls on its hidden tab, and shows the
 * expression with two descriptions. A radio change selects the tab and rebuilds the expression,
 * and any edit on a tab rebuilds it through DoGentag_Changed. The save button copies the output
 * and closes the form, after which the caller reads getCronOutput and getCronStatus.
 */
using CronExpressionDescriptor;
using DevExpress.XtraEditors.Controls;
using System;
using System.Linq;
using System.Threading;
using System.Windows.Forms;

namespace KonvUiToolbox {
    public partial class CronEditor : Form {
        private string _cronInputString;
        private string _cronString;
        private CronUtility _cronUtil = new CronUtility();

        public CronEditor() {
            InitializeComponent();
            InitForm();
        }

        /// <summary>
        /// A null or empty cronString leaves both properties unset; otherwise the same string goes
        /// to the input box, the output box and the description box.
        /// </summary>
        public CronEditor(string cronString) {
            InitializeComponent();

            if (!string.IsNullOrEmpty(cronString))
                CronInputString = CronString = cronString;

            InitForm();
        }

        public string CronInputString {
            get { return _cronInputString; }
            set {
                _cronInputString = value;
                CronInputEdt.Text = _cronInputString;
            }
        }

        /// <summary>
        /// The setter refreshes the output box and the ExpressionDescriptor text, but not the
        /// CronUtility description box.
        /// </summary>
        public string CronString {
            get { return _cronString; }
            set {
                _cronString = value;
                CronOutputEdt.Text = _cronString;
                textBox1.Text = GetDescription(_cronString);
            }
        }

        /// <summary>
        /// Virtual so a subclass can choose the description language; by default the current thread
        /// culture's name is used.
        /// </summary>
        protected virtual string GetLocale() {
            return Thread.CurrentThread.CurrentCulture.Name;
        }

        public string GetDescription(string expression, bool verbose = false) {
            var options = new Options { Verbose = verbose };
            return GetDescription(expression, options);
        }

        /// <summary>
        /// The locale is set here last, so any locale already on options is replaced.
        /// </summary>
        protected string GetDescription(string expression, Options options) {
            options.Locale = GetLocale();
            return ExpressionDescriptor.GetDescription(expression, options);
        }

        private void InitForm() {
            GentagTabControl.ShowTabHeader = DevExpress.Utils.DefaultBoolean.False;
            GentagDagligRB.Select();
        }

        /// <summary>
        /// Stays empty, with isCronSaved false, unless the save button is clicked.
        /// </summary>
        private string _cronStringToReturn = "";
        private bool isCronSaved = false;

        /// <summary>
        /// WinForms raises CheckedChanged for both the button losing and the button gaining the
        /// check, so this runs twice per switch. CronUtility is reseeded from the current output
        /// text before the rebuild.
        /// </summary>
        private void GentagRB_CheckedChanged(object sender, System.EventArgs e) {
            _cronUtil = new CronUtility {
                Cron = CronOutputEdt.Text
            };

            if (GentagEnkeltRB.Checked)
                GentagTabControl.SelectedTabPage = GentagEnkeltTab;
            if (GentagMinutRB.Checked)
                GentagTabControl.SelectedTabPage = GentagMinutTab;
            if (GentagTimerRB.Checked)
                GentagTabControl.SelectedTabPage = GentagTimerTab;
            if (GentagDagligRB.Checked)
                GentagTabControl.SelectedTabPage = GentagDagligTab;
            if (GentagUgentligRB.Checked)
                GentagTabControl.SelectedTabPage = GentagUgentligTab;
            if (GentagMdlRB.Checked)
                GentagTabControl.SelectedTabPage = GentagMdlTab;

            Gentag_Changed(sender, e);
        }

        /// <summary>
        /// The radio group leaves at most one branch true. If none is checked, the previous Cron
        /// stays and is shown again.
        /// </summary>
        private void DoGentag_Changed() {
            if (GentagEnkeltRB.Checked)
                _cronUtil.Cron = CreateCronFromGentagEnkelt();
            if (GentagMinutRB.Checked)
                _cronUtil.Cron = CreateCronFromGentagMinut();
            if (GentagTimerRB.Checked)
                _cronUtil.Cron = CreateCronFromGentagTimer();
            if (GentagDagligRB.Checked)
                _cronUtil.Cron = CreateCronFromGentagDaglig();
            if (GentagUgentligRB.Checked)
                _cronUtil.Cron = CreateCronFromGentagUgentlig();
            if (GentagMdlRB.Checked)
                _cronUtil.Cron = CreateCronFromGentagMdl();

            CronOutputEdt.Text = _cronUtil.Cron;
            GentagBeskrivelseEdt.Text = _cronUtil.Beskrivelse();
            textBox1.Text = GetDescription(CronOutputEdt.Text);
        }

        private void Gentag_Changed(object sender, System.EventArgs e) {
            DoGentag_Changed();
        }

        /// <summary>
        /// Gives the first three fields in seconds-minutes-hours order, e.g. 08:30:00 gives "0 30
        /// 8".
        /// </summary>
        private string CreateCronTimePiece() {
            return string.Format("{0} {1} {2}",
                GentagTimePick.Time.Second,
                GentagTimePick.Time.Minute,
                GentagTimePick.Time.Hour
            );
        }

        /// <summary>
        /// One fixed date, any year: 21 February at 08:30 gives "0 30 8 21 2 ? *".
        /// </summary>
        private string CreateCronFromGentagEnkelt() {
            string cron = CreateCronTimePiece();
            cron += " " + string.Format("{0} {1} ? *",
                GentagDatePick.Value.Day,
                GentagDatePick.Value.Month
            );
            return cron;
        }

        /// <summary>
        /// The time picker is ignored: 15 gives "0 0/15 * 1/1 * ? *".
        /// </summary>
        private string CreateCronFromGentagMinut() {
            return string.Format("0 0/{0} * 1/1 * ? *",
                GentagMinutEdt.Value
            );
        }

        /// <summary>
        /// The step is joined to the hour with no space: 3 at 08:30 gives "0 30 8/3 1/1 * ? *".
        /// </summary>
        private string CreateCronFromGentagTimer() {
            return CreateCronTimePiece() + string.Format("/{0} 1/1 * ? *",
                GentagTimeEdt.Value
            );
        }

        /// <summary>
        /// A step of 2 at 08:30 gives "0 30 8 1/2 * ? *".
        /// </summary>
        private string CreateCronFromGentagDaglig() {
            string cron = CreateCronTimePiece();
            cron += " " + string.Format("1/{0} * ? *",
                GentagDageEdt.Value
            );
            return cron;
        }

        private string CreateCronFromGentagUgentlig() {
            string cron = CreateCronTimePiece();
            cron += " ? " + "* days *";
            string weekDays = "";
            // The list holds days in column order, so checked items are sorted by Tag (Monday 1 to
            // Sunday 7); Friday and Monday give "MON,FRI" in place of the "days" placeholder.
            var selectedDays = GentagUgentligDageCheckList.CheckedItems
                    .OfType<CheckedListBoxItem>()
                    .OrderBy(x => int.Parse(x.Tag.ToString()));
            foreach (CheckedListBoxItem item in selectedDays) {
                if (string.IsNullOrEmpty(weekDays))
                    weekDays = item.Value.ToString();
                else
                    weekDays += ',' + item.Value.ToString();
            }
            cron = cron.Replace("days", weekDays);
            return cron;
        }

        private string CreateCronFromGentagMdl() {
            string cron = CreateCronTimePiece();
            cron += " " + "days" + " month ? " + "*";
            // Spaces are stripped so the combo's list, e.g. "JAN, MAR", becomes "JAN,MAR"; an
            // empty value means every month.
            string months = ((((DevExpress.XtraEditors.BaseEdit)(this.GentagMdlListCombo)).EditValue)).ToString().Replace(" ", "");
            if (string.IsNullOrEmpty(months))
                months = "*";
            cron = cron.Replace("month", months);
            string mdlDage = "";
            // Sorting by Tag puts Ultimo (32) after day 31: days 1, 15 and Ultimo in January and
            // March at 06:00 give "0 0 6 1,15,L JAN,MAR ? *".
            var selectedDays = GentagMdlDageCheckList.CheckedItems
                .OfType<CheckedListBoxItem>()
                .OrderBy(x => int.Parse(x.Tag.ToString()));
            foreach (CheckedListBoxItem item in selectedDays) {
                if (string.IsNullOrEmpty(mdlDage))
                    mdlDage = item.Value.ToString();
                else
                    mdlDage += ',' + item.Value.ToString();
            }
            // With no day checked, every day is used.
            if (string.IsNullOrEmpty(mdlDage))
                mdlDage = "*";
            cron = cron.Replace("days", mdlDage);
            return cron;
        }

        private void Gentag_Changed(object sender, DevExpress.XtraEditors.Controls.ItemCheckEventArgs e) {
            DoGentag_Changed();
        }

        private void SimpleButton1_Click(object sender, System.EventArgs e) {
            _cronStringToReturn = CronOutputEdt.Text;
            isCronSaved = true;
            Close();
        }

        public string getCronOutput() {
            return _cronStringToReturn;
        }

        public bool getCronStatus() {
            return isCronSaved;
        }
    }
}
