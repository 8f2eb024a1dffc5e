/*
 * Drives an X stage built from either a pair of Cool Muscle motors or one Faulhauber motor, all
 * over a single serial port. Init opens and checks the port, stores the step size and speed, and
 * starts a 100 ms timer that polls motor status. Replies come back through DataRecieved into
 * LineRecieved, which clears the shared Moving flag when a motor stops. Move scales positions by
 * StepSize and checks them against MaxPositions before sending. SetupSequence stores a list of
 * stops, and RunSequence's timer steps through them, only sending the next move once Moving is
 * false.
 */
using System.IO.Ports;
using System;
using System.Linq;
using System.Timers;
using System.Threading;
using Newtonsoft.Json;
using MiteRex.Properties;
using MiteRex.LowLevelDeviceControl;



namespace MiteRex.HighLevelDeviceControl
{
    public class XStage
    {

        #region Public Vars
        //Used to monitor position of motor. Add events the the timerposition for it to monitor and raise events 
        // on the UI side 
        public MotorProperties Properties;
        /// <summary>
        /// Raised with sender "ERROR" by Move when the stage is not connected, and with a null
        /// sender by LineRecieved when motor 2 reports a status other than 0 or 8.
        /// </summary>
        public event MotorError motorError;
        // The main port for the xStage. 
        SerialPort xStagePort;

        #endregion


        #region Functions

        /// <summary>
        /// This function will activate and create the selected type of xstage (0 = cool muscle ) (1 = faulhauber)
        /// on the selected port. 
        /// </summary>
        /// <param name="MotorType"></param>
        /// <param name="COMPORT"></param>
        public int Init (MotorTypes MotorType, ref string ID_ERROR, string COMPORT, decimal StepSize, decimal operationalSpeed = 10  )
        {
            // Properties is replaced on every Init call, so all earlier state (position, sequence
            // data, step size) is dropped before the connection check.
            Properties = new MotorProperties( (int)MotorType, COMPORT );
            int ERROR = 0;

            //Makes sure there are no currently connected motors of the selected type
            if ( Properties.isConnected == false)
            {

   
                #region Cool Muscle Init Cod
                if (MotorType == MotorTypes.CoolMuscle)
                {

                        // The 2000 ms read timeout also bounds each ReadLine in DataRecieved once
                        // the port's data handler is attached.
                        xStagePort = new SerialPort(COMPORT, 38400, Parity.None, 8, StopBits.One);
                        xStagePort.ReadTimeout = 2000;
                        xStagePort.WriteTimeout = 5000;
            
                    // CM.init opens the port and reads the model of both motors; it returns 1 with
                    // the exception text in ID_ERROR if either motor fails to answer.
                    ERROR = CM.init(ref ID_ERROR, xStagePort);
                    if (ERROR == 0)
                    {
                        Properties.StepSize = StepSize;

                        // Cool Muscle is sent its origin-search commands straight after a good
                        // connection; the Faulhauber path does not do this.
                        CM.OriginSearch(xStagePort);
                        xStagePort.DataReceived += new SerialDataReceivedEventHandler(DataRecieved);
                        timerPosition.Interval = 100;
                        // Removing before adding leaves exactly one tick handler on the timer,
                        // even if Init runs more than once.
                        timerPosition.Elapsed -= TimerPosition_Tick;
                        timerPosition.Elapsed += TimerPosition_Tick;
                        timerPosition.Enabled = true;
                        timerPosition.Start();

                    }


                }
                #endregion
                #region FH Init Code

                else if (MotorType == MotorTypes.Faulhauber)
                {


                        xStagePort = new SerialPort(COMPORT, 9600, Parity.None, 8, StopBits.One);
                        xStagePort.ReadTimeout = 500;
                        xStagePort.WriteTimeout = 500;
             
                        ERROR = FH.init(ref ID_ERROR, xStagePort);
                        // The Faulhauber path builds a fresh MotorProperties after FH.init, so
                        // StepSize below is set on that new object.
                        Properties = new MotorProperties((int)MotorType, COMPORT);
                    

                    if (ERROR == 0)
                    {
                        Properties.StepSize = StepSize;

                        xStagePort.DataReceived += new SerialDataReceivedEventHandler(DataRecieved);

                        timerPosition.Interval = 100;
                        // For System.Timers.Timer, setting Enabled to true starts the timer, so
                        // this path needs no separate Start call.
                        timerPosition.Enabled = true;
                        timerPosition.Elapsed -= TimerPosition_Tick;
                        timerPosition.Elapsed += TimerPosition_Tick;

                    }
                }
                #endregion

                // Speed and the connected flag are only stored on success; a failed init leaves
                // isConnected false, so Move and OriginSearch refuse to act.
                if (ERROR == 0)
                {


                    Properties.OperationSpeed = operationalSpeed;
                    Properties.isConnected = true;

                }

                else
                {
                    Properties.isConnected = false;
                }

            }
            // 0 means connected; 1 means the motor helper's init failed, with details in ID_ERROR.
            return ERROR;
        }


