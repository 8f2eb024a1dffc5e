// Stands in for the Optotune focus lens driver that MiteRex's OptoFocus drives: "Start" answered
// with "Ready", then 6-byte frames 'A' 'w' high low '&' 0x93 that set the lens position.
using System.Collections.Generic;

namespace Devices
{
    /// <summary>
    /// Keeps the position of every frame in Positions and each frame's bytes in Frames.
    /// </summary>
    public class FocusLens : PtyDevice
    {
        private readonly List<int> PositionList = new List<int>();
        private readonly List<byte[]> FrameList = new List<byte[]>();

        public int[] Positions { get { lock (PositionList) return PositionList.ToArray(); } }
        public byte[][] Frames { get { lock (PositionList) return FrameList.ToArray(); } }

        protected override void Parse()
        {
            while (Pending.Count >= 5)
            {
                if (Pending[0] == 'S' && System.Text.Encoding.ASCII.GetString(Pending.GetRange(0, 5).ToArray()) == "Start")
                {
                    Pending.RemoveRange(0, 5);
                    Record("Start");
                    Send("Ready\r\n");
                }
                else if (Pending[0] == 'A' && Pending[1] == 'w')
                {
                    if (Pending.Count < 6)
                        return;
                    byte[] frame = Pending.GetRange(0, 6).ToArray();
                    Pending.RemoveRange(0, 6);
                    lock (PositionList)
                    {
                        FrameList.Add(frame);
                        PositionList.Add((short)(frame[2] << 8 | frame[3]));
                    }
                }
                else
                    Pending.RemoveAt(0);
            }
        }
    }
}
