// Stands in for Emgu CV's Emgu.CV.Features2D and Emgu.CV.Stitching types: only the members the parts call; the work is handed on to OpenCvSharp.
using System;
using System.Collections.Generic;
using System.Linq;
using Emgu.CV.CvEnum;
using Emgu.CV.Util;
using Emgu.Util;
using Cv = OpenCvSharp;

namespace Emgu.CV.Features2D
{
    #region Detectors

    public abstract class Feature2D : UnmanagedObject, IAlgorithm
    {
        internal Cv.Feature2D Detector;

        /// <summary>Finds the key points of image and their descriptors.</summary>
        public void DetectAndCompute(IInputArray image, IInputArray mask, VectorOfKeyPoint keyPoints, IOutputArray descriptors,
            bool useProvidedKeyPoints)
        {
            using (Cv.Mat img = CvArrays.In(image))
            using (Cv.Mat msk = CvArrays.In(mask))
            using (Cv.Mat d = new Cv.Mat())
            {
                Cv.KeyPoint[] found;
                // Whatever keyPoints already holds is never read here, since the detector fills a
                // fresh array. So with useProvidedKeyPoints set, this stub does not describe
                // caller-given points the way Emgu CV does; it only overwrites keyPoints.
                Detector.DetectAndCompute(img, msk, out found, d, useProvidedKeyPoints);
                keyPoints.KeyPoints = found;
                CvArrays.Out(descriptors, d);
            }
        }

        protected override void DisposeObject(bool disposing)
        {
            if (disposing)
            {
                Detector.Dispose();
            }
        }
    }

    public class ORB : Feature2D
    {
        public enum ScoreType
        {
            Harris = 0
        }

        public ORB(int numberOfFeatures, float scaleFactor, int nLevels, int edgeThreshold, int firstLevel, int WTK_A,
            ScoreType scoreType, int patchSize, int fastThreshold)
        {
            Detector = Cv.ORB.Create(numberOfFeatures, scaleFactor, nLevels, edgeThreshold, firstLevel, WTK_A,
                (Cv.ORBScoreType)scoreType, patchSize, fastThreshold);
        }
    }

    public static class KAZE
    {
        public enum Diffusivity
        {
            PmG2 = 1
        }
    }

    public class AKAZE : Feature2D
    {
        public enum DescriptorType
        {
            Mldb = 5
        }

        public AKAZE(DescriptorType descriptorType, int descriptorSize, int descriptorChannels, float threshold, int nOctaves,
            int nOctaveLayers, KAZE.Diffusivity diffusivity)
        {
            Detector = Cv.AKAZE.Create((Cv.AKAZEDescriptorType)descriptorType, descriptorSize, descriptorChannels, threshold,
                nOctaves, nOctaveLayers, (Cv.KAZEDiffusivityType)diffusivity);
        }
    }

    public class Brisk : Feature2D
    {
        public Brisk(int thresh, int octaves, float patternScale)
        {
            Detector = Cv.BRISK.Create(thresh, octaves, patternScale);
        }
    }

    public class SIFT : Feature2D
    {
        public SIFT(int nFeatures, int nOctaveLayers, double contrastThreshold, double edgeThreshold, double sigma)
        {
            Detector = Cv.Features2D.SIFT.Create(nFeatures, nOctaveLayers, contrastThreshold, edgeThreshold, sigma);
        }
    }

    #endregion

    #region Matching

    public enum DistanceType
    {
        L2 = 4,
        Hamming = 6
    }

    public class BFMatcher : UnmanagedObject
    {
        private readonly Cv.BFMatcher _Matcher;
        private readonly List<Cv.Mat> _Train = new List<Cv.Mat>();

        public BFMatcher(DistanceType distanceType, bool crossCheck = false)
        {
            _Matcher = new Cv.BFMatcher((Cv.NormTypes)distanceType, crossCheck);
        }

        /// <summary>Adds train descriptors.</summary>
        public void Add(IInputArray modelDescriptors)
        {
            Cv.Mat descriptors = CvArrays.In(modelDescriptors);
            _Train.Add(descriptors);
            _Matcher.Add(new[] { descriptors });
        }

        public void Clear()
        {
            _Matcher.Clear();
            foreach (Cv.Mat m in _Train)
            {
                m.Dispose();
            }
            _Train.Clear();
        }

        /// <summary>The k best train matches of each query descriptor.</summary>
        public void KnnMatch(IInputArray queryDescriptors, VectorOfVectorOfDMatch matches, int k)
        {
            using (Cv.Mat query = CvArrays.In(queryDescriptors))
            {
                matches.Matches = _Matcher.KnnMatch(query, k);
            }
        }

        protected override void DisposeObject(bool disposing)
        {
            if (disposing)
            {
                Clear();
                _Matcher.Dispose();
            }
        }
    }

    /// <summary>
    /// Filters k-nearest matches through a one-column byte mask (one row per query descriptor; 0 drops the match) and
    /// finds the homography of those left. The model (train) points map onto the observed (query) points.
    /// </summary>
    public static class Features2DToolbox
    {
        /// <summary>Drops the matches whose best distance is not below uniquenessThreshold times the second best.</summary>
        public static void VoteForUniqueness(VectorOfVectorOfDMatch matches, double uniquenessThreshold, Mat mask)
        {
            for (int i = 0; i < matches.Size; i++)
            {
                Cv.DMatch[] m = matches.Matches[i];
                if (m.Length > 1 && !(m[0].Distance < uniquenessThreshold * m[1].Distance))
                {
                    mask.Inner.Set(i, 0, (byte)0);
                }
            }
        }

