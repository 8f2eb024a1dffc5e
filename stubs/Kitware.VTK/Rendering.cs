// Stands in for Kitware VTK's render window, renderer, camera, light, actor property, cube axes
// actor and implicit plane widget (plain stand-in: keeps what it is given and hands it back, draws
// nothing).
using System.Collections.Generic;

namespace Kitware.VTK
{
    #region Window and renderer
    public class vtkRenderWindowInteractor : vtkObject
    {
    }

    /// <summary>
    /// Holds its renderers and an interactor. Render draws nothing; it only counts the calls.
    /// </summary>
    public class vtkRenderWindow : vtkObject
    {
        private vtkRendererCollection Renderers = new vtkRendererCollection();
        /// <summary>
        /// Made with the window here, so GetInteractor never gives null; a new VTK render window
        /// has no interactor until one is set.
        /// </summary>
        private vtkRenderWindowInteractor Interactor = new vtkRenderWindowInteractor();

        public static vtkRenderWindow New()
        {
            return new vtkRenderWindow();
        }

        public void AddRenderer(vtkRenderer renderer) { Renderers.Items.Add(renderer); }
        public vtkRendererCollection GetRenderers() { return Renderers; }
        public vtkRenderWindowInteractor GetInteractor() { return Interactor; }
        /// <summary>
        /// Does nothing in this stub, unlike VTK, where Render draws every renderer of the window.
        /// </summary>
        public void Render() { }
    }

    public class vtkRendererCollection : vtkObject
    {
        internal List<vtkRenderer> Items = new List<vtkRenderer>();

        public vtkRenderer GetFirstRenderer()
        {
            return Items.Count > 0 ? Items[0] : null;
        }
    }

    public class vtkPropCollection : vtkObject
    {
        internal List<vtkProp> Items = new List<vtkProp>();

        public int GetNumberOfItems() { return Items.Count; }
        public vtkObject GetItemAsObject(int i) { return Items[i]; }
    }

    /// <summary>
    /// Keeps the props (volumes and actors share one list, as in VTK), the lights, the camera and
    /// the background colour.
    /// </summary>
    public class vtkRenderer : vtkObject
    {
        private vtkPropCollection ViewProps = new vtkPropCollection();
        private List<vtkLight> Lights = new List<vtkLight>();
        private vtkCamera ActiveCamera;
        private double[] Background = new double[3];

        public static vtkRenderer New()
        {
            return new vtkRenderer();
        }

        public void AddActor(vtkProp p) { AddViewProp(p); }
        public void RemoveActor(vtkProp p) { ViewProps.Items.Remove(p); }
        public void AddVolume(vtkProp p) { AddViewProp(p); }
        public void RemoveVolume(vtkProp p) { ViewProps.Items.Remove(p); }
        public void RemoveAllViewProps() { ViewProps.Items.Clear(); }
        public vtkPropCollection GetViewProps() { return ViewProps; }
        public void AddLight(vtkLight light) { Lights.Add(light); }
        public void RemoveLight(vtkLight light) { Lights.Remove(light); }
        public void SetBackground(double r, double g, double b) { Background = new double[] { r, g, b }; }
        public double[] GetBackground() { return (double[])Background.Clone(); }

        public vtkCamera GetActiveCamera()
        {
            if (ActiveCamera == null)
            {
                ActiveCamera = vtkCamera.New();
            }
            return ActiveCamera;
        }

        private void AddViewProp(vtkProp p)
        {
            if (p != null && !ViewProps.Items.Contains(p))
            {
                ViewProps.Items.Add(p);
            }
        }
    }

    /// <summary>
    /// Keeps position, focal point, view-up, thickness and the azimuth and elevation turns asked
    /// for; it does not move the camera.
    /// </summary>
    public class vtkCamera : vtkObject
    {
        private double[] Position = new double[] { 0, 0, 1 };
        private double[] FocalPoint = new double[3];
        private double[] ViewUp = new double[] { 0, 1, 0 };
        private double Thickness = 1000;
        private double AzimuthTurn = 0;
        private double ElevationTurn = 0;

        public static vtkCamera New()
        {
            return new vtkCamera();
        }

        public void SetPosition(double x, double y, double z) { Position = new double[] { x, y, z }; }
        public double[] GetPosition() { return (double[])Position.Clone(); }
        public void SetFocalPoint(double x, double y, double z) { FocalPoint = new double[] { x, y, z }; }
        public double[] GetFocalPoint() { return (double[])FocalPoint.Clone(); }
        public void SetViewUp(double x, double y, double z) { ViewUp = new double[] { x, y, z }; }
        public double[] GetViewUp() { return (double[])ViewUp.Clone(); }
        /// <summary>
        /// Only kept here; in VTK, setting the thickness also moves the far clipping plane to the
        /// near plane plus the thickness.
        /// </summary>
        public void SetThickness(double value) { Thickness = value; }
        /// <summary>
        /// Azimuth and Elevation only add up the angles here; in VTK they move the camera position
        /// around the focal point.
        /// </summary>
        public void Azimuth(double angle) { AzimuthTurn += angle; }
        public void Elevation(double angle) { ElevationTurn += angle; }
    }

