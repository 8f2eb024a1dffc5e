// Stands in for Emgu CV's CvInvoke: only the calls the parts make, each handed on to OpenCvSharp's Cv2.
using System;
using System.Drawing;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Emgu.Util;
using Cv = OpenCvSharp;

namespace Emgu.CV
{
    public static class CvInvoke
    {
        /// <summary>Kept as set; OpenCvSharp's Mat work runs on the CPU either way.</summary>
        public static bool UseOpenCL { get; set; }

        #region Files and display

        public static Mat Imread(string filename, ImreadModes loadType)
        {
            // Backslashes become slashes before loading on Linux, unlike Emgu CV, which hands the
            // file name to OpenCV unchanged, so there a backslash stays part of the name.
            return new Mat(Cv.Cv2.ImRead(CvArrays.FilePath(filename), (Cv.ImreadModes)loadType));
        }

        public static bool Imwrite(string filename, IInputArray image)
        {
            using (Cv.Mat m = CvArrays.In(image))
            {
                // The same backslash-to-slash rewrite applies when saving, which Emgu CV does not
                // do.
                return Cv.Cv2.ImWrite(CvArrays.FilePath(filename), m);
            }
        }

        public static void Imshow(string name, IInputArray image)
        {
            using (Cv.Mat m = CvArrays.In(image))
            {
                Cv.Cv2.ImShow(name, m);
            }
        }

        #endregion

        #region Pixel operations

        public static void CLAHE(IInputArray src, double clipLimit, Size tileGridSize, IOutputArray dst)
        {
            using (Cv.Mat s = CvArrays.In(src))
            using (Cv.Mat d = new Cv.Mat())
            using (Cv.CLAHE clahe = Cv.Cv2.CreateCLAHE(clipLimit, new Cv.Size(tileGridSize.Width, tileGridSize.Height)))
            {
                clahe.Apply(s, d);
                CvArrays.Out(dst, d);
            }
        }

        public static void AddWeighted(IInputArray src1, double alpha, IInputArray src2, double beta, double gamma, IOutputArray dst)
        {
            using (Cv.Mat s1 = CvArrays.In(src1))
            using (Cv.Mat s2 = CvArrays.In(src2))
            using (Cv.Mat d = new Cv.Mat())
            {
                Cv.Cv2.AddWeighted(s1, alpha, s2, beta, gamma, d);
                CvArrays.Out(dst, d);
            }
        }

        public static void BitwiseNot(IInputArray src, IOutputArray dst)
        {
            using (Cv.Mat s = CvArrays.In(src))
            using (Cv.Mat d = new Cv.Mat())
            {
                Cv.Cv2.BitwiseNot(s, d);
                CvArrays.Out(dst, d);
            }
        }

        public static void Resize(IInputArray src, IOutputArray dst, Size dsize)
        {
            using (Cv.Mat s = CvArrays.In(src))
            using (Cv.Mat d = new Cv.Mat())
            {
                Cv.Cv2.Resize(s, d, new Cv.Size(dsize.Width, dsize.Height));
                CvArrays.Out(dst, d);
            }
        }

        /// <summary>dst = src1 * weights1 + src2 * weights2, the weights being per pixel.</summary>
        public static void BlendLinear(IInputArray src1, IInputArray src2, IInputArray weights1, IInputArray weights2, IOutputArray dst)
        {
            using (Cv.Mat s1 = CvArrays.In(src1))
            using (Cv.Mat s2 = CvArrays.In(src2))
            using (Cv.Mat w1 = CvArrays.In(weights1))
            using (Cv.Mat w2 = CvArrays.In(weights2))
            using (Cv.Mat d = new Cv.Mat())
            {
                Cv.Cv2.BlendLinear(s1, s2, w1, w2, d);
                CvArrays.Out(dst, d);
            }
        }

