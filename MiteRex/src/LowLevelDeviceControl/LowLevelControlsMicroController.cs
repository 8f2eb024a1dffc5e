using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO.Ports;
using Newtonsoft.Json;
using MiteRex.Properties;

namespace MiteRex.LowLevelDeviceControl
{
    #region Filter Slider Controller
    /// <summary>
    /// Init returns 0 only when the reply line contains "FilterSlider", and it closes the port
    /// again on any failure.
    /// </summary>
    internal class MicroControllerFilterSlider
    {

        public int Init(ref string ID_ERROR, SerialPort MicroControllerPort)
        {
            int ERROR = 0;
            try
            {
                MicroControllerPort.Open();
        

                ID_ERROR = "";

               
                // Discards bytes already buffered, so the line read next is the reply to this
                // command and not leftover output.
                MicroControllerPort.ReadExisting();
                MicroControllerPort.WriteLine("#INIT~");
                QueryMCController(ref ID_ERROR, MicroControllerPort);
                
            }
            catch (Exception E)
            {
                if (MicroControllerPort.IsOpen)
                {
                    MicroControllerPort.Close();
                }
                ID_ERROR = E.ToString();
                ERROR = 1;
            }

            return ERROR;
        }

        // This subroutine queries the selected microcontroller to ensure 
        // That the selected microcontoller is indeed the correct device 
        // This function also contains commands to set up the microcontroller 
        private void QueryMCController( ref string iD_ERROR, SerialPort microControllerPort)
        {
          
            try
            {
                // A ReadLine timeout and a wrong reply both end as the same "No controller found"
                // exception, which Init turns into 1. On success iD_ERROR keeps the raw reply.
                iD_ERROR = microControllerPort.ReadLine();
                if (iD_ERROR.Contains("FilterSlider"))
                {
                 
                }
                else
                {
                    throw new Exception("No controller found");
                }
            }
           catch
            {
                throw new Exception("No controller found");

            }
            
        }


        #region Closing Function

        public int CloseSession(SerialPort MicroControllerPort, ref string ERROR)
        {
            int ERROR_STATE = 0;
            try
            {
                // The off command and its acknowledgement are best effort. A board that no longer
                // answers still has its port closed, and only a failing Close returns 1.
                try
                {
                    MicroControllerPort.WriteLine("#OFF~");
                    MicroControllerPort.ReadLine();
                }
                catch
                {

                }
                MicroControllerPort.Close();
                ERROR_STATE = 0;
            }
            catch (Exception E)
            {
                ERROR = E.ToString();
                ERROR_STATE = 1;

            }

            return ERROR_STATE;

        }

        #endregion


    }
    #endregion


    #region microcontroller control 

    internal class MicroControllerControlBoard
    {
        /// The subroutines within this class control the flow of 
        /// Commands sent and recieved from the Micro controller 

        /// <summary>
        /// Opens the selected microcontroller port, and queries the port
        /// to check if we have a indigo microcontroller
        /// </summary>
        /// <param name="ID_ERROR"></param>
        /// <param name="MicroControllerPort"></param>
        /// <returns></returns>
        public int Init(ref string ID_ERROR, SerialPort MicroControllerPort)
        {
            int ERROR = 0;
            try
            {
                MicroControllerPort.Open();
        

                ID_ERROR = "";

               
                MicroControllerPort.ReadExisting();
                MicroControllerPort.WriteLine("?Controller?");
                QueryMCController(ref ID_ERROR, MicroControllerPort);
                
            }
            catch (Exception E)
            {
                if (MicroControllerPort.IsOpen)
                {
                    MicroControllerPort.Close();
                }
                ID_ERROR = E.ToString();
                ERROR = 1;
            }

            return ERROR;
        }

        // This subroutine queries the selected microcontroller to ensure 
        // That the selected microcontoller is indeed the correct device 
        // This function also contains commands to set up the microcontroller 
        private void QueryMCController( ref string iD_ERROR, SerialPort microControllerPort)
        {
          
            try
            {
                iD_ERROR = microControllerPort.ReadLine();
                // An identification reply and an "Already Connected" reply both count as success.
                // Either way iD_ERROR is set to the same fixed name, so callers cannot tell the
                // two apart.
                if (iD_ERROR.Contains("Indigo Controller") || iD_ERROR.Contains("Already Connected"))
                {
                    iD_ERROR = "Indigo Controller";
                }
                else
                {
                    throw new Exception("No controller found");
                }
            }
           catch
            {
                throw new Exception("No controller found");

            }
            
        }

