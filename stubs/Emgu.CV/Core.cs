// Stands in for Emgu CV (interfaces, UnmanagedObject, colours, enums): only the members the parts call; the work is handed on to OpenCvSharp.
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Emgu.CV.Structure;
using Cv = OpenCvSharp;

namespace Emgu.Util
{
    /// <summary>
    /// Base of the disposable wrappers. Its IntPtr conversion gives a handle that CvInvoke.cvCopy resolves back to the wrapper.
    /// </summary>
    public abstract class UnmanagedObject : IDisposable
    {
        private GCHandle _Self;

        ~UnmanagedObject()
        {
            Release(false);
        }

        internal IntPtr Ptr
        {
            get
            {
                if (!_Self.IsAllocated)
                {
                    _Self = GCHandle.Alloc(this, GCHandleType.Weak);
                }
                return GCHandle.ToIntPtr(_Self);
            }
        }

        public static implicit operator IntPtr(UnmanagedObject obj)
        {
            return obj == null ? IntPtr.Zero : obj.Ptr;
        }

        internal static object FromPtr(IntPtr ptr)
        {
            return ptr == IntPtr.Zero ? null : GCHandle.FromIntPtr(ptr).Target;
        }

        public void Dispose()
        {
            Release(true);
            GC.SuppressFinalize(this);
        }

        private void Release(bool disposing)
        {
            DisposeObject(disposing);
            if (_Self.IsAllocated)
            {
                _Self.Free();
            }
        }

        /// <summary>Frees what the object holds; from the finalizer (disposing false) it must not touch other managed objects.</summary>
        protected virtual void DisposeObject(bool disposing)
        {
        }
    }
}

namespace Emgu.CV.OCR
{
    // The parts import this namespace and use nothing from it.
    internal static class OcrNamespace
    {
    }
}

namespace Emgu.CV
{
    #region Array interfaces

    public interface IInputArray
    {
        InputArray GetInputArray();
    }

    public interface IOutputArray : IInputArray
    {
    }

    public interface IInputOutputArray : IOutputArray
    {
    }

    public interface IInputArrayOfArrays : IInputArray
    {
    }

    /// <summary>
    /// What an IInputArray hands out; the callers only ask its size.
    /// </summary>
    public class InputArray
    {
        private readonly Size _Size;

        internal InputArray(Size size)
        {
            _Size = size;
        }

        public Size GetSize()
        {
            return _Size;
        }
    }

    /// <summary>
    /// Inside this assembly every array reads and writes through an OpenCvSharp Mat.
    /// </summary>
    internal interface ICvArray
    {
        /// <summary>A new header on the array's data (the caller disposes it).</summary>
        Cv.Mat GetMat();

        /// <summary>Stores the values of m into the array, converting its type.</summary>
        void SetMat(Cv.Mat m);
    }

    internal static class CvArrays
    {
        internal static Cv.Mat In(IInputArray array)
        {
            return array == null ? null : ((ICvArray)array).GetMat();
        }

        internal static void Out(IOutputArray array, Cv.Mat m)
        {
            ((ICvArray)array).SetMat(m);
        }

        /// <summary>A new header sharing m's data.</summary>
        internal static Cv.Mat Header(Cv.Mat m)
        {
            return m.Empty() ? new Cv.Mat() : new Cv.Mat(m, new Cv.Rect(0, 0, m.Cols, m.Rows));
        }

        internal static InputArray Info(Cv.Mat m)
        {
            return new InputArray(new Size(m.Cols, m.Rows));
        }

        /// <summary>Converts m to the given channel count and depth (no scaling).</summary>
        internal static Cv.Mat ConvertType(Cv.Mat m, int channels, Cv.MatType depth)
        {
            Cv.Mat colour = m;
            if (m.Channels() != channels)
            {
                colour = new Cv.Mat();
                Cv.ColorConversionCodes code;
                if (channels == 1)
                {
                    code = m.Channels() == 4 ? Cv.ColorConversionCodes.BGRA2GRAY : Cv.ColorConversionCodes.BGR2GRAY;
                }
                else
                {
                    code = m.Channels() == 4 ? Cv.ColorConversionCodes.BGRA2BGR : Cv.ColorConversionCodes.GRAY2BGR;
                }
                if (!m.Empty())
                {
                    Cv.Cv2.CvtColor(m, colour, code);
                }
            }
            if (colour.Depth() == depth.Depth)
            {
                return ReferenceEquals(colour, m) ? m.Clone() : colour;
            }
            Cv.Mat result = new Cv.Mat();
            colour.ConvertTo(result, Cv.MatType.MakeType(depth.Depth, channels));
            if (!ReferenceEquals(colour, m))
            {
                colour.Dispose();
            }
            return result;
        }

