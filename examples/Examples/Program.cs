// One short example for each library, chosen by the first argument (see README.md).
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using CyroDor;
using DalriTix;
using DalriTix.Util;
using Emgu.CV;
using Emgu.CV.Features2D;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using IndigoStitcher;
using Kitware.VTK;
using MiteRex;
using SeldeTia.Imaging.VolumeRendering;
using SeldeTia.Properties;
using Syncfusion.Themes.IndigoTheme.WPF;

namespace Examples
{
    public static class Program
    {
        /// <summary>
        /// The first argument picks the job; each when guard needs enough arguments, so a short
        /// argument list falls through to the usage line and returns 1.
        /// </summary>
        public static int Main(string[] args)
        {
            string job = args.Length > 0 ? args[0] : "";
            switch (job)
            {
                case "theme":
                    // The second argument is the key, or an empty string when it is missing.
                    foreach (string uri in new IndigoThemeSkinHelper().GetDictionaries(args.Length > 1 ? args[1] : "", ""))
                    {
                        Console.WriteLine(uri);
                    }
                    return 0;
                case "ui":
                    return Ui();
                case "process" when args.Length > 2:
                    return Process(args[1], args[2]);
                case "split" when args.Length > 3:
                    return Split(args[1], args[2], args[3]);
                case "volume" when args.Length > 1:
                    return Volume(args[1]);
                case "stitch" when args.Length > 3:
                    // int.Parse throws when the per-row count is not a number.
                    return Stitch(args[1], int.Parse(args[2]), args[3]);
                default:
                    Console.WriteLine("usage: Examples theme KEY | ui | process FOLDER OUT | split FOLDER OUT1 OUT2 | volume FOLDER | stitch FOLDER PERROW OUT");
                    return 1;
            }
        }

