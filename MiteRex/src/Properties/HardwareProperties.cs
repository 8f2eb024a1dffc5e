/*
 * Holds plain state objects for the stage motors, Z stage, linear encoder and joystick controller,
 * plus a planner for montage tiles. Montager builds a numbered grid of stage coordinates with
 * CalculatePositions. That call must come before any position lookup, because the lookups index
 * its dictionary directly. The stepping methods then move a shared 1-based position counter
 * through that grid. Montager also measures the spacing between two recorded image positions along
 * a single axis.
 */
using System;
using System.Collections.Generic;
namespace MiteRex.Properties{
    public class DevProperties{
        public bool isConnected = false;
    }

    public class ControllerProperties{
        public bool isConnected = false;
        public ControllerReadType CurrentReadType = ControllerReadType.XY_Stage;
        public int[] JoystickValues = new int[2]; // Index 0 is X, Index 1 is Y

    }
    public class LinearEncoderProperties{
        public int CurrentPositionUM = 0;
        public bool isConnected = false;
        public bool MeasurementEnabled = false;
        public decimal PositionMM = 0;
    }
    public class Montager{
        public int position = 0;
        public int maxPosition = 0;
        public int XImages;
        public int YImages;
        /// <summary>
        /// Maps tile numbers 1 to X*Y, stored as decimal keys, to an {X, Y} coordinate pair.
        /// </summary>
        public Dictionary<decimal, decimal[]> dict= new Dictionary<decimal, decimal[]>();
        /// <summary>
        /// Numbers tiles column by column: for each X step k, every Y step j is added before k
        /// advances. Example: X=2, Y=3, space=5 and Home={0,0} give tile 1 at (0,0), tile 3 at
        /// (0,10), tile 4 at (5,0) and a maxPosition of 6. Home must hold at least two values.
        /// </summary>
        public void CalculatePositions(int X, int Y, decimal space, decimal[] Home){
            // Resetting to 0 makes the next PositionNext call return tile 1.
            position = 0;
            XImages=X;
            YImages=Y;
            decimal[] rVal = new decimal[2];
            dict=new Dictionary<decimal, decimal[]>();
            int index = 0;
            for(int k = 0; k < X; k++){
                for(int j = 0; j < Y; j++){
                    // A fresh array is needed for each tile; reusing rVal would make every
                    // dictionary entry share the last coordinates.
                    rVal = new decimal[2];
                    index++;
                    decimal Xposition = Home[0] + space * k;
                    decimal Yposition = Home[1] + space * j;
                    rVal[0] = Xposition;
                    rVal[1] = Yposition;
                    dict.Add(index, rVal);
                    maxPosition = index;
                }
            }
        }
        private decimal[] Image1Pos;
        private decimal[] Image2Pos;
        public void Image1PosAdd(decimal[] pos){
            Image1Pos = pos;
        }
        /// <summary>
        /// Image1PosAdd must be called first, because this method computes the distance right away
        /// from both stored positions.
        /// </summary>
        public decimal Image2PosAdd(decimal[] pos){
            Image2Pos = pos;
            return CalculateDistance();
        }
        /// <summary>
        /// Returns the sum of both axis differences, which equals the single-axis move, since a
        /// move along both axes throws. Example: (0,0) to (0,3) gives 3, equal positions give 0,
        /// and (0,0) to (1,3) throws.
        /// </summary>
        private decimal CalculateDistance(){
            decimal diffX = Math.Abs(Image1Pos[0] - Image2Pos[0]);
            decimal diffY = Math.Abs(Image1Pos[1] - Image2Pos[1]);
            decimal returndist = diffX + diffY;
            if(diffX != 0 && diffY != 0){
                throw(new Exception("Only one motor can move in calculating distance"));
            }
            return returndist;
        }
        public void SetPosition(int Position){
            position = Position;
        }
        /// <summary>
        /// Any Position above X*Y falls back to tile 1. Zero or negative values are not remapped,
        /// so they miss the dictionary and throw.
        /// </summary>
        public decimal[] GetPositionPoints(int Position){
            position = Position;
            decimal[] xy = new decimal[]{0,0};
            if(position < XImages * YImages + 1){
            }else{
                position = 1;
            }
            xy[0] = dict[position][0];
            xy[1] = dict[position][1];
            return xy;
        }
        /// <summary>
        /// Advances one tile and wraps from the last tile back to 1. Example with 6 tiles: position
        /// 6 goes to 1, and position 0, right after CalculatePositions, goes to 1.
        /// </summary>
        public decimal[] PositionNext(){
            decimal[] xy = new decimal[]{0,0};
            if(position < (XImages * YImages)){
                position = position+1;
            }else{
                position = 1;
            }
            xy[0] = dict[position][0];
            xy[1] = dict[position][1];
            return xy;
        }
        /// <summary>
        /// Stays on tile 1 instead of wrapping, unlike PositionNext; before any tile is chosen
        /// (position 0) it goes to tile 1.
        /// </summary>
        public decimal[] PositionPrevious(){
            decimal[] xy = new decimal[]{0,0};
            if(position <= 1){
                position = 1;
            }else{
                position = position-1;
            }
            xy[0] = dict[position][0];
            xy[1] = dict[position][1];
            return xy;
        }
    }
    public class ZStageProperties{
        public decimal ZStepSize;
        public readonly string ComPort;
        public decimal[] ExperimentPrepareMoveSize = new decimal[2];
        public int StepPosition = 0;
        public decimal RealPosition = 0;
        public bool isConnected = false;
        /// <summary>
        /// ComPort is readonly, so the port is fixed at construction and using a different port
        /// needs a new instance.
        /// </summary>
        public ZStageProperties(decimal stepsize, string COMPORT){
            ZStepSize = stepsize;
            ComPort = COMPORT;
        }
    }
    public class MotorProperties{
        public bool SequenceRunning = false; // Determins if we are using an array of positions to move to
        public decimal[] SequencePositions = new decimal[4];
        public decimal[] SequenceSpeeds = new decimal[4];
        public decimal SequenceAcceleration = 20;
        public decimal StepSize = 0; // This is the Stepsize the class uses when incrementing up/down
        public readonly int MotorType;
        public decimal[] MaxPositions = new decimal[]{10000,10000};
        public decimal OperationSpeed = 10;
        public decimal OperationAcceleration = 30;
        public decimal OperationTorque = 20;
        public bool Moving = false;
        public bool isConnected = false;
        public readonly string ComPort;
        public decimal[] Position = new decimal[2];
        public int MotorStatus = 0;
        /// <summary>
        /// MotorType and ComPort are readonly and can only be set here.
        /// </summary>
        public MotorProperties(int type, string COMPORT){
            MotorType = type;
            ComPort = COMPORT;
        }
    }
}
