// Stand-in for Yeti.WMFSdk's WmaStream: the Windows Media Format SDK is not on these machines, so
// decoding is handed on to ffmpeg, which writes a 16-bit PCM WAV to a temporary file that is read
// back through WaveLib.WaveStream.
using System.Diagnostics;
using System.IO;

namespace Yeti.WMFSdk
{
    /// <summary>
    /// Reads the decoded PCM data of a WMA file. A file ffmpeg cannot decode, or no ffmpeg, throws.
    /// </summary>
    public class WmaStream : NAudio.Wave.WaveStream
    {
        public readonly WaveLib.WaveFormat Format;
        private WaveLib.WaveStream wave;

        public WmaStream(string path)
        {
            string wavPath = Path.GetTempFileName();
            try
            {
                ProcessStartInfo info = new ProcessStartInfo("ffmpeg", "-nostdin -v quiet -y -i \"" + path + "\" -vn -acodec pcm_s16le -f wav \"" + wavPath + "\"");
                info.UseShellExecute = false;
                using (Process ffmpeg = Process.Start(info))
                {
                    ffmpeg.WaitForExit();
                    if (ffmpeg.ExitCode != 0)
                    {
                        throw new InvalidDataException("ffmpeg could not decode " + path);
                    }
                }
                this.wave = new WaveLib.WaveStream(new MemoryStream(File.ReadAllBytes(wavPath)));
                this.Format = this.wave.Format;
            }
            finally
            {
                File.Delete(wavPath);
            }
        }

        public override NAudio.Wave.WaveFormat WaveFormat
        {
            get { return this.wave.WaveFormat; }
        }

        public override long Length
        {
            get { return this.wave.Length; }
        }

        public override long Position
        {
            get { return this.wave.Position; }
            set { this.wave.Position = value; }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            return this.wave.Read(buffer, offset, count);
        }
    }
}
