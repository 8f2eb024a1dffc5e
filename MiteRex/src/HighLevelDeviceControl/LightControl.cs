/*
 * Controls three light lines over a serial link. Init opens a 9600-baud 8N1 port and hands it to
 * DevTech, TooglePorts passes the three switch states plus a shared status array to setLight, and
 * Disconnect closes the session. The isConnected flag gates every call, and 0 means success.
 */
using MiteRex.LowLevelDeviceControl;
using MiteRex.Properties;
using System;
using System.IO.Ports;

namespace MiteRex.HighLevelDeviceControl
{
    public class LightControl
    {
        private DevTech DevLight = new DevTech();
        private DevProperties properties = new DevProperties();
        private bool[] Status = new bool[3];

        private SerialPort DevLightPort;

        #region Device Functions

        public int Init(ref string ID_ERROR, string COMPORT)
        {
            int Result = 0;
            // When already connected, nothing is reopened and 0 is returned.
            if (!properties.isConnected)
            {
                DevLightPort = new SerialPort(COMPORT, 9600, Parity.None, 8, StopBits.One);
                DevLightPort.ReadTimeout = 2000;
                DevLightPort.WriteTimeout = 2000;
                Result = DevLight.init(ref ID_ERROR, DevLightPort);
                if (Result == 0)
                {
                    properties.isConnected = true;
                }
                else
                    properties.isConnected = false;
            }

            return Result;
        }

        public int TooglePorts(Boolean line1, Boolean line2, Boolean line3)
        {
            int Result = 0;
            if (properties.isConnected)
            {
                // Result stays 0 whatever setLight does; only a missing connection yields 1.
                DevLight.setLight(line1, line2, line3, DevLightPort, Status);
            }
            else
            {
                Result = 1;
            }
            return Result;
        }

        public int Disconnect(ref string ERROR)
        {
            int Result = 0;

            if (properties.isConnected)
            {
                Result = DevLight.CloseSession(DevLightPort, ref ERROR);
                // The flag is cleared only when closing succeeds, so a failed close can be
                // retried.
                if (Result == 0) { properties.isConnected = false; }
            }

            return Result;
        }
        #endregion
    }
}