        /// <summary>
        /// The message box appears only when the reply contains "Calibrate". A timeout or any other
        /// reply is ignored without notice. MessageBox.Show blocks the calling thread until the box
        /// is closed.
        /// </summary>
        public void Calibrate( SerialPort MicroControllerPort)
        {
            MicroControllerPort.WriteLine("#Calibrate");
            string line = "";
            try {
                line = MicroControllerPort.ReadLine();
                if (line.Contains("Calibrate"))
                {
                    System.Windows.Forms.MessageBox.Show("Device Calibrated");
                }
            }
            catch { }
           
    
        }

        //Provides acurate feedback of position
        public void Feedback(bool Alive, SerialPort MicroControllerPort)
        {

            
            // No reply is read for either command.
            if (Alive)
            {
              
                MicroControllerPort.WriteLine("#Measure");
            }
            else
            {
                MicroControllerPort.WriteLine("#MeasureX");
            }


        }

        public void SetReadMode(SerialPort MicroControllerPort, ControllerReadType readType)
        {
            // Values other than the three handled here send nothing.
            switch ((int)readType)
            {
                case (int)ControllerReadType.XY:
                    MicroControllerPort.WriteLine("#ModeXY");
                    break;
                case (int)ControllerReadType.Z:
                    MicroControllerPort.WriteLine("#ModeZS");
                    break;


                case (int)ControllerReadType.Speed:
                    MicroControllerPort.WriteLine("#ModeXS");

                    break;
            }
        }



        #region Closing Function

        public int CloseSession(SerialPort MicroControllerPort, ref string ERROR)
        {
            int ERROR_STATE = 0;
            try
            {
                // The board may be gone already; the port is closed all the same.
                try
                {
                    MicroControllerPort.WriteLine("XControllerX");
                }
                catch
                {
                }
                MicroControllerPort.Close();
                ERROR_STATE = 0;
            }
            catch (Exception E)
            {
                ERROR = E.ToString();
                ERROR_STATE = 1;

            }

            return ERROR_STATE;

        }

        #endregion

    }

    #endregion


    #region Encoder Control
    internal class MicroControllerEncoder
    {

        public int Init(ref string ID_ERROR, SerialPort MicroControllerPort)
        {
            int ERROR = 0;
            try
            {
                MicroControllerPort.Open();
                ID_ERROR = "";

               

                MicroControllerPort.ReadExisting();
                MicroControllerPort.WriteLine("?Encoder?");


                QueryMCEncoder(ref ID_ERROR, MicroControllerPort);
                
            }
            catch (Exception E)
            {
                if (MicroControllerPort.IsOpen)
                {
                    MicroControllerPort.Close();
                }
                ID_ERROR = E.ToString();
                ERROR = 1;
            }

            return ERROR;
        }

        public int CloseSession(SerialPort MicroControllerPort, ref string ERROR)
        {
            int ERROR_STATE = 0;
            try
            {
                // If this write throws, Close is skipped, the port stays open and 1 is returned.
                MicroControllerPort.WriteLine("XEncoderX");
                MicroControllerPort.Close();
                ERROR_STATE = 0;
            }
            catch(Exception E)
            {
                ERROR = E.ToString();
                ERROR_STATE = 1;
            }

            return ERROR_STATE;
            
        }

        // This subroutine queries the selected microcontroller to ensure 
        // That the selected microcontoller is indeed the correct device 
        private void QueryMCEncoder(ref string iD_ERROR, SerialPort microControllerPort)
        {

            try
            {
                iD_ERROR = microControllerPort.ReadLine();
                if (iD_ERROR.Contains("Indigo Encoder"))
                {
                    iD_ERROR = "Indigo Encoder";
                }
                else
                {
                    throw new Exception("No Linear encoder found");
                }
            }
           catch
            {
                throw new Exception("No Linear encoder found");

            }
       
        
         
       }

        public void SetCurrentPosition(SerialPort microControllerPort)
        {

            microControllerPort.WriteLine("#/Z#0");

        }

        #region Streaming

        /// <summary>
        /// Streaming and measurement toggles are fire-and-forget; nothing is read back.
        /// </summary>
        public void StreamData(SerialPort microControllerPort, bool ON)
        {
            if (ON)
            {
                microControllerPort.WriteLine("#/S#1");
            }
            else
            {
                microControllerPort.WriteLine("#/S#0");
            }
            
        }


        
        #endregion

