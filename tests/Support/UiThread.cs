using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests.Support
{
    /// <summary>Runs a test's windows on a thread of their own, and reaches the controls a form keeps private.</summary>
    public static class UiThread
    {
        // Mono's WindowsFormsSynchronizationContext hands every await's continuation to the thread that
        // first used it, so all tests' windows share one STA thread.
        private static readonly BlockingCollection<Action> Work = Start();

        public static void Run(Action test)
        {
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try { test(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                // A window left waiting for an answer would stop the whole run: end it with that window's caption instead.
                if (!done.Wait(TimeSpan.FromMinutes(5)))
                {
                    Console.Error.WriteLine("A test's window is still open and waiting: " + string.Join(", ", Application.OpenForms.Cast<Form>().Select(f => f.Text)));
                    Environment.Exit(1);
                }
            }
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
        }

        private static BlockingCollection<Action> Start()
        {
            // Mono's file dialog opens in the folder it was last used in, else on the desktop, and stops at a notice
            // when that is gone too: give the user a desktop, as a desktop user has.
            Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Desktop, Environment.SpecialFolderOption.DoNotVerify));
            var work = new BlockingCollection<Action>();
            var thread = new Thread(() => { foreach (var action in work.GetConsumingEnumerable()) action(); }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            return work;
        }

        public static T Field<T>(object owner, string name)
        {
            return (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);
        }

        /// <summary>Shows the control in a window, as a user sees it.</summary>
        public static Form Show(Control control)
        {
            var form = control as Form ?? new Form { Width = 800, Height = 500 };
            if (form != control)
            {
                control.Dock = DockStyle.Fill;
                form.Controls.Add(control);
            }
            form.Show();
            Application.DoEvents();
            return form;
        }

        /// <summary>
        /// Runs code that opens modal windows (message boxes, dialogs) on this thread; each window
        /// that appears is handed to answer, which fills it in and closes it. Returns the captions
        /// of the windows in the order they appeared.
        /// </summary>
        public static List<string> Answering(Action action, Action<Form> answer)
        {
            var seen = new List<Form>();
            using (var timer = new System.Windows.Forms.Timer { Interval = 50 })
            {
                timer.Tick += (s, e) =>
                {
                    foreach (var form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && !seen.Contains(f)).ToList())
                    {
                        seen.Add(form);
                        answer(form);
                    }
                };
                timer.Start();
                try { action(); }
                // Mono finalizes a closed window that was never disposed at exit, when drawing no
                // longer works, and the process fails.
                finally { seen.ForEach(f => f.Dispose()); }
            }
            return seen.Select(f => f.Text).ToList();
        }

        /// <summary>
        /// Lets the windows work (timers, awaited queries) at least once and then until done holds or
        /// the seconds have passed; says whether done holds.
        /// </summary>
        public static bool WaitUntil(Func<bool> done, int seconds)
        {
            var clock = System.Diagnostics.Stopwatch.StartNew();
            do
            {
                Application.DoEvents();
                Thread.Sleep(20);
            } while (!done() && clock.Elapsed.TotalSeconds < seconds);
            return done();
        }

        /// <summary>Raises a protected On... event method, as the control does on user input.</summary>
        public static void Raise(Control control, string method, EventArgs e)
        {
            typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { e });
        }
    }
}
