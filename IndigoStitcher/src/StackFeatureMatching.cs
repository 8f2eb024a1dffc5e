/*
 * Loads lists of grayscale images from folders, matches features between consecutive images to
 * bring them into one frame, and writes the aligned or merely resized images to disk. A static
 * helper shifts and overlays colour images. LoadImages must run before AlignExisitingStacks,
 * because it fills the FeatureMatchImages pairs and ImageStackImages stacks that method reads;
 * alignStack takes its list directly instead. Both align paths call AlignZ, which resizes,
 * equalises with CLAHE, matches through ToolsOpenCV.FeatureMatch and warps the second image onto
 * the first. It keeps the points and sizes in a FeatureProperties so the same transform can be
 * reapplied to other images. BackgroundStackAlignment runs either path on StackSaver and raises
 * BackgroundWorkerImagesSaved when done, while AlignZTest builds a side-by-side preview in
 * CurrentImage and raises GUIUpdateNeeded.
 */
using Emgu.CV;
using Emgu.CV.Features2D;
using Emgu.CV.Stitching;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using static IndigoStitcher.ZAxisFeatureMatcher;
using static IndigoStitcher.Enums;

namespace IndigoStitcher
{
    /// <summary>
    /// Detector and bFMatcher live on the instance and are passed by reference to
    /// Tools.GetFeatureMatcher on each align call, so whatever that call assigns stays here for
    /// later calls.
    /// </summary>
    public  class ZAxisFeatureMatcher
    {
        public delegate void GUIUpdate();
        public event GUIUpdate GUIUpdateNeeded;
        /// <summary>
        /// Raises GUIUpdateNeeded only when a handler is attached. AlignZTest calls it after
        /// CurrentImage holds the new preview, so a handler can read the preview straight away.
        /// </summary>
        protected virtual void GUIUpdateRequired()
        {
            if (GUIUpdateNeeded != null)
            {
                GUIUpdateNeeded();
            }
        }
        public delegate void FinishedSaving();
        public event FinishedSaving BackgroundWorkerImagesSaved;
        /// <summary>
        /// Called from the worker's completion handler after its DoWork and RunWorkerCompleted
        /// handlers are detached, so a handler of this event may start another run without doubling
        /// them.
        /// </summary>
        protected virtual void UpdateWorkerSaved()
        {
            BackgroundWorkerImagesSaved?.Invoke();
        }

