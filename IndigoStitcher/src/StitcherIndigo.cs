/*
 * Stitches a grid of grayscale tile images into one mosaic in two stages: first it finds and
 * records how each tile joins its neighbour, then it replays those joins on new image folders.
 * Matching runs row by row: each tile is joined to the running row composite, and each cropped row
 * composite goes into RowImages. A second pass then joins those row images top to bottom. The
 * per-pair transforms and destination corners go into RowTranslations, DestPointsRow,
 * ColTranslations and DestPointsCol, and from there into PresetStitchVariables for saving.
 * LoadImages, a preset load or a custom transform must fill these shared fields before matching or
 * applying. The long steps run on BackgroundWorker instances and report back through the UIUpdate,
 * NotificationUpdate and MethodComplete events.
 */
using BitMiracle.LibTiff.Classic;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Features2D;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using Emgu.Util;
using SeldeTia.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;

namespace IndigoStitcher
{
    /// <summary>
    /// Every operation reads and writes the same instance fields, so two jobs run at once on one
    /// instance would overwrite each other's row lists, settings and flags.
    /// </summary>
    public class StitcherIndigo
    {
        //Alogorithm detector setup
        Feature2D Detector;
        /// <summary>
        /// This default matcher, and the Detector field (null until set), stay in use only until
        /// LoadImages or GetPoints replace both through Tools.GetFeatureMatcher.
        /// </summary>
        BFMatcher bFMatcher=new BFMatcher(DistanceType.L2, false);

   

        // Transform and image information
        public Image<Gray, byte> CurrentImage = new Image<Gray, byte>(0, 0);
        Enums.BlendingType blendingType = Enums.BlendingType.Crop;
        /// <summary>
        /// Number of tiles in each row. Tools.GetRowPaths uses it to split a folder's files into
        /// rows, and ImageCount / ImagesPerRow gives the number of rows.
        /// </summary>
        private int ImagesPerRow = 0;
        /// <summary>
        /// Tile file paths grouped by row. ImageRows[r][c] is the tile in row r, column c, in the
        /// order that Tools.GetRowPaths returns.
        /// </summary>
        private List<List<string>> ImageRows = new List<List<string>>();
        /// <summary>
        /// For each row, one transform for each adjacent tile pair. Entry [r][x] places tile x + 1
        /// onto the row composite that ends at tile x, so a row of n tiles has n - 1 entries read.
        /// </summary>
        private List<List<VectorOfPoint>> RowTranslations = new List<List<VectorOfPoint>>();
        /// <summary>
        /// Destination corners that run parallel to RowTranslations. Index [r][x] goes with
        /// RowTranslations[r][x] in every ApplyTransfrom call.
        /// </summary>
        private List<List<PointF[]>> DestPointsRow = new List<List<PointF[]>>();
        /// <summary>
        /// Destination corners for each join of row image x to row image x + 1. Its count plus one
        /// is the row count that GetRowsAndColsCount reports.
        /// </summary>
        private List<PointF[]> DestPointsCol = new List<PointF[]>();
        private List<VectorOfPoint> ColTranslations = new List<VectorOfPoint>();
        /// <summary>
        /// Cropped row composites from the matching pass, kept in row order. FeatureMatchAllCols
        /// reads these, so the row pass must finish first.
        /// </summary>
        private List<Image<Gray, byte>> RowImages = new List<Image<Gray, byte>>();
        IndigoStitchingDetails StitchJSONDetails = new IndigoStitchingDetails();

        //Program settings:
        public double resize = 0.5;
        public bool ApplyOneColToAll = false;
        public int ApplyOneColToAllVal = 1;
        private bool ShowImage = false;
        private bool ReversedPath = false;
        public string BasePath = "";
        private bool PerspectiveWarping = false;
        private bool RowBlending = false;
        private bool VertReversed = false;
        private bool ColBlending = false;
        public int ImageCount = 0;
        /// <summary>
        /// One worker is reused for every stack run. StitchStack attaches the DoWork handler and
        /// StackStitcher_DoWork detaches it on exit, so each run has exactly one handler.
        /// </summary>
        public BackgroundWorker StackStitcher = new BackgroundWorker();
        private string StackPath = "";
        /// <summary>
        /// When true, the per-pair preview images in the matching passes are skipped. StitchStack
        /// sets it while a stack runs.
        /// </summary>
        private bool MultiThread = false;
        /// <summary>
        /// Blend percentages: index 0 is used for joins within a row and index 1 for joins between
        /// rows.
        /// </summary>
        private int[] Blending = { 50, 50 };
        public Enums.GrayColours WarperColour = Enums.GrayColours.White;
        public NLog.Logger logger = null;
        /// <summary>
        /// Polled between tiles and rows by the matching and applying loops. Setting it lets the
        /// current join finish and then makes the loop return early.
        /// </summary>
        public bool Cancelled = false;
        Point rowDrift=new Point(0 , 0);
        Point colDrift = new Point(0, 0);
        public bool FlipImage = true;
        bool AutoAvoid = true;
        bool ApplyOneRowToAll = true;
        /// <summary>
        /// Index into ImageRows of the row whose transforms are reused for every row when
        /// ApplyOneRowToAll is set. LoadImages overwrites it with its Row argument.
        /// </summary>
        public int RowToMatch = 3;

        //Background workers
        BackgroundWorker FeatureMatcherBackGroundWorker = new BackgroundWorker();
        /// <summary>
        /// FeatureMatcherBackGroundWorker_DoWork sets this first and clears it only when both
        /// passes succeed. The save worker sets it from the result of saving.
        /// </summary>
        public bool StitchError = false;

        //IndigoPreset
        public bool FeatureMathError = false;
        /// <summary>
        /// Holds the transforms and settings that SaveToFile writes, and that LoadFromFile or
        /// LoadFromFileWithoutDialog read back into this instance's fields.
        /// </summary>
        public PresetStitch PresetStitchVariables = new PresetStitch();
        /// <summary>
        /// Reset to zero at the start of each row-apply pass and incremented after each column join
        /// in ApplyColTransform.
        /// </summary>
        private int CurrentWarperDetailsPos = 0;
        BackgroundWorker StitchFromFileBW = new BackgroundWorker();
        BackgroundWorker TransfromBackgroundWorker = new BackgroundWorker();
        public string ApplyStitchPath = "";
        /// <summary>
        /// Resolution written into 16-bit TIFF output. The value -1 means unset, and then
        /// Write16BitTif leaves out the resolution tags; each stack run resets both to -1 first.
        /// </summary>
        double ResX = -1;
        double ResY = -1;
        /// <summary>
        /// With no logger argument, logger stays null and is passed as null to every
        /// Tools.LogToFile call.
        /// </summary>
        public StitcherIndigo(NLog.Logger loggerOptional = null)
        {

            logger = loggerOptional;


        }
        
        
        /// <summary>
        /// Copies the results of the latest matching run and the current settings into the preset,
        /// then writes it. It saves whatever the lists hold, even when they are empty because
        /// matching never ran.
        /// </summary>
        public void SaveAqStitch()
        {
            PresetStitchVariables.RowTranslations = RowTranslations;
            PresetStitchVariables.DestPointsRow = DestPointsRow;
            PresetStitchVariables.ColTranslations = ColTranslations;
            PresetStitchVariables.DestPointsCol = DestPointsCol;
            PresetStitchVariables.Resize = resize;
            PresetStitchVariables.HorizVertBlending = new bool[] { RowBlending, ColBlending };
            PresetStitchVariables.HorizVertBlendingPercentage = new int[] { Blending[0], Blending[1] };
            PresetStitchVariables.ImagesPerRow = ImagesPerRow;
            PresetStitchVariables.warperColour = WarperColour;
            PresetStitchVariables.Warping = PerspectiveWarping;
            PresetStitchVariables.blendingType = blendingType;
            PresetStitchVariables.SaveToFile();
        }
        /// <summary>
        /// Sets the flag the loops poll, and also asks any running worker to cancel. The DoWork
        /// methods shown here check Cancelled, not CancellationPending, so the join in progress
        /// still finishes.
        /// </summary>
        public void CancelStitcher()
        {
            Cancelled = true;
            if (StackStitcher.IsBusy)
            {
                StackStitcher.CancelAsync();
            }
            if (FeatureMatcherBackGroundWorker.IsBusy)
            {
                FeatureMatcherBackGroundWorker.CancelAsync();
            }
            UpdateNotification("Cancel requested please wait for the current action to be complete.");
        }
        /// <summary>
        /// Prepares a matching run: it picks the detector and matcher, groups the folder's files
        /// into rows and resets all per-run results. Call it before RunFeatureMatcherOnLoadedImages
        /// or FeatureMatchAllRows. MultiThread is cleared here, so the preview images come back
        /// after a stack run.
        /// </summary>
        public void LoadImages(string Path, int ImagesPerRows, double Resize, bool VerticalReverserd, bool PathReversed, bool Show, bool UsePerspectiveWarping,
            bool AddRowBlending, bool AddColBlending, int[] RowColBlendRatio, Enums.FeatureFinders Matcher, Enums.GrayColours warpColour, Enums.BlendingType blendingType, bool ApplyOneRowToAll,
            int Row=0, bool ApplyOneColToAll = false, int Col= 0, int RowDriftX=0, int RowDriftY=1, int ColDriftX=0, int ColDriftY=0)
        {
            this.blendingType = blendingType;
            WarperColour = warpColour;
            // This is a process-wide OpenCV switch, not a setting of this instance.
            CvInvoke.UseOpenCL = true;
            // Both fields are passed by ref, so the chosen FeatureFinders value replaces the
            // detector and matcher used by every later FeatureMatch call on this instance.
            Tools.GetFeatureMatcher(Matcher,ref Detector,ref bFMatcher);
            ImagesPerRow = ImagesPerRows;
            VertReversed = VerticalReverserd;
            PresetStitchVariables.VerticalReverse = VerticalReverserd;
            PresetStitchVariables.HorizontalReverse = PathReversed;

           
            ImageRows = Tools.GetRowPaths(Path, ImagesPerRow, VerticalReverserd);


            ImageCount = Tools.GetImageCountFromList(ImageRows);
            

            resize = Resize;

            // Earlier results are cleared so that row and column indices start at zero for this
            // run. Without this, the new rows would be appended after the old ones and every index
            // lookup would be shifted.
            RowTranslations.Clear();
            ColTranslations.Clear();
            DestPointsCol.Clear();
            DestPointsRow.Clear();
            RowImages.Clear();

            ShowImage = Show;


            ReversedPath = PathReversed;
            PerspectiveWarping = UsePerspectiveWarping;
            RowBlending = AddRowBlending;
            ColBlending = AddColBlending;
            MultiThread = false;
            Cancelled = false;
            Blending = RowColBlendRatio;
            BasePath = Path;
            this.ApplyOneRowToAll = ApplyOneRowToAll;
            this.ApplyOneColToAll = ApplyOneColToAll;
            ApplyOneColToAllVal = Col;
            rowDrift = new Point(RowDriftX, RowDriftY);
            colDrift = new Point(ColDriftX, ColDriftY);
            RowToMatch = Row;

            // ImageCount / ImagesPerRow is integer division; for example, 24 files at 6 per row
            // give 4, and a remainder is dropped.
            Tools.LogToFile(logger, Tools.LogLevels.Info, "Stitcher", "Images Loaded [Rows = " + ImagesPerRow.ToString() + ", Cols=" + (Convert.ToString(ImageCount / ImagesPerRow) + "]"));
            
            
        }

