/*
 * Gathers image file paths from folders and arranges them for stitching, builds save paths, sets
 * up feature detectors and forwards log messages. GetImageFiles is the shared source of paths.
 * GetImagestoFeatureMatch sorts each folder's list and pairs the last image of one folder with the
 * first image of the next. GetRowPaths sorts one folder and cuts it into rows of fixed length.
 * GetFeatureMatcher returns a detector and a matching brute-force matcher through ref parameters,
 * and LogToFile sends prefixed messages to an NLog logger at one of three levels.
 */
using BitMiracle.LibTiff.Classic;
using Emgu.CV;
using Emgu.CV.Features2D;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Microsoft.Win32;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Policy;
using System.Windows.Controls;
using NLog;

namespace IndigoStitcher
{
    public static class Tools
    {
        /// <summary>
        /// Create filepath for new images
        /// </summary>
        /// <param name="BaseDirectory"></param>
        /// <param name="ImagePrefix"></param>
        /// <param name="ImageNumber"></param>
        /// <param name="imgType"></param>
        /// <returns></returns>
        public static string ImageSavePathCreator(string BaseDirectory, string ImagePrefix, int ImageNumber, Enums.ImgType imgType, bool Create = false, bool isJPEG = false)
        {
            // The path is BaseDirectory, then the prefix, a six-digit zero-padded number, a dot
            // and the ImgType member name. For example, "C:\out", "img", 42 and bmp give
            // "C:\out\img000042.bmp". PadLeft never truncates, so 1234567 keeps all seven digits.
            string _sImageSavePath = BaseDirectory + "\\" + ImagePrefix + ImageNumber.ToString().PadLeft(6, '0') + "." + Enum.GetName(typeof(Enums.ImgType), imgType);

            // isJPEG replaces the extension with ".jpeg" whatever imgType is. The folder is
            // created only when Create is true, and the file itself is not touched.
            if (isJPEG) _sImageSavePath = BaseDirectory + "\\" + ImagePrefix + ImageNumber.ToString().PadLeft(6, '0') + ".jpeg";
            if (!System.IO.Directory.Exists(BaseDirectory + "\\") && Create)
                System.IO.Directory.CreateDirectory(BaseDirectory + "\\");

            return _sImageSavePath;
        }

        /// <summary>
        /// Create directories when needed for writing files
        /// </summary>
        /// <param name="Folder"></param>
        /// <param name="Create"></param>
        /// <returns></returns>
        public static bool CheckIfFolderExists(string Folder, bool Create = false)
        {
            // The result is whether the folder existed before any creation. So a call with Create
            // true on a missing folder creates it and still returns false.
            bool _bExists = System.IO.Directory.Exists(Folder);
            if (!_bExists & Create)
            {
                System.IO.Directory.CreateDirectory(Folder);
            }

            return _bExists;
        }

        /// <summary>
        /// Get image count from a list of lists
        /// </summary>
        /// <param name="Images"></param>
        /// <returns></returns>
        public static int GetImageCountFromList(List<List<string>> Images)
        {
            int _iReturn = 0;
            // Sums the lengths of the inner lists; for example, rows of 3, 3 and 1 paths give 7.
            foreach (List<string> l in Images)
            {
                _iReturn += l.Count();
            }

            return _iReturn;
        }

        /// <summary>
        /// Get a list of all the image files in a folder
        /// </summary>
        /// <param name="Folder"></param>
        /// <returns></returns>
        public static List<string> GetImageFiles(string Folder)
        {
            // Only the top level is searched, and EndsWith here is case-sensitive, so a file
            // ending in .JPG or .Tif is not returned. The order is whatever the file system
            // yields, which is why callers sort.
            IEnumerable<string> _imageFiles = Directory.EnumerateFiles(Folder, "*.*", SearchOption.TopDirectoryOnly)
                          .Where(s => s.EndsWith(".jpg")
                              || s.EndsWith(".bmp")
                              || s.EndsWith(".tif")
                              || s.EndsWith(".tiff")
                              || s.EndsWith(".jpeg"));

            return _imageFiles.ToList();
        }

