// Stands in for Kitware VTK's image readers (JPEG, TIFF, PNG, BMP): they take the file names they
// are given and report the width and height of the first file (read from its header) and the
// number of files as the dimensions; pixel data is not kept.
using System;
using System.IO;

namespace Kitware.VTK
{
    public class vtkImageReader2 : vtkAlgorithm
    {
        private vtkStringArray FileNames = new vtkStringArray();
        private double[] DataSpacing = new double[] { 1, 1, 1 };

        public void SetFileNames(vtkStringArray names)
        {
            FileNames = names;
        }

        public void SetDataSpacing(double x, double y, double z)
        {
            DataSpacing = new double[] { x, y, z };
        }

        public double[] GetDataSpacing()
        {
            return (double[])DataSpacing.Clone();
        }

        /// <summary>
        /// Dimensions (width, height, number of files), taken from the first file; all zero
        /// when no names were given.
        /// </summary>
        public override void Update()
        {
            int count = FileNames.GetNumberOfValues();
            if (count == 0)
            {
                Output.SetDimensions(0, 0, 0);
            }
            else
            {
                int[] size = ReadSize(FileNames.GetValue(0));
                Output.SetDimensions(size[0], size[1], count);
            }
            Output.SetSpacing(DataSpacing[0], DataSpacing[1], DataSpacing[2]);
            Output.SetOrigin(0, 0, 0);
        }

        /// <summary>
        /// Width and height from a JPEG, PNG, BMP or TIFF header. The file is opened through a
        /// FileStream so Mono's path mapping applies to the name.
        /// </summary>
        private static int[] ReadSize(string name)
        {
            byte[] b = new byte[262144];
            int n;
            using (FileStream stream = new FileStream(name, FileMode.Open, FileAccess.Read))
            {
                n = stream.Read(b, 0, b.Length);
            }
            if (n > 24 && b[0] == 0x89 && b[1] == 'P' && b[2] == 'N' && b[3] == 'G')
            {
                return new[] { Int(b, 16, 4, false), Int(b, 20, 4, false) };
            }
            if (n > 26 && b[0] == 'B' && b[1] == 'M')
            {
                return new[] { Int(b, 18, 4, true), Math.Abs(Int(b, 22, 4, true)) };
            }
            if (n > 8 && ((b[0] == 'I' && b[1] == 'I') || (b[0] == 'M' && b[1] == 'M')))
            {
                bool le = b[0] == 'I';
                int ifd = Int(b, 4, 4, le);
                int[] size = new int[2];
                for (int i = 0, entries = Int(b, ifd, 2, le); i < entries; i++)
                {
                    int e = ifd + 2 + 12 * i;
                    int tag = Int(b, e, 2, le);
                    int value = Int(b, e + 4 + 4, Int(b, e + 2, 2, le) == 3 ? 2 : 4, le);
                    if (tag == 256 || tag == 257)
                    {
                        size[tag - 256] = value;
                    }
                }
                return size;
            }
            if (n > 4 && b[0] == 0xFF && b[1] == 0xD8)
            {
                // Walk the segments to the first start-of-frame marker (C0-CF but C4, C8, CC).
                for (int i = 2; i + 9 < n;)
                {
                    if (b[i] != 0xFF)
                    {
                        break;
                    }
                    byte marker = b[i + 1];
                    if (marker == 0xFF)
                    {
                        i++;
                        continue;
                    }
                    if (marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC)
                    {
                        return new[] { Int(b, i + 7, 2, false), Int(b, i + 5, 2, false) };
                    }
                    i += 2 + Int(b, i + 2, 2, false);
                }
            }
            throw new InvalidDataException("Cannot read the image size of " + name);
        }

        private static int Int(byte[] b, int offset, int length, bool littleEndian)
        {
            int value = 0;
            for (int i = 0; i < length; i++)
            {
                value |= b[offset + i] << (8 * (littleEndian ? i : length - 1 - i));
            }
            return value;
        }
    }

    public class vtkJPEGReader : vtkImageReader2
    {
        public static vtkJPEGReader New()
        {
            return new vtkJPEGReader();
        }
    }

    public class vtkPNGReader : vtkImageReader2
    {
        public static vtkPNGReader New()
        {
            return new vtkPNGReader();
        }
    }

    public class vtkBMPReader : vtkImageReader2
    {
        public static vtkBMPReader New()
        {
            return new vtkBMPReader();
        }
    }

    public class vtkTIFFReader : vtkImageReader2
    {
        private bool SpacingSpecifiedFlag = false;

        public static vtkTIFFReader New()
        {
            return new vtkTIFFReader();
        }

        public void SetSpacingSpecifiedFlag(bool flag)
        {
            SpacingSpecifiedFlag = flag;
        }
    }
}