        #region Measurement

        /// <summary>
        /// Sends the text command, then the position as four raw bytes in BitConverter order, which
        /// is little-endian on common platforms. Example: 1000 goes out as E8 03 00 00.
        /// </summary>
        public void SetPosition(SerialPort microControllerPort, int Position)
        {
            microControllerPort.WriteLine("#/Z#-");
            byte[] Pos = BitConverter.GetBytes(Position);
            microControllerPort.Write(Pos, 0, 4);


        }

        public void MeasurementEnabed(SerialPort microControllerPort, bool ON)
        {
            if (ON)
            {
                microControllerPort.WriteLine("#/M#1");
            }
            else
            {
                microControllerPort.WriteLine("#/M#0");
            }
        }

       
        #endregion
        #endregion
    }

    #region optotune control

    //COnsolodated Opto code
    internal class Optotune {
        /// <summary>
        /// Succeeds only when the device answers "Start" with "Ready". On any failure the port is
        /// closed, 1 is returned and ID_ERROR holds the exception text.
        /// </summary>
        public int init(ref string ID_ERROR, SerialPort OptoPort)
        {
            int ERROR = 0;
            try
            {
                //connect to the microcontroller
                OptoPort.Open();

                if (ERROR == 0)
                {
                    //serial number of the device
                    ID_ERROR = "";
                    //query micro controller
                    QueryOptotune(ref ID_ERROR, OptoPort);
                }
            }
            catch (Exception E)
            {
                if (OptoPort.IsOpen)
                {
                    OptoPort.Close();
                }
                ID_ERROR = E.ToString();
                ERROR = 1;
            }

            return ERROR;
        }

        // This subroutine queries the selected microcontroller to ensure 
        // That the selected microcontoller is indeed the correct device 
        // This function also contains commands to set up the microcontroller 
        private void QueryOptotune(ref string iD_ERROR, SerialPort optoPort)
        {
            // Written without a line ending, while the reply is read as a full line up to NewLine.
            optoPort.Write("Start");
            if (optoPort.ReadLine().Trim() == "Ready")
            {
                iD_ERROR = "Electronic Focus EL 16 40 TC";
            }
            else
            {
                 throw new Exception("No focus found on current port");
            }
        }

        public void Move(int position, SerialPort optoPort)
        {
            try {

                var coordinates = BitConverter.GetBytes(position);

                // Reversing puts the most significant byte first on a little-endian machine, so
                // indices 2 and 3 hold the low 16 bits. Example: 1000 (0x03E8) sends 0x03 then
                // 0xE8. Values outside 0 to 65535 keep only those low bits, so -1 sends FF FF.
                Array.Reverse(coordinates);

                byte[] serBufOpto = new byte[6];

                // The frame is six bytes: two command letters, the two position bytes, then two
                // fixed trailing bytes.
                serBufOpto[0] = (byte)'A';
                serBufOpto[1] = (byte)'w';
                serBufOpto[2] = coordinates[2];
                serBufOpto[3] = coordinates[3];
                serBufOpto[4] = (byte)'&';
                serBufOpto[5] = (byte)0x93;


                optoPort.Write(serBufOpto, 0, serBufOpto.Length);
            }
            catch (Exception E)
            {
                // Any failure, including a closed port, is rethrown as "Focus not moved" with the
                // original as the inner exception.
                throw new Exception("Focus not moved", E);
            }
        }
        public int CloseSession(ref string ID_ERROR, SerialPort optoPort)
        {
            int ERROR = 0;
            try
            {
              

                optoPort.Close();

                ERROR = 0;
            }
            catch (Exception E)
            {
                ID_ERROR = E.ToString();
                ERROR =   1;

            }
            return ERROR;
        }

     }


    #endregion


    #region DetTech CODE

    internal class DevTech
    {

        #region Private variables

        byte[] SerBuf = new byte[64];

        #endregion


        #region Private functions

