/*
 * Tests AudioConverter from file to event: WAV files of silence are written with NAudio, a WMA is
 * generated with ffmpeg, and a text file serves as unsupported input. Load installs a
 * WindowsFormsSynchronizationContext, subscribes to both events and pumps messages for up to 60
 * seconds until one fires, returning its args or null. Test parallelization is turned off for the
 * whole assembly.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using NAudio.Wave;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CrossTalkEVP.Tests
{
    public class AudioConverterTests
    {
        // Loads the file as MainForm does, pumping messages until LoadSuccess or LoadFailure fires.
        private static EventArgs Load(AudioConverter converter, string path)
        {
            // Installed before the load starts; DoEvents below then pumps this thread's messages
            // while the test waits.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            EventArgs result = null;
            // On a reused converter each Load adds another pair of handlers, and older ones also
            // fire on later loads, which only writes to their own earlier locals.
            converter.LoadSuccess += delegate (object sender, LoadSuccessEventArgs e) { result = e; };
            converter.LoadFailure += delegate (object sender, LoadFailureEventArgs e) { result = e; };
            converter.LoadAudioFile(path);
            Stopwatch watch = Stopwatch.StartNew();
            while (result == null && watch.Elapsed < TimeSpan.FromSeconds(60))
            {
                Application.DoEvents();
                Thread.Sleep(10);
            }
            return result;
        }

        private static string WriteWave(int rate, int channels, int milliseconds)
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wav");
            using (WaveFileWriter writer = new WaveFileWriter(path, new NAudio.Wave.WaveFormat(rate, 16, channels)))
            {
                // Bytes per second times duration: 8000 Hz mono 16-bit for 1000 ms gives 8000 * 1
                // * 2 * 1000 / 1000 = 16000 bytes.
                byte[] silence = new byte[rate * channels * 2 * milliseconds / 1000];
                writer.Write(silence, 0, silence.Length);
            }
            return path;
        }

        [Fact]
        public void WaveLoadsAndIsSplitIntoWholeFrames()
        {
            AudioConverter converter = new AudioConverter(new StatusForm());
            string path = WriteWave(8000, 1, 1000);
            LoadSuccessEventArgs success = Assert.IsType<LoadSuccessEventArgs>(Load(converter, path));
            Assert.Equal(path, success.Path);
            Assert.Equal(path, converter.CurrentFile);
            Assert.True(converter.IsWaveSplit);
            Assert.Equal(250, converter.WaveSplitMS);
            // Pieces of 250 ms at 16000 bytes per second are 4000 bytes, so 16000 bytes make four
            // pieces, with indices 0 to 3.
            Assert.Equal(3, converter.CustomWave.SubStreamsUpperLimit);

            // 250 ms of 11025 Hz 16-bit stereo is 11025 bytes, cut to 11024: whole 4-byte frames.
            Assert.IsType<LoadSuccessEventArgs>(Load(converter, WriteWave(11025, 2, 1000)));
            Assert.Equal(4, converter.CustomWave.SubStreamsUpperLimit);
            Assert.Equal(11024, converter.CustomWave.SubStreams[0].Length);
            // 1000 ms here is 44100 bytes; four 11024-byte pieces take 44096 of them, leaving a
            // fifth piece of 4 bytes at index 4.
            Assert.Equal(4, converter.CustomWave.SubStreams[4].Length);

            Assert.IsType<LoadSuccessEventArgs>(Load(converter, WriteWave(8000, 1, 100)));
            Assert.True(converter.IsWaveLoaded);
            // 100 ms is 1600 bytes, less than one 4000-byte piece, so there is a single sub-stream
            // and no split.
            Assert.False(converter.IsWaveSplit);
        }

        [Fact]
        public void WmaLoadsThroughFfmpeg()
        {
            string path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".wma");
            // Requires ffmpeg on the PATH; it encodes a one-second sine as wmav2.
            using (Process ffmpeg = Process.Start("ffmpeg", "-nostdin -v quiet -f lavfi -i sine=duration=1 -c:a wmav2 " + path))
            {
                ffmpeg.WaitForExit();
            }
            AudioConverter converter = new AudioConverter(new StatusForm());
            Assert.IsType<LoadSuccessEventArgs>(Load(converter, path));
            Assert.Equal(path, converter.CurrentFile);
            // One second of decoded audio is longer than one 250 ms piece, so it is split.
            Assert.True(converter.IsWaveSplit);
            Assert.Equal(250, converter.WaveSplitMS);
        }

        [Fact]
        public void TextFileFailsAsUnsupported()
        {
            string path = Path.GetTempFileName();
            File.WriteAllText(path, "not audio");
            AudioConverter converter = new AudioConverter(new StatusForm());
            LoadFailureEventArgs failure = Assert.IsType<LoadFailureEventArgs>(Load(converter, path));
            Assert.Equal("Unsupported Audio File.", failure.Exception.Message);
            Assert.False(converter.IsWaveLoaded);
            // After the failure no file counts as loaded, and CurrentFile reads "none".
            Assert.Equal("none", converter.CurrentFile);
        }
    }
}
