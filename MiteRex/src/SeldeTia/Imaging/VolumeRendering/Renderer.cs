/*
 * Builds a GPU ray-cast volume from a folder of image slices and shows it in a VTK render window,
 * with controls for lighting, shading, colour, opacity, a clipping plane and measuring axes. init
 * must run before NewRender so that the worker and plane widget handlers are attached. NewRender
 * resets the transfer functions and counters, then UpdateRender either reads the source folder
 * straight into a stack or, when UseTempFolder is set, hands new source files to a
 * BackgroundWorker. The worker enhances and rescales them and writes them as numbered JPEGs into
 * the temp folder, and its completion handler builds the stack from those files. Both stack
 * builders share one reader, two flip filters, the mapper, the property and a single vtkVolume,
 * and both end in UpdateGUI, which places the volume in the first renderer and can reset the
 * camera.
 */
using Emgu.CV;
using Emgu.CV.CvEnum;
using Emgu.CV.Structure;
using Kitware.VTK;
using Newtonsoft.Json.Linq;
using SeldeTia.Properties;
using SeldeTia.Util;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using RenderingInformation = SeldeTia.Properties.VolumeRendering.RenderingInformation;

namespace SeldeTia.Imaging.VolumeRendering {

    public class Renderer
    {
        public bool useTempFolder = false;

        /// <summary>
        /// Latest progress text. DoWork writes it on the worker thread, and the other methods write
        /// it on the calling thread.
        /// </summary>
        public String Status = "-";

        /// <summary>
        /// The one volume that is shown. Each stack build gives it the shared property and mapper,
        /// and every setter below changes its property in place.
        /// </summary>
        private vtkVolume tempVolume = vtkVolume.New();
        private vtkCubeAxesActor vtkCubeAxesAct = vtkCubeAxesActor.New();


        private vtkRenderWindow RenderWindow;
        /// <summary>
        /// These two flags are saved by UpdateRender so that the completion handler can pass them
        /// on to ProcessImagestoStack once the worker finishes.
        /// </summary>
        private bool resetCam = false; 
        private bool clearScene = false;

        public bool isBusy = false;
        private vtkImageData imageData = vtkImageData.New();
        private vtkLight light = vtkLight.New();
        private vtkImplicitPlaneWidget planeWidget = vtkImplicitPlaneWidget.New();
      
        /// <summary>
        /// Bounds of the flipped output, recorded at each stack build. AddMeasuringTool sizes the
        /// axes box from them, so they stay all zero until a volume has been built.
        /// </summary>
        private double[] CurrentBounds = new double[6];
        private RenderingInformation renderingInformation = new RenderingInformation();

        /// <summary>
        /// Source file paths already handed to the worker. ProcessImagesfromRaw compares the folder
        /// against this list to find the next batch.
        /// </summary>
        private List<String> FileList = new List<string>();
        /// <summary>
        /// The batch most recently started. The completion handler uses it to undo the counters
        /// when processing fails.
        /// </summary>
        private List<String> ImgBatch = new List<string>();

        private BackgroundWorker imgprocessorWorker = new BackgroundWorker();

        /// <summary>
        /// Number of images counted as processed. It numbers the temp files, and AddMeasuringTool
        /// uses it for the Z extent.
        /// </summary>
        private int CurrentImageCount = 0;

        private vtkOpenGLGPUVolumeRayCastMapper volumeMapper = vtkOpenGLGPUVolumeRayCastMapper.New();
        private vtkImageReader2 Reader = vtkJPEGReader.New();
        private vtkImageFlip imageFlip = vtkImageFlip.New();
        private vtkVolumeProperty volumeProperty = vtkVolumeProperty.New();
        /// <summary>
        /// A second flip filter, run after imageFlip, that turns the stack over along Y. Its output
        /// feeds the mapper and the plane widget.
        /// </summary>
        private vtkImageFlip imageProcessOutput = vtkImageFlip.New();

        public vtkPiecewiseFunction volumeScalarOpacity = vtkPiecewiseFunction.New();
        public vtkColorTransferFunction volumeColour = vtkColorTransferFunction.New();
        public vtkColorTransferFunction volumeCustomColour = vtkColorTransferFunction.New();
        public vtkPiecewiseFunction volumeGradientOpacity = vtkPiecewiseFunction.New();

        /// <summary>
        /// Resize factor applied by the worker. The spacing and axis code divide by it, so a value
        /// of zero throws DivideByZeroException there.
        /// </summary>
        private decimal ScaleFactor = 1;
        private decimal Scale = 1;

        /// <summary>
        /// Physical size of the volume along X, Y and Z. It is filled only by AddMeasuringTool, so
        /// it reads as zeros until that has run.
        /// </summary>
        private double[] VolumeDIMENSIONS = new double[3];


        private bool ContinueProcess = false;
        public bool usingCustomColour = false;

        public ColourValues ColourProfile = new ColourValues();

        public double[] GetVolumeDimensions()
        {
            return VolumeDIMENSIONS;
        }

        /// <summary>
        /// Everything DoWork needs, packed into one object so that it can travel as the
        /// RunWorkerAsync argument.
        /// </summary>
        private class ImgProcessorInputs
        {
            public List<string> ImgDifference;
            public Boolean AutoProcess { get; internal set; }
            public bool UseClahe = false;
            /// <summary>
            /// Starting number for the batch. DoWork increments it before each save, so the first
            /// file is written as this number plus one.
            /// </summary>
            public int currentImageNumber = 0;
            public MiteRex.Properties.ImageSavingInformation imageSaveInfo;

