using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace ObvaLor.Tests
{
    /// <summary>
    /// Answers modal dialogs for a test instead of blocking on them: a timer of the test's thread
    /// (it ticks inside each modal loop) runs the action once on each open form that matches.
    /// </summary>
    public sealed class FormDriver : IDisposable
    {
        private readonly List<Timer> timers = new List<Timer>();
        private readonly List<KeyValuePair<Func<Form, bool>, Action<Form>>> handlers = new List<KeyValuePair<Func<Form, bool>, Action<Form>>>();
        private readonly HashSet<Form> handled = new HashSet<Form>();

        public FormDriver()
        {
            StartTimer();
        }

        /// <summary>
        /// A timer does not tick again while its own Tick runs, so each action gets a fresh timer
        /// first, to answer the dialogs that the action opens.
        /// </summary>
        private void StartTimer()
        {
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    if (!form.Visible || handled.Contains(form)) continue;
                    foreach (var handler in handlers)
                    {
                        if (!handler.Key(form)) continue;
                        handled.Add(form);
                        timer.Stop();
                        StartTimer();
                        handler.Value(form);
                        return;
                    }
                }
            };
            timers.Add(timer);
            timer.Start();
        }

        public FormDriver On(Func<Form, bool> match, Action<Form> action)
        {
            handlers.Add(new KeyValuePair<Func<Form, bool>, Action<Form>>(match, action));
            return this;
        }

        public static T Find<T>(Control parent, string name) where T : Control
        {
            return (T)parent.Controls.Find(name, true).Single();
        }

        public void Dispose()
        {
            foreach (Timer timer in timers.ToList())
            {
                timer.Stop();
                timer.Dispose();
            }
        }
    }
}
