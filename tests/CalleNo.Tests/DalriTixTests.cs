/*
 * Tests ImageProcessor and DirectoryTools on files written into new temp folders. Image tests draw
 * a 64 × 48 grey blurred edge, load it, and apply each processing call through Processed.
 * Processed waits for the ImageProcessed event the call raises before it reads CurrentImage.
 * Results are judged by pixel averages, sizes, distinct values and edge steepness rather than by
 * exact pixels. The stack test runs the save worker and checks its progress reports and output
 * names.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using DalriTix;
using DalriTix.Util;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using SeldeTia;
using Xunit;

namespace CalleNo.Tests
{
    public class DalriTixTests
    {
        private static string TempFolder()
        {
            // A new random folder per call keeps tests from seeing each other's files.
            var folder = Path.Combine(Path.GetTempPath(), "dalritix-" + Path.GetRandomFileName());
            Directory.CreateDirectory(folder);
            return folder;
        }

        // A blurred edge: grey 60 on the left rising smoothly to 190 on the right around column 32.
        private static string MakeEdgeImage(string path)
        {
            var image = new Image<Bgr, byte>(64, 48);
            for (var x = 0; x < 64; x++)
            {
                // A logistic curve: column 0 gives 60, column 31 gives (int)(60 + 130 / (1 +
                // e^0.625)) = 105, column 32 gives 144 and column 63 gives 190.
                var value = (int)(60 + 130 / (1 + Math.Exp((31.5 - x) / 0.8)));
                for (var y = 0; y < 48; y++)
                    image[y, x] = new Bgr(value, value, value);
            }
            image.Save(path);
            return path;
        }

        // Runs one call and waits for the ImageProcessed it starts.
        private static Image<Bgr, byte> Processed(ImageProcessor processor, Action change)
        {
            using (var done = new ManualResetEventSlim())
            {
                // The handler is attached before change runs so an event raised during the call is
                // not missed, and it is removed afterwards so no later event sets the disposed
                // wait handle.
                Notify handler = () => done.Set();
                processor.ImageProcessed += handler;
                change();
                Assert.True(done.Wait(20000));
                processor.ImageProcessed -= handler;
                return processor.CurrentImage;
            }
        }

        private static byte[] Pixels(Image<Bgr, byte> image)
        {
            // Flattens the rows × columns × 3 byte array in row-major order, so two results
            // compare equal only if the size and every channel match.
            return image.Data.Cast<byte>().ToArray();
        }

        private static int SteepestStep(Image<Bgr, byte> image)
        {
            // Largest change of channel 0 between neighbouring columns on the middle row; for the
            // edge as drawn that is 144 − 105 = 39, between columns 31 and 32.
            var data = image.Data;
            return Enumerable.Range(1, image.Width - 1).Max(x => Math.Abs(data[24, x, 0] - data[24, x - 1, 0]));
        }

        [Fact]
        public void SetNewPathTakesAFolderWithImagesAndRejectsOneWithoutOrWithPngOnly()
        {
            var folder = TempFolder();
            File.WriteAllText(Path.Combine(folder, "a.bmp"), "");
            File.WriteAllText(Path.Combine(folder, "b.png"), "");
            File.WriteAllText(Path.Combine(folder, "notes.txt"), "");
            var pngOnly = TempFolder();
            File.WriteAllText(Path.Combine(pngOnly, "c.png"), "");
            var processor = new ImageProcessor();
            var error = "";

            // The bmp and the png are listed but not the txt; the list order is not fixed, so
            // names are sorted.
            Assert.Equal(0, processor.SetNewPath(folder, ref error));
            Assert.Equal(new[] { "a.bmp", "b.png" }, processor.Images.Select(Path.GetFileName).OrderBy(n => n));
            Assert.Equal("", error);

            // An empty folder gives 1 and the message; error is then reset, so the next check sees
            // a newly written message.
            Assert.Equal(1, processor.SetNewPath(TempFolder(), ref error));
            Assert.Equal("Folder does not contain any images", error);
            error = "";
            // A folder of png files only counts as empty unless the third argument is true.
            Assert.Equal(1, processor.SetNewPath(pngOnly, ref error));
            Assert.Equal("Folder does not contain any images", error);
            Assert.Equal(0, processor.SetNewPath(pngOnly, ref error, true));
            Assert.Equal(new[] { "c.png" }, processor.Images.Select(Path.GetFileName));
        }

        [Fact]
        public void AppendImagesAddsExistingFilesWithImageExtensionsOfAnyCase()
        {
            var folder = TempFolder();
            var names = new[] { "a.jpg", "b.JPG", "c.txt", "e.png" };
            foreach (var name in names)
                File.WriteAllText(Path.Combine(folder, name), "");
            var processor = new ImageProcessor();

            // d.bmp is never created and c.txt has no image extension; the other three are kept in
            // order, b.JPG showing the extension match ignores case, and ImageFolderPath becomes
            // their folder.
            processor.AppendImages(names.Concat(new[] { "d.bmp" }).Select(n => Path.Combine(folder, n)).ToArray());

            Assert.Equal(new[] { "a.jpg", "b.JPG", "e.png" }.Select(n => Path.Combine(folder, n)), processor.Images);
            Assert.Equal(folder, processor.ImageFolderPath);
        }

        [Fact]
        public void EachSettingCallRaisesImageProcessedWithTheChangedImage()
        {
            var folder = TempFolder();
            var path = MakeEdgeImage(Path.Combine(folder, "edge.bmp"));
            var processor = new ImageProcessor();
            var error = "";
            processor.SetNewPath(folder, ref error);
            // Loading also raises ImageProcessed, and the loaded pixels equal OriginalImage; mean
            // is the baseline for the checks that follow.
            var original = Pixels(Processed(processor, () => processor.SetCurrentImage(path, ref error, true)));
            Assert.Equal(Pixels(processor.OriginalImage), original);
            var mean = original.Average(p => p);

            // Brightness 40 lifts the mean by more than 30; setting 0 afterwards puts it back
            // before the colour checks.
            Assert.True(Pixels(Processed(processor, () => processor.Brightness(false, 0, true, 40))).Average(p => p) > mean + 30);
            Processed(processor, () => processor.Brightness(false, 0, true, 0));
            // Inversion turns each byte b into 255 − b, so the mean becomes 255 − mean, compared
            // to 3 decimal places.
            Assert.Equal(255 - mean, Pixels(Processed(processor, () => processor.Colour(true, ColourMaps.None))).Average(p => p), 3);
            var coloured = Processed(processor, () => processor.Colour(false, ColourMaps.Jet)).Data;
            // On grey input, Jet gives the leftmost pixel different blue and red values.
            Assert.NotEqual(coloured[24, 0, 0], coloured[24, 0, 2]);
            Processed(processor, () => processor.Colour(false, ColourMaps.None));

            // Resize(0.5) halves 64 × 48 to 32 × 24, reported as the Resolution text; Resize(1,
            // false) comes back to 64 × 48 before cropping.
            Processed(processor, () => processor.Resize(0.5m, true));
            Assert.Equal("32 x 24", processor.Resolution);
            Processed(processor, () => processor.Resize(1, false));
            // 50 and 50 keep half of each side, 32 × 24; DrawBorder with the same values keeps 64
            // × 48 but changes pixels.
            var cropped = Processed(processor, () => processor.Crop(50, 50, 0, 0, Processing.CropImageType.Crop, true));
            Assert.Equal(new[] { 32, 24 }, new[] { cropped.Width, cropped.Height });
            var bordered = Processed(processor, () => processor.Crop(50, 50, 0, 0, Processing.CropImageType.DrawBorder, true));
            Assert.Equal(new[] { 64, 48 }, new[] { bordered.Width, bordered.Height });
            Assert.NotEqual(original, Pixels(bordered));
            Processed(processor, () => processor.Crop(0, 0, 0, 0, Processing.CropImageType.None, false));

            // Binary segmentation leaves only the values 0 and 255. The next call differs only in
            // the tenth argument, set false.
            var segmented = Processed(processor, () => processor.ThresholdSegment(ThresholdType.Binary, new double[] { 50, 100 },
                false, false, false, 1, false, 0, false, true, false, 0));
            Assert.Equal(new byte[] { 0, 255 }, Pixels(segmented).Distinct().OrderBy(p => p));
            Processed(processor, () => processor.ThresholdSegment(ThresholdType.Binary, new double[] { 50, 100 },
                false, false, false, 1, false, 0, false, false, false, 0));
            var steepest = SteepestStep(processor.OriginalImage);
            // Deconvolution must make the steepest step larger than that of the original edge.
            Assert.True(SteepestStep(Processed(processor, () => processor.Deconvolve(true, 10))) > steepest);
        }

        [Fact]
        public void ProcessStackSavesEveryImageUnderPaddedNamesReportingProgress()
        {
            var folder = TempFolder();
            for (var i = 0; i < 4; i++)
                MakeEdgeImage(Path.Combine(folder, "in" + i + ".bmp"));
            var output = TempFolder();
            var processor = new ImageProcessor();
            var error = "";
            processor.SetNewPath(folder, ref error);
            var progress = new ConcurrentQueue<int>();
            var done = new ManualResetEventSlim();
            // Both handlers are attached before ProcessStack starts the worker, and reports go
            // into a concurrent queue because they can come from another thread.
            processor.ImageProcessorSaveWorker.ProgressChanged += (s, e) => progress.Enqueue(e.ProgressPercentage);
            processor.ImageProcessorSaveWorker.RunWorkerCompleted += (s, e) => done.Set();

            processor.ProcessStack(new SavingInformation(output, MiteRex.Properties.ImgType.bmp, "img"));

            Assert.True(done.Wait(30000));
            // Completion can be signalled before the last progress handler has run, so the test
            // also waits for all four reports.
            SpinWait.SpinUntil(() => progress.Count == 4, 5000);
            // Four images give 0, 25, 50 and 75, which is i × 100 / 4 for i from 0 to 3.
            Assert.Equal(new[] { 0, 25, 50, 75 }, progress.OrderBy(p => p));
            // Each name is the prefix, the index padded to six digits, and the bmp extension.
            Assert.Equal(new[] { "img000000.bmp", "img000001.bmp", "img000002.bmp", "img000003.bmp" },
                Directory.GetFiles(output).Select(Path.GetFileName).OrderBy(n => n));
        }

        [Fact]
        public void RemoveImageNeverEmptiesTheListAndReturnsItsError()
        {
            // The first RemoveImage leaves one name; the second is refused with 1 and the message,
            // and b.bmp remains, so a.bmp was the one removed.
            var processor = new ImageProcessor { Images = new List<string> { "a.bmp", "b.bmp" } };
            var error = "";

            Assert.Equal(0, processor.RemoveImage(ref error));
            Assert.Equal(1, processor.RemoveImage(ref error));
            Assert.Equal("File list less than 1", error);
            Assert.Equal(new[] { "b.bmp" }, processor.Images);
        }

        [Fact]
        public void IndexMapsGiveTheirValuesAndFallBacks()
        {
            var processor = new ImageProcessor();

            Assert.Equal(ColorMapType.Autumn, processor.GetColourMap(ColourMaps.Autumn));
            Assert.Equal(ColorMapType.Hot, processor.GetColourMap(ColourMaps.Hot));
            // Index 9 is outside both tables: the kernel size falls back to 7, the value for index
            // 0, and the grid size to 1.
            Assert.Equal(new[] { 7, 15, 45, 7 }, new[] { 0, 1, 2, 9 }.Select(processor.GetKernelSizes));
            Assert.Equal(new[] { 2, 4, 8, 16, 40, 1 }, new[] { 0, 1, 2, 3, 4, 9 }.Select(processor.GetClaheGridSize));
            // The second flag false always gives None; otherwise the first flag picks DrawBorder
            // over Crop.
            Assert.Equal(Processing.CropImageType.DrawBorder, processor.GetCropType(true, true));
            Assert.Equal(Processing.CropImageType.Crop, processor.GetCropType(false, true));
            Assert.Equal(Processing.CropImageType.None, processor.GetCropType(true, false));
        }

        [Fact]
        public void DirectoryToolsCountWithoutPngBuildPaddedPathsAndReportEarlierExistence()
        {
            var folder = TempFolder();
            Directory.CreateDirectory(Path.Combine(folder, "sub"));
            foreach (var name in new[] { "a.jpg", "b.png", Path.Combine("sub", "c.tif") })
                File.WriteAllText(Path.Combine(folder, name), "");
            var created = Path.Combine(folder, "new");

            Assert.Equal(2, DirectoryTools.GetNumberofFiles(folder));
            // The folder and name are joined with a backslash and 42 is padded to 000042; with the
            // sixth argument true the extension is jpeg even though bmp is passed.
            Assert.Equal("dir\\img000042.bmp", DirectoryTools.ImageSavePathCreator("dir", "img", 42, DalriTix.Util.ImgType.bmp));
            Assert.Equal("dir\\img000042.jpeg", DirectoryTools.ImageSavePathCreator("dir", "img", 42, DalriTix.Util.ImgType.bmp, false, true));
            // The first call returns false for a missing folder and, with true, creates it, so the
            // second call finds it and returns true.
            Assert.False(DirectoryTools.CheckIfFolderExists(created, true));
            Assert.True(DirectoryTools.CheckIfFolderExists(created, false));
        }
    }
}
