/*
 * Connects to the joystick board over a 9600-baud serial port and turns the text lines it sends
 * into flags and joystick values that callers poll. Init opens the session through
 * MicroControllerControlBoard and, only when that succeeds, attaches MicroController_DataReceived.
 * From then on the handler writes to EventFlags and Properties on the serial thread. Callers read
 * those flags and then clear them with ResetFlags. The device functions each check isConnected
 * first and otherwise throw.
 */
using MiteRex.LowLevelDeviceControl;
using MiteRex.Properties;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Timers;

namespace MiteRex.HighLevelDeviceControl
{
    /// <summary>
    /// Joystick control board. Incoming serial lines set flags that the caller reads and then
    /// clears with ResetFlags.
    /// </summary>
    public class DeviceController
    {
        /// <summary>
        /// Holds isConnected and the latest JoystickValues pair. The receive handler replaces
        /// JoystickValues with a new array and does not write into the existing one.
        /// </summary>
        public ControllerProperties Properties = new ControllerProperties();
        public class flags
        {
            public bool modeChange = false;
            public bool joyPress = false;
            public bool axisChange = false;
            /// <summary>
            /// Starts as XY_Stage and changes only when a ModeChange line arrives. ResetFlags does
            /// not reset it, so it keeps the last reported mode.
            /// </summary>
            public ControllerReadType readType = ControllerReadType.XY_Stage;
            public bool Error = false;
        }

        private MicroControllerControlBoard controlBoard = new MicroControllerControlBoard();
        public flags EventFlags = new flags();
        private System.Timers.Timer timerFlags = new System.Timers.Timer();

        private SerialPort MicroController;

        #region Device Communication
        /// <summary>
        /// Returns 0 on success and 1 when already connected. Otherwise it returns the control
        /// board's own result and isConnected stays false.
        /// </summary>
        public int Init(ref string ID_ERROR, string COMPORT)
        {
            int Result = 0;
            if (!Properties.isConnected)
            {
                MicroController = new SerialPort(COMPORT, 9600, Parity.None, 8, StopBits.One);
                MicroController.ReadTimeout = 5000;
                // The flag timer is started here, but no Elapsed handler is attached in this
                // class.
                timerFlags.Interval = 100;
                // The receive handler is attached only after this call returns 0, so lines read
                // during board initialisation never reach MicroController_DataReceived.
                Result = controlBoard.Init(ref ID_ERROR, MicroController);
                if (Result == 0)
                {
                    Properties.isConnected = true;
                    timerFlags.Enabled = true;
                    timerFlags.Start();
                    MicroController.DataReceived += MicroController_DataReceived;
                }
                else
                    Properties.isConnected = false;
            }
            else
                Result = 1;

            return Result;
        }
        /// <summary>
        /// Clears the four bool flags but leaves readType as it was, so a caller can still see the
        /// current mode after a reset.
        /// </summary>
        public void ResetFlags()
        {
            if (EventFlags.axisChange)
                EventFlags.axisChange = false;
            if (EventFlags.joyPress)
                EventFlags.joyPress = false;
            if (EventFlags.modeChange)
                EventFlags.modeChange = false;
            if (EventFlags.Error)
                EventFlags.Error = false;
        }

