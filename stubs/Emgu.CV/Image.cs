// Stands in for Emgu CV's Image<TColor,TDepth>: only the members the parts call; the work is handed on to OpenCvSharp.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.Util;
using Cv = OpenCvSharp;

namespace Emgu.CV
{
    /// <summary>
    /// An image whose pixels live in a pinned managed array (Data) that an OpenCvSharp Mat header shares.
    /// Every operation works on the region of interest (ROI) when one is set.
    /// </summary>
    public class Image<TColor, TDepth> : UnmanagedObject, IInputOutputArray, ICvArray
        where TColor : struct, IColor
        where TDepth : new()
    {
        private static readonly int Channels = new TColor().Dimension;
        private static readonly Cv.MatType Depth = CvArrays.DepthOf(typeof(TDepth));
        private static readonly Cv.MatType Type = Cv.MatType.MakeType(Depth.Depth, Channels);

        private TDepth[,,] _Data;
        private GCHandle _DataHandle;
        private Cv.Mat _Mat;
        private Rectangle _Roi;

        #region Constructors

        public Image(int width, int height)
        {
            Allocate(width, height);
        }

        public Image(Size size)
            : this(size.Width, size.Height)
        {
        }

        public Image(int width, int height, TColor value)
            : this(width, height)
        {
            if (!_Mat.Empty())
            {
                _Mat.SetTo(CvArrays.Scalar(value.MCvScalar));
            }
        }

        /// <summary>Loads the file and converts it to this image's colour and depth.</summary>
        public Image(string fileName)
        {
            Cv.ImreadModes mode = Channels == 1 ? Cv.ImreadModes.Grayscale : Cv.ImreadModes.Color;
            if (typeof(TDepth) != typeof(byte))
            {
                mode |= Cv.ImreadModes.AnyDepth;
            }
            using (Cv.Mat m = Cv.Cv2.ImRead(CvArrays.FilePath(fileName), mode))
            {
                if (m.Empty())
                {
                    throw new ArgumentException(String.Format("File {0} could not be read as an image", fileName));
                }
                Allocate(0, 0);
                SetMat(m);
            }
        }

        private void Allocate(int width, int height)
        {
            _Data = new TDepth[height, width, Channels];
            _DataHandle = GCHandle.Alloc(_Data, GCHandleType.Pinned);
            _Mat = width > 0 && height > 0
                ? Cv.Mat.FromPixelData(height, width, Type, _DataHandle.AddrOfPinnedObject())
                : new Cv.Mat();
            _Roi = Rectangle.Empty;
        }

        protected override void DisposeObject(bool disposing)
        {
            if (disposing && _Mat != null)
            {
                _Mat.Dispose();
            }
            _Mat = null;
            if (_DataHandle.IsAllocated)
            {
                _DataHandle.Free();
            }
        }

        #endregion

        #region Properties

        private int FullWidth
        {
            get { return _Data.GetLength(1); }
        }

        private int FullHeight
        {
            get { return _Data.GetLength(0); }
        }

        /// <summary>
        /// Setting clamps the rectangle to the image; it throws when width or height is negative or the
        /// rectangle starts past the image. Rectangle.Empty resets it.
        /// </summary>
        public Rectangle ROI
        {
            get { return _Roi.IsEmpty ? new Rectangle(0, 0, FullWidth, FullHeight) : _Roi; }
            set
            {
                if (value.IsEmpty)
                {
                    _Roi = Rectangle.Empty;
                    return;
                }
                if (value.Width < 0 || value.Height < 0 || value.X >= FullWidth || value.Y >= FullHeight
                    || (value.Width > 0 && value.Right < 1) || (value.Height > 0 && value.Bottom < 1))
                {
                    throw new ArgumentException(String.Format("ROI {0} does not fit an image of {1}x{2}", value, FullWidth, FullHeight));
                }
                int x = Math.Max(value.X, 0);
                int y = Math.Max(value.Y, 0);
                int right = Math.Min(value.Right, FullWidth);
                int bottom = Math.Min(value.Bottom, FullHeight);
                _Roi = new Rectangle(x, y, right - x, bottom - y);
            }
        }

        public int Width
        {
            get { return ROI.Width; }
        }

        public int Height
        {
            get { return ROI.Height; }
        }

        public Size Size
        {
            get { return ROI.Size; }
        }

        public int Rows
        {
            get { return Height; }
        }

        public int Cols
        {
            get { return Width; }
        }

        /// <summary>The whole pixel array [row, col, channel], shared with the image.</summary>
        public TDepth[,,] Data
        {
            get { return _Data; }
        }

        /// <summary>The colour at (row, col) of the ROI; setting rounds and saturates.</summary>
        public TColor this[int row, int col]
        {
            get
            {
                Rectangle r = ROI;
                double[] v = new double[4];
                for (int c = 0; c < Channels; c++)
                {
                    v[c] = System.Convert.ToDouble(_Data[row + r.Y, col + r.X, c]);
                }
                TColor color = new TColor();
                color.MCvScalar = new MCvScalar(v[0], v[1], v[2], v[3]);
                return color;
            }
            set
            {
                Rectangle r = ROI;
                MCvScalar s = value.MCvScalar;
                double[] v = { s.V0, s.V1, s.V2, s.V3 };
                for (int c = 0; c < Channels; c++)
                {
                    _Data[row + r.Y, col + r.X, c] = CvArrays.Saturate<TDepth>(v[c]);
                }
            }
        }

        #endregion

        #region Array roles

        /// <summary>A header on the ROI.</summary>
        private Cv.Mat View()
        {
            if (_Mat.Empty())
            {
                return new Cv.Mat();
            }
            Rectangle r = ROI;
            return new Cv.Mat(_Mat, new Cv.Rect(r.X, r.Y, r.Width, r.Height));
        }

        Cv.Mat ICvArray.GetMat()
        {
            return View();
        }

        /// <summary>Writes m into the ROI; a different size re-allocates the image (and drops the ROI).</summary>
        internal void SetMat(Cv.Mat m)
        {
            using (Cv.Mat converted = CvArrays.ConvertType(m, Channels, Depth))
            {
                if (converted.Rows != Height || converted.Cols != Width)
                {
                    DisposeObject(true);
                    Allocate(converted.Cols, converted.Rows);
                }
                if (!converted.Empty())
                {
                    using (Cv.Mat view = View())
                    {
                        converted.CopyTo(view);
                    }
                }
            }
        }

        void ICvArray.SetMat(Cv.Mat m)
        {
            SetMat(m);
        }

        public InputArray GetInputArray()
        {
            return new InputArray(Size);
        }

        /// <summary>A new image holding a copy of m.</summary>
        private static Image<TColor, TDepth> FromMat(Cv.Mat m)
        {
            Image<TColor, TDepth> result = new Image<TColor, TDepth>(m.Cols, m.Rows);
            result.SetMat(m);
            return result;
        }

        /// <summary>Runs op from the ROI into a new Mat and returns it as a new image.</summary>
        private Image<TColor, TDepth> Apply(Action<Cv.Mat, Cv.Mat> op)
        {
            using (Cv.Mat view = View())
            using (Cv.Mat dst = new Cv.Mat())
            {
                op(view, dst);
                return FromMat(dst);
            }
        }

        private static void CheckSameSize(Size a, Size b)
        {
            if (a != b)
            {
                throw new ArgumentException(String.Format("Sizes {0} and {1} do not match", a, b));
            }
        }

        #endregion

        #region Copies and conversions

        /// <summary>A new image of the ROI; where a mask is given, pixels where it is 0 stay 0.</summary>
        public Image<TColor, TDepth> Copy(Image<Gray, byte> mask = null)
        {
            Image<TColor, TDepth> result = new Image<TColor, TDepth>(Width, Height);
            if (mask == null)
            {
                CopyTo(result);
            }
            else
            {
                Copy(result, mask);
            }
            return result;
        }

        /// <summary>Copies the ROI into dest's ROI where mask is not 0.</summary>
        public void Copy(Image<TColor, TDepth> dest, Image<Gray, byte> mask)
        {
            CheckSameSize(Size, dest.Size);
            CheckSameSize(Size, mask.Size);
            if (Width == 0 || Height == 0)
            {
                return;
            }
            using (Cv.Mat view = View())
            using (Cv.Mat destView = dest.View())
            using (Cv.Mat maskView = ((ICvArray)mask).GetMat())
            {
                view.CopyTo(destView, maskView);
            }
        }

        /// <summary>Copies the ROI into dest's ROI; the sizes must match.</summary>
        public void CopyTo(Image<TColor, TDepth> dest)
        {
            CheckSameSize(Size, dest.Size);
            if (Width == 0 || Height == 0)
            {
                return;
            }
            using (Cv.Mat view = View())
            using (Cv.Mat destView = dest.View())
            {
                view.CopyTo(destView);
            }
        }

        /// <summary>A copy of the whole image, ROI included.</summary>
        public Image<TColor, TDepth> Clone()
        {
            Image<TColor, TDepth> result = new Image<TColor, TDepth>(FullWidth, FullHeight);
            Array.Copy(_Data, result._Data, _Data.Length);
            result._Roi = _Roi;
            return result;
        }

        /// <summary>A new image of the ROI in another colour and depth (values kept, saturated).</summary>
        public Image<TOtherColor, TOtherDepth> Convert<TOtherColor, TOtherDepth>()
            where TOtherColor : struct, IColor
            where TOtherDepth : new()
        {
            Image<TOtherColor, TOtherDepth> result = new Image<TOtherColor, TOtherDepth>(Width, Height);
            using (Cv.Mat view = View())
            {
                result.SetMat(view);
            }
            return result;
        }

        /// <summary>Both images side by side; the taller one sets the height.</summary>
        public Image<TColor, TDepth> ConcateHorizontal(Image<TColor, TDepth> otherImage)
        {
            Image<TColor, TDepth> result = new Image<TColor, TDepth>(Width + otherImage.Width, Math.Max(Height, otherImage.Height));
            result.ROI = new Rectangle(0, 0, Width, Height);
            CopyTo(result);
            result.ROI = new Rectangle(Width, 0, otherImage.Width, otherImage.Height);
            otherImage.CopyTo(result);
            result.ROI = Rectangle.Empty;
            return result;
        }

        #endregion

        #region Geometry

        /// <summary>A new image of (int)(Width * scale) x (int)(Height * scale).</summary>
        public Image<TColor, TDepth> Resize(double scale, Inter interpolationType)
        {
            Cv.Size size = new Cv.Size((int)(Width * scale), (int)(Height * scale));
            return Apply((src, dst) => Cv.Cv2.Resize(src, dst, size, 0, 0, (Cv.InterpolationFlags)interpolationType));
        }

        /// <summary>A new width x height image of the ROI warped through the 3x3 map; outside pixels take the background.</summary>
        public Image<TColor, TDepth> WarpPerspective<TMapDepth>(Matrix<TMapDepth> mapMatrix, int width, int height, Inter interpolationType,
            Warp warpType, BorderType borderMode, TColor backgroundColor)
            where TMapDepth : struct
        {
            return Warp(mapMatrix, width, height, interpolationType, warpType, borderMode, backgroundColor, true);
        }

        /// <summary>As WarpPerspective, through a 2x3 affine map.</summary>
        public Image<TColor, TDepth> WarpAffine(Mat mapMatrix, int width, int height, Inter interpolationType,
            Warp warpType, BorderType borderMode, TColor backgroundColor)
        {
            return Warp(mapMatrix, width, height, interpolationType, warpType, borderMode, backgroundColor, false);
        }

        private Image<TColor, TDepth> Warp(IInputArray map, int width, int height, Inter interpolationType,
            Warp warpType, BorderType borderMode, TColor backgroundColor, bool perspective)
        {
            Image<TColor, TDepth> result = new Image<TColor, TDepth>(width, height);
            using (Cv.Mat view = View())
            using (Cv.Mat m = CvArrays.In(map))
            using (Cv.Mat dst = new Cv.Mat(height, width, Type, Cv.Scalar.All(0)))
            {
                Cv.Size size = new Cv.Size(width, height);
                Cv.InterpolationFlags flags = (Cv.InterpolationFlags)((int)interpolationType | (int)warpType);
                Cv.Scalar background = CvArrays.Scalar(backgroundColor.MCvScalar);
                if (perspective)
                {
                    Cv.Cv2.WarpPerspective(view, dst, m, size, flags, (Cv.BorderTypes)borderMode, background);
                }
                else
                {
                    Cv.Cv2.WarpAffine(view, dst, m, size, flags, (Cv.BorderTypes)borderMode, background);
                }
                result.SetMat(dst);
            }
            return result;
        }

        /// <summary>Rotates the ROI by angle degrees (positive is clockwise) about its centre, keeping its size.</summary>
        public Image<TColor, TDepth> Rotate(double angle, TColor background, bool crop = true)
        {
            // The crop argument is ignored, so the result always keeps the size of the ROI and
            // loses the corners that rotate out of it. Emgu CV, by contrast, enlarges the result
            // to hold the whole rotated image when crop is false.
            Cv.Point2f centre = new Cv.Point2f((Width - 1) / 2f, (Height - 1) / 2f);
            Cv.Size size = new Cv.Size(Width, Height);
            using (Cv.Mat rotation = Cv.Cv2.GetRotationMatrix2D(centre, -angle, 1))
            {
                return Apply((src, dst) => Cv.Cv2.WarpAffine(src, dst, rotation, size, Cv.InterpolationFlags.Linear,
                    Cv.BorderTypes.Constant, CvArrays.Scalar(background.MCvScalar)));
            }
        }

        #endregion

        #region Pixel operations

        public Image<TColor, TDepth> Erode(int iterations)
        {
            return Apply((src, dst) => Cv.Cv2.Erode(src, dst, null, null, iterations));
        }

        public Image<TColor, TDepth> Dilate(int iterations)
        {
            return Apply((src, dst) => Cv.Cv2.Dilate(src, dst, null, null, iterations));
        }

        public Image<TColor, TDepth> And(Image<TColor, TDepth> img2)
        {
            CheckSameSize(Size, img2.Size);
            using (Cv.Mat other = img2.View())
            {
                return Apply((src, dst) => Cv.Cv2.BitwiseAnd(src, other, dst));
            }
        }

        public static Image<TColor, TDepth> operator ~(Image<TColor, TDepth> image)
        {
            return image.Apply((src, dst) => Cv.Cv2.BitwiseNot(src, dst));
        }

        /// <summary>Pixels above threshold become maxValue, the others 0.</summary>
        public Image<TColor, TDepth> ThresholdBinary(TColor threshold, TColor maxValue)
        {
            return Apply((src, dst) => Cv.Cv2.Threshold(src, dst, threshold.MCvScalar.V0, maxValue.MCvScalar.V0, Cv.ThresholdTypes.Binary));
        }

        /// <summary>In place: each value v becomes (v / 255) ^ gamma * 255 (8-bit images).</summary>
        public void _GammaCorrect(double gamma)
        {
            byte[] table = new byte[256];
            for (int i = 0; i < 256; i++)
            {
                table[i] = CvArrays.Saturate<byte>(Math.Pow(i / 255.0, gamma) * 255);
            }
            using (Cv.Mat view = View())
            using (Cv.Mat lut = Cv.Mat.FromPixelData(1, 256, Cv.MatType.CV_8U, table))
            {
                Cv.Cv2.LUT(view, lut, view);
            }
        }

        /// <summary>Fills the convex polygon in place.</summary>
        public void FillConvexPoly(Point[] pts, TColor color)
        {
            using (Cv.Mat view = View())
            {
                Cv.Cv2.FillConvexPoly(view, CvArrays.Points(pts), CvArrays.Scalar(color.MCvScalar));
            }
        }

        /// <summary>Writes the text in place, bottomLeft being the start of its baseline.</summary>
        public void Draw(string message, Point bottomLeft, FontFace fontFace, double fontScale, TColor color, int thickness = 1)
        {
            using (Cv.Mat view = View())
            {
                Cv.Cv2.PutText(view, message, new Cv.Point(bottomLeft.X, bottomLeft.Y), (Cv.HersheyFonts)fontFace, fontScale,
                    CvArrays.Scalar(color.MCvScalar), thickness);
            }
        }

        #endregion

        #region Files and bitmaps

        /// <summary>Saves the ROI; the extension picks the format.</summary>
        public void Save(string fileName)
        {
            using (Cv.Mat view = View())
            {
                if (!Cv.Cv2.ImWrite(CvArrays.FilePath(fileName), view))
                {
                    throw new InvalidOperationException("Could not save the image to " + fileName);
                }
            }
        }

        /// <summary>A Bitmap copy of the ROI: 8-bit grey with a grey palette, or 24-bit colour.</summary>
        public Bitmap ToBitmap()
        {
            using (Cv.Mat view = View())
            using (Cv.Mat bytes = CvArrays.ConvertType(view, Channels == 1 ? 1 : 3, Cv.MatType.CV_8U))
            {
                PixelFormat format = Channels == 1 ? PixelFormat.Format8bppIndexed : PixelFormat.Format24bppRgb;
                Bitmap bitmap = new Bitmap(Width, Height, format);
                if (Channels == 1)
                {
                    ColorPalette palette = bitmap.Palette;
                    for (int i = 0; i < 256; i++)
                    {
                        palette.Entries[i] = Color.FromArgb(i, i, i);
                    }
                    bitmap.Palette = palette;
                }
                BitmapData data = bitmap.LockBits(new Rectangle(0, 0, Width, Height), ImageLockMode.WriteOnly, format);
                byte[] row = new byte[Width * bytes.Channels()];
                for (int y = 0; y < Height; y++)
                {
                    Marshal.Copy(bytes.Ptr(y), row, 0, row.Length);
                    Marshal.Copy(row, 0, data.Scan0 + y * data.Stride, row.Length);
                }
                bitmap.UnlockBits(data);
                return bitmap;
            }
        }

        /// <summary>As ToBitmap.</summary>
        public Bitmap AsBitmap()
        {
            // This always returns a copy, so later changes to the image do not show in the bitmap.
            // Emgu CV's AsBitmap shares the image's data with the bitmap where it can.
            return ToBitmap();
        }

        #endregion
    }
}
