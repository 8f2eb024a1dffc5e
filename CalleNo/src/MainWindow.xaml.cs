/*
 * Runs the program's main window, which has one tab per mode (image processing, stitching and
 * volume viewing) and opens every other window. The constructor connects the image processor, both
 * stitchers, the VTK renderer and a live-refresh timer to the controls, and CurrentStatus keeps
 * the selected tab and the current mode in step. Image edits are applied as the controls change
 * and the stack is saved on a worker. A stitch job first calls StartStitch to reset the log and
 * show a loading window; the stitcher's completion events then call StitchComplete to close it.
 * Stitcher events are marshalled to the UI thread through the Dispatcher.
 */
using CalleNo.Properties;
using CyroDor;
using DalriTix;
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Kitware.VTK;
using SeldeTia.Imaging.VolumeRendering;
using SeldeTia.Properties;
using Syncfusion.Windows.Shared;
using System;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using WinForms = System.Windows.Forms;

namespace CalleNo
{
    /// <summary>
    /// The program's start: one tab per mode, and the opener of every other window.
    /// </summary>
    public partial class MainWindow : ChromelessWindow
    {
        #region Variables

        /// <summary>
        /// Holds the current mode and the working folder; the stitching buttons read the folder
        /// back, and mode changes drive the tab selection.
        /// </summary>
        CurrentStatus CurrentStatus = new CurrentStatus();
        /// <summary>
        /// Applies each image setting below to the current image and raises ImageProcessed when a
        /// result is ready to show.
        /// </summary>
        ImageProcessor ImageProcessor = new ImageProcessor();
        IndigoStitcher.StitcherIndigo indigoStitcher = new IndigoStitcher.StitcherIndigo();
        IndigoStitcher.CustomStitcher customStitcher = new IndigoStitcher.CustomStitcher();
        /// <summary>
        /// Created in the constructor around a VTK render window, and used by every volume-viewer
        /// handler and the live timer.
        /// </summary>
        Renderer Renderer;
        /// <summary>
        /// Replaced when a volume is opened, and reused as it stands for a live feed, so a live
        /// feed started first uses these defaults.
        /// </summary>
        VolumeRendering.RenderingInformation RenderingInformation = new VolumeRendering.RenderingInformation();
        /// <summary>
        /// Scale factor passed to every NewRender call, so a live feed renders at the scale of the
        /// last opened volume.
        /// </summary>
        decimal RenderScale = 1;
        /// <summary>
        /// Redraws the live volume while a feed runs; it is started and stopped only by the Live 3D
        /// handlers.
        /// </summary>
        DispatcherTimer LiveTimer = new DispatcherTimer();

        // Tutorials, the log and the nudge editor hide when closed, so one instance of each is kept.
        Tutorials Tutorials;
        /// <summary>
        /// Created once in the constructor and only hidden on close, so its text lasts across
        /// stitch jobs until StartStitch resets it.
        /// </summary>
        LogWindow LogWindow;
        StitchPointsEditor StitchPointsEditor;
        /// <summary>
        /// Set by StartStitch and cleared by StitchComplete; it is null while no stitch runs, which
        /// is why the progress handler uses ?. on it.
        /// </summary>
        LoadingWindow LoadingWindow;

        #endregion

        #region Constructor

        /// <summary>
        /// The log and nudge editor must exist before the stitcher handlers that write to them are
        /// attached.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            // The log window is created here, not when first opened, because stitch notifications
            // write to it even while it is hidden.
            LogWindow = new LogWindow();
            StitchPointsEditor = new StitchPointsEditor();

            CurrentStatus.DataChange += CurrentStatus_DataChange;

            ImageProcessor.ImageProcessed += ImageProcessor_ImageProcessed;
            ImageProcessor.ImageProcessorSaveWorker.ProgressChanged += (s, e) => prgSave.Value = e.ProgressPercentage;
            ImageProcessor.ImageProcessorSaveWorker.RunWorkerCompleted += (s, e) => prgSave.Value = 100;
            // The enum combo boxes get their values here and not in XAML; selecting their defaults
            // raises settings events, which the IsLoaded checks ignore this early.
            cmbColourMap.ItemsSource = Enum.GetValues(typeof(DalriTix.Util.ColourMaps));
            cmbColourMap.SelectedIndex = 0;
            cmbThresholdType.ItemsSource = Enum.GetValues(typeof(ThresholdType));
            cmbThresholdType.SelectedItem = ThresholdType.BinaryInv;

