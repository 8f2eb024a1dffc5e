/*
 * Stitches a grid of tile images, whose paths are grouped into rows, by keeping one offset per
 * tile join within a row and one per join between rows, and renders previews of those joins.
 * LoadImages must run first: it fills RowPaths and the zeroed offset lists. SelectImageRow and
 * Shuffle preview one join of two adjacent tiles on a background worker. ApplyAllRows builds every
 * row strip into ImageRows, which SelectImageCol and ShuffleCol then pair up to preview the joins
 * between rows. Rendered images and busy state go out through the UIPreviewUpdate and
 * PreviewIsBusy events, often raised on worker threads.
 */
using BitMiracle.LibTiff.Classic;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using NLog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using static IndigoStitcher.Enums;

namespace IndigoStitcher
{
    public class CustomStitcher
    {
        #region Variables

        /// <summary>
        /// Row strips built by ApplyAllRows, one per row; LoadImages empties the list, so column
        /// previews are refused until a build completes.
        /// </summary>
        public List<Image<Bgr, byte>> ImageRows;
        /// <summary>
        /// Offset of each tile relative to the tile before it, indexed [row][column] and sized Rows
        /// by Columns; ApplyFullRow reads only indices 1 and up, since tile 0 is the base.
        /// </summary>
        public List<List<Point>> ImageRowsPose;
        /// <summary>
        /// One offset per row for joining row strips vertically, indexed by SelectedCol.
        /// </summary>
        public List<Point> ImageColsPose;
        public List<List<string>> RowPaths { get; internal set; }
        public int Rows { get; internal set; }
        public int Columns { get; internal set; }


        public List<Image<Bgr, byte>> CurrentTestImages { get; internal set; }
        /// <summary>
        /// The {row, column} pair of the join being previewed, set by SelectImageRow; Shuffle
        /// writes its nudge into ImageRowsPose at this position.
        /// </summary>
        public int[] SelectedRow = new int[2];

        /// <summary>
        /// Public; this class only reads it, as the index into ImageColsPose for column previews
        /// and ShuffleCol.
        /// </summary>
        public int SelectedCol = 0;


        /// <summary>
        /// The scale LoadImages is given; every tile is resized by it.
        /// </summary>
        private double ImageResize = 0.5;

        public NLog.Logger logger = null;

        /// <summary>
        /// Unlike the preview workers, this instance is kept and reused rather than recreated per
        /// run.
        /// </summary>
        private BackgroundWorker ApplyAllRowsWorker = new BackgroundWorker();
        public PresetStitchVariables PresetStitchVariables = new PresetStitchVariables();

        private BackgroundWorker PreviewBackgroundWorker = new BackgroundWorker();
        private BackgroundWorker PreviewBackgroundWorkerCol = new BackgroundWorker();
        public bool InvertVerticalz = false;
        public event EventHandler<Image<Bgr, byte>> UIPreviewUpdate;
        /// <summary>
        /// The delegate is copied to a local before the null check so that a handler removed by
        /// another thread between the check and the call cannot cause a null invocation.
        /// </summary>
        public virtual void UpdatePreviewUI(Image<Bgr, byte> ImageUpdate)
        {
            EventHandler<Image<Bgr, byte>> uiPreviewUpdate = this.UIPreviewUpdate;
            if (uiPreviewUpdate == null)
                return;
            uiPreviewUpdate(this, ImageUpdate);
        }
        public event EventHandler<bool> PreviewIsBusy;

        /// <summary>
        /// Raised with true when a preview starts and false when it finishes or a request is
        /// refused.
        /// </summary>
        public virtual void UpdatePreviewIsBusy(bool Busy)
        {
            EventHandler<bool> previewIsBusy = this.PreviewIsBusy;
            if (previewIsBusy == null)
                return;
            previewIsBusy(this, Busy);
        }


        public bool InvertVertical { get; internal set; }
        public bool InvertHorizontal { get; internal set; }
        #endregion
        #region Startup

        public CustomStitcher(NLog.Logger loggerOptional = null)
        {
            logger = loggerOptional;
        }

