// Stands in for the joystick control board (the "Indigo Controller" micro controller) that
// MiteRex's DeviceController drives: text lines ending in "\n".
namespace Devices
{
    /// <summary>
    /// Answers "?Controller?" with its name and a "#ModeXX" command with the "ModeChange|XX" line
    /// the board sends when its mode changes. Joystick lines are pushed with Send.
    /// </summary>
    public class JoystickBoard : PtyDevice
    {
        protected override void Parse()
        {
            string line;
            while ((line = TakeLine('\n')) != null)
            {
                line = line.TrimEnd('\r');
                Record(line);
                if (line == "?Controller?")
                    Send("Indigo Controller\r\n");
                else if (line.StartsWith("#Mode"))
                    Send("ModeChange|" + line.Substring(5) + "\r\n");
                else if (line == "#Calibrate")
                    Send("Calibrated\r\n");
            }
        }
    }
}
