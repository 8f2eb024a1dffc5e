// Stands in for the Faulhaber motion controller of the X stage that MiteRex's XStage (Faulhauber)
// drives: text commands ending in "\n"; "p" is sent when a move has finished.
namespace Devices
{
    /// <summary>
    /// Names its type on "GTYP", keeps the "LA" target and starts it on "M", sending "p" after
    /// MoveTimeMs. "HO" sets the origin, "0EN"/"0DI" engage and release the drive.
    /// </summary>
    public class FaulhaberMotor : PtyDevice
    {
        public const string Type = "MCBL 3006 S";
        public int MoveTimeMs = 150;
        public volatile bool Engaged = false;
        public volatile string Position = "0";

        private string Target = "0";

        protected override void Parse()
        {
            string line;
            while ((line = TakeLine('\n')) != null)
            {
                line = line.TrimEnd('\r');
                Record(line);
                if (line == "GTYP")
                    Send(Type + "\r\n");
                else if (line == "0EN")
                    Engaged = true;
                else if (line == "0DI")
                    Engaged = false;
                else if (line == "HO")
                    Position = "0";
                else if (line.StartsWith("LA"))
                    Target = line.Substring(2);
                else if (line == "M")
                {
                    Position = Target;
                    SendLater(MoveTimeMs, "p\r\n");
                }
            }
        }
    }
}