        /// <summary>
        /// Reads exactly eight bytes with one Read call each, so the whole read can take up to
        /// eight read timeouts. Each byte becomes the character with the same code point.
        /// </summary>
        private string ReadISS(int Bytes, SerialPort DevPort)
        {
            int i;
            byte[] ReadBytes = new byte[8];
            for (i = 0; i < 8; i++)
            {
                try
                {
                    DevPort.Read(ReadBytes, i, 1);
                }
                catch (Exception E)
                {
                    // A byte that does not come in time fails the device check.
                    throw;
                }
            }

            

            //Convert to string
            string recvstring = "";
            for (i = 0; i < 8; i++)
                recvstring += char.ConvertFromUtf32(ReadBytes[i]);
            return recvstring;
        }



        #endregion

        #region public functions

        public int init(ref string ID_ERROR, SerialPort DevPort)
        {
            int ERROR = 0;
            try
            {
                //connect to the microcontroller
                DevPort.Open();

                if (ERROR == 0)
                {
                    //serial number of the device
                    ID_ERROR = "";
                    //set the I/O pins to be output. Bit5=Led1 Bit6=Led2. Setting the direction to 0 means output
                    SerBuf[0] = (byte)'Z';
                    SerBuf[1] = (byte)0x03;
                    DevPort.Write(SerBuf, 0, 2);


                    // The eight-byte reply is read right after this two-byte command. A board that
                    // sends fewer bytes fails the check through a read timeout.
                    QueryDevTech(ref ID_ERROR, DevPort);
                }
            }
            catch (Exception E)
            {
                if (DevPort.IsOpen)
                {
                    DevPort.Close();
                }
                ID_ERROR = E.ToString();
                ERROR = 1;
            }

            return ERROR;
        }


        // This subroutine queries the selected microcontroller to ensure 
        // That the selected microcontoller is indeed the correct device 
        // This function also contains commands to set up the microcontroller 
        private void QueryDevTech( ref string iD_ERROR, SerialPort DevPort)
        {
            try
            {
                iD_ERROR = ReadISS(8, DevPort);

                if (iD_ERROR.Length != 8)
                {
                    throw new Exception("DevTech not found on this port");
                }
            }
           catch
            {
                throw new Exception("DevTech not found on this port");

            }

        }



            #region DevTech Closing Function

            public int CloseSession(SerialPort DevPort, ref string ERROR)
        {
            int ERROR_STATE = 0;
            try
            {
                DevPort.Close();
                ERROR_STATE = 0;
            }
            catch (Exception E)
            {
                ERROR = E.ToString();
                ERROR_STATE = 1;

            }

            return ERROR_STATE;

        }

        #endregion

        //This function is used for controlling the lights on the dev tech. 
        public void setLight(bool led1, bool led2, bool camera, SerialPort DevPort , bool[] Status)
        {
            uint n = camera ? (uint)1 : (uint)0;
            uint m = led2 ? (uint)1 : (uint)0;
            uint k = led1 ? (uint)1 : (uint)0;
            byte[] LightCommand = new byte[2];
            LightCommand[0] = (byte) 'c';

            // Packs led1 into bit 0, led2 into bit 1 and camera into bit 2. Example: led2 and
            // camera on gives 2 + 4 = 6.
            uint a = k + m * 2 + n * 4;

            LightCommand[1] = (byte)(a);

            // Status needs at least three entries. It is updated before the write, so after a
            // failed write it shows the requested state, not the device state.
            Status[0] = led1;
            Status[1] = led2;
            Status[2] = camera;

            DevPort.Write(LightCommand, 0, 2);
        }
        #endregion

    }

    #endregion


    #region Z stage Microscope
    internal class LinR256
    {
        #region public functions

        public int init(ref string ID_ERROR, SerialPort ZPort)
        {
            int ERROR = 0;
            try
            {
                //connect to the microcontroller
                ZPort.Open();

                if (ERROR == 0)
                {
                    //serial number of the device
                    ID_ERROR = "";
                    //query micro controller
                    QueryZStage(ref ID_ERROR, ZPort);

                    // The setup commands are written only after identification succeeds. None of
                    // them is acknowledged or read back.
                    ZPort.Write("/1f1R\r\n");
                    ZPort.Write("/1F1R\r\n");

                    //test autohome:  PM-STM17-1.8-E
                    ZPort.Write("/1V161764R\r\n");
                    ZPort.Write("/1L1000R\r\n");
                    ZPort.Write("/1m30R\r\n");
                    ZPort.Write("/1h10R\r\n");
                    //set microsteps
                    ZPort.Write("/1j256R\r\n");


                }
            }
            catch (Exception E)
            {
                if (ZPort.IsOpen)
                {
                    ZPort.Close();
                }
                ID_ERROR = E.ToString();
                ERROR = 1;
            }

            return ERROR;
        }


