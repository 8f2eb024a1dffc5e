/*
 * Collects volume-rendering settings and hands them back through public fields after the window
 * closes. Apply copies the skip, step-size and resize controls into renderingInformation, records
 * ApplyClicked, Scale, AutoProcess and ApplyResize, then closes. Cancel closes with ApplyClicked
 * still false, which lets the caller tell the two apart.
 */
using System;
using System.Windows;
using Syncfusion.Windows.Shared;
using static SeldeTia.Properties.VolumeRendering;

namespace CalleNo
{
    public partial class _3DOpenWindow : ChromelessWindow
    {
        public _3DOpenWindow()
        {
            InitializeComponent();
        }
        public SeldeTia.Properties.VolumeRendering.RenderingInformation renderingInformation = new SeldeTia.Properties.VolumeRendering.RenderingInformation();
        public Boolean ApplyClicked = false;
        public decimal[] Axis = new decimal[3];
        public decimal Scale = new decimal();
        public Boolean AutoZ = false;
        public Boolean AutoProcess = false;
        public Boolean ApplyResize = false;

        private void btnApplyImageResize_Click(object sender, RoutedEventArgs e)
        {
            // The percent box is editable only while resizing is on; turning resizing off puts the
            // box back to 100, which Apply turns into a scale of 1.0.
            updnImageResize.IsEnabled = (bool)btnApplyImageResize.IsChecked;

            if (!(bool)btnApplyImageResize.IsChecked)
            {
                updnImageResize.Value = 100;
            }
        }

        private void btnApplySettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                renderingInformation.ImageSkip = (int)updnZSkip.Value;
                renderingInformation.imgType = MiteRex.Properties.ImgType.Bitmap;


                renderingInformation.Z = (double)updnStepSizeDim.Value;
                renderingInformation.X = renderingInformation.Y = (double)updnStepSizeXYDim.Value;

                // The box holds a percent, so 50 becomes 0.5. This is read before the reset below,
                // and ApplyResize tells the caller whether it applies.
                renderingInformation.scale = (double)updnImageResize.Value / 100.0;

                renderingInformation.TempSaveFolder = @"C:\Temp";



                ApplyClicked = true;
                Scale = (decimal)updnImageResize.Value;

                renderingInformation.AutoProcessImages = (bool)btnAutoProcess.IsChecked;
                AutoProcess = (bool)btnAutoProcess.IsChecked;

                ApplyResize = (bool)btnApplyImageResize.IsChecked;

                if (!(bool)btnApplyImageResize.IsChecked)
                {
                    updnImageResize.Value = 100;
                }

                this.Close();
            }
            catch
            {
                // Any exception while reading the controls lands here, and the dialog stays open.
                System.Windows.MessageBox.Show("Error compiling 3D", "Error");
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void btnAutoProcess_Click(object sender, RoutedEventArgs e)
        {
           
        }

        private void btnAutoProcess_Checked(object sender, RoutedEventArgs e)
        {
               
        }

        private void chxUseCopy_Click(object sender, RoutedEventArgs e)
        {
            // The chained assignment gives every target the checkbox value. Unchecking it unchecks
            // and disables auto-processing and resizing, disables the skip and percent boxes, and
            // clears UseTempFolder.
            btnAutoProcess.IsChecked = btnApplyImageResize.IsChecked = btnApplyImageResize.IsEnabled = btnAutoProcess.IsEnabled = updnImageResize.IsEnabled = updnZSkip.IsEnabled = renderingInformation.UseTempFolder = chxUseCopy.IsChecked.Value;
        }
    }
}