        /// <summary>
        /// Copies src into dst where mask is not 0; the pointers are images' IntPtr conversions, and dst's ROI is kept.
        /// </summary>
        public static void cvCopy(IntPtr src, IntPtr dst, IntPtr mask)
        {
            ICvArray source = (ICvArray)UnmanagedObject.FromPtr(src);
            ICvArray destination = (ICvArray)UnmanagedObject.FromPtr(dst);
            ICvArray maskArray = (ICvArray)UnmanagedObject.FromPtr(mask);
            using (Cv.Mat s = source.GetMat())
            using (Cv.Mat d = destination.GetMat())
            using (Cv.Mat m = maskArray == null ? null : maskArray.GetMat())
            {
                if (s.Size() != d.Size() || (m != null && m.Size() != s.Size()))
                {
                    throw new ArgumentException("cvCopy: the sizes of source, destination and mask differ");
                }
                if (m == null)
                {
                    s.CopyTo(d);
                }
                else
                {
                    s.CopyTo(d, m);
                }
            }
        }

        #endregion

        #region Filters, colour and drawing

        public static void GaussianBlur(IInputArray src, IOutputArray dst, Size ksize, double sigmaX)
        {
            using (Cv.Mat s = CvArrays.In(src))
            using (Cv.Mat d = new Cv.Mat())
            {
                Cv.Cv2.GaussianBlur(s, d, new Cv.Size(ksize.Width, ksize.Height), sigmaX);
                CvArrays.Out(dst, d);
            }
        }

        public static void Sobel(IInputArray src, IOutputArray dst, DepthType ddepth, int xorder, int yorder)
        {
            using (Cv.Mat s = CvArrays.In(src))
            using (Cv.Mat d = new Cv.Mat())
            {
                Cv.Cv2.Sobel(s, d, Cv.MatType.MakeType((int)ddepth, s.Channels()), xorder, yorder);
                CvArrays.Out(dst, d);
            }
        }

        /// <summary>dst = |src * scale + shift|, saturated to 8 bits.</summary>
        public static void ConvertScaleAbs(IInputArray src, IOutputArray dst, double scale, double shift)
        {
            using (Cv.Mat s = CvArrays.In(src))
            using (Cv.Mat d = new Cv.Mat())
            {
                Cv.Cv2.ConvertScaleAbs(s, d, scale, shift);
                CvArrays.Out(dst, d);
            }
        }

        public static double Threshold(IInputArray src, IOutputArray dst, double threshold, double maxValue, ThresholdType thresholdType)
        {
            using (Cv.Mat s = CvArrays.In(src))
            using (Cv.Mat d = new Cv.Mat())
            {
                double result = Cv.Cv2.Threshold(s, d, threshold, maxValue, (Cv.ThresholdTypes)thresholdType);
                CvArrays.Out(dst, d);
                return result;
            }
        }

        /// <summary>Element-wise src1 / src2.</summary>
        public static void Divide(IInputArray src1, IInputArray src2, IOutputArray dst)
        {
            using (Cv.Mat s1 = CvArrays.In(src1))
            using (Cv.Mat s2 = CvArrays.In(src2))
            using (Cv.Mat d = new Cv.Mat())
            {
                Cv.Cv2.Divide(s1, s2, d);
                CvArrays.Out(dst, d);
            }
        }

        public static void Multiply(IInputArray src1, IInputArray src2, IOutputArray dst)
        {
            using (Cv.Mat s1 = CvArrays.In(src1))
            using (Cv.Mat s2 = CvArrays.In(src2))
            using (Cv.Mat d = new Cv.Mat())
            {
                Cv.Cv2.Multiply(s1, s2, d);
                CvArrays.Out(dst, d);
            }
        }

        public static void CvtColor(IInputArray src, IOutputArray dst, ColorConversion code)
        {
            using (Cv.Mat s = CvArrays.In(src))
            using (Cv.Mat d = new Cv.Mat())
            {
                Cv.Cv2.CvtColor(s, d, (Cv.ColorConversionCodes)code);
                CvArrays.Out(dst, d);
            }
        }

        public static void ExtractChannel(IInputArray src, IOutputArray dst, int coi)
        {
            using (Cv.Mat s = CvArrays.In(src))
            using (Cv.Mat d = new Cv.Mat())
            {
                Cv.Cv2.ExtractChannel(s, d, coi);
                CvArrays.Out(dst, d);
            }
        }