        /// <summary>
        /// Sends the same absolute move command as MoveAbsolute.
        /// </summary>
        public void Home( int steps ,SerialPort ZPort)
        {
            ZPort.Write("/1A" + steps.ToString() + "R\r\n");

        }

        // This subroutine queries the selected microcontroller to ensure 
        // That the selected microcontoller is indeed the correct device 
        // This function also contains commands to set up the microcontroller 
        private void QueryZStage(ref string iD_ERROR, SerialPort zPort)
        {
            
            try
            {
                zPort.Write("1?9\r\n"); 
                // Buffered replies to these two commands are discarded, and the next full line is
                // taken as the identification.
                zPort.Write("/1&\r\n"); // set current position to zero
                zPort.ReadExisting();
                iD_ERROR = zPort.ReadLine();
                
                if (iD_ERROR != null || iD_ERROR != "")
                {
                    
                   // Drops the first 30 characters and the last 2. Example: a 40-character line
                   // leaves 8 characters. A line shorter than 32 characters makes Remove throw,
                   // and the stage is then reported as not found.
                   iD_ERROR = iD_ERROR.Remove(0, 30);
                   
                   iD_ERROR = iD_ERROR.Remove(iD_ERROR.Count() -2 , 2);
                }
                else
                {
                    throw new Exception("Z Stage not found on given port");
                }
            }
           catch
            {
                throw new Exception("Z Stage not found on given port");

            }
            
        }


        /// <summary>
        /// Used to move the Z stage short distances down and up. 
        /// Used to change focus in all quadrant microscopes.  
        /// </summary>
        /// <param name="steps"> number of steps in range from -7k to +7k with 250 microsteps per step with R59S encoder pitch  </param>
        /// <param name="ZPort"> Current Port connected too </param>
        public void MoveAbsolute(int steps, SerialPort ZPort)
        {

            ZPort.Write("/1A" + steps.ToString() + "R\r\n");
            
        }


        public void MoveRelative(int steps, SerialPort ZPort)
        {
            // Positive steps use "P", while zero and negative use "D", always with the magnitude.
            // Example: -500 sends "/1D500R\r\n" and 0 sends "/1D0R\r\n".
            if (steps > 0)
            {
                ZPort.Write("/1P" + Math.Abs(steps) + "R\r\n");
            }
            else
            {
                ZPort.Write("/1D" + Math.Abs(steps) + "R\r\n");
            }
        }





        #region LinR Closing Function

        public int CloseSession(SerialPort ZPort, ref string ERROR)
        {
            int ERROR_STATE = 0;
            try
            {
                ZPort.Close();
                ERROR_STATE = 0;
            }
            catch (Exception E)
            {
                ERROR = E.ToString();
                ERROR_STATE = 1;

            }

            return ERROR_STATE;

        }

        #endregion

        #endregion
    }


    #endregion

    #region double coolmuscle code
    internal class CoolMuscleMotors
    {
        #region public functions

        /// <summary>
        /// Used to connect iniate the coolmuscle motor for use in the program.
        /// </summary>
        /// <param name="ID_ERROR"></param>
        /// <param name="MotorPort"></param>
        /// <returns></returns>
        public int init(ref string ID_ERROR, SerialPort MotorPort)
        {
            int ERROR = 0;
            try
            {

                ID_ERROR = "";

                MotorPort.Open();

                QueryCoolMuscle(MotorPort, ref ID_ERROR);
                // always returns <MOTOR-STR-X-512-2008> for both motors, but we only need the start of the string to match

            }
            catch (Exception E)
            {
                if (MotorPort.IsOpen)
                {
                    MotorPort.Close();
                }
                ID_ERROR = E.ToString();
                ERROR = 1;
            }

            return ERROR;
        }

        #region Motor Functionality 

        public void OriginSearch(SerialPort MotorPort)
        {
            MotorPort.Write("|.1\r");   //roll out
            MotorPort.Write("|.2\r");   //roll out
         }


        #endregion




