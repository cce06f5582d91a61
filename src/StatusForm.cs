using System.Drawing;
using System.Windows.Forms;

namespace CrossTalkEVP
{
    /// <summary>
    /// The shared status window: a line of text and a progress bar. Its setters are called from
    /// AudioConverter's worker thread, so each runs on the form's own thread.
    /// </summary>
    public class StatusForm : Form
    {
        private Label statusLabel;
        private ProgressBar progressBar;

        public StatusForm()
        {
            this.Text = "CrossTalkEVP";
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.ControlBox = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.ClientSize = new Size(320, 70);

            this.statusLabel = new Label();
            this.statusLabel.SetBounds(12, 10, 296, 20);
            this.progressBar = new ProgressBar();
            this.progressBar.SetBounds(12, 36, 296, 22);
            this.Controls.Add(this.statusLabel);
            this.Controls.Add(this.progressBar);
        }

        public void SetStatusText(string text)
        {
            this.Invoke(new MethodInvoker(delegate { this.statusLabel.Text = text; }));
        }

        public void SetProgressBarStyle(ProgressBarStyle style)
        {
            this.Invoke(new MethodInvoker(delegate { this.progressBar.Style = style; }));
        }

        /// <summary>
        /// Sets the maximum, and the bar starts again from 0.
        /// </summary>
        public void SetProgressBarMaximum(int maximum)
        {
            this.Invoke(new MethodInvoker(delegate
            {
                this.progressBar.Value = 0;
                this.progressBar.Maximum = maximum;
            }));
        }

        /// <summary>
        /// Does nothing while the bar is a Marquee, since Increment throws then.
        /// </summary>
        public void StepProgressBar(int step)
        {
            this.Invoke(new MethodInvoker(delegate
            {
                if (this.progressBar.Style != ProgressBarStyle.Marquee)
                {
                    this.progressBar.Increment(step);
                }
            }));
        }
    }
}