        /// <summary>Writes the single-channel src into channel coi of dst, in place.</summary>
        public static void InsertChannel(IInputArray src, IInputOutputArray dst, int coi)
        {
            using (Cv.Mat s = CvArrays.In(src))
            using (Cv.Mat d = CvArrays.In(dst))
            {
                Cv.Cv2.InsertChannel(s, d, coi);
            }
        }

        public static void ApplyColorMap(IInputArray src, IOutputArray dst, ColorMapType colorMapType)
        {
            using (Cv.Mat s = CvArrays.In(src))
            using (Cv.Mat d = new Cv.Mat())
            {
                Cv.Cv2.ApplyColorMap(s, d, (Cv.ColormapTypes)colorMapType);
                CvArrays.Out(dst, d);
            }
        }

        /// <summary>Draws the rectangle's outline in place (a negative thickness fills it).</summary>
        public static void Rectangle(IInputOutputArray img, Rectangle rect, MCvScalar color, int thickness = 1)
        {
            using (Cv.Mat d = CvArrays.In(img))
            {
                Cv.Cv2.Rectangle(d, new Cv.Rect(rect.X, rect.Y, rect.Width, rect.Height), CvArrays.Scalar(color), thickness);
            }
        }

        #endregion

        #region Contours

        public static void FindContours(IInputOutputArray image, IOutputArray contours, IOutputArray hierarchy, RetrType mode,
            ChainApproxMethod method)
        {
            using (Cv.Mat s = CvArrays.In(image))
            {
                Cv.Point[][] found;
                Cv.HierarchyIndex[] links;
                // Unlike Emgu CV, which hands any contours output array on to OpenCV, this stub
                // stores results only into a VectorOfVectorOfPoint; any other contours argument
                // throws InvalidCastException after the search has run.
                Cv.Cv2.FindContours(s, out found, out links, (Cv.RetrievalModes)mode, (Cv.ContourApproximationModes)method);
                ((VectorOfVectorOfPoint)contours).Contours = Array.ConvertAll(found, c => Array.ConvertAll(c, p => new Point(p.X, p.Y)));
                if (hierarchy != null)
                {
                    using (Cv.Mat h = new Cv.Mat(1, links.Length, Cv.MatType.CV_32SC4))
                    {
                        for (int i = 0; i < links.Length; i++)
                        {
                            h.Set(0, i, new Cv.Vec4i(links[i].Next, links[i].Previous, links[i].Child, links[i].Parent));
                        }
                        CvArrays.Out(hierarchy, h);
                    }
                }
            }
        }

        public static void DrawContours(IInputOutputArray image, IInputArrayOfArrays contours, int contourIdx, MCvScalar color,
            int thickness = 1, LineType lineType = LineType.EightConnected)
        {
            // As in FindContours, only a VectorOfVectorOfPoint is accepted here; other
            // IInputArrayOfArrays types throw InvalidCastException, where Emgu CV would pass them
            // on.
            Cv.Point[][] points = Array.ConvertAll(((VectorOfVectorOfPoint)contours).Contours, CvArrays.Points);
            using (Cv.Mat d = CvArrays.In(image))
            {
                Cv.Cv2.DrawContours(d, points, contourIdx, CvArrays.Scalar(color), thickness, (Cv.LineTypes)lineType);
            }
        }

        #endregion

        #region Perspective

        /// <summary>The 3x3 (double) perspective matrix mapping the four src points onto the four dest points.</summary>
        public static Mat GetPerspectiveTransform(PointF[] src, PointF[] dest)
        {
            return new Mat(Cv.Cv2.GetPerspectiveTransform(Points2f(src), Points2f(dest)));
        }

        public static PointF[] PerspectiveTransform(PointF[] pts, IInputArray mat)
        {
            using (Cv.Mat m = CvArrays.In(mat))
            {
                return Array.ConvertAll(Cv.Cv2.PerspectiveTransform(Points2f(pts), m), p => new PointF(p.X, p.Y));
            }
        }

        private static Cv.Point2f[] Points2f(PointF[] pts)
        {
            return Array.ConvertAll(pts, p => new Cv.Point2f(p.X, p.Y));
        }

        #endregion
    }
}