        // This subroutine queries the selected microcontroller to ensure 
        // That the selected microcontoller is indeed the correct device 
        // This function also contains commands to set up the microcontroller 
        private void QueryCoolMuscle(SerialPort motorPort, ref string ID_ERROR)
        {
   
            try
            {
                // WriteLine appends the port's NewLine after the "\r" already in the string. The
                // motor echoes each query on one line and answers on the next, so two ReadLine
                // calls follow each query.
                motorPort.WriteLine("?85.1\r");

                if (motorPort.ReadLine().Trim() == "?85.1")
                {
                    ID_ERROR = motorPort.ReadLine().Trim();// Reads Motor model
                    motorPort.WriteLine("?85.2\r");
                    if (motorPort.ReadLine().Trim() == "?85.2")
                    {
                        // ID_ERROR ends as both model lines joined by a space. A missing echo or a
                        // timeout on either motor gives the same generic exception.
                        ID_ERROR += " " + motorPort.ReadLine().Trim(); //Reads Motor Model
                    }
                    else
                    {
                        throw new Exception("Cool muscle motor 2 not found on selected port");
                    }
                }
                else
                {
                    throw new Exception("Cool muscle motor 1 not found on selected port");
                }

            }
                catch
            {
                throw new Exception("Cool muscle motors not found on selected port");
            }

        }


        /// <summary>
        /// Move function for Cool muscle motors, The function takes the decimal position of motor 1 and 2 then moves the motor to that given position.
        /// </summary>
        /// <param name="PosMotor"></param>
        /// <param name="SpeedMotor"></param>
        /// <param name="AccelerationMotor"></param>
        /// <param name="TorqueMotor"></param>
        /// <param name="MotorPort"></param>
        /// <returns></returns>
        public int Move(decimal[] PosMotor, decimal SpeedMotor, decimal AccelerationMotor, decimal TorqueMotor, SerialPort MotorPort)
        {
            //This takes the user input of a decimal and turns it into a string that the motor can understand. 

            int ERROR = 0;


            // A one-element array sends the same position to both motors; otherwise only the first
            // two entries are used. Example: {30} sends P0.1=30 and P0.2=30. This method always
            // returns 0.
            if (PosMotor.Length == 1)
            {


                string ToSend = "P0.1=" + PosMotor[0].ToString()
                    + ",P0.2=" + PosMotor[0].ToString()
                                    + ",S0.1=" + SpeedMotor.ToString()
                                    + ",S0.2=" + SpeedMotor.ToString()
                                    + ",A0.1=" + AccelerationMotor.ToString()
                                    + ",A0.2=" + AccelerationMotor.ToString()
                                    + ",M0.1=" + TorqueMotor.ToString()
                                   + ",M0.2=" + TorqueMotor.ToString()
                                    + "\r";


                // The parameter line goes first, so the two start commands after it use those
                // values.
                MotorPort.Write(ToSend);

                MotorPort.Write("^.1\r"); //Used to move Motor 1
                MotorPort.Write("^.2\r");  //Used to move motor 2
             

            }
            else
            {
                string ToSend = "P0.1=" + PosMotor[0].ToString()
                                + ",P0.2=" + PosMotor[1].ToString()
                                                + ",S0.1=" + SpeedMotor.ToString()
                                                + ",S0.2=" + SpeedMotor.ToString()
                                                + ",A0.1=" + AccelerationMotor.ToString()
                                                + ",A0.2=" + AccelerationMotor.ToString()
                                                + ",M0.1=" + TorqueMotor.ToString()
                                               + ",M0.2=" + TorqueMotor.ToString()
                                                + "\r";


                MotorPort.Write(ToSend);

                MotorPort.Write("^.1\r"); //Used to move Motor 1
                MotorPort.Write("^.2\r");  //Used to move motor 2

            }

            return ERROR;
        }

        #region Coolmuscle Closing Function

        public int CloseSession(SerialPort MotorPort, ref string ERROR)
        {
            int ERROR_STATE = 0;
            try
            {
                MotorPort.Close();
                ERROR_STATE = 0;
            }
            catch(Exception E)
            {
                ERROR = E.ToString();
                ERROR_STATE = 1;

            }

            return ERROR_STATE;

        }

        #endregion

        #endregion
    }
    #endregion


    #region Fulehauber Motors
    internal class FaulHauberMotor
    {
        #region public functions

