/*
 * Drives a focus lens through the Optotune class over a 115200-baud serial port. Init creates the
 * port and marks the lens connected only when Optotune.init returns 0. Move and Disconnect check
 * that connection state first: Move throws when it is not set, and Disconnect simply returns 0.
 * The connection state lives in a private FocusProperties instance.
 */
using MiteRex.LowLevelDeviceControl;
using MiteRex.Properties;
using System;
using System.IO.Ports;

namespace MiteRex.HighLevelDeviceControl
{
    /// <summary>
    /// Focus lens on a 115200-baud serial port.
    /// </summary>
    public class OptoFocus
    {
        private Optotune optotune = new Optotune();
        private FocusProperties Properties = new FocusProperties();
        private SerialPort OptoPort;

        public OptoFocus()
        {

        }

        #region Device Communication
        /// <summary>
        /// Returns 0 without opening anything when already connected. Otherwise it returns
        /// Optotune.init's result.
        /// </summary>
        public int Init(ref string ID_ERROR, string COMPORT)
        {
            int Result = 0;
            // The error text is cleared on every call, including when already connected.
            ID_ERROR = "";
            if (!Properties.isConnected)
            {
                OptoPort = new SerialPort(COMPORT, 115200, Parity.None, 8, StopBits.One);
                Result = optotune.init(ref ID_ERROR, OptoPort);
                if (Result == 0)
                {
                    Properties.isConnected = true;
                }
                else
                    Properties.isConnected = false;
            }
            return Result;
        }
        public void Move(int Position)
        {
            if (Properties.isConnected)
            {
                // Position goes unchanged to Optotune.Move. No range check is made here.
                optotune.Move(Position, OptoPort);
            }
            else
                throw new Exception("Optofocus not connected");
        }
        public int Disconnect(ref string ID_ERROR)
        {
            int Result = 0;
            if (Properties.isConnected)
            {
                // A non-zero result leaves isConnected true, so Disconnect can be called again.
                Result = optotune.CloseSession(ref ID_ERROR, OptoPort);
                if (Result == 0) { Properties.isConnected = false; }
            }
            return Result;
        }
        #endregion
    }
}
