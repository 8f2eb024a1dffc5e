using System.Collections.Generic;
using Kitware.VTK;

namespace SeldeTia.Properties
{
    #region Colour settings
    /// <summary>
    /// Background and axes colours of the volume view.
    /// </summary>
    public enum BackgroundColour
    {
        Black,
        White,
        Green,
        Red,
        Purple,
        Grey
    }

    /// <summary>
    /// Colour ramps GetColor builds. Custom takes its colour from ColourValues.
    /// </summary>
    public enum VolumeColourPresets
    {
        Grey,
        Red,
        Green,
        Blue,
        Custom
    }

    /// <summary>
    /// What GetColor reads besides the preset: the amplitude range of the ramp and the colour
    /// (0 to 1 per channel) that the Custom preset runs to.
    /// </summary>
    public class ColourValues
    {
        public double Minimum = 0;
        public double Maximum = 255;
        public double Red = 1;
        public double Green = 1;
        public double Blue = 1;
    }
    #endregion

    public static class VolumeRendering
    {
        /// <summary>
        /// Settings of one volume: spacing in microns, source and temp folders, slice skip and the
        /// image size the renderer reads back.
        /// </summary>
        public class RenderingInformation
        {
            public double X = 1;
            public double Y = 1;
            public double Z = 1;
            public string FilePath = "";
            public string TempSaveFolder = "";
            public bool UseTempFolder = false;
            public bool AutoProcessImages = false;
            // Every ImageSkip-th slice is read, so 1 reads them all.
            public int ImageSkip = 1;
            public int ImageWidth = 0;
            public int ImageHeight = 0;
            // Cap on the GPU memory the volume mapper may use, in bytes (128 MB).
            public long MemoryAllocation = 128L * 1024 * 1024;
            public MiteRex.Properties.ImgType imgType = MiteRex.Properties.ImgType.jpg;
            public double scale = 1;
        }

        #region Colour functions
        /// <summary>
        /// A ramp from black at ColourValues.Minimum to the preset's colour at ColourValues.Maximum.
        /// </summary>
        public static vtkColorTransferFunction GetColor(VolumeColourPresets Preset, ColourValues Values)
        {
            double[] _Colour;
            switch (Preset)
            {
                case VolumeColourPresets.Red:
                    _Colour = new double[] { 1, 0, 0 };
                    break;
                case VolumeColourPresets.Green:
                    _Colour = new double[] { 0, 1, 0 };
                    break;
                case VolumeColourPresets.Blue:
                    _Colour = new double[] { 0, 0, 1 };
                    break;
                case VolumeColourPresets.Custom:
                    _Colour = new double[] { Values.Red, Values.Green, Values.Blue };
                    break;
                default:
                    _Colour = new double[] { 1, 1, 1 };
                    break;
            }

            vtkColorTransferFunction colour = vtkColorTransferFunction.New();
            colour.AddRGBPoint(Values.Minimum, 0, 0, 0);
            colour.AddRGBPoint(Values.Maximum, _Colour[0], _Colour[1], _Colour[2]);
            return colour;
        }

        /// <summary>
        /// One RGB point per amplitude: Amp[i] gets (Red[i], Green[i], Blue[i]).
        /// </summary>
        public static vtkColorTransferFunction GetColourFromData(List<double> Red, List<double> Green, List<double> Blue, List<double> Amp)
        {
            vtkColorTransferFunction colour = vtkColorTransferFunction.New();
            for (int i = 0; i < Amp.Count; i++)
            {
                colour.AddRGBPoint(Amp[i], Red[i], Green[i], Blue[i]);
            }
            return colour;
        }
        #endregion
    }
}
