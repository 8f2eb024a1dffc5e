// Stands in for the Lin Engineering R256 stepper controller of the Z stage that MiteRex's ZStage
// drives: AllMotion-style "/1...R" commands ending in "\r\n", answered with FF "/0`" frames.
using System.Text;

namespace Devices
{
    /// <summary>
    /// Answers the firmware query "/1&amp;" after a short pause (ZStage's Init discards what arrived
    /// before it reads) and the position query "/1?0" at once. P, D and A moves change StepPosition.
    /// </summary>
    public class ZStageMotor : PtyDevice
    {
        public const string Firmware = "EZHR17EN AllMotion Firmware v6.2";
        public volatile int StepPosition = 0;

        /// <summary>
        /// A reply frame: FF '/' '0' status '`' (idle), the data, ETX, "\r\n".
        /// </summary>
        private static byte[] Frame(string Data)
        {
            byte[] text = Encoding.ASCII.GetBytes("/0`" + Data);
            byte[] frame = new byte[text.Length + 4];
            frame[0] = 0xFF;
            text.CopyTo(frame, 1);
            frame[frame.Length - 3] = 0x03;
            frame[frame.Length - 2] = (byte)'\r';
            frame[frame.Length - 1] = (byte)'\n';
            return frame;
        }

        protected override void Parse()
        {
            string line;
            while ((line = TakeLine('\r', '\n')) != null)
            {
                Record(line);
                if (line == "/1&")
                    SendLater(100, Frame(Firmware));
                else if (line == "/1?0")
                    Send(Frame(StepPosition.ToString()));
                else if (line.StartsWith("/1") && line.EndsWith("R") && line.Length > 3
                    && int.TryParse(line.Substring(3, line.Length - 4), out int steps))
                {
                    switch (line[2])
                    {
                        case 'P': StepPosition += steps; break;
                        case 'D': StepPosition -= steps; break;
                        case 'A': StepPosition = steps; break;
                    }
                }
            }
        }
    }
}
