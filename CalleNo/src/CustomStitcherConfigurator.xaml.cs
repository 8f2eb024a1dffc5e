/*
 * Lets the user align two image tiles by hand on a canvas that can be zoomed and panned, turns
 * that alignment into offsets, and drives an external stitcher with them in two passes. SetupRows
 * loads two tiles and records their folder and size. Dragging, keys or feature matching move
 * canvas children 0 and 1, and each move rewrites X and Y in the view model as child 0's position
 * minus child 1's. CreateRow stitches rows 0 and 1 on a background worker, then SetupCols shows
 * them and saves X/Y as XRow/YRow. CreateWholeStitch then uses the current X/Y as the column
 * offset and stitches the whole folder, with preview frames kept in Result.
 */
using Emgu.CV;
using Emgu.CV.Structure;
using Emgu.CV.OCR;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Image = System.Windows.Controls.Image;
using Point = System.Windows.Point;

namespace CalleNo
{
    public partial class CustomStitcherConfigurator : Syncfusion.Windows.Shared.ChromelessWindow
    {

        /// <summary>
        /// The Image element being dragged with the left button. It is non-null only between a left
        /// press on an image and its release, and CanvasMouseMove moves a tile only while it is
        /// set.
        /// </summary>
        private Image draggedImage;
        private Image draggedImage2;
        /// <summary>
        /// Last pointer position in canvas coordinates during a left drag. Each move applies only
        /// the change since this point, then replaces it.
        /// </summary>
        private Point mousePosition;
        private Point mousePosition2;
        /// <summary>
        /// Pan state, both taken at right-button press: origin is the TranslateTransform offset and
        /// start is the pointer position relative to the window. CanvasMouseMove adds the pointer's
        /// travel since start to origin.
        /// </summary>
        private Point origin;
        private Point start;
        /// <summary>
        /// Becomes the window's DataContext in the constructor. It holds the loaded settings, the
        /// measured offsets and the saved row and column offsets that the stitch methods read.
        /// </summary>
        MainViewModel MainViewModel = new MainViewModel();
        /// <summary>
        /// Folder of the still image chosen in SetupRows; the stitcher reads its images from here.
        /// </summary>
        private string Path = "";
        /// <summary>
        /// Size of the last tile loaded in SetupRows. It stays zero until a tile is loaded, and
        /// CreateRow and CreateWholeStitch do nothing while the height is zero.
        /// </summary>
        private int ImageHeight = 0;
        private int ImageWidth = 0;


        /// <summary>
        /// Row1 and Row2 receive copies of stitched rows 0 and 1 in Bw_DoWork, and SetupCols shows
        /// them on the canvas.
        /// </summary>
        Image<Gray, byte> Row1 = new Image<Gray, byte>(0, 0);
        Image<Gray, byte> Row2 = new Image<Gray, byte>(0, 0);
        /// <summary>
        /// Grayscale images fed to the feature matcher. SetupRows fills them with the still and
        /// stationary tiles, and Bw_DoWork later overwrites them with rows 1 and 0, so a later
        /// match works on the rows.
        /// </summary>
        Image<Gray, byte> img1 = new Image<Gray, byte>(0, 0);
        Image<Gray, byte> img2 = new Image<Gray, byte>(0, 0);
        /// <summary>
        /// Replaced by a new instance in each CreateRow and CreateWholeStitch call, so handlers
        /// attached to an earlier instance stay with that instance. The save menu items and the
        /// folder stitch use whichever instance is current.
        /// </summary>
        IndigoStitcher.StitcherIndigo indigoStitcher = new IndigoStitcher.StitcherIndigo();
        /// <summary>
        /// Latest frame reported through IndigoStitcher_UIUpdate2, and the image that the save menu
        /// items write. Until a frame arrives it is the 20 by 20 image made here.
        /// </summary>
        Image<Bgr, byte> Result = new Image<Bgr, byte>(20, 20);
        public CustomStitcherConfigurator()
        {
            InitializeComponent();

            // Settings are copied into the view model before it becomes the DataContext, so
            // bindings read the loaded values on their first read.
            LoadFromSettings();

            this.DataContext = this.MainViewModel;

            // Replace the canvas transform by a TransformGroup containing a ScaleTransform
            // and a TranslateTransform, to respectively handle zoom and pan in the canvas.
            TransformGroup canvasTransform = new TransformGroup();
            ScaleTransform scaleTransform = new ScaleTransform();

            // The scale is added before the translation, so a point is scaled and then moved.
            // canvas_MouseWheel's math and both Get...Transform lookups depend on this group being
            // the canvas transform.
            canvasTransform.Children.Add(scaleTransform);

            TranslateTransform translateTransform = new TranslateTransform();
            canvasTransform.Children.Add(translateTransform);

            this.canvas.RenderTransform = canvasTransform;

            // Scaling about the top-left corner keeps the screen position equal to canvas position
            // times scale plus translation, which the wheel zoom formula relies on.
            canvas.RenderTransformOrigin = new Point(0, 0);
        }


