/*
 * Controls a live feed through four events that the window raises and leaves to its subscribers,
 * while it keeps the buttons in step with the feed state. The flow is: pick a folder, start, pause
 * and resume as often as needed, then stop, which also closes the window.
 */
using Syncfusion.Windows.Shared;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using WinForms = System.Windows.Forms;

namespace CalleNo
{
    /// <summary>
    /// Interaction logic for Live3DSetup.xaml
    /// </summary>
    public partial class Live3DSetup : ChromelessWindow
    {
        public delegate void Notify();

        public event Notify StartFeed;
        public event Notify PauseFeed;
        public event Notify StopFeed;
        public event Notify ResumeLiveFeed;

        /// <summary>
        /// Holds the folder picked with the path button, and stays empty until a choice is
        /// confirmed with OK.
        /// </summary>
        public string ImageFolderPath = "";
        public Live3DSetup()
        {
            InitializeComponent();
        }

        private void btnLiveRenderSetPath_Click(object sender, RoutedEventArgs e)
        {
            WinForms.FolderBrowserDialog imageFolder = new WinForms.FolderBrowserDialog();
            if (imageFolder.ShowDialog() == WinForms.DialogResult.OK)
            {
                ImageFolderPath = imageFolder.SelectedPath;
                // Picking a folder is a one-time step: the path button is disabled and only then
                // does Start become available.
                btnLiveRenderSetPath.IsEnabled = false;
                btnStartLiveRender.IsEnabled = true;
            }
        }

        private void btnStartLiveRender_Click(object sender, RoutedEventArgs e)
        {
            // The null-conditional call means nothing is raised when no handler is attached, yet
            // the buttons still switch as if the feed had started.
            StartFeed?.Invoke();
            btnStartLiveRender.IsEnabled = false;
            btnPauseLiveRender.IsEnabled = true;
            btnStopLiveRender.IsEnabled = true;
            btnResumeLiveFeed.IsEnabled = false;
        }

        private void btnPauseLiveRender_Click(object sender, RoutedEventArgs e)
        {
            PauseFeed?.Invoke();
            // Pause and Resume toggle each other, so only one of them is enabled at a time.
            btnResumeLiveFeed.IsEnabled = true;
            btnPauseLiveRender.IsEnabled = false;
        }

        private void btnStopLiveRender_Click(object sender, RoutedEventArgs e)
        {
            // StopFeed is raised before Close, so its handlers run while the window is still open.
            StopFeed?.Invoke();
            this.Close();
        }

        private void btnResumeLiveFeed_Click(object sender, RoutedEventArgs e)
        {
            ResumeLiveFeed?.Invoke();
            btnResumeLiveFeed.IsEnabled = false;
            btnPauseLiveRender.IsEnabled = true;
        }
    }
}
