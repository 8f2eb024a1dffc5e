/*
 * Runs each MiteRex device class against a device end object that opens its own port and records
 * what it receives. Each test calls Init with that PortName and checks the identity string Init
 * writes back through its ref argument. It then drives the class and compares the text or bytes
 * the device end recorded with the expected commands. Replies and streamed data arrive
 * asynchronously, so state is checked through WaitFor polling rather than read at once. Init
 * returns 0 when it connects and 1 when it cannot, and most tests end by checking what Disconnect
 * leaves behind.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Devices;
using MiteRex.HighLevelDeviceControl;
using MiteRex.Properties;
using Xunit;

namespace CalleNo.DeviceTests
{
    /// <summary>
    /// The MiteRex device classes against the stand-ins in stubs/Devices, each on its own
    /// pseudo-terminal. DeviceController.Calibrate shows a WinForms message box and is not run here.
    /// </summary>
    public class DeviceTests
    {
        /// <summary>
        /// A port name expected not to exist, so every Init in Init_ReturnsErrorForMissingPort
        /// fails to open it.
        /// </summary>
        private const string NoPort = "/dev/ttyNoSuchPort";

        /// <summary>
        /// Calls Condition every 10 ms until it is true and returns false once more than TimeoutMs
        /// has passed; a condition already true returns at once without sleeping. Tests wrap it in
        /// Assert.True, so a device that never answers fails after the timeout instead of hanging.
        /// </summary>
        private static bool WaitFor(Func<bool> Condition, int TimeoutMs = 5000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!Condition())
            {
                if (watch.ElapsedMilliseconds > TimeoutMs)
                    return false;
                Thread.Sleep(10);
            }
            return true;
        }

        #region Joystick board
        [Fact]
        public void DeviceController_SetsFlagsFromBoardLinesAndSendsModes()
        {
            using JoystickBoard board = new JoystickBoard();
            DeviceController controller = new DeviceController();
            string id = "";
            Assert.Equal(0, controller.Init(ref id, board.PortName));
            Assert.Equal("Indigo Controller", id);

            // Each line the board sends sets one flag: JoyPressed sets joyPress, a Reading line
            // with X:12 and Y:-3 sets axisChange and JoystickValues to 12 and -3, and
            // ModeChange|ZS sets modeChange with readType Z_Stage.
            board.Send("JoyPressed\r\n");
            Assert.True(WaitFor(() => controller.EventFlags.joyPress));
            board.Send("Reading|XY:|X:12|Y:-3\r\n");
            Assert.True(WaitFor(() => controller.EventFlags.axisChange));
            Assert.Equal(new[] { 12, -3 }, controller.Properties.JoystickValues);
            board.Send("ModeChange|ZS\r\n");
            Assert.True(WaitFor(() => controller.EventFlags.modeChange && controller.EventFlags.readType == ControllerReadType.Z_Stage));
            // A ModeChange line with no mode field is expected to raise Error.
            board.Send("ModeChange\r\n");
            Assert.True(WaitFor(() => controller.EventFlags.Error));

            // ResetFlags clears the four event flags but not readType, which is why Z_Stage is
            // still expected after it.
            controller.ResetFlags();
            Assert.False(controller.EventFlags.joyPress || controller.EventFlags.axisChange
                || controller.EventFlags.modeChange || controller.EventFlags.Error);
            Assert.Equal(ControllerReadType.Z_Stage, controller.EventFlags.readType);

            // The board answers the mode command with the ModeChange line that names it.
            controller.ChangeReadType(ControllerReadType.X_Stage);
            Assert.True(WaitFor(() => controller.EventFlags.readType == ControllerReadType.X_Stage));
            // Together with Init, ChangeReadType and Disconnect, these two calls account for the
            // #Measure and #MeasureX entries, in that order, in the command list checked below.
            controller.AllowFeedback(true);
            controller.AllowFeedback(false);

            string error = "";
            Assert.Equal(0, controller.Disconnect(ref error));
            // Disconnect's XControllerX arrives asynchronously, so the full command list is
            // compared only after waiting for it.
            Assert.True(WaitFor(() => board.Commands.Contains("XControllerX")));
            Assert.Equal(new[] { "?Controller?", "#ModeXS", "#Measure", "#MeasureX", "XControllerX" }, board.Commands);
            // After Disconnect, AllowFeedback throws instead of sending.
            Assert.Throws<Exception>(() => controller.AllowFeedback(true));
        }
        #endregion

        #region Encoder
        [Fact]
        public void LinearEncoder_FollowsStreamedPositionsAndMeasures()
        {
            using Encoder device = new Encoder();
            LinearEncoder encoder = new LinearEncoder();
            string id = "";
            Assert.Equal(0, encoder.Init(ref id, device.PortName));
            Assert.Equal("Indigo Encoder", id);

            // Streaming is turned on before the device position changes, so CurrentPositionUM can
            // follow PositionUM.
            encoder.StreamContinuousData(true);
            encoder.StartMeasurement(true);
            device.PositionUM = 12345;
            Assert.True(WaitFor(() => encoder.Properties.CurrentPositionUM == 12345));
            // PositionMM is the micrometre count over 1000: 12345 µm gives 12.345 mm.
            Assert.Equal(12.345m, encoder.Properties.PositionMM);
            Assert.True(device.Measuring);

            // EndMeasuring is expected to give the travel since StartMeasuring: 12595 − 12345 =
            // 250.
            encoder.StartMeasuring();
            device.PositionUM = 12595;
            Assert.True(WaitFor(() => encoder.Properties.CurrentPositionUM == 12595));
            Assert.Equal(250, encoder.EndMeasuring());

            // Both position commands are checked only through the value the encoder reads back,
            // hence the waits.
            encoder.SetZeroPosition();
            Assert.True(WaitFor(() => encoder.Properties.CurrentPositionUM == 0));
            encoder.SetPosition(1000);
            Assert.True(WaitFor(() => encoder.Properties.CurrentPositionUM == 1000));

            string error = "";
            Assert.Equal(0, encoder.Disconnect(ref error));
            // Disconnect is expected to leave the device neither streaming nor measuring, besides
            // sending XEncoderX.
            Assert.True(WaitFor(() => device.Commands.Contains("XEncoderX")));
            Assert.False(device.Streaming || device.Measuring);
        }
        #endregion

        #region Focus lens
        [Fact]
        public void OptoFocus_MoveSendsPositionFrames()
        {
            using FocusLens lens = new FocusLens();
            OptoFocus focus = new OptoFocus();
            string id = "";
            Assert.Equal(0, focus.Init(ref id, lens.PortName));
            Assert.Equal("Electronic Focus EL 16 40 TC", id);

            // Move(-1) checks that a negative position goes through unchanged; the lens records
            // both the positions and the raw frames.
            focus.Move(1000);
            focus.Move(-1);
            Assert.True(WaitFor(() => lens.Positions.Length == 2));
            Assert.Equal(new[] { 1000, -1 }, lens.Positions);
            // Six bytes: 0x41 0x77, then 1000 as the big-endian pair 0x03 0xE8, then two more
            // bytes fixed exactly by this check.
            Assert.Equal(new byte[] { 0x41, 0x77, 0x03, 0xE8, 0x26, 0x93 }, lens.Frames[0]);

            string error = "";
            Assert.Equal(0, focus.Disconnect(ref error));
            Assert.Throws<Exception>(() => focus.Move(10));
        }
        #endregion

        #region Z stage
        [Fact]
        public void ZStage_SendsMovesAndPollsPosition()
        {
            using ZStageMotor motor = new ZStageMotor();
            ZStage z = new ZStage();
            string id = "";
            // 0.002 is the millimetres per step: MoveMM(0.005) goes out as 2 steps and 1000 steps
            // read back as 2 mm.
            Assert.Equal(0, z.Init(0.002m, ref id, motor.PortName));
            Assert.Equal("e v6.2", id);

            // Positive moves go out as P and negative ones as D with the size, Move(5, true) as
            // the absolute A5, MoveMM(0.005) as P2 and Home as A1000.
            Assert.Equal(0, z.Move(100));
            Assert.Equal(0, z.Move(-100));
            Assert.Equal(0, z.Move(5, true));
            Assert.Equal(0, z.MoveMM(0.005m));
            Assert.Equal(0, z.Home());
            Assert.True(WaitFor(() => motor.Commands.Contains("/1A1000R")));
            // Commands up to /1j256R come from Init and are skipped; /1?0 position polls can fall
            // between any two moves, so they are dropped before the order is compared.
            string[] moves = motor.Commands.SkipWhile(c => c != "/1j256R").Skip(1).Where(c => c != "/1?0").ToArray();
            Assert.Equal(new[] { "/1P100R", "/1D100R", "/1A5R", "/1P2R", "/1A1000R" }, moves);

            // Polling picks up the 1000 steps left by Home, and RealPosition is 1000 × 0.002 = 2
            // mm.
            Assert.True(WaitFor(() => z.Properties.StepPosition == 1000 && z.Properties.RealPosition == 2m));

            string error = "";
            Assert.Equal(0, z.Disconnect(ref error));
            // Once disconnected, Move returns 1 instead of throwing.
            Assert.Equal(1, z.Move(10));
        }
        #endregion

        #region X stage
        [Fact]
        public void XStage_CoolMuscle_MovesAndRunsSequence()
        {
            using CoolMuscleMotors motors = new CoolMuscleMotors();
            XStage x = new XStage();
            string id = "";
            // The identity repeats the model once per axis; the last argument 2 scales positions,
            // so each one is sent doubled.
            Assert.Equal(0, x.Init(MotorTypes.CoolMuscle, ref id, motors.PortName, 2m));
            Assert.Equal(CoolMuscleMotors.Model + " " + CoolMuscleMotors.Model, id);
            // Setup commands reach the motors asynchronously; the test waits for |.2 before
            // moving.
            Assert.True(WaitFor(() => motors.Commands.Contains("|.2")));

            x.Move(new decimal[] { 10, 20 }, 50, 30, 20);
            Assert.True(WaitFor(() => motors.Moves.Length == 1));
            // Positions 10 and 20 become P0.1=20 and P0.2=40 after scaling, while speed 50,
            // acceleration 30 and the fourth argument 20 are sent to both axes as S, A and M.
            Assert.Equal("P0.1=20,P0.2=40,S0.1=50,S0.2=50,A0.1=30,A0.2=30,M0.1=20,M0.2=20", motors.Moves.Single());
            // A refused call sends nothing: the five moves awaited later are this first one plus
            // the four of the sequence.
            Assert.Equal("Position out of max range",
                Assert.Throws<Exception>(() => x.Move(new decimal[] { 5000 }, 50, 30, 20)).Message);
            Assert.Equal(0, x.OriginSearch());
            Assert.Throws<Exception>(() => x.SetupSequence(new decimal[] { 20000 }, new decimal[] { 50 }, 30));
            // 5000 steps of 2 reach the limit of 10000 that Move refuses.
            Assert.Throws<Exception>(() => x.SetupSequence(new decimal[] { 5000 }, new decimal[] { 50 }, 30));

            // Every position in turn, then back to the first once the last is reached.
            x.SetupSequence(new decimal[] { 10, 20, 30 }, new decimal[] { 40, 50, 60 }, 25);
            // RunSequence returns while the sequence still runs, so a Disconnect during it throws.
            x.RunSequence(false, 100);
            string error = "";
            Assert.Equal("Sequence still running", Assert.Throws<Exception>(() => x.Disconnect(ref error)).Message);
            Assert.True(WaitFor(() => !x.Properties.SequenceRunning, 10000));
            // The four sequence moves are 10, 20, 30 and 10 again, each doubled, with the speed of
            // its own entry: 40, 50, 60 and 40 again.
            Assert.True(WaitFor(() => motors.Moves.Length == 5));
            Assert.Equal(new[]
            {
                "P0.1=20,P0.2=20,S0.1=40,S0.2=40,A0.1=25,A0.2=25,M0.1=20,M0.2=20",
                "P0.1=40,P0.2=40,S0.1=50,S0.2=50,A0.1=25,A0.2=25,M0.1=20,M0.2=20",
                "P0.1=60,P0.2=60,S0.1=60,S0.2=60,A0.1=25,A0.2=25,M0.1=20,M0.2=20",
                "P0.1=20,P0.2=20,S0.1=40,S0.2=40,A0.1=25,A0.2=25,M0.1=20,M0.2=20",
            }, motors.Moves.Skip(1));

            Assert.Equal(0, x.Disconnect(ref error));
            Assert.False(x.Properties.isConnected);
        }

        [Fact]
        public void XStage_Faulhaber_MovesUntilDone()
        {
            using FaulhaberMotor motor = new FaulhaberMotor();
            XStage x = new XStage();
            string id = "";
            // Init passes back the motor's type string as the identity and engages the motor.
            Assert.Equal(0, x.Init(MotorTypes.Faulhauber, ref id, motor.PortName, 1m));
            Assert.Equal(FaulhaberMotor.Type, id);
            Assert.True(WaitFor(() => motor.Engaged));

            // Move returns with Properties.Moving already true, and it turns false when the move
            // ends.
            x.Move(new decimal[] { 100 }, 5000, 2000, 20);
            Assert.True(x.Properties.Moving);
            Assert.True(WaitFor(() => !x.Properties.Moving));
            // From POR70 on these commands set up and run the move; 0OST polls can come between
            // them and are dropped. The second argument 5000 appears as both AC and DEC, and
            // position 100 is sent negated as LA-100, which the motor then reports as -100.
            Assert.Equal(new[] { "POR70", "I1", "PP25", "PD1", "LPC12000", "LCC12000", "AC5000", "NP", "DEC5000", "LA-100", "M" },
                motor.Commands.SkipWhile(c => c != "POR70").Where(c => c != "0OST").Take(11));
            Assert.Equal("-100", motor.Position);
            // 10000 at a scale of 1 is beyond the limit here as well.
            Assert.Throws<Exception>(() => x.Move(new decimal[] { 10000 }, 5000, 2000, 20));

            // OriginSearch returns 0 and brings the reported position back to 0.
            Assert.Equal(0, x.OriginSearch());
            Assert.True(WaitFor(() => motor.Position == "0"));
            string error = "";
            Assert.Equal(0, x.Disconnect(ref error));
            // Disconnect disengages the motor.
            Assert.True(WaitFor(() => !motor.Engaged));
        }
        #endregion

        #region XY stage
        [Fact]
        public void XYStage_MovesThroughMontagePositions()
        {
            using CoolMuscleMotors motors = new CoolMuscleMotors();
            XYStage xy = new XYStage();
            string id = "";
            Assert.Equal(0, xy.Init(ref id, motors.PortName, 1m));
            Assert.Equal(CoolMuscleMotors.Model + " " + CoolMuscleMotors.Model, id);

            // XY moves always carry speed 50, acceleration 30 and M 30 on both axes, as the
            // expected strings below show.
            xy.Move(new decimal[] { 10, 20 });
            // The refused move sends nothing, so the expected list below has no entry for it.
            Assert.Throws<Exception>(() => xy.Move(new decimal[] { 10000, 0 }));

            // From origin 0,0 with 2, 3 and step 5 the dictionary holds six positions keyed 1 to
            // 6, with Y changing fastest: 1=0,0 2=0,5 3=0,10 4=5,0 5=5,5 6=5,10.
            xy.CalculateMontagePositions(new decimal[] { 0, 0 }, 2, 3, 5);
            Assert.Equal(new decimal[] { 5, 10 }, xy.MontageSequenceProperties.dict[6]);
            // Traced in the expected list: 2 goes to 0,5, Next to 0,10, Previous to 0,5 and 0,0,
            // and a further Previous at 1 sends 0,0 again. Six Next calls run 2 to 6 and then wrap
            // from 6 to 1 (0,0).
            xy.SetMontagePosition(2);
            xy.MoveNextMontagePosition();
            xy.MovePreviousMontagePosition();
            xy.MovePreviousMontagePosition();
            xy.MovePreviousMontagePosition();
            for (int i = 0; i < 6; i++)
                xy.MoveNextMontagePosition();
            xy.SetMontagePosition(6);
            // Key 7 is outside the six positions, so it throws and sends no move.
            Assert.Throws<Exception>(() => xy.SetMontagePosition(7));

            string[] expected = { "10,20", "0,5", "0,10", "0,5", "0,0", "0,0", "0,5", "0,10", "5,0", "5,5", "5,10", "0,0", "5,10" };
            Assert.True(WaitFor(() => motors.Moves.Length == expected.Length));
            // Each pair becomes a motor string: "5,10" gives P0.1=5,P0.2=10 followed by the fixed
            // speed, acceleration and M values.
            Assert.Equal(expected.Select(p => "P0.1=" + p.Replace(",", ",P0.2=") + ",S0.1=50,S0.2=50,A0.1=30,A0.2=30,M0.1=30,M0.2=30"),
                motors.Moves);

            // An error status of axis 1 is reported like one of axis 2.
            int errors = 0;
            // Counting handler calls shows MotorError fires once for one status line.
            xy.MotorError += (s, e) => errors++;
            motors.Send("Ux.1=5\n");
            Assert.True(WaitFor(() => errors == 1 && xy.Properties.MotorStatus == 5));

            string error = "";
            Assert.Equal(0, xy.Disconnect(ref error));
            Assert.False(xy.Properties.isConnected);
        }
        #endregion

        #region Lights
        [Fact]
        public void LightControl_SendsLineMasks()
        {
            LightControl lights = new LightControl();
            // Before Init, TooglePorts refuses with 1.
            Assert.Equal(1, lights.TooglePorts(true, false, false));
            // A port where no light box answers is refused.
            string none = "";
            using (FocusLens lens = new FocusLens())
            {
                // The lens is disposed before the light box is opened.
                Assert.Equal(1, lights.Init(ref none, lens.PortName));
            }

            using LightBox box = new LightBox();
            string id = "";
            Assert.Equal(0, lights.Init(ref id, box.PortName));
            Assert.Equal(LightBox.SerialNumber, id);
            // The three flags form a mask with the first as bit 0: true, false, true gives 1 + 4 =
            // 5, and false, true, false gives 2.
            Assert.Equal(0, lights.TooglePorts(true, false, true));
            Assert.Equal(0, lights.TooglePorts(false, true, false));
            Assert.True(WaitFor(() => box.Masks.Length == 2));
            Assert.Equal(new[] { 5, 2 }, box.Masks);

            string error = "";
            Assert.Equal(0, lights.Disconnect(ref error));
            // After Disconnect, TooglePorts returns 1 again.
            Assert.Equal(1, lights.TooglePorts(true, true, true));
        }
        #endregion

        #region Experiment
        [Fact]
        public void Experiment_MovesZThenRunsXSequence()
        {
            using ZStageMotor zMotor = new ZStageMotor();
            using CoolMuscleMotors xMotors = new CoolMuscleMotors();
            ZStage z = new ZStage();
            XStage x = new XStage();
            string id = "";
            Assert.Equal(0, z.Init(0.002m, ref id, zMotor.PortName));
            Assert.Equal(0, x.Init(MotorTypes.CoolMuscle, ref id, xMotors.PortName, 1m));
            // At 0.002 mm per step, 0.2 mm is 100 steps, the /1P100R awaited below.
            z.SetExperimentPrepareMoveHeight(0.2m, 0.1m);
            // At a scale of 1, positions 10 and 20 go out unscaled.
            x.SetupSequence(new decimal[] { 10, 20 }, new decimal[] { 50, 50 }, 30);

            Experiment experiment = new Experiment();
            // RunExperiment returns at once; CurrentStatus names the Z phase first and then the X
            // phase.
            experiment.RunExperiment(new ExperimentDeviceProperties { ZStage = z, XStage = x });
            Assert.True(WaitFor(() => experiment.CurrentStatus == "Moving Z Stage"));
            Assert.True(WaitFor(() => zMotor.Commands.Contains("/1P100R")));
            Assert.True(WaitFor(() => experiment.CurrentStatus == "Moving X Stage"));
            Assert.True(WaitFor(() => xMotors.Moves.Length == 3, 10000));
            // Only the first field of each move is compared: 10, 20, then 10 again when the
            // sequence returns to its first position, so three moves per run.
            Assert.Equal(new[] { "P0.1=10", "P0.1=20", "P0.1=10" }, xMotors.Moves.Select(m => m.Split(',')[0]));
            Assert.True(WaitFor(() => !x.Properties.SequenceRunning));

            // A second run starts again with the Z move and the X sequence.
            experiment.RunExperiment(new ExperimentDeviceProperties { ZStage = z, XStage = x });
            Assert.True(WaitFor(() => zMotor.Commands.Count(c => c == "/1P100R") == 2));
            // Six moves in all: three from each run.
            Assert.True(WaitFor(() => xMotors.Moves.Length == 6, 10000));

            string error = "";
            Assert.Equal(0, x.Disconnect(ref error));
            Assert.Equal(0, z.Disconnect(ref error));
        }
        #endregion

        #region Missing port
        [Fact]
        public void Init_ReturnsErrorForMissingPort()
        {
            // Each Init writes its error text into its own slot through ref and returns 1 instead
            // of throwing; all eight texts must contain the word Exception.
            string[] ids = new string[8];
            Assert.Equal(1, new DeviceController().Init(ref ids[0], NoPort));
            Assert.Equal(1, new LinearEncoder().Init(ref ids[1], NoPort));
            Assert.Equal(1, new OptoFocus().Init(ref ids[2], NoPort));
            Assert.Equal(1, new ZStage().Init(0.002m, ref ids[3], NoPort));
            Assert.Equal(1, new XStage().Init(MotorTypes.CoolMuscle, ref ids[4], NoPort, 1m));
            Assert.Equal(1, new XStage().Init(MotorTypes.Faulhauber, ref ids[5], NoPort, 1m));
            Assert.Equal(1, new XYStage().Init(ref ids[6], NoPort, 1m));
            Assert.Equal(1, new LightControl().Init(ref ids[7], NoPort));
            Assert.All(ids, id => Assert.Contains("Exception", id));
        }
        #endregion
    }
}
