using System.Collections.Generic;
using System.IO;
using WaveLib;

namespace CrossTalkEVP
{
    /// <summary>
    /// A decoded wave held in memory, its PCM data cut into consecutive sub-streams of SplitMs
    /// milliseconds of whole sample frames; the last may be shorter.
    /// </summary>
    public class CustomWave
    {
        public readonly int SplitMs = 250;
        public readonly MemoryStream[] SubStreams;
        // The index of the last sub-stream, so a wave no longer than one piece is not split.
        public readonly int SubStreamsUpperLimit;

        public CustomWave(Stream waveStream, StatusForm statusForm)
        {
            statusForm.SetStatusText("Splitting Audio File...");

            WaveStream wave = new WaveStream(waveStream);
            int pieceLength = wave.Format.nAvgBytesPerSec * this.SplitMs / 1000;
            pieceLength -= pieceLength % wave.Format.nBlockAlign;

            List<MemoryStream> pieces = new List<MemoryStream>();
            byte[] buffer = new byte[pieceLength];
            int read;
            while ((read = wave.Read(buffer, 0, buffer.Length)) > 0)
            {
                MemoryStream piece = new MemoryStream(read);
                piece.Write(buffer, 0, read);
                piece.Position = 0;
                pieces.Add(piece);
            }

            this.SubStreams = pieces.ToArray();
            this.SubStreamsUpperLimit = this.SubStreams.Length - 1;
        }
    }
}
