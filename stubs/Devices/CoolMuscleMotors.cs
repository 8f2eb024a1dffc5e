// Stands in for a pair of CoolMuscle motors (.1 and .2) on one serial line, as driven by MiteRex's
// XStage (CoolMuscle) and XYStage: commands ending in "\r", status replies "Ux.n=8|0" ending in "\n".
using System;
using System.Linq;

namespace Devices
{
    /// <summary>
    /// Echoes "?85.n" and names its model, takes "P0.1=..,P0.2=..,S..,A..,M.." and starts a motor
    /// on "^.n" or an origin search on "|.n". A motor reports 8 (moving) for MoveTimeMs, then 0.
    /// </summary>
    public class CoolMuscleMotors : PtyDevice
    {
        public const string Model = "<MOTOR-STR-X-512-2008>";
        public int MoveTimeMs = 150;

        private readonly DateTime[] BusyUntil = new DateTime[3];
        private readonly string[] Target = new string[3];
        private readonly string[] PositionText = { null, "0", "0" };

        /// <summary>
        /// Position of motor 1 or 2 as the last started move gave it.
        /// </summary>
        public string Position(int Motor)
        {
            lock (PositionText)
                return PositionText[Motor];
        }

        /// <summary>
        /// The "P0.1=..." move lines, oldest first.
        /// </summary>
        public string[] Moves
        {
            get { return Commands.Where(c => c.StartsWith("P0.1=")).ToArray(); }
        }

        protected override void Parse()
        {
            string line;
            while ((line = TakeLine('\r', '\n')) != null)
            {
                Record(line);
                int motor = line.EndsWith(".1") ? 1 : line.EndsWith(".2") ? 2 : 0;
                if (line.StartsWith("?85.") && motor > 0)
                {
                    Send(line + "\r\n");
                    Send(Model + "\r\n");
                }
                else if (line.StartsWith("?99.") && motor > 0)
                {
                    Send("Ux." + motor + "=" + (DateTime.UtcNow < BusyUntil[motor] ? "8" : "0") + "\n");
                }
                else if (line.StartsWith("|.") && motor > 0)
                {
                    BusyUntil[motor] = DateTime.UtcNow.AddMilliseconds(MoveTimeMs);
                    lock (PositionText)
                        PositionText[motor] = "0";
                }
                else if (line.StartsWith("^.") && motor > 0)
                {
                    BusyUntil[motor] = DateTime.UtcNow.AddMilliseconds(MoveTimeMs);
                    lock (PositionText)
                        PositionText[motor] = Target[motor] ?? PositionText[motor];
                }
                else if (line.StartsWith("P0.1="))
                {
                    foreach (string field in line.Split(','))
                    {
                        if (field.StartsWith("P0.1="))
                            Target[1] = field.Substring(5);
                        else if (field.StartsWith("P0.2="))
                            Target[2] = field.Substring(5);
                    }
                }
            }
        }
    }
}
