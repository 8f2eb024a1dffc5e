/*
 * Controls a two-axis motor stage through CoolMuscleMotors on a 38400-baud serial port. Init
 * connects, starts an origin search and begins a 700 ms timer. The timer writes two status queries
 * per tick, and DataRecieved passes each reply line to LineRecieved, which updates Moving and
 * MotorStatus and raises MotorError. Move scales positions by StepSize, checks them against
 * MaxPositions and sends the command. The montage methods take their target points from the
 * Montager instance and move through Move. Polling stops itself once MotorStatus holds anything
 * other than 0 or 8.
 */
using MiteRex.LowLevelDeviceControl;
using MiteRex.Properties;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Timers;

namespace MiteRex.HighLevelDeviceControl
{
    /// <summary>
    /// Two-axis motor stage. Status is polled every 700 ms and replies arrive through DataReceived.
    /// </summary>
    public class XYStage
    {
        /// <summary>
        /// Holds the montage grid in its dict and the current montage index. The montage methods
        /// below throw until CalculateMontagePositions has filled it.
        /// </summary>
        public Montager MontageSequenceProperties = new Montager();
        private CoolMuscleMotors XY = new CoolMuscleMotors();
        public delegate void Error(object sender, EventArgs e);
        /// <summary>
        /// Raised with a null sender both from LineRecieved, on a status other than 0 or 8, and
        /// from DataRecieved, when data arrives while disconnected.
        /// </summary>
        public event Error MotorError;
        private delegate void LineReceivedEvent(string line);
        /// <summary>
        /// Replaced in Init with one that carries the COM port name, whether or not the connection
        /// succeeds.
        /// </summary>
        public MotorProperties Properties = new MotorProperties((int)MotorTypes.CoolMuscle, "");
        private SerialPort xyStagePort;

        public XYStage()
        {
        }

        /// <summary>
        /// Returns 0 on success. When already connected it returns 0 without doing anything.
        /// StepSize is stored only when XY.init succeeds.
        /// </summary>
        public int Init(ref string ID_ERROR, string COMPORT, decimal StepSize, decimal operationalSpeed = 10)
        {
            int Result = 0;
            if (Properties.isConnected == false)
            {
                xyStagePort = new SerialPort(COMPORT, 38400, Parity.None, 8, StopBits.One);
                xyStagePort.ReadTimeout = 1000;
                Result = XY.init(ref ID_ERROR, xyStagePort);
                Properties = new MotorProperties((int)MotorTypes.CoolMuscle, COMPORT);
                if (Result == 0)
                {
                    Properties.StepSize = StepSize;
                    Properties.isConnected = true;
                    // An origin search is started on every successful connect.
                    XY.OriginSearch(xyStagePort);
                    xyStagePort.DataReceived += DataRecieved;
                    timerPosition.Interval = 700;
                    // Removing the handler before adding it keeps a single Elapsed subscription
                    // across repeated Init calls after a Disconnect.
                    timerPosition.Elapsed -= TimerPosition_Tick;
                    timerPosition.Elapsed += TimerPosition_Tick;
                    timerPosition.Enabled = true;
                    timerPosition.Start();
                }
                else
                    Properties.isConnected = false;
            }
            return Result;
        }

        #region Montage Sequence
        /// <summary>
        /// Stores Img1 as the first reference image, then stores Img2 and returns the value that
        /// Image2PosAdd computes.
        /// </summary>
        public decimal CalculateImagePoints(decimal[] Img1, decimal[] Img2)
        {
            MontageSequenceProperties.Image1PosAdd(Img1);
            return MontageSequenceProperties.Image2PosAdd(Img2);
        }

        #endregion
        private System.Timers.Timer timerPosition = new System.Timers.Timer();

        /// <summary>
        /// Records 0,0 as the position and marks the stage as moving. A later status reply of 0
        /// clears Moving. Returns 1 when not connected.
        /// </summary>
        public int OriginSearch()
        {
            int Result = 0;
            if (Properties.isConnected)
            {
                XY.OriginSearch(xyStagePort);
                Properties.Moving = true;
                Properties.Position = new decimal[2] { 0, 0 };
            }
            else
                Result = 1;

            return Result;
        }

        /// <summary>
        /// Positions are in stage units and are multiplied by StepSize before the limit check. A
        /// value at or above MaxPositions throws before any motor command is sent.
        /// </summary>
        public void Move(decimal[] Position,
            decimal speed = (decimal)50.00, decimal Acceleration = (decimal)30.00, decimal Torque = (decimal)30.00)
        {
            decimal[] sPositions = new decimal[Position.Length];
            bool allValid = true;
            int i = 0;
            // The loop runs over the new array only to get its length; every value comes from
            // Position.
            foreach (decimal pos in sPositions)
            {
                // Example: Position {10, 5} with StepSize 2 gives {20, 10}. Each value is checked
                // against MaxPositions for its own axis.
                sPositions[i] = Position[i] * Properties.StepSize;
                if (sPositions[i] >= Properties.MaxPositions[i])
                    throw new Exception("Position out of max range");
                i++;
            }

            if (allValid)
            {
                if (Properties.isConnected)
                {
                    // The motor receives the scaled values, while Properties.Position below keeps
                    // the unscaled ones.
                    XY.Move(sPositions, speed, Acceleration, Torque, xyStagePort);


                    // Moving stays true until a Ux.1 or Ux.2 reply clears it through LineRecieved.
                    Properties.Moving = true;
                    // The stored position shares the caller's array.
                    Properties.Position = Position;
                }
                else
                    throw new Exception("Motor not connected.");
            }
            else
                throw new Exception("Positions out of max range");
        }