        /// <summary>
        /// Bins the kept matches by scale ratio (steps of scaleIncrement) and angle difference (rotationBins bins) and keeps
        /// those in and next to the fullest bin. Returns how many are kept.
        /// </summary>
        public static int VoteForSizeAndOrientation(VectorOfKeyPoint modelKeyPoints, VectorOfKeyPoint observedKeyPoints,
            VectorOfVectorOfDMatch matches, Mat mask, double scaleIncrement, int rotationBins)
        {
            List<int> kept = new List<int>();
            for (int i = 0; i < matches.Size; i++)
            {
                if (mask.Inner.At<byte>(i, 0) != 0 && matches.Matches[i].Length > 0)
                {
                    kept.Add(i);
                }
            }
            if (kept.Count == 0)
            {
                return 0;
            }
            Dictionary<int, int> scaleBin = new Dictionary<int, int>();
            Dictionary<int, int> angleBin = new Dictionary<int, int>();
            foreach (int i in kept)
            {
                Cv.DMatch m = matches.Matches[i][0];
                Cv.KeyPoint model = modelKeyPoints.KeyPoints[m.TrainIdx];
                Cv.KeyPoint observed = observedKeyPoints.KeyPoints[m.QueryIdx];
                scaleBin[i] = (int)Math.Floor(Math.Log(observed.Size / model.Size) / Math.Log(scaleIncrement) + 0.5);
                double angle = observed.Angle - model.Angle;
                angle = ((angle % 360) + 360) % 360;
                angleBin[i] = (int)(angle * rotationBins / 360) % rotationBins;
            }
            int bestScale = 0;
            int bestAngle = 0;
            int bestVotes = -1;
            foreach (var bin in kept.GroupBy(i => new { S = scaleBin[i], A = angleBin[i] }))
            {
                if (bin.Count() > bestVotes)
                {
                    bestVotes = bin.Count();
                    bestScale = bin.Key.S;
                    bestAngle = bin.Key.A;
                }
            }
            int count = 0;
            foreach (int i in kept)
            {
                int angleDistance = Math.Abs(angleBin[i] - bestAngle);
                angleDistance = Math.Min(angleDistance, rotationBins - angleDistance);
                if (Math.Abs(scaleBin[i] - bestScale) <= 1 && angleDistance <= 1)
                {
                    count++;
                }
                else
                {
                    mask.Inner.Set(i, 0, (byte)0);
                }
            }
            return count;
        }

        /// <summary>
        /// The RANSAC homography of the kept matches (model points onto observed points), or null when fewer than four are
        /// kept or none is found. Outliers are cleared from the mask.
        /// </summary>
        public static Mat GetHomographyMatrixFromMatchedFeatures(VectorOfKeyPoint model, VectorOfKeyPoint observed,
            VectorOfVectorOfDMatch matches, Mat mask, double ransacReprojThreshold)
        {
            List<int> kept = new List<int>();
            for (int i = 0; i < matches.Size; i++)
            {
                if (mask.Inner.At<byte>(i, 0) != 0 && matches.Matches[i].Length > 0)
                {
                    kept.Add(i);
                }
            }
            if (kept.Count < 4)
            {
                return null;
            }
            Cv.Point2d[] src = kept.Select(i => ToPoint2d(model.KeyPoints[matches.Matches[i][0].TrainIdx].Pt)).ToArray();
            Cv.Point2d[] dst = kept.Select(i => ToPoint2d(observed.KeyPoints[matches.Matches[i][0].QueryIdx].Pt)).ToArray();
            using (Cv.Mat inliers = new Cv.Mat())
            {
                Cv.Mat homography = Cv.Cv2.FindHomography(src, dst, Cv.HomographyMethods.Ransac, ransacReprojThreshold, inliers);
                if (homography.Empty())
                {
                    homography.Dispose();
                    return null;
                }
                for (int j = 0; j < kept.Count; j++)
                {
                    if (inliers.At<byte>(j) == 0)
                    {
                        mask.Inner.Set(kept[j], 0, (byte)0);
                    }
                }
                return new Mat(homography);
            }
        }

        private static Cv.Point2d ToPoint2d(Cv.Point2f p)
        {
            return new Cv.Point2d(p.X, p.Y);
        }
    }

    #endregion
}

namespace Emgu.CV.Stitching
{
    /// <summary>
    /// The blenders are only constructed by the parts, never run; each keeps its settings.
    /// </summary>
    public abstract class Blender : UnmanagedObject
    {
    }

    public class MultiBandBlender : Blender
    {
        private readonly bool _TryGpu;
        private readonly int _NumBands;
        private readonly DepthType _WeightType;

        /// <summary>
        /// Unlike Emgu CV, which creates a native OpenCV blender from these arguments, this stub
        /// creates no native object.
        /// </summary>
        public MultiBandBlender(bool tryGpu, int numBands, DepthType weightType)
        {
            _TryGpu = tryGpu;
            _NumBands = numBands;
            _WeightType = weightType;
        }
    }

    public class FeatherBlender : Blender
    {
        private readonly float _Sharpness;

        public FeatherBlender(float sharpness)
        {
            _Sharpness = sharpness;
        }
    }
}
