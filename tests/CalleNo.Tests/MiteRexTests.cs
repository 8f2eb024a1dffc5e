/*
 * Checks MiteRex's stack splitting, montage positions, experiment JSON file and directory helpers,
 * and SeldeTia's VTK volume renderer. MakeStack writes numbered grey JPEG stacks under a
 * per-instance temp root. Source and Copy rebuild the input paths and the expected output paths so
 * that copies can be compared byte for byte. The render tests wrap a VTK render window in a
 * Renderer, then read the rendered volume's input dimensions and the renderer's status to check
 * what was loaded.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using Emgu.CV;
using Emgu.CV.Structure;
using Kitware.VTK;
using MiteRex;
using MiteRex.Properties;
using SeldeTia.Imaging.VolumeRendering;
using SeldeTia.Properties;
using Xunit;

namespace CalleNo.Tests
{
    public class MiteRexTests : IDisposable
    {
        /// <summary>
        /// Root is not created here; MakeStack or the test itself creates it.
        /// </summary>
        private readonly string Root = Path.Combine(Path.GetTempPath(), "miterex-" + Guid.NewGuid().ToString("N"));

        public void Dispose()
        {
            // Not every test creates Root, so deletion errors are ignored.
            try { Directory.Delete(Root, true); } catch { }
        }

        // count grey images of width x height, image i with grey 10*i, or white with a black left half when split.
        private string MakeStack(string folder, int count, int width = 40, int height = 30, bool split = false)
        {
            Directory.CreateDirectory(folder);
            for (int i = 0; i < count; i++)
            {
                // Grey level 10*i makes each image's bytes differ, so a byte comparison shows
                // which source was copied.
                Image<Gray, byte> image = new Image<Gray, byte>(width, height, new Gray(split ? 255 : 10 * i));
                // The split test is part of the loop condition, so the half-blackening runs only
                // for split stacks.
                for (int x = 0; split && x < width / 2; x++)
                {
                    for (int y = 0; y < height; y++)
                    {
                        image[y, x] = new Gray(0);
                    }
                }
                // Two-digit names keep alphabetical order equal to index order.
                image.Save(Path.Combine(folder, "img" + i.ToString("00") + ".jpg"));
            }
            return folder;
        }

        private static string Source(string folder, int i)
        {
            return Path.Combine(folder, "img" + i.ToString("00") + ".jpg");
        }

        private static string Copy(string save, string prefix, int folder, int n)
        {
            string f = folder.ToString("000000");
            // The expected layout is save/prefix_/prefix_000000/prefix000000__000003.jpg, with
            // folder and image indexes padded to six digits.
            return Path.Combine(save, prefix + "_", prefix + "_" + f, prefix + f + "__" + n.ToString("000000") + ".jpg");
        }

        [Fact]
        public void SplitTopBottomSkipsSmallFoldersAndRaisesEvents()
        {
            string a = MakeStack(Path.Combine(Root, "in", "a"), 10);
            MakeStack(Path.Combine(Root, "in", "b"), 4);
            // Folder a holds 10 images, b holds 4 and c holds 6.
            string c = MakeStack(Path.Combine(Root, "in", "c"), 6);
            string out1 = Path.Combine(Root, "o1"), out2 = Path.Combine(Root, "o2");
            StackTools.SplitMontageImages split = new StackTools.SplitMontageImages();
            List<string> events = new List<string>();
            split.Events.UpdateInvoked += (s, e) => events.Add(e);
            split.Events.CompleteInvoked += (s, e) => events.Add(e);
            split.Events.ErrorInvoked += (s, e) => events.Add("Error");

            // A null return means success. Folder b, with only 4 images, is skipped, so output
            // folder indexes count only the folders that were split.
            Assert.Null(split.SplitFolders(Path.Combine(Root, "in"), 4, 0, out1, out2, "T", "B", SplitMode.TOP_BOTTOM));

            Assert.Equal(new[] { "Progress: 0/3", "Progress: 1/3", "Complete" }, events);
            // The top tree gets each folder's first 4 images and the bottom tree the rest, so a's
            // image 4 becomes bottom index 0 and image 9 becomes index 5.
            Assert.Equal(File.ReadAllBytes(Source(a, 3)), File.ReadAllBytes(Copy(out1, "T", 0, 3)));
            Assert.Equal(File.ReadAllBytes(Source(a, 4)), File.ReadAllBytes(Copy(out2, "B", 0, 0)));
            Assert.Equal(File.ReadAllBytes(Source(a, 9)), File.ReadAllBytes(Copy(out2, "B", 0, 5)));
            // Folder c is output folder 1, and its image 5 is the second bottom copy.
            Assert.Equal(File.ReadAllBytes(Source(c, 5)), File.ReadAllBytes(Copy(out2, "B", 1, 1)));
            Assert.Equal(new[] { 4, 4 }, new[] { 0, 1 }.Select(i => Directory.GetFiles(Path.GetDirectoryName(Copy(out1, "T", i, 0))).Length));
            Assert.Equal(new[] { 6, 2 }, new[] { 0, 1 }.Select(i => Directory.GetFiles(Path.GetDirectoryName(Copy(out2, "B", i, 0))).Length));
            // No third output folder appears because b was skipped.
            Assert.False(Directory.Exists(Path.GetDirectoryName(Copy(out1, "T", 2, 0))));

            // A second run into the same folders stops at the first copy that already exists.
            split.SplitFolders(Path.Combine(Root, "in"), 4, 0, out1, out2, "T", "B", SplitMode.TOP_BOTTOM);
            // The rerun adds exactly one Error event after the first run's three events.
            Assert.Equal(new[] { "Error" }, events.Skip(3));
        }

        [Fact]
        public void SplitLeftRightCyclesBetweenTrees()
        {
            string a = MakeStack(Path.Combine(Root, "in", "a"), 7);
            string out1 = Path.Combine(Root, "o1"), out2 = Path.Combine(Root, "o2");

            // With 2 and 3, each cycle of three images sends two to the left tree and one to the
            // right: 0,1 L, 2 R, 3,4 L, 5 R, 6 L.
            new StackTools.SplitMontageImages().SplitFolders(Path.Combine(Root, "in"), 2, 3, out1, out2, "L", "R", SplitMode.LEFT_RIGHT);

            int[] left = { 0, 1, 3, 4, 6 }, right = { 2, 5 };
            for (int n = 0; n < left.Length; n++)
            {
                Assert.Equal(File.ReadAllBytes(Source(a, left[n])), File.ReadAllBytes(Copy(out1, "L", 0, n)));
            }
            for (int n = 0; n < right.Length; n++)
            {
                Assert.Equal(File.ReadAllBytes(Source(a, right[n])), File.ReadAllBytes(Copy(out2, "R", 0, n)));
            }
            Assert.Equal(2, Directory.GetFiles(Path.GetDirectoryName(Copy(out2, "R", 0, 0))).Length);
        }

        [Fact]
        public void MontagerStepsThroughPositionsAndWraps()
        {
            Montager montager = new Montager();
            montager.CalculatePositions(2, 3, 5, new decimal[] { 1, 2 });
            // Before any step, the current position is the given start, and going back from it
            // stays there.
            Assert.Equal(new decimal[] { 1, 2 }, montager.PositionPrevious());

            // The test expects position 6 at {6,12}, while 7 wraps back to the start.
            Assert.Equal(new decimal[] { 6, 12 }, montager.GetPositionPoints(6));
            Assert.Equal(new decimal[] { 1, 2 }, montager.GetPositionPoints(7));
            // Stepping forward from the start adds 5 to the second coordinate.
            Assert.Equal(new decimal[] { 1, 7 }, montager.PositionNext());
            Assert.Equal(new decimal[] { 1, 2 }, montager.PositionPrevious());
            Assert.Equal(new decimal[] { 1, 2 }, montager.PositionPrevious());
            montager.SetPosition(6);
            // Stepping forward from position 6 wraps to the start.
            Assert.Equal(new decimal[] { 1, 2 }, montager.PositionNext());
        }

        [Fact]
        public void ExperimentFileIsOverwrittenAndReadBack()
        {
            // The folder must exist before the JSON file is written into it.
            Directory.CreateDirectory(Root);
            string path = Path.Combine(Root, "exp.json");
            ExperimentProperties exp = new ExperimentProperties();
            MiteRex.Util.DirectoryTools.ExperimentFile.CreateExperimentJSON(exp, path);
            exp.XProperties.Positions = new[] { 1, 2, 3, 4 };
            exp.SaveDataProperties.imgType = ImgType.TIF;
            // Writing a second time must replace the file, not append to it; the single-line check
            // below confirms this.
            MiteRex.Util.DirectoryTools.ExperimentFile.CreateExperimentJSON(exp, path);

            ExperimentProperties read = null;
            MiteRex.Util.DirectoryTools.ExperimentFile.CollectExperimentJSON(ref read, path);

            Assert.Single(File.ReadAllLines(path));
            // The enum is stored as its number, 2 for TIF.
            Assert.Contains("\"imgType\":2", File.ReadAllText(path));
            Assert.Equal(new[] { 1, 2, 3, 4 }, read.XProperties.Positions);
            Assert.Equal(ImgType.TIF, read.SaveDataProperties.imgType);
            // A value the test never set keeps its default of 0.3 through the round trip.
            Assert.Equal(0.3M, read.ZProperties.StepSize);
        }

        [Fact]
        public void CheckDirectoryAndClearDirectory()
        {
            string folder = Path.Combine(Root, "d");
            // A path that does not exist yet passes the check; once it holds subfolders it fails.
            Assert.True(MiteRex.Util.DirectoryTools.CheckDirectory(folder));
            Directory.CreateDirectory(Path.Combine(folder, "sub", "deeper"));
            Assert.False(MiteRex.Util.DirectoryTools.CheckDirectory(folder));
            File.WriteAllText(Path.Combine(folder, "f.txt"), "x");

            // Clearing removes files and subfolders but keeps the folder itself.
            MiteRex.Util.DirectoryTools.ClearDirectory(folder);

            Assert.True(Directory.Exists(folder));
            Assert.True(MiteRex.Util.DirectoryTools.CheckDirectory(folder));
        }

        private static vtkRenderer NewWindow(out Renderer renderer)
        {
            vtkRenderWindow window = vtkRenderWindow.New();
            window.AddRenderer(vtkRenderer.New());
            // The Renderer wraps the window, and init runs before any render call.
            renderer = new Renderer(window);
            renderer.init();
            return window.GetRenderers().GetFirstRenderer();
        }

        private static int[] RenderedDimensions(vtkRenderer view)
        {
            vtkPropCollection props = view.GetViewProps();
            // Single asserts that exactly one volume is among the view props.
            vtkVolume volume = Enumerable.Range(0, props.GetNumberOfItems()).Select(i => props.GetItemAsObject(i)).OfType<vtkVolume>().Single();
            // The mapper's input dimensions show how many pixels and slices were read.
            return volume.GetMapper().GetInput().GetDimensions();
        }

        [Fact]
        public void RenderInPlaceReadsEverySkipthSliceAndClampsSkip()
        {
            vtkRenderer view = NewWindow(out Renderer renderer);
            VolumeRendering.RenderingInformation info = new VolumeRendering.RenderingInformation
            {
                FilePath = MakeStack(Path.Combine(Root, "in"), 5),
                X = 0.5, Y = 0.25, Z = 2, ImageSkip = 2
            };

            // The test expects 2 slices read from the 5 images at skip 2, and a volume size of
            // 40*0.5 by 30*0.25 by 10.
            renderer.NewRender(info, 1);
            // The axes actor is found at prop index 1, and its Z range matches the volume depth of
            // 10.
            renderer.AddMeasuringTool(new bool[3]);

            Assert.Equal("Render Complete!", renderer.Status);
            Assert.False(renderer.isBusy);
            Assert.Equal(new[] { 40, 30, 2 }, RenderedDimensions(view));
            Assert.Equal(new double[] { 20, 7.5, 10 }, renderer.GetVolumeDimensions());
            Assert.Equal(new double[] { 0, 10 }, ((vtkCubeAxesActor)view.GetViewProps().GetItemAsObject(1)).GetZAxisRange());

            info.ImageSkip = 7;
            renderer.UpdateRender(0.5, 0.25, 2);

            // A skip of 7 on five images comes back clamped to 4, leaving a single slice.
            Assert.Equal(4, info.ImageSkip);
            Assert.Equal(new[] { 40, 30, 1 }, RenderedDimensions(view));
        }

        [Fact]
        public void RenderInPlaceReadsUpperCaseExtensions()
        {
            vtkRenderer view = NewWindow(out Renderer renderer);
            string source = MakeStack(Path.Combine(Root, "in"), 3);
            foreach (string file in Directory.GetFiles(source))
            {
                // Renaming to upper-case .JPG checks that the extension match ignores case.
                File.Move(file, Path.ChangeExtension(file, ".JPG"));
            }

            renderer.NewRender(new VolumeRendering.RenderingInformation { FilePath = source, X = 1, Y = 1, Z = 1, ImageSkip = 1 }, 1);

            Assert.Equal(new[] { 40, 30, 3 }, RenderedDimensions(view));
        }

        [Fact]
        public void RenderWithTempCopyProcessesNewImagesOnly()
        {
            SynchronizationContext context = SynchronizationContext.Current;
            // Clearing the context lets anything the renderer schedules through it run on pool
            // threads while this thread spins; the finally block restores it.
            SynchronizationContext.SetSynchronizationContext(null);
            try
            {
                vtkRenderer view = NewWindow(out Renderer renderer);
                string temp = Path.Combine(Root, "temp");
                VolumeRendering.RenderingInformation info = new VolumeRendering.RenderingInformation
                {
                    FilePath = MakeStack(Path.Combine(Root, "in"), 3, 40, 30, true),
                    TempSaveFolder = temp,
                    UseTempFolder = true,
                    AutoProcessImages = true,
                    X = 0.5, Y = 0.5, Z = 2, ImageSkip = 1
                };

                renderer.NewRender(info, 0.5M);
                Assert.True(SpinWait.SpinUntil(() => renderer.Status == "Images processed", 20000), renderer.Status);
                renderer.AddMeasuringTool(new bool[] { true, false, true });

                // The temp copies are numbered from 1 with six digits and a .jpeg extension.
                Assert.Equal(new[] { "Temp000001.jpeg", "Temp000002.jpeg", "Temp000003.jpeg" }, Directory.GetFiles(temp).Select(Path.GetFileName).OrderBy(s => s));
                Image<Gray, byte> copy = new Image<Gray, byte>(Path.Combine(temp, "Temp000003.jpeg"));
                // The copies come out at 20x15, half of 40x30.
                Assert.Equal(new Size(20, 15), copy.Size);
                // Data is indexed [row, column, channel]: column 2 was in the black half and
                // column 17 in the white one, and processing swaps them.
                Assert.True(copy.Data[7, 2, 0] > 128, "black half turns white");
                Assert.True(copy.Data[7, 17, 0] < 128, "white half turns black");
                Assert.Equal(new[] { 20, 15, 3 }, RenderedDimensions(view));
                Assert.Equal(new double[] { 20, 15, 6 }, renderer.GetVolumeDimensions());
                Assert.False(renderer.isBusy);

                renderer.UpdateRender(0.5, 0.5, 2);
                // With no new images the update only reports waiting and does not stay busy.
                Assert.Equal("Waiting for more images", renderer.Status);
                Assert.False(renderer.isBusy);

                // An unreadable image is reported, and once it is whole the next update takes it.
                File.WriteAllText(Source(info.FilePath, 3), "not an image");
                renderer.UpdateRender(0.5, 0.5, 2);
                Assert.True(SpinWait.SpinUntil(() => !renderer.isBusy, 20000), renderer.Status);
                Assert.StartsWith("Error processing images", renderer.Status);
                // Rewriting the stack with four images replaces the broken image 3, so the next
                // update reads all four slices.
                MakeStack(info.FilePath, 4, 40, 30, true);
                renderer.UpdateRender(0.5, 0.5, 2);
                Assert.True(SpinWait.SpinUntil(() => renderer.Status == "Images processed", 20000), renderer.Status);
                Assert.Equal(new[] { 20, 15, 4 }, RenderedDimensions(view));
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }
    }
}