        /// <summary>
        /// Settings read on every align call. Resize is the scale given to Image.Resize,
        /// UsePerspectiveWarping and warperColour go to ToolsOpenCV.ApplyZTransform, and
        /// FeatureFinderType is handed to Tools.GetFeatureMatcher.
        /// </summary>
        public class Properties
        {
            public double Resize = 0.5;
            public bool useWarper = false;
            public Enums.FeatureFinders FeatureFinderType = Enums.FeatureFinders.SURF;
            public bool ShowCVImages = false;
            public Enums.GrayColours warperColour = Enums.GrayColours.White;
            public bool UsePerspectiveWarping = false;
            public Properties(double ImageResize, bool Warper, Enums.FeatureFinders SelectedFeatureFinder, Enums.GrayColours grayColours, bool ShowImages, bool Warp)
            {
                warperColour = grayColours;
                Resize = 1;
                useWarper = Warper;
                FeatureFinderType = SelectedFeatureFinder;
                ShowCVImages = ShowImages;
                UsePerspectiveWarping = Warp;
            }
        }
        /// <summary>
        /// Read on each call rather than copied, so a change between runs applies to the next
        /// alignment.
        /// </summary>
        public Properties MatcherPropeties;
        private Feature2D Detector;
        /// <summary>
        /// Brute-force matcher using L2 distance, the norm that suits float descriptors such as
        /// SURF's. It is passed by reference, so Tools.GetFeatureMatcher can replace it.
        /// </summary>
        private BFMatcher bFMatcher = new BFMatcher(DistanceType.L2);
        /// <summary>
        /// One entry per successful pair in AlignExisitingStacks, kept in pair order, so entry i-1
        /// holds the transform for stack i. Only LoadImages clears it. alignStack declares a local
        /// of the same name and never touches this field.
        /// </summary>
        private List<FeatureProperties> CurrentMatchArray = new List<FeatureProperties>();
        /// <summary>
        /// Filled by Tools.GetImagestoFeatureMatch. Each inner list is read as a pair at indexes 0
        /// and 1, and after the first pair only the index 1 image is loaded for matching.
        /// </summary>
        private List<List<string>> FeatureMatchImages = new List<List<string>>();
        /// <summary>
        /// One inner list of image paths per stack. Stack 0 is only resized, and stack i is warped
        /// with the transform of pair i-1.
        /// </summary>
        private List<List<string>> ImageStackImages = new List<List<string>>();
        /// <summary>
        /// Preview written by AlignZTest: the equalised first image and the warped second image
        /// side by side.
        /// </summary>
        public Image<Gray, byte> CurrentImage = new Image<Gray, byte>(30, 30);
        /// <summary>
        /// Set by LoadImages, passed to GetImagestoFeatureMatch, and used by AlignExisitingStacks
        /// to number saved files from the end.
        /// </summary>
        private bool isReversed = false;
        /// <summary>
        /// Shared by every background run. RunWorkerAsync throws while the worker is still busy, so
        /// only one run can be in progress at a time.
        /// </summary>
        public BackgroundWorker StackSaver = new BackgroundWorker();
        public Logger logger = null;
        /// <summary>
        /// Logger is optional and is handed unchanged to every Tools.LogToFile call.
        /// </summary>
        public ZAxisFeatureMatcher(Properties MatchProperties, Logger Logger = null)
        {
            MatcherPropeties = MatchProperties;
            logger = Logger;

        }
        /// <summary>
        /// Holds one pair's transform so it can be reapplied. FeaturePoints and vp_Points are the
        /// destination and anchor points from FeatureMatch, ImageSizes the sizes of the two images
        /// after resizing, and ComputedDuoImages the two source paths.
        /// </summary>
        public class FeatureProperties
        {
            public PointF[] FeaturePoints = new PointF[0];
            public VectorOfPoint vp_Points = new VectorOfPoint();
            public List<string> TransformImages = new List<string>();
            public string[] ComputedDuoImages = new string[2];
            public Size[] ImageSizes = new Size[] { new Size(0, 0), new Size(0, 0) };
            public FeatureProperties()
            {

            }
        }
        /// <summary>
        /// Returns true only when there is at least one folder, every folder exists, and
        /// Tools.GetImagestoFeatureMatch does not throw. Reverse is stored for later numbering.
        /// </summary>
        public bool LoadImages(List<string> Folders, bool Reverse, bool ReverseStack = false)
        {
            bool Completed = false;


            isReversed = Reverse;


            // Cleared before any check, so a failed load leaves no pairs, stacks or transforms
            // from an earlier call.
            CurrentMatchArray = new List<FeatureProperties>();
            FeatureMatchImages = new List<List<string>>();
            ImageStackImages = new List<List<string>>();
            Tools.LogToFile(logger, Tools.LogLevels.Info,"Z Axis Feature Finder", "Loading Images...");

            // The first missing folder ends the check with Completed false. An empty list leaves
            // it false.
            foreach (string Folder in Folders)
            {
                if (Tools.CheckIfFolderExists(Folder))
                {
                    Completed = true;
                    Console.WriteLine("Folder " + Folder + " found");
                }
                else
                {
                    Completed = false;
                    Console.WriteLine("Error checking if folder exists" + Folder);
                    Tools.LogToFile(logger, Tools.LogLevels.Error, "Z Axis Feature Finder", "Folder does not exist/error checing :" + Folder);
                    break;
                }
            }

            if (Completed)
            {
                Completed = false;
                try
                {
                    // The lists are passed by reference, so the helper fills or replaces the
                    // fields themselves.
                    Tools.GetImagestoFeatureMatch(Folders.ToArray(), ref FeatureMatchImages, ref ImageStackImages, isReversed);
                    Console.WriteLine("Getting images to feature match");
                    Tools.LogToFile(logger, Tools.LogLevels.Info, "Z Axis Feature Finder", Folders.Count().ToString() + " Image folders found");
                    Completed = true;
                }
                catch (Exception ex)
                {
                    Completed = false;
                    Console.WriteLine("Error feature matching");
                    Tools.LogToFile(logger, Tools.LogLevels.Error, "Z Axis Feature Finder", "Error getting images to feature match: " + ex.ToString());
                }

            }
            else
            {
                Completed = false;
                Tools.LogToFile(logger, Tools.LogLevels.Error, "Z Axis Feature Finder", "Load Images Failed");
            }
            return Completed;
        }
        /// <summary>
        /// Align and store the images on a background worker to keep app responsive
        /// </summary>
        /// <param name="saveDetails"></param>
        /// <param name="JustMerge"></param>
        /// <param name="images"></param>
        /// <param name="IsOneFolder"></param>
        public void BackgroundStackAlignment(Tools.ImageSaveDetails saveDetails, bool JustMerge, List<string> images = null, bool IsOneFolder = false)
        {

            Tools.LogToFile(logger, Tools.LogLevels.Info,"Z Axis Feature Finder", "Process started...");
            // The handlers are attached on each call and removed in StackSaver_RunWorkerCompleted,
            // so runs made one after another do not add duplicate handlers.
            StackSaver.DoWork += StackSaver_DoWork;
            StackSaver.RunWorkerCompleted += StackSaver_RunWorkerCompleted;
            // Required by the ReportProgress calls in the align loops; BackgroundWorker throws
            // InvalidOperationException from ReportProgress when this is false.
            StackSaver.WorkerReportsProgress = true;
            // IsOneFolder picks the path in StackSaver_DoWork: true aligns the images list given
            // here, false aligns the pairs and stacks loaded by LoadImages.
            StackSaver.RunWorkerAsync(new BackgroundWorkerDetails(saveDetails, JustMerge, images, IsOneFolder));
        }
        /// <summary>
        /// removes background worker events and involves callback.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void StackSaver_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {


