// Stands in for the light box's USB-ISS style I/O adapter that MiteRex's LightControl drives: 2-byte
// commands, 0x5A 0x03 answered with its 8-byte serial number, 'c' plus a bit mask sets the lines.
using System.Collections.Generic;

namespace Devices
{
    /// <summary>
    /// Keeps every light mask it was sent in Masks (bit 0 line 1, bit 1 line 2, bit 2 line 3).
    /// </summary>
    public class LightBox : PtyDevice
    {
        public const string SerialNumber = "00012345";

        private readonly List<int> MaskList = new List<int>();

        public int[] Masks { get { lock (MaskList) return MaskList.ToArray(); } }

        protected override void Parse()
        {
            while (Pending.Count >= 2)
            {
                byte command = Pending[0];
                byte value = Pending[1];
                Pending.RemoveRange(0, 2);
                if (command == 0x5A && value == 0x03)
                {
                    Record("ISS_SER_NUM");
                    Send(SerialNumber);
                }
                else if (command == 'c')
                {
                    Record("c" + value);
                    lock (MaskList)
                        MaskList.Add(value);
                }
            }
        }
    }
}
