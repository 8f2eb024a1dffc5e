/*
 * Checks the IndigoStitcher helpers and CustomStitcher against tiles cut from a seeded random
 * texture at known rectangles, so every expected offset, size and pixel value can be worked out
 * from the cut coordinates. Each test instance gets its own temp folder, made in the constructor
 * and removed in Dispose. Texture and Cut make the images. Corners builds the four-point
 * translation quad that FeatureMatch returns and that ApplyTransfrom and ApplyZTransform take as
 * input. Difference compares results by mean absolute grey level. WaitFor polls until
 * CustomStitcher's background preview workers produce the state under test.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Xml;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Features2D;
using Emgu.CV.Structure;
using Emgu.CV.Util;
using IndigoStitcher;
using Xunit;

namespace CalleNo.Tests
{
    /// <summary>
    /// The stitcher jobs that run under Mono: tiles are cut from a generated textured image at known offsets.
    /// </summary>
    public class IndigoStitcherTests : IDisposable
    {
        /// <summary>
        /// The Guid suffix keeps concurrent or repeated runs apart; xUnit builds a new instance per
        /// test, so each test also gets a fresh folder.
        /// </summary>
        private readonly string Folder = Path.Combine(Path.GetTempPath(), "stitcher-" + Guid.NewGuid().ToString("N"));

        public IndigoStitcherTests()
        {
            Directory.CreateDirectory(Folder);
        }

        public void Dispose()
        {
            // The delete is recursive, so subfolders made by MakeFolder and saved tiles go with
            // it.
            Directory.Delete(Folder, true);
        }

        #region Helpers

        /// <summary>Random grey triangles on mid grey: corners everywhere for the feature finders.</summary>
        private static Image<Gray, byte> Texture(int seed, int width, int height)
        {
            // A fixed seed gives the same texture on every run, so feature matching meets the same
            // corners each time.
            Random random = new Random(seed);
            Image<Gray, byte> image = new Image<Gray, byte>(width, height, new Gray(128));
            // There is one triangle per 300 pixels, so a 480x360 image gets 576.
            for (int i = 0; i < width * height / 300; i++)
            {
                int x = random.Next(width), y = random.Next(height);
                // Random.Next has an exclusive upper bound, so the other two vertices lie -30..29
                // from the first.
                Point[] triangle = { new Point(x, y), new Point(x + random.Next(-30, 30), y + random.Next(-30, 30)), new Point(x + random.Next(-30, 30), y + random.Next(-30, 30)) };
                // Greys run 20..255 over a 128 background, so most triangles stand out as corners.
                image.FillConvexPoly(triangle, new Gray(random.Next(20, 256)));
            }
            return image;
        }

        private static Image<Gray, byte> Cut(Image<Gray, byte> image, Rectangle rect)
        {
            // Copy takes only the ROI rectangle. The ROI is reset afterwards because the same
            // source image is cut again, and later operations on it would otherwise see only this
            // rectangle.
            image.ROI = rect;
            Image<Gray, byte> cut = image.Copy();
            image.ROI = Rectangle.Empty;
            return cut;
        }

        /// <summary>Mean absolute difference of two images of one size (first channel).</summary>
        private static double Difference<TColor>(Image<TColor, byte> a, Image<Gray, byte> b) where TColor : struct, IColor
        {
            // Both images must have the same size, or the pixel loop below would index outside one
            // of the arrays.
            Assert.Equal(b.Size, a.Size);
            // Copying first gives arrays sized to each image's visible area, whatever ROI it
            // carries.
            byte[,,] da = a.Copy().Data, db = b.Copy().Data;
            double sum = 0;
            for (int y = 0; y < b.Height; y++)
            {
                for (int x = 0; x < b.Width; x++)
                {
                    // Only channel 0 is compared, which for a Bgr image is its blue channel.
                    sum += Math.Abs(da[y, x, 0] - db[y, x, 0]);
                }
            }
            // This is the mean per pixel; the tests accept under 1, i.e. practically identical
            // content.
            return sum / (b.Width * b.Height);
        }

        private static void WaitFor(Func<bool> condition)
        {
            // The poll gives up after 30 seconds and fails the test with "timed out".
            DateTime end = DateTime.Now.AddSeconds(30);
            while (!condition())
            {
                Assert.True(DateTime.Now < end, "timed out");
                Thread.Sleep(20);
            }
        }

        private string MakeFolder(string name, params string[] files)
        {
            string folder = Path.Combine(Folder, name);
            Directory.CreateDirectory(folder);
            foreach (string file in files)
            {
                // The files are empty because the path-listing functions under test only look at
                // names.
                File.WriteAllText(Path.Combine(folder, file), "");
            }
            return folder;
        }

        /// <summary>The four corners FeatureMatch reports for an overlay whose content sits d from the base.</summary>
        private static Point[] Corners(Point d, Size size)
        {
            // The order is bottom-left, bottom-right, top-right, top-left. For d=(-60,-20) and
            // 240x180 this gives (-60,160), (180,160), (180,-20), (-60,-20).
            return new[] { new Point(d.X, size.Height + d.Y), new Point(size.Width + d.X, size.Height + d.Y), new Point(size.Width + d.X, d.Y), new Point(d.X, d.Y) };
        }

        #endregion

        [Fact]
        public void GetTotalImagesCountsTopLevelImageFilesOnly()
        {
            // The names mix image extensions, an upper-case JPG and a text file. A subfolder holds
            // one more image that must not be counted.
            string folder = MakeFolder("count", "a.bmp", "b.jpg", "c.tif", "d.tiff", "e.jpeg", "f.bmp", "g.JPG", "notes.txt");
            MakeFolder(Path.Combine("count", "sub"), "h.bmp");

            // The test expects 6 here and 0 for an empty folder.
            Assert.Equal(6, ToolsOpenCV.GetTotalImages(folder, 4));
            Assert.Equal(0, ToolsOpenCV.GetTotalImages(MakeFolder("empty"), 4));
        }

        [Fact]
        public void RowPathsChunkReverseAndRestrict()
        {
            // The files are created out of name order to show that the rows come back sorted by
            // name.
            string folder = MakeFolder("rows", "t6.bmp", "t0.bmp", "t3.bmp", "t1.bmp", "t5.bmp", "t2.bmp", "t4.bmp");
            Func<List<List<string>>, string> names = rows => string.Join("|", rows.Select(r => string.Join(",", r.Select(Path.GetFileNameWithoutExtension))));

            // Chunks of three in name order; the last row holds the remainder, t6.
            Assert.Equal("t0,t1,t2|t3,t4,t5|t6", names(Tools.GetRowPaths(folder, 3)));
            // The third argument reverses the order inside each row but keeps the rows in order.
            Assert.Equal("t2,t1,t0|t5,t4,t3|t6", names(Tools.GetRowPaths(folder, 3, true)));
            // The fourth argument reverses the order of the rows instead.
            Assert.Equal("t6|t3,t4,t5|t0,t1,t2", names(Tools.GetRowPaths(folder, 3, false, true)));
            // A limit of 2 keeps only the first two rows, t0..t5, which are then reversed both
            // ways; the lone t6 row is dropped.
            Assert.Equal("t5,t4,t3|t2,t1,t0", names(Tools.GetRowPaths(folder, 3, true, true, 2)));
        }

        [Fact]
        public void FeatureMatchPairsJoinFolderEndsAndSavePathsArePadded()
        {
            // The names are created out of order; within each folder the images come back sorted.
            string[] folders = { MakeFolder("z1", "b.bmp", "a.bmp"), MakeFolder("z2", "c.bmp", "d.bmp"), MakeFolder("z3", "e.bmp") };
            List<List<string>> pairs = null, stacks = null;

            Assert.True(Tools.GetImagestoFeatureMatch(folders, ref pairs, ref stacks));
            // Each pair joins the last image of one folder to the first of the next: z1 sorts to
            // a,b, so b pairs with c, and d pairs with e.
            Assert.Equal(new[] { "b,c", "d,e" }, pairs.Select(p => string.Join(",", p.Select(Path.GetFileNameWithoutExtension))));
            // The stacks hold each folder's images, in folder order.
            Assert.Equal(new[] { 2, 2, 1 }, stacks.Select(s => s.Count));
            // Reversed, folders are walked from the end, pairing z3's e with z2's last image d,
            // then c with b.
            Tools.GetImagestoFeatureMatch(folders, ref pairs, ref stacks, true);
            Assert.Equal(new[] { "e,d", "c,b" }, pairs.Select(p => string.Join(",", p.Select(Path.GetFileNameWithoutExtension))));

            string saveFolder = Path.Combine(Folder, "out");
            // The index is zero-padded to six digits and joined with a backslash. With both flags
            // left off the folder is not created.
            Assert.Equal(saveFolder + "\\tile000042.bmp", Tools.ImageSavePathCreator(saveFolder, "tile", 42, Enums.ImgType.bmp));
            Assert.False(Directory.Exists(saveFolder + "\\"));
            // With both flags set, jpg yields a ".jpeg" name and the save folder now exists.
            Assert.Equal(saveFolder + "\\tile000007.jpeg", Tools.ImageSavePathCreator(saveFolder, "tile", 7, Enums.ImgType.jpg, true, true));
            Assert.True(Directory.Exists(saveFolder + "\\"));
        }

        [Fact]
        public void FeatureMatchRecoversTheOffsetOfOverlappingCropsAndNotOfUnrelatedOnes()
        {
            Image<Gray, byte> texture = Texture(1, 480, 360);
            // The base crop starts at (100,60) and the overlay at (160,80), so d is base minus
            // overlay origin: (100-160, 60-80) = (-60,-20).
            Image<Gray, byte> baseImage = Cut(texture, new Rectangle(100, 60, 240, 180));
            Image<Gray, byte> overlay = Cut(texture, new Rectangle(160, 80, 240, 180));
            Feature2D detector = null;
            BFMatcher matcher = null;
            // The ORB detector and brute-force matcher both come back through the ref arguments.
            Tools.GetFeatureMatcher(Enums.FeatureFinders.ORB, ref detector, ref matcher);
            PointF[] corners = new PointF[0];

            VectorOfPoint found = ToolsOpenCV.FeatureMatch(baseImage, overlay, detector, matcher, ref corners);

            Assert.NotNull(found);
            Point[] expected = Corners(new Point(-60, -20), overlay.Size);
            for (int i = 0; i < 4; i++)
            {
                // A ±2 pixel tolerance allows for keypoint localisation noise in the estimated
                // quad.
                Assert.InRange(found[i].X, expected[i].X - 2, expected[i].X + 2);
                Assert.InRange(found[i].Y, expected[i].Y - 2, expected[i].Y + 2);
                // The ref corners hold the float form of the same quad; only X is checked against
                // it, to half a pixel.
                Assert.InRange(corners[i].X, found[i].X - 0.5f, found[i].X + 0.5f);
            }

            // The reference is kept to show that a failed match leaves the ref argument untouched.
            PointF[] untouched = corners;
            Image<Gray, byte> unrelated = new Image<Gray, byte>(240, 180, new Gray(90));
            // A flat grey image with one large triangle shares no texture with the base, so no
            // match is expected.
            unrelated.FillConvexPoly(new[] { new Point(20, 20), new Point(200, 40), new Point(120, 160) }, new Gray(200));
            Assert.Null(ToolsOpenCV.FeatureMatch(baseImage, unrelated, detector, matcher, ref corners));
            Assert.Same(untouched, corners);
        }

        [Fact]
        public void ApplyTransfromJoinsTwoTilesByTheirTranslation()
        {
            Image<Gray, byte> texture = Texture(3, 400, 300);
            Size tile = new Size(200, 150);
            // Tile 1 lies 60 left and 20 above tile 0; the join has tile 1 at its origin.
            Point[] transform = Corners(new Point(-60, -20), tile);
            foreach (Enums.BlendingType blending in new[] { Enums.BlendingType.Crop, Enums.BlendingType.Feather })
            {
                // Tile 0 is cut at (160,100) and tile 1 at (100,80); each pair is cut fresh for
                // every blending type.
                Image<Gray, byte>[] pair = { Cut(texture, new Rectangle(new Point(160, 100), tile)), Cut(texture, new Rectangle(new Point(100, 80), tile)) };
                int[] topLeft = new int[2], lengths = new int[2];

                Image<Gray, byte> joined = ToolsOpenCV.ApplyTransfrom(pair, new VectorOfPoint(transform), ref topLeft, ref lengths, Enums.CornerFading.Row,
                    Array.ConvertAll(transform, p => (PointF)p), false, false, false, 50, Enums.GrayColours.White, blending);

                // The join is the union of the two rectangles: x 100..360 gives 260 and y 80..250
                // gives 170.
                Assert.Equal(new Size(260, 170), joined.Size);
                // Tile 1 sits at the join's origin.
                Assert.True(Difference(Cut(joined, new Rectangle(Point.Empty, tile)), Cut(texture, new Rectangle(new Point(100, 80), tile))) < 1, blending + " tile 1");
                // Tile 0 lies at (60,20) in the join. The checked rectangle keeps 10 pixels in
                // from each edge, away from any blended or faded border, and maps to texture
                // (100+70, 80+30).
                Assert.True(Difference(Cut(joined, new Rectangle(70, 30, 180, 130)), Cut(texture, new Rectangle(170, 110, 180, 130))) < 1, blending + " tile 0");
            }
        }

        [Fact]
        public void ApplyZTransformMovesTheMatchedImageIntoTheFirstImagesFrame()
        {
            Image<Gray, byte> texture = Texture(6, 400, 300);
            Image<Gray, byte> first = Cut(texture, new Rectangle(100, 60, 240, 180));
            // The second crop starts 30 right of and 10 below the first, so its content sits at
            // (30,10) in the first crop's frame.
            Image<Gray, byte> second = Cut(texture, new Rectangle(130, 70, 240, 180));
            // The corners FeatureMatch(second, first) reports, as the Z alignment calls it.
            Point[] transform = Corners(new Point(30, 10), first.Size);
            // For a pure translation, both settings of this flag must give the same alignment.
            foreach (bool perspective in new[] { false, true })
            {
                Image<Gray, byte> aligned = ToolsOpenCV.ApplyZTransform(first.Size, second.Size, second, new VectorOfPoint(transform),
                    Array.ConvertAll(transform, p => (PointF)p), perspective, Enums.GrayColours.White);

                // The output always takes the first image's size.
                Assert.Equal(first.Size, aligned.Size);
                // The compared area is the part of the first frame covered by the second: x
                // 30..240 gives 210, and y 10..180 gives 170.
                Assert.True(Difference(Cut(aligned, new Rectangle(30, 10, 210, 170)), Cut(first, new Rectangle(30, 10, 210, 170))) < 1, "perspective " + perspective);
            }
        }

        [Fact]
        public void MaskHorizontalBlendWritesTheBlendWhereBothImagesOverlap()
        {
            Image<Gray, byte> a = new Image<Gray, byte>(100, 60), b = new Image<Gray, byte>(100, 60);
            // Image a holds 100 in columns 0..69 and b holds 200 in columns 30..99, so they
            // overlap in columns 30..69.
            a.FillConvexPoly(new[] { new Point(0, 0), new Point(69, 0), new Point(69, 59), new Point(0, 59) }, new Gray(100));
            b.FillConvexPoly(new[] { new Point(30, 0), new Point(99, 0), new Point(99, 59), new Point(30, 59) }, new Gray(200));
            Image<Gray, byte> image = new Image<Gray, byte>(100, 60, new Gray(50));

            ToolsOpenCV.MaskHorizontalBlend(a, b, ref image);

            // Row 30, column 50 lies in the overlap; the expected value is about the mean of 100
            // and 200.
            Assert.InRange(image[30, 50].MCvScalar.V0, 140, 160);
            // Column 10 is covered only by a, so the target keeps its background of 50: only
            // overlapping pixels are written.
            Assert.Equal(50, image[30, 10].MCvScalar.V0);
        }

        [Fact]
        public void Crop2MinTrimsTwiceMinYOnlyForCropRows()
        {
            Image<Gray, byte> image = Texture(4, 40, 30);

            Image<Gray, byte> cropped = ToolsOpenCV.Crop2Min(image, 5, 4, false);
            // Height 30 - 2*4 = 22: the trim of 4 comes off the top and the bottom, while the
            // width and the input image stay unchanged.
            Assert.Equal(new Size(40, 22), cropped.Size);
            Assert.Equal(new Size(40, 30), image.Size);
            // With the flag set true, nothing is trimmed.
            Assert.Equal(new Size(40, 30), ToolsOpenCV.Crop2Min(image, 5, 4, true).Size);
            // A trim larger than the image is refused by the ROI and the whole copy comes back.
            Assert.Equal(new Size(40, 30), ToolsOpenCV.Crop2Min(image, 0, 20, false).Size);
            // Feather blending returns the very same instance, uncropped.
            Assert.Same(image, ToolsOpenCV.Crop2Min(image, 5, 4, false, null, Enums.BlendingType.Feather));
        }

        [Fact]
        public void GradientMasksRampAndMergesFadeFromOneImageToTheOther()
        {
            // With a 5x5 mask each ramp step is 255/5 = 51.
            Image<Gray, byte> five = new Image<Gray, byte>(5, 5);
            Func<Image<Gray, byte>, int, int, double> at = (img, row, col) => img[row, col].MCvScalar.V0;

            Image<Gray, byte> leftToRight = ToolsOpenCV.GradientMask(five, Enums.GradientType.Left2Right);
            // Left2Right starts at 255 in column 0 and falls by 51 per column, reaching 51 but
            // never 0. Row 3 is sampled; the ramp depends only on the column.
            Assert.Equal(new double[] { 255, 204, 153, 102, 51 }, Enumerable.Range(0, 5).Select(c => at(leftToRight, 3, c)));
            Image<Gray, byte> rightToLeft = ToolsOpenCV.GradientMask(five, Enums.GradientType.Right2Left);
            // Right2Left runs the other way, starting at 0 and stopping at 204 without reaching
            // 255.
            Assert.Equal(new double[] { 0, 51, 102, 153, 204 }, Enumerable.Range(0, 5).Select(c => at(rightToLeft, 0, c)));
            Image<Gray, byte> topToBottom = ToolsOpenCV.GradientMask(five, Enums.GradientType.Top2Bottom);
            // The vertical ramps are sampled down column 2 and follow the same numbers by row.
            Assert.Equal(new double[] { 255, 204, 153, 102, 51 }, Enumerable.Range(0, 5).Select(r => at(topToBottom, r, 2)));
            Image<Gray, byte> bottomToTop = ToolsOpenCV.GradientMask(five, Enums.GradientType.Bottom2Top);
            Assert.Equal(new double[] { 0, 51, 102, 153, 204 }, Enumerable.Range(0, 5).Select(r => at(bottomToTop, r, 2)));
            // With a contour every row of the bottom-to-top mask comes out full.
            Image<Gray, byte> contoured = ToolsOpenCV.GradientMask(five, Enums.GradientType.Bottom2Top, new Image<Gray, byte>(5, 5));
            Assert.Equal(new double[] { 255, 255, 255, 255, 255 }, Enumerable.Range(0, 5).Select(r => at(contoured, r, 2)));

            // Uniform images of 100 and 200 make the merged ramp readable straight from pixel
            // values.
            Image<Gray, byte> dark = new Image<Gray, byte>(20, 30, new Gray(100));
            Image<Gray, byte> light = new Image<Gray, byte>(20, 30, new Gray(200));
            Image<Gray, byte> across = ToolsOpenCV.MergeGradientHorizontal(dark, light);
            // Across the merge, column 0 is all dark, the middle near the mean of 150, and the
            // last column close to the light image.
            Assert.Equal(100, at(across, 15, 0));
            Assert.InRange(at(across, 15, 10), 140, 160);
            Assert.InRange(at(across, 15, 19), 190, 200);
            Image<Gray, byte> down = ToolsOpenCV.MergeGradientVertical(dark, light);
            // The vertical merge follows the same profile down the rows.
            Assert.Equal(100, at(down, 0, 10));
            Assert.InRange(at(down, 15, 10), 140, 160);
            Assert.InRange(at(down, 29, 10), 190, 200);
        }

        [Fact]
        public void GetContoursFillsOutlinesAndReportsTheirBounds()
        {
            Image<Gray, byte> ring = new Image<Gray, byte>(100, 80);
            // A white rectangle with a black inner one leaves a three-pixel outline from (20,10)
            // to (80,60).
            ring.FillConvexPoly(new[] { new Point(20, 10), new Point(80, 10), new Point(80, 60), new Point(20, 60) }, new Gray(255));
            ring.FillConvexPoly(new[] { new Point(23, 13), new Point(77, 13), new Point(77, 57), new Point(23, 57) }, new Gray(0));

            Image<Gray, byte> filled = ToolsOpenCV.GetContours(ring, ChainApproxMethod.ChainApproxNone);
            // The interior of the outline comes back filled with 255.
            Assert.Equal(255, filled[35, 50].MCvScalar.V0);
            Assert.Equal(0, filled[11, 21].MCvScalar.V0);
            Assert.Equal(0, filled[5, 5].MCvScalar.V0);
            // The input is not modified.
            Assert.Equal(0, ring[35, 50].MCvScalar.V0);

            // The nonzero starting value shows that the ref bounds are overwritten.
            Rectangle bounds = new Rectangle(1, 1, 1, 1);
            ToolsOpenCV.GetContours(ring, ChainApproxMethod.ChainApproxNone, ref bounds);
            // The expected bounds start at (20,10) with size 60x50.
            Assert.Equal(new Rectangle(20, 10, 60, 50), bounds);
        }

        [Fact]
        public void PresetLoadsTheSavedXmlShapeAndRefusesMissingOrBrokenFiles()
        {
            // The preset is written with DataContractSerializer as indented XML, the shape
            // LoadFromFileWithoutDialog reads. Each VP holds parallel X and Y arrays of four
            // values.
            PresetStitchVariables saved = new PresetStitchVariables
            {
                RowTranslations = new List<List<VP>> { new List<VP> { new VP { X = new[] { -60, 140, 140, -60 }, Y = new[] { 130, 130, -20, -20 } } } },
                ColTranslations = new List<VP> { new VP { X = new[] { 1, 2, 3, 4 }, Y = new[] { 5, 6, 7, 8 } } },
                DestPointsRow = new List<List<PointF[]>> { new List<PointF[]> { new[] { new PointF(-60.5f, 130), new PointF(140, 130), new PointF(140, -20), new PointF(-60, -20) } } },
                ResizePercentage = 0.25,
                VerticalReverse = true,
                ImagesPerRow = 5,
                BlendingType = Enums.BlendingType.Feather,
                HorizVertBlendingPercentage = new[] { 30, 70 },
            };
            string file = Path.Combine(Folder, "preset.AqStitch");
            using (XmlTextWriter writer = new XmlTextWriter(file, System.Text.Encoding.UTF8) { Formatting = Formatting.Indented })
            {
                new DataContractSerializer(typeof(PresetStitchVariables)).WriteObject(writer, saved);
            }

            PresetStitch preset = new PresetStitch();
            Assert.True(preset.LoadFromFileWithoutDialog(file));
            // The loader zips each VP's X and Y arrays into points.
            Assert.Equal(new[] { new Point(-60, 130), new Point(140, 130), new Point(140, -20), new Point(-60, -20) }, preset.RowTranslations[0][0].ToArray());
            // Index 3 pairs X[3]=4 with Y[3]=8.
            Assert.Equal(new Point(4, 8), preset.ColTranslations[0][3]);
            // A fractional value survives, so the destination points stay float.
            Assert.Equal(-60.5f, preset.DestPointsRow[0][0][0].X);
            // ResizePercentage comes back through the Resize property.
            Assert.Equal(0.25, preset.Resize);
            Assert.True(preset.VerticalReverse);
            Assert.Equal(5, preset.ImagesPerRow);
            Assert.Equal(Enums.BlendingType.Feather, preset.blendingType);
            Assert.Equal(new[] { 30, 70 }, preset.HorizVertBlendingPercentage);

            // A missing file and non-XML content both give false rather than an exception.
            Assert.False(new PresetStitch().LoadFromFileWithoutDialog(Path.Combine(Folder, "missing.AqStitch")));
            File.WriteAllText(file, "not a preset");
            Assert.False(new PresetStitch().LoadFromFileWithoutDialog(file));
        }

        [Fact]
        public void CustomStitcherPreviewsNudgesAndJoinsEveryRowAtItsNudge()
        {
            // Two rows of three 200x160 tiles; each tile lies 60 left of and 8 above the one before
            // it (nudge (-30,-4) at the stitcher's half scale), and row 1 starts 100 lower.
            Image<Gray, byte> texture = Texture(5, 520, 400);
            for (int r = 0; r < 2; r++)
            {
                for (int t = 0; t < 3; t++)
                {
                    // Tile (r,t) is cut at x=280-60t, y=40+100r-8t and saved as e.g. tile01.bmp in
                    // the test folder.
                    Cut(texture, new Rectangle(280 - 60 * t, 40 + 100 * r - 8 * t, 200, 160)).Save(Path.Combine(Folder, "tile" + r + t + ".bmp"));
                }
            }
            // The half-scale texture is the reference for the stitcher's output.
            Image<Gray, byte> half = texture.Resize(0.5, Inter.Area);
            CustomStitcher stitcher = new CustomStitcher();
            List<Image<Bgr, byte>> previews = new List<Image<Bgr, byte>>();
            int idle = 0;
            // Previews can arrive from worker threads, so the list is locked on every access.
            stitcher.UIPreviewUpdate += (s, image) => { lock (previews) previews.Add(image); };
            // Counting busy-to-idle transitions lets the test wait for a worker that gives no
            // preview of a new size.
            stitcher.PreviewIsBusy += (s, busy) => { if (!busy) Interlocked.Increment(ref idle); };
            Func<Size, bool> lastPreviewIs = size => { lock (previews) return previews.Count > 0 && previews.Last().Size == size; };

            // Six tiles at three per row give two rows.
            stitcher.LoadImages(Folder, 3);
            Assert.Equal(2, stitcher.RowPaths.Count);
            // Every pose starts at the default (0,0).
            Assert.All(stitcher.ImageRowsPose, row => Assert.Equal(new Point[3], row));

            stitcher.SelectImageRow(0, 1, false);
            // A 100x80 preview is one 200x160 tile at half scale, before any nudge.
            WaitFor(() => lastPreviewIs(new Size(100, 80)));
            // A worker counts as busy until its completion runs, and a nudge given before then is
            // dropped, as in the program; it is given again.
            WaitFor(() => { stitcher.Shuffle(new Point(-30, -4), false); return stitcher.ImageRowsPose[0][1] == new Point(-30, -4); });
            // After the (-30,-4) nudge the preview grows to 100+30 by 80+4.
            WaitFor(() => lastPreviewIs(new Size(130, 84)));

            // Passing false copies the selected pose unchanged to every tile in every row.
            stitcher.ApplyCurrentRowToAllRow(false);
            stitcher.ApplyAllRows();
            // The rows are joined in the background, so the test waits until both exist.
            WaitFor(() => stitcher.ImageRows.Count == 2);
            for (int r = 0; r < 2; r++)
            {
                // Tile 2 is the row's origin, and 8 rows (the cumulative nudge) are trimmed from
                // its top and bottom.
                Assert.True(Difference(stitcher.ImageRows[r], Cut(half, new Rectangle(80, 12 + 50 * r + 8, 160, 72))) < 1, "row " + r);
            }

            // The idle count is taken before selecting, so the wait below sees this selection's
            // worker finish.
            int before = idle;
            stitcher.SelectedCol = 0;
            stitcher.SelectImageCol(0, 0);
            WaitFor(() => idle > before);
            // The column preview starts as one joined row, 160x72.
            Assert.True(lastPreviewIs(new Size(160, 72)));
            WaitFor(() => { stitcher.ShuffleCol(new Point(-4, -50)); return stitcher.ImageColsPose[0] == new Point(-4, -50); });
            // The column nudge of (-4,-50) grows the preview to 160+4 by 72+50.
            WaitFor(() => lastPreviewIs(new Size(164, 122)));
        }

        [Fact]
        public void ApplyCurrentRowToAllRowSpreadsTheSelectedYByWholeSteps()
        {
            // Empty files are enough here because only poses change; six names give two rows of
            // three.
            MakeFolder("grid", "a.bmp", "b.bmp", "c.bmp", "d.bmp", "e.bmp", "f.bmp");
            CustomStitcher stitcher = new CustomStitcher();
            stitcher.LoadImages(Path.Combine(Folder, "grid"), 3);
            // One pose is set, then that tile (row 1, tile 2) is selected.
            stitcher.ImageRowsPose[1][2] = new Point(-30, -9);
            stitcher.SelectedRow = new[] { 1, 2 };

            // With true the X is copied and the Y is spread in whole steps: -9/2 truncates to -4,
            // so tile k gets k*-4 = 0, -4, -8.
            stitcher.ApplyCurrentRowToAllRow(true);

            Assert.All(stitcher.ImageRowsPose, row => Assert.Equal(new[] { new Point(-30, 0), new Point(-30, -4), new Point(-30, -8) }, row));
            // With false the selected pose, now (-30,-8), is copied to every tile.
            stitcher.ApplyCurrentRowToAllRow(false);
            Assert.All(stitcher.ImageRowsPose, row => Assert.Equal(new[] { new Point(-30, -8), new Point(-30, -8), new Point(-30, -8) }, row));
        }
    }
}