            StackSaver.DoWork -= StackSaver_DoWork;
            StackSaver.RunWorkerCompleted -= StackSaver_RunWorkerCompleted;

            UpdateWorkerSaved();
        }
        /// <summary>
        /// Bundles the arguments into one object, because DoWork receives a single Argument.
        /// </summary>
        public class BackgroundWorkerDetails
        {
            public Tools.ImageSaveDetails SaveDetails;
            public bool JustMerge = false;
            public bool isOneFolder = false;
            public List<string> Images = new List<string>();

            public BackgroundWorkerDetails(Tools.ImageSaveDetails saveDetails, bool justMerge, List<string> images = null, bool IsOneFolder = false)
            {
                SaveDetails = saveDetails;
                JustMerge = justMerge;
                isOneFolder = IsOneFolder;
                // Stays null unless a list is passed, and only the one-folder path reads it.
                Images = images;
            }


        }
        /// <summary>
        /// Runs on the worker thread. Exceptions from the align calls are caught here, so
        /// RunWorkerCompleted sees no Error and BackgroundWorkerImagesSaved is still raised after a
        /// failure. The align methods' return values are discarded.
        /// </summary>
        private void StackSaver_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                BackgroundWorkerDetails arg = e.Argument as BackgroundWorkerDetails;

                if (!arg.isOneFolder)
                {
                    Tools.LogToFile(logger, Tools.LogLevels.Info, "Z Axis Feature Finder", "Folder based align stacks invoked");
                    AlignExisitingStacks(arg.SaveDetails, arg.JustMerge, StackSaver);
                }
                else
                {
                    Tools.LogToFile(logger, Tools.LogLevels.Info, "Z Axis Feature Finder", "Stack based align stacks invoked");
                    alignStack(arg.Images, arg.SaveDetails, arg.JustMerge, StackSaver);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error : " + ex.ToString());
                System.Windows.MessageBox.Show("Error completing stack merge", "Error");
                Tools.LogToFile(logger, Tools.LogLevels.Error, "Z Axis Feature Finder", "Error in stack saver : " + ex.ToString());
            }

        }
        /// <summary>
        /// Aligns the images of one list in sequence. Each image is matched to the previous aligned
        /// output, so every image lands in the frame of the first one. The first image is saved as
        /// the reference, and every later one once it is aligned.
        /// </summary>
        public bool alignStack(List<string> StackList, Tools.ImageSaveDetails saveDetails, bool JustMerge, BackgroundWorker backgroundWorker = null)
        {
            bool success = false;
            // Divisor for the progress reports. The loops do not run on an empty list, so it is
            // never zero where it is used.
            int TotalCount = StackList.Count();
            int ImgCount = 0;
            // Empty placeholder that is replaced by each output image and disposed at the end.
            Image<Gray, Byte> FinalImage = new Image<Gray, byte>(0, 0);
            // This local hides the field of the same name, so the fallback below reuses only
            // transforms found during this call.
            List<FeatureProperties> CurrentMatchArray = new List<FeatureProperties>();
            if (!JustMerge)
            {
                
                Image<Gray, Byte> ImageA = new Image<Gray, byte>(0, 0);
                Image<Gray, Byte> ImageB = new Image<Gray, byte>(0, 0);
                // Runs Count - 1 times, once per adjacent pair, so a one-image list saves nothing
                // on this path.
                for (int i = 0; i < StackList.Count() - 1; i++)
                {

                    bool ResizeA = true;
                    bool ReizeB = true;

                    if (i == 0)
                    {
                        // Only the first pass loads ImageA from disk. Later passes keep the
                        // previous aligned output in ImageA, which chains each alignment onto the
                        // last.
                        ImageA = new Image<Gray, byte>(StackList[i]);
                        ImageB = new Image<Gray, byte>(StackList[i + 1]);
                        // The reference is saved at the scale the aligned images come out in.
                        ImageA.Resize(MatcherPropeties.Resize, Emgu.CV.CvEnum.Inter.Area).Save(Tools.ImageSavePathCreator(saveDetails.SaveFolder, saveDetails.ImagePrefix, ImgCount++, saveDetails.ImageSaveType, true, false));
                    }
                    else
                    {
                        ImageB = new Image<Gray, byte>(StackList[i + 1]);
                    }

                    Console.WriteLine("Feature matching Z");
                    Tools.LogToFile(logger,Tools.LogLevels.Info, "Stack alignment", "Feature matching {" + StackList[i] + "," + StackList[i + 1] + "}");

                    FeatureProperties FindOut = new FeatureProperties();
                    // AlignZ returns null when matching fails or throws. On success it fills
                    // FindOut's points and sizes through the ref arguments.
                    Image<Gray, byte> FeatureMatchedImage = AlignZ(ImageA, ImageB, ref FindOut.FeaturePoints, ref FindOut.vp_Points, ref FindOut.ImageSizes, new bool[] { ResizeA, ReizeB });
                    if (FeatureMatchedImage != null)
                    {
                        ImageA = FeatureMatchedImage;
                        FindOut.ComputedDuoImages = new string[] { StackList[i], StackList[i + 1] };
                        CurrentMatchArray.Add(FindOut);
                        
                        try
                        {
                            FinalImage = FeatureMatchedImage;
                        }
                        catch(Exception ex)
                        {
                            Tools.LogToFile(logger, Tools.LogLevels.Error, "Stack alignment", "Error processing image : " + ex.ToString());
                        }
                        try
                        {

                            // ImgCount was already advanced past the reference, so pair i is saved
                            // under index i + 1. For example, pair 0 saves as 1, its loop end
                            // makes ImgCount 2, and pair 1 saves as 2.
                            FinalImage.Save(Tools.ImageSavePathCreator(saveDetails.SaveFolder, saveDetails.ImagePrefix, ImgCount, saveDetails.ImageSaveType,true,false));

                        }
                        catch (Exception)
                        {
                            Tools.LogToFile(logger, Tools.LogLevels.Error, "Stack alignment", "Error Feature matching {" + StackList[i] + "," + StackList[i + 1] + "}");
                        }
                    }
                    else
                    {
                        // When matching fails, the last transform is reused. With none yet, the
                        // pair cannot use interpolation and is only logged.
                        try
                        {
                            if (CurrentMatchArray.Count() != 0)
                            {

                                // The copy is added last, so the CurrentMatchArray.Last() reads
                                // below use the transform that was reused.
                                CurrentMatchArray.Add(CurrentMatchArray.Last());
                                Tools.LogToFile(logger, Tools.LogLevels.Error, "Stack alignment", "Error aligning {" + StackList[i] + "," + StackList[i + 1] + "} interplation used");
                                // The fallback warps ImageB with the stored points and sizes and
                                // runs no new match. ImageA keeps the last good alignment, so the
                                // next pair is matched against it.
                                FinalImage = ToolsOpenCV.ApplyZTransform(CurrentMatchArray.Last().ImageSizes[0], CurrentMatchArray.Last().ImageSizes[1], ImageB, CurrentMatchArray.Last().vp_Points, CurrentMatchArray.Last().FeaturePoints, MatcherPropeties.UsePerspectiveWarping, MatcherPropeties.warperColour);
                                try
                                {
                                    FinalImage.Save(Tools.ImageSavePathCreator(saveDetails.SaveFolder, saveDetails.ImagePrefix, ImgCount, saveDetails.ImageSaveType,true,false));
                                }
                                catch(Exception ex)
                                {
                                    Tools.LogToFile(logger, Tools.LogLevels.Error, "Stack alignment", "Error saving image ["+saveDetails.ImagePrefix+"] : " + ex.ToString());
                                }
                            }
                            else
                            {
                                // Nothing is saved for this pair, but ImgCount still advances at
                                // the loop end, so this index is missing from the output
                                // numbering.
                                success = false;
                                Tools.LogToFile(logger, Tools.LogLevels.Error, "Stack alignment", "Error aligning {" + StackList[i] + "," + StackList[i + 1] + "} cannot use interpolation");
                            }
                        }
                        catch
                        {
                            Tools.LogToFile(logger, Tools.LogLevels.Error, "Stack alignment", "Error aligning {" + StackList[i] + "," + StackList[i + 1] + "} cannot use interpolation");
                        }
                    }
                    // Runs on every pass so that images replaced inside the loop can be collected
                    // before the next pair is loaded.
                    GC.Collect();
                    if (backgroundWorker != null)
                    {
                        // Progress reaches ImgCount * 100 / TotalCount. For 10 images the last
                        // report is 9 * 100 / 10 = 90, never 100.
                        backgroundWorker.ReportProgress(ImgCount * 100 / TotalCount);
                    }
                    ImgCount++;
                }

                ImageA.Dispose();
                ImageB.Dispose();
                GC.Collect();

            }
            // Exactly one of the two blocks runs, because JustMerge does not change inside the
            // method.
            if (JustMerge)
            {
                // Every image is resized and saved under the next index.
                for (int i = 0; i < StackList.Count(); i++)
                {
                    try
                    {
                        // If loading fails, FinalImage keeps the last image loaded, or the empty
                        // placeholder for the first one, and the save below writes that under this
                        // index.
                        FinalImage = new Image<Gray, byte>(StackList[i]);
                        FinalImage = FinalImage.Resize(MatcherPropeties.Resize, Emgu.CV.CvEnum.Inter.Area);

                    }
                    catch (Exception ex)
                    {
                        Tools.LogToFile(logger, Tools.LogLevels.Error, "Stack alignment", "Error processing image : "+ex.ToString());
                    }


                    try
                    {

                        FinalImage.Save(Tools.ImageSavePathCreator(saveDetails.SaveFolder, saveDetails.ImagePrefix, ImgCount, saveDetails.ImageSaveType, true, false));
                    }
                    catch (Exception ex)
                    {
                        Tools.LogToFile(logger, Tools.LogLevels.Error, "Stack alignment", "Error saving image [" + saveDetails.ImagePrefix + "] : " + ex.ToString());
                    }
                    if (backgroundWorker != null)
                    {
                        backgroundWorker.ReportProgress(ImgCount * 100 / TotalCount);
                    }
                    ImgCount++;
                    GC.Collect();
                }
            }

            FinalImage.Dispose();
            GC.Collect();
            return success;
        }

        /// <summary>
        /// Works in two phases. First it chains AlignZ across FeatureMatchImages to build one
        /// transform per pair in the CurrentMatchArray field. Then it loads every image of every
        /// stack, warps stack i with transform i-1 and saves it under a running counter. LoadImages
        /// must run before each call, because only it clears the field and transforms are read by
        /// index. With JustMerge the matching phase is skipped and images are only resized.
        /// </summary>
        public bool AlignExisitingStacks(Tools.ImageSaveDetails saveDetails, bool JustMerge, BackgroundWorker backgroundWorker = null)
        {
            // Starts true so that with JustMerge the saving phase runs without any matching.
            bool success = true;

            if (!JustMerge)
            {
                Image<Gray, Byte> ImageA = new Image<Gray, byte>(0, 0);
                Image<Gray, Byte> ImageB = new Image<Gray, byte>(0, 0);
                foreach (List<string> images in FeatureMatchImages)
                {
                    Tools.LogToFile(logger, Tools.LogLevels.Info, "Stack Alignment", "Feature Pair = {" + images[0] + "," + images[1] + "}");
                }


                // For each later pair, the index 1 image is matched against the previous aligned
                // output, so every stack ends up in the frame of the first stack.
                for (int i = 0; i < FeatureMatchImages.Count(); i++)
                {

                    bool ResizeA = true;
                    bool ReizeB = true;

                    if (i == 0)
                    {
                        ImageA = new Image<Gray, byte>(FeatureMatchImages[i][0]);
                        ImageB = new Image<Gray, byte>(FeatureMatchImages[i][1]);
                        System.Console.WriteLine(FeatureMatchImages[i][0]);
                        System.Console.WriteLine(FeatureMatchImages[i][1]);
                    }
                    else
                    {
                        ImageB = new Image<Gray, byte>(FeatureMatchImages[i][1]);
                    }

                    Console.WriteLine("Feature matching Z");
                    FeatureProperties FindOut = new FeatureProperties();
                    Image<Gray, byte> FeatureMatchedImage = null;
                    

                    FeatureMatchedImage = AlignZ(ImageA, ImageB, ref FindOut.FeaturePoints, ref FindOut.vp_Points, ref FindOut.ImageSizes, new bool[] { ResizeA, ReizeB });
                    Tools.LogToFile(logger, Tools.LogLevels.Info, "Stack alignment", "Feature matching {" + FeatureMatchImages[i][0] + "," + FeatureMatchImages[i][1] + "}");
                    if (FeatureMatchedImage != null)
                    {

                        ImageA = FeatureMatchedImage;
                        FindOut.ComputedDuoImages = new string[] { FeatureMatchImages[i][0], FeatureMatchImages[i][1] };
                        // Appended in pair order, so every stack after the first needs an entry
                        // here or the index i - 1 read below goes out of range.
                        CurrentMatchArray.Add(FindOut);
                        success = true;

                    }
                    else
                    {
                        // A failed pair stops the matching, so success stays false and no stack
                        // is warped with another stack's transform.
                        success = false;
                        Tools.LogToFile(logger, Tools.LogLevels.Error, "Stack alignment", "Error Feature matching ");
                        break;
                    }
                }
                ImageA.Dispose();
                ImageB.Dispose();
                GC.Collect();
            }

            if (success)
            {
                int counter = 0;
                Image<Gray, byte> TransformedImage = new Image<Gray, byte>(0, 0);
                int count = 0;
                // count is the total number of images across all stacks. It is used as the
                // progress divisor and for reversed numbering, and it cannot be zero inside the
                // loop that uses it.
                foreach (List<string> images in ImageStackImages)
                {
                    foreach (string image in images)
                    {
                        count++;

                    }
                }
                for (int i = 0; i < ImageStackImages.Count(); i++)
                {
                    foreach (string image in ImageStackImages[i])
                    {
                        if (!JustMerge)
                        {
                            // The image is resized first and then warped with transform i-1, whose
                            // sizes AlignZ recorded after the same resize.
                            if (i > 0)
                            {
                                Console.WriteLine("Applying Stack");
                                TransformedImage = new Image<Gray, byte>(image);
                                TransformedImage = TransformedImage.Resize(MatcherPropeties.Resize, Emgu.CV.CvEnum.Inter.Area);
                                TransformedImage = ToolsOpenCV.ApplyZTransform(CurrentMatchArray[i - 1].ImageSizes[0], CurrentMatchArray[i - 1].ImageSizes[1], TransformedImage, CurrentMatchArray[i - 1].vp_Points, CurrentMatchArray[i - 1].FeaturePoints, MatcherPropeties.UsePerspectiveWarping, MatcherPropeties.warperColour);
                            }
                            else
                            {
                                Console.WriteLine("Applying Stack");
                                TransformedImage = new Image<Gray, byte>(image);
                                TransformedImage = TransformedImage.Resize(MatcherPropeties.Resize, Emgu.CV.CvEnum.Inter.Area);
                            }
                        }
                        else
                        {
                            TransformedImage = new Image<Gray, byte>(image);
                            TransformedImage = TransformedImage.Resize(MatcherPropeties.Resize, Emgu.CV.CvEnum.Inter.Area);
                        }
                        try
                        {
                            if (!isReversed)
                            {
                                TransformedImage.Save(Tools.ImageSavePathCreator(saveDetails.SaveFolder, saveDetails.ImagePrefix, counter, saveDetails.ImageSaveType, true, false));

                            }
                            else
                            {
                                // Reversed numbering counts down from count. With 10 images,
                                // counter 0 to 9 saves as 10 down to 1, so the indexes run from 1
                                // to count rather than from 0.
                                TransformedImage.Save(Tools.ImageSavePathCreator(saveDetails.SaveFolder, saveDetails.ImagePrefix, (count - counter), saveDetails.ImageSaveType, true, false));
                            }
                        }
                        catch (Exception ex)            
                        
                        {
                            Tools.LogToFile(logger,Tools.LogLevels.Error, "Stack alignment", "Error saving image ["+saveDetails.ImagePrefix+counter+"] : "+ex.ToString() );
                        }

                        if (backgroundWorker != null)
                        {
                            // The last report is (count - 1) * 100 / count, so it stays below 100.
                            backgroundWorker.ReportProgress(counter * 100 / count);
                        }
                        counter++;
                        GC.Collect();
                    }
                }
                TransformedImage.Dispose();
            }
            return success;
        }

        /// <summary>
        /// Z Axis Align test to calibrate settings to find a good feature match
        /// </summary>
        /// <param name="Image1Path"></param>
        /// <param name="Image2Path"></param>
        public bool AlignZTest(string Image1Path, string Image2Path)
        {
            Tools.LogToFile(logger, Tools.LogLevels.Info,"Z Axis Feature Finder", "Begining Z align test {" + Image1Path + "," + Image2Path + "}");

            bool Success = false;
            try
            {

                // Hands the current FeatureFinderType to Tools.GetFeatureMatcher, with the
                // detector and matcher passed by reference, before every test.
                Tools.GetFeatureMatcher(MatcherPropeties.FeatureFinderType, ref Detector, ref bFMatcher);

                VectorOfPoint AnchorPoints;

                PointF[] destPts;

                Image<Gray, Byte> Image1 = new Image<Gray, Byte>(Image1Path);
                Image<Gray, Byte> Image2 = new Image<Gray, Byte>(Image2Path);
                Image1 = Image1.Resize(MatcherPropeties.Resize, Emgu.CV.CvEnum.Inter.Area);
                Image2 = Image2.Resize(MatcherPropeties.Resize, Emgu.CV.CvEnum.Inter.Area);

                // Contrast-limited histogram equalisation applied in place, with clip limit 2.0 on
                // an 8 by 8 tile grid. It evens out local brightness before detection, and the
                // equalised images are also what gets warped and shown.
                CvInvoke.CLAHE(Image1, 2.0, new Size(8, 8), Image1);
                CvInvoke.CLAHE(Image2, 2.0, new Size(8, 8), Image2);

                destPts = new PointF[] { };//Find the Points to match

                // Image2 is matched against Image1, and destPts is filled through the ref
                // argument. A null result is logged as not enough features.
                AnchorPoints = ToolsOpenCV.FeatureMatch(Image2, Image1, Detector, bFMatcher, ref destPts);//feature match Y stacks        
              
                if (AnchorPoints != null)
                {
                    Point[] X = Array.ConvertAll(destPts, Point.Round);
                    Image<Gray, byte> OutputImage = ToolsOpenCV.ApplyZTransform(Image1.Size, Image2.Size, Image2, AnchorPoints, destPts, MatcherPropeties.UsePerspectiveWarping, MatcherPropeties.warperColour);
                    // The label colour is the opposite of the warp fill colour: a Black fill gives
                    // White text, and any other fill gives Black.
                    GrayColours Colour = GrayColours.Black;
                    if (MatcherPropeties.warperColour == GrayColours.Black)
                    {
                        Colour = GrayColours.White;
                    }
                    else
                    {
                        Colour = GrayColours.Black;
                    }


                    // Each label sits about 10% of the width and height in from the top left. For
                    // a 1000 by 800 image it is drawn at (1000 - 900, 800 - 720) = (100, 80).
                    Image1.Draw("Featured Image", new Point(Image1.Width - (int)(0.9 * Image1.Width), Image1.Height - (int)(0.9 * Image1.Height)), Emgu.CV.CvEnum.FontFace.HersheyDuplex, 1, Enums.GetColourFromGrayColourEnum(Colour), 2);
                    OutputImage.Draw("Transformed Image", new Point(OutputImage.Width - (int)(0.9 * OutputImage.Width), OutputImage.Height - (int)(0.9 * OutputImage.Height)), Emgu.CV.CvEnum.FontFace.HersheyDuplex, 1, Enums.GetColourFromGrayColourEnum(Colour), 2);
                    CurrentImage = Image1.ConcateHorizontal(OutputImage);
                    Success = true;
                    GUIUpdateRequired();

                }
                else
                {
                    Tools.LogToFile(logger, Tools.LogLevels.Error, "Z Axis Feature Finder", "Not enough features to match");
                }
            }
            catch (Exception ex)
            {
                // On any exception Success stays false and the preview is not updated.
                System.Windows.MessageBox.Show("Error aligning Z axis", "Error");
                Tools.LogToFile(logger, Tools.LogLevels.Error, "Z Axis Feature Finder", "Exception thrown while feature matching{" + ex.ToString() + "}");
            }

            return Success;

        }
        /// <summary>
        /// Align the Z axis without displaying and return the aligned bitmap
        /// </summary>
        /// <param name="Image1"></param>
        /// <param name="Image2"></param>
        /// <returns></returns>
        public Image<Gray, byte> AlignZ(Image<Gray, Byte> Image1, Image<Gray, Byte> Image2, ref PointF[] destPts, ref VectorOfPoint vp, ref Size[] ImageSizes, bool[] resize)
        {
            bool Success = false;
            Image<Gray, byte> OutputImage = null;
            try
            {
                Tools.GetFeatureMatcher(MatcherPropeties.FeatureFinderType, ref Detector, ref bFMatcher);

                // Image.Resize returns a new image, so resizing changes only the local reference.
                // If a flag is false, the CLAHE step below edits the caller's image in place.
                if (resize[0])
                {
                    Image1 = Image1.Resize(MatcherPropeties.Resize, Emgu.CV.CvEnum.Inter.Area);
                }
                if (resize[1])
                {
                    Image2 = Image2.Resize(MatcherPropeties.Resize, Emgu.CV.CvEnum.Inter.Area);
                }

                CvInvoke.CLAHE(Image1, 2.0, new Size(8, 8), Image1);
                CvInvoke.CLAHE(Image2, 2.0, new Size(8, 8), Image2);

                // Reset before matching, so the caller's FeatureProperties gets only the points
                // from this match.
                destPts = new PointF[] { };//Find the Points to match

                vp = ToolsOpenCV.FeatureMatch(Image2, Image1, Detector, bFMatcher, ref destPts);//feature match Y stacks
                if (vp != null)
                {

                    OutputImage = ToolsOpenCV.ApplyZTransform(Image1.Size, Image2.Size, Image2, vp, destPts, MatcherPropeties.UsePerspectiveWarping, MatcherPropeties.warperColour);
                    // These are the sizes after resizing, so any later ApplyZTransform that reuses
                    // these points must be given an image at the same scale.
                    ImageSizes = new Size[] { Image1.Size, Image2.Size };
                    Success = true;
                }
            }
            catch (Exception ex)
            {
                Tools.LogToFile(logger, Tools.LogLevels.Error, "Z Axis Feature Finder", "Exception thrown while aligning{" + ex.ToString() + "}");
            }

            // Null when there is no match or an exception occurs; callers test for null to choose
            // their failure handling.
            return OutputImage;

        }
    }
    /// <summary>
    /// Static helpers for placing a colour image shifted against a reference image.
    /// </summary>
    public static class CustomStitcherTools
    {
        /// <summary>
        /// Shifts MovingImage by a perspective warp built from four corner pairs, pastes
        /// ReferenceImage over the top-left corner of the result, and optionally crops by
        /// VerticalNudge. Any exception is swallowed, and the method returns whatever Transformed
        /// held at that point.
        /// </summary>
        public static Image<Bgr, Byte> ApplyNudge(int HorizontalNudge, int VerticalNudge, Image<Bgr, Byte> ReferenceImage, Image<Bgr, Byte> MovingImage, bool Blend, double BlendPercentage, bool Crop, int XTRANSFORM, int YTRANSFROM, bool Vertivcal)
        {
            bool success = false;

            Image<Bgr, Byte> Transformed = new Image<Bgr, byte>(20, 20);


            try
            {
                int NudgeIntY = MovingImage.Height;
                int MergedxPixels = ReferenceImage.Width + Math.Abs(XTRANSFORM + XTRANSFORM);
                int MergedyPixels = ReferenceImage.Height - (ReferenceImage.Height - Math.Abs(VerticalNudge)) + MovingImage.Height;

                Image<Bgr, Byte> Window = new Image<Bgr, byte>(0, 0);
                Image<Bgr, Byte> Blended = new Image<Bgr, byte>(0, 0);

                Transformed = new Image<Bgr, Byte>(MergedxPixels, MergedyPixels);
                Rectangle rect = new Rectangle(Point.Empty, MovingImage.Size); // destination rectange takes the size of the moving image and starts at 0,0
                // Destination corners of the moving image's own rectangle, in the order
                // bottom-left, bottom-right, top-right, top-left. ptsStart lists its corners in
                // the same order.
                PointF[] pts = new PointF[] {

                            new PointF(rect.Left, rect.Bottom), new PointF(rect.Right,rect.Bottom),new PointF(rect.Right,rect.Top),
                            new PointF(rect.Left, rect.Top)
                        };
                // The corners of the moving image, shifted by the transform. They map onto the
                // moving image's own rectangle, which gives a pure translation.
                PointF[] ptsStart = new PointF[]
                                {
                            //input nudge
                             new PointF(XTRANSFORM,MovingImage.Height+ YTRANSFROM), new PointF(MovingImage.Width+ XTRANSFORM,MovingImage.Height + YTRANSFROM),
                             new PointF(MovingImage.Width+ XTRANSFORM,YTRANSFROM),new PointF(XTRANSFORM,YTRANSFROM),
                                };
                // Each output dimension is the image dimension plus the absolute shift. For a 400
                // by 300 image with XTRANSFORM 50 and YTRANSFROM -20, the height is 280 - (-20) +
                // 20 = 320 and the width is 450 - 50 + 50 = 450.
                MergedyPixels = (int)(ptsStart[1].Y - ptsStart[3].Y + Math.Abs(ptsStart[3].Y));
                MergedxPixels = (int)(ptsStart[1].X - ptsStart[0].X + Math.Abs(ptsStart[0].X));
                Emgu.CV.Matrix<float> orientation = new Matrix<float>(3, 3);
                // The matrix maps the shifted corners onto the unshifted ones, so a source pixel
                // at (x, y) lands at (x - XTRANSFORM, y - YTRANSFROM).
                Mat WarpMat = CvInvoke.GetPerspectiveTransform(ptsStart, pts);
                WarpMat.CopyTo(orientation);
                // Output pixels with no source pixel are filled black by the constant border.
                Transformed = MovingImage.WarpPerspective(orientation, MergedxPixels, MergedyPixels, Emgu.CV.CvEnum.Inter.Cubic, Emgu.CV.CvEnum.Warp.Default, Emgu.CV.CvEnum.BorderType.Constant, new Bgr(0, 0, 0)).Convert<Bgr, byte>();

                // The ROI limits CopyTo to a reference-sized area at the top left, so the
                // reference overwrites the warped pixels there. Setting the ROI back to
                // Rectangle.Empty restores the full image before it is cropped or returned.
                Transformed.ROI = new Rectangle(0, 0, ReferenceImage.Width, ReferenceImage.Height);
                ReferenceImage.CopyTo(Transformed);
                Transformed.ROI = Rectangle.Empty;
                if (Crop)
                {
                    Transformed = CropY(Transformed.Copy(), Math.Abs(VerticalNudge));
                }
            }
            catch
            {
                //do nout
            }
                return Transformed;      

        }
        /// <summary>
        /// Sets an ROI that drops YDisplacemnet rows from both the top and the bottom. For a
        /// 320-row image and a value of 20, rows 20 to 299 remain, 280 in all. If setting the ROI
        /// throws, the image is returned unchanged.
        /// </summary>
        public static Image<Bgr, Byte> CropY(Image<Bgr, Byte> Crop, int YDisplacemnet)
        {
            try
            {
                Crop.ROI = new Rectangle(0, YDisplacemnet, Crop.Width, Crop.Height - (YDisplacemnet * 2));
            }
            catch
            {
                //do nout
            }
            return Crop;
        }
    }
}
