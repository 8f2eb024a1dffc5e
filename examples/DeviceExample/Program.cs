/*
 * Each block opens a device object from the Devices namespace, connects the matching MiteRex class
 * to that object's PortName with Init, triggers one action, waits with WaitFor until the device
 * object or the class's Properties show the result, and prints it. The blocks run one after
 * another, and each disconnects its class before its using block disposes the device object. The
 * id and error strings are shared by every block.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Devices;
using MiteRex.HighLevelDeviceControl;
using MiteRex.Properties;

namespace DeviceExample
{
    /// <summary>
    /// Starts the stand-in devices from stubs/Devices, connects each MiteRex device class to its
    /// pseudo-terminal, makes one move or reading with each and prints what came back.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Polls Condition every 10 ms and returns once it is true or after about 3000 ms,
        /// whichever comes first; it does not report which, so a timeout shows only as a printed
        /// value that differs from the one waited for.
        /// </summary>
        private static void WaitFor(Func<bool> Condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // The condition is tested before the clock, so a condition already true returns at
            // once without sleeping.
            while (!Condition() && watch.ElapsedMilliseconds < 3000)
                Thread.Sleep(10);
        }

        public static void Main()
        {
            // id goes by reference to every Init and is printed after it, so if an Init leaves it
            // unchanged the line shows the previous device's value.
            string id = "";
            string error = "";

            using (JoystickBoard board = new JoystickBoard())
            {
                DeviceController controller = new DeviceController();
                Console.WriteLine("Joystick board on " + board.PortName + ": Init " + controller.Init(ref id, board.PortName) + ", " + id);
                // Writes a reading onto the port from the board side (X 120, Y -40); the wait that
                // follows lasts until the controller sets its axisChange flag.
                board.Send("Reading|XY:|X:120|Y:-40\r\n");
                WaitFor(() => controller.EventFlags.axisChange);
                Console.WriteLine("  joystick X,Y = " + string.Join(",", controller.Properties.JoystickValues));
                controller.Disconnect(ref error);
            }

            using (Encoder device = new Encoder())
            {
                LinearEncoder encoder = new LinearEncoder();
                Console.WriteLine("Encoder on " + device.PortName + ": Init " + encoder.Init(ref id, device.PortName) + ", " + id);
                // Streaming is switched on before the device position changes, and the wait then
                // lasts until CurrentPositionUM reads 2500.
                encoder.StreamContinuousData(true);
                device.PositionUM = 2500;
                WaitFor(() => encoder.Properties.CurrentPositionUM == 2500);
                Console.WriteLine("  position = " + encoder.Properties.PositionMM + " mm");
                encoder.Disconnect(ref error);
            }

            using (FocusLens lens = new FocusLens())
            {
                OptoFocus focus = new OptoFocus();
                Console.WriteLine("Focus lens on " + lens.PortName + ": Init " + focus.Init(ref id, lens.PortName) + ", " + id);
                focus.Move(250);
                WaitFor(() => lens.Positions.Length == 1);
                // BitConverter.ToString prints the last frame the lens received as dash-separated
                // hex pairs, next to the position it recorded.
                Console.WriteLine("  lens frame = " + BitConverter.ToString(lens.Frames.Last()) + ", position " + lens.Positions.Last());
                focus.Disconnect(ref error);
            }

            using (ZStageMotor motor = new ZStageMotor())
            {
                ZStage z = new ZStage();
                Console.WriteLine("Z stage on " + motor.PortName + ": Init " + z.Init(0.002m, ref id, motor.PortName) + ", " + id);
                z.MoveMM(0.1m);
                // The 50 steps waited for are 0.1 divided by the 0.002 given to Init.
                WaitFor(() => z.Properties.StepPosition == 50);
                Console.WriteLine("  after MoveMM(0.1): " + z.Properties.StepPosition + " steps, " + z.Properties.RealPosition + " mm");
                z.Disconnect(ref error);
            }

            using (CoolMuscleMotors motors = new CoolMuscleMotors())
            {
                XStage x = new XStage();
                Console.WriteLine("X stage (CoolMuscle) on " + motors.PortName + ": Init " + x.Init(MotorTypes.CoolMuscle, ref id, motors.PortName, 1m) + ", " + id);
                x.Move(new decimal[] { 100 }, 50, 30, 20);
                // Moves counts the commands this motors object received, so one entry means the
                // single Move arrived.
                WaitFor(() => motors.Moves.Length == 1);
                Console.WriteLine("  sent " + motors.Moves.Last());
                x.Disconnect(ref error);
            }

            using (FaulhaberMotor motor = new FaulhaberMotor())
            {
                XStage x = new XStage();
                Console.WriteLine("X stage (Faulhaber) on " + motor.PortName + ": Init " + x.Init(MotorTypes.Faulhauber, ref id, motor.PortName, 1m) + ", " + id);
                x.Move(new decimal[] { 100 }, 5000, 2000, 20);
                // Ends when the X stage reports it is no longer moving; the motor object's
                // Position then shows where it went.
                WaitFor(() => !x.Properties.Moving);
                Console.WriteLine("  moved to " + motor.Position + ", moving = " + x.Properties.Moving);
                x.Disconnect(ref error);
            }

            // A new motors object, so the Moves count below starts from this block's commands only
            // and does not include the X stage move.
            using (CoolMuscleMotors motors = new CoolMuscleMotors())
            {
                XYStage xy = new XYStage();
                Console.WriteLine("XY stage on " + motors.PortName + ": Init " + xy.Init(ref id, motors.PortName, 1m) + ", " + id);
                xy.CalculateMontagePositions(new decimal[] { 0, 0 }, 2, 2, 5);
                xy.MoveNextMontagePosition();
                xy.MoveNextMontagePosition();
                // Two entries mean both montage moves arrived; motors 1 and 2 are then read
                // separately for the second tile.
                WaitFor(() => motors.Moves.Length == 2);
                Console.WriteLine("  montage tile 2: motor 1 at " + motors.Position(1) + ", motor 2 at " + motors.Position(2));
                xy.Disconnect(ref error);
            }

            using (LightBox box = new LightBox())
            {
                LightControl lights = new LightControl();
                Console.WriteLine("Light box on " + box.PortName + ": Init " + lights.Init(ref id, box.PortName) + ", " + id);
                lights.TooglePorts(true, false, true);
                // One mask recorded means the single TooglePorts call reached the box.
                WaitFor(() => box.Masks.Length == 1);
                Console.WriteLine("  light mask = " + box.Masks.Last());
                lights.Disconnect(ref error);
            }
        }
    }
}
