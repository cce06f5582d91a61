/*
 * Decodes an audio file on a background worker into an in-memory wave stream and hands it to
 * CustomWave, reporting progress through a shared StatusForm. LoadAudioFile clears the previous
 * result, shows the form and starts the worker. worker_DoWork runs LoadAudio and stores either the
 * path or the caught exception as the result. worker_RunWorkerCompleted hides the form and raises
 * LoadSuccess or LoadFailure from that result. CustomWave and CurrentFile hold the last successful
 * load until the next load starts.
 */
using System;
using System.IO;
using System.ComponentModel;
using WaveLib;
using Yeti.MMedia;
using Yeti.WMFSdk;
using System.Windows.Forms;

namespace CrossTalkEVP
{
    // This delegates to the handling methods
    public delegate void LoadSuccessEventHandler(object sender, LoadSuccessEventArgs e);
    public delegate void LoadFailureEventHandler(object sender, LoadFailureEventArgs e);

    public class AudioConverter
    {
        private StatusForm statusForm;
        private BackgroundWorker worker;

        public AudioConverter(StatusForm sharedStatusForm)
        {
            this.statusForm = sharedStatusForm;
            this.worker = new BackgroundWorker();
            this.worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            this.worker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            // "none" marks that no file is loaded; LoadAudioFile resets to it before each load.
            this.CurrentFile = "none";
        }

        public CustomWave CustomWave;
        public string CurrentFile;

        // Load Success Event
        protected virtual void OnLoadSuccess(LoadSuccessEventArgs e)
        {
            if (this.LoadSuccess != null)
            {
                LoadSuccess(this, e);
            }
        }
        // LoadSuccess event that occurs after the file has been loaded successfully.
        public event LoadSuccessEventHandler LoadSuccess;

        // Load Failure Event
        protected virtual void OnLoadFailure(LoadFailureEventArgs e)
        {
            if (this.LoadFailure != null)
            {
                LoadFailure(this, e);
            }
        }
        // LoadFailure event that occurs when the file failed to load.
        public event LoadFailureEventHandler LoadFailure;

        public bool IsWaveLoaded
        {
            get 
            {
                return !(this.CustomWave == null);
            }
        }

        public bool IsWaveSplit
        {
            get
            {
                return IsWaveLoaded && this.CustomWave.SubStreamsUpperLimit > 0;
            }
        }

        public int WaveSplitMS
        {
            get
            {
                if (this.CustomWave != null)
                {
                    return this.CustomWave.SplitMs;
                }
                else
                {
                    return -1;
                }
            }
        }

        private void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            this.statusForm.Hide();
            
            // worker_DoWork catches every exception, so e.Error stays null and the outcome is read
            // from the type of e.Result instead.
            if (e.Result is Exception)
            {
                this.OnLoadFailure(new LoadFailureEventArgs(e.Result as Exception));
            }
            else
            {
                // CurrentFile is set only on success, so after a failure it stays "none".
                this.CurrentFile = (e.Result as String);
                this.OnLoadSuccess(new LoadSuccessEventArgs(this.CurrentFile));
            }
        }

        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            string filePath = e.Argument as string;
            try
            {
                this.LoadAudio(filePath);
                e.Result = filePath;
            }
            catch (Exception ex)
            {
                e.Result = ex; // Something's wrong.. Oh well!
            }
        }
        
        private void LoadAudio(string inPath)
        {
            // Updating the actions progress bar
            this.statusForm.SetStatusText("Loading Audio File...");
            this.statusForm.SetProgressBarStyle(ProgressBarStyle.Marquee);

            //loading into a stream
            Stream decodedStream = null;

            // The file is first opened as WAV. An access denial is rethrown at once without trying
            // WMA, while any other error is swallowed so the WMA decoder gets a try. If both fail,
            // decodedStream stays null and "Unsupported Audio File." is thrown.
            try 
            { 
                decodedStream = new WaveStream(inPath); 
            }
            catch (UnauthorizedAccessException ex)
            {
                throw ex;
            }
            catch {}

            if (decodedStream == null)
            {
                try 
                { 
                    decodedStream = new WmaStream(inPath); 
                }
                catch {}
            }

            if (decodedStream != null)
            {
                // checking file type
                WaveFormat format = new WaveFormat(44100, 16, 2);

                bool showPb = false; // Showing a conversion message & progress bar per WMA file
                if (decodedStream is WaveStream)
                {
                    format = (decodedStream as WaveStream).Format;
                }
                else if (decodedStream is WmaStream)
                {
                    // Only WMA input switches to a continuous bar whose maximum is the decoded
                    // stream's Length cast to int. WAV input keeps the marquee, though
                    // StepProgressBar is still called for each chunk.
                    format = (decodedStream as WmaStream).Format;
                    this.statusForm.SetStatusText("Converting Audio File...");
                    this.statusForm.SetProgressBarStyle(ProgressBarStyle.Continuous);
                    this.statusForm.SetProgressBarMaximum((int)decodedStream.Length);
                    showPb = true;
                }

                try
                {
                    // Decoding the file to a single stream
                    MemoryStream finalWaveStream = new MemoryStream();
                    AudioWriter wavWriter = new WaveWriter(finalWaveStream, format);
                    // The buffer holds one second of audio. For 44100 Hz, 16-bit stereo,
                    // nAvgBytesPerSec is 44100 × 2 channels × 2 bytes = 176400, so each loop pass
                    // copies and reports up to that many bytes.
                    byte[] buffer = new byte[format.nAvgBytesPerSec];
                    int read;
                    while ((read = decodedStream.Read(buffer, 0, buffer.Length)) > 0)
                    {
                        wavWriter.Write(buffer, 0, read);
                        this.statusForm.StepProgressBar(read);
                    }
                    // Flush completes the writer's output into the MemoryStream, and the position
                    // is rewound so CustomWave reads from the start.
                    wavWriter.Flush();
                    wavWriter = null;
                    finalWaveStream.Position = 0;

                    // Blitting the stream to
                    if (showPb)
                    {
                        this.statusForm.SetStatusText("Loading Audio File...");
                        this.statusForm.SetProgressBarStyle(ProgressBarStyle.Marquee);
                    }

                    this.CustomWave = new CustomWave(finalWaveStream, this.statusForm);
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    // The decoded source is closed whether or not building CustomWave succeeded.
                    // The MemoryStream is not closed here because CustomWave was given it.
                    decodedStream.Close();
                    decodedStream = null;
                    GC.Collect();
                }
            }
            else
            {
                GC.Collect();
                throw new Exception("Unsupported Audio File.");
            }
        }

        /// <summary>
        /// Returns immediately; the outcome arrives later through LoadSuccess or LoadFailure. The
        /// previous wave is dropped first, so IsWaveLoaded is false during the load. RunWorkerAsync
        /// throws InvalidOperationException if a load is still running, and by then that reset has
        /// already happened.
        /// </summary>
        public void LoadAudioFile(string inPath)
        {
            this.CurrentFile = "none";
            this.CustomWave = null;
            GC.Collect();

            this.statusForm.Show();
            this.worker.RunWorkerAsync(inPath);
        }
    }

    public class LoadSuccessEventArgs : EventArgs
    {
        public readonly String Path;
        public LoadSuccessEventArgs(String path)
        {
            this.Path = path;
        }
    }

    public class LoadFailureEventArgs : EventArgs
    {
        public readonly Exception Exception;
        public LoadFailureEventArgs(Exception exception)
        {
            this.Exception = exception;
        }
    }
}