            indigoStitcher.UIUpdate += Stitcher_UIUpdate;
            indigoStitcher.NotificationUpdate += (s, e) => Dispatcher.Invoke(() => LogWindow.WriteLine(e));
            indigoStitcher.MethodComplete += (s, e) => Dispatcher.Invoke(() => StitchComplete(e));
            indigoStitcher.StackStitcher.ProgressChanged += (s, e) => LoadingWindow?.SetLoadingText("Stitching stack: " + e.ProgressPercentage + "%");
            indigoStitcher.StackStitcher.RunWorkerCompleted += (s, e) => StitchComplete("Stitch stack complete");
            customStitcher.UIPreviewUpdate += Stitcher_UIUpdate;

            // Cancelling the close and hiding the window keeps this single instance usable for the
            // next Show.
            LogWindow.Closing += (s, e) => { e.Cancel = true; LogWindow.HideWindow(); };
            StitchPointsEditor.Closing += (s, e) => { e.Cancel = true; StitchPointsEditor.Hide(); };

            // VTK draws the volume in its own render window, which holds one renderer.
            vtkRenderWindow renderWindow = vtkRenderWindow.New();
            renderWindow.AddRenderer(vtkRenderer.New());
            Renderer = new Renderer(renderWindow);
            Renderer.init();
            cmbColourPreset.ItemsSource = Enum.GetValues(typeof(VolumeColourPresets));
            cmbBackground.ItemsSource = Enum.GetValues(typeof(BackgroundColour));
            // Every 5 seconds the tick reads the RenderingInformation field as it is then, so a
            // volume opened during a feed changes what is refreshed.
            LiveTimer.Interval = TimeSpan.FromSeconds(5);
            LiveTimer.Tick += (s, e) => Renderer.UpdateRender(RenderingInformation.X, RenderingInformation.Y, RenderingInformation.Z);

            // An .AqStitch file opened from the shell arrives as the first argument: the stitching
            // tab opens with it ready to apply.
            if (Application.Current.Properties["PassedArgument"] is string passedArgument)
            {
                // The mode is set after DataChange was subscribed above, so the handler that
                // selects the tab is already attached.
                txbStitchFile.Text = passedArgument;
                CurrentStatus.ChangeMode(CurrentMode.Stitching);
            }
        }

        #endregion

        #region Modes

        /// <summary>
        /// Maps each mode to its tab index in the order tabModes_SelectionChanged uses; a mode not
        /// listed leaves the tab as it is.
        /// </summary>
        private void CurrentStatus_DataChange()
        {
            switch (CurrentStatus.GetMode())
            {
                case CurrentMode.ImageProcessing: tabModes.SelectedIndex = 0; break;
                case CurrentMode.Stitching: tabModes.SelectedIndex = 1; break;
                case CurrentMode.VolumeViewer: tabModes.SelectedIndex = 2; break;
            }
        }