        /// <summary>
        /// Runs on the serial port's thread. Any parse or read exception only sets
        /// EventFlags.Error.
        /// </summary>
        private void MicroController_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            try
            {
                if (Properties.isConnected)
                {

                    // ReadLine blocks for up to ReadTimeout (5000 ms). A timeout throws, and the
                    // catch below turns it into EventFlags.Error.
                    String line = MicroController.ReadLine();
                    // The tests run in this order, so a line containing both JoyPressed and
                    // ModeChange only sets joyPress.
                    if (line.Contains("JoyPressed"))
                    {
                        EventFlags.joyPress = true;
                    }
                    else if (line.Contains("ModeChange"))
                    {
                        // modeChange is set before the split below. A ModeChange line with no '|'
                        // throws there and ends with both modeChange and Error set.
                        EventFlags.modeChange = true;
                        // A ModeChange line carries the mode after the first '|': XS, XY or ZS.
                        // Any other value leaves readType unchanged.
                        String mode = line.Split('|')[1];
                        if (mode.Contains("XS"))
                            EventFlags.readType = ControllerReadType.X_Stage;
                        else if (mode.Contains("XY"))
                            EventFlags.readType = ControllerReadType.XY_Stage;
                        else if (mode.Contains("ZS"))
                            EventFlags.readType = ControllerReadType.Z_Stage;


                    }
                    else if (line.Contains("Reading"))
                    {
                        // A Reading line looks like Reading|axis|X:n|Y:n. The axis text loses its
                        // last character and is not used afterwards.
                        String Axis = line.Split('|')[1];
                        Axis = Axis.Remove(Axis.Length - 1);
                        int X = 0;
                        int Y = 0;
                        // Example: "Reading|XY|X:12|Y:-5" splits into four parts. Part 2 "X:12"
                        // gives tempX "12" and part 3 "Y:-5" gives tempY "-5", so JoystickValues
                        // becomes {12, -5}.
                        if (line.Split('|')[2].Contains("X"))
                        {
                            String tempX = line.Split('|')[2].Split(':')[1];
                            Boolean _isValid = int.TryParse(tempX, out X);
                            String tempY = line.Split('|')[3].Split(':')[1];
                            _isValid &= int.TryParse(tempY, out Y);
                            // The values are stored only when both X and Y parse.
                            if (_isValid)
                            {
                                Properties.JoystickValues = new int[] { X, Y };
                            }
                            // axisChange is raised even when parsing failed and JoystickValues
                            // kept its old pair.
                            EventFlags.axisChange = true;
                        }
                        else
                        {
                            // A Reading line without X data, or any unknown line, resets the
                            // joystick to 0,0.
                            X = 0;
                            Y = 0;
                            Properties.JoystickValues = new int[] { X, Y };
                        }



                    }
                    else
                    {
                        int X = 0;
                        int Y = 0;
                        Properties.JoystickValues = new int[] { X, Y };

                    }


                }
            }
            catch { EventFlags.Error = true; }
        }

        #endregion

        #region Device Functions

        /// <summary>
        /// Sends the mode to the board only. EventFlags.readType is updated later, when the board
        /// answers with a ModeChange line.
        /// </summary>
        public void ChangeReadType(ControllerReadType readType)
        {
            if (Properties.isConnected)
                controlBoard.SetReadMode(MicroController, readType);
            else
                throw new Exception("Controller not connected");
        }


        public void AllowFeedback(Boolean Active)
        {
            if (Properties.isConnected)
                controlBoard.Feedback(Active, MicroController);
            else
                throw new Exception("Controller not connected");
        }

        public void Calibrate()
        {
            if (Properties.isConnected)
            {
                // The handler is detached during calibration so the board's replies are not
                // consumed as joystick lines.
                MicroController.DataReceived -= MicroController_DataReceived;
                try
                {
                    // If Calibrate throws, the finally block still reattaches the handler before
                    // the exception reaches the caller.
                    controlBoard.Calibrate(MicroController);
                }
                finally
                {
                    MicroController.DataReceived += MicroController_DataReceived;
                }
            }
            else
                throw new Exception("Controller not connected");
        }

        /// <summary>
        /// Returns 0 when not connected. The handler is detached before CloseSession, and
        /// isConnected stays true when CloseSession returns non-zero.
        /// </summary>
        public int Disconnect(ref string ERROR)
        {
            int Result = 0;
            if (Properties.isConnected)
            {
                MicroController.DataReceived -= MicroController_DataReceived;
                Result = controlBoard.CloseSession(MicroController, ref ERROR);
                if (Result == 0) { Properties.isConnected = false; }
                else { Properties.isConnected = true; }
            }
            else
                Properties.isConnected = false;

            return Result;
        }
        #endregion
    }
}
