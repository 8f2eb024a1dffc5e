/*
 * Plain settings holders with default values: image-saving options, focus position limits, and
 * experiment settings grouped into nested Z, X, Light and SaveData classes. None of these classes
 * has any behaviour of its own.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using Newtonsoft.Json;

namespace MiteRex.Properties
{
    #region Saving and loading Properties
    public class ImageSavingInformation
    {
        public string FolderPath;
        public string ImagePrefix;
        public string ContatinerFolderName;
        public bool MultiImageFolders = false;
        public ImgType ImgType = ImgType.jpg;
    }

    #endregion


    #region Focus Realted variables
    public class FocusProperties
    {
        public bool isConnected = false;
        public int CurrentPosition = 0;
        /// <summary>
        /// The default focus range runs from -1000 to 1000 around a start of 0.
        /// </summary>
        public int MaxPosition = 1000;
        public int MinPosition = -1000;
    }

    #endregion

  

    #region Experiment / XStage properties


    public class ExperimentProperties
    {
        /// <summary>
        /// List of positions for x axis 
        /// list of speeds for Xaxis
        /// Check box isle
        /// </summary>
        public Z ZProperties = new Z();
        public X XProperties = new X();
        public Light LightProperies = new Light();
        public SaveData SaveDataProperties = new SaveData();
        public class Z
        {
            public decimal StepSize = 0.3M;
        }
        public class X
        {
            /// <summary>
            /// Both arrays hold four entries by default; positions start at zero and every speed
            /// starts at 5000.
            /// </summary>
            public int[] Positions = new int[4];
            public int[] Speed = new int[4] { 5000, 5000, 5000, 5000 };
            public int Acceleration = 2000;
        }

        public class Light
        {
            public bool LedOne = false;
            public bool LedTwo = true;
        }

        public class SaveData
        {
            /// <summary>
            /// A fixed default path, with the experiment name and image prefix below it.
            /// </summary>
            public string Path = @"C:\Desktop";
            public string Experiment = "Experiment 001";
            public string ImgPrefix = "Exp_";
            public ImgType imgType = ImgType.bmp;
        }
    }

    #endregion
}