        #region Load and Save from settings
        public void LoadFromSettings()
        {
            // Blend amounts come from settings and are cast to int when passed to the stitcher.
            // Both blend switches are set to true on every load, whatever the settings hold.
            this.MainViewModel.InvertHorizontal = CalleNo.Properties.Settings.Default.InvertHorizontalStitching;
            this.MainViewModel.InvertVertical = CalleNo.Properties.Settings.Default.InvertVerticalStitching;
            this.MainViewModel.ColBlending = CalleNo.Properties.Settings.Default.StitchHorizontalBlend;
            this.MainViewModel.RowBlending = CalleNo.Properties.Settings.Default.StitchVerticalBlend;
            this.MainViewModel.BlendMode = CalleNo.Properties.Settings.Default.StitchingMode;
            this.MainViewModel.ColBlendingEnabled = true;
            this.MainViewModel.RowBlendingEnabled = true;

            // These opacities are divided by 100 wherever they are applied to canvas images,
            // because WPF opacity runs from 0 to 1.
            this.MainViewModel.SETTING_OpacityOnPress = CalleNo.Properties.Settings.Default.CustomStitcherSelectedOpacity;
            this.MainViewModel.SETTING_OpacityImg1 = CalleNo.Properties.Settings.Default.CustomStitcherImage1Opacity;
            this.MainViewModel.SETTING_OpacityImg2 = CalleNo.Properties.Settings.Default.CustomStitcherImage2Opacity;
        }
        #endregion


        #region Images Loading and Saving

        private void AddButtonClick(object sender, RoutedEventArgs e)
        {
        }

        private void CanvasMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // A drag starts only on a press over an Image, and only if the canvas takes mouse
            // capture, so moves outside the canvas still reach CanvasMouseMove.
            Image image = e.Source as Image;
            if ((image != null) && this.canvas.CaptureMouse())
            {
                this.mousePosition = e.GetPosition(this.canvas);
                this.draggedImage = image;
                draggedImage.Opacity = MainViewModel.SETTING_OpacityOnPress / 100;
                // Raising the Z index keeps the dragged tile above the other one while it moves;
                // on release it drops back to 1.
                Panel.SetZIndex(this.draggedImage, 2);
            }
        }

