// Stands in for the linear encoder board (the "Indigo Encoder" micro controller) that MiteRex's
// LinearEncoder reads: "#/..#.." commands in, positions in micrometres streamed out as lines.
using System;
using System.Threading;

namespace Devices
{
    /// <summary>
    /// Streams PositionUM every 50 ms while streaming is on. "#/Z#0" zeroes the position and
    /// "#/Z#-" followed by 4 raw bytes (int32, little-endian) sets it.
    /// </summary>
    public class Encoder : PtyDevice
    {
        public volatile int PositionUM = 0;
        public volatile bool Streaming = false;
        public volatile bool Measuring = false;

        private bool _bAwaitPosition = false;
        private readonly Timer StreamTimer;

        public Encoder()
        {
            StreamTimer = new Timer(s => { if (Streaming) Send(PositionUM + "\r\n"); }, null, 50, 50);
        }

        protected override void Parse()
        {
            while (true)
            {
                if (_bAwaitPosition)
                {
                    if (Pending.Count < 4)
                        return;
                    PositionUM = BitConverter.ToInt32(Pending.GetRange(0, 4).ToArray(), 0);
                    Pending.RemoveRange(0, 4);
                    _bAwaitPosition = false;
                }
                string line = TakeLine('\n');
                if (line == null)
                    return;
                Record(line);
                switch (line)
                {
                    case "?Encoder?": Send("Indigo Encoder\r\n"); break;
                    case "#/Z#0": PositionUM = 0; break;
                    case "#/Z#-": _bAwaitPosition = true; break;
                    case "#/S#1": Streaming = true; break;
                    case "#/S#0": Streaming = false; break;
                    case "#/M#1": Measuring = true; break;
                    case "#/M#0": Measuring = false; break;
                }
            }
        }
    }
}