            public decimal ScaleFactor = 1;
        }

        /// <summary>
        /// Changes the specular settings on the current volume property and redraws. The settings
        /// stay on that property object, which later stack builds reuse.
        /// </summary>
        public void SetSpecular(double SpecularValue , double SpecularPower)
        {
            this.tempVolume.GetProperty().SetSpecular(SpecularValue);
            this.tempVolume.GetProperty().SetSpecularPower(SpecularPower);
            this.RenderWindow.Render();
        }

        /// <summary>
        /// Only stores the window. The renderer that every method reaches through
        /// GetRenderers().GetFirstRenderer() must already be in it.
        /// </summary>
        public Renderer(vtkRenderWindow vtkRenderWindow)
        {
            this.RenderWindow = vtkRenderWindow;
        }
        /// <summary>
        /// Remembered so that AddMeasuringTool can repaint each newly created axes actor in the
        /// last chosen colour.
        /// </summary>
        private BackgroundColour AxesColour = BackgroundColour.White;

        void ImgprocessorWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // ContinueProcess is set before RunWorkerAsync, so this still reflects the batch that
            // just finished. The stack is rebuilt from the temp folder only when that batch had
            // files and was processed without error.
            if (e.Error != null)
            {
                // The failed batch is no longer counted as handled, so the next update processes
                // its files again under the same numbers.
                this.CurrentImageCount -= this.ImgBatch.Count();
                this.FileList.RemoveAll(s => this.ImgBatch.Contains(s));
                Status = "Error processing images: " + e.Error.Message;
                this.isBusy = false;
            }
            else if (ContinueProcess)
            {
                ProcessImagestoStack(resetCam, clearScene);
                Status = "Images processed";
            }
            else
            {
                Status = "No new images";
            }      
        }
        /// <summary>
        /// Runs on the worker thread. Each source file is read as 8-bit greyscale, optionally
        /// enhanced, resized by ScaleFactor and saved as a numbered JPEG in the temp folder.
        /// </summary>
        void ImgprocessorWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            ImgProcessorInputs inputs = e.Argument as ImgProcessorInputs;            
            foreach (String s in inputs.ImgDifference)
            {
                using (Mat src = CvInvoke.Imread(s, ImreadModes.Grayscale))
                {               
                    using (Mat dummy1 = new Mat())            
                    using (Mat dummy2 = new Mat())            
                    using (Mat dummy3 = new Mat())
                    {
                        // The number advances before the path is built, so numbering continues
                        // from the count captured in ProcessImagesfromRaw.
                        inputs.currentImageNumber++;

                        if (inputs.AutoProcess)
                        {
                            // ProcessImagesfromRaw always sets UseClahe to true, so CLAHE runs
                            // whenever AutoProcess is on. It uses a clip limit of 2 over 8x8
                            // tiles.
                            if (inputs.UseClahe)
                            {
                                CvInvoke.CLAHE(src, 2, new Size(8, 8), src);
                            }
                            // Computes 2*src + 1, saturating at 255 for 8-bit images, and the next
                            // line then inverts the result. Example: 100 becomes 201 and then 54,
                            // while 130 becomes 255 and then 0.
                            CvInvoke.AddWeighted(src, 1, src, 1, 1, src);
                            CvInvoke.BitwiseNot(src, src);
                        }

                        // Convert.ToInt32 on a decimal rounds halves to even. With ScaleFactor
                        // 0.5, a width of 1001 gives 500.5, which becomes 500.
                        CvInvoke.Resize(src , src, new Size(Convert.ToInt32(inputs.ScaleFactor * src.Width), Convert.ToInt32(inputs.ScaleFactor * src.Height)));


                        String CopyPath = DirectoryTools.ImageSavePathCreator(inputs.imageSaveInfo.FolderPath, inputs.imageSaveInfo.ImagePrefix, inputs.currentImageNumber, MiteRex.Properties.ImgType.jpg, true, true);
                        Console.WriteLine(CopyPath);
                        Status = "Processing image: " + inputs.currentImageNumber.ToString() + " / " + inputs.ImgDifference.Count().ToString();

                        CvInvoke.Imwrite(CopyPath, src);

                        // A forced collection after each image keeps the native Mat buffers from
                        // piling up across a large batch.
                        GC.Collect();
                    }
                }
              
            }
          
        }


        /// <summary>
        /// The default gradient, colour and opacity functions are rebuilt first, so the stack built
        /// by UpdateRender uses them. The temp folder is cleared before UpdateRender starts the
        /// worker writing into it.
        /// </summary>
        public void NewRender(RenderingInformation RenderingInformation , decimal scaleFactor)

        {
            // These create new function objects for the fields only. The volume property keeps the
            // old ones until the next stack build assigns them.
            this.SetGradient();
            this.setStandardColour();
            this.setStandardOpacity();

            this.renderingInformation = RenderingInformation;      
            // Clearing the list and the count makes every file in the source folder count as new,
            // so the worker renumbers from 1.
            this.FileList = new List<string>(); 
            this.CurrentImageCount = 0;
            this.ScaleFactor = scaleFactor;
            
            if (Directory.Exists(this.renderingInformation.TempSaveFolder))
            {
                try
                {
                    // Failing to clear the folder is only logged. Older temp files may then still
                    // be picked up by the reader.
                    MiteRex.Util.DirectoryTools.ClearDirectory(this.renderingInformation.TempSaveFolder);
                }
                catch
                {
                    Console.WriteLine("Error removing files from directory: " + this.renderingInformation.TempSaveFolder);
                }
      
            }

            // On the temp-folder path this returns as soon as the worker starts, so the volume
            // appears later, from the completion handler.
            this.UpdateRender(this.renderingInformation.X, this.renderingInformation.Y, this.renderingInformation.Z , true , true);
            vtkObject.GlobalWarningDisplayOff();

          
        }
        /// <summary>
        /// Call this once, before any render. A second call subscribes each handler again, so every
        /// event would run it twice.
        /// </summary>
        public void init()
        {
            this.imgprocessorWorker.DoWork += ImgprocessorWorker_DoWork;
            this.imgprocessorWorker.WorkerReportsProgress = true;
            this.imgprocessorWorker.RunWorkerCompleted += ImgprocessorWorker_RunWorkerCompleted;
            // Any end of a widget drag re-applies the clipping plane through alter, so cropping
            // follows the widget while it is shown.
            this.planeWidget.EndInteractionEvt += alter; 
            this.planeWidget.SetInteractor(this.RenderWindow.GetInteractor());
            // PlaceWidget fits the widget to its input, which is the stack output, enlarged by a
            // factor of 1.25.
            this.planeWidget.SetPlaceFactor(1.25);
        }
        /// <summary>
        /// Show with no Crop places the widget fresh around the data. Show with Crop turns it on at
        /// its last place. Crop without Show hides it and clips once at its last plane. Neither
        /// hides it and removes all clipping.
        /// </summary>
        public void ClipperToggle(bool Show, bool Crop)
        {
            if (Show && !Crop)
            {
                this.planeWidget.PlaceWidget();
                this.planeWidget.On();
                this.RenderWindow.Render();
            }

           
            if (Show & Crop)
            {
                this.planeWidget.On();
                this.RenderWindow.Render();
            }
            else if (!Show & Crop)
            {               
                this.planeWidget.Off();         
                this.tempVolume.GetMapper().RemoveAllClippingPlanes();
                vtkPlane plane = vtkPlane.New();
                // A new vtkPlane is copied from the widget's current origin and normal. Any
                // earlier plane is removed first, so only one clipping plane is ever applied.
                plane.SetOrigin(this.planeWidget.GetOrigin()[0], this.planeWidget.GetOrigin()[1], this.planeWidget.GetOrigin()[2]);
                plane.SetNormal(this.planeWidget.GetNormal()[0], this.planeWidget.GetNormal()[1], this.planeWidget.GetNormal()[2]);
                this.tempVolume.GetMapper().AddClippingPlane(plane);
                this.RenderWindow.Render();
            }
            else if (!Show && !Crop)
            {
                this.planeWidget.Off();
                this.tempVolume.GetMapper().RemoveAllClippingPlanes();
                this.RenderWindow.Render();

                this.planeWidget.EndInteractionEvt -= PlaneWidget_EndInteractionEvt;
            }
         
        }
        /// <summary>
        /// Applies the same single clipping plane from the widget's origin and normal, then
        /// redraws.
        /// </summary>
        private void PlaneWidget_EndInteractionEvt(vtkObject sender, vtkObjectEventArgs e)
        {
            this.tempVolume.GetMapper().RemoveAllClippingPlanes();
            vtkPlane plane = vtkPlane.New();
            plane.SetOrigin(this.planeWidget.GetOrigin()[0], this.planeWidget.GetOrigin()[1], this.planeWidget.GetOrigin()[2]);
            plane.SetNormal(this.planeWidget.GetNormal()[0], this.planeWidget.GetNormal()[1], this.planeWidget.GetNormal()[2]);
            this.tempVolume.GetMapper().AddClippingPlane(plane);
            this.RenderWindow.Render();
        }
        /// <summary>
        /// The end-interaction handler attached in init. It replaces any clipping plane with one
        /// taken from the widget's current origin and normal.
        /// </summary>
        private void alter(vtkObject sender, vtkObjectEventArgs e)
        {
            this.tempVolume.GetMapper().RemoveAllClippingPlanes();
            vtkPlane plane = vtkPlane.New();
            plane.SetOrigin(this.planeWidget.GetOrigin()[0], this.planeWidget.GetOrigin()[1], this.planeWidget.GetOrigin()[2]);
            plane.SetNormal(this.planeWidget.GetNormal()[0], this.planeWidget.GetNormal()[1], this.planeWidget.GetNormal()[2]);
            this.tempVolume.GetMapper().AddClippingPlane(plane);
            this.RenderWindow.Render();
        }

        /// <summary>
        /// Stores the spacing and marks the renderer busy. isBusy is cleared when a stack is built,
        /// when no new images are found, or when processing fails.
        /// </summary>
        public void UpdateRender(double x, double y, double z, bool resetCamera = false , bool clearSet = false)
        {
            this.renderingInformation.X = x;
            this.renderingInformation.Y = y;
            this.renderingInformation.Z = z;

            this.isBusy = true;
            this.resetCam = resetCamera;
            this.clearScene = clearSet;

            this.ProcessImagesfromRaw(); 
        }

        /// <summary>
        /// Rebuilds the volume from files already on disk with the new spacing, without running the
        /// worker. The scene is not cleared, and the camera is reset only on request.
        /// </summary>
        public void UpdateRenderFromSource(double x, double y, double z, bool resetCamera = false)
        {
            this.renderingInformation.X = x;
            this.renderingInformation.Y = y;
            this.renderingInformation.Z = z;
            if (this.renderingInformation.UseTempFolder)
            {
                this.ProcessImagestoStack(resetCamera, false);
            }
            else
            {
                this.ProcessImagestoStackWithoutCopy(resetCamera, false);
            }
        }
        public void ClearRender()
        {
            // With remove set, UpdateGUI clears every prop in the first renderer. Camera is false,
            // so the null volume is never read.
            UpdateGUI(null, false, false, true);
        }
        public void SetLight(bool On)
        {
            if (On)
            {
                // A light that is still on is taken out before its replacement goes in.
                this.RenderWindow.GetRenderers().GetFirstRenderer().RemoveLight(this.light);
                this.light = vtkLight.New();
                double[] vol_Pos = this.tempVolume.GetPosition();
                this.light.SetFocalPoint(vol_Pos[0], vol_Pos[1], vol_Pos[2]);
                // The light sits 200 units along +X from the volume position, in the voxel units
                // of the unit-spaced data. A new light is created each time it is switched on, so
                // only one is ever in the renderer.
                this.light.SetPosition(vol_Pos[0] + 200, vol_Pos[1], vol_Pos[2]);
                this.light.SetLightTypeToSceneLight();
                this.light.SetIntensity(0.5);
                this.light.SwitchOn();
                this.RenderWindow.GetRenderers().GetFirstRenderer().AddLight(this.light);
            }
            else
            {
                this.RenderWindow.GetRenderers().GetFirstRenderer().RemoveLight(this.light);
            }
        }

        /// <summary>
        /// A linear ramp from fully transparent at 0 to fully opaque at 255, so a scalar of 128
        /// gets about 0.5.
        /// </summary>
        public void setStandardOpacity()
        {
            this.volumeScalarOpacity = vtkPiecewiseFunction.New();
            this.volumeScalarOpacity.AddPoint(0, 0.00);
            this.volumeScalarOpacity.AddPoint(255, 1);
        }
        public void setStandardColour()
        {
            this.volumeColour = vtkColorTransferFunction.New();
            this.volumeColour.AddRGBPoint(0, 0.00, 0.00, 0.00);
            this.volumeColour.AddRGBPoint(255, 1.00, 1.00, 1.00);
        }

        public void SetDiffuse(Double Diffuse)
        {
            this.tempVolume.GetProperty().SetDiffuse(Diffuse);
            this.RenderWindow.Render();
        }
        public void SetShade(bool Set)
        {
            if (Set)
            {
                this.tempVolume.GetProperty().ShadeOn();
                this.tempVolume.GetProperty().SetGradientOpacity(this.volumeGradientOpacity);

            }
            else
            {
                this.tempVolume.GetProperty().ShadeOff();
            }

            this.RenderWindow.Render();
        }

        /// <summary>
        /// Turns gradient opacity on with a new ramp from 0 at gradient 0 to maxRange/100 at
        /// gradient 10. Example: maxRange 50 gives 0.5 at a gradient of 10. minRange is not read.
        /// </summary>
        public void setGradientOpacity(bool set , double minRange = 0 , double maxRange = 255)
        {
            if (set)
            {
                this.tempVolume.GetProperty().SetDisableGradientOpacity(0);               
                this.volumeGradientOpacity = vtkPiecewiseFunction.New();
                this.volumeGradientOpacity.AddPoint(0, 0.00);               
                this.volumeGradientOpacity.AddPoint(10, maxRange / 100 );
                this.tempVolume.GetProperty().SetGradientOpacity(this.volumeGradientOpacity);
                
            }
            else
            {
                this.tempVolume.GetProperty().DisableGradientOpacityOn();
            }

            this.RenderWindow.Render();
        }
        public void ResetCamera()
        {
            UpdateGUI(this.tempVolume , true , false , false);
        }
        /// <summary>
        /// Set true disables gradient opacity and false enables it, on the current volume property.
        /// </summary>
        public void SetGradient(bool Set)
        {
            if (Set)
            {    
                this.tempVolume.GetProperty().SetDisableGradientOpacity(1);
            }
            else
            {
                this.tempVolume.GetProperty().SetDisableGradientOpacity(0);
            }
            this.RenderWindow.Render();
        }
        /// <summary>
        /// Default gradient ramp used by NewRender: 0 at gradient 0 up to 1 at gradient 255.
        /// </summary>
        private void SetGradient()
        {
            this.volumeGradientOpacity = vtkPiecewiseFunction.New();
            this.volumeGradientOpacity.AddPoint(0, 0.00);
            this.volumeGradientOpacity.AddPoint(255, 1);
        }
        /// <summary>
        /// Replaces the settings object as a whole. Later stack builds and axis sizes read from the
        /// new one.
        /// </summary>
        public void UpdateRenderingInformation(RenderingInformation RenderingInfo)
        {
            this.renderingInformation = RenderingInfo;
        }

        private vtkImageReader2 GetReader(String Path, int ImageSkip)
        {
            vtkImageReader2 reader = null;

            // Only the first image file's extension chooses the reader type, in any case. If the
            // folder holds no image, this returns null, and the caller shows an error without
            // clearing isBusy.
            if (DirectoryTools.GetImageFiles(Path).Count() > 0)
            {
                FileInfo file = new FileInfo(DirectoryTools.GetImageFiles(Path)[0]);
                String ext = file.Extension.ToLower();
                if (ext == ".jpg" || ext == ".jpeg")
                {
                    reader = vtkJPEGReader.New();
                }
                else if (ext == ".tif" || ext == ".tiff")
                {
                    // With the spacing-specified flag set, the TIFF reader takes the spacing that
                    // the caller sets instead of the spacing stored in the file.
                    vtkTIFFReader tiff = vtkTIFFReader.New();
                    tiff.SetSpacingSpecifiedFlag(true);
                    reader = tiff;
                }
                else if (ext == ".png")
                {
                    reader = vtkPNGReader.New();
                }
                else if (ext == ".bmp")
                {
                    reader = vtkBMPReader.New();
                }

                if (reader != null)
                {
                    reader.SetFileNames(GetVtkStringArray(Path, ImageSkip));
                }
                
            }
            

            return reader;
        }

        /// <summary>
        /// Reads the source folder directly, with no temp copies, and builds the stack. The spacing
        /// is X, Y and Z as given, with no scale or skip factor.
        /// </summary>
        private void ProcessImagestoStackWithoutCopy(Boolean camera, bool clear)
        {
            this.Status = "Making Volume";
          
            int FileCount = DirectoryTools.GetImageFiles(this.renderingInformation.FilePath + "\\").Count();
            // All files are counted, not only those kept by ImageSkip, and this count sets the Z
            // extent of the measuring axes.
            this.CurrentImageCount = FileCount;
            if (this.renderingInformation.ImageSkip > FileCount)
            {
                // When ImageSkip is larger than the folder, it is cut to one less than the file
                // count. Example: 10 files with a skip of 12 gives 9.
                this.renderingInformation.ImageSkip = FileCount - 1;
            }

            this.Reader = this.GetReader(this.renderingInformation.FilePath + "\\" , this.renderingInformation.ImageSkip);

            if (this.Reader != null)
            {
                this.Reader.SetDataSpacing(this.renderingInformation.X, this.renderingInformation.Y, this.renderingInformation.Z);
                this.Reader.Update();
                this.imageData = this.Reader.GetOutput();
                int[] dim = this.imageData.GetDimensions();
                this.renderingInformation.ImageWidth = dim[0];
                this.renderingInformation.ImageHeight = dim[1];
                // The slices are treated as one component, and the data is set to unit spacing, so
                // bounds and the light offset are in voxel units.
                this.imageData.SetNumberOfScalarComponents(1);
                this.imageData.SetSpacing(1, 1, 1);
                this.imageData.Update();
                imageFlip.SetInput(this.imageData);
                // The first flip turns the stack over along X about the origin, and the second
                // filter below turns it over along Y.
                this.imageFlip.FlipAboutOriginOn();
                this.imageFlip.SetFilteredAxis(0);
                this.imageFlip.Update();

                this.imageProcessOutput.SetInput(this.imageFlip.GetOutput());
                this.imageProcessOutput.FlipAboutOriginOn();
                this.imageProcessOutput.SetFilteredAxis(1);
                this.imageProcessOutput.Update();

                // Each build starts with gradient opacity disabled. SetShade and
                // setGradientOpacity turn it back on afterwards.
                this.volumeProperty.SetDisableGradientOpacity(1);


                // Caps the GPU memory that the ray-cast mapper may use to the byte count in the
                // settings.
                this.volumeMapper.SetMaxMemoryInBytes(this.renderingInformation.MemoryAllocation);
                this.volumeMapper.SetInputConnection(this.imageProcessOutput.GetOutputPort());

                this.volumeProperty.IndependentComponentsOff();
                this.volumeMapper.SetBlendModeToComposite();
                
                // Update colour With Saved
                // Update Opacity With Saved
                this.volumeProperty.SetColor(this.volumeColour);
                this.volumeProperty.SetScalarOpacity(this.volumeScalarOpacity);
                this.volumeProperty.SetGradientOpacity(this.volumeGradientOpacity);

                this.tempVolume.SetProperty(this.volumeProperty);
                this.tempVolume.SetMapper(this.volumeMapper);

                this.CurrentBounds = this.imageProcessOutput.GetOutput().GetBounds();
                
                // Feeding the widget the flipped output lets PlaceWidget fit it around the volume
                // that is shown.
                this.planeWidget.SetInput(this.imageProcessOutput.GetOutput());
               

                GC.Collect();


                // clear is passed as true, so every prop, the measuring axes included, is removed
                // before the volume is added again.
                this.UpdateGUI(this.tempVolume, camera, true, false);
                this.isBusy = false;
            }
            else
            {
                // isBusy is left set on this path.
                MessageBox.Show("Error reading files to reader.","Error");
            }     
        }

        /// <summary>
        /// Builds the stack from the JPEGs that the worker wrote to the temp folder, so a JPEG
        /// reader is always used.
        /// </summary>
        private void ProcessImagestoStack(Boolean camera, bool clear)
        {
            this.Status = "Making Volume";
           

            this.Reader = vtkJPEGReader.New();

            int FileCount = DirectoryTools.GetImageFiles(this.renderingInformation.TempSaveFolder + "\\").Count();
            if (this.renderingInformation.ImageSkip > FileCount)
            {
                this.renderingInformation.ImageSkip = FileCount - 1 ;
            }

          

            this.Reader.SetFileNames(this.GetVtkStringArray(this.renderingInformation.TempSaveFolder + "\\" , this.renderingInformation.ImageSkip));

            Console.WriteLine("Scale Factor: " + this.ScaleFactor.ToString());
            // The pixel spacing is divided by ScaleFactor because the worker shrank each image by
            // it, and Z is multiplied by the skip. Example: X 1 with ScaleFactor 0.5 gives 2, and
            // Z 3 with ImageSkip 2 gives 6.
            this.Reader.SetDataSpacing(this.renderingInformation.X * (double)(1 /this.ScaleFactor), this.renderingInformation.Y * (double)(1 /this.ScaleFactor), this.renderingInformation.Z * this.renderingInformation.ImageSkip);
            this.Reader.Update();
            this.imageData = this.Reader.GetOutput();
            int[] dim = this.imageData.GetDimensions();
            this.renderingInformation.ImageWidth = dim[0];
            this.renderingInformation.ImageHeight = dim[1];

            Console.WriteLine("Width = " + this.renderingInformation.ImageWidth.ToString());
            Console.WriteLine("Height = " + this.renderingInformation.ImageHeight.ToString());

            this.imageData.SetNumberOfScalarComponents(1);
            this.imageData.SetSpacing(1, 1, 1);
            this.imageData.Update();
            imageFlip.SetInput(this.imageData);
            this.imageFlip.FlipAboutOriginOn();
            this.imageFlip.SetFilteredAxis(0);
            this.imageFlip.Update();

            this.imageProcessOutput.SetInput(this.imageFlip.GetOutput());
            this.imageProcessOutput.FlipAboutOriginOn();
            this.imageProcessOutput.SetFilteredAxis(1);
            this.imageProcessOutput.Update();

            this.volumeProperty.SetDisableGradientOpacity(1);


            this.volumeMapper.SetMaxMemoryInBytes(this.renderingInformation.MemoryAllocation);
            this.volumeMapper.SetInputConnection(this.imageProcessOutput.GetOutputPort());

            this.volumeProperty.IndependentComponentsOff();
            this.volumeMapper.SetBlendModeToComposite();

            // Update colour With Saved
            // Update Opacity With Saved
            this.volumeProperty.SetColor(this.volumeColour);
            this.volumeProperty.SetScalarOpacity(this.volumeScalarOpacity);
            this.volumeProperty.SetGradientOpacity(this.volumeGradientOpacity);

            this.tempVolume.SetProperty(this.volumeProperty);
            this.tempVolume.SetMapper(this.volumeMapper);

            this.CurrentBounds = this.imageProcessOutput.GetOutput().GetBounds();


            this.planeWidget.SetInput(this.imageProcessOutput.GetOutput());


            GC.Collect();


            this.UpdateGUI(this.tempVolume, camera, true, false);
            this.isBusy = false;
        }

        /// <summary>
        /// XYZ must hold at least three entries, and they switch the grid lines on each axis. The
        /// axes wrap CurrentBounds, so a volume must be built first.
        /// </summary>
        public void AddMeasuringTool(bool[] XYZ, double XAXIS_MAX = 1, double YAXIS_MAX = 1, double ZAXIS_MAX = -1)
        {         
            // The old actor is removed first, so at most one axes actor is ever in the renderer.
            this.RemoveMeasuringTool();

            this.vtkCubeAxesAct = new vtkCubeAxesActor();
          

            if (XYZ[0])
            {
                this.vtkCubeAxesAct.DrawXGridlinesOn();
            }
            if (XYZ[1])
            {
                this.vtkCubeAxesAct.DrawYGridlinesOn();
            }
            if (XYZ[2])
            {
                this.vtkCubeAxesAct.DrawZGridlinesOn();
            }

            if (!XYZ[0])
            {
                this.vtkCubeAxesAct.DrawXGridlinesOff();
            }
            if (!XYZ[1])
            {
                this.vtkCubeAxesAct.DrawYGridlinesOff();
            }
            if (!XYZ[2])
            {
                this.vtkCubeAxesAct.DrawZGridlinesOff();
            }


            // Axis labels show physical size. Example: X 0.5 microns with ScaleFactor 0.25 and an
            // ImageWidth of 500 gives 0.5 × 4 × 500 = 1000.
            this.vtkCubeAxesAct.SetXAxisRange(0, this.renderingInformation.X * (double)(1/this.ScaleFactor) * this.renderingInformation.ImageWidth);
            this.vtkCubeAxesAct.SetYAxisRange(0, this.renderingInformation.Y * (double)(1 / this.ScaleFactor) * this.renderingInformation.ImageHeight);
            // The Z range uses CurrentImageCount, the number of source slices on either path, so
            // it leaves out ImageSkip, as VolumeDIMENSIONS[2] below does.
            this.vtkCubeAxesAct.SetZAxisRange(0, this.renderingInformation.Z * this.CurrentImageCount);

            this.VolumeDIMENSIONS[0] = this.renderingInformation.X * (double)(1 / this.ScaleFactor) * this.renderingInformation.ImageWidth;
            this.VolumeDIMENSIONS[1] = this.renderingInformation.Y * (double)(1 / this.ScaleFactor) * this.renderingInformation.ImageHeight;
            this.VolumeDIMENSIONS[2] = this.renderingInformation.Z * this.CurrentImageCount;



            this.vtkCubeAxesAct.SetZUnits("Microns");
            this.vtkCubeAxesAct.SetXUnits("Microns");
            this.vtkCubeAxesAct.SetYUnits("Microns");


            // Linking the active camera lets the labels and grid follow the view.
            this.vtkCubeAxesAct.SetCamera(this.RenderWindow.GetRenderers().GetFirstRenderer().GetActiveCamera());
            this.vtkCubeAxesAct.SetBounds(this.CurrentBounds[0], this.CurrentBounds[1], this.CurrentBounds[2], this.CurrentBounds[3], this.CurrentBounds[4], this.CurrentBounds[5]);
       
            this.RenderWindow.GetRenderers().GetFirstRenderer().AddActor(this.vtkCubeAxesAct);

            // The new actor starts in default colours, so the stored colour is applied again here.
            this.SetAxesColour(this.AxesColour);

            this.RenderWindow.Render();         
        }

        /// <summary>
        /// Builds a black-to-colour ramp between ColourProfile.Minimum and Maximum. It is stored in
        /// volumeColour so that rebuilds keep it.
        /// </summary>
        public void SetColour(VolumeColourPresets colourPresets)
        {
            this.usingCustomColour = false;
            this.volumeColour  = SeldeTia.Properties.VolumeRendering.GetColor(colourPresets, this.ColourProfile);
            this.tempVolume.GetProperty().SetColor(this.volumeColour);
            this.RenderWindow.Render();

        }

        public void RemoveMeasuringTool()
        {
            // Any error on removal is discarded, so calling this with no axes present only
            // redraws.
            try
            {
                this.RenderWindow.GetRenderers().GetFirstRenderer().RemoveActor(this.vtkCubeAxesAct);
                this.RenderWindow.Render();
            }
            catch
            {

            }
        }

        public void SetAxesColour(BackgroundColour backgroundColour)
        {
            switch (backgroundColour)
            {
                case BackgroundColour.Black:
                    this.vtkCubeAxesAct.GetProperty().SetColor(0, 0, 0);
                    break;

                case BackgroundColour.White:
                    this.vtkCubeAxesAct.GetProperty().SetColor(1, 1, 1);
                    break;

                case BackgroundColour.Green:
                    this.vtkCubeAxesAct.GetProperty().SetColor(0, 1, 0);
                    break;

                case BackgroundColour.Red:
                    this.vtkCubeAxesAct.GetProperty().SetColor(1, 0, 0);
                    break;

                case BackgroundColour.Purple:
                    this.vtkCubeAxesAct.GetProperty().SetColor(0.6, 0.16, 0.56);
                    break;

                case BackgroundColour.Grey:
                    this.vtkCubeAxesAct.GetProperty().SetColor(0.8, 0.8, 0.8);
                    break;

            }
            // Storing the choice lets AddMeasuringTool re-apply it after creating a new actor.
            this.AxesColour = backgroundColour;
            this.RenderWindow.Render();
        }
    

        /// <summary>
        /// remove clears every prop. Otherwise clear can clear them, and then the shared volume is
        /// removed and volume is added, so it is never in the renderer twice.
        /// </summary>
        private void UpdateGUI(vtkVolume volume , bool camera  , bool clear , bool remove)
        {
            if (remove)
            {
                this.RenderWindow.GetRenderers().GetFirstRenderer().RemoveAllViewProps();
            }
            else
            {
                if (clear)
                {
                    try
                    {
                        this.RenderWindow.GetRenderers().GetFirstRenderer().RemoveAllViewProps();
                    }
                    catch { }
                }
                this.RenderWindow.GetRenderers().GetFirstRenderer().RemoveVolume(this.tempVolume);
                this.RenderWindow.GetRenderers().GetFirstRenderer().AddVolume(volume);

                this.Status = "Render Complete!";
            }
        
           
            
            if (camera)
            {
                double[] center = volume.GetCenter();

                // The camera is set 2000 units along +Y from the volume centre, looking at it with
                // -Z up, then turned 30 degrees in azimuth and elevation.
                this.RenderWindow.GetRenderers().GetFirstRenderer().GetActiveCamera().SetPosition(center[0], center[1] + 2000, center[2]);
                this.RenderWindow.GetRenderers().GetFirstRenderer().GetActiveCamera().SetFocalPoint(center[0], center[1], center[2]);
                this.RenderWindow.GetRenderers().GetFirstRenderer().GetActiveCamera().SetViewUp(0, 0, -1);
                this.RenderWindow.GetRenderers().GetFirstRenderer().GetActiveCamera().Azimuth(30);
                this.RenderWindow.GetRenderers().GetFirstRenderer().GetActiveCamera().Elevation(30);
                // The distance from the near to the far clipping plane is set to 10,000,000 so
                // that large volumes are not cut off.
                this.RenderWindow.GetRenderers().GetFirstRenderer().GetActiveCamera().SetThickness(10000000);              
            }

            this.RenderWindow.Render();
            GC.Collect();
        }
    
        private void ProcessImagesfromRaw()
        {
            if (this.renderingInformation.UseTempFolder)
            {
                // While a batch is still running the call does nothing, so isBusy stays set and
                // the files wait for the next update.
                if (!this.imgprocessorWorker.IsBusy)
                {
                    this.ContinueProcess = false;
                    List<String> Filenames = DirectoryTools.GetImageFiles(this.renderingInformation.FilePath);
                    // The list that CompareLists returns for the folder against FileList forms the
                    // batch, and an empty folder or an empty list ends the call.
                    List<String> Difference = DirectoryTools.CompareLists(Filenames, this.FileList);

                    if (Difference.Count() != 0 && Filenames.Count() != 0)
                    {
                        this.ContinueProcess = true;
                        ImgProcessorInputs inputs = new ImgProcessorInputs();
                        inputs.ImgDifference = Difference;
                        this.ImgBatch = Difference;
                        inputs.UseClahe = true;
                        inputs.AutoProcess = this.renderingInformation.AutoProcessImages;
                        inputs.ScaleFactor = this.ScaleFactor;

                        MiteRex.Properties.ImageSavingInformation imageSavingInformation = new MiteRex.Properties.ImageSavingInformation();
                        imageSavingInformation.ImgType = MiteRex.Properties.ImgType.jpg;            
                        imageSavingInformation.FolderPath = this.renderingInformation.TempSaveFolder;
                        imageSavingInformation.ImagePrefix = "Temp";
                        imageSavingInformation.ContatinerFolderName = this.renderingInformation.TempSaveFolder;

                        inputs.currentImageNumber = this.CurrentImageCount;

                        inputs.imageSaveInfo = imageSavingInformation;

                        // CurrentImageCount and FileList are updated straight after the
                        // asynchronous start. If processing fails, RunWorkerCompleted takes the
                        // batch back out of both.
                        // The worker numbers its output from the count captured in inputs, so the
                        // temp file names continue in sequence across batches.
                        this.imgprocessorWorker.RunWorkerAsync(inputs);                         
                        this.CurrentImageCount +=  Difference.Count();

                        foreach (String s in Difference)
                        {
                            FileList.Add(s);
                        }                  
                    }
                    else
                    {
                        this.isBusy = false;
                        this.Status = "Waiting for more images";
                    }
                }                   
            }
            else
            {
                ProcessImagestoStackWithoutCopy(true, true);
            }           
        }

        /// <summary>
        /// A linear ramp from transparent at Mininimum to opaque at Maximum. With 50 and 200, a
        /// scalar of 125 gets 0.5.
        /// </summary>
        public vtkPiecewiseFunction GetOpacityFromMaxMin(double Mininimum , double Maximum)
        {
            vtkPiecewiseFunction opacityFunction = new vtkPiecewiseFunction();

            opacityFunction.AddPoint(Mininimum, 0);
            opacityFunction.AddPoint(Maximum, 1);
            return opacityFunction;
        }

        /// <summary>
        /// The function is kept in volumeScalarOpacity, so the next stack build applies it again.
        /// </summary>
        public void SetModelOpacityFunction(vtkPiecewiseFunction OpacityFunction)
        {
            this.volumeScalarOpacity = OpacityFunction;
            this.tempVolume.GetProperty().SetScalarOpacity(OpacityFunction);
            this.RenderWindow.Render();
        }
        /// <summary>
        /// The four lists run in parallel, and Amp sets the count. A colour list shorter than Amp
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public void SetColourFromDoubleLists(List<Double> Red, List<Double> Green , List<Double> Blue , List<Double> Amp)
        {
            this.usingCustomColour = true;
            vtkColorTransferFunction color = SeldeTia.Properties.VolumeRendering.GetColourFromData(Red, Green, Blue, Amp);
            this.volumeCustomColour = color;
            this.volumeColour = color;

            this.tempVolume.GetProperty().SetColor(color);
            this.RenderWindow.Render();
        }


        /// <summary>
        /// Files are sorted by Array.Sort's default string order, and every skip-th one is kept. A
        /// skip of 3 over 7 files keeps the 3rd and 6th, and a skip of 0 keeps none.
        /// </summary>
        private vtkStringArray GetVtkStringArray(String path , double skip)
        {
            vtkStringArray StringArray = vtkStringArray.New();
            String[] Files = DirectoryTools.GetImageFiles(path).ToArray();

            Array.Sort(Files);
            int counter = 0;

            foreach (String name in Files)
            {               
                counter += 1;
                if (counter == skip)
                {
                    StringArray.InsertNextValue(name);
                    counter = 0;
                }
                
            }

            return StringArray;
        }

        public void SetBackgroundColour(BackgroundColour backgroundColour)
        {
            switch (backgroundColour)
            {
                case BackgroundColour.Black:
                    this.RenderWindow.GetRenderers().GetFirstRenderer().SetBackground(0, 0, 0);
                    break;

                case BackgroundColour.White:
                    this.RenderWindow.GetRenderers().GetFirstRenderer().SetBackground(1, 1, 1);
                    break;

                case BackgroundColour.Green:
                    this.RenderWindow.GetRenderers().GetFirstRenderer().SetBackground(0, 1, 0);
                    break;

                case BackgroundColour.Red:
                    this.RenderWindow.GetRenderers().GetFirstRenderer().SetBackground(1, 0, 0);
                    break;

                case BackgroundColour.Purple:
                    this.RenderWindow.GetRenderers().GetFirstRenderer().SetBackground(0.6, 0.16, 0.56);
                    break;

                case BackgroundColour.Grey:
                    this.RenderWindow.GetRenderers().GetFirstRenderer().SetBackground(0.8, 0.8, 0.8);
                    break;

            }
            this.RenderWindow.Render();

        }


        /// <summary>
        /// Returns -1 when isAuto is true, otherwise ZDistance.
        /// </summary>
        public decimal GetZAxisDistance(bool isAuto , decimal ZDistance = 1)
        {
            decimal output = -1;
            if (isAuto)
            {            
                output =  -1;
            }
            else
            {
                output = ZDistance;
            }
            
            return output;
        }

       
    }
}