        /// <summary>
        /// The empty default delegate means GUIUpdateNeeded can be invoked with no subscribers
        /// without a null check.
        /// </summary>
        public event GUIUpdate GUIUpdateNeeded = delegate { };
        public delegate void GUIUpdate();

        protected virtual void GUIUpdateRequired()
        {
            GUIUpdateNeeded();
        }
        /// <summary>
        /// Runs the row pass. Each tile in a row is matched against the growing row composite and
        /// joined onto it, and each finished row is cropped into RowImages. It returns true if an
        /// exception was caught and false otherwise, and cancellation also returns false. The
        /// caller therefore cannot tell a cancelled pass from a successful one by the return value
        /// alone.
        /// </summary>
        public bool FeatureMatchAllRows()
        {
            Tools.LogToFile(logger, Tools.LogLevels.Info, "Stitcher", "Attempting to feature match all rows...");
            UpdateNotification("Feature matching rows...");
            AutoAvoid = true;
            bool error = false;
            try
            {
                // In this mode a template row, ImageRows[RowToMatch], is matched once first. Its
                // lists are added at index 0 of RowTranslations and DestPointsRow, and the main
                // loop below then reads its transforms from there instead of matching each row.
                if (ApplyOneRowToAll)
                {
                    List<VectorOfPoint> InputTrans = new List<VectorOfPoint>();
                    // RowToMatch must be a valid row index; otherwise the indexer throws, the
                    // outer catch logs it and the method returns true.
                    List<string> firstrow = ImageRows[RowToMatch];

                    Image<Gray, byte> firstrowimage = new Image<Gray, byte>(firstrow[0]);
                    firstrowimage = firstrowimage.Resize(resize, Inter.Cubic);
                    // CLAHE with clip limit 2 over 8 by 8 tiles evens out local contrast in place,
                    // before key points are detected on the image.
                    CvInvoke.CLAHE(firstrowimage, 2, new Size(8, 8), firstrowimage);
                    Image<Gray, byte> nextimage = new Image<Gray, byte>(0, 0);
                    int[] topLeft = new int[2];
                    List<PointF[]> RowDestPoints = new List<PointF[]>() { };
                    PointF[] destPts = new PointF[0];
                    int[] previousLength = new int[2];
                    for (int RowCount = 0; RowCount < firstrow.Count() - 1; RowCount++)
                    {
                        if (!Cancelled)
                        {
                            nextimage = new Image<Gray, byte>(firstrow[RowCount + 1]);
                            nextimage = nextimage.Resize(resize, Inter.Cubic);
                            CvInvoke.CLAHE(nextimage, 2, new Size(8, 8), nextimage);
                            VectorOfPoint Translation = null;
                            // The new tile is the first argument and the composite so far is the
                            // second, and destPts is filled by ref. Any exception from matching is
                            // turned into null, so it takes the same no-match path below.
                            try { Translation = ToolsOpenCV.FeatureMatch(nextimage, firstrowimage, Detector, bFMatcher, ref destPts); }
                            catch { Translation = null; }
                            if (Translation != null)
                            {
                                double Rotation=ToolsOpenCV.GetRotation(Translation);
                                // The running image grows with each pair. topLeft and previousLength carry
                                // offsets from one call to the next, so the pairs must be
                                // processed left to right.
                                firstrowimage = ToolsOpenCV.ApplyTransfrom(new Image<Gray, byte>[] {
                                            firstrowimage, nextimage }, Translation, ref topLeft, ref previousLength, Enums.CornerFading.Row, destPts,
                                            PerspectiveWarping, RowBlending, ColBlending, Blending[0],WarperColour, blendingType,0);
                                RowDestPoints.Add(destPts);
                                InputTrans.Add(Translation);

                                CurrentImage = firstrowimage;
                                UpdateUI(firstrowimage.Convert<Bgr, byte>());

                            }
                            else
                            {
                                // With no match, the last transform and destination points are
                                // reused. A pair with none before it has nothing to fall back on,
                                // so it is skipped and no entry is added for it.
                                if (InputTrans.Count() != 0)
                                {
                                    Console.WriteLine("Avoiding due to lack of key points.");
                                    UpdateNotification("Avoiding due to lack of key points.");
                                    Translation = InputTrans[InputTrans.Count() - 1];
                                    RowDestPoints.Add(RowDestPoints[RowDestPoints.Count() - 1]);
                                    InputTrans.Add(InputTrans[InputTrans.Count() - 1]);
                                    firstrowimage = ToolsOpenCV.ApplyTransfrom(new Image<Gray, byte>[] {
                                            firstrowimage, nextimage }, Translation, ref topLeft, ref previousLength, Enums.CornerFading.Row, destPts,
                                            PerspectiveWarping, RowBlending, ColBlending, Blending[0],WarperColour, blendingType,0);
                                    CurrentImage = firstrowimage;

                                }
                            }
                            // These run once for every pair, each time adding the same InputTrans
                            // and RowDestPoints objects. Index 0 therefore refers to the template
                            // row's lists, and they keep growing as later pairs append to them.
                            RowTranslations.Add(InputTrans);
                            DestPointsRow.Add(RowDestPoints);
                        }
                        else
                        {
                            // Cancellation stops before any further rows, with a return value of
                            // false.
                            return false;
                        }


                    }
                }
                // Main row pass. Each row starts from its first tile, resized and
                // contrast-equalised, and grows to the right one tile at a time.
                foreach (var row in ImageRows)
                {
                    if (!Cancelled)
                    {
                        List<VectorOfPoint> InputTrans = new List<VectorOfPoint>();
                        int currentcol = 0;

                        Image<Gray, byte> firstimage = new Image<Gray, byte>(row[0]);
                        firstimage = firstimage.Resize(resize, Inter.Cubic);
                        CvInvoke.CLAHE(firstimage, 2, new Size(8, 8), firstimage);
                        Image<Gray, byte> nextimage = new Image<Gray, byte>(0, 0);
                        int[] topLeft = new int[2];
                        int[] previousLength = new int[2];
                        List<PointF[]> rowDestPoints = new List<PointF[]>() { };
                        PointF[] destPts = new PointF[0];
                        for (currentcol = 0; currentcol < row.Count() - 1; currentcol++)
                        {
                            UpdateNotification("Running detection for " + row[currentcol+1] + " & " + row[currentcol]);
                            nextimage = new Image<Gray, byte>(row[currentcol + 1]);
                            nextimage = nextimage.Resize(resize, Inter.Cubic);
                            CvInvoke.CLAHE(nextimage, 2, new Size(8, 8), nextimage);
                            VectorOfPoint Translation = null;
                            // Without the template, every pair is matched directly. With it, pair
                            // currentcol reuses entry currentcol of the template's lists, so the
                            // template row must have at least as many entries as this row has
                            // pairs.
                            if (!ApplyOneRowToAll)
                            {
                                try { Translation = ToolsOpenCV.FeatureMatch(nextimage, firstimage, Detector,bFMatcher, ref destPts); }
                                catch { Translation = null; }
                            }
                            else
                            {
                                Translation = RowTranslations[0][currentcol];
                                destPts = DestPointsRow[0][currentcol];
                            }
                            
                            if (Translation != null)
                            {
                                double Rotation = ToolsOpenCV.GetRotation(Translation);

                                firstimage = ToolsOpenCV.ApplyTransfrom(new Image<Gray, byte>[] {
                                            firstimage, nextimage }, Translation, ref topLeft, ref previousLength, Enums.CornerFading.Row, destPts,
                                            PerspectiveWarping, RowBlending, ColBlending, Blending[0],WarperColour, blendingType,0);
                                rowDestPoints.Add(destPts);
                                InputTrans.Add(Translation);

                                CurrentImage = firstimage;
                             
                                if (!MultiThread)
                                {
                                    // A copy is converted for the preview because firstimage goes
                                    // on to be the base of the next join.
                                    UpdateUI(firstimage.Copy().Convert<Bgr, byte>());
                                }

                            }
                            else
                            {
                                // AutoAvoid is set true at the start of this method, so the
                                // fallback branch is the one taken. It reuses the last transform,
                                // and a pair with none before it is skipped.
                                if (AutoAvoid)
                                {
                                    if (InputTrans.Count() != 0)
                                    {
                                        Console.WriteLine("Avoiding due to lack of key points.");
                                        UpdateNotification("Avoiding due to lack of key points.");
                                        Translation = InputTrans[InputTrans.Count() - 1];
                                        rowDestPoints.Add(rowDestPoints[rowDestPoints.Count() - 1]);
                                        InputTrans.Add(InputTrans[InputTrans.Count() - 1]);
                                        firstimage = ToolsOpenCV.ApplyTransfrom(new Image<Gray, byte>[] {
                                            firstimage, nextimage }, Translation, ref topLeft, ref previousLength, Enums.CornerFading.Row, destPts,
                                            PerspectiveWarping, RowBlending, ColBlending, Blending[0],WarperColour, blendingType,0);
                                        CurrentImage = firstimage;
                                    }
                                }
                                else
                                {
                                    Tools.LogToFile(logger, Tools.LogLevels.Error, "Stitcher", "Not enough key points detected for image (" + row[currentcol + 1] + ")");
                                    UpdateNotification("Not enough key points detected for image (" + row[currentcol + 1] + ")");
                                }
                            }
                        }
                        RowTranslations.Add(InputTrans);
                        DestPointsRow.Add(rowDestPoints);

                        // Crop2Min trims the composite using the offsets that ApplyTransfrom
                        // gathered in topLeft. The cropped row is added to RowImages at the same
                        // index as its row in ImageRows, which the column pass depends on.
                        RowImages.Add(ToolsOpenCV.Crop2Min(firstimage, topLeft[0], topLeft[1], false,nextimage, blendingType));

                        UpdateUI(ToolsOpenCV.Crop2Min(firstimage, topLeft[0], topLeft[1], false,nextimage,blendingType).Convert<Bgr, byte>());
                        CurrentImage = ToolsOpenCV.Crop2Min(firstimage, topLeft[0], topLeft[1], false,nextimage, blendingType);

                        // nextimage holds only the last tile at this point; disposing it and
                        // forcing a collection frees the discarded images of this row before the
                        // next row loads.
                        nextimage.Dispose();
                        GC.Collect();
                        // The preset is refreshed after each row, so a row-only result is in the
                        // preset even if the column pass fails later.
                        PresetStitchVariables.RowTranslations = RowTranslations;
                        PresetStitchVariables.DestPointsRow = DestPointsRow;
                        Tools.LogToFile(logger, Tools.LogLevels.Info, "Stitcher", "Succesfully stitched rows");
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            catch(Exception e)
            {
                // Any exception in either part of the row pass ends the whole pass. The rows
                // already done stay in the lists, and true is returned.
                Console.WriteLine(e);
                Tools.LogToFile(logger, Tools.LogLevels.Error, "Stitcher","Error feature matching row { " + e.ToString() + "}");
                error = true;

            }
            return error;
        }
        /// <summary>
        /// Returns the tiles per row and the number of row images, which is one more than the
        /// recorded column joins. For example, 3 joins give 4 rows; before any column pass the
        /// count is 1.
        /// </summary>
        public int[] GetRowsAndColsCount()
        {
            return new int[] { ImagesPerRow, DestPointsCol.Count() + 1 };
        }
        public event EventHandler<Image<Bgr, byte>> UIUpdate;
       
        /// <summary>
        /// When this is called from a BackgroundWorker DoWork method, the handlers run on that
        /// worker's thread, so a UI subscriber must marshal to its own thread.
        /// </summary>
        public virtual void UpdateUI(Image<Bgr,byte> ImageUpdate)
        {
            UIUpdate?.Invoke(this, ImageUpdate);


        }
        public event EventHandler<string> NotificationUpdate;
        
        public virtual void UpdateNotification(string StringUpdate)
        {
            NotificationUpdate?.Invoke(this, StringUpdate);


        }
        public event EventHandler<string> MethodComplete;

        
        /// <summary>
        /// Raised once at the end of each worker job, and the text tells success from failure.
        /// </summary>
        public virtual void UpdateMethodComplete(string Message)
        {
            MethodComplete?.Invoke(this, Message);


        }

        /// <summary>
        /// The logger stays null with this constructor, just as with the optional-argument one when
        /// no logger is given.
        /// </summary>
        public StitcherIndigo()
        {
        }

        /// <summary>
        /// Begins a background thread that will perform the difficult feature matching with ORB, ransac and translation and then place those points into a mush matrix
        /// </summary>
        public void RunFeatureMatcherOnLoadedImages()
        {
            Console.WriteLine("starting feature match");
            UpdateNotification("Starting stitching thread...");
            // A fresh worker is made on each call, so the DoWork handler is attached exactly once.
            // LoadImages must have been called first so that ImageRows and the detector are set.
            FeatureMatcherBackGroundWorker = new BackgroundWorker();
            FeatureMatcherBackGroundWorker.DoWork += FeatureMatcherBackGroundWorker_DoWork;
            FeatureMatcherBackGroundWorker.WorkerReportsProgress = true;
            FeatureMatcherBackGroundWorker.WorkerSupportsCancellation = true;
            FeatureMatcherBackGroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs the row pass and, only if it returned false, the column pass. Both return true on a
        /// caught error, so StitchError is cleared only when each returned false. The
        /// MethodComplete text is chosen from StitchError.
        /// </summary>
        private void FeatureMatcherBackGroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            StitchError = true;
            Console.WriteLine("starting feature match background worker");
            UpdateNotification("Stitching thread started");
            if (!FeatureMatchAllRows())
            {
                if(FeatureMatchAllCols())
                {
                    UpdateNotification("Error stitching cols");

                }
                else
                {
                    StitchError = false;
                   
                    
                }
            }
            else
            {
                UpdateNotification("Error stitching rows");
            }
            // A cancelled run also reaches here with StitchError cleared, because both passes
            // return false on cancellation.
            if(!StitchError)
            {
                UpdateMethodComplete("Stitching complete.");
            }
            else
            {
                UpdateMethodComplete("An error occured while stitching.");
            }
        }
        /// <summary>
        /// Joins the row images top to bottom, in the same way as the row pass, recording one
        /// transform and one set of corners per join. It returns true when a join has no match or
        /// an exception occurs, and false on success or cancellation. The preset is saved only when
        /// every join is matched in the per-join branch.
        /// </summary>
        public bool FeatureMatchAllCols()
        {
            Tools.LogToFile(logger, Tools.LogLevels.Info, "Stitcher", "Attempting to feature match all columns...");
            UpdateNotification("Feature matching columns...");
            bool error = false;
            try
            {
                // When the path runs in reverse, each row image is mirrored before it is matched,
                // and ApplyColTransform mirrors the same way so that the stored transforms fit.
                Image<Gray, byte> fimage = RowImages[0];
                if (ReversedPath)
                {
                    ToolsOpenCV.MirrorImage(ref fimage);
                }
                Image<Gray, byte> nextimage = new Image<Gray, byte>(0, 0);
                int[] topLeft = new int[2];
                int[] previousLength = new int[2];
                PointF[] destPts = new PointF[0];
                // In this mode, one matched pair of rows supplies a transform that is extended to
                // every join, instead of matching each pair.
                if (ApplyOneColToAll)
                {
                    if (!Cancelled)
                    {


                        // ApplyOneColToAllVal picks the pair (Val - 1, Val), so it must be between
                        // 1 and RowImages.Count - 1; otherwise the indexer throws and the catch
                        // returns true.
                        fimage = RowImages[ApplyOneColToAllVal-1];
                        nextimage = RowImages[ApplyOneColToAllVal];
                        if (ReversedPath)
                        {
                            ToolsOpenCV.MirrorImage(ref fimage);
                            ToolsOpenCV.MirrorImage(ref nextimage);
                        }
                       
                       
                        VectorOfPoint translationcol1 = ToolsOpenCV.FeatureMatch(nextimage, fimage, Detector, bFMatcher, ref destPts);
                        if (translationcol1 != null)
                        {
                            fimage = ToolsOpenCV.ApplyTransfrom(new Image<Gray, byte>[] {
                            fimage, nextimage }, translationcol1, ref topLeft, ref previousLength, Enums.CornerFading.Col, destPts, PerspectiveWarping, RowBlending, ColBlending, Blending[1],WarperColour, blendingType,0);

                            int rheight = fimage.Height;
                            int rwidth = fimage.Width;

                           
                            // Each loop builds corners for one join from the previous corners and
                            // the composite size. rheight and rwidth start at the size after the
                            // first join and grow by |corner 3 Y| and |corner 0 X| each step. For
                            // example, with a 1000-pixel height, topLeft[1] of 0 and corner 3 Y of
                            // 800, the first join's top corners are at Y 1000, and the next at
                            // 1800.
                            for (int I = 0; I < RowImages.Count() - 1; I++)
                            {
                                Console.WriteLine("Height = " + fimage.Height);
                                int RollingHeight = fimage.Height - Math.Abs(translationcol1[3].Y * (I + 1));
                                Console.WriteLine("Rolling Height = " + (rheight-topLeft[1]*2));
                                // The same four points go into both the float destination array
                                // and the integer corner array, so the stored transform and its
                                // destination stay equal.
                                PointF[] joinDestPts = new PointF[4] { new Point(translationcol1[0].X, rheight - topLeft[1] * 2), new Point(rwidth, rheight - topLeft[1] * 2), 
                                    new Point(rwidth,translationcol1[2].Y), new Point(translationcol1[3].X,translationcol1[3].Y) };
                                Point[] joinCorners = new Point[] { new Point(translationcol1[0].X, rheight - topLeft[1] * 2), new Point(rwidth, rheight - topLeft[1] * 2),
                                    new Point(rwidth, translationcol1[2].Y), new Point(translationcol1[3].X,translationcol1[3].Y) };
                                rheight += Math.Abs(translationcol1[3].Y);
                                rwidth += Math.Abs(translationcol1[0].X);
                                // The new corners replace the transform, so the next loop reads
                                // its corner 0 X and corner 3 values from here. Those values are
                                // copied forward unchanged, which keeps the step size constant.
                                translationcol1 = new VectorOfPoint(joinCorners);
                                ColTranslations.Add(translationcol1);
                                CurrentImage = fimage;
                                DestPointsCol.Add(joinDestPts);
                                if (!MultiThread)
                                {
                                    UpdateUI(fimage.Copy().Convert<Bgr, byte>());
                                }
                                GC.Collect();
                                UpdateNotification("Stitch Row" + (I + 1) + " & Row" + I.ToString() + " Ok");
                            }
                        }
                        else
                        {
                            //Not sure if there is any reason to keep running with this error.
                            Tools.LogToFile(logger, Tools.LogLevels.Error, "Stitcher", "Not enough key points detected for image (Column)");
                            UpdateNotification("Not enough key points detected for image)");
                            // When the pair has no match, nothing is recorded and true is
                            // returned. This branch does not save the preset, even when it
                            // succeeds.
                            return true;
                        }
                    }
                    else
                    {
                        return false;

                    }
                }
                else
                {
                    // Per-join matching. Each next row image is matched against the stacked
                    // composite so far, and the transform goes into ColTranslations at index I.
                    for (int I = 0; I < RowImages.Count() - 1; I++)
                    {
                        if (!Cancelled)
                        {
                            UpdateNotification("Running detection for Row" + (I + 1).ToString() + " & Row" + I.ToString());
                            nextimage = RowImages[I + 1];
                            if (ReversedPath)
                            {
                                ToolsOpenCV.MirrorImage(ref nextimage);
                            }
                          
                            // As in the row pass, the new row image is the first argument and the
                            // composite is the second; destPts is filled by ref.
                            VectorOfPoint translationcol1 = ToolsOpenCV.FeatureMatch(nextimage, fimage, Detector, bFMatcher, ref destPts);
                            if (translationcol1 != null)
                            {
                                fimage = ToolsOpenCV.ApplyTransfrom(new Image<Gray, byte>[] {
                            fimage, nextimage }, translationcol1, ref topLeft, ref previousLength, Enums.CornerFading.Col, destPts, PerspectiveWarping, RowBlending, ColBlending, Blending[1],WarperColour, blendingType,0);

                                ColTranslations.Add(translationcol1);
                               
                                CurrentImage = fimage;
                                DestPointsCol.Add(destPts);
                                if(!MultiThread)
                                {
                                    UpdateUI(fimage.Copy().Convert<Bgr, byte>());

                                }
                                GC.Collect();
                                UpdateNotification("Stitch Row" + (I + 1).ToString() + " & Row" + I.ToString() + " Ok");
                            }
                            else
                            {
                                // A join without a match is an error: no preset is saved with a
                                // column transform missing.
                                Tools.LogToFile(logger, Tools.LogLevels.Error, "Stitcher", "Not enough key points detected for image (Column " + I.ToString() + ")");
                                UpdateNotification("Not enough key points detected for image(Column " + I.ToString() + ")");
                                return true;
                            }
                        }
                        else
                        {
                            return false;

                        }
                    }
                    // Reached only when every join matched. The preset is then filled with all
                    // results and settings and written out.
                    nextimage.Dispose();
                    Tools.LogToFile(logger, Tools.LogLevels.Info, "Stitcher", "Succesfully stitched columns");
                    #region SaveStitcheStuff
                    Console.WriteLine(BasePath);
                    PresetStitchVariables.ColTranslations = ColTranslations;
                    PresetStitchVariables.DestPointsCol = DestPointsCol;
                    PresetStitchVariables.Resize = resize;
                    PresetStitchVariables.HorizVertBlending = new bool[] { RowBlending, ColBlending };
                    PresetStitchVariables.HorizVertBlendingPercentage = new int[] { Blending[0], Blending[1] };
                    PresetStitchVariables.ImagesPerRow = ImagesPerRow;
                    PresetStitchVariables.warperColour = WarperColour;
                    PresetStitchVariables.Warping = PerspectiveWarping;
                    PresetStitchVariables.blendingType = blendingType;

                    PresetStitchVariables.SaveToFile();
                    UpdateNotification("Stitched succesfully.");

                    #endregion
                }
            }
            catch(Exception e)
            {
                Tools.LogToFile(logger, Tools.LogLevels.Error, "Stitcher", "Error feature matching column { " + e.ToString() + "}");
                error = true;
            }
           
          
            return error;


        }
        /// <summary>
        /// Replays the stored row transforms onto a new set of tiles, without matching, and returns
        /// one cropped composite per row. FirstRow is the index in RowTranslations of the first row
        /// in ImageMatrix. It returns null on cancellation; on an exception it logs and returns the
        /// rows finished so far.
        /// </summary>
        private List<Image<Gray, byte>> ApplyRowTransform(List<List<string>> ImageMatrix, int FirstRow = 0)
        {
            CurrentWarperDetailsPos = 0;
            List<Image<Gray, byte>> OutputRows = new List<Image<Gray, byte>>();
            // CurrentRow walks RowTranslations and DestPointsRow together with ImageMatrix,
            // starting at FirstRow. ApplyStitchRow passes a single row with its own index, so that
            // row's own transforms are used.
            int CurrentRow = FirstRow;
            try
            {
                foreach (var row in ImageMatrix)
                {
                    if (!Cancelled)
                    {

                        // Tiles are only resized here, not contrast-equalised, so the output keeps
                        // the source grey levels; CLAHE is used only for detection during
                        // matching.
                        Image<Gray, byte> firstimage = new Image<Gray, byte>(row[0]);
                        firstimage = firstimage.Resize(resize, Inter.Cubic);
                        Image<Gray, byte> nextimage = new Image<Gray, byte>(0, 0);
                        int[] topLeft = new int[2];
                        int[] previousLength = new int[2];
                        int x;
                        int ImagesDone = PresetStitchVariables.Rotations.Count();
                        for (x = 0; x < row.Count() - 1; x++)
                        {
                            if (RowTranslations[CurrentRow][x] != new VectorOfPoint())
                            {
                                nextimage = new Image<Gray, byte>(row[x + 1]);
                                nextimage = nextimage.Resize(resize, Inter.Cubic);
                                firstimage = ToolsOpenCV.ApplyTransfrom(new Image<Gray, byte>[] {
                                                firstimage, nextimage }, RowTranslations[CurrentRow][x], ref topLeft, ref previousLength, Enums.CornerFading.Row, DestPointsRow[CurrentRow][x],
                                                PerspectiveWarping, RowBlending, ColBlending, Blending[0] /*Specific to outputting row*/,WarperColour, blendingType,0);
                                UpdateUI(firstimage.Copy().Convert<Bgr, byte>());
                            }
                            else
                            {
                                firstimage = nextimage;
                            }
                        }
                        CurrentImage = firstimage;
                        // The crop uses this row's accumulated topLeft, as in the matching pass,
                        // so the output rows line up with the row images the column transforms
                        // were matched against.
                        OutputRows.Add(ToolsOpenCV.Crop2Min(firstimage, topLeft[0], topLeft[1], false,nextimage, blendingType));
                        CurrentRow += 1;
                        UpdateUI(ToolsOpenCV.Crop2Min(firstimage, topLeft[0], topLeft[1], false,nextimage, blendingType).Convert<Bgr, byte>());
                    }
                    else
                    {
                        return null;
                    }
                }
                GC.Collect();
            }
            catch(Exception e)
            {
                Tools.LogToFile(logger, Tools.LogLevels.Error, "Stitcher","Error applying row transform { " + e.ToString() + "}");
            }
            return OutputRows;
        }
        /// <summary>
        /// Stacks the row composites with the stored column transforms. Join x uses
        /// ColTranslations[x] and DestPointsCol[x], so both lists need at least Rows.Count - 1
        /// entries. It returns null on cancellation; an exception is logged and the composite built
        /// so far is returned.
        /// </summary>
        private Image<Gray, byte> ApplyColTransform(List<Image<Gray, byte>> Rows)
        {
            // Rows[0] is read before the try, so a null or empty list throws to the caller instead
            // of being logged here.
            Image<Gray, byte> fimage = Rows[0];
            Image<Gray, byte> nextimage = new Image<Gray, byte>(0, 0);
            int[] topLeft = new int[2];
            int[] previousLength = new int[2];
            try
            {
                if (ReversedPath)
                {
                    ToolsOpenCV.MirrorImage(ref fimage);
                }
                for (int x = 0; x < Rows.Count() - 1; x++)
                {
                    if (!Cancelled)
                    {
                        nextimage = Rows[x + 1];
                        if (ReversedPath)
                        {
                            ToolsOpenCV.MirrorImage(ref nextimage);
                        }

                        // Blending[1] is the column percentage, and CornerFading.Col selects the
                        // join direction used for rows stacked top to bottom.
                        fimage = ToolsOpenCV.ApplyTransfrom(new Image<Gray, byte>[] {
                                            fimage, nextimage }, ColTranslations[x], ref topLeft, ref previousLength, Enums.CornerFading.Col, DestPointsCol[x],
                                            PerspectiveWarping, RowBlending, ColBlending, Blending[1],WarperColour, blendingType,0);
                        UpdateUI(fimage.Convert<Bgr, byte>());
                        CurrentImage = fimage;
                        CurrentWarperDetailsPos++;

                    }
                    else
                    {
                        return null;
                    }
                }
            }
            catch (Exception e)
            {
                Tools.LogToFile(logger, Tools.LogLevels.Error, "Stitcher","Error applying column transform { " + e.ToString() + "}");
            }
            // nextimage is the last row image here, or the 0 by 0 placeholder when there is only
            // one row.
            nextimage.Dispose();
            GC.Collect();

            return fimage;
        }
        /// <summary>
        /// This does not use file dialog!
        /// </summary>
        public void LoadTransformFromFile(string Path)
        {
            // Loads a preset from the given path and copies every stored setting and transform
            // into the fields used by the apply methods. Matching settings that the preset does
            // not hold, such as the detector, keep their current values.
            PresetStitchVariables.LoadFromFileWithoutDialog(Path);
            ImagesPerRow = PresetStitchVariables.ImagesPerRow;
            resize = PresetStitchVariables.Resize;
            VertReversed = PresetStitchVariables.VerticalReverse;
            ReversedPath = PresetStitchVariables.HorizontalReverse;

            // After this the transform lists are the preset's own lists, not copies made here.
            RowTranslations = PresetStitchVariables.RowTranslations;
            ColTranslations = PresetStitchVariables.ColTranslations;
            WarperColour = PresetStitchVariables.warperColour;
            Blending = PresetStitchVariables.HorizVertBlendingPercentage;
            ColBlending = PresetStitchVariables.HorizVertBlending[1];
            RowBlending = PresetStitchVariables.HorizVertBlending[0];

            PerspectiveWarping = PresetStitchVariables.Warping;
            DestPointsCol = PresetStitchVariables.DestPointsCol;
            DestPointsRow = PresetStitchVariables.DestPointsRow;

            this.blendingType = PresetStitchVariables.blendingType;
            ApplyStitchPath = Path;
            Cancelled = false;
        }
        /// <summary>
        /// Regroups the folder's files with the current ImagesPerRow and VertReversed, then runs
        /// the row and column replays on this thread. The Row argument is not read. Any exception,
        /// including one caused by a null from cancellation, is printed and null is returned.
        /// </summary>
        public Image<Gray,byte> ApplyStitchAll(string Path, int Row, int RowPercentage, int ColPercentage, bool colBlending, bool rowBlending, Enums.GrayColours grayColours)
        {

            try
            {
                Console.WriteLine("Apply transforms begin...");
                Cancelled = false;
                WarperColour = grayColours;
                Blending[0] = RowPercentage;
                Blending[1] = ColPercentage;
                ColBlending = colBlending;
                RowBlending = rowBlending;
                Console.WriteLine("Getting row paths");
                // ImageCount is updated from this folder, and StackStitcher_DoWork later compares
                // folder sizes against it.
                List<List<string>> ImagRows = Tools.GetRowPaths(Path, ImagesPerRow, VertReversed);
                ImageCount = Tools.GetImageCountFromList(ImagRows);

                var RowImages = ApplyRowTransform(ImagRows);
              return ApplyColTransform(RowImages);

            }
            catch(Exception e)
            {
                Console.WriteLine(e);
            }
            return null;

        }
        /// <summary>
        /// Replays the stored transforms for one row only and returns that row's cropped composite,
        /// or null on any exception. Row must be a valid index in both the regrouped paths and
        /// RowTranslations.
        /// </summary>
        public Image<Gray,byte> ApplyStitchRow(string Path, int Row, int RowPercentage, int ColPercentage, bool colBlending, bool rowBlending, Enums.GrayColours grayColours)
        {
            try
            {
                Console.WriteLine("Apply transforms begin...");
                Cancelled = false;
                WarperColour = grayColours;
                Blending[0] = RowPercentage;
                Blending[1] = ColPercentage;
                ColBlending = colBlending;
                RowBlending = rowBlending;
                Console.WriteLine("Getting row paths");
                List<List<string>> ImagRows = Tools.GetRowPaths(Path, ImagesPerRow, VertReversed);
                List<List<string>> SingleRow = new List<List<string>>();
                SingleRow.Add(ImagRows[Row]);
                ImageCount = Tools.GetImageCountFromList(SingleRow);
                // Row is passed as FirstRow, so the single row reads its own entry in
                // RowTranslations and DestPointsRow instead of entry 0.
                return ApplyRowTransform(SingleRow, Row)[0];
                

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
            return null;

        }
        /// <summary>
        /// Applies transforms using preset details, but does not do filder dialog
        /// </summary>
        public void ApplyStichAsIs(string Path)
        {
            // Starts a background replay of the loaded transforms on the folder at Path. The
            // grouping here uses the preset's ImagesPerRow and VerticalReverse and only sets
            // ImageRows and ImageCount. The worker regroups the folder itself from the
            // ImagesPerRow and VertReversed fields.
            Console.WriteLine("Applying stitch as is");
            ImageRows = Tools.GetRowPaths(Path, PresetStitchVariables.ImagesPerRow, PresetStitchVariables.VerticalReverse);
            ImageCount = Tools.GetImageCountFromList(ImageRows);
            TransfromBackgroundWorker = new BackgroundWorker();
            TransfromBackgroundWorker.DoWork += TransfromBackgroundWorker_DoWork;
            ApplyStitchPath = Path;
            TransfromBackgroundWorker.RunWorkerAsync();
        }
        /// <summary>
        /// Same as the one-argument overload, but the worker also saves the result to SavePath and
        /// reports success or failure through MethodComplete.
        /// </summary>
        public void ApplyStichAsIs(string Path,string SavePath)
        {
            ImageRows = Tools.GetRowPaths(Path, PresetStitchVariables.ImagesPerRow, PresetStitchVariables.VerticalReverse);
          
            TransfromBackgroundWorker = new BackgroundWorker();
            TransfromBackgroundWorker.DoWork += TransfromBackgroundWorkerWithSave_DoWork;
            ApplyStitchPath = Path;
            ImageCount = Tools.GetImageCountFromList(ImageRows);
            TransfromBackgroundWorker.RunWorkerAsync(SavePath);
        }

        /// <summary>
        /// The save path arrives as the worker argument. An exception from the replay, or a null
        /// result that makes Save throw, ends in the outer catch with StitchError set.
        /// </summary>
        private void TransfromBackgroundWorkerWithSave_DoWork(object sender, DoWorkEventArgs e)
        {
            string ImagePath = e.Argument as string;
            try
            {
                CurrentImage = ApplyTransforms(ApplyStitchPath, Blending[0], Blending[1], ColBlending, RowBlending, WarperColour);
                // A failed save sets the error flag, and completion then reports the error.
                try { CurrentImage.Save(ImagePath); StitchError = false; } catch { StitchError = true; }
            }
            catch
            {
                StitchError = true;
            }
            
            UpdateMethodComplete(StitchError ? "An error occured while stitching." : "Apply Stitch Complete");

        }

        /// <summary>
        /// Loads a preset through LoadFromFile and, if it returns true, copies its settings into
        /// the fields and starts a background replay on Path. If it returns false, only "User
        /// aborted" is reported and nothing else changes.
        /// </summary>
        public void ApplyTransformsFromFile(string Path)
        {
            if(PresetStitchVariables.LoadFromFile())
            {
                Cancelled = false;
                ImageRows = Tools.GetRowPaths(Path, PresetStitchVariables.ImagesPerRow, PresetStitchVariables.VerticalReverse);
                ImagesPerRow = PresetStitchVariables.ImagesPerRow;
                resize = PresetStitchVariables.Resize;
                VertReversed = PresetStitchVariables.VerticalReverse;
                ReversedPath = PresetStitchVariables.HorizontalReverse;

                RowTranslations = PresetStitchVariables.RowTranslations;
                ColTranslations = PresetStitchVariables.ColTranslations;
                WarperColour = PresetStitchVariables.warperColour;
                Blending = PresetStitchVariables.HorizVertBlendingPercentage;
                ColBlending = PresetStitchVariables.HorizVertBlending[1];
                RowBlending = PresetStitchVariables.HorizVertBlending[0];

                PerspectiveWarping = PresetStitchVariables.Warping;
                DestPointsCol = PresetStitchVariables.DestPointsCol;
                DestPointsRow = PresetStitchVariables.DestPointsRow;

                this.blendingType = PresetStitchVariables.blendingType;

                TransfromBackgroundWorker = new BackgroundWorker();
                TransfromBackgroundWorker.DoWork += TransfromBackgroundWorker_DoWork;
                ApplyStitchPath = Path;
                TransfromBackgroundWorker.RunWorkerAsync();
                ImageCount = Tools.GetImageCountFromList(ImageRows);

            }
            else { UpdateMethodComplete("User aborted"); }
           
               

           
        }
        /// <summary>
        /// Runs the row and column replays on a folder and returns the full mosaic. The blend
        /// settings passed in overwrite the fields first, so a later call without arguments uses
        /// them too. Afterwards the intermediate row images are disposed.
        /// </summary>
        public Image<Gray, byte> ApplyTransforms(string Path, int RowPercentage, int ColPercentage, bool colBlending, bool rowBlending, Enums.GrayColours grayColours)
        {
            Console.WriteLine("Apply transforms begin...");
            Cancelled = false;
            WarperColour = grayColours;
            Blending[0] = RowPercentage;
            Blending[1] = ColPercentage;
            ColBlending = colBlending;
            RowBlending = rowBlending;
            Console.WriteLine("Getting row paths");
            // Rows are grouped with the current fields, so ImagesPerRow and VertReversed must
            // match the transforms loaded or matched.
            List<List<string>> ImagRows = Tools.GetRowPaths(Path, ImagesPerRow, VertReversed);
                
            var RowImages = ApplyRowTransform(ImagRows);
            var ColImage = ApplyColTransform(RowImages);
            UpdateUI(ColImage.Convert<Bgr,byte>());

            try
            {
                foreach (var row in ImagRows)
                {
                    row.Clear();
                }
                ImagRows.Clear();
                foreach (var rowImage in RowImages)
                {
                    // With a single row that is not mirrored, ColImage can be the same object as
                    // RowImages[0]; this check keeps the returned image from being disposed.
                    if (rowImage != ColImage)
                    {
                        rowImage.Dispose();
                    }
                }
                RowImages.Clear();
            }
            catch (Exception e)
            {
                Tools.LogToFile(logger, Tools.LogLevels.Error, "Stitcher", "Error applying transform { " + e.ToString() + "}");
            }
               
            return ColImage;
        }

        public void ApplyFromFile(string Path)
        {
            
          
            
        }
        /// <summary>
        /// Sets the blend options and starts a background replay of the current transforms on Path.
        /// The result goes into CurrentImage and "Complete" is reported.
        /// </summary>
        public void ApplyTransfromBackgroundThread(string Path, int RowPercentage, int ColPercentage, bool colBlending, bool rowBlending, Enums.GrayColours grayColours)
        {
            TransfromBackgroundWorker = new BackgroundWorker();
            TransfromBackgroundWorker.DoWork += TransfromBackgroundWorker_DoWork;
            ApplyStitchPath = Path;
            WarperColour = grayColours;
            Blending[0] = RowPercentage;
            Blending[1] = ColPercentage;
            ColBlending = colBlending;
            RowBlending = rowBlending;
            TransfromBackgroundWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Any exception is swallowed, and "Complete" is reported in every case, so a subscriber
        /// cannot tell a failure from this message.
        /// </summary>
        private void TransfromBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Console.WriteLine("Applying transforms...");
                CurrentImage = ApplyTransforms(ApplyStitchPath, Blending[0], Blending[1], ColBlending, RowBlending, WarperColour);
            }
            catch
            {

            }

            UpdateMethodComplete("Complete");
        }

        /// <summary>
        /// Uses the two-argument GetRowPaths overload, without the vertical-reverse flag, and
        /// replaces ImageRows and ImageCount with the result.
        /// </summary>
        public int GetTotalImages(string Path)
        {
            ImageRows = Tools.GetRowPaths(Path, ImagesPerRow);
            return ImageCount = Tools.GetImageCountFromList(ImageRows);

        }
        /// <summary>
        /// Create a transform using user parameters
        /// </summary>
        /// <param name="rowValues">first pixel point values, these are illogical X/Y coordinates of each corner</param>
        public void CreateFromCustom(int ImageWidth, int ImageHeight, int ImageCount, int ImagesPerRows, double Resize, bool VerticalReverserd, bool PathReversed, bool Show,
            bool AddRowBlending, bool AddColBlending, int[] RowColBlendRatio, Enums.GrayColours warpColour,Point[] rowValues, Point[] ColValues, int BlendingType)
        {

            // Builds a uniform transform set from user-given corners without reading any files.
            // The ImageWidth by ImageHeight blank image only supplies a size to
            // CreateCustomTransforms. ImageCount / ImagesPerRow sets the number of rows, and a
            // remainder is dropped.
            WarperColour = warpColour;
            ImagesPerRow = ImagesPerRows;
             VertReversed = VerticalReverserd;
            PresetStitchVariables.VerticalReverse = VerticalReverserd;
            PresetStitchVariables.HorizontalReverse = PathReversed;


            Console.WriteLine("Getting Images...");

            Console.WriteLine("Getting Image count...");
            this.ImageCount = ImageCount;
            resize = Resize;
            Cancelled = false;



            ShowImage = Show;


            ReversedPath = PathReversed;
            RowBlending = AddRowBlending;
            ColBlending = AddColBlending;
            MultiThread = false;
            Blending = RowColBlendRatio;
            blendingType = (Enums.BlendingType)BlendingType;


            Console.WriteLine("Creating Transforms");
            Image<Gray, byte> temp = new Image<Gray, byte>(ImageWidth, ImageHeight);
            CreateCustomTransforms(rowValues, ColValues, ImagesPerRow, ImageCount / ImagesPerRow, temp);


        }
        /// <summary>
        /// The labels follow the lists' use: DestPointsCol is shown as "Row" and DestPointsRow as
        /// "Col". It returns an empty string when both lists are empty.
        /// </summary>
        public string GetFirstRowCol()
        {
            StringBuilder sb = new StringBuilder();
            if (DestPointsCol.Count() > 0)
            {
                sb.AppendLine("Row = " + DestPointsCol[0]?.ToString());
            }
            if (DestPointsRow.Count() > 0)
            {
                sb.AppendLine("Col = " + DestPointsRow[0]?.ToString());

            }
            return sb.ToString();
        }
        /// <summary>
        /// Builds one uniform transform for every tile and every row from the given corners, then
        /// starts a background replay on Path. The size of the folder's first tile is read for
        /// CreateCustomTransforms. Each of rowValues and ColValues needs at least four points.
        /// </summary>
        public void ApplyTransfromBackgroundThreadFromCustom(string Path, int ImagesPerRows, double Resize, bool VerticalReverserd, bool PathReversed, bool Show,
            bool AddRowBlending, bool AddColBlending, int[] RowColBlendRatio, Enums.GrayColours warpColour, Point[] rowValues, Point[] ColValues, int BlendingType)
        {
            WarperColour = warpColour;
            ImagesPerRow = ImagesPerRows;
            VertReversed = VerticalReverserd;
            PresetStitchVariables.VerticalReverse = VerticalReverserd;
            PresetStitchVariables.HorizontalReverse = PathReversed;


            Console.WriteLine("Getting Images...");
            ImageRows = Tools.GetRowPaths(Path, ImagesPerRow, VerticalReverserd);

            Console.WriteLine("Getting Image count...");
            ImageCount = Tools.GetImageCountFromList(ImageRows);
            resize = Resize;
            Cancelled = false;



            ShowImage = Show;


            ReversedPath = PathReversed;
            RowBlending = AddRowBlending;
            ColBlending = AddColBlending;
            MultiThread = false;
            Blending = RowColBlendRatio;
            blendingType = (Enums.BlendingType)BlendingType;
            BasePath = Path;


            Console.WriteLine("Creating Transforms");
            // ImageRows[0][0] is loaded as an image only to pass its size; the folder must contain
            // at least one file.
            CreateCustomTransforms(rowValues, ColValues, ImagesPerRow, ImageCount / ImagesPerRow, new Image<Gray, byte>(ImageRows[0][0]));
            ApplyStichAsIs(Path);
        }

        /// <summary>
        /// Like the Point[] overload, but every tile and every row join gets its own point, and the
        /// per-row rotation lists are stored in the preset.
        /// </summary>
        public void ApplyTransfromBackgroundThreadFromCustom(string Path, int ImagesPerRows, double Resize, bool VerticalReverserd, bool PathReversed, bool Show,
            bool AddRowBlending, bool AddColBlending, int[] RowColBlendRatio, Enums.GrayColours warpColour, List<Point> rowValues, List<Point> ColValues, List<List<int>> RowRotations, int BlendingType)
        {
            WarperColour = warpColour;
            ImagesPerRow = ImagesPerRows;
            VertReversed = VerticalReverserd;
            PresetStitchVariables.VerticalReverse = VerticalReverserd;
            PresetStitchVariables.HorizontalReverse = PathReversed;


            Console.WriteLine("Getting Images...");
            ImageRows = Tools.GetRowPaths(Path, ImagesPerRow, VerticalReverserd);

            Console.WriteLine("Getting Image count...");
            ImageCount = Tools.GetImageCountFromList(ImageRows);
            resize = Resize;
            Cancelled = false;



            ShowImage = Show;


            ReversedPath = PathReversed;
            RowBlending = AddRowBlending;
            ColBlending = AddColBlending;
            MultiThread = false;
            Blending = RowColBlendRatio;
            BasePath = Path;
            blendingType = (Enums.BlendingType)BlendingType;


            Console.WriteLine("Creating Transforms");
            CreateCustomTransforms(rowValues, ColValues,RowRotations, ImagesPerRow, ImageCount / ImagesPerRow, new Image<Gray, byte>(ImageRows[0][0]));
            ApplyStichAsIs(Path);
        }
        /// <summary>
        /// Like the Point[] overload, but it also stores one rotation value for every tile and
        /// fills RowVals, ColVals and Cols by ref so that the caller can show the values used.
        /// </summary>
        public void ApplyTransfromBackgroundThreadFromCustom(string Path, int ImagesPerRows, double Resize, bool VerticalReverserd, bool PathReversed, bool Show,
            bool AddRowBlending, bool AddColBlending, int[] RowColBlendRatio, Enums.GrayColours warpColour, 
            Point[] rowValues, Point[] ColValues, int Rotations, ref List<Point> RowVals, ref List<Point> ColVals, ref int Cols, int BlendingType)
        {
            WarperColour = warpColour;
            ImagesPerRow = ImagesPerRows;
            VertReversed = VerticalReverserd;
            PresetStitchVariables.VerticalReverse = VerticalReverserd;
            PresetStitchVariables.HorizontalReverse = PathReversed;


            Console.WriteLine("Getting Images...");
            ImageRows = Tools.GetRowPaths(Path, ImagesPerRow, VerticalReverserd);

            Console.WriteLine("Getting Image count...");
            ImageCount = Tools.GetImageCountFromList(ImageRows);
            resize = Resize;
            Cancelled = false;



            ShowImage = Show;


            ReversedPath = PathReversed;
            RowBlending = AddRowBlending;
            ColBlending = AddColBlending;
            blendingType = (Enums.BlendingType)BlendingType;
            MultiThread = false;
            Blending = RowColBlendRatio;
            BasePath = Path;


            Console.WriteLine("Creating Transforms");
            // Cols is the number of rows, ImageCount / ImagesPerRow; for example, 20 files at 5
            // per row give 4.
            Cols = ImageCount / ImagesPerRow;
            CreateCustomTransforms(rowValues, ColValues,Rotations, ImagesPerRow,ImageCount/ImagesPerRow, new Image<Gray, byte>(ImageRows[0][0]),ref RowVals,ref ColVals);
            ApplyStichAsIs(Path);
        }
        /// <summary>
        /// Fills the transform fields and the preset in memory without writing a file. Every tile
        /// pair gets the same four row corners and every row join gets the same four column
        /// corners. For example, 4 tiles per row and 3 rows give 3 row lists of 4 entries, 2 column
        /// entries, 12 RowVals and 2 ColVals.
        /// </summary>
        public void CreateCustomTransforms(Point[] rowValues, Point[] ColValues,int Rotation, int ImagesPerRows, int Cols, Image<Gray,byte> FirstImage, ref List<Point> RowVals, ref List<Point> ColVals)
        {

            RowVals.Clear();
            ColVals.Clear();
            Console.WriteLine("Staring transform creator...");
           
            int height=(int)(FirstImage.Height * resize);
            int width = (int)(FirstImage.Width * resize);
            //RowVals
            List<List<VectorOfPoint>> MacroRow = new List<List<VectorOfPoint>>();
            List<List<PointF[]>> MacroRowDest = new List<List<PointF[]>>();
            List<List<int>> RowRotation = new List<List<int>>();
            int CurrentCol = 0;
            List<VectorOfPoint> VecRow = new List<VectorOfPoint>();
            List<PointF[]> VecRowDest = new List<PointF[]>();
            List<int> VecRowRotation = new List<int>();
            // One entry is made for each tile, not each pair; the replay reads only the first
            // ImagesPerRows - 1 of them.
            for (int i = 0; i < ImagesPerRows; i++)//X
            {
                VecRow.Add(new VectorOfPoint(rowValues));
                VecRowRotation.Add(Rotation);
                PointF[] FltTrans = new PointF[4] {     rowValues[0],    
                                                                                 rowValues[1],  
                                                                                  rowValues[2],                                                                                
                                                                                 rowValues[3] };

                VecRowDest.Add(FltTrans);
                Console.WriteLine("Row part" + i + " added");
            }

            // The same VecRow, VecRowDest and VecRowRotation objects are added for every row, so
            // all rows share one list, and a change to one row's entry shows in every row.
            for (int i = 0; i < Cols; i++)
            {

                MacroRow.Add(VecRow);
                MacroRowDest.Add(VecRowDest);
                RowRotation.Add(VecRowRotation);
                Console.WriteLine("Row " + i + " added");
            }
            // RowVals gets one copy of the first row corner for each tile; with 4 tiles per row
            // and 3 rows that is 12 points.
            for(int i = 0; i < Cols * ImagesPerRow; i++)
            {
                RowVals.Add(rowValues[0]);
            }
            //COLS

            List<VectorOfPoint> VecCol = new List<VectorOfPoint>();
            List<PointF[]> VecColDest = new List<PointF[]>();
            PointF[] VecColDestPoint = new PointF[] {   ColValues[0],ColValues[1],ColValues[2],
                ColValues[3],};

            // Cols - 1 joins connect Cols rows, and each join uses the same VecColDestPoint array.
            for (int i = 0; i < Cols - 1; i++)
            {

                VecCol.Add(new VectorOfPoint(ColValues));
                VecColDest.Add(VecColDestPoint);
                ColVals.Add(ColValues[0]);

                Console.WriteLine("Col " + i + " added");
            }
            // These replace the matching results entirely, so any earlier matched transforms are
            // dropped here.
            DestPointsCol = VecColDest;
            DestPointsRow = MacroRowDest;
            ColTranslations = VecCol;
            RowTranslations = MacroRow;
            PresetStitchVariables.RowTranslations = RowTranslations;
            PresetStitchVariables.DestPointsRow = DestPointsRow;
            PresetStitchVariables.ColTranslations = ColTranslations;
            PresetStitchVariables.DestPointsCol = DestPointsCol;
            PresetStitchVariables.Resize = resize;
            PresetStitchVariables.HorizVertBlending = new bool[] { RowBlending, ColBlending };
            PresetStitchVariables.HorizVertBlendingPercentage = new int[] { Blending[0], Blending[1] };
            PresetStitchVariables.ImagesPerRow = ImagesPerRow;
            PresetStitchVariables.warperColour = WarperColour;
            // Warping is always stored as false for custom transforms, whatever PerspectiveWarping
            // holds.
            PresetStitchVariables.Warping = false;
            PresetStitchVariables.blendingType = blendingType;
            PresetStitchVariables.Rotations = RowRotation;
            


        }

        /// <summary>
        /// Builds transforms from one point per tile and one point per row join; all four corners
        /// of each transform are that single point. rowValues needs at least ImagesPerRows * Cols
        /// points and ColValues at least Cols - 1. For example, 3 tiles per row and 2 rows use
        /// points 0 to 2 for row 0, points 3 to 5 for row 1, and ColValues[0] for the single join.
        /// </summary>
        public void CreateCustomTransforms(List<Point> rowValues, List<Point> ColValues,List<List<int>> RowRotations, int ImagesPerRows, int Cols, Image<Gray, byte> FirstImage)
        {

            Console.WriteLine("Staring transform creator...");

            int height = (int)(FirstImage.Height * resize);
            int width = (int)(FirstImage.Width * resize);
            //RowVals
            List<List<VectorOfPoint>> MacroRow = new List<List<VectorOfPoint>>();
            List<List<PointF[]>> MacroRowDest = new List<List<PointF[]>>();
            int CurrentCol = 0;
            List<VectorOfPoint> VecRow = new List<VectorOfPoint>();
            List<PointF[]> VecRowDest = new List<PointF[]>();
            int check = 0;
            for (int i =0; i < ImagesPerRows*Cols; i++)//X
            {
                check++;
                Point[] rowClassic = new Point[4] { rowValues[i], rowValues[i], rowValues[i], rowValues[i]};
                PointF[] FltTrans = new PointF[4] {     rowValues[i],
                                                                                 rowValues[i],
                                                                                  rowValues[i],
                                                                                 rowValues[i] };

                VecRowDest.Add(FltTrans);
                VecRow.Add(new VectorOfPoint(rowClassic));
                Console.WriteLine("Row point " + i + " added X =" + rowValues[i].X + " Y=" + rowValues[i].Y);
                // A row closes after ImagesPerRows points, one per image, so Cols rows are built
                // and entry x of a row joins image x to image x + 1; the last entry is not read,
                // as in the other overloads.
                if(check == ImagesPerRows)
                {
                    MacroRow.Add(VecRow);
                    MacroRowDest.Add(VecRowDest);
                    VecRow = new List<VectorOfPoint>();
                    VecRowDest = new List<PointF[]>();
                    DestPointsRow = new List<List<PointF[]>>();
                    check = 0;
                }    
            }

            //COLS

            List<VectorOfPoint> VecCol = new List<VectorOfPoint>();
            List<PointF[]> VecColDest = new List<PointF[]>();

            // Join i between row i and row i + 1 takes ColValues[i] for all four corners.
            for (int i = 0; i < Cols-1; i++)
            {

                Point[] ColClassic = new Point[4] {ColValues[i],ColValues[i],ColValues[i],
             ColValues[i] };
                PointF[] VecColDestPoint = new PointF[] {ColValues[i],ColValues[i],ColValues[i],
             ColValues[i] };
                VecCol.Add(new VectorOfPoint(ColClassic));
                VecColDest.Add(VecColDestPoint);

                Console.WriteLine("Col " + i + " added");
            }
            DestPointsCol = VecColDest;
            DestPointsRow = MacroRowDest;
            ColTranslations = VecCol;
            RowTranslations = MacroRow;
            PresetStitchVariables.RowTranslations = RowTranslations;
            PresetStitchVariables.DestPointsRow = DestPointsRow;
            PresetStitchVariables.ColTranslations = ColTranslations;
            PresetStitchVariables.DestPointsCol = DestPointsCol;
            PresetStitchVariables.Resize = resize;
            PresetStitchVariables.HorizVertBlending = new bool[] { RowBlending, ColBlending };
            PresetStitchVariables.HorizVertBlendingPercentage = new int[] { Blending[0], Blending[1] };
            PresetStitchVariables.ImagesPerRow = ImagesPerRow;
            PresetStitchVariables.warperColour = WarperColour;
            PresetStitchVariables.Warping = false;
            PresetStitchVariables.blendingType = blendingType;
            // The rotation lists are stored as given, without checking that their shape matches
            // the rows built here.
            PresetStitchVariables.Rotations = RowRotations;



        }
        /// <summary>
        /// Same uniform layout as the rotation overload, but it neither fills caller lists nor sets
        /// the preset's Rotations, so the preset keeps whatever rotations it held before.
        /// </summary>
        public void CreateCustomTransforms(Point[] rowValues, Point[] ColValues,int ImagesPerRows, int Cols, Image<Gray, byte> FirstImage)
        {

            Console.WriteLine("Staring transform creator...");

            int height = (int)(FirstImage.Height * resize);
            int width = (int)(FirstImage.Width * resize);
            //RowVals
            List<List<VectorOfPoint>> MacroRow = new List<List<VectorOfPoint>>();
            List<List<PointF[]>> MacroRowDest = new List<List<PointF[]>>();
            int CurrentCol = 0;
            List<VectorOfPoint> VecRow = new List<VectorOfPoint>();
            List<PointF[]> VecRowDest = new List<PointF[]>();
            for (int i = 0; i < ImagesPerRows; i++)//X
            {
                PointF[] FltTrans = new PointF[4] {     rowValues[0],
                                                                                 rowValues[1],
                                                                                  rowValues[2],
                                                                                 rowValues[3] };

                VecRowDest.Add(FltTrans);
                // The whole rowValues array becomes the transform, while the destination array
                // takes only its first four points.
                VecRow.Add(new VectorOfPoint(rowValues));
                Console.WriteLine("Row part" + i + " added");
            }

            for (int i = 0; i < Cols; i++)
            {

                MacroRow.Add(VecRow);
                MacroRowDest.Add(VecRowDest);
                Console.WriteLine("Row " + i + " added");
            }
            //COLS

            List<VectorOfPoint> VecCol = new List<VectorOfPoint>();
            List<PointF[]> VecColDest = new List<PointF[]>();
             PointF[] VecColDestPoint = new PointF[] {   ColValues[0],ColValues[1],ColValues[2],
              ColValues[3],};

            for (int i = 0; i < Cols - 1; i++)
            {

                VecCol.Add(new VectorOfPoint(ColValues));
                VecColDest.Add(VecColDestPoint);

                Console.WriteLine("Col " + i + " added");
            }
            DestPointsCol = VecColDest;
            DestPointsRow = MacroRowDest;
            ColTranslations = VecCol;
            RowTranslations = MacroRow;
            PresetStitchVariables.RowTranslations = RowTranslations;
            PresetStitchVariables.DestPointsRow = DestPointsRow;
            PresetStitchVariables.ColTranslations = ColTranslations;
            PresetStitchVariables.DestPointsCol = DestPointsCol;
            PresetStitchVariables.Resize = resize;
            PresetStitchVariables.HorizVertBlending = new bool[] { RowBlending, ColBlending };
            PresetStitchVariables.HorizVertBlendingPercentage = new int[] { Blending[0], Blending[1] };
            PresetStitchVariables.ImagesPerRow = ImagesPerRow;
            PresetStitchVariables.warperColour = WarperColour;
            PresetStitchVariables.Warping = false;
            PresetStitchVariables.blendingType = blendingType;



        }
       
       
        /// <summary>
        /// Starts a background run that replays the current transforms on every subfolder of
        /// PathList and saves one image per folder. If the worker is already busy, nothing starts.
        /// The return value is always false, and the Error argument is not written.
        /// </summary>
        public bool StitchStack(string PathList, Tools.ImageSaveDetails saveDetails, ref string Error)
        {
            bool error = false;
            
            if (StackStitcher.IsBusy != true)
            {
                // The save folder is checked before the worker starts, with true passed to
                // Tools.CheckIfFolderExists.
                Tools.CheckIfFolderExists(saveDetails.SaveFolder, true);
                StackPath = PathList;
                StackStitcher.DoWork += StackStitcher_DoWork;
                StackStitcher.WorkerReportsProgress = true;
                StackStitcher.WorkerSupportsCancellation = true;
                StackStitcher.RunWorkerAsync(saveDetails);
                Cancelled = false;
                // MultiThread suppresses the per-pair previews in the matching passes; LoadImages
                // and the custom setup methods clear it again.
                MultiThread = true;
            }
            
            return error;
        }
       
       
        /// <summary>
        /// Matches two files once with the chosen detector and shows their joined preview. It
        /// returns the four corners from FeatureMatch, which can be used as custom row or column
        /// values. It replaces this instance's Detector and bFMatcher as LoadImages does.
        /// </summary>
        public Point[] GetPoints(string Pic1, string Pic2, double Resize, Enums.FeatureFinders Matcher)
        {
            Tools.GetFeatureMatcher(Matcher, ref Detector, ref bFMatcher);
            Image<Gray, byte> first = new Image<Gray, byte>(Pic1);
            Image<Gray, byte> next = new Image<Gray, byte>(Pic2);
            first = first.Resize(Resize, Inter.Cubic);
            next = next.Resize(Resize, Inter.Cubic);
            CvInvoke.CLAHE(first, 2, new Size(8, 8), first);
            CvInvoke.CLAHE(next, 2, new Size(8, 8), next);
            int[] topLeft = new int[2];
            int[] previousLength = new int[2];
            PointF[] destPts = null;
            // Here Pic1 is passed as the image to place and Pic2 as the base, the reverse of the
            // order used in the row pass, and the preview join below swaps them to match.
            VectorOfPoint Translation = ToolsOpenCV.FeatureMatch(first, next, Detector, bFMatcher, ref destPts);
            if (Translation != null)
            {
                first = ToolsOpenCV.ApplyTransfrom(new Image<Gray, byte>[] {
                                            next, first }, Translation, ref topLeft, ref previousLength, Enums.CornerFading.Row, destPts, false, false, false, Blending[1],WarperColour, blendingType,0);
                UpdateUI(first.Convert<Bgr, byte>());


            }
            return Translation.ToArray();
        }
        /// <summary>
        /// Writes a 16-bit single-channel, uncompressed TIFF with the whole image as one strip.
        /// Resolution tags are included when ResX and ResY are set.
        /// </summary>
        public void Write16BitTif(string FilePath, Image<Gray, short> Image16)
        {
            Console.WriteLine("Saving image");
            int width = Image16.Width;
            int height = Image16.Height;
            using (Tiff output = Tiff.Open(FilePath, "w"))
            {
                output.SetField(TiffTag.IMAGEWIDTH, new object[] { width });
                output.SetField(TiffTag.IMAGELENGTH, new object[] { height });
                output.SetField(TiffTag.SAMPLESPERPIXEL, new object[] { 1 });
                output.SetField(TiffTag.BITSPERSAMPLE, new object[] { 16 });
                output.SetField(TiffTag.ORIENTATION, new object[] { Orientation.TOPLEFT });
                // ROWSPERSTRIP equal to the height puts all scanlines into one strip.
                output.SetField(TiffTag.ROWSPERSTRIP, new object[] { height });
                output.SetField(TiffTag.PLANARCONFIG, new object[] { PlanarConfig.CONTIG });
                output.SetField(TiffTag.PHOTOMETRIC, new object[] { Photometric.MINISBLACK });
                output.SetField(TiffTag.COMPRESSION, new object[] { Compression.NONE });
                output.SetField(TiffTag.FILLORDER, new object[] { FillOrder.MSB2LSB });

                // Resolution tags are written only when both values have been set away from -1,
                // and the unit is centimetres.
                if(ResX!=-1 && ResY!=-1)
                {
                    output.SetField(TiffTag.RESOLUTIONUNIT, new object[] { ResUnit.CENTIMETER });
                    output.SetField(TiffTag.XRESOLUTION, new object[] { ResX });
                    output.SetField(TiffTag.YRESOLUTION, new object[] { ResY });
                }
                // Each row is copied into a short array and then into bytes in the machine's byte
                // order; for example, a 2000-pixel row becomes 4000 bytes.
                for (int i = 0; i < height; i++)
                {
                    short[] image16 = new short[width];
                    for (int j = 0; j < width; j++)
                        image16[j] = Image16.Data[i, j, 0];


                    byte[] buffer = new byte[image16.Length * sizeof(short)];
                    Buffer.BlockCopy(image16, 0, buffer, 0, buffer.Length);
                    output.WriteScanline(buffer, i);
                }

            }
        }
        /// <summary>
        /// Replays the current transforms on each subfolder of StackPath in turn and saves each
        /// mosaic numbered by its folder position. Folders whose file count differs from ImageCount
        /// are logged and skipped, and an error on one folder is logged and the loop goes on. The
        /// handler detaches itself on every exit so that the next StitchStack attaches it once.
        /// </summary>
        private void StackStitcher_DoWork(object sender, DoWorkEventArgs e)
        {
            ResX = -1;
            ResY = -1;
            Tools.LogToFile(logger, Tools.LogLevels.Info, "Stitcher", "Starting second thread stitcher...");
            int CurrentStack = 1;
            // TotalStacks is the divisor for progress; a StackPath with no subfolders makes the
            // loop below do nothing.
            int TotalStacks = DirectoryTools.GetFolders(StackPath).Count();
            Console.WriteLine(TotalStacks);
            var data = e.Argument as Tools.ImageSaveDetails;
            try
            {
                try
                {
                    // A negative DistancePerPixel means the resolution is read from the first
                    // image file of the first subfolder and scaled by resize. For example, 300 at
                    // 0.5 gives 150.
                    if(data.DistancePerPixel<0)
                    {
                        
                        using (Tiff output = Tiff.Open(DirectoryTools.GetImageFiles(DirectoryTools.GetFolders(StackPath)[0])[0], "r"))
                        {
                           // ToInt truncates the stored resolution to a whole number before it is
                           // scaled.
                           ResX =output.GetField(TiffTag.XRESOLUTION)[0].ToInt();
                           ResY = output.GetField(TiffTag.YRESOLUTION)[0].ToInt();
                            double width = output.GetField(TiffTag.IMAGEWIDTH)[0].ToInt();
                            double height = output.GetField(TiffTag.IMAGELENGTH)[0].ToInt();
                            ResX *= resize;
                            ResY *= resize;
                        }
                    }
                    else
                    {
                        // The tags take pixels per centimetre, and a resized pixel spans
                        // DistancePerPixel / resize centimetres. For example, 0.0002 at 0.5 gives
                        // 2500. Any failure while reading resolution is ignored, and ResX/ResY
                        // keep whatever was set so far.
                        ResX = ResY = resize / data.DistancePerPixel;
                        Console.WriteLine("Distance per pixel=" + data.DistancePerPixel);
                    }
                   
                }
                catch
                {

                }
                foreach (var folder in DirectoryTools.GetFolders(StackPath))
                {
                    if (!Cancelled)
                    {
                        // ImageCount comes from the latest load or apply call, so every folder
                        // must hold exactly that many files to be stitched.
                        if (DirectoryTools.GetImageFiles(folder).Count() == ImageCount)
                        {
                            try
                            {
                                // For TIFF output the 8-bit mosaic is converted to 16-bit shorts,
                                // which keeps the 0 to 255 values, and written with the resolution
                                // tags; any other type is saved through Emgu's Save.
                                if (data.ImageSaveType == Enums.ImgType.tif)
                                {
                                    Image<Gray, short> ToBeSaved = ApplyTransforms(folder, Blending[0], Blending[1], ColBlending, RowBlending, WarperColour).Convert<Gray, short>();
                                    Write16BitTif(Tools.ImageSavePathCreator(data.SaveFolder,data.ImagePrefix,CurrentStack,data.ImageSaveType), ToBeSaved);
                                }
                                else
                                {
                                    Image<Gray, byte> ToBeSaved = ApplyTransforms(folder, Blending[0], Blending[1], ColBlending, RowBlending, WarperColour);
                                    ToBeSaved.Save(Tools.ImageSavePathCreator(data.SaveFolder, data.ImagePrefix, CurrentStack, data.ImageSaveType));
                                }
                               
                            }
                            catch(Exception p)
                            {
                                Console.WriteLine("Error");
                                Tools.LogToFile(logger, Tools.LogLevels.Error,"Stitcher", "Error stitching folder " + folder + " {" + p.ToString() + "}");
                            }



                        }
                        else
                        {
                            Console.WriteLine("Not enough images in file");
                            Tools.LogToFile(logger, Tools.LogLevels.Error,"Stitcher", "File " + folder + " does not contain enough images");
                        }
                      
                    // Progress is in whole percent, for example 3 of 8 folders gives 37.
                    // CurrentStack goes up for skipped folders too, so file numbers follow folder
                    // order.
                    StackStitcher.ReportProgress((CurrentStack*100/TotalStacks));
                        CurrentStack++;

                        Console.WriteLine(CurrentStack);
                    }
                    else
                    {
                        Console.WriteLine("Cancelled");
                        // On cancellation the handler is detached before returning, as on the
                        // normal exit below.
                        StackStitcher.DoWork -= StackStitcher_DoWork;
                        return;
                    }
                }
            }
            catch
            {

            }
            // Detaching here means the next StitchStack call adds a single handler instead of
            // running this method twice per folder.
            StackStitcher.DoWork -= StackStitcher_DoWork;
        }

    }
}
