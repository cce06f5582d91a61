// Stand-in for the Yeti.MMedia writers, which no registry serves; WAV writing is handed on to
// NAudio's WaveFileWriter.
using System.IO;
using NAudio.Wave;

namespace Yeti.MMedia
{
    public abstract class AudioWriter
    {
        public abstract void Write(byte[] buffer, int offset, int count);

        public abstract void Flush();
    }

    /// <summary>
    /// Writes PCM data as a WAV. After Flush the stream holds a valid WAV and stays open.
    /// </summary>
    public class WaveWriter : AudioWriter
    {
        private WaveFileWriter writer;

        public WaveWriter(Stream output, WaveLib.WaveFormat format)
        {
            this.writer = new WaveFileWriter(output, new NAudio.Wave.WaveFormat(format.nSamplesPerSec, format.wBitsPerSample, format.nChannels));
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            this.writer.Write(buffer, offset, count);
        }

        public override void Flush()
        {
            this.writer.Flush();
        }
    }
}