        private void TimerPosition_Tick(object sender, ElapsedEventArgs e)
        {
            // Polling continues only while status is 0 or 8. Any other status stops the timer and
            // detaches the receive handler, so no further status replies are read.
            if (Properties.isConnected && (Properties.MotorStatus == 0 || Properties.MotorStatus == 8))
            {
                // Each query produces one reply line, which DataRecieved reads and LineRecieved
                // parses.
                xyStagePort.Write("?99.1\r");
                xyStagePort.Write("?99.2\r");
            }
            else
            {
                timerPosition.Stop();
                timerPosition.Enabled = false;
                xyStagePort.DataReceived -= DataRecieved;
            }
        }
        private void DataRecieved(object sender, SerialDataReceivedEventArgs e)
        {
            // ReadLine uses the 1000 ms ReadTimeout set in Init.
            if (Properties.isConnected)
                LineRecieved(xyStagePort.ReadLine());
            else
            {
                MotorError?.Invoke(null, EventArgs.Empty);
            }
        }
        private void LineRecieved(string line)
        {

            try
            {
                // Example: the reply "Ux.1=8" splits into {"Ux.1", "8"}, which sets Moving. A line
                // without '=' has no sep[1] and only matches neither prefix.
                string[] sep = line.Split('=');
                // Ux.n=8 means moving and 0 means idle; any other value is stored as MotorStatus
                // and raises MotorError. A missing handler for axis 2 is caught silently.
                if (sep[0] == "Ux.1")
                {
                    if (sep[1] == "8")
                    {
                        Properties.Moving = true;
                    }
                    else if (sep[1] == "0")
                    {
                        Properties.Moving = false;
                    }
                    else
                    {
                        Properties.Moving = false;
                        // A non-zero status other than 8 stored here makes the next
                        // TimerPosition_Tick stop polling. If int.Parse fails, the empty catch
                        // leaves MotorStatus unchanged, although Moving is already false.
                        Properties.MotorStatus = int.Parse(sep[1]);
                        MotorError?.Invoke(null, EventArgs.Empty);
                    }
                }
                else if (sep[0] == "Ux.2")
                {
                    if (sep[1] == "8")
                    {
                        // Both axes write the same Moving flag, so it reflects whichever axis
                        // replied last.
                        Properties.Moving = true;
                    }
                    else if (sep[1] == "0")
                    {
                        Properties.Moving = false;
                    }
                    else
                    {
                        Properties.Moving = false;
                        Properties.MotorStatus = int.Parse(sep[1]);
                        MotorError.Invoke(null, EventArgs.Empty);
                    }
                }

            }
            catch 
            { 
            }


        }
        #region MontageSequence
        public void CalculateMontagePositions(decimal[] HomePosition, int xImages, int yImages, decimal distance)
        {
            // Hands the grid size, spacing and home position to Montager, which fills dict and
            // sets maxPosition.
            MontageSequenceProperties.CalculatePositions(xImages, yImages, distance, HomePosition);
        }

        public void SetMontagePosition(int Position)
        {
            // Positions exist only once CalculateMontagePositions has filled the dictionary.
            if (MontageSequenceProperties.dict.Count != 0)
            {
                // Any Position up to maxPosition is accepted, including negative values.
                if (MontageSequenceProperties.maxPosition >= Position || MontageSequenceProperties.maxPosition == Position)
                {
                    // The montager's current index changes before Move checks limits. If Move
                    // throws, the index already points at the new position.
                    MontageSequenceProperties.SetPosition(Position);
                    decimal[] Points = MontageSequenceProperties.GetPositionPoints(Position);
                    // These speed, acceleration and torque values equal Move's own defaults.
                    Move(Points, 50, 30, 30);
                }
                else
                    throw new Exception("Index out of positional points array");
            }
            else
                throw new Exception("Montage positions not initialised");
        }

        public void MoveNextMontagePosition()
        {
            if (MontageSequenceProperties.dict.Count != 0)
            {
                // PositionNext supplies the next grid point. The movement then goes through Move's
                // scaling and limit check.
                decimal[] Points = MontageSequenceProperties.PositionNext();
                Move(Points, 50, 30, 30);
            }
            else
                throw new Exception("Montage poositions not initialised");

        }


        public void MovePreviousMontagePosition()
        {
            if (MontageSequenceProperties.dict.Count != 0)
            {
                // PositionPrevious supplies the previous grid point, which is moved to with the
                // same fixed speed, acceleration and torque.
                decimal[] Points = MontageSequenceProperties.PositionPrevious();
                Move(Points, 50, 30, 30);
            }
            else
                throw new Exception("Montage poositions not initialised");

        }

        #endregion

        public int Disconnect(ref string ERROR)
        {
            int Result = 0;
            if (Properties.isConnected)
            {
                // Polling and the receive handler are stopped before closing. If closing fails,
                // all three are restored.
                timerPosition.Stop();
                timerPosition.Enabled = false;
                xyStagePort.DataReceived -= DataRecieved;
                // Returns 0 without closing anything when not connected.
                Result = XY.CloseSession(xyStagePort, ref ERROR);
                if (Result == 0)
                    Properties.isConnected = false;
                else
                {
                    Properties.isConnected = true;
                    timerPosition.Start();
                    timerPosition.Enabled = true;
                    xyStagePort.DataReceived += DataRecieved;
                }
            }
            return Result;

        }
    }
}
