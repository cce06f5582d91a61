/*
 * Builds the main window in code and connects it to an AudioConverter and an AdRotator. Opening a
 * file only starts LoadAudioFile; the label or an error box changes later, when the converter
 * raises LoadSuccess or LoadFailure. The rotator's Rotate event calls ShowAd again, and a click on
 * the picture box opens the shown ad's destination. If the rotator cannot be built, adRotator and
 * currentAd stay null and the picture box stays empty.
 */
using System;
using System.Configuration;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace CrossTalkEVP
{
    /// <summary>
    /// The main window: opens an audio file through the AudioConverter, shows what was loaded,
    /// and shows the current ad from the AdRotator, if its ad list could be read.
    /// </summary>
    public class MainForm : Form
    {
        /// <summary>
        /// One StatusForm is created here and handed to the AudioConverter, which reports its
        /// progress through it.
        /// </summary>
        private StatusForm statusForm;
        private AudioConverter audioConverter;
        private Label fileLabel;
        private PictureBox adPictureBox;
        private AdRotator adRotator;
        /// <summary>
        /// Stays null until a GetAd call succeeds, which is what the click handler checks for.
        /// </summary>
        private Ad currentAd;

        public MainForm()
        {
            this.Text = "CrossTalkEVP";
            this.ClientSize = new Size(492, 160);

            Button openButton = new Button();
            openButton.Text = "Open Audio File...";
            openButton.SetBounds(12, 12, 150, 28);
            openButton.Click += new EventHandler(openButton_Click);

            this.fileLabel = new Label();
            this.fileLabel.Text = "No audio file loaded.";
            this.fileLabel.SetBounds(12, 50, 468, 34);

            this.adPictureBox = new PictureBox();
            this.adPictureBox.SetBounds(12, 88, 468, 60);
            this.adPictureBox.SizeMode = PictureBoxSizeMode.Zoom;
            this.adPictureBox.Cursor = Cursors.Hand;
            this.adPictureBox.Click += new EventHandler(adPictureBox_Click);

            this.Controls.Add(openButton);
            this.Controls.Add(this.fileLabel);
            this.Controls.Add(this.adPictureBox);

            this.statusForm = new StatusForm();
            this.audioConverter = new AudioConverter(this.statusForm);
            // Both handlers are attached before any load can start, so the outcome of the first
            // load reaches the form.
            this.audioConverter.LoadSuccess += new LoadSuccessEventHandler(audioConverter_LoadSuccess);
            this.audioConverter.LoadFailure += new LoadFailureEventHandler(audioConverter_LoadFailure);

            try
            {
                // The list location comes from the AdListUrl app setting; 10000 is the rotation
                // delay, in milliseconds as the tests' delayMS parameter shows.
                this.adRotator = new AdRotator(ConfigurationManager.AppSettings["AdListUrl"], 10000);
                this.adRotator.Rotate += new EventHandler(adRotator_Rotate);
                // ShowAd catches its own failures, so an exception reaching the catch below comes
                // from building the rotator, such as the ArgumentException the tests expect for a
                // malformed list.
                this.ShowAd();
            }
            catch (Exception)
            {
                // Without a readable ad list the program runs on without ads.
            }
        }

        private void openButton_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dialog = new OpenFileDialog())
            {
                dialog.Filter = "Audio Files (*.wav;*.wma)|*.wav;*.wma|All Files (*.*)|*.*";
                if (dialog.ShowDialog(this) == DialogResult.OK)
                {
                    // The call returns before loading ends; the result comes back through
                    // LoadSuccess or LoadFailure.
                    this.audioConverter.LoadAudioFile(dialog.FileName);
                }
            }
        }

        private void audioConverter_LoadSuccess(object sender, LoadSuccessEventArgs e)
        {
            this.fileLabel.Text = e.Path;
            // A file no longer than one piece, such as the tests' 100 ms wave, is not split, so
            // only the path is shown.
            if (this.audioConverter.IsWaveSplit)
            {
                this.fileLabel.Text += Environment.NewLine + "split every " + this.audioConverter.WaveSplitMS + " ms";
            }
        }

        private void audioConverter_LoadFailure(object sender, LoadFailureEventArgs e)
        {
            // Only the exception message is shown, and the label keeps the previously loaded file.
            MessageBox.Show(this, e.Exception.Message, "CrossTalkEVP", MessageBoxButtons.OK, MessageBoxIcon.Error);
        }

        private void adRotator_Rotate(object sender, EventArgs e)
        {
            this.ShowAd();
        }

        private void ShowAd()
        {
            try
            {
                // If GetAd throws, currentAd is not reassigned, so a click still opens the ad
                // whose image is on screen.
                this.currentAd = this.adRotator.GetAd();
                this.adPictureBox.Image = this.currentAd.Image;
            }
            catch (Exception)
            {
                // Every image failed, so the ad shown stays.
            }
        }

        private void adPictureBox_Click(object sender, EventArgs e)
        {
            if (this.currentAd == null)
            {
                return;
            }
            // Mono on Linux cannot shell-open a URL with Process.Start, so it goes to xdg-open there.
            if (Environment.OSVersion.Platform == PlatformID.Unix)
            {
                // The URL is wrapped in quotes so that xdg-open gets it as a single argument even
                // if it holds spaces.
                Process.Start("xdg-open", "\"" + this.currentAd.DestinationUrl + "\"");
            }
            else
            {
                Process.Start(this.currentAd.DestinationUrl);
            }
        }
    }
}