        /// <summary>
        /// Get a list of all the images from the beginning and end of each folder, clearten image overlaps
        /// </summary>
        /// <param name="Folders"></param>
        /// <param name="FeatureMatchImages"></param>
        /// <param name="SplitImages"></param>
        /// <returns></returns>
        public static bool GetImagestoFeatureMatch(string[] Folders, ref List<List<string>> FeatureMatchImages, ref List<List<string>> SplitImages, bool isReversed = false)
        {
            bool _bReturn = true;

            // Both ref lists are replaced rather than appended to, so any earlier contents held by
            // the caller are dropped.
            FeatureMatchImages = new List<List<string>>();
            SplitImages = new List<List<string>>();

            foreach (string Folder in Folders)
            {
                List<string> _Images = GetImageFiles(Folder);
                // Sorting compares whole path strings, so names need fixed-width numbers, like
                // those from ImageSavePathCreator, for 10 to come after 9.
                _Images.Sort();
                SplitImages.Add(_Images);
                Console.WriteLine("Image files found in " + Folder);
            }


            // Each folder's images are flipped first, then the folder order. Pairing below still
            // runs from the end of one list to the start of the next in this new order.
            if (isReversed)
            {
                foreach (List<string> l in SplitImages)
                {
                    l.Reverse();
                }
                SplitImages.Reverse();
            }

            // Each adjacent pair of folders gives one pair of paths, so n folders give n-1 pairs
            // and a single folder gives none. With A=[a1,a2] and B=[b1,b2], the normal order gives
            // [a2,b1] and the reversed order gives [b1,a2]. Every folder needs at least one image,
            // because ElementAt on an empty list throws and nothing here catches it.
            for (int i = 0; i < (SplitImages.Count() - 1); i++)
            {
                if (!isReversed)
                {
                    FeatureMatchImages.Add(new List<string>()
                    { SplitImages.ElementAt(i).ElementAt(SplitImages.ElementAt(i).Count() - 1),
                    SplitImages.ElementAt(i + 1).ElementAt(0) });
                }
                else
                {
                    FeatureMatchImages.Add(new List<string>()
                {SplitImages.ElementAt(i).ElementAt(SplitImages.ElementAt(i).Count() - 1),
                SplitImages.ElementAt(i + 1).ElementAt(0) });
                }
            }

            // Always true; failures appear only as exceptions.
            return _bReturn;
        }

        /// <summary>
        /// Images that are each own image tile, map out the folders into a list of rows and columns with their paths
        /// </summary>
        /// <param name="ParentPath"></param>
        /// <param name="ImagesPerRow"></param>
        /// <param name="Reverse"></param>
        /// <param name="Reverse2"></param>
        /// <param name="RestrictRows"></param>
        /// <returns></returns>
        public static List<List<string>> GetRowPaths(string ParentPath, int ImagesPerRow, bool Reverse = false, bool Reverse2 = false, int RestrictRows = -1)
        {
            List<string> _slImagesFolder = new List<string>();
            Console.WriteLine("Loading Images...");
            foreach (string file in GetImageFiles(ParentPath))
            {
                Console.WriteLine(file);
                _slImagesFolder.Add(file);
            }
            // Rows are filled from this sorted list, so which row an image lands in follows
            // file-name order.
            _slImagesFolder.Sort();

            List<List<string>> _slReturn = new List<List<string>>();
            int _iRow = 0;
            int _iCol = 0;

            // Row 0 exists before the loop, so an empty folder yields one empty row rather than
            // none.
            _slReturn.Add(new List<string>());
            for (int i = 0; i < _slImagesFolder.Count(); i++)
            {
                // A new row starts once the current row holds ImagesPerRow paths; for example, 7
                // images with 3 per row give rows of 3, 3 and 1.
                if (_iCol >= ImagesPerRow)
                {
                    _slReturn.Add(new List<string>());
                    Console.WriteLine("New row " + _iRow.ToString() + " added");
                    _iRow++;
                    _iCol = 0;
                }

                _slReturn[_iRow].Add(_slImagesFolder[i]);
                Console.WriteLine("Row " + _iRow.ToString() + " image added :" + _slImagesFolder[i]);
                _iCol++;
            }

            // Trimming happens before either reversal, so it keeps the first RestrictRows rows in
            // file order. Values of -1, zero or below keep all rows.
            if (RestrictRows != -1 && RestrictRows > 0)
            {
                _slReturn = _slReturn.Take(RestrictRows).ToList();
            }

            // Reverse flips the images within each row, and Reverse2 below flips the order of the
            // rows. The two can be combined.
            if (Reverse)
            {
                foreach (List<string> l in _slReturn)
                    l.Reverse();
            }


            if (Reverse2)
                _slReturn.Reverse();

            return _slReturn;
        }

