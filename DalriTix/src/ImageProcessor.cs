/*
 * Keeps a source image, a working copy and one shared settings object, and rebuilds the working
 * copy through a fixed chain of Emgu CV steps. Each public setter writes one settings group and
 * then calls Process, which starts a background run of ProcessImages on OriginalImage and raises
 * ImageProcessed when it finishes. SetNewPath, AppendImages and RemoveImage manage the Images path
 * list, and SetCurrentImage loads one entry into OriginalImage, raises ImageChanged and
 * reprocesses. ProcessStack runs the same chain over every listed path on a second worker and
 * saves numbered files. Both workers read the same settings and write ResolutionArray, Resolution
 * and ImageUndoPoints.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using MiteRex;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using DalriTix.Util;
using SeldeTia;

namespace DalriTix;

public delegate void ImageChange();

public delegate void Notify();

public class ImageProcessor
{
    #region Variables
    public string ImageFolderPath;
    private readonly ProcessingSettings processing = new();
    public ImageList ImageUndoPoints = new();

    /// <summary>
    /// Both images start as blank 300x300 images, so a run before any file is loaded works on a
    /// blank picture.
    /// </summary>
    public Image<Bgr, byte> OriginalImage = new(300, 300);
    public Image<Bgr, byte> CurrentImage = new(300, 300);
    public string CurrentImageName = "";
    /// <summary>
    /// Holds "0x0" until the first run, after which ProcessImages writes it as "W x H" with spaces.
    /// </summary>
    public string Resolution = "0x0";
    /// <summary>
    /// Width and height before cropping, written on every run; Crop uses it to turn percentages
    /// into pixels, and it is {0, 0} until the first run.
    /// </summary>
    public int[] ResolutionArray = new int[2];
    public List<string> Images = new();
    private readonly BackgroundWorker ImageProcessorWorker = new();
    public BackgroundWorker ImageProcessorSaveWorker = new();

    #endregion

    public ImageProcessor()
    {
        ImageProcessorWorker.RunWorkerCompleted += ImageProcessorWorker_RunWorkerCompleted;
        ImageProcessorWorker.DoWork += ImageProcessorWorker_DoWork;
        ImageProcessorSaveWorker.DoWork += ImageProcessorSaveWorker_DoWork;
        // Without this flag, ReportProgress in the save loop throws InvalidOperationException.
        ImageProcessorSaveWorker.WorkerReportsProgress = true;
    }

    private void ImageProcessorSaveWorker_DoWork(object? sender, DoWorkEventArgs e)
    {
        int counter = 0;
        // Progress is reported after each save, so with 3 images the values are 0, 33 and 66 and
        // 100 is never sent; an empty list skips the loop, so the division never sees zero.
        int count = Images.Count();
        // Null when the argument is not a SavingInformation; ProcessStack passes one.
        var SavingVars = e.Argument as DalriTix.Util.SavingInformation;
        foreach (var image in Images)
        {
            Image<Bgr, byte> img;
            using (Image<Bgr, byte> loaded = new(image))
                img = ProcessImages(processing, loaded);
            img.Save(SeldeTia.Util.DirectoryTools.ImageSavePathCreator(SavingVars.SaveFolder,
                SavingVars.SaveImgPrefix, counter, SavingVars.SaveImgType, true));
            ImageProcessorSaveWorker.ReportProgress(counter * 100 / count);
            // The image loaded from disk is disposed above, the processed copy here.
            img.Dispose();
            counter++;
            GC.Collect();
        }
    }

    /// <summary>
    /// BackgroundWorker raises this on the context that started the run, so ImageProcessed handlers
    /// usually run on the caller's thread, not the worker's.
    /// </summary>
    private void ImageProcessorWorker_RunWorkerCompleted(object? sender, RunWorkerCompletedEventArgs e)
    {
        ProcessCompleted();
    }

    public event Notify ImageProcessed;
    public event ImageChange ImageChanged;

    protected virtual void ImageChangedEvent()
    {
        ImageChanged?.Invoke();
    }


    protected virtual void ProcessCompleted()
    {
        ImageProcessed?.Invoke();
    }

    public int SetNewPath(string FilePath, ref string Error, bool EnemurateDirectory = false)
    {
        var flag = 0;
        // The non-short-circuit | evaluates both sides; the check with false never creates the
        // folder. The count recurses into subfolders and matches .jpg, .bmp, .tif, .jpeg and .tiff
        // case-sensitively but not .png, so a folder holding only .png files is refused unless
        // EnemurateDirectory is set.
        if ((DirectoryTools.CheckIfFolderExists(FilePath, false) && DirectoryTools.GetNumberofFiles(FilePath) != 0) |
            EnemurateDirectory)
        {
            ImageFolderPath = FilePath;
            // Replaces the list rather than adding to it; with EnemurateDirectory set this runs
            // even for a missing folder, and GetImageFiles then gives an empty list.
            Images = DirectoryTools.GetImageFiles(FilePath, EnemurateDirectory);
            foreach (var image in Images) Console.WriteLine(image);
        }
        else
        {
            Error = "Folder does not contain any images";
            flag = 1;
        }

        // 0 means success and 1 means failure with Error set.
        return flag;
    }

    /// <summary>
    /// Extension matching ignores case, so ".JPG" or ".PNG" files are taken too. Duplicates are
    /// not filtered. ImageFolderPath ends up as the folder of the last existing file in the array.
    /// </summary>
    public void AppendImages(string[] ImageArray)
    {
        foreach (var imagePath in ImageArray)
        {
            if (File.Exists(imagePath))
            {
                var file = new FileInfo(imagePath);
                ImageFolderPath = file.DirectoryName;
                Console.WriteLine(file.Extension);
                var extension = file.Extension.ToLowerInvariant();
                if (extension == ".jpeg" || extension == ".jpg" || extension == ".tiff" ||
                    extension == ".tif" || extension == ".bmp" || extension == ".png")
                {
                    try
                    {
                        Images.Add(imagePath);
                        Console.WriteLine("Image loaded " + imagePath);
                    }
                    catch
                    {
                        continue;
                    }
                }
            }
        }
    }

    private Image<Bgr, byte> ProcessImages(ProcessingSettings settings, Image<Bgr, byte> InputImage)
    {
        // Every step below works on this clone through ref, so the caller's input image is left as
        // it was.
        var procImage = InputImage.Clone();

        if (settings.AddWeight.Apply)
            Processing.AddWeight(ref procImage, settings.AddWeight.Weight1, settings.AddWeight.Weight2,
                settings.AddWeight.Gamma);
        // The threshold step also receives the Boost group, so Boost settings act only while
        // thresholding is applied.
        if (settings.ThreshsoldSegment.Apply)
            Processing.ApplyThresholdSegment(ref procImage, settings.ThreshsoldSegment.ApplyThreshold,
                settings.ThreshsoldSegment.thresholdType, settings.ThreshsoldSegment.ThreshLimits,
                settings.ThreshsoldSegment.SubtractImage, settings.ThreshsoldSegment.SetBackgroundWhite,
                settings.ThreshsoldSegment.Dilate, settings.ThreshsoldSegment.Iterations,
                settings.Boost.Apply, settings.Boost.Value,
                settings.ThreshsoldSegment.GaussianBlur, settings.ThreshsoldSegment.KernelSize,
                settings.ThreshsoldSegment.Fill, settings.ThreshsoldSegment.SobelApply,
                ChainApproxMethod.ChainApproxSimple);
        if (settings.Brightness.GammaApply)
        {
            Processing.ApplyGammaCorrect(ref procImage, settings.Brightness.GammaValue);
            // Stores a reference to the working image as it is right after gamma correction, not a
            // copy.
            ImageUndoPoints.BrightnessImage = procImage;
        }

        // Brightness.Apply defaults to true, so this step runs on every pass unless a caller turns
        // it off.
        if (settings.Brightness.Apply)
            Processing.Brightness(ref procImage, settings.Brightness.BrightnessValue);

        if (settings.CLAHE.Apply)
            Processing.ApplyClahe(ref procImage, settings.CLAHE.GridSize, settings.CLAHE.ClipLimit);

        if (settings.Colour.Invert) Processing.Invert(ref procImage);

        if (settings.Colour.UseColourMap) Processing.ApplyLUT(ref procImage, settings.Colour.mapType);

        if (settings.Resize.Apply) Processing.ApplyResize(ref procImage, settings.Resize.ResizePercentage);
        if (settings.Deconvolve.Apply) Processing.ApplyDeconvolve(ref procImage, settings.Deconvolve.Iterations);
        // Captured after resize and deconvolve but before cropping, so crop percentages refer to
        // the resized, uncropped size.
        ResolutionArray = new[] { procImage.Width, procImage.Height };
        if (settings.Crop.Apply)
            Processing.CropImage(settings.Crop.CropType, settings.Crop.Width, settings.Crop.Height,
                settings.Crop.Horizontal, settings.Crop.Vertical, ref procImage);
        // Written after cropping, so it shows the final output size.
        Resolution = procImage.Width + " x " + procImage.Height;
        return procImage;
    }

    /// <summary>
    /// Exceptions are only logged. RunWorkerCompleted still fires and CurrentImage keeps its
    /// previous value; otherwise the previous image is disposed once replaced.
    /// </summary>
    private void ImageProcessorWorker_DoWork(object? sender, DoWorkEventArgs e)
    {
        try
        {
            var previous = CurrentImage;
            CurrentImage = ProcessImages(processing, OriginalImage);
            previous.Dispose();
            GC.Collect();
        }
        catch (Exception Er)
        {
            Console.WriteLine(Er.ToString());
        }
    }

    /// <summary>
    /// Within ImageProcessor only BrightnessImage is assigned, in ProcessImages when gamma
    /// correction runs.
    /// </summary>
    public class ImageList
    {
        public Image<Bgr, byte> OriginalImage = new(0, 0);
        public Image<Bgr, byte> BrightnessImage = new(0, 0);
        public Image<Bgr, byte> CLAHEImage = new(0, 0);
        public Image<Bgr, byte> ThresholdImage = new(0, 0);
        public Image<Bgr, byte> CropResizeImage = new(0, 0);
        public Image<Bgr, byte> ColourImage = new(0, 0);

        public Image<Bgr, byte> CurrentImage = new(30, 30);
    }
#region Processing Settings Class
    /// <summary>
    /// One instance is shared by the preview worker and the save worker, and neither copies it, so
    /// a setter called during a run can change settings partway through that run.
    /// </summary>
    public class ProcessingSettings
    {
        public enum ProcessingTypes
        {
            Brightness,
            CLAHE,
            Colour,
            Threshold,
            CropResize,
            All
        }

        public ProcessingTypes currentProcess = ProcessingTypes.Brightness;

        public BoostClass Boost = new();
        public BrightnesClass Brightness = new();
        public CLAHEClass CLAHE = new();
        public ColourClass Colour = new();
        public ResizeClass Resize = new();
        public CropClass Crop = new();
        public ThreshsoldSegmentClass ThreshsoldSegment = new();
        public AddWeightClass AddWeight = new();
        public DeconvolveClass Deconvolve = new();

        public class BrightnesClass
        {
            /// <summary>
            /// Brightness is the only group enabled by default; the rest start with Apply false.
            /// </summary>
            public double GammaValue = 0;
            public double BrightnessValue = 0;
            public bool Apply = true;
            public bool GammaApply = false;
        }

        public class CLAHEClass
        {
            public System.Drawing.Size GridSize = new(3, 3);
            public double ClipLimit = 40;
            public bool Apply = false;

        }

        public class ColourClass
        {
            public bool Invert = false;
            public bool UseColourMap = false;
            public ColorMapType mapType = ColorMapType.Autumn;
        }

        public class ResizeClass
        {
            public decimal ResizePercentage = 1;
            public bool Apply = false;
        }

        public class CropClass
        {
            public Processing.CropImageType CropType = Processing.CropImageType.DrawBorder;
            public decimal Width = 0;
            public decimal Height = 0;
            public decimal Vertical = 0;
            public decimal Horizontal = 0;
            public bool Apply = false;
        }

        public class ThreshsoldSegmentClass
        {
            public ThresholdType thresholdType = ThresholdType.BinaryInv;
            /// <summary>
            /// Lower and upper limit, in that order, passed on to the threshold step.
            /// </summary>
            public double[] ThreshLimits = { 0, 100 };
            public bool SubtractImage = false;
            public bool SetBackgroundWhite = false;
            public bool Dilate = false;
            public int Iterations = 1;
            public bool GaussianBlur = false;
            /// <summary>
            /// Holds a pixel size such as 7, 15 or 45 once ThresholdSegment has set it, not a UI
            /// index.
            /// </summary>
            public int KernelSize = 1;
            public bool Fill = false;
            public bool Apply = false;
            public bool SobelApply = false;
            public bool ApplyThreshold = false;
        }
        public class BoostClass
        {
            public bool Apply = false;
            public decimal Value = 0;
        }

        public class AddWeightClass
        {
            public double Gamma = 100;
            public double Weight1 = 100;
            public double Weight2 = 100;
            public bool Apply = false;
        }
        public class DeconvolveClass
        {
            public bool Apply = false;
            public int Iterations = 1;
        }
    }    
#endregion

    #region Functions/Actions
    public void Brightness(bool GammaApply, double GammaValue, bool BrightnessApply, double BrightnessValue)
    {
        // Every setter below writes into the shared settings and then calls Process; if a run is
        // already going, no new run starts, so the new values wait for the next Process call.
        processing.Brightness.Apply = BrightnessApply;
        processing.Brightness.GammaApply = GammaApply;
        processing.Brightness.GammaValue = GammaValue;
        processing.Brightness.BrightnessValue = BrightnessValue;

        Process();
    }

    public void Clahe(bool Apply, int size, double ClipLimit)
    {
        processing.CLAHE.Apply = Apply;
        // The single size gives a square grid, for example 8 gives 8x8 tiles; GetClaheGridSize
        // turns a UI index into such a size.
        processing.CLAHE.GridSize = new System.Drawing.Size(size, size);
        processing.CLAHE.ClipLimit = ClipLimit;
        Process();
    }

    public ColorMapType GetColourMap(Util.ColourMaps colourMaps)
    {
        // ColourMaps has None at 0, so subtracting 1 lines the rest up with ColorMapType: Autumn
        // (1) becomes 0 and Hot (12) becomes 11.
        return (ColorMapType)((int)colourMaps - 1);
    }
    

    public void Colour(bool Invert, Util.ColourMaps colourMaps)
    {
        processing.Colour.Invert = Invert;
        if (colourMaps != Util.ColourMaps.None)
        {
            processing.Colour.UseColourMap = true;
            processing.Colour.mapType = GetColourMap(colourMaps);
        }

        else
        {
            processing.Colour.UseColourMap = false;
            // None maps to -1, which is not a defined ColorMapType; ProcessImages ignores mapType
            // while UseColourMap is false.
            processing.Colour.mapType = GetColourMap(colourMaps); 
        }

        Process();
    }

    public void Resize(decimal Percentage, bool Apply)
    {
        processing.Resize.Apply = Apply;
        processing.Resize.ResizePercentage = Percentage;
        Process();
    }

    /// <summary>
    /// Apply false gives None whatever RectangleDraw is; otherwise true means DrawBorder and false
    /// means Crop.
    /// </summary>
    public Processing.CropImageType GetCropType(bool RectangleDraw, bool Apply)
    {
        var imageType = Processing.CropImageType.None;
        if (Apply)
        {
            if (RectangleDraw)
                imageType = Processing.CropImageType.DrawBorder;
            else
                imageType = Processing.CropImageType.Crop;
        }

        return imageType;
    }

    public int GetKernelSizes(int Index)
    {
        var kernel = 7;
        // Index 0 gives 7, 1 gives 15, 2 gives 45, and any other index falls back to 7.
        switch (Index)
        {
            case 0:
                kernel = 7;
                break;

            case 1:
                kernel = 15;
                break;

            case 2:
                kernel = 45;
                break;
        }

        return kernel;
    }

    /// <summary>
    /// Writes the AddWeight group, which ProcessImages runs first in the chain.
    /// </summary>
    public void SmartThresh(bool Apply, double Weight1, double Weight2, double Gamma)
    {
        processing.AddWeight.Apply = Apply;
        processing.AddWeight.Gamma = Gamma;
        processing.AddWeight.Weight1 = Weight1;
        processing.AddWeight.Weight2 = Weight2;

        Process();
    }

    public void ThresholdSegment(ThresholdType thresholdType, double[] ThreshLimits, bool SubtractImage,
        bool setBackgroundWhite, bool Dilate, int Iterations, bool GaussianApply, int KernelSize, bool Fill, bool Apply,
        bool Boost, decimal BoostValue)
    {
        processing.ThreshsoldSegment.thresholdType = thresholdType;
        processing.ThreshsoldSegment.Iterations = Iterations;
        processing.ThreshsoldSegment.Dilate = Dilate;
        processing.ThreshsoldSegment.Fill = Fill;
        processing.ThreshsoldSegment.GaussianBlur = GaussianApply;
        // KernelSize arrives as a UI index and is stored as a pixel size, so 1 becomes 15.
        processing.ThreshsoldSegment.KernelSize = GetKernelSizes(KernelSize);
        processing.ThreshsoldSegment.SetBackgroundWhite = setBackgroundWhite;
        processing.ThreshsoldSegment.SubtractImage = SubtractImage;
        // The array is stored by reference, so later changes to the caller's array also change the
        // settings.
        processing.ThreshsoldSegment.ThreshLimits = ThreshLimits;
        processing.ThreshsoldSegment.Apply = Apply;
        processing.Boost.Apply = Boost;
        processing.Boost.Value = BoostValue;
        // Set to true on every call, whatever Apply is.
        processing.ThreshsoldSegment.ApplyThreshold = true;
        Process();
    }

    public void Boost(bool Apply, decimal BoostPower)
    {
        processing.Boost.Apply = Apply;
        processing.Boost.Value = BoostPower;
        Process();
    }

    public void Crop(decimal Width, decimal Height, decimal Vertical, decimal Horizontal,
        Processing.CropImageType cropImageType, bool Apply)
    {
        try
        {
            processing.Crop.Apply = Apply;
            // Converts percentages into pixels using the pre-crop size from the last run: with
            // ResolutionArray {2000, 1000}, Width 25 gives 500 and Height 10 gives 100.
            processing.Crop.Height = Height / 100 * ResolutionArray[1];
            processing.Crop.Width = Width / 100 * ResolutionArray[0];
            processing.Crop.Vertical = Vertical / 100 * ResolutionArray[1];
            processing.Crop.Horizontal = Horizontal / 100 * ResolutionArray[0];
            processing.Crop.CropType = cropImageType;

            Process();
        }
        catch
        {
        }
    }

    public void Deconvolve(bool Apply, int Iterations)
    {
        try
        {
            processing.Deconvolve.Apply = Apply;
            processing.Deconvolve.Iterations = Iterations;

            Process();
        }
        catch
        {
        }
    }

    public int GetClaheGridSize (int Index)
    {
        var claheSize = 1;
        // Index 0 to 4 give 2, 4, 8, 16 and 40, and any other index gives 1.
        switch (Index)
        {
            case 0:
                claheSize = 2;
                break;

            case 1:
                claheSize = 4;
                break;

            case 2:
                claheSize = 8;
                break;

            case 3:
                claheSize = 16;
                break;

            case 4:
                claheSize = 40;
                break;
        }

        return claheSize;
    }

    public int RemoveImage(ref string Error, int index = 0, string ImagePath = null)
    {
        var flag = 0;
        // Removal needs more than one entry, so this method never empties the list.
        if (Images.Count() > 1)
        {
            if (ImagePath == null)
                Images.Remove(Images[index]);
            else
                Images.Remove($"{ImageFolderPath}\\{ImagePath}");
        }
        else
        {
            flag = 1;
            Error = "File list less than 1";
        }

        return flag;
    }

    public int SetCurrentImage(string ImagePath, ref string Error, bool IgnorePath = false)
    {
        var flag = 0;
        var path = "";
        if (!IgnorePath)
            path = ImageFolderPath + "\\" + ImagePath;
        else
            path = ImagePath;

        // The path must exist and also match an Images entry exactly, so a joined path built
        // differently from the stored one is refused.
        if (File.Exists(path) && Images.Contains(path))
        {
            try
            {
                if (!IgnorePath)
                {
                    Console.WriteLine("Selected Image Change:" + ImageFolderPath + "\\" + ImagePath);
                    OriginalImage = new Image<Bgr, byte>(ImageFolderPath + "\\" + ImagePath);
                    CurrentImageName = ImagePath;
                }
                else
                {
                    Console.WriteLine("Selected Image Change:" + ImagePath);
                    OriginalImage = new Image<Bgr, byte>(ImagePath);
                    var file = new FileInfo(ImagePath);
                    CurrentImageName = file.Name;
                }

                // Raised before processing, so handlers see the new OriginalImage and
                // CurrentImageName while CurrentImage still holds the previous result.
                ImageChangedEvent();
                Process();
            }
            catch
            {
                Error = "Error opening image";
                flag = 1;
            }
        }
        else
        {
            Error = "Error opening image";
            flag = 1;
        }

        return flag;
    }

    public void Process()
    {
        // This check keeps RunWorkerAsync from throwing while a run is in progress, at the cost of
        // skipping the request.
        if (!ImageProcessorWorker.IsBusy)
            ImageProcessorWorker.RunWorkerAsync();
    }

    public void ProcessStack(DalriTix.Util.SavingInformation savingInformation)
    {
        // Saving starts only when this check returns true; otherwise the method does nothing.
        if (SeldeTia.Util.DirectoryTools.CheckIfFolderExists(savingInformation.SaveFolder, true))
        {
            ImageProcessorSaveWorker.RunWorkerAsync(savingInformation);
            return;
        }
    }
#endregion
}
