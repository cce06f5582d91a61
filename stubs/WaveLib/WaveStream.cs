// Stand-in for the WaveLib library, which no registry serves: WaveFormat and a reading
// WaveStream, with RIFF parsing handed on to NAudio's WaveFileReader.
using System.IO;
using NAudio.Wave;

namespace WaveLib
{
    public class WaveFormat
    {
        public short nChannels;
        public int nSamplesPerSec;
        public int nAvgBytesPerSec;
        public short nBlockAlign;
        public short wBitsPerSample;

        public WaveFormat(int rate, int bits, int channels)
        {
            this.nChannels = (short)channels;
            this.nSamplesPerSec = rate;
            this.wBitsPerSample = (short)bits;
            this.nBlockAlign = (short)(channels * bits / 8);
            this.nAvgBytesPerSec = rate * this.nBlockAlign;
        }
    }

    /// <summary>
    /// Reads the PCM data of a WAV file or stream; anything that is not a WAV throws.
    /// </summary>
    public class WaveStream : WaveFileReader
    {
        public WaveStream(string path) : base(path)
        {
        }

        public WaveStream(Stream stream) : base(stream)
        {
        }

        public WaveFormat Format
        {
            get { return new WaveFormat(this.WaveFormat.SampleRate, this.WaveFormat.BitsPerSample, this.WaveFormat.Channels); }
        }
    }
}
