// SeldeTia.Processing: the image operations DalriTix's ImageProcessor applies, in its order, to a
// preview or to each saved image. Every method works on the Emgu image it is given by reference.
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using System.Drawing;

namespace SeldeTia;

public static class Processing
{
    public enum CropImageType
    {
        None,
        DrawBorder,
        Crop
    }

    #region Weight and Segmentation
    /// <summary>
    /// Adds the image to itself. The weights are percentages of the image and Gamma a percentage of
    /// one grey level, so the defaults (100, 100, 100) give image + image + 1.
    /// </summary>
    public static void AddWeight(ref Image<Bgr, byte> img, double Weight1, double Weight2, double Gamma)
    {
        CvInvoke.AddWeighted(img, Weight1 / 100, img, Weight2 / 100, Gamma / 100, img);
    }

    /// <summary>
    /// Builds a mask from the image: boost gain, Gaussian blur, Sobel edges, threshold, dilation and
    /// contour fill, each only when its flag is set. ThreshLimits are 0-100 of full scale: the
    /// threshold and the value the selected pixels get. The image becomes the mask, or with
    /// SubtractImage the image less the mask; SetBackgroundWhite makes the black this leaves white.
    /// </summary>
    public static void ApplyThresholdSegment(ref Image<Bgr, byte> img, bool ApplyThreshold,
        ThresholdType thresholdType, double[] ThreshLimits, bool SubtractImage, bool SetBackgroundWhite, bool Dilate,
        int Iterations, bool Boost, decimal BoostValue, bool GaussianBlur, int KernelSize, bool Fill,
        bool SobelApply, ChainApproxMethod chainApproxMethod)
    {
        if (Boost)
            CvInvoke.AddWeighted(img, (double)BoostValue, img, 0, 0, img);

        var mask = img.Convert<Gray, byte>();
        if (GaussianBlur)
            CvInvoke.GaussianBlur(mask, mask, new Size(KernelSize, KernelSize), 0);

        if (SobelApply)
        {
            using (Mat dx = new(), dy = new())
            {
                CvInvoke.Sobel(mask, dx, DepthType.Cv16S, 1, 0);
                CvInvoke.Sobel(mask, dy, DepthType.Cv16S, 0, 1);
                CvInvoke.ConvertScaleAbs(dx, dx, 1, 0);
                CvInvoke.ConvertScaleAbs(dy, dy, 1, 0);
                CvInvoke.AddWeighted(dx, 1, dy, 1, 0, mask);
            }
        }

        if (ApplyThreshold)
            CvInvoke.Threshold(mask, mask, ThreshLimits[0] * 255 / 100, ThreshLimits[1] * 255 / 100, thresholdType);

        if (Dilate)
            mask = mask.Dilate(Iterations);

        if (Fill)
        {
            // As ToolsOpenCV.GetContours: outer contours drawn, then each one filled.
            using (VectorOfVectorOfPoint contours = new())
            using (Mat hierarchy = new())
            {
                CvInvoke.FindContours(mask, contours, hierarchy, RetrType.External, chainApproxMethod);
                CvInvoke.DrawContours(mask, contours, -1, new MCvScalar(255), 1, LineType.EightConnected);
                foreach (Point[] points in contours.ToArrayOfArray())
                    mask.FillConvexPoly(points, new Gray(255));
            }
        }

        if (SubtractImage)
        {
            // image - mask, saturating at 0
            CvInvoke.AddWeighted(img, 1, mask.Convert<Bgr, byte>(), -1, 0, img);
            if (SetBackgroundWhite)
                new Image<Bgr, byte>(img.Width, img.Height, new Bgr(255, 255, 255)).Copy(img, mask);
        }
        else
        {
            img = (SetBackgroundWhite ? ~mask : mask).Convert<Bgr, byte>();
        }
    }
    #endregion

    #region Brightness and Colour
    public static void ApplyGammaCorrect(ref Image<Bgr, byte> img, double GammaValue)
    {
        img._GammaCorrect(GammaValue);
    }

    /// <summary>
    /// Adds BrightnessValue grey levels to every channel; 0 leaves the image as it is.
    /// </summary>
    public static void Brightness(ref Image<Bgr, byte> img, double BrightnessValue)
    {
        CvInvoke.AddWeighted(img, 1, img, 0, BrightnessValue, img);
    }

    /// <summary>
    /// CLAHE takes one channel, so it runs on the lightness of the image in Lab.
    /// </summary>
    public static void ApplyClahe(ref Image<Bgr, byte> img, Size GridSize, double ClipLimit)
    {
        using (Mat lab = new(), lightness = new())
        {
            CvInvoke.CvtColor(img, lab, ColorConversion.Bgr2Lab);
            CvInvoke.ExtractChannel(lab, lightness, 0);
            CvInvoke.CLAHE(lightness, ClipLimit, GridSize, lightness);
            CvInvoke.InsertChannel(lightness, lab, 0);
            CvInvoke.CvtColor(lab, img, ColorConversion.Lab2Bgr);
        }
    }

    public static void Invert(ref Image<Bgr, byte> img)
    {
        CvInvoke.BitwiseNot(img, img);
    }

    public static void ApplyLUT(ref Image<Bgr, byte> img, ColorMapType mapType)
    {
        CvInvoke.ApplyColorMap(img, img, mapType);
    }
    #endregion

    #region Size and Sharpness
    /// <summary>
    /// Scales both sides by ResizePercentage as a fraction, so 1 keeps the size.
    /// </summary>
    public static void ApplyResize(ref Image<Bgr, byte> img, decimal ResizePercentage)
    {
        img = img.Resize((double)ResizePercentage, Inter.Linear);
    }

    /// <summary>
    /// Richardson-Lucy deconvolution with a fixed 5x5 Gaussian point spread function (sigma 1): each
    /// round multiplies the estimate by the blurred ratio of the image to the blurred estimate.
    /// </summary>
    public static void ApplyDeconvolve(ref Image<Bgr, byte> img, int Iterations)
    {
        var psfSize = new Size(5, 5);
        var observed = img.Convert<Bgr, float>();
        var estimate = img.Convert<Bgr, float>();
        var ratio = new Image<Bgr, float>(img.Width, img.Height);
        for (var i = 0; i < Iterations; i++)
        {
            CvInvoke.GaussianBlur(estimate, ratio, psfSize, 1);
            // A small offset keeps black areas from dividing by zero.
            CvInvoke.AddWeighted(ratio, 1, ratio, 0, 1e-3, ratio);
            CvInvoke.Divide(observed, ratio, ratio);
            CvInvoke.GaussianBlur(ratio, ratio, psfSize, 1);
            CvInvoke.Multiply(estimate, ratio, estimate);
        }

        img = estimate.Convert<Bgr, byte>();
    }

    /// <summary>
    /// The rectangle starts at (Horizontal, Vertical) in pixels and is kept inside the image. Crop
    /// cuts it out, DrawBorder draws it on the image, None leaves the image as it is.
    /// </summary>
    public static void CropImage(CropImageType CropType, decimal Width, decimal Height, decimal Horizontal,
        decimal Vertical, ref Image<Bgr, byte> img)
    {
        var rectangle = Rectangle.Intersect(new Rectangle((int)Horizontal, (int)Vertical, (int)Width, (int)Height),
            new Rectangle(Point.Empty, img.Size));
        switch (CropType)
        {
            case CropImageType.Crop:
                img.ROI = rectangle;
                img = img.Copy();
                break;

            case CropImageType.DrawBorder:
                CvInvoke.Rectangle(img, rectangle, new MCvScalar(0, 0, 255), 2);
                break;
        }
    }
    #endregion
}