        /// <summary>
        /// Only paths are gathered here; each tile is read from disk and resized when a row or
        /// preview is built. Rows comes from the number of groups Tools.GetRowPaths returns.
        /// </summary>
        public void LoadImages(string Path, int ImagesPerRow, double Resize = 0.5,bool HorizontalReverse = false, bool VerticalReverse = false)
        {
            InvertHorizontal = HorizontalReverse;
            InvertVertical = VerticalReverse;
            ImageResize = Resize;
            RowPaths = Tools.GetRowPaths(Path, ImagesPerRow, false, false, -1);
            Rows = RowPaths.Count();
            Columns = ImagesPerRow;
            ImageRowsPose = new List<List<Point>>();
            ImageColsPose = new List<Point>();
               ImageRows = new List<Image<Bgr, byte>>();
            // For example, 3 rows of 4 columns give three lists of four (0,0) points and three
            // (0,0) column offsets.
            for (int i = 0; i < Rows; i++)
            {
                List<Point> p = new List<Point>();
                for (int t = 0; t < Columns; t++)
                {
                    
                    p.Add(new Point(0, 0));
                }
                ImageRowsPose.Add(p);
                ImageColsPose.Add(new Point(0,0));
            }

        }

        #endregion
        #region Row / Col

        /// <summary>
        /// Builds one row synchronously by loading tile 0 as the base and nudging each following
        /// tile onto the growing result. Offsets accumulate: with column offsets (100,2) and
        /// (98,-1), the cumulative values are (100,2) and then (198,1), and both the cumulative and
        /// the per-join values are passed on. An out-of-range Row throws.
        /// </summary>
        public Image<Bgr, byte> ApplyFullRow(int Row)
        {

            List<string> RowList = RowPaths[Row];
            int CummulativeHeight = 0, CummulativeX = 0;

            Image<Bgr, byte> ApplyResult = new Image<Bgr, byte>(RowList[0]);
            ApplyResult = ApplyResult.Resize(ImageResize, Inter.Area);

            // Only Columns - 1 joins are made; a row with a single tile returns that tile, resized.
            for (int i = 0; i < ImageRowsPose[Row].Count() - 1; i++)
            {
                // Add current values to cumulative totals
                CummulativeX += ImageRowsPose[Row][i + 1].X;
                CummulativeHeight += ImageRowsPose[Row][i + 1].Y;

                // Load and resize next image
                Image<Bgr, byte> image = new Image<Bgr, byte>(RowList[i + 1]);

                image = image.Resize(ImageResize, Inter.Area);
                bool forceCrop = false;
                // For example, with 4 columns the loop runs for i = 0, 1 and 2, and only i = 2
                // forces the crop.
                if (i == ImageRowsPose[Row].Count() - 2) forceCrop = true;

                // Apply nudge based on cumulative values
                ApplyResult = CustomStitcherTools.ApplyNudge(CummulativeX, CummulativeHeight, image, ApplyResult, false, 50, forceCrop, ImageRowsPose[Row][i + 1].X, ImageRowsPose[Row][i + 1].Y, false);

                Console.WriteLine($"Selected Row = {ApplyResult.Height}");
                Console.WriteLine($"CummulativeHeight = {CummulativeHeight}");
                Console.WriteLine($"ImageRowsPose[Row][i + 1].Y = {ImageRowsPose[Row][i + 1].Y}");
                UpdatePreviewUI(ApplyResult);
            }

            return ApplyResult;


        }
        #endregion

        #region Select Images

        /// <summary>
        /// A call made while a build is running does nothing and raises no event.
        /// </summary>
        public void ApplyAllRows()
        {
            if (!ApplyAllRowsWorker.IsBusy)
            {
                ApplyAllRowsWorker.WorkerSupportsCancellation = true;
                ApplyAllRowsWorker.DoWork += ApplyAllRowsWorker_DoWork;
                ApplyAllRowsWorker.RunWorkerAsync();
            }


        }

        private void ApplyAllRowsWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // The rows are built into a new list that replaces ImageRows when it is complete, so a
            // column preview reads the previous rows meanwhile.
            List<Image<Bgr, byte>> Rows = new List<Image<Bgr, byte>>();
            // Each finished row is also sent to the preview as it completes.
            for (int i = 0; i < RowPaths.Count(); i++)
            {
                Rows.Add(ApplyFullRow(i));
                UpdatePreviewUI(Rows[i]);
            }
            ImageRows = Rows;


        }