        private void CanvasMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (this.draggedImage != null)
            {
                this.canvas.ReleaseMouseCapture();
                // Both tiles get their resting opacity back, not only the dragged one, because
                // they are addressed by index: child 0 is the first tile added and child 1 the
                // second.
                canvas.Children[0].Opacity = MainViewModel.SETTING_OpacityImg1 / 100;
                canvas.Children[1].Opacity = MainViewModel.SETTING_OpacityImg2 / 100;
                Panel.SetZIndex(this.draggedImage, 1);
                this.draggedImage = null;
            }
        }

        private void CanvasMouseMove(object sender, MouseEventArgs e)
        {
            if (this.draggedImage != null && e.LeftButton == MouseButtonState.Pressed)
            {
                Point position = e.GetPosition(this.canvas);
                // Moving by the change since the last event keeps the grab point under the
                // pointer. Example: a last position of (100,40) and a new one of (103,38) move the
                // tile 3 right and 2 up.
                Vector difference = position - this.mousePosition;
                this.mousePosition = position;
                Canvas.SetLeft(this.draggedImage, Canvas.GetLeft(this.draggedImage) + difference.X);
                Canvas.SetTop(this.draggedImage, Canvas.GetTop(this.draggedImage) + difference.Y);
                double Y0 = Canvas.GetTop(canvas.Children[0]);
                double Y1 = Canvas.GetTop(canvas.Children[1]);
                double X0 = Canvas.GetLeft(canvas.Children[0]);
                double X1 = Canvas.GetLeft(canvas.Children[1]);

                MainViewModel.X1 = X1;
                MainViewModel.X0 = X0;
                MainViewModel.Y1 = Y1;
                MainViewModel.Y0 = Y0;
                // X and Y are child 0's offset from child 1, rounded to whole pixels here.
                // Example: child 0 at left 30.4 and child 1 at left 10 give X = 20.
                MainViewModel.X = Math.Round(X0 - X1, 0);
                MainViewModel.Y = Math.Round(Y0 - Y1, 0);
            }


            if (canvas != null)
            {
                //See if the mouse is being captured is moving move the canvas
                if (canvas.IsMouseCaptured && e.RightButton == MouseButtonState.Pressed)
                {

                    TranslateTransform transform = GetTranslateTransform(canvas);

                    // Positions are taken relative to the window, not the canvas, because the
                    // canvas itself moves while panning. Example: press at (200,100) with origin
                    // (0,0) and pointer now at (230,90) gives offset (-30,10), so the canvas moves
                    // to (30,-10).
                    Vector offset = start - e.GetPosition(this);

                    transform.X = origin.X - offset.X;
                    transform.Y = origin.Y - offset.Y;
                }
            }
        }





        /// <summary>
        /// Both lookups cast the canvas RenderTransform to the TransformGroup built in the
        /// constructor and return its first child of the wanted type.
        /// </summary>
        private TranslateTransform GetTranslateTransform(UIElement element)
        {
            return (TranslateTransform)((TransformGroup)element.RenderTransform).Children.First(tr => tr is TranslateTransform);
        }

        private ScaleTransform GetScaleTransform(UIElement element)
        {
            return (ScaleTransform)((TransformGroup)element.RenderTransform).Children.First(tr => tr is ScaleTransform);
        }

        private void canvas_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScaleTransform transform = GetScaleTransform(canvas);
            TranslateTransform translate = GetTranslateTransform(canvas);
            // Each wheel event changes the scale by 0.2 in either direction, whatever the size of
            // Delta.
            double zoom = e.Delta > 0 ? .2 : -.2;

            // Zooming out stops once either scale falls below 0.4, so the 0.2 steps cannot bring
            // the scale to zero or below.
            if (e.Delta <= 0 && (transform.ScaleX < .4 || transform.ScaleY < .4))
                return;

            Point relative = e.GetPosition(canvas);
            double absoluteX;
            double absoluteY;

            // The point under the pointer is first mapped to its on-screen position; the
            // translation is then recomputed so that point stays put after scaling. Example: scale
            // 1, translation 0 and pointer at canvas (100,50) give (100,50). After zooming to 1.2
            // the translation becomes 100 − 120 = −20 and 50 − 60 = −10, and 100 × 1.2 − 20 is
            // again 100.
            absoluteX = relative.X * transform.ScaleX + translate.X;
            absoluteY = relative.Y * transform.ScaleY + translate.Y;

            transform.ScaleX += zoom;
            transform.ScaleY += zoom;

            translate.X = absoluteX - relative.X * transform.ScaleX;
            translate.Y = absoluteY - relative.Y * transform.ScaleY;
        }


        #endregion

        #region Button
        private void btnCreateWholeRow_Click(object sender, RoutedEventArgs e)
        {
           


            CreateRow();
        }

        public void CreateWholeStitch()
        {
            // As in CreateRow, nothing is stitched before tiles are loaded, since Path is still
            // empty and reading it would throw.
            if (ImageHeight == 0)
            {
                return;
            }
            // The current X/Y become the column offset; they follow the user's alignment of the
            // two stitched rows shown by SetupCols. XRow/YRow were saved in SetupCols from the
            // tile alignment.
            MainViewModel.XCol = MainViewModel.X;
            MainViewModel.YCol = MainViewModel.Y;
            indigoStitcher = new IndigoStitcher.StitcherIndigo();

            // Images per row come from the up-down control, and GetTotalImages is given the same
            // value together with Path.
            int TotalCols = (int)updnImagesPerRow.Value.Value;

            StringBuilder sb = new StringBuilder();

            indigoStitcher.UIUpdate += IndigoStitcher_UIUpdate1;

            double NudgeXRow = this.MainViewModel.XRow;
            double NudgeXCol = this.MainViewModel.XCol;
            double NudgeYRow = this.MainViewModel.YRow;
            double NudgeYCol = this.MainViewModel.YCol;

            sb.AppendLine("Creating Custom Stitcher:\r\n");
            sb.AppendLine("\t -> X Row Nudge = " + NudgeXRow.ToString());
            sb.AppendLine("\t -> Y Row Nudge = " + NudgeYRow.ToString());
            sb.AppendLine("\t -> X Col Nudge = " + NudgeXCol.ToString());
            sb.AppendLine("\t -> Y Col Nudge = " + NudgeYCol.ToString());
            sb.AppendLine("\t -> Path = " + this.Path);

            // The stitcher takes four offsets per direction, and all four get the same nudge,
            // truncated to int.
            System.Drawing.Point[] RowOffset = new System.Drawing.Point[4];
            System.Drawing.Point[] ColOffset = new System.Drawing.Point[4];
            for (int i = 0; i < 4; i++)
            {
                RowOffset[i] = new System.Drawing.Point((int)NudgeXRow, (int)NudgeYRow);
            }
            for (int i = 0; i < 4; i++)
            {
                ColOffset[i] = new System.Drawing.Point((int)NudgeXCol, (int)NudgeYCol);
            }

            double resize = 1;

            // Configures the new stitcher with the tile size, the row offset from XRow/YRow and
            // the column offset from XCol/YCol. It also passes the inversions, the blend widths
            // (column first, row second), the background gray and the blend mode; resize 1 keeps
            // full size.
            indigoStitcher.CreateFromCustom(ImageWidth, ImageHeight, IndigoStitcher.ToolsOpenCV.GetTotalImages(Path, (int)updnImagesPerRow.Value.Value), (int)updnImagesPerRow.Value.Value, resize, MainViewModel.InvertVertical, MainViewModel.InvertHorizontal, false, this.MainViewModel.ColBlendingEnabled, this.MainViewModel.RowBlendingEnabled, new int[] { (int)this.MainViewModel.ColBlending, (int)this.MainViewModel.RowBlending }, (IndigoStitcher.Enums.GrayColours)MainViewModel.BGColour, RowOffset, ColOffset, MainViewModel.BlendMode);
            // Detaching before attaching leaves each handler on this instance exactly once.
            indigoStitcher.UIUpdate -= IndigoStitcher_UIUpdate2;
            indigoStitcher.MethodComplete -= IndigoStitcher_MethodComplete;
            indigoStitcher.UIUpdate += IndigoStitcher_UIUpdate2;
            indigoStitcher.MethodComplete += IndigoStitcher_MethodComplete;
            // The window stays disabled until IndigoStitcher_MethodComplete enables it again.
            bzIndicator.IsBusy = true;
            this.IsEnabled = false;
            Panel.SetZIndex(bzIndicator, 5);
            tabC.SelectedIndex = 3;
            bzIndicator.IsIndeterminate = true;
            bzIndicator.LoadingDescription = "Calculating whole stitch...";

            // Stitches the images in Path with the configuration above. Frames arrive through
            // IndigoStitcher_UIUpdate2 and completion through IndigoStitcher_MethodComplete.
            indigoStitcher.ApplyStichAsIs(Path);
        }

        private void IndigoStitcher_UIUpdate1(object sender, Image<Bgr, byte> e)
        {
        }

        private void IndigoStitcher_MethodComplete(object sender, string e)
        {
            // Each step goes through the Dispatcher, so this handler works whichever thread raises
            // MethodComplete. The result tab, index 3, is selected again.
            this.Dispatcher.Invoke(() => bzIndicator.IsBusy = false);
            this.Dispatcher.Invoke(() => bzIndicator.IsBusy = false);
            this.Dispatcher.Invoke(() => this.IsEnabled = true);
            this.Dispatcher.Invoke(() => tabC.SelectedIndex = 3);
        }




        /// <summary>
        /// Uses the offset between the two aligned images, the inversion(s) and the blending settings to stitch the first two rows.
        /// </summary>
        public void CreateRow()
        {
            // XRow and YRow are past items...

            if (ImageHeight != 0)
            {
                indigoStitcher = new IndigoStitcher.StitcherIndigo();
                int TotalCols = (int)updnImagesPerRow.Value.Value;

                StringBuilder sb = new StringBuilder();

                // In the row pass the current X/Y are the row offset and the column offset is
                // zero.
                double NudgeXRow = this.MainViewModel.X;
                double NudgeXCol = 0;
                double NudgeYRow = this.MainViewModel.Y;
                double NudgeYCol = 0;

                sb.AppendLine("Creating Custom Stitcher:\r\n");
                sb.AppendLine("\t -> X Row Nudge = " + NudgeXRow.ToString());
                sb.AppendLine("\t -> Y Row Nudge = " + NudgeYRow.ToString());
                sb.AppendLine("\t -> X Col Nudge = " + NudgeXCol.ToString());
                sb.AppendLine("\t -> Y Col Nudge = " + NudgeYCol.ToString());
                sb.AppendLine("\t -> Path = " + this.Path);

                System.Drawing.Point[] RowOffset = new System.Drawing.Point[4];
                System.Drawing.Point[] ColOffset = new System.Drawing.Point[4];
                for (int i = 0; i < 4; i++)
                {
                    RowOffset[i] = new System.Drawing.Point((int)NudgeXRow, (int)NudgeYRow);
                }
                for (int i = 0; i < 4; i++)
                {
                    ColOffset[i] = new System.Drawing.Point((int)NudgeXCol, (int)NudgeYCol);
                }

                double resize = 1;

                // Same configuration call as in CreateWholeStitch apart from the offsets; the two
                // row stitches in Bw_DoWork run on this instance.
                indigoStitcher.CreateFromCustom(ImageWidth, ImageHeight, IndigoStitcher.ToolsOpenCV.GetTotalImages(Path, (int)updnImagesPerRow.Value.Value), (int)updnImagesPerRow.Value.Value, resize, MainViewModel.InvertVertical, MainViewModel.InvertHorizontal, false, this.MainViewModel.ColBlendingEnabled, this.MainViewModel.RowBlendingEnabled, new int[] { (int)MainViewModel.ColBlending, (int)MainViewModel.RowBlending }, (IndigoStitcher.Enums.GrayColours)MainViewModel.BGColour, RowOffset, ColOffset, MainViewModel.BlendMode);
                // Detaching before attaching leaves each handler attached once; frames from the
                // row stitch are shown through IndigoStitcher_UIUpdate.
                indigoStitcher.UIUpdate -= IndigoStitcher_UIUpdate;
                indigoStitcher.UIUpdate += IndigoStitcher_UIUpdate;

                indigoStitcher.MethodComplete -= IndigoStitcher_MethodComplete1;
                indigoStitcher.MethodComplete += IndigoStitcher_MethodComplete1;

                bzIndicator.IsBusy = true;
                Panel.SetZIndex(bzIndicator, 5);
                tabC.SelectedIndex = 3;
                bzIndicator.IsIndeterminate = true;
                bzIndicator.LoadingDescription = "Calculating rows...";

                BackgroundWorker bw = new BackgroundWorker();
                // The window is disabled while the worker runs and re-enabled when it ends, whether
                // the rows succeed, are invalid or throw.
                this.IsEnabled = false;
                bw.DoWork += Bw_DoWork;
                bw.RunWorkerCompleted += Bw_RunWorkerCompleted;

                // DoWork runs on a thread-pool thread, and RunWorkerCompleted runs back on the UI
                // thread after it.
                bw.RunWorkerAsync(indigoStitcher);
            }
        }

        private void IndigoStitcher_MethodComplete1(object sender, string e)
        {
        }

        /// <summary>
        /// Runs on the UI thread once Bw_DoWork has ended, however it ended, so an invalid or
        /// thrown row stitch also hides the busy indicator and enables the window; an exception is
        /// shown.
        /// </summary>
        private void Bw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                MessageBox.Show("Error creating rows:\r\n " + e.Error.ToString());
            }
            bzIndicator.IsBusy = false;
            this.IsEnabled = true;
        }

        private void Bw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs off the UI thread and stitches rows 0 and 1 of the folder. A null from either
            // call means no row was produced, which leads to the message in the else branch.
            var img1 = indigoStitcher.ApplyStitchRow(Path, 0, (int)this.MainViewModel.ColBlending, (int)this.MainViewModel.RowBlending, this.MainViewModel.RowBlendingEnabled, this.MainViewModel.ColBlendingEnabled, (IndigoStitcher.Enums.GrayColours)this.MainViewModel.BGColour);
            var img2 = indigoStitcher.ApplyStitchRow(Path, 1, (int)this.MainViewModel.ColBlending, (int)this.MainViewModel.RowBlending, this.MainViewModel.RowBlendingEnabled, this.MainViewModel.ColBlendingEnabled, (IndigoStitcher.Enums.GrayColours)this.MainViewModel.BGColour);


            if (img1 != null && img2 != null)
            {
                // Every field and UI update goes through Dispatcher.Invoke because this method
                // runs on the worker thread. img1 and img2 are crossed: img1 takes row 1 and img2
                // row 0, which matches SetupCols, where canvas child 0 is Row2 and child 1 is
                // Row1.
                this.Dispatcher.Invoke(() => Row1 = img1.Copy());
                this.Dispatcher.Invoke(() => Row2 = img2.Copy());
                this.Dispatcher.Invoke(() => this.img1 = Row2.Copy());
                this.Dispatcher.Invoke(() => this.img2 = Row1.Copy());
                // SetupCols saves X/Y as the row offset before the user starts moving the rows.
                this.Dispatcher.Invoke(() => SetupCols());


                this.Dispatcher.Invoke(() => indigoStitcher.MethodComplete -= IndigoStitcher_MethodComplete1);
                this.Dispatcher.Invoke(() => bzIndicator.IsBusy = false);
                this.Dispatcher.Invoke(() => this.IsEnabled = true);
                // Tab index 2 is where the rows are aligned.
                this.Dispatcher.Invoke(() => tabC.SelectedIndex = 2);
            }

            else
            {
                // The busy indicator and window state are restored afterwards by
                // Bw_RunWorkerCompleted.
                this.Dispatcher.Invoke(() => MessageBox.Show("Parameters are invalid."));
            }


        }

        /// <summary>
        /// Sets up the images via a dialog prompt where the user selects a still image then a stationary image.
        /// Both images are placed at the canvas origin with their configured opacity so the user can align them for the row stitch.
        /// </summary>
        #endregion

        public void SetupRows()
        {
            // Old tiles are removed first, so new tiles are never mixed with earlier ones.
            canvas.Children.Clear();
            Microsoft.Win32.OpenFileDialog dialog = new Microsoft.Win32.OpenFileDialog();

            dialog.Filter = "Image Files (*.jpg; *.jpeg; *.gif; *.bmp;*.tif;*.tiff;)|*.jpg; *.jpeg; *.gif; *.bmp;*.tif;*.tiff;";// Filter files by extension

            dialog.Title = "Still Image";
            if ((bool)dialog.ShowDialog())
            {
                // The still tile is loaded as grayscale, and its width and height are recorded;
                // the second tile overwrites them.
                img1 = new Image<Gray, byte>(dialog.FileName);
                ImageWidth = img1.Width;
                ImageHeight = img1.Height;

                var image1 = new Image() { Source = ConvertBitmapToBitmapSource(img1.AsBitmap()) };
                Canvas.SetLeft(image1, 0);
                Canvas.SetTop(image1, 0);
                this.canvas.Children.Add(image1);

                // The still tile's directory becomes Path, the folder the stitcher reads later.
                FileInfo fi = new FileInfo(dialog.FileName);
                Path = fi.Directory.FullName;

                
            }

            dialog.Title = "Stationary Image";
            // The stationary tile becomes canvas child 1, also placed at the origin, so both tiles
            // start on top of each other.
            if ((bool)dialog.ShowDialog())
            {
                img2 = new Image<Gray, byte>(dialog.FileName);
                ImageWidth = img2.Width;
                ImageHeight = img2.Height;

                var image2 = new Image() { Source = ConvertBitmapToBitmapSource(img2.AsBitmap()) };
                Canvas.SetLeft(image2, 0);
                Canvas.SetTop(image2, 0);
                this.canvas.Children.Add(image2);
            }



            // A cancelled dialog leaves fewer than the two tiles that every offset calculation
            // reads by index, so the canvas is left empty until both are chosen.
            if (canvas.Children.Count < 2)
            {
                canvas.Children.Clear();
                return;
            }

            // Separate opacities for the two tiles keep the overlap visible while aligning.
            canvas.Children[0].Opacity = MainViewModel.SETTING_OpacityImg1 / 100;
            canvas.Children[1].Opacity = MainViewModel.SETTING_OpacityImg2 / 100;

        }

        /// <summary>
        /// Places the two stitched rows at the canvas origin so the user can align them for the column stitch.
        /// The current X and Y offsets are stored as the row offsets first.
        /// </summary>
        public void SetupCols()
        {
            // Please note this will move X/Y based on the row offsets that were given previously
            // however we will want then to utilise X0/et al and store these somewhere
            // because the user can then 
            // update X and Y accordingly which will break the row stitch this prevents this
            // X and Y are always all images, while each column is either the X0,X1 or Y0,Y1 offset accordingly

            MainViewModel.XRow = MainViewModel.X;
            MainViewModel.YRow = MainViewModel.Y;

            // The tiles are replaced by the two rows: Row2 (row 1) becomes child 0 and Row1 (row
            // 0) child 1, both at the origin. X and Y keep their last values until the next move.
            canvas.Children.Clear();


            
                Bitmap bmp = Row2.ToBitmap();
                var image1 = new Image() { Source = ConvertBitmapToBitmapSource(bmp) };
                Canvas.SetLeft(image1, 0);
                Canvas.SetTop(image1, 0);
                this.canvas.Children.Add(image1);
            

            
                Bitmap bmp2 = Row1.ToBitmap();
                var image2 = new Image() { Source = ConvertBitmapToBitmapSource(bmp2) };
                Canvas.SetLeft(image2, 0);
                Canvas.SetTop(image2, 0);
                this.canvas.Children.Add(image2);
            
        }


        private void IndigoStitcher_UIUpdate(object sender, Image<Bgr, byte> e)
        {
            // Each frame is converted into a WPF bitmap on the UI thread and shown as the result
            // preview.
            this.Dispatcher.Invoke(() => imgResult.Source = ConvertBitmapToBitmapSource(e.ToBitmap()));
        }

        private void QuickStitch_ImageUpdate(object sender, Image<Bgr, byte> e)
        {
            this.Dispatcher.Invoke(() => imgResult.Source = ConvertBitmapToBitmapSource(e.ToBitmap()));
        }

        /// <summary>
        /// Converts by writing the GDI+ bitmap into an in-memory BMP stream and decoding that
        /// stream as a WPF BitmapImage.
        /// </summary>
        internal static BitmapSource ConvertBitmapToBitmapSource(Bitmap bitmap)
        {
            using (MemoryStream stream = new MemoryStream())
            {
                bitmap.Save(stream, ImageFormat.Bmp);
                stream.Position = 0;
                BitmapImage result = new BitmapImage();
                result.BeginInit();
                // According to MSDN, "The default OnDemand cache option retains access to the stream until the image is needed."
                // Force the bitmap to load right now so we can dispose the stream.
                result.StreamSource = stream;
                result.CacheOption = BitmapCacheOption.OnLoad;
                result.EndInit();
                return result;
            }
        }

        /// <summary>
        /// Moves one canvas child by a pixel delta and recomputes X/Y the same way as a drag, but
        /// without rounding. It reads children 0 and 1, so it expects both tiles to be present.
        /// </summary>
        public void NudgeImage(int Image, int nudgeX, int nudgeY)
        {
            if (canvas.Children.Count > Image)
            {
                Canvas.SetLeft(canvas.Children[Image], Canvas.GetLeft(canvas.Children[Image]) + nudgeX);
                Canvas.SetTop(canvas.Children[Image], Canvas.GetTop(canvas.Children[Image]) + nudgeY);
                double Y0 = Canvas.GetTop(canvas.Children[0]);
                double Y1 = Canvas.GetTop(canvas.Children[1]);
                double X0 = Canvas.GetLeft(canvas.Children[0]);
                double X1 = Canvas.GetLeft(canvas.Children[1]);

                MainViewModel.X1 = X1;
                MainViewModel.X0 = X0;
                MainViewModel.Y1 = Y1;
                MainViewModel.Y0 = Y0;
                MainViewModel.X = (X0 - X1);
                MainViewModel.Y = (Y0 - Y1);
            }
        }

        /// <summary>
        /// SetImage, SetImageX and SetImageY place a child at absolute canvas coordinates instead
        /// of moving it by a delta, then refresh X0, X1, Y0, Y1, X and Y.
        /// </summary>
        public void SetImage(int Image, int left, int top)
        {
            if (canvas.Children.Count > Image)
            {
                Canvas.SetLeft(canvas.Children[Image], left);
                Canvas.SetTop(canvas.Children[Image], top);
                double Y0 = Canvas.GetTop(canvas.Children[0]);
                double Y1 = Canvas.GetTop(canvas.Children[1]);
                double X0 = Canvas.GetLeft(canvas.Children[0]);
                double X1 = Canvas.GetLeft(canvas.Children[1]);

                MainViewModel.X1 = X1;
                MainViewModel.X0 = X0;
                MainViewModel.Y1 = Y1;
                MainViewModel.Y0 = Y0;
                MainViewModel.X = (X0 - X1);
                MainViewModel.Y = (Y0 - Y1);
            }
        }

        public void SetImageX(int Image, int left)
        {
            if (canvas.Children.Count > Image)
            {
                Canvas.SetLeft(canvas.Children[Image], left);
                double Y0 = Canvas.GetTop(canvas.Children[0]);
                double Y1 = Canvas.GetTop(canvas.Children[1]);
                double X0 = Canvas.GetLeft(canvas.Children[0]);
                double X1 = Canvas.GetLeft(canvas.Children[1]);

                MainViewModel.X1 = X1;
                MainViewModel.X0 = X0;
                MainViewModel.Y1 = Y1;
                MainViewModel.Y0 = Y0;
                MainViewModel.X = (X0 - X1);
                MainViewModel.Y = (Y0 - Y1);
            }
        }

        public void SetImageY(int Image, int top)
        {
            if (canvas.Children.Count > Image)
            {
                Canvas.SetTop(canvas.Children[Image], top);
                double Y0 = Canvas.GetTop(canvas.Children[0]);
                double Y1 = Canvas.GetTop(canvas.Children[1]);
                double X0 = Canvas.GetLeft(canvas.Children[0]);
                double X1 = Canvas.GetLeft(canvas.Children[1]);

                MainViewModel.X1 = X1;
                MainViewModel.X0 = X0;
                MainViewModel.Y1 = Y1;
                MainViewModel.Y0 = Y0;
                MainViewModel.X = (X0 - X1);
                MainViewModel.Y = (Y0 - Y1);
            }
        }

        private void ChromelessWindow_Loaded(object sender, RoutedEventArgs e)
        {
           
        }

        private void btnCreateWholeStitch_Click(object sender, RoutedEventArgs e)
        {
            
            CreateWholeStitch();
        }

        private void IndigoStitcher_UIUpdate2(object sender, Image<Bgr, byte> e)
        {
            // Result holds its own clone of the frame, which the save menu items write out.
            this.Dispatcher.Invoke(() => Result = e.Clone());

            this.Dispatcher.Invoke(() => imgResult.Source = ConvertBitmapToBitmapSource(e.ToBitmap()));
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            SetupRows();
        }


        private void MenuItem_MouseRightButtonUp(object sender, MouseButtonEventArgs e) 
        {
            try
            {
               // Saves the current stitcher's settings; an exception is shown in a message box
               // rather than passed on.
               indigoStitcher.SaveAqStitch();          
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error saving stitch settings:\r\n " + ex.ToString());
            }
        
        }

        private void MenuItem_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                // ".jpg" is appended to the chosen name, and the image is saved under that name.
                Result.Save(saveFileDialog.FileName+ ".jpg");
            }

        }

        private void MenuItem_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            try
            {
                indigoStitcher.SaveAqStitch();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error saving stitch settings:\r\n " + ex.ToString());
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {

        }

        private void MenuItemAdv_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            try
            {
                // Saves only when a stitcher instance exists.
                if (indigoStitcher != null) { indigoStitcher.SaveAqStitch(); }

                
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error saving stitch settings:\r\n " + ex.ToString());
            }
        }

        private void MenuItemAdv_MouseLeftButtonUp_1(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.SaveFileDialog saveFileDialog = new System.Windows.Forms.SaveFileDialog();
            if (saveFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (Result != null) { Result.Save(saveFileDialog.FileName + ".jpg"); }
                
            }
        }

        private void canvas_KeyUp(object sender, KeyEventArgs e)
        {
        }

        private void canvas_PreviewKeyUp(object sender, KeyEventArgs e)
        {
        }

        /// <summary>
        /// U, H, J and K move child 1, and W, A, S and D move child 0, one pixel per key press.
        /// Canvas Y grows downward, so U and W move a tile down and J and S move it up.
        /// </summary>
        private void ChromelessWindow_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.U)
            { NudgeImage(1, 0, 1); }
            if (e.Key == System.Windows.Input.Key.K)
            { NudgeImage(1, 1, 0); }
            if (e.Key == System.Windows.Input.Key.H)
            { NudgeImage(1, -1, 0); }
            if (e.Key == System.Windows.Input.Key.J)
            { NudgeImage(1, 0, -1); }

            if (e.Key == System.Windows.Input.Key.W)
            { NudgeImage(0, 0, 1); }
            if (e.Key == System.Windows.Input.Key.S)
            { NudgeImage(0, 0, -1); }
            if (e.Key == System.Windows.Input.Key.A)
            { NudgeImage(0, -1, 0); }
            if (e.Key == System.Windows.Input.Key.D)
            { NudgeImage(0, 1, 0); }
        }

        private void btnAttemptAutoCalc_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void MenuItemAdv_MouseLeftButtonUp_2(object sender, MouseButtonEventArgs e)
        {
           SetupRows();
        }

        private void MenuItemAdv_MouseLeftButtonUp_3(object sender, MouseButtonEventArgs e)
        {
            // Both are filled through ref by GetFeatureMatcher for SURF.
            Emgu.CV.Features2D.Feature2D descriptor = null;
            Emgu.CV.Features2D.BFMatcher matcher = null;
            try
            {



                IndigoStitcher.Tools.GetFeatureMatcher(IndigoStitcher.Enums.FeatureFinders.SURF, ref descriptor, ref matcher);
                PointF[] OutputMatches = new PointF[4];
                // Matches img2 against img1; after SetupRows these are the stationary and still
                // tiles, and after a row stitch they are rows 0 and 1. OutputMatches receives four
                // points, labelled below as top-left, top-right, bottom-left and bottom-right.
                var TempImg = IndigoStitcher.ToolsOpenCV.FeatureMatch(img2, img1, descriptor, matcher, ref OutputMatches);
                if (TempImg != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Top Left Points X=" + OutputMatches[0].X.ToString() + ", Y=" + OutputMatches[0].Y.ToString());
                    sb.AppendLine("Top Right Points X=" + OutputMatches[1].X.ToString()+ ", Y=" + OutputMatches[1].Y.ToString());
                    sb.AppendLine("Bottom Left Points X=" + OutputMatches[2].X.ToString()+ ", Y=" + OutputMatches[2].Y.ToString());
                    sb.AppendLine("Bottom Right Points X=" + OutputMatches[3].X.ToString()+ ", Y=" + OutputMatches[3].Y.ToString());

                    double okX = 0;
                    double okY = 0;

                    // X is the rounded mean of one diagonal's X values, with the diagonal chosen
                    // by which top point lies further left. Y is the rounded mean of the two top
                    // points, or of the two bottom points when the order is flipped. Example:
                    // points (10,5), (110,6), (11,105) and (111,104) give X = round(60.5) = 60 and
                    // Y = round(5.5) = 6, because Math.Round rounds halves to even.
                    if (OutputMatches[0].X < OutputMatches[1].X)
                    {
                       okX = Math.Round((OutputMatches[0].X + OutputMatches[3].X) / 2);
                    }
                    else
                    {
                        okX = Math.Round((OutputMatches[1].X + OutputMatches[2].X) / 2);
                    }

                    if (OutputMatches[0].Y < OutputMatches[2].Y)
                    {
                       okY = Math.Round((OutputMatches[0].Y + OutputMatches[1].Y) / 2);
                    }
                    else
                    {

                        okY = Math.Round((OutputMatches[2].Y + OutputMatches[3].Y) / 2);
                    }


                    var res = MessageBox.Show("Match Found: \r\n" + sb.ToString() + "\r\n Would you like to set values to X =" + okX.ToString() + ", Y=" + okY.ToString() + "?", "Match", MessageBoxButton.YesNo);
                    if (res == MessageBoxResult.Yes)
                    {
                       // Uses the two-argument overload; continuing the example, SetImage(60,6)
                       // puts child 0 at (0,0) and child 1 at (60,6), so the view model's X
                       // becomes −60 and Y becomes −6.
                       SetImage((int)okX, (int)okY);
                    }
                }
                else
                {
                    MessageBox.Show("No Match Found");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error from auto calculator:\r\n " + ex.ToString());
            }
        }

        /// <summary>
        /// Lays out both tiles from one signed offset per axis, keeping both at non-negative
        /// coordinates. A positive value places child 1 at that position; otherwise child 0 is
        /// moved by the magnitude. Example: X = −25 puts child 1 at left 0 and child 0 at left 25,
        /// so the view model's X becomes 25.
        /// </summary>
        public void SetImage(int X, int Y)
        {
            if (X > 0)
            {
                SetImageX(0, 0);
                SetImageX(1, X);
            }
            else
            {
                SetImageX(1, 0);
                SetImageX(0, -X);
            }
            // End X

            if (Y > 0)
            {
                SetImageY(0, 0);
                SetImageY(1, Y);
            }
            else
            {
                SetImageY(1, 0);
                SetImageY(0, -Y);
            }


        }

        /// <summary>
        /// Same layout as SetImage(int, int) for the X axis alone, taken from the up-down control's
        /// value.
        /// </summary>
        private void btnXPixelSet_Click(object sender, RoutedEventArgs e)
        {
            if (updnXPixelSet.Value > 0)
            {
                SetImageX(0, 0);
                SetImageX(1, (int)updnXPixelSet.Value);
            }
            else
            {
                SetImageX(1, 0);
                SetImageX(0, -(int)updnXPixelSet.Value);
            }
        }

        /// <summary>
        /// Same layout as SetImage(int, int) for the Y axis alone, taken from the up-down control's
        /// value.
        /// </summary>
        private void btnYPixelSet_Click(object sender, RoutedEventArgs e)
        {
            if (updnYPixelSet.Value > 0)
            {
                SetImageY(0, 0);
                SetImageY(1, (int)updnYPixelSet.Value);
            }
            else
            {
                SetImageY(1, 0);
                SetImageY(0, -(int)updnYPixelSet.Value);
            }
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            SetupRows();
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            // Jumps to tab index 2, where the rows are aligned.
            tabC.SelectedIndex = 2;
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            CreateRow();
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            CreateWholeStitch();
        }

        private void canvas_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (canvas != null)
            {
                TranslateTransform transform = GetTranslateTransform(canvas);



                // Records where the pan starts; capturing the canvas keeps move events arriving
                // when the pointer leaves it.
                start = e.GetPosition(this);
                origin = new Point(transform.X, transform.Y);
                Cursor = Cursors.Hand;
                canvas.CaptureMouse();
            }
        }

        private void canvas_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (canvas != null)
            {
                // Releasing capture ends the pan, since CanvasMouseMove pans only while the canvas
                // is captured.
                canvas.ReleaseMouseCapture();
                Cursor = Cursors.Arrow;
            }



        }

        private void MenuItemAdv_MouseLeftButtonUp_4(object sender, MouseButtonEventArgs e)
        {
            // Stitches a chosen folder with the configuration left on the stitcher by the last
            // CreateRow or CreateWholeStitch, without configuring it again.
            if (indigoStitcher != null)
            {
               

                var folderBrowser = new System.Windows.Forms.FolderBrowserDialog();
                if (folderBrowser.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    try
                    {

                        // Detaching before attaching keeps a repeat run from adding the handlers
                        // twice.
                        indigoStitcher.UIUpdate -= IndigoStitcher_UIUpdate2;
                        indigoStitcher.MethodComplete -= IndigoStitcher_MethodComplete;
                        indigoStitcher.UIUpdate += IndigoStitcher_UIUpdate2;
                        indigoStitcher.MethodComplete += IndigoStitcher_MethodComplete;
                        bzIndicator.IsBusy = true;
                        this.IsEnabled = false;
                        Panel.SetZIndex(bzIndicator, 5);
                        tabC.SelectedIndex = 3;
                        bzIndicator.IsIndeterminate = true;
                        bzIndicator.LoadingDescription = "Calculating whole stitch...";

                        indigoStitcher.ApplyStichAsIs(folderBrowser.SelectedPath);
                    }
                    catch (Exception ex)
                    {
                        // MethodComplete is not raised when the folder cannot be read, so the
                        // window is given back here.
                        bzIndicator.IsBusy = false;
                        this.IsEnabled = true;
                        MessageBox.Show("Error stitching folder:\r\n " + ex.ToString());
                    }


                }
            }
        }
    }
}