        /// <summary>
        /// Function used to move x stage motor, The device must be selected and connected before use. 
        /// The function takes the decimal position of motor 1 and 2 then moves the motor to that given step location.
        /// If two ints are passed then the function will assume that two motors need to move.
        /// </summary>
        /// <param name="posMotor1"></param>
        /// <param name="posMotor2"></param>
        public void Move(decimal[] Position, decimal speed, decimal Acceleration, decimal Torque)
        {

            if (Properties.isConnected)
            {

                // Position is in caller units and Target is in motor units: for example Position
                // 10 with StepSize 0.3 gives a Target of 3.0, which must be below MaxPositions[0].
                decimal[] Target = new decimal[Position.Length];
                bool Move = true;



                int i = 0;
                foreach (decimal elm in Target)
                {
                    Target[i] =  Position[i] *Properties.StepSize;

                    //Checks for overshooting of motor range.
                    if (Target[i] >= Properties.MaxPositions[i])
                    {
                        // A limit hit throws before any command is written, so a move is sent
                        // whole or not at all.
                        throw new Exception("Position out of max range");

                    }
                    i++;
                }

                if (Move)
                {

                    switch (Properties.MotorType)
                    {

                        //Cool muscle move code
                        case (int)MotorTypes.CoolMuscle:
                            if (Properties.isConnected)
                            {
                                // With a one-entry Target, CM.Move sends the same position to both
                                // motors; with two or more entries, motor 1 gets index 0 and motor
                                // 2 gets index 1.
                                CM.Move(Target, speed, Acceleration, Torque, xStagePort);
                                // Moving is set here, before any reply arrives; only a status line
                                // parsed by LineRecieved clears it again.
                                Properties.Moving = true;

                            }


                            else
                            {
                                throw new Exception("Motor not connected.");
                            }


                            break;

                        case (int)MotorTypes.Faulhauber:
                            if (Properties.isConnected)
                            {


                                // Only Target[0] is used, and the cast truncates it (3.9 becomes
                                // 3); speed is sent as the second FH.Move argument, which that
                                // method writes as its AC and DEC values.
                                FH.Move((int)Target[0], (int)speed, xStagePort);

                                Properties.Moving = true;

                            }

                            else
                            {
                                throw new Exception("Motor not connected.");

                            }

                            break;

                    }
                    
                    // The stored position is the unscaled caller value, not Target.
                    Properties.Position = Position;
                }
                else
                {
                    throw new Exception("Positions out of max range");

                }

            }
            else
            {
                // Raise a event so then the UI thread can handle it 
                if (motorError != null)
                    motorError("ERROR",EventArgs.Empty);
                else
                    throw new Exception("Motor not connected.");
            }
        }
        /// <summary>
        /// Used to search search the origin of the Selected XStage then returns it to 0,0.
        /// The origin search function requires a motor to be enabled and moves the motor with the origin closest to
        /// the selected origin (Ex: CoolMuscle both 0,0) First then second motor then returns to 0,0.
        /// </summary>
        public int OriginSearch()
        {
            int ERROR = 0;
            if (Properties.isConnected)
            {
                // Both branches reset Position to two zeros, but only the Cool Muscle branch marks
                // the stage as moving.
                switch (Properties.MotorType)
                {

                    //Cool muscle origin search code
                    case (int)MotorTypes.CoolMuscle:
                        CM.OriginSearch(xStagePort);
                        Properties.Moving = true;
                        Properties.Position = new decimal[2];
                        break;

                    case (int)MotorTypes.Faulhauber:
                        // Sends "HO", which marks the Faulhauber's current position as its origin
                        // instead of driving it anywhere.
                        FH.SetOrigin(xStagePort);
                        Properties.Position = new decimal[2];
                        break;
                }

            }
            else
            {
                // Returns 1 without sending anything when the stage is not connected.
                ERROR = 1;
            }

            return ERROR;
        }

        /// <summary>
        /// Used to Set Up quick sequence of x Stage moves 
        /// Sequnce uses stage positions, input as an array into this function 
        /// </summary>
        /// <param name="Positions">Motor positions in mm for stage to move to</param>
        public void SetupSequence( decimal[] Positions, decimal[] Speeds, decimal Acceleration )
       {
         
            // While a sequence runs, this call does nothing and raises no error, so a running
            // sequence's data cannot be swapped out.
            if (Properties.SequenceRunning == false)
            {
                foreach (decimal i in Positions)
                {
                    // Every stop is checked against the first axis limit only, using the same
                    // StepSize scaling as Move.
                    if (i * Properties.StepSize >= Properties.MaxPositions[0])
                    {
                        throw new Exception("Position out of max range " + i.ToString());

                    }
                }

                Properties.SequencePositions = Positions;
                Properties.SequenceSpeeds = Speeds;
                Properties.SequenceAcceleration = Acceleration;
           
            }
                 
        }