        /// <summary>
        /// Copies the offset of the selected join to every tile in every row. With UseYAdjuster, Y
        /// grows per column instead; yChange / SelectedRow[1] is integer division, so Y = 7 at
        /// column 2 gives a step of 3 and Y values 0, 3, 6, 9. This needs a prior selection with a
        /// column of 1 or more, because the initial {0,0} divides by zero.
        /// </summary>
        public void ApplyCurrentRowToAllRow(bool UseYAdjuster)
        {
            Point p = ImageRowsPose[SelectedRow[0]][SelectedRow[1]];

            int yChange = p.Y;

            double EstStepY = (yChange / SelectedRow[1]);
            Console.WriteLine($"Selected Row = {SelectedRow[1]}");
            Console.WriteLine($"EstStepY = {EstStepY}");
            Console.WriteLine($"Y Change = {yChange}");

            // The list is rebuilt whole, so column 0 of each row also receives the copied value.
            ImageRowsPose = new List<List<Point>>();
            for (int i = 0; i < Rows; i++)
            {
                List<Point> p1 = new List<Point>();
                for (int t = 0; t < Columns; t++)
                {
                    if (UseYAdjuster)
                    {
                        p1.Add(new Point(p.X, (int)(EstStepY * t)));
                    }
                    else
                    {
                        p1.Add(new Point(p.X, p.Y));

                    }
                }
                ImageRowsPose.Add(p1);

            }

        }
        /// <summary>
        /// Previews the join between row strip Row and the strip below it. This requires Row + 1
        /// &lt; ImageRows.Count, so the last row, or any row before ApplyAllRows has finished, only
        /// reports not-busy. The offset comes from SelectedCol, and Col only has to differ from -1.
        /// </summary>
        public void SelectImageCol(int Row, int Col)
        {
            if (!PreviewBackgroundWorkerCol.IsBusy)
            {

                if (Row !=-1  && Col != -1 && Row + 1 < ImageRows.Count())
                {
                    CurrentTestImages = new List<Image<Bgr, byte>>();
                    var one = ImageRows[Row];
                    var two = ImageRows[Row + 1];

                    CurrentTestImages.Add(one);
                    CurrentTestImages.Add(two);
                    UpdatePreviewIsBusy(true);

                    PreviewBackgroundWorkerCol = new BackgroundWorker();
                    PreviewBackgroundWorkerCol.DoWork += PreviewBackgroundWorkerCol_DoWork;
                    PreviewBackgroundWorkerCol.WorkerSupportsCancellation = true;
                    PreviewBackgroundWorkerCol.RunWorkerAsync(Col);
                }
                else
                {
                    UpdatePreviewIsBusy(false);
                }
            }
            else
            {
                UpdatePreviewIsBusy(false);
            }
        }

        /// <summary>
        /// Renders with the selected column offset, passing 0 and false where the row preview
        /// passes 0.5 and true.
        /// </summary>
        private void PreviewBackgroundWorkerCol_DoWork(object sender, DoWorkEventArgs e)
        {
            
            
            UpdatePreviewUI(
                CustomStitcherTools.ApplyNudge(
                    ImageColsPose[SelectedCol].X,
                    ImageColsPose[SelectedCol].Y,
                    CurrentTestImages[0],
                    CurrentTestImages[1],
                    false,
                    0, false, 
                    ImageColsPose[SelectedCol].X,
                    ImageColsPose[SelectedCol].Y,
                    false
        ));
            UpdatePreviewIsBusy(false);

        }

