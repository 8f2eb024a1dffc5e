// Stands in for Kitware VTK's volume classes: transfer functions, volume property, GPU ray-cast
// mapper, clipping plane and the volume prop (plain stand-in: keeps what it is given and hands it
// back, no rendering).
using System.Collections.Generic;

namespace Kitware.VTK
{
    #region Transfer functions
    /// <summary>
    /// (x, value) points kept in x order; a point at an existing x replaces it.
    /// </summary>
    public class vtkPiecewiseFunction : vtkObject
    {
        private SortedDictionary<double, double> Points = new SortedDictionary<double, double>();

        public static vtkPiecewiseFunction New()
        {
            return new vtkPiecewiseFunction();
        }

        public int AddPoint(double x, double y)
        {
            Points[x] = y;
            return new List<double>(Points.Keys).IndexOf(x);
        }
    }

    /// <summary>
    /// (x, r, g, b) points kept in x order; a point at an existing x replaces it.
    /// </summary>
    public class vtkColorTransferFunction : vtkObject
    {
        private SortedDictionary<double, double[]> Points = new SortedDictionary<double, double[]>();

        public static vtkColorTransferFunction New()
        {
            return new vtkColorTransferFunction();
        }

        public int AddRGBPoint(double x, double r, double g, double b)
        {
            Points[x] = new double[] { r, g, b };
            return new List<double>(Points.Keys).IndexOf(x);
        }
    }
    #endregion

    #region Volume property and mapper
    public class vtkVolumeProperty : vtkObject
    {
        private double Specular = 0;
        private double SpecularPower = 10;
        private double Diffuse = 0.7;
        private int Shade = 0;
        private int DisableGradientOpacity = 0;
        private int IndependentComponents = 1;
        private vtkColorTransferFunction Color;
        private vtkPiecewiseFunction ScalarOpacity;
        private vtkPiecewiseFunction GradientOpacity;

        public static vtkVolumeProperty New()
        {
            return new vtkVolumeProperty();
        }

        public void SetSpecular(double value) { Specular = value; }
        public void SetSpecularPower(double value) { SpecularPower = value; }
        public void SetDiffuse(double value) { Diffuse = value; }
        public void ShadeOn() { Shade = 1; }
        public void ShadeOff() { Shade = 0; }
        public void SetDisableGradientOpacity(int value) { DisableGradientOpacity = value; }
        public void DisableGradientOpacityOn() { DisableGradientOpacity = 1; }
        public void IndependentComponentsOff() { IndependentComponents = 0; }
        public void SetColor(vtkColorTransferFunction function) { Color = function; }
        public void SetScalarOpacity(vtkPiecewiseFunction function) { ScalarOpacity = function; }
        public void SetGradientOpacity(vtkPiecewiseFunction function) { GradientOpacity = function; }
    }

    public class vtkPlane : vtkObject
    {
        private double[] Origin = new double[3];
        private double[] Normal = new double[] { 0, 0, 1 };

        public static vtkPlane New()
        {
            return new vtkPlane();
        }

        public void SetOrigin(double x, double y, double z) { Origin = new double[] { x, y, z }; }
        public double[] GetOrigin() { return (double[])Origin.Clone(); }
        public void SetNormal(double x, double y, double z) { Normal = new double[] { x, y, z }; }
        public double[] GetNormal() { return (double[])Normal.Clone(); }
    }

    public class vtkAbstractVolumeMapper : vtkObject
    {
        private List<vtkPlane> ClippingPlanes = new List<vtkPlane>();
        protected vtkAlgorithmOutput InputConnection;

        public void AddClippingPlane(vtkPlane plane)
        {
            ClippingPlanes.Add(plane);
        }

        public void RemoveAllClippingPlanes()
        {
            ClippingPlanes.Clear();
        }

        public void SetInputConnection(vtkAlgorithmOutput input)
        {
            InputConnection = input;
        }

        /// <summary>
        /// The output of the algorithm connected to the input, or null.
        /// </summary>
        public vtkImageData GetInput()
        {
            return InputConnection == null ? null : InputConnection.GetProducer().GetOutput();
        }
    }

    public class vtkOpenGLGPUVolumeRayCastMapper : vtkAbstractVolumeMapper
    {
        private long MaxMemoryInBytes = 0;
        private int BlendMode = 0;

        public static vtkOpenGLGPUVolumeRayCastMapper New()
        {
            return new vtkOpenGLGPUVolumeRayCastMapper();
        }

        public void SetMaxMemoryInBytes(long bytes) { MaxMemoryInBytes = bytes; }
        public void SetBlendModeToComposite() { BlendMode = 0; }
    }
    #endregion

    #region Props
    public class vtkProp : vtkObject
    {
    }

    public class vtkVolume : vtkProp
    {
        private vtkVolumeProperty Property;
        private vtkAbstractVolumeMapper Mapper;
        private double[] Position = new double[3];

        public static vtkVolume New()
        {
            return new vtkVolume();
        }

        /// <summary>
        /// Creates a default property when none was set.
        /// </summary>
        public vtkVolumeProperty GetProperty()
        {
            if (Property == null)
            {
                Property = vtkVolumeProperty.New();
            }
            return Property;
        }

        public void SetProperty(vtkVolumeProperty property) { Property = property; }
        public vtkAbstractVolumeMapper GetMapper() { return Mapper; }
        public void SetMapper(vtkAbstractVolumeMapper mapper) { Mapper = mapper; }
        public double[] GetPosition() { return (double[])Position.Clone(); }

        /// <summary>
        /// Centre of the mapper input's bounds offset by the position; the position when there is
        /// no input.
        /// </summary>
        public double[] GetCenter()
        {
            // Here only the position moves the centre of the input's bounds; in VTK the volume's
            // bounds, and so its centre, also follow its orientation and scale.
            double[] center = GetPosition();
            vtkImageData input = Mapper == null ? null : Mapper.GetInput();
            if (input != null)
            {
                double[] bounds = input.GetBounds();
                if (bounds[0] <= bounds[1])
                {
                    for (int i = 0; i < 3; i++)
                    {
                        center[i] += (bounds[2 * i] + bounds[2 * i + 1]) / 2;
                    }
                }
            }
            return center;
        }
    }
    #endregion
}