        /// <summary>
        /// Used to Run sequeuce, the xStage stage must be initialized before running.
        /// </summary>
        /// <param name="Repeat">Repeatedly cycles though the positions given in the setup function.</param>
        ///    /// <param name="intervalMs">Stops for given milliseconds</param>
        public void RunSequence( bool Repeat, double intervalMs = 200  )
        {

            // SetupSequence must already have stored positions and speeds, because the tick
            // handler indexes into them.
            Properties.SequenceRunning = true;
            RepeatSequence = Repeat;
            CurrentSequencePosition = 0;
           
            
            tmrSequenceRun.Interval = intervalMs;
            tmrSequenceRun.Enabled = true;
            // Unsubscribing first keeps a second RunSequence call from attaching SequnceShuffle
            // twice.
            tmrSequenceRun.Elapsed -= SequnceShuffle;
            tmrSequenceRun.Elapsed += SequnceShuffle;
            tmrSequenceRun.Start();

        }

        /// <summary>
        /// On each tick while the stage is idle, this sends the stop at CurrentSequencePosition and
        /// advances the index; ticks that arrive mid-move do nothing. With three stops, indices 0,
        /// 1 and 2 each trigger a move, and at index 3 the sequence either aborts or wraps to stop
        /// 0.
        /// </summary>
        void SequnceShuffle(object sender, ElapsedEventArgs e)
        {
            if (!Properties.Moving)
            {
                if (!(CurrentSequencePosition > Properties.SequencePositions.Count() - 1))
                {
                    // A single-entry target means both Cool Muscle motors go to the same position.
                    decimal[] Target = { Properties.SequencePositions[CurrentSequencePosition] };
                    Move(Target, Properties.SequenceSpeeds[CurrentSequencePosition], Properties.SequenceAcceleration, Properties.OperationTorque);
                    CurrentSequencePosition++;
                }
                else if (CurrentSequencePosition == Properties.SequencePositions.Count())
                {
                    if (!RepeatSequence)
                    {
                        AbortSequence();
                    }
                    else
                    {
                        CurrentSequencePosition = 0;
                        decimal[] Target = { Properties.SequencePositions[CurrentSequencePosition] };
                        Move(Target, Properties.SequenceSpeeds[CurrentSequencePosition], Properties.SequenceAcceleration, Properties.OperationTorque);
                        CurrentSequencePosition++;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the sequence timer and then sends the stage back to the first stored stop at the
        /// first speed, so SequencePositions must hold at least one entry.
        /// </summary>
        public void AbortSequence()
        {
            tmrSequenceRun.Enabled = false;
            tmrSequenceRun.Stop();
            tmrSequenceRun.Elapsed -= SequnceShuffle;
            Properties.SequenceRunning = false;
            CurrentSequencePosition = 0;

            decimal[] Target = { Properties.SequencePositions[0] };
            Move(Target, Properties.SequenceSpeeds[CurrentSequencePosition], Properties.SequenceAcceleration, Properties.OperationTorque);
        }

        private void TimerPosition_Tick(object sender, ElapsedEventArgs e)
        {
            switch (Properties.MotorType)
            {
                case (int)MotorTypes.CoolMuscle:

                 // Polling goes on only while status is 0 (stopped) or 8 (moving); any other code
                 // stored by LineRecieved stops the poll and detaches the reader until Init or a
                 // failed Disconnect restarts them.
                 if (Properties.isConnected && (Properties.MotorStatus == 0 || Properties.MotorStatus == 8))
                    {

                        // Each query is answered by a "Ux.n=status" line, which LineRecieved
                        // parses.
                        xStagePort.Write("?99.1\r");
                        xStagePort.Write("?99.2\r");

                    }
                    else
                    {
                        timerPosition.Stop();
                        timerPosition.Enabled = false;

                        // A new delegate built from the same method on this instance compares
                        // equal, so this removes the handler attached in Init.
                        xStagePort.DataReceived -= new SerialDataReceivedEventHandler(DataRecieved);
                    }
                    break;

                case (int)MotorTypes.Faulhauber:
                    if (Properties.isConnected)
                    {
                        xStagePort.WriteLine("0OST");
                    }
                    else
                    {
                        timerPosition.Stop();
                        timerPosition.Enabled = false;

                        xStagePort.DataReceived -= new SerialDataReceivedEventHandler(DataRecieved);
                    }
                    break;
            }
        }

        private delegate void LineReceivedEvent(string line);

        /// <summary>
        /// Runs on the port's event thread and reads one whole line; a read that times out or fails
        /// is dropped without error.
        /// </summary>
        private void DataRecieved(object sender, SerialDataReceivedEventArgs e)
        {
            if (Properties.isConnected)
            {
                try
                {
                    LineRecieved(xStagePort.ReadLine());
                }
                catch { }
            }
            

        }

        /// <summary>
        /// Both motors write to the single Moving flag, so whichever reply is parsed last decides
        /// whether the sequence may continue.
        /// </summary>
        private void LineRecieved(string line)
        {
            switch (Properties.MotorType)
            {
                case (int)MotorTypes.CoolMuscle:
                    try
                    {
                        // For example "Ux.1=8" sets Moving, "Ux.1=0" clears it, and "Ux.2=4"
                        // clears it, stores status 4 and raises motorError. A line with no '=' or
                        // a non-numeric status throws inside the try and is ignored.
                        string[] Results = line.Split('=');
                        if (Results[0] == "Ux.1")
                        {
                            if (Results[1] == "8")
                            {
                                Properties.Moving = true;
                            }
                            else if (Results[1] == "0")
                            {
                                Properties.Moving = false;
                            }
                            else
                            {
                                Properties.Moving = false;
                                Properties.MotorStatus = int.Parse(Results[1]);
                            }
                        }
                        else if (Results[0] == "Ux.2")
                        {
                            if (Results[1] == "8")
                            {
                                Properties.Moving = true;
                            }
                            else if (Results[1] == "0")
                            {
                                Properties.Moving = false;
                            }
                            else
                            {
                                Properties.Moving = false;
                                Properties.MotorStatus = int.Parse(Results[1]);
                               motorError(null, EventArgs.Empty);
                            }
                        }
                    }
                    catch {  }
                    break;


                case (int)MotorTypes.Faulhauber:
                    // The Faulhauber reply "p" is the only line that marks the move as done; all
                    // other lines are ignored.
                    if (line.Trim() == "p")
                        Properties.Moving = false;
                    break;

            }
             
        }


        /// <summary>
        /// The sender is the string "ERROR" from Move or null from LineRecieved; the EventArgs
        /// carry no data.
        /// </summary>
        public delegate void MotorError(object sender, EventArgs e);

        /// <summary>
        /// Used to disconnect the currently selected x Stage motor (must be selected before use) 
        /// </summary>
        public int Disconnect(ref string ERROR)
        {
            int ErrorCode = 0;
            // When not connected this returns 0 and does nothing; when a sequence is running it
            // throws instead of returning a code.
            if (Properties.isConnected == true && Properties.SequenceRunning == false)
            {
                switch (Properties.MotorType)
                {
                    case (int)MotorTypes.CoolMuscle:
                        timerPosition.Stop();
                        timerPosition.Enabled = false;
                        xStagePort.DataReceived -= new SerialDataReceivedEventHandler(DataRecieved);
                        ErrorCode = CM.CloseSession(xStagePort, ref ERROR);
                        break;
                    case (int)MotorTypes.Faulhauber:
                        // The Faulhauber drive is disabled with "0DI" before the port is closed,
                        // while the port can still carry the command.
                        FH.DriveEngagment(false, xStagePort);
                        timerPosition.Stop();
                        timerPosition.Enabled = false;
                        xStagePort.DataReceived -= new SerialDataReceivedEventHandler(DataRecieved);
                        ErrorCode = FH.CloseSession(xStagePort, ref ERROR);

                        break;
                }

                if (ErrorCode == 0)
                {
                    Properties.isConnected = false;
                }
                else
                {
                    // If closing the port failed, the connection is treated as still live: polling
                    // and the line reader are restarted, and ERROR holds the exception text.
                    Properties.isConnected = true;
                    timerPosition.Start();
                    timerPosition.Enabled = true;
                    xStagePort.DataReceived += new SerialDataReceivedEventHandler(DataRecieved);
                }
            }
            else if (Properties.SequenceRunning == true)
            {
                ErrorCode = 1;
                throw new Exception("Sequence still running");
            }
            return ErrorCode;
        }

        #endregion

        #region Private vars / Classes

        CoolMuscleMotors CM = new CoolMuscleMotors();
        FaulHauberMotor FH = new FaulHauberMotor();
        System.Timers.Timer tmrSequenceRun = new System.Timers.Timer();
        /// <summary>
        /// Index of the next stop SequnceShuffle will send; reset to 0 by RunSequence and
        /// AbortSequence.
        /// </summary>
        int CurrentSequencePosition = 0;
        bool RepeatSequence = false;

        #endregion
        // Used to constantly check position in position in the update function.
        System.Timers.Timer timerPosition = new System.Timers.Timer();
    }

}
