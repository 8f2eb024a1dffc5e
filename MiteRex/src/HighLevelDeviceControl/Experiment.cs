/*
 * Runs a timed sequence on a Z stage and an X stage. RunExperiment starts a one-second timer, and
 * each tick advances a small state machine held in CurrentExperimentPoint. State 0 makes a
 * relative Z move, state 1 starts an X sequence and state 2 waits for the X stage to stop, while
 * CurrentStatus reports the current step.
 */
using MiteRex.Properties;
using System.Timers;

namespace MiteRex.HighLevelDeviceControl
{
    public class Experiment
    {
        private ExperimentDeviceProperties experimentProperties;
        public void RunExperiment(ExperimentDeviceProperties ExperimentProperties)
        {
            // The interval is set and the handler attached after Start. A second call starts
            // the sequence again from its first state, with the handler attached once.
            ExperimentTimer.Start();
            ExperimentTimer.Interval = 1000;
            ExperimentTimer.Elapsed -= ExperimentTimer_Elapsed;
            ExperimentTimer.Elapsed += ExperimentTimer_Elapsed;
            experimentProperties = ExperimentProperties;
            CurrentExperimentPoint = 0;
        }

        private void ExperimentTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // ExperimentSequence already advances the field itself, so assigning its return value
            // writes the same number back.
            CurrentExperimentPoint = ExperimentSequence();
        }

        private int CurrentExperimentPoint = 0;
        private int ImgNumber = 0;
        private int ExperimentSequence()
        {
            switch (CurrentExperimentPoint)
            {
                // Index 0 is the experiment height set by ZStage.SetExperimentPrepareMoveHeight,
                // and false makes the move relative.
                case 0:
                    //Start Position
                    experimentProperties.ZStage.MoveMM(experimentProperties.ZStage.Properties.ExperimentPrepareMoveSize[0], false);
                    CurrentStatus = "Moving Z Stage";
                    CurrentExperimentPoint++;
                    break;
                case 1:
                    experimentProperties.XStage.RunSequence(false, 200);
                    CurrentStatus = "Moving X Stage";
                    CurrentExperimentPoint++;
                    break;
                case 2:
                    // This check runs once per tick: the state stays 2 while the X stage reports
                    // Moving, then becomes 3. No case exists for 3, so later ticks change nothing.
                    if(!experimentProperties.XStage.Properties.Moving)
                    {
                        CurrentExperimentPoint++;
                    }
                    else
                    {
                        CurrentStatus = "Moving X Stage";
                    }
                        break;

            }

            return CurrentExperimentPoint;
        }

        public string CurrentStatus = "";
        public void PauseExperiment()
        {

        }
        public void ResumeExperiment()
        {

        }

        public void AbortExperiment()
        {

        }

        private System.Timers.Timer ExperimentTimer = new System.Timers.Timer();
    }
}