        public int init(ref string ID_ERROR, SerialPort MotorPort)
        {
            int ERROR = 0;
            try
            {

                //connect to the microcontroller

                MotorPort.Open();

                    //serial number of the device
                    ID_ERROR = "";
                    //query micro controller
                    QueryFaulhauber(ref ID_ERROR, MotorPort);

                    // The drive is engaged only after the type query returns a non-empty line. On
                    // any failure the port is closed and 1 is returned.
                    DriveEngagment(true, MotorPort);
                
            }
            catch (Exception E)
            {
                if (MotorPort.IsOpen)
                {
                    MotorPort.Close();
                }
                ID_ERROR = E.ToString();
                ERROR =  1;
            }

            return ERROR;
        }

        #region Motor Controls

        /// <summary>
        ///Used to Engage the faulhauber motor (all 3 Axis'), must be enganged before moving motor 
        /// </summary>
        public void  DriveEngagment(bool Engage, SerialPort MotorPort)
        {
            if (Engage)
            {
                MotorPort.WriteLine("0EN");
            }
            else
            {
                MotorPort.WriteLine("0DI");
            }
        }

        /// <summary>
        /// This function is used to move the X axis of the Faulhauber motor. 
        /// (DO NOT USE FOR Y AND Z AXIS). 
        /// </summary>
        /// <param name="Position"></param>
        /// <param name="Acceleration"></param>
        /// <param name="MotorPort"></param>
        public void Move(int Position , int Acceleration , SerialPort MotorPort)
        {
            // Command Statements used to set the TMCL- motor controller to the following Setttings. 
            MotorPort.WriteLine("POR" + 70);  // Set the kderivative PD for the position controller for xaxis
            MotorPort.WriteLine("I" + 1);  // Set the internal sin commutation value for xaxis 
            MotorPort.WriteLine("PP" + 25 ); // Set the kproportional is due to GP3 value for xaxis
            MotorPort.WriteLine("PD" + 1); // Set the motor polarity to anti-clockwise for xaxis
            MotorPort.WriteLine("LPC" + 12000); // Set the lower limit of the position controller xaxis
            MotorPort.WriteLine("LCC" + 12000 ); // Set the maximum current value that the motor can go to for the x-axis
            // The same Acceleration value is used for AC and DEC.
            MotorPort.WriteLine("AC" + Acceleration); // Set the acceleration value for the x axis
            MotorPort.WriteLine("NP"); // Standstill positioning error range
            MotorPort.WriteLine("DEC" + Acceleration ); // Set the trajectory generator positive acceleration/deaccleration 


            //Setting Axis position
            if(Position > 0)
            MotorPort.WriteLine("LA-" + Position.ToString()); // Setting the absolute position of the xaxis using the modified value passed into the function
            else
                MotorPort.WriteLine("LA" + Math.Abs(Position).ToString());// Setting the absolute position of the xaxis using the modified value passed into the function
            // The target written just above has the opposite sign of the argument: 500 sends
            // "LA-500", -500 sends "LA500" and 0 sends "LA0". M then starts the move with every
            // value set before it.
            MotorPort.WriteLine("M");  // Executes the native TMCL-IDE code of movement using the previously set positions and settings. 

        }

        /// <summary>
        /// Used to set the current position of the motor 
        /// can be used for home commands
        /// </summary>
        /// <param name="motorPort"></param>
        public void SetOrigin(SerialPort motorPort)
        {
            motorPort.WriteLine("HO");
        }


        #endregion

        // This subroutine queries the selected microcontroller to ensure 
        // That the selected microcontoller is indeed the correct device 
        // This function also contains commands to set up the microcontroller 
        private void QueryFaulhauber(ref string ID_ERROR, SerialPort motorPort)
        {

            // Written outside the try, so a failed write propagates as its own exception, which
            // init still catches and turns into 1.
            motorPort.WriteLine("GTYP");


            #region Comparison / Query Code

            try
            {
                ID_ERROR = motorPort.ReadLine().Trim();

                // Any non-empty reply is accepted as identification; its text is not checked.
                if (ID_ERROR == "")
                {
                    throw new Exception("FaulHauber motor not found on selected port");
                }
            }
            catch
            {
                throw new Exception("FaulHauber motor not found on selected port");

            }

            #endregion

          
        }


        #region Closing Function

        public int CloseSession(SerialPort MotorPort, ref string ERROR)
        {
            int ERROR_STATE = 0;
            try
            {

                MotorPort.Close();
                ERROR_STATE = 0;
            }
            catch (Exception E)
            {
                ERROR = E.ToString();
                ERROR_STATE = 1;

            }

            return ERROR_STATE;

        }

        #endregion

        #endregion

    }

    #endregion
}
