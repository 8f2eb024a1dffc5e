// Stands in for Kitware VTK's object base, image data, string array and image flip filter (plain
// stand-in: keeps what it is given and hands it back, no rendering).
using System.Collections.Generic;

namespace Kitware.VTK
{
    public class vtkObjectEventArgs : System.EventArgs
    {
    }

    public class vtkObject
    {
        public delegate void vtkObjectEventHandler(vtkObject sender, vtkObjectEventArgs e);

        private static bool GlobalWarningDisplay = true;

        /// <summary>
        /// Only the static flag is set. This stub prints no warnings, so turning them off changes
        /// nothing here, whereas in VTK it silences warning output.
        /// </summary>
        public static void GlobalWarningDisplayOff()
        {
            GlobalWarningDisplay = false;
        }
    }

    public class vtkDataObject : vtkObject
    {
        /// <summary>
        /// An empty body here, whereas VTK's Update runs the pipeline that produces the data.
        /// </summary>
        public virtual void Update()
        {
        }
    }

    public class vtkDataSet : vtkDataObject
    {
    }

    /// <summary>
    /// A regular grid: dimensions, spacing, origin and the number of scalar components.
    /// </summary>
    public class vtkImageData : vtkDataSet
    {
        private int[] Dimensions = new int[3];
        private double[] Spacing = new double[] { 1, 1, 1 };
        private double[] Origin = new double[3];
        private int NumberOfScalarComponents = 1;

        public static vtkImageData New()
        {
            return new vtkImageData();
        }

        public int[] GetDimensions()
        {
            return (int[])Dimensions.Clone();
        }

        public void SetDimensions(int x, int y, int z)
        {
            Dimensions = new int[] { x, y, z };
        }

        public double[] GetSpacing()
        {
            return (double[])Spacing.Clone();
        }

        public void SetSpacing(double x, double y, double z)
        {
            Spacing = new double[] { x, y, z };
        }

        public double[] GetOrigin()
        {
            return (double[])Origin.Clone();
        }

        public void SetOrigin(double x, double y, double z)
        {
            Origin = new double[] { x, y, z };
        }

        public int GetNumberOfScalarComponents()
        {
            return NumberOfScalarComponents;
        }

        public void SetNumberOfScalarComponents(int n)
        {
            NumberOfScalarComponents = n;
        }

        /// <summary>
        /// (xmin, xmax, ymin, ymax, zmin, zmax) of the point positions; (1, -1, ...) when empty.
        /// </summary>
        public double[] GetBounds()
        {
            double[] bounds = new double[] { 1, -1, 1, -1, 1, -1 };
            if (Dimensions[0] > 0 && Dimensions[1] > 0 && Dimensions[2] > 0)
            {
                for (int i = 0; i < 3; i++)
                {
                    double a = Origin[i];
                    double b = Origin[i] + (Dimensions[i] - 1) * Spacing[i];
                    bounds[2 * i] = System.Math.Min(a, b);
                    bounds[2 * i + 1] = System.Math.Max(a, b);
                }
            }
            return bounds;
        }

        internal void CopyStructure(vtkImageData Source)
        {
            Dimensions = Source.GetDimensions();
            Spacing = Source.GetSpacing();
            Origin = Source.GetOrigin();
            NumberOfScalarComponents = Source.GetNumberOfScalarComponents();
        }
    }

    public class vtkStringArray : vtkObject
    {
        private List<string> Values = new List<string>();

        public static vtkStringArray New()
        {
            return new vtkStringArray();
        }

        public int InsertNextValue(string value)
        {
            Values.Add(value);
            return Values.Count - 1;
        }

        public int GetNumberOfValues()
        {
            return Values.Count;
        }

        public string GetValue(int index)
        {
            return Values[index];
        }
    }

    public class vtkAlgorithmOutput : vtkObject
    {
        internal vtkAlgorithm Producer;

        public vtkAlgorithm GetProducer()
        {
            return Producer;
        }
    }

    public class vtkAlgorithm : vtkObject
    {
        protected vtkImageData Output = new vtkImageData();

        /// <summary>
        /// An empty body in this base. Only the subclasses that override it, such as the flip
        /// filter and the readers, set up their output.
        /// </summary>
        public virtual void Update()
        {
        }

        public vtkImageData GetOutput()
        {
            return Output;
        }

        public vtkAlgorithmOutput GetOutputPort()
        {
            return new vtkAlgorithmOutput { Producer = this };
        }
    }

    /// <summary>
    /// Copies its input image on Update. With FlipAboutOrigin the filtered axis is mirrored about
    /// zero, so an x extent of 0..w-1 becomes -(w-1)..0.
    /// </summary>
    public class vtkImageFlip : vtkAlgorithm
    {
        private vtkDataObject Input;
        private bool FlipAboutOrigin = false;
        private int FilteredAxis = 0;

        public static vtkImageFlip New()
        {
            return new vtkImageFlip();
        }

        public void SetInput(vtkDataObject input)
        {
            Input = input;
        }

        public void FlipAboutOriginOn()
        {
            FlipAboutOrigin = true;
        }

        public void SetFilteredAxis(int axis)
        {
            FilteredAxis = axis;
        }

        public override void Update()
        {
            vtkImageData input = Input as vtkImageData;
            if (input == null)
            {
                return;
            }
            // Only dimensions, spacing, origin and component count are copied. No scalar values
            // are carried over or mirrored, unlike VTK's flip filter, which reorders the pixels.
            Output.CopyStructure(input);
            if (FlipAboutOrigin)
            {
                double[] origin = input.GetOrigin();
                int[] dim = input.GetDimensions();
                origin[FilteredAxis] = -(origin[FilteredAxis] + (dim[FilteredAxis] - 1) * input.GetSpacing()[FilteredAxis]);
                Output.SetOrigin(origin[0], origin[1], origin[2]);
            }
        }
    }
}