        /// <summary>
        /// Col must be at least 1 because tile Col - 1 is read. InvertVerticale sets the order:
        /// true passes (Col - 1, Col) and false passes (Col, Col - 1). The tiles come from disk and
        /// are resized by ImageResize.
        /// </summary>
        public void SelectImageRow(int Row, int Col, bool InvertVerticale)
        {
            if (!PreviewBackgroundWorker.IsBusy)
            {
                InvertVerticalz = InvertVerticale;
                CurrentTestImages = new List<Image<Bgr, byte>>();
                Image<Bgr, byte> one = null;
                Image<Bgr, byte> two = null;

                if (InvertVerticale)
                {
                    one = new Image<Bgr, byte>(RowPaths[Row][Col - 1]);
                    two = new Image<Bgr, byte>(RowPaths[Row][Col]);
                    one = one.Resize(ImageResize, Inter.Area);
                    two = two.Resize(ImageResize, Inter.Area);
                }
                else
                {
                    one = new Image<Bgr, byte>(RowPaths[Row][Col]);
                    two = new Image<Bgr, byte>(RowPaths[Row][Col - 1]);
                    one = one.Resize(ImageResize, Inter.Area);
                    two = two.Resize(ImageResize, Inter.Area);
                }




                CurrentTestImages.Add(one);
                CurrentTestImages.Add(two);
                UpdatePreviewIsBusy(true);
                SelectedRow = new int[] { Row, Col };
                PreviewBackgroundWorker = new BackgroundWorker();
                PreviewBackgroundWorker.DoWork += PreviewBackgroundWorker_DoWork;
                PreviewBackgroundWorker.WorkerSupportsCancellation = true;

                PreviewBackgroundWorker.RunWorkerAsync(new int[] { Row, Col });
            }
            else
            {
                UpdatePreviewIsBusy(false);
            }
        }
        #endregion

        /// <summary>
        /// Requires a prior selection, because CurrentTestImages starts null. CancelAsync only sets
        /// a request that the worker does not check, so while a render is still running IsBusy
        /// stays true and this call reports not-busy without storing Nudges.
        /// </summary>
        public void Shuffle(Point Nudges, bool InvertVerticale)
        {
            InvertVerticalz = InvertVerticale;
            if (PreviewBackgroundWorker.IsBusy)
            {
                PreviewBackgroundWorker.CancelAsync();
            }

            if (CurrentTestImages.Count() == 2 && !PreviewBackgroundWorker.IsBusy)
            {
                UpdatePreviewIsBusy(true);
                PreviewBackgroundWorker = new BackgroundWorker();
                PreviewBackgroundWorker.DoWork += PreviewBackgroundWorker_DoWork;
                PreviewBackgroundWorker.WorkerSupportsCancellation = true;

                // This is stored before the worker starts because the worker reads the offset from
                // the list rather than from its argument.
                ImageRowsPose[SelectedRow[0]][SelectedRow[1]] = Nudges;
                PreviewBackgroundWorker.RunWorkerAsync(new int[] { SelectedRow[0], SelectedRow[1] });

            }
            else
            {
                UpdatePreviewIsBusy(false);
            }
        }

        /// <summary>
        /// Works like Shuffle but for the between-rows offset at SelectedCol. CurrentTestImages is
        /// shared with row previews, so it pairs whatever was selected last.
        /// </summary>
        public void ShuffleCol(Point Nudges)
        {
            if (PreviewBackgroundWorkerCol.IsBusy)
            {
                PreviewBackgroundWorkerCol.CancelAsync();
            }

            if (CurrentTestImages.Count() == 2 && !PreviewBackgroundWorkerCol.IsBusy)
            {
                UpdatePreviewIsBusy(true);
                PreviewBackgroundWorkerCol = new BackgroundWorker();
                PreviewBackgroundWorkerCol.DoWork += PreviewBackgroundWorkerCol_DoWork;
                PreviewBackgroundWorkerCol.WorkerSupportsCancellation = true;

                ImageColsPose[SelectedCol] = Nudges;
                PreviewBackgroundWorkerCol.RunWorkerAsync(ImageColsPose[SelectedCol]);

            }
            else
            {
                UpdatePreviewIsBusy(false);
            }
        }

        /// <summary>
        /// The argument is the {row, column} pair, and the offset is read from ImageRowsPose when
        /// the render runs.
        /// </summary>
        private void PreviewBackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            int[] Pix = e.Argument as int[];

            UpdatePreviewUI(
                CustomStitcherTools.ApplyNudge(
                    ImageRowsPose[Pix[0]][Pix[1]].X,
                    ImageRowsPose[Pix[0]][Pix[1]].Y,
                    CurrentTestImages[0],
                    CurrentTestImages[1],
                    false,
                    0.5, false,
                    ImageRowsPose[Pix[0]][Pix[1]].X,
                    ImageRowsPose[Pix[0]][Pix[1]].Y,
                    true
                    ));
            UpdatePreviewIsBusy(false);


        }
    }

}
