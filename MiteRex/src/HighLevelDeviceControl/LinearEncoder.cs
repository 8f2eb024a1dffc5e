/*
 * Reads a linear encoder attached to a microcontroller over serial. Init opens a 9600-baud port,
 * initializes the controller and subscribes to DataReceived. From then on, each received line is
 * parsed into CurrentPositionUM and, divided by 1000, into PositionMM. StartMeasuring and
 * EndMeasuring take a difference of those readings. The other commands go through
 * MicroControllerEncoder and throw when disconnected, and Disconnect unsubscribes before shutting
 * the device down.
 */
using MiteRex.LowLevelDeviceControl;
using MiteRex.Properties;
using System;
using System.IO.Ports;
using System.Text;
using System.Timers;

namespace MiteRex.HighLevelDeviceControl
{
    public class LinearEncoder
    {
        public LinearEncoderProperties Properties = new LinearEncoderProperties();

        private MicroControllerEncoder controllerEncoder = new MicroControllerEncoder();

        private int MeasurementStart = 0;

        private SerialPort MicroController;

        #region Device Communication
        public int Init(ref string ID_ERROR, string COMPORT)
        {
            int Result = 0;
            // Unlike LightControl and ZStage, a second Init while connected returns 1.
            if (!Properties.isConnected)
            {
                MicroController = new SerialPort(COMPORT, 9600, Parity.None, 8, StopBits.One);
                MicroController.ReadTimeout = 5000;
                Result = controllerEncoder.Init(ref ID_ERROR, MicroController);
                if (Result == 0)
                {
                    Properties.isConnected = true;

                    // The handler is attached only after a successful init, so a failed Init
                    // leaves no handler on the port.
                    MicroController.DataReceived += MicroController_DataReceived;
                }
                else
                    Properties.isConnected = false;
            }
            else
                Result = 1;

            return Result;
        }
        #endregion

        public void StartMeasuring()
        {
            if (Properties.isConnected)
            {
                MeasurementStart = Properties.CurrentPositionUM;
            }
        }

        /// <summary>
        /// Uses the latest received reading without checking the connection. For example, a start
        /// of 1500 and a current value of 4200 give 2700, and with no new data since StartMeasuring
        /// the result is 0.
        /// </summary>
        public int EndMeasuring()
        {
            return Properties.CurrentPositionUM - MeasurementStart;
        }

        #region Device Functions


        private void MicroController_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            if (Properties.isConnected)
            {
                try
                {
                    // ReadLine can block for up to the 5000 ms read timeout; a timeout or parse
                    // failure is swallowed and the last position stays.
                    String num = MicroController.ReadLine();

                    // A line "12345" gives PositionMM 12.345 and CurrentPositionUM 12345. A line
                    // that parses as a decimal but not as an Int32, such as "12.5", updates only
                    // PositionMM.
                    Properties.PositionMM = Convert.ToDecimal(num) / 1000;
                    Properties.CurrentPositionUM = Convert.ToInt32(num);
                }
                catch { }
            }
        }
        public void SetPosition(int Position)
        {
            if (Properties.isConnected)
                controllerEncoder.SetPosition(MicroController, Position);
            else
                throw new Exception("Encoder not connected");
        }
        public void SetZeroPosition()
        {
            if (Properties.isConnected)
                controllerEncoder.SetCurrentPosition(MicroController);
            else
                throw new Exception("Encoder not connected");
        }

        public void StreamContinuousData(Boolean On)
        {
            if (Properties.isConnected)
                controllerEncoder.StreamData(MicroController, On);
            else
                throw new Exception("Encoder not connected");
        }


        public void StartMeasurement(Boolean On)
        {
            if (Properties.isConnected)
                controllerEncoder.MeasurementEnabed(MicroController, On);
            else
                throw new Exception("Encoder not connected");
        }

        public int Disconnect(ref string ERROR)
        {
            int Result = 0;
            if (Properties.isConnected)
            {
                // Unsubscribing first stops the handler from reading the port while the stop
                // commands and the close run.
                MicroController.DataReceived -= MicroController_DataReceived;
                controllerEncoder.StreamData(MicroController, false);
                controllerEncoder.MeasurementEnabed(MicroController, false);
                Result = controllerEncoder.CloseSession(MicroController, ref ERROR);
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
