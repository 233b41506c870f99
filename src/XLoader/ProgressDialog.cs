using System;
using System.Windows.Forms;

namespace XLoader
{
    /// <summary>
    /// A modeless window with a progress bar and a Cancel button for long runs. The caller steps it
    /// with ProgressIncrement, reads CancelPending and closes it with CloseIt.
    /// </summary>
    public class ProgressDialog : IDisposable
    {
        private readonly Form form;
        private readonly ProgressBar bar;
        private readonly Label label;

        public ProgressDialog(string title, string text, int minimum, int step, int maximum, bool topMost, bool canCancel)
        {
            form = new Form { Text = title, Width = 420, Height = 140, TopMost = topMost, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterScreen };
            label = new Label { Text = text, Dock = DockStyle.Top };
            bar = new ProgressBar { Minimum = minimum, Maximum = Math.Max(minimum, maximum), Step = step, Dock = DockStyle.Top };
            var cancel = new Button { Text = "Cancel", Dock = DockStyle.Bottom, Enabled = canCancel };
            cancel.Click += (s, e) => CancelPending = true;
            form.Controls.Add(bar);
            form.Controls.Add(label);
            form.Controls.Add(cancel);
        }

        public bool CancelPending { get; private set; }

        public void RunDialog()
        {
            form.Show();
            Application.DoEvents();
        }

        /// <summary>
        /// Moves the bar by value steps, stopping at its maximum; with doEvents the window repaints
        /// and the Cancel button is read.
        /// </summary>
        public void ProgressIncrement(int value, bool doEvents)
        {
            bar.Value = Math.Min(bar.Maximum, bar.Value + value * bar.Step);
            if (doEvents)
            {
                Application.DoEvents();
            }
        }

        public void CloseIt()
        {
            if (!form.IsDisposed)
            {
                form.Close();
            }
        }

        public void Dispose()
        {
            CloseIt();
            form.Dispose();
        }
    }
}