        static int Process(string folder, string output)
        {
            ImageProcessor processor = new ImageProcessor();
            string error = "";
            // An AutoResetEvent keeps a signal until a wait consumes it, so an ImageProcessed
            // raised before the matching WaitOne is not lost; each call that reprocesses the
            // preview is followed by one wait.
            AutoResetEvent processed = new AutoResetEvent(false);
            processor.ImageProcessed += () => processed.Set();
            // The || short-circuits, so SetCurrentImage runs only when SetNewPath returned 0; a
            // non-zero result from either prints error and stops.
            if (processor.SetNewPath(folder, ref error) != 0 || processor.SetCurrentImage(processor.Images[0], ref error, true) != 0)
            {
                Console.WriteLine(error);
                return 1;
            }
            processed.WaitOne();
            Console.WriteLine("first image: " + processor.CurrentImageName + " " + processor.Resolution);
            // Each settings change raises one more ImageProcessed, consumed by the wait after it.
            processor.Brightness(false, 0, true, 20);
            processed.WaitOne();
            processor.Clahe(true, processor.GetClaheGridSize(2), 2);
            processed.WaitOne();

            // ProcessStack saves only into a folder that already exists.
            Directory.CreateDirectory(output);
            ManualResetEvent saved = new ManualResetEvent(false);
            // The handler is attached before ProcessStack starts the worker, so completion cannot
            // be missed; saved is set even when the worker failed, so the wait below always ends.
            processor.ImageProcessorSaveWorker.RunWorkerCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    Console.WriteLine(e.Error.Message);
                }
                saved.Set();
            };
            processor.ProcessStack(new SavingInformation(output, MiteRex.Properties.ImgType.bmp, "processed"));
            saved.WaitOne();
            foreach (string file in Directory.GetFiles(output).OrderBy(f => f))
            {
                Console.WriteLine("written: " + file);
            }
            return 0;
        }

        // Writes count 64x48 slices of a white disc growing on black, when the folder does not exist yet.
        static void SampleStack(string folder, int count)
        {
            // An existing folder is left as it is, so its contents are never checked or replaced.
            if (Directory.Exists(folder))
            {
                return;
            }
            Directory.CreateDirectory(folder);
            for (int i = 0; i < count; i++)
            {
                Image<Gray, byte> slice = new Image<Gray, byte>(64, 48, new Gray(0));
                for (int y = 0; y < 48; y++)
                {
                    for (int x = 0; x < 64; x++)
                    {
                        // The disc is centred at (32, 24) with radius 3 + 2i: slice 0 has radius
                        // 3, slice 5 radius 13.
                        if ((x - 32) * (x - 32) + (y - 24) * (y - 24) <= (3 + 2 * i) * (3 + 2 * i))
                        {
                            slice[y, x] = new Gray(255);
                        }
                    }
                }
                slice.Save(Path.Combine(folder, "slice" + i.ToString("000") + ".jpg"));
            }
        }

        static int Split(string folder, string out1, string out2)
        {
            if (!Directory.Exists(folder))
            {
                // The sample goes into a subfolder because SplitFolders works on each subfolder;
                // with six slices and 3 per tree, each output gets three.
                SampleStack(Path.Combine(folder, "stack000"), 6);
            }
            StackTools.SplitMontageImages split = new StackTools.SplitMontageImages();
            split.Events.UpdateInvoked += (s, e) => Console.WriteLine(e);
            split.Events.CompleteInvoked += (s, e) => Console.WriteLine(e);
            // TOP_BOTTOM: the first 3 images of each subfolder go to OUT1, the rest to OUT2.
            split.SplitFolders(folder, 3, 0, out1, out2, "Top", "Bottom", SplitMode.TOP_BOTTOM);
            // Only output folders that exist are listed, recursively and sorted by path.
            foreach (string file in new[] { out1, out2 }.Where(Directory.Exists).SelectMany(o => Directory.GetFiles(o, "*", SearchOption.AllDirectories)).OrderBy(f => f))
            {
                Console.WriteLine(file);
            }
            return 0;
        }

        static int Volume(string folder)
        {
            // Eight slices, radii 3 to 17, all inside the 64x48 frame.
            SampleStack(folder, 8);
            // The window gets its renderer before Renderer wraps it and init is called.
            vtkRenderWindow window = vtkRenderWindow.New();
            window.AddRenderer(vtkRenderer.New());
            Renderer renderer = new Renderer(window);
            renderer.init();
            VolumeRendering.RenderingInformation info = new VolumeRendering.RenderingInformation
            {
                FilePath = folder,
                TempSaveFolder = Path.Combine(Path.GetTempPath(), "calleno-volume-temp"),
                UseTempFolder = true,
                AutoProcessImages = true,
                X = 0.5, Y = 0.5, Z = 2, ImageSkip = 1
            };
            // Half-size processed copies go to the temp folder, then the volume is built from them.
            renderer.NewRender(info, 0.5M);
            string[] done = { "Images processed", "No new images", "Waiting for more images" };
            // Polls every 100 ms with no time limit; the loop ends only on one of the three
            // statuses above.
            while (!done.Contains(renderer.Status))
            {
                Thread.Sleep(100);
            }
            Console.WriteLine(renderer.Status);
            renderer.AddMeasuringTool(new[] { true, true, true });
            // ImageWidth and ImageHeight are not set in the initializer, so these are the values
            // left in info after rendering.
            Console.WriteLine("slices: " + info.ImageWidth + " x " + info.ImageHeight + " px");
            Console.WriteLine("volume (microns): " + string.Join(" x ", renderer.GetVolumeDimensions()));
            return 0;
        }

        // Writes two rows of perRow 320x240 tiles cut from random grey triangles, when the folder
        // does not exist yet: each tile lies 80 px left of and 8 px above the one before it.
        static void SampleTiles(string folder, int perRow)
        {
            if (Directory.Exists(folder))
            {
                return;
            }
            Directory.CreateDirectory(folder);
            Random random = new Random(1);
            // For 3 tiles per row the texture is 560x424; the seed 1 gives the same triangles on
            // every run.
            Image<Gray, byte> texture = new Image<Gray, byte>(320 + 80 * perRow, 400 + 8 * perRow, new Gray(128));
            for (int i = 0; i < texture.Width * texture.Height / 300; i++)
            {
                int x = random.Next(texture.Width), y = random.Next(texture.Height);
                texture.FillConvexPoly(new[] { new Point(x, y), new Point(x + random.Next(-30, 30), y + random.Next(-30, 30)), new Point(x + random.Next(-30, 30), y + random.Next(-30, 30)) }, new Gray(random.Next(20, 256)));
            }
            for (int r = 0; r < 2; r++)
            {
                for (int t = 0; t < perRow; t++)
                {
                    // For 3 per row, row 0 tiles start at (160, 24), (80, 16) and (0, 8); row 1 is
                    // 150 px lower, so its first tile ends at 174 + 240 = 414, inside the
                    // 424-pixel height.
                    texture.ROI = new Rectangle(80 * (perRow - 1 - t), 8 * perRow + 150 * r - 8 * t, 320, 240);
                    // Names are "tile", the row and a two-digit tile number, such as tile001.bmp.
                    texture.Copy().Save(Path.Combine(folder, "tile" + r + t.ToString("00") + ".bmp"));
                }
            }
        }

        static int Stitch(string folder, int perRow, string output)
        {
            SampleTiles(folder, perRow);
            CustomStitcher stitcher = new CustomStitcher();
            stitcher.LoadImages(folder, perRow);

            // Tile 1 is matched against tile 0; its top-left corner is where tile 1 lies from tile 0,
            // and half of that is the nudge at the stitcher's half scale.
            Image<Gray, byte> first = new Image<Gray, byte>(stitcher.RowPaths[0][0]);
            Image<Gray, byte> second = new Image<Gray, byte>(stitcher.RowPaths[0][1]);
            // Both start null and are created by GetFeatureMatcher through ref.
            Feature2D detector = null;
            BFMatcher matcher = null;
            IndigoStitcher.Tools.GetFeatureMatcher(Enums.FeatureFinders.ORB, ref detector, ref matcher);
            PointF[] corners = null;
            VectorOfPoint match = ToolsOpenCV.FeatureMatch(second, first, detector, matcher, ref corners);
            // A null result means no match was found, and the job returns 1.
            if (match == null)
            {
                Console.WriteLine("tiles 0 and 1 do not match");
                return 1;
            }
            Console.WriteLine("tile 1 lies at " + match[3] + " from tile 0");

            // That nudge for every tile of every row; the rows are then joined on a worker.
            stitcher.ImageRowsPose[0][1] = new Point(match[3].X / 2, match[3].Y / 2);
            stitcher.SelectedRow = new[] { 0, 1 };
            stitcher.ApplyCurrentRowToAllRow(false);
            stitcher.ApplyAllRows();
            // Polls every 50 ms with no time limit until there is one joined image per row of
            // paths.
            while (stitcher.ImageRows.Count < stitcher.RowPaths.Count)
            {
                Thread.Sleep(50);
            }
            Directory.CreateDirectory(output);
            // Each joined row is saved as rowN.bmp and its size printed.
            for (int i = 0; i < stitcher.ImageRows.Count; i++)
            {
                string file = Path.Combine(output, "row" + i + ".bmp");
                stitcher.ImageRows[i].Save(file);
                Console.WriteLine("written: " + file + " " + stitcher.ImageRows[i].Width + "x" + stitcher.ImageRows[i].Height);
            }
            return 0;
        }

        static int Ui()
        {
            List<string> list = new List<string> { "a", "b", "c" };
            // Each line prints the list returned by the call.
            Console.WriteLine("up 2:   " + string.Join(",", UITools.MoveListElementUp(2, list)));
            Console.WriteLine("down 0: " + string.Join(",", UITools.MoveListElementDown(0, list)));
            Console.WriteLine("remove 1: " + string.Join(",", UITools.RemoveElement(1, list)));

            CurrentStatus status = new CurrentStatus();
            // The handler is attached before the three calls below, so any DataChange they raise
            // prints the mode, data type and working directory at that moment.
            status.DataChange += () => Console.WriteLine("DataChange: " + status.GetMode() + " " + status.GetDataType() + " '" + status.GetCurrentWorkingDirectory() + "'");
            status.ChangeMode(CurrentMode.Stitching);
            status.SetWorkingData("images", CurrentDataType.Directory);
            status.ChangeMode(CurrentMode.VolumeViewer);
            return 0;
        }
    }
}