    public class vtkLight : vtkObject
    {
        private double[] FocalPoint = new double[3];
        private double[] Position = new double[] { 0, 0, 1 };
        /// <summary>
        /// Starts false here, though a new VTK light is already a scene light.
        /// </summary>
        private bool SceneLight = false;
        private double Intensity = 1;
        /// <summary>
        /// A new light starts switched off here; in VTK a new light is switched on.
        /// </summary>
        private bool Switch = false;

        public static vtkLight New()
        {
            return new vtkLight();
        }

        public void SetFocalPoint(double x, double y, double z) { FocalPoint = new double[] { x, y, z }; }
        public double[] GetFocalPoint() { return (double[])FocalPoint.Clone(); }
        public void SetPosition(double x, double y, double z) { Position = new double[] { x, y, z }; }
        public double[] GetPosition() { return (double[])Position.Clone(); }
        public void SetLightTypeToSceneLight() { SceneLight = true; }
        public void SetIntensity(double value) { Intensity = value; }
        public void SwitchOn() { Switch = true; }
    }
    #endregion

    #region Actors
    public class vtkProperty : vtkObject
    {
        private double[] Color = new double[] { 1, 1, 1 };

        public void SetColor(double r, double g, double b) { Color = new double[] { r, g, b }; }
        public double[] GetColor() { return (double[])Color.Clone(); }
    }

    /// <summary>
    /// Keeps the gridline switches, axis ranges, units, camera, bounds and colour it is given.
    /// </summary>
    public class vtkCubeAxesActor : vtkProp
    {
        private bool[] Gridlines = new bool[3];
        private double[] XAxisRange = new double[] { 0, 1 };
        private double[] YAxisRange = new double[] { 0, 1 };
        private double[] ZAxisRange = new double[] { 0, 1 };
        private string[] Units = new string[3];
        private vtkCamera Camera;
        private double[] Bounds = new double[6];
        private vtkProperty Property = new vtkProperty();

        public static vtkCubeAxesActor New()
        {
            return new vtkCubeAxesActor();
        }

        public void DrawXGridlinesOn() { Gridlines[0] = true; }
        public void DrawYGridlinesOn() { Gridlines[1] = true; }
        public void DrawZGridlinesOn() { Gridlines[2] = true; }
        public void DrawXGridlinesOff() { Gridlines[0] = false; }
        public void DrawYGridlinesOff() { Gridlines[1] = false; }
        public void DrawZGridlinesOff() { Gridlines[2] = false; }
        public void SetXAxisRange(double min, double max) { XAxisRange = new double[] { min, max }; }
        public double[] GetXAxisRange() { return (double[])XAxisRange.Clone(); }
        public void SetYAxisRange(double min, double max) { YAxisRange = new double[] { min, max }; }
        public double[] GetYAxisRange() { return (double[])YAxisRange.Clone(); }
        public void SetZAxisRange(double min, double max) { ZAxisRange = new double[] { min, max }; }
        public double[] GetZAxisRange() { return (double[])ZAxisRange.Clone(); }
        public void SetXUnits(string units) { Units[0] = units; }
        public void SetYUnits(string units) { Units[1] = units; }
        public void SetZUnits(string units) { Units[2] = units; }
        public void SetCamera(vtkCamera camera) { Camera = camera; }
        public void SetBounds(double x0, double x1, double y0, double y1, double z0, double z1) { Bounds = new double[] { x0, x1, y0, y1, z0, z1 }; }
        public double[] GetBounds() { return (double[])Bounds.Clone(); }
        public vtkProperty GetProperty() { return Property; }
    }
    #endregion

    #region Widgets
    /// <summary>
    /// Keeps its interactor, input, place factor, plane origin and normal and whether it is on.
    /// PlaceWidget puts the plane origin at the centre of the input's bounds. No interaction
    /// happens, so EndInteractionEvt is never raised here.
    /// </summary>
    public class vtkImplicitPlaneWidget : vtkObject
    {
        public event vtkObjectEventHandler EndInteractionEvt;

        private vtkRenderWindowInteractor Interactor;
        private vtkDataSet Input;
        private double PlaceFactor = 0.5;
        private double[] Origin = new double[3];
        private double[] Normal = new double[] { 1, 0, 0 };
        private bool Enabled = false;

        public static vtkImplicitPlaneWidget New()
        {
            return new vtkImplicitPlaneWidget();
        }

        public void SetInteractor(vtkRenderWindowInteractor interactor) { Interactor = interactor; }
        public void SetPlaceFactor(double factor) { PlaceFactor = factor; }
        public void SetInput(vtkDataSet input) { Input = input; }
        public void On() { Enabled = true; }
        public void Off() { Enabled = false; }
        public double[] GetOrigin() { return (double[])Origin.Clone(); }
        public double[] GetNormal() { return (double[])Normal.Clone(); }

        public void PlaceWidget()
        {
            // Only image data moves the origin here, and the place factor is not used; VTK places
            // the widget on the bounds of any data set input, enlarged by the place factor.
            vtkImageData image = Input as vtkImageData;
            if (image != null)
            {
                double[] bounds = image.GetBounds();
                Origin = new double[] { (bounds[0] + bounds[1]) / 2, (bounds[2] + bounds[3]) / 2, (bounds[4] + bounds[5]) / 2 };
            }
        }
    }
    #endregion
}
