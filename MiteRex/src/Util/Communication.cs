/*
 * Lists the serial port names currently present on this machine.
 */
using System.IO.Ports;

namespace MiteRex.Util{
    public static class Communication{
        public static string[] GetAvaliablePorts(){
            return(SerialPort.GetPortNames());
        }
    }
}