        private void tabModes_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // A tab chosen by mouse changes the mode too; selections inside the tabs also bubble here.
            if (e.Source != tabModes || !IsLoaded) return;
            // The array must list the modes in tab order; index 1 picks Stitching, matching the
            // switch in CurrentStatus_DataChange.
            CurrentStatus.ChangeMode(new[] { CurrentMode.ImageProcessing, CurrentMode.Stitching, CurrentMode.VolumeViewer }[tabModes.SelectedIndex]);
        }

        /// <summary>
        /// The check allows only Control with no other modifier, so Ctrl+Shift+1 does nothing.
        /// </summary>
        private void ChromelessWindow_KeyDown(object sender, KeyEventArgs e)
        {
            // Ctrl+1, Ctrl+2 and Ctrl+3 switch to the modes in tab order.
            if (Keyboard.Modifiers != ModifierKeys.Control) return;
            if (e.Key == Key.D1) { CurrentStatus.ChangeMode(CurrentMode.ImageProcessing); }
            if (e.Key == Key.D2) { CurrentStatus.ChangeMode(CurrentMode.Stitching); }
            if (e.Key == Key.D3) { CurrentStatus.ChangeMode(CurrentMode.VolumeViewer); }
        }

        private void ChromelessWindow_Closed(object sender, EventArgs e)
        {
            // The hidden windows would otherwise keep the program running.
            Application.Current.Shutdown();
        }

        #endregion

        #region Image Processing

        /// <summary>
        /// SetNewPath returns a non-zero value on failure and fills Error; only on success is the
        /// folder recorded as the working data and the list refreshed.
        /// </summary>
        private void btnOpenFolder_Click(object sender, RoutedEventArgs e)
        {
            WinForms.FolderBrowserDialog folder = new WinForms.FolderBrowserDialog();
            if (folder.ShowDialog() == WinForms.DialogResult.OK)
            {
                string Error = "";
                if (ImageProcessor.SetNewPath(folder.SelectedPath, ref Error) != 0)
                {
                    MessageBox.Show(Error, "Error");
                    return;
                }
                CurrentStatus.SetWorkingData(folder.SelectedPath, CurrentDataType.Directory);
                UpdateImageList();
            }
        }

        /// <summary>
        /// Picked files are added to the images already listed rather than replacing them, and the
        /// working folder stays unchanged.
        /// </summary>
        private void btnOpenFiles_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Multiselect = true;
            dialog.Filter = "Image Files (*.jpg; *.jpeg; *.bmp; *.tif; *.tiff; *.png)|*.jpg; *.jpeg; *.bmp; *.tif; *.tiff; *.png";
            if ((bool)dialog.ShowDialog())
            {
                ImageProcessor.AppendImages(dialog.FileNames);
                UpdateImageList();
            }
        }

        private void btnRemoveImage_Click(object sender, RoutedEventArgs e)
        {
            string Error = "";
            // With nothing selected SelectedIndex is -1, so Math.Max makes the first image the one
            // removed.
            if (ImageProcessor.RemoveImage(ref Error, Math.Max(lstImages.SelectedIndex, 0)) != 0)
            {
                MessageBox.Show(Error, "Error");
            }
            UpdateImageList();
        }

        /// <summary>
        /// Assigning the same collection again would not make the list re-read it; clearing
        /// ItemsSource first forces it to rebuild from Images.
        /// </summary>
        private void UpdateImageList()
        {
            lstImages.ItemsSource = null;
            lstImages.ItemsSource = ImageProcessor.Images;
        }

        private void lstImages_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // Clearing ItemsSource in UpdateImageList raises this event with no selection, and the
            // null check ignores that case.
            if (lstImages.SelectedItem == null) return;
            // Images holds full paths, from a folder or from single files.
            string Error = "";
            if (ImageProcessor.SetCurrentImage((string)lstImages.SelectedItem, ref Error, true) != 0)
            {
                MessageBox.Show(Error, "Error");
            }
        }

        private void ImageProcessor_ImageProcessed()
        {
            // Invoke runs the update on the UI thread, whichever thread raises ImageProcessed.
            Dispatcher.Invoke(() =>
            {
                imgCurrent.Source = CustomStitcherConfigurator.ConvertBitmapToBitmapSource(ImageProcessor.CurrentImage.ToBitmap());
                txbResolution.Text = ImageProcessor.Resolution;
            });
        }

        private void btnSaveImages_Click(object sender, RoutedEventArgs e)
        {
            ImageSaveWindow saveWindow = new ImageSaveWindow();
            // ImageSaveWindow casts the selected index to ImgType, so the formats go in enum order.
            // Bitmap is left out: it is the renderer's setting, and no image is saved as .Bitmap.
            saveWindow.cmbFileFormat.ItemsSource = new[] { MiteRex.Properties.ImgType.jpg, MiteRex.Properties.ImgType.bmp, MiteRex.Properties.ImgType.TIF };
            saveWindow.cmbFileFormat.SelectedIndex = 0;
            saveWindow.CurrentDirectory = ImageProcessor.ImageFolderPath;
            saveWindow.ShowDialog();
            if (saveWindow.saveClicked)
            {
                // The bar restarts at 0 and then follows the save worker's progress until the
                // completed handler sets it to 100.
                prgSave.Value = 0;
                ImageProcessor.ProcessStack(saveWindow.savingInformation);
            }
        }

        #endregion

        #region Image Processing Settings

        /// <summary>
        /// Each settings handler below passes every value of its control group, read from the
        /// controls, so any change re-sends the whole group.
        /// </summary>
        private void Brightness_Changed(object sender, RoutedEventArgs e)
        {
            // Slider and checkbox events raised while XAML sets initial values, before the window
            // has loaded, are ignored.
            if (!IsLoaded) return;
            ImageProcessor.Brightness((bool)chxGamma.IsChecked, sldGamma.Value, true, sldBrightness.Value);
        }

        private void Clahe_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            ImageProcessor.Clahe((bool)chxClahe.IsChecked, ImageProcessor.GetClaheGridSize(cmbClaheGrid.SelectedIndex), sldClaheClip.Value);
        }

        private void Colour_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            ImageProcessor.Colour((bool)chxInvert.IsChecked, (DalriTix.Util.ColourMaps)cmbColourMap.SelectedItem);
        }

        private void Resize_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            ImageProcessor.Resize((decimal)sldResize.Value, (bool)chxResize.IsChecked);
        }

        private void Crop_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            ImageProcessor.Crop((decimal)sldCropWidth.Value, (decimal)sldCropHeight.Value, (decimal)sldCropVertical.Value, (decimal)sldCropHorizontal.Value,
                ImageProcessor.GetCropType((bool)chxCropDraw.IsChecked, (bool)chxCrop.IsChecked), (bool)chxCrop.IsChecked);
        }

        private void Threshold_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            // The low and high slider values go as a two-element array, and the boost settings are
            // sent with the threshold as well as through Boost_Changed.
            ImageProcessor.ThresholdSegment((ThresholdType)cmbThresholdType.SelectedItem, new double[] { sldThreshLow.Value, sldThreshHigh.Value },
                (bool)chxThreshSubtract.IsChecked, (bool)chxThreshWhite.IsChecked, (bool)chxThreshDilate.IsChecked, (int)sldThreshIterations.Value,
                (bool)chxThreshGaussian.IsChecked, cmbThreshKernel.SelectedIndex, (bool)chxThreshFill.IsChecked, (bool)chxThreshold.IsChecked,
                (bool)chxBoost.IsChecked, (decimal)sldBoost.Value);
        }

        private void Boost_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            ImageProcessor.Boost((bool)chxBoost.IsChecked, (decimal)sldBoost.Value);
        }

        private void SmartThresh_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            ImageProcessor.SmartThresh((bool)chxSmartThresh.IsChecked, sldWeight1.Value, sldWeight2.Value, sldWeightGamma.Value);
        }

        private void Deconvolve_Changed(object sender, RoutedEventArgs e)
        {
            if (!IsLoaded) return;
            ImageProcessor.Deconvolve((bool)chxDeconvolve.IsChecked, (int)sldDeconvolve.Value);
        }

        #endregion

        #region Stitching

        private void btnCustomStitcherConfigurator_Click(object sender, RoutedEventArgs e)
        {
            new CustomStitcherConfigurator().Show();
        }

        private void btnStitchingConfiguration_Click(object sender, RoutedEventArgs e)
        {
            Stitching_Configuration configuration = new Stitching_Configuration();
            // Init shows the window modelessly; its choice is read once it closes.
            configuration.Closed += (s, args) =>
            {
                // Closed fires however the window is closed, and the values are kept in
                // Settings.Default, where the custom stitch and tile loader read them.
                Settings.Default.InvertHorizontalStitching = configuration.InvertHorizontal;
                Settings.Default.InvertVerticalStitching = configuration.InvertVertical;
            };
            configuration.Init();
        }

        private void btnBrowseStitchFile_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();
            dialog.Filter = "Stitch files (*.AqStitch)|*.AqStitch";
            if ((bool)dialog.ShowDialog())
            {
                txbStitchFile.Text = dialog.FileName;
            }
        }

        private void btnApplyStitchFile_Click(object sender, RoutedEventArgs e)
        {
            // With no stitch file chosen the browse dialog opens first; if it is cancelled the
            // text stays empty and the method stops.
            if (txbStitchFile.Text == "") btnBrowseStitchFile_Click(sender, e);
            if (txbStitchFile.Text == "") return;

            WinForms.FolderBrowserDialog folder = new WinForms.FolderBrowserDialog();
            if (folder.ShowDialog() != WinForms.DialogResult.OK) return;
            WinForms.SaveFileDialog output = new WinForms.SaveFileDialog();
            output.Filter = "Image (*.tif)|*.tif|Image (*.jpg)|*.jpg|Image (*.bmp)|*.bmp";
            if (output.ShowDialog() != WinForms.DialogResult.OK) return;

            // The folder and output path are both chosen before any work starts, so cancelling
            // either dialog leaves everything as it was.
            CurrentStatus.SetWorkingData(folder.SelectedPath, CurrentDataType.Directory);
            // StartStitch comes before the stitcher calls so the log is reset and the loading
            // window is showing when the first notification arrives.
            StartStitch("Applying " + txbStitchFile.Text);
            indigoStitcher.LoadTransformFromFile(txbStitchFile.Text);
            indigoStitcher.ApplyStichAsIs(folder.SelectedPath, output.FileName);
        }

        private void btnStitchStack_Click(object sender, RoutedEventArgs e)
        {
            WinForms.FolderBrowserDialog folder = new WinForms.FolderBrowserDialog();
            if (folder.ShowDialog() != WinForms.DialogResult.OK) return;

            ImageSaveWindow saveWindow = new ImageSaveWindow();
            // The stitcher's formats share the first three indices (jpg, bmp, tif) with ImgType.
            saveWindow.cmbFileFormat.ItemsSource = Enum.GetNames(typeof(IndigoStitcher.Enums.ImgType));
            saveWindow.cmbFileFormat.SelectedIndex = 0;
            saveWindow.CurrentDirectory = folder.SelectedPath;
            saveWindow.ShowDialog();
            if (!saveWindow.saveClicked) return;

            // The chosen format is moved from one enum to the other through its int value, relying
            // on the shared order noted above.
            var saveDetails = new IndigoStitcher.Tools.ImageSaveDetails((IndigoStitcher.Enums.ImgType)(int)saveWindow.savingInformation.SaveImgType,
                saveWindow.savingInformation.SaveFolder, saveWindow.savingInformation.SaveImgPrefix, saveWindow.Resolution);
            string Error = "";
            StartStitch("Stitching stack " + folder.SelectedPath);
            // No loading window is closed here; the stack worker's RunWorkerCompleted handler
            // calls StitchComplete when it finishes.
            indigoStitcher.StitchStack(folder.SelectedPath, saveDetails, ref Error);
        }

        private void btnCustomStitch_Click(object sender, RoutedEventArgs e)
        {
            // The working directory comes from the last folder opened in any mode; an empty string
            // means none has been opened.
            string path = CurrentStatus.GetCurrentWorkingDirectory();
            if (path == "")
            {
                MessageBox.Show("Open an image folder first.", "Custom Stitch");
                return;
            }
            CustomStitch customStitch = new CustomStitch();
            customStitch.ShowDialog();
            if (!customStitch.OkClicked) return;

            // One displacement for every corner, as the configurator does.
            System.Drawing.Point[] RowOffset = Enumerable.Repeat(new System.Drawing.Point((int)customStitch.updnRowXDisplacement.Value.GetValueOrDefault(), (int)customStitch.updnRowYDisplacement.Value.GetValueOrDefault()), 4).ToArray();
            System.Drawing.Point[] ColOffset = Enumerable.Repeat(new System.Drawing.Point((int)customStitch.updnColXDisplacement.Value.GetValueOrDefault(), (int)customStitch.updnColYDisplacement.Value.GetValueOrDefault()), 4).ToArray();
            int perRow = (int)sldImagesPerRow.Value;
            // The file that sorts first supplies the tile width and height used for the whole
            // grid.
            Image<Gray, byte> first = new Image<Gray, byte>(IndigoStitcher.Tools.GetImageFiles(path).OrderBy(f => f).First());

            indigoStitcher.CreateFromCustom(first.Width, first.Height, IndigoStitcher.ToolsOpenCV.GetTotalImages(path, perRow), perRow, 1,
                Settings.Default.InvertVerticalStitching, Settings.Default.InvertHorizontalStitching, false, true, true,
                new int[] { Settings.Default.StitchHorizontalBlend, Settings.Default.StitchVerticalBlend },
                IndigoStitcher.Enums.GrayColours.Black, RowOffset, ColOffset, Settings.Default.StitchingMode);
            StartStitch("Custom stitch " + path);
            indigoStitcher.ApplyStichAsIs(path);
        }

        /// <summary>
        /// Each job gets a new loading window, and the field then points to it so the progress and
        /// completion handlers reach the current one.
        /// </summary>
        private void StartStitch(string Title)
        {
            LogWindow.Reset(Title);
            LoadingWindow = new LoadingWindow();
            LoadingWindow.SetLoadingText(Title);
            LoadingWindow.Show();
        }

        private void StitchComplete(string Message)
        {
            LogWindow.WriteLine(Message);
            // The null-conditional call and the reset to null allow completion to arrive without a
            // window showing, and later progress events then find no window.
            LoadingWindow?.Close();
            LoadingWindow = null;
        }

        /// <summary>
        /// Shared by both stitchers' preview events; the image is converted to a bitmap and set on
        /// the UI thread.
        /// </summary>
        private void Stitcher_UIUpdate(object sender, Image<Bgr, byte> e)
        {
            Dispatcher.Invoke(() => imgStitch.Source = CustomStitcherConfigurator.ConvertBitmapToBitmapSource(e.ToBitmap()));
        }

        #endregion

        #region Custom Stitcher

        private void btnCustomStitcherLoad_Click(object sender, RoutedEventArgs e)
        {
            WinForms.FolderBrowserDialog folder = new WinForms.FolderBrowserDialog();
            if (folder.ShowDialog() != WinForms.DialogResult.OK) return;

            CurrentStatus.SetWorkingData(folder.SelectedPath, CurrentDataType.Directory);
            // The folder also becomes the working data, so Custom Stitch can use it without
            // opening it again.
            customStitcher.LoadImages(folder.SelectedPath, (int)sldImagesPerRow.Value, 0.5, Settings.Default.InvertHorizontalStitching, Settings.Default.InvertVerticalStitching);
            // A tile is nudged onto the one before it.
            cmbStitchRow.ItemsSource = Enumerable.Range(0, customStitcher.Rows).ToList();
            // Column 0 has no tile before it, so the choices start at 1; 4 columns give 1, 2 and
            // 3, and 1 column gives an empty list through Math.Max.
            cmbStitchCol.ItemsSource = Enumerable.Range(1, Math.Max(customStitcher.Columns - 1, 0)).ToList();
            cmbStitchRow.SelectedIndex = cmbStitchCol.SelectedIndex = 0;
        }

        private void btnSelectRow_Click(object sender, RoutedEventArgs e)
        {
            // With an empty column list nothing can be selected, so the method returns before
            // calling the stitcher.
            if (cmbStitchRow.SelectedItem == null || cmbStitchCol.SelectedItem == null) return;
            customStitcher.SelectImageRow((int)cmbStitchRow.SelectedItem, (int)cmbStitchCol.SelectedItem, Settings.Default.InvertVerticalStitching);
        }

        private void btnSelectCol_Click(object sender, RoutedEventArgs e)
        {
            if (cmbStitchRow.SelectedItem == null) return;
            // The join of row i to row i + 1 is stored at i.
            customStitcher.SelectedCol = (int)cmbStitchRow.SelectedItem;
            customStitcher.SelectImageCol((int)cmbStitchRow.SelectedItem, 0);
        }

        private void btnStitchPointsEditor_Click(object sender, RoutedEventArgs e)
        {
            StitchPointsEditor.Show();
            StitchPointsEditor.Activate();
        }

        /// <summary>
        /// Copies the editor's X and Y boxes into its current nudge and returns them as a point; an
        /// empty box counts as 0.
        /// </summary>
        private System.Drawing.Point CurrentNudge()
        {
            var nudge = StitchPointsEditor.ViewModelClass.CurrentNudge;
            nudge.XNudge = (int)StitchPointsEditor.updnXNudge.Value.GetValueOrDefault();
            nudge.YNudge = (int)StitchPointsEditor.updnYNudge.Value.GetValueOrDefault();
            return new System.Drawing.Point(nudge.XNudge, nudge.YNudge);
        }

        private void btnShuffle_Click(object sender, RoutedEventArgs e)
        {
            // Returns until the stitcher holds test images to move.
            if (customStitcher.CurrentTestImages == null) return;
            customStitcher.Shuffle(CurrentNudge(), Settings.Default.InvertVerticalStitching);
        }

        private void btnShuffleCol_Click(object sender, RoutedEventArgs e)
        {
            if (customStitcher.CurrentTestImages == null) return;
            customStitcher.ShuffleCol(CurrentNudge());
        }

        private void btnApplyAllRows_Click(object sender, RoutedEventArgs e)
        {
            // Returns until tiles have been loaded and row paths exist.
            if (customStitcher.RowPaths == null) return;
            customStitcher.ApplyAllRows();
        }

        #endregion

        #region Volume Viewer

        private void btnOpenVolume_Click(object sender, RoutedEventArgs e)
        {
            WinForms.FolderBrowserDialog folder = new WinForms.FolderBrowserDialog();
            if (folder.ShowDialog() != WinForms.DialogResult.OK) return;

            _3DOpenWindow openWindow = new _3DOpenWindow();
            openWindow.ShowDialog();
            if (!openWindow.ApplyClicked) return;

            // The dialog's settings replace the field, and the folder path is set on them
            // afterwards.
            RenderingInformation = openWindow.renderingInformation;
            RenderingInformation.FilePath = folder.SelectedPath;
            // Scale is a percentage; the renderer takes a factor.
            RenderScale = openWindow.Scale / 100;
            // The folder is recorded as a Stack, unlike the image and stitch folders, which are
            // recorded as a Directory.
            CurrentStatus.SetWorkingData(folder.SelectedPath, CurrentDataType.Stack);
            Renderer.NewRender(RenderingInformation, RenderScale);
        }

        private void btnLive3D_Click(object sender, RoutedEventArgs e)
        {
            Live3DSetup live3DSetup = new Live3DSetup();
            // Pause and Stop both stop the timer, so only resuming or starting a new feed
            // refreshes again.
            live3DSetup.StartFeed += () =>
            {
                // The last volume's settings are used for the live folder.
                RenderingInformation.FilePath = live3DSetup.ImageFolderPath;
                Renderer.NewRender(RenderingInformation, RenderScale);
                LiveTimer.Start();
            };
            live3DSetup.PauseFeed += () => LiveTimer.Stop();
            live3DSetup.ResumeLiveFeed += () => LiveTimer.Start();
            live3DSetup.StopFeed += () => LiveTimer.Stop();
            live3DSetup.Show();
        }

        private void cmbColourPreset_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Renderer.SetColour((VolumeColourPresets)cmbColourPreset.SelectedItem);
        }

        private void cmbBackground_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            Renderer.SetBackgroundColour((BackgroundColour)cmbBackground.SelectedItem);
        }

        private void chxAxes_Click(object sender, RoutedEventArgs e)
        {
            // Passing three true flags turns the measuring tool on for all three axes.
            if ((bool)chxAxes.IsChecked) Renderer.AddMeasuringTool(new bool[] { true, true, true });
            else Renderer.RemoveMeasuringTool();
        }

        private void Clipper_Click(object sender, RoutedEventArgs e)
        {
            Renderer.ClipperToggle((bool)chxClipperShow.IsChecked, (bool)chxClipperCrop.IsChecked);
        }

        private void chxLight_Click(object sender, RoutedEventArgs e)
        {
            Renderer.SetLight((bool)chxLight.IsChecked);
        }

        private void chxShade_Click(object sender, RoutedEventArgs e)
        {
            Renderer.SetShade((bool)chxShade.IsChecked);
        }

        private void chxGradient_Click(object sender, RoutedEventArgs e)
        {
            Renderer.SetGradient((bool)chxGradient.IsChecked);
        }

        /// <summary>
        /// Both slider values are sent together, so changing either keeps the other as set.
        /// </summary>
        private void Specular_Changed(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!IsLoaded) return;
            Renderer.SetSpecular(sldSpecular.Value, sldSpecularPower.Value);
        }

        private void btnResetCamera_Click(object sender, RoutedEventArgs e)
        {
            Renderer.ResetCamera();
        }

        #endregion

        #region Menu

        private void mnuWorkSheetCreator_Click(object sender, RoutedEventArgs e)
        {
            new WorkSheetCreator().Show();
        }

        private void mnuTutorials_Click(object sender, RoutedEventArgs e)
        {
            // The tutorials window is created on first use and reused after that.
            Tutorials ??= new Tutorials();
            Tutorials.Show();
            Tutorials.Activate();
        }

        private void mnuLog_Click(object sender, RoutedEventArgs e)
        {
            LogWindow.Show();
        }

        private void mnuAbout_Click(object sender, RoutedEventArgs e)
        {
            new About().ShowDialog();
        }

        #endregion
    }
}