        internal static Cv.MatType DepthOf(Type t)
        {
            if (t == typeof(byte)) return Cv.MatType.CV_8U;
            if (t == typeof(short)) return Cv.MatType.CV_16S;
            if (t == typeof(ushort)) return Cv.MatType.CV_16U;
            if (t == typeof(int)) return Cv.MatType.CV_32S;
            if (t == typeof(float)) return Cv.MatType.CV_32F;
            if (t == typeof(double)) return Cv.MatType.CV_64F;
            throw new NotSupportedException("Depth " + t.Name + " is not supported");
        }

        /// <summary>Saturating, rounding conversion of a double to the element type.</summary>
        internal static T Saturate<T>(double v)
        {
            object r;
            if (typeof(T) == typeof(byte)) r = (byte)Math.Max(0, Math.Min(255, Math.Round(v)));
            else if (typeof(T) == typeof(short)) r = (short)Math.Max(short.MinValue, Math.Min(short.MaxValue, Math.Round(v)));
            else if (typeof(T) == typeof(ushort)) r = (ushort)Math.Max(0, Math.Min(ushort.MaxValue, Math.Round(v)));
            else if (typeof(T) == typeof(int)) r = (int)Math.Max(int.MinValue, Math.Min(int.MaxValue, Math.Round(v)));
            else if (typeof(T) == typeof(float)) r = (float)v;
            else r = v;
            return (T)r;
        }

        internal static Cv.Scalar Scalar(MCvScalar s)
        {
            return new Cv.Scalar(s.V0, s.V1, s.V2, s.V3);
        }

        internal static Cv.Point[] Points(Point[] pts)
        {
            return Array.ConvertAll(pts, p => new Cv.Point(p.X, p.Y));
        }

        /// <summary>The callers join paths with backslashes; OpenCV's file calls on Linux need slashes.</summary>
        internal static string FilePath(string path)
        {
            return Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
        }
    }

    #endregion

    #region Algorithms

    public interface IAlgorithm
    {
    }

    public static class AlgorithmExtensions
    {
        /// <summary>
        /// Clears the algorithm's state. OpenCV's feature detectors keep none between calls, so there is nothing to drop.
        /// </summary>
        public static void Clear(this IAlgorithm algorithm)
        {
        }
    }

    #endregion

    #region Colour

    public interface IColor
    {
        int Dimension { get; }

        MCvScalar MCvScalar { get; set; }
    }

    #endregion
}

namespace Emgu.CV.Structure
{
    public struct MCvScalar
    {
        public double V0;
        public double V1;
        public double V2;
        public double V3;

        public MCvScalar(double v0, double v1 = 0, double v2 = 0, double v3 = 0)
        {
            V0 = v0;
            V1 = v1;
            V2 = v2;
            V3 = v3;
        }
    }

    public struct Gray : IColor
    {
        private double _Intensity;

        public Gray(double intensity)
        {
            _Intensity = intensity;
        }

        public int Dimension
        {
            get { return 1; }
        }

        public MCvScalar MCvScalar
        {
            get { return new MCvScalar(_Intensity); }
            set { _Intensity = value.V0; }
        }
    }

    public struct Bgr : IColor
    {
        private double _Blue;
        private double _Green;
        private double _Red;

        public Bgr(double blue, double green, double red)
        {
            _Blue = blue;
            _Green = green;
            _Red = red;
        }

        public int Dimension
        {
            get { return 3; }
        }

        public MCvScalar MCvScalar
        {
            get { return new MCvScalar(_Blue, _Green, _Red); }
            set { _Blue = value.V0; _Green = value.V1; _Red = value.V2; }
        }
    }
}

namespace Emgu.CV.CvEnum
{
    // Values are OpenCV's, so they pass straight on to OpenCvSharp.

    public enum Inter
    {
        Linear = 1,
        Cubic = 2,
        Area = 3
    }

    public enum Warp
    {
        Default = 0
    }

    public enum BorderType
    {
        Constant = 0,
        Transparent = 5
    }

    public enum ChainApproxMethod
    {
        ChainApproxNone = 1,
        ChainApproxSimple = 2
    }

    public enum RetrType
    {
        External = 0
    }

    public enum LineType
    {
        EightConnected = 8
    }

    public enum FontFace
    {
        HersheyDuplex = 2
    }

    public enum DepthType
    {
        Cv8U = 0,
        Cv16S = 3,
        Cv32F = 5
    }

    public enum ImreadModes
    {
        Grayscale = 0
    }

    public enum ThresholdType
    {
        Binary = 0,
        BinaryInv = 1
    }

    public enum ColorConversion
    {
        Bgr2Lab = 44,
        Lab2Bgr = 56
    }

    public enum ColorMapType
    {
        Autumn = 0,
        Bone = 1,
        Jet = 2,
        Winter = 3,
        Rainbow = 4,
        Ocean = 5,
        Summer = 6,
        Spring = 7,
        Cool = 8,
        Hsv = 9,
        Pink = 10,
        Hot = 11
    }
}
