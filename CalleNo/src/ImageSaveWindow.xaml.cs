/*
 * Collects where and how to save a stack of images: a target folder, a file format, a file-name
 * prefix and an optional distance per pixel. After the window closes, saveClicked tells whether
 * Save got through, and savingInformation and Resolution hold the choices. A checkbox decides what
 * fills the folder box. When ticked, the box follows CurrentDirectory plus the prefix. When
 * unticked, it shows the last folder picked with Browse. The distance field is enabled only while
 * TIF is the chosen format.
 */
using SeldeTia.Util;
using Syncfusion.Windows.Shared;
using System;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;

namespace CalleNo
{
    /// <summary>
    /// Interaction logic for ImageSaveWindow.xaml
    /// </summary>
    public partial class ImageSaveWindow : ChromelessWindow
    {
        public string CurrentDirectory = @"C:\";
        public string BrowseDirectory = @"C:\";
        /// <summary>
        /// Set true only when Save passes the folder check. Cancel sets it false, and closing the
        /// window in any other way leaves it at its start value of false.
        /// </summary>
        public bool saveClicked = false;
        public DalriTix.Util.SavingInformation savingInformation = new DalriTix.Util.SavingInformation("", MiteRex.Properties.ImgType.TIF, "");
        /// <summary>
        /// Stays at -2 unless Save is pressed with a nonzero distance per pixel.
        /// </summary>
        public double Resolution = -2;


        public ImageSaveWindow()
        {
            InitializeComponent();
        }

        private void chxUseCurrentFolder_Checked(object sender, RoutedEventArgs e)
        {

        }

        private void btnSaveStack_Click(object sender, RoutedEventArgs e)
        {
            // The format is cast straight from the combo box index, so the items must stay in the
            // same order as the ImgType values.
            savingInformation = new DalriTix.Util.SavingInformation(txbSaveFolder.Text, (MiteRex.Properties.ImgType)cmbFileFormat.SelectedIndex, txbImagePrefix.Text);
            // A distance of 0 is not converted and sets Resolution back to -2.
            if (updnDistancePerPixel.Value == 0) { Resolution = -2; }
            else
            {
                double res = (double)updnDistancePerPixel.Value;
                // Converts the entered micrometres per pixel to centimetres, e.g. 0.5 becomes
                // 0.00005, the unit of the resolution tags the stitcher writes.
                res = res / 10000;

                Console.WriteLine(res);
                Resolution = res;
            }
            // If the folder check fails, the window stays open and saveClicked keeps its value, so
            // the user can correct the path and press Save again.
            if (DirectoryTools.CheckSavingFolder(savingInformation.SaveFolder))
            {
                saveClicked = true;
                this.Close();
            }
        }

        private void btnBrowseFolder_Click(object sender, RoutedEventArgs e)
        {
            WinForms.FolderBrowserDialog Folder = new WinForms.FolderBrowserDialog();
            if (Folder.ShowDialog() == WinForms.DialogResult.OK)
            {
                // Remembered so that unticking the current-folder box can put this path back.
                BrowseDirectory = Folder.SelectedPath;
                txbSaveFolder.Text = BrowseDirectory;
            }
        }

        private void chxUseCurrentFolder_Click(object sender, RoutedEventArgs e)
        {
            // Ticking the box disables both the text box and the Browse button, since the path
            // then comes from CurrentDirectory and the prefix.
            txbSaveFolder.IsEnabled = !chxUseCurrentFolder.IsChecked.Value;
            btnBrowseFolder.IsEnabled = !chxUseCurrentFolder.IsChecked.Value;
            if (chxUseCurrentFolder.IsChecked.Value)
            {
                // With CurrentDirectory D:\scans and prefix run1, this gives D:\scans\run1.
                txbSaveFolder.Text = CurrentDirectory + @"\" + txbImagePrefix.Text;
            }
            else
            {
                txbSaveFolder.Text = BrowseDirectory;
            }
        }

        private void txbImagePrefix_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Guards against the event firing while InitializeComponent is still setting up
            // controls, before these fields are assigned.
            if (chxUseCurrentFolder != null && txbSaveFolder != null)
            {
                if (chxUseCurrentFolder.IsChecked.Value)
                {
                    txbSaveFolder.Text = CurrentDirectory + @"\" + txbImagePrefix.Text;
                }
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.saveClicked = false;
            this.Close();
        }

        private void cmbFileFormat_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Same guard: the selection can change during InitializeComponent before the distance
            // field exists.
            if (updnDistancePerPixel != null)
            {
                if (cmbFileFormat.SelectedIndex == (int)MiteRex.Properties.ImgType.TIF)
                {
                    updnDistancePerPixel.IsEnabled = true;
                }
                else
                {
                    updnDistancePerPixel.IsEnabled = false;
                }
            }
        }
    }
}