        /// <summary>
        /// Create a point detectors for Feature2D
        /// </summary>
        /// <param name="featureFinders"></param>
        /// <param name="Detector"></param>
        /// <param name="Matcher"></param>
        public static void GetFeatureMatcher(Enums.FeatureFinders featureFinders, ref Feature2D Detector, ref BFMatcher Matcher)
        {
            // Only the AKAZE case uses this descriptor type.
            AKAZE.DescriptorType descriptorType = Emgu.CV.Features2D.AKAZE.DescriptorType.Mldb;
            // The binary descriptors (ORB, AKAZE with MLDB, BRISK) are matched by Hamming
            // distance, and the floating-point SIFT descriptor by L2. Pairing a detector with the
            // other norm would give meaningless distances.
            switch (featureFinders)
            {
                case Enums.FeatureFinders.ORB:
                    Detector = new ORB(3000, 1.2f, 8, 31, 0, 2, ORB.ScoreType.Harris, 31, 20);
                    Matcher = new BFMatcher(Emgu.CV.Features2D.DistanceType.Hamming);
                    break;
                case Enums.FeatureFinders.AKAZE:
                    Detector = new AKAZE(descriptorType, 0, 3, 0.001f, 4, 4, KAZE.Diffusivity.PmG2);
                    Matcher = new BFMatcher(Emgu.CV.Features2D.DistanceType.Hamming);
                    break;
                case Enums.FeatureFinders.BRISK:
                    Detector = new Brisk(30, 3, 1.0f);
                    Matcher = new BFMatcher(Emgu.CV.Features2D.DistanceType.Hamming);
                    break;
                // The SURF option builds a SIFT detector.
                case Enums.FeatureFinders.SURF:
                    Detector = new SIFT(0, 3, 0.04, 10, 1.6);
                    Matcher = new BFMatcher(Emgu.CV.Features2D.DistanceType.L2);
                    break;
                // Any other value leaves both ref arguments as they were.
                default:
                    break;

            }
        }

        /// <summary>
        /// Could use some work, but for now as long as NLog is installed, it will log to the log location
        /// </summary>
        /// <param name="logger"></param>
        /// <param name="logLevel"></param>
        /// <param name="From"></param>
        /// <param name="message"></param>
        public static void LogToFile(Logger logger, LogLevels logLevel, string From, string message, RichTextBox loggerOut=null)
        {
            // With a null logger the call does nothing.
            if (logger != null)
            {
                // Each message is written as "[From] message" so the calling component can be read
                // from the log line.
                String msgTosave = "[" + From + "] " + message;
                // Only the three LogLevels values are handled; any other value logs nothing.
                switch (logLevel)
                {
                    case LogLevels.Info:
                        {
                            logger.Info(msgTosave);
                            break;
                        }
                    case LogLevels.Warning:
                        {
                            logger.Warn(msgTosave);
                            break;
                        }
                    case LogLevels.Error:
                        {
                            logger.Error(msgTosave);
                            break;
                        }
                }

            }
        }

        /// <summary>
        /// Groups the save type, folder, file-name prefix and distance per pixel. The constructor
        /// assigns all four fields, replacing their initial values.
        /// </summary>
        public class ImageSaveDetails
        {
            public Enums.ImgType ImageSaveType = Enums.ImgType.bmp;
            public string SaveFolder = "";
            public string ImagePrefix = "";
            public double DistancePerPixel = -2;

            public ImageSaveDetails(Enums.ImgType SaveType, string SavePath, string Prefix, double DistancePerPixel)
            {
                this.ImageSaveType = SaveType;
                this.SaveFolder = SavePath;
                this.ImagePrefix = Prefix;
                this.DistancePerPixel = DistancePerPixel;
            }
        }
        /// <summary>
        /// Chooses which logger method LogToFile calls: Info, Warn or Error.
        /// </summary>
        public enum LogLevels
        {
            Info,
            Warning,
            Error
        }
    }
}
