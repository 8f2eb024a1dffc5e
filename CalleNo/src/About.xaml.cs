/*
 * Fills the About window's text box with a fixed release history when the window is constructed.
 * Each AppendText call adds either a release heading or an indented "->" item, and an item belongs
 * to the heading above it. The entries are written oldest first.
 */
using System.Linq;
using System.Windows;
using CalleNo.Properties;
using System.Windows.Media.Animation;
using Syncfusion.Windows.Shared;

namespace CalleNo
{
    public partial class About : ChromelessWindow
    {
        public About()
        {
            InitializeComponent();

            // Each string ends in \r\n, so the next call starts on a fresh line; without it the
            // headings and items would run together.
            rtbAbout.AppendText("Ver 1.0.0 First Release.\r\n");   
            rtbAbout.AppendText("Ver 1.0.1 Minor Bug Fixes and Improvements:\r\n");
            rtbAbout.AppendText("          -> Added new tab for stitching.\r\n");
            rtbAbout.AppendText("          -> Stitching can now be performed from AcqStitch file.\r\n");
            rtbAbout.AppendText("          -> Multi-threading for stitching.\r\n");
            rtbAbout.AppendText("Ver 1.0.2 Improvements and Inclusion of Tutorial Window:\r\n");
            rtbAbout.AppendText("          -> Open to stitching tab when requested.\r\n");
            rtbAbout.AppendText("Ver 1.0.3 Added Multiple features:\r\n");
            rtbAbout.AppendText("          -> Updates to .Aqstitch now set to default in HKEY on startup.\r\n");
            rtbAbout.AppendText("          -> Added tutorials tab to help use LORRIFEN.\r\n");
            rtbAbout.AppendText("          -> Shortcut keys added for changing current modes.\r\n");
            rtbAbout.AppendText("          -> Open images as a volume without saving a copy.\r\n");
            rtbAbout.AppendText("Ver 1.0.4 Added Multiple features:\r\n");
            rtbAbout.AppendText("          -> Added apply row to all stitch function.\r\n");
            rtbAbout.AppendText("          -> Added gamma background removal.\r\n");
            rtbAbout.AppendText("Ver 1.0.5 Updates:\r\n");
            rtbAbout.AppendText("Ver 1.0.6 Small feature updates:\r\n");
            rtbAbout.AppendText("          -> Added resolution to tif images.\r\n");
            rtbAbout.AppendText("          -> Added custom stitch.\r\n");
            rtbAbout.AppendText("Ver 1.0.7 Updates:\r\n");
            rtbAbout.AppendText("          -> Updates to custom stitcher.\r\n");
            rtbAbout.AppendText("Ver 1.0.8 Custom Stitcher Updates:\r\n");
            rtbAbout.AppendText("          -> Updates to custom stitcher.\r\n");
            rtbAbout.AppendText("Ver 1.0.9 3D Viewer Updates:\r\n");
            rtbAbout.AppendText("          -> Voxel size can be put in easily.\r\n");


            // The list is written oldest first, so scrolling to the end after the last append
            // brings the newest release notes into view.
            rtbAbout.ScrollToEnd();


        }
    }
}
