// Stands in for Emgu CV's Mat, UMat, Matrix<TDepth> and the Emgu.CV.Util vectors: only the members the parts call; the work is handed on to OpenCvSharp.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.InteropServices;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.Util;
using Cv = OpenCvSharp;

namespace Emgu.CV
{
    /// <summary>
    /// A matrix held by an OpenCvSharp Mat.
    /// </summary>
    public class Mat : UnmanagedObject, IInputOutputArray, ICvArray
    {
        internal Cv.Mat Inner;

        public Mat()
        {
            Inner = new Cv.Mat();
        }

        public Mat(int rows, int cols, DepthType type, int channels)
        {
            Inner = new Cv.Mat(rows, cols, Cv.MatType.MakeType((int)type, channels));
        }

        internal Mat(Cv.Mat inner)
        {
            Inner = inner;
        }

        public int Width
        {
            get { return Inner.Cols; }
        }

        public int Height
        {
            get { return Inner.Rows; }
        }

        public void SetTo(MCvScalar value, IInputArray mask = null)
        {
            using (Cv.Mat m = CvArrays.In(mask))
            {
                Inner.SetTo(CvArrays.Scalar(value), m);
            }
        }

        public void CopyTo(IOutputArray dst)
        {
            CvArrays.Out(dst, Inner);
        }

        public InputArray GetInputArray()
        {
            return CvArrays.Info(Inner);
        }

        Cv.Mat ICvArray.GetMat()
        {
            return CvArrays.Header(Inner);
        }

        void ICvArray.SetMat(Cv.Mat m)
        {
            m.CopyTo(Inner);
        }

        protected override void DisposeObject(bool disposing)
        {
            if (disposing)
            {
                Inner.Dispose();
            }
        }
    }

    /// <summary>
    /// Stands in for OpenCV's UMat; here its data stays in an ordinary OpenCvSharp Mat.
    /// </summary>
    public class UMat : Mat
    {
        public enum Usage
        {
            Default = 0
        }

        /// <summary>
        /// The usage argument is ignored. Emgu CV passes it on when it allocates an OpenCV UMat.
        /// </summary>
        public UMat(Usage usage)
        {
        }
    }

    /// <summary>
    /// A single-channel matrix whose values live in a pinned managed array that an OpenCvSharp Mat header shares.
    /// </summary>
    public class Matrix<TDepth> : UnmanagedObject, IInputOutputArray, ICvArray
        where TDepth : struct
    {
        private static readonly Cv.MatType Depth = CvArrays.DepthOf(typeof(TDepth));

        private TDepth[,] _Data;
        private GCHandle _DataHandle;
        private Cv.Mat _Mat;

        public Matrix(int rows, int cols)
        {
            Allocate(rows, cols);
        }

        private void Allocate(int rows, int cols)
        {
            _Data = new TDepth[rows, cols];
            _DataHandle = GCHandle.Alloc(_Data, GCHandleType.Pinned);
            _Mat = rows > 0 && cols > 0
                ? Cv.Mat.FromPixelData(rows, cols, Cv.MatType.MakeType(Depth.Depth, 1), _DataHandle.AddrOfPinnedObject())
                : new Cv.Mat();
        }

        public TDepth this[int row, int col]
        {
            get { return _Data[row, col]; }
            set { _Data[row, col] = value; }
        }

        public InputArray GetInputArray()
        {
            return CvArrays.Info(_Mat);
        }

        Cv.Mat ICvArray.GetMat()
        {
            return CvArrays.Header(_Mat);
        }

        /// <summary>Takes m's values, converted to this matrix's depth, so the indexer reads them.</summary>
        void ICvArray.SetMat(Cv.Mat m)
        {
            using (Cv.Mat converted = CvArrays.ConvertType(m, 1, Depth))
            {
                if (converted.Rows != _Data.GetLength(0) || converted.Cols != _Data.GetLength(1))
                {
                    DisposeObject(true);
                    Allocate(converted.Rows, converted.Cols);
                }
                if (!converted.Empty())
                {
                    converted.CopyTo(_Mat);
                }
            }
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
    }
}

namespace Emgu.CV.Util
{
    /// <summary>
    /// Serializable as its point array, so IndigoStitchingDetails can write and read it as JSON.
    /// </summary>
    [Serializable]
    public class VectorOfPoint : UnmanagedObject, System.Runtime.Serialization.ISerializable
    {
        private readonly List<Point> _Points = new List<Point>();

        public VectorOfPoint()
        {
        }

        protected VectorOfPoint(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            Push((Point[])info.GetValue("PointArray", typeof(Point[])));
        }

        public void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            info.AddValue("PointArray", ToArray());
        }

        public VectorOfPoint(Point[] values)
        {
            Push(values);
        }

        public Point this[int index]
        {
            get { return _Points[index]; }
        }

        public void Push(Point[] values)
        {
            _Points.AddRange(values);
        }

        public Point[] ToArray()
        {
            return _Points.ToArray();
        }
    }

    public class VectorOfVectorOfPoint : UnmanagedObject, IInputOutputArray, IInputArrayOfArrays
    {
        internal Point[][] Contours = new Point[0][];

        public Point[][] ToArrayOfArray()
        {
            return Contours;
        }

        public InputArray GetInputArray()
        {
            return new InputArray(new Size(1, Contours.Length));
        }
    }

    public class VectorOfKeyPoint : UnmanagedObject
    {
        internal Cv.KeyPoint[] KeyPoints = new Cv.KeyPoint[0];
    }

    public class VectorOfVectorOfDMatch : UnmanagedObject
    {
        internal Cv.DMatch[][] Matches = new Cv.DMatch[0][];

        public int Size
        {
            get { return Matches.Length; }
        }
    }
}
