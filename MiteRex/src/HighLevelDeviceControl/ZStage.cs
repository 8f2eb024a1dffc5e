/*
 * Drives a Z stage through LinR256 over a serial port and keeps its position current by polling.
 * Init builds the port and a fresh ZStageProperties. After a successful handshake it starts a 500
 * ms timer whose ticks query the controller and store the step and millimeter position. Moves and
 * homing lock the port object, and ticks take the same lock with TryEnter, so commands and queries
 * never interleave. Millimeter values are converted to steps with ZStepSize.
 */
using MiteRex.LowLevelDeviceControl;
using MiteRex.Properties;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Timers;
using Timer = System.Timers.Timer;

namespace MiteRex.HighLevelDeviceControl
{
    public class ZStage
    {
        private LinR256 R256 = new LinR256();

        private SerialPort zStagePort;
        public ZStageProperties Properties = new ZStageProperties(0, "");
        /// <summary>
        /// Multiplies the two values and divides by 1000; for example, a slice size of 5 and 200
        /// sections give 1.
        /// </summary>
        public double CalculateZValues(double ZSliceSize, double Sections)
        {
            return ZSliceSize * Sections / 1000;
        }
        private System.Timers.Timer timerPosition = new System.Timers.Timer();
        #region

        public int Init(decimal StepSize, ref string ID_ERROR, string COMPORT)
        {
            int Result = 0;
            if (!Properties.isConnected)
            {
                zStagePort = new SerialPort(COMPORT, 9600, Parity.None, 8, StopBits.One);
                // The properties object is replaced here, so values set earlier through
                // SetStepSize or SetExperimentPrepareMoveHeight are dropped.
                Properties = new ZStageProperties(StepSize, COMPORT);
                zStagePort.ReadTimeout = 2000;
                zStagePort.WriteTimeout = 2000;
                timerPosition.Interval = 500;
                Result = R256.init(ref ID_ERROR, zStagePort);
                if (Result == 0)
                {
                    Properties.isConnected = true;
                    // Detaching before attaching keeps the handler attached only once across
                    // repeated Init calls.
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

        private void TimerPosition_Tick(object sender, ElapsedEventArgs e)
        {
            if (Properties.isConnected)
            {
                // The port is held for the whole query, so a tick that finds it in use is skipped
                // and no tick or move comes between a query and its answer.
                if (!System.Threading.Monitor.TryEnter(zStagePort))
                    return;
                try
                {
                    // Discards leftover bytes so ReadLine sees the answer to this query.
                    zStagePort.ReadExisting();

                    string ReturnString = "";
                    zStagePort.Write("/1?0\r\n");
                    try
                    {
                        // On a timeout, ReturnString stays empty and matches neither branch below.
                        ReturnString = zStagePort.ReadLine();
                    }
                    catch { }
                    try
                    {
                        if (ReturnString.Contains("?/0`"))
                        {
                            // The segment after the first backtick is trimmed and its final
                            // character dropped before parsing. For example, a segment of 1234
                            // plus one trailing character gives 1234 steps, and with a ZStepSize
                            // of 0.005 a RealPosition of 6.170.
                            string positionText = ReturnString.Split('`'

                                )[1].Trim();
                            Properties.StepPosition = Convert.ToInt32(positionText.Remove(positionText.Length - 1, 1));
                            Properties.RealPosition = Getmm(Properties.StepPosition);

                        }
                        else if (ReturnString.Contains("?/1") || ReturnString.Contains("?/2") || ReturnString.Contains("?/3"))
                        {
                            // The answer to this write is not read here; the next tick's
                            // ReadExisting discards it.
                            zStagePort.Write("/1?R\r\n");
                        }
                    }
                    catch { }

                }
                catch { }
                finally
                {
                    System.Threading.Monitor.Exit(zStagePort);
                }
            }
            else
            {
                // After a disconnect, the first tick stops the timer.
                timerPosition.Enabled = false;
                timerPosition.Stop();
            }
        }
        public int GetSteps(decimal Sizemm)
        {
            // Truncates toward zero: 1.0037 / 0.005 = 200.74, which gives 200 steps. A ZStepSize
            // of 0 throws DivideByZeroException.
            return (int)(Sizemm / Properties.ZStepSize);
        }

        public decimal Getmm(int steps)
        {
            return steps * Properties.ZStepSize;
        }
        /// <summary>
        /// Returns 1 only when not connected; the controller's own outcome is not reported.
        /// </summary>
        public int Home(int steps = 1000)
        {
            int Result = 0;
            if (Properties.isConnected)
            {
                lock (zStagePort)
                {
                    R256.Home(steps, zStagePort);
                }
            }
            else
                Result = 1;
            return Result;
        }

        public void SetStepSize(decimal StepSize)
        {
            Properties.ZStepSize = StepSize;
        }

        public void SetExperimentPrepareMoveHeight(decimal ExperimentHeight, decimal PrepareHeight)
        {
            // Index 0 is the experiment height, which Experiment reads for its first Z move; index
            // 1 is the prepare height.
            Properties.ExperimentPrepareMoveSize = new decimal[] { ExperimentHeight, PrepareHeight };
        }
        public int Move(int steps, Boolean isAbsolute = false)
        {
            int Result = 0;
            if (Properties.isConnected)
            {
                lock (zStagePort)
                {
                    if (isAbsolute)
                        R256.MoveAbsolute(steps, zStagePort);
                    else
                        R256.MoveRelative(steps, zStagePort);
                }
            }
            else
                Result = 1;
            return Result;
        }
        public int MoveMM(decimal Height, Boolean isAbsolute = false)
        {
            int Result = 0;
            if (Properties.isConnected)
            {
                lock (zStagePort)
                {
                    if (isAbsolute)
                        R256.MoveAbsolute(GetSteps(Height), zStagePort);
                    else
                        R256.MoveRelative(GetSteps(Height), zStagePort);
                }
            }
            else
                Result = 1;
            return Result;
        }

        public int Disconnect(ref string ERROR)
        {
            int Result = 0;
            // Clearing the flag before closing makes any tick that starts meanwhile stop the
            // timer. On a failed close, the flag and the timer are restored.
            Properties.isConnected = false;
            timerPosition.Stop();
            timerPosition.Enabled = false;
            Result = R256.CloseSession(zStagePort, ref ERROR);
            if (Result == 0)
                Properties.isConnected = false;
            else
            {
                Properties.isConnected = true;
                timerPosition.Start();
                timerPosition.Enabled = true;

            }
            return Result;

        }
        #endregion
    }
}
