using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Syncfusion.Windows.Shared;

// PDF VIEWER
using Syncfusion.Windows.PdfViewer;
using System.Windows.Threading;
using System.ComponentModel;

namespace CalleNo
{
    /// <summary>
    /// Interaction logic for Tutorials.xaml
    /// </summary>
    public partial class Tutorials : ChromelessWindow
    {
        #region Variable

        // Hide this window when the user closes this
        private void ChromelessWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling the close and hiding instead keeps the instance, with its timer and
            // loaded media, alive to be shown again.
            e.Cancel = true;
            this.Hide();
        }
        #endregion

        #region MenuItems
        private void btnCreateStitch_Click(object sender, RoutedEventArgs e)
        {
            // BaseDirectory already ends with a separator, so this path holds a doubled backslash.
            // Assigning a new Source raises MediaOpened, which starts playback, so Pause is
            // enabled and Play disabled to match.
            meVideoPlayer.Source = new Uri(AppContext.BaseDirectory + "\\Videos\\V1.mp4", UriKind.Absolute);
            // BUTTON LOGIC
            btnPlay.IsEnabled = false;
            btnPause.IsEnabled = true;
            // The PDF viewer sits over the video's row, so it has to be hidden for the video to be
            // seen.
            pdfMan.Visibility = Visibility.Hidden;
        }

        private void btnApplyStitchFromFile_Click(object sender, RoutedEventArgs e)
        {
            meVideoPlayer.Source = new Uri(AppContext.BaseDirectory + "\\Videos\\V2.mp4", UriKind.Absolute);
            // BUTTON LOGIC
            btnPlay.IsEnabled = false;
            btnPause.IsEnabled = true;
            pdfMan.Visibility = Visibility.Hidden;
        }

        #endregion

        #region MediaPlayer Logic

        //Play the video
        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            //Change the button status
            btnPlay.IsEnabled = false;
            btnPause.IsEnabled = true;

            // PLAY THE VIDEO
            meVideoPlayer.Play();
        }

        //Pause the video
        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            //Update the buttons
            btnPlay.IsEnabled = true;
            btnPause.IsEnabled = false;

            // PAUSE THE VIDEO
            meVideoPlayer.Pause();
        }

        // Rewind the window
        private void btnBack(object sender, RoutedEventArgs e)
        {
            // Moving back 10 seconds near the start gives a negative TimeSpan, and what the player
            // does with it is up to MediaElement.
            meVideoPlayer.Position = meVideoPlayer.Position - new TimeSpan(0, 0, 10);
        }

        //Jump video 10s ahead
        private void btnForward_Clicked(object sender, RoutedEventArgs e)
        {
            // Skipping past the end leaves it to MediaElement to clamp the position or raise
            // MediaEnded.
            meVideoPlayer.Position = meVideoPlayer.Position + new TimeSpan(0, 0, 10);
        }

        #endregion

        // Constructor
        public Tutorials()
        {
            InitializeComponent();
            //DispatcherTimer: To increment value of progress bar
            DispatcherTimer timer = new DispatcherTimer();
            // The time label refreshes once per second, so its display can trail the real position
            // by up to a second.
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();

            // Set the opacity of the PFD reader to 0
            pdfMan.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// NaturalDuration has no TimeSpan until the media has opened, so the label is left
        /// untouched before then. The mm:ss format drops hours, so a 65-minute video shows as
        /// 05:00.
        /// </summary>
        private void timer_Tick(object sender, EventArgs e)
        {
            // http://social.msdn.microsoft.com/Forums/en-US/fe6cc253-9ad7-46c7-b3b1-bf6fa1b7e963/displaying-music-apos-duration-in-a-textbox-in-c
            // update the time stamp
            if (meVideoPlayer.Source != null)
                if (meVideoPlayer.NaturalDuration.HasTimeSpan)
                    tbTiming.Text = String.Format("{0} / {1}", meVideoPlayer.Position.ToString(@"mm\:ss"), meVideoPlayer.NaturalDuration.TimeSpan.ToString(@"mm\:ss"));
        }

        // Open the media player at the start of the sequence
        private void meVideoPlayer_MediaOpened(object sender, RoutedEventArgs e)
        {
            // start the video at the beginning
            meVideoPlayer.Play();
        }
        /// <summary>
        /// LoadedBehavior is Manual, so nothing plays on its own. Play followed by Pause leaves the
        /// player paused until a video is chosen.
        /// </summary>
        private void meVideoPlayer_Initialized(object sender, EventArgs e)
        {
            // start the video at the beginning
            meVideoPlayer.Play();
            meVideoPlayer.Pause();
        }

        private void meVideoPlayer_MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }

        private void meVideoPlayer_MediaEnded(object sender, RoutedEventArgs e)
        {
            // reset the buttons to the beginning
            btnPlay.IsEnabled = true;
            btnPause.IsEnabled = false;
            // Rewinding to zero and pausing lets Play restart the video from the beginning.
            meVideoPlayer.Position = new TimeSpan(0, 0, 0);
            meVideoPlayer.Pause();
        }

        private void btnSampleHolder_Click(object sender, RoutedEventArgs e)
        {
            meVideoPlayer.Source = new Uri(AppContext.BaseDirectory + "\\Videos\\01-Sample Holder Demo.mp4", UriKind.Absolute);
            // BUTTON LOGIC
            btnPlay.IsEnabled = false;
            btnPause.IsEnabled = true;
            pdfMan.Visibility = Visibility.Hidden;
        }

        private void btnChangeBlade_Click(object sender, RoutedEventArgs e)
        {
            meVideoPlayer.Source = new Uri(AppContext.BaseDirectory + "\\Videos\\02-Changing the Blade.mp4", UriKind.Absolute);
            // BUTTON LOGIC
            btnPlay.IsEnabled = false;
            btnPause.IsEnabled = true;
            pdfMan.Visibility = Visibility.Hidden;
        }

        private void btnOpenAcquire_Click(object sender, RoutedEventArgs e)
        {
            meVideoPlayer.Source = new Uri(AppContext.BaseDirectory + "\\Videos\\Opening Acquire.mp4", UriKind.Absolute);
            // BUTTON LOGIC
            btnPlay.IsEnabled = false;
            btnPause.IsEnabled = true;
            pdfMan.Visibility = Visibility.Hidden;
        }

        // Open the manual tab
        private void MenuItemAdv_Click(object sender, RoutedEventArgs e)
        {
            // If the manual is missing or fails to load, the error is shown and the viewer stays
            // hidden with the video untouched.
            try
            {
                // try to load up the manual
                pdfMan.Load(AppContext.BaseDirectory + "\\Manual\\Manual.pdf");

                // reset the opacity
                pdfMan.Visibility = Visibility.Visible;
                // Pausing only after the viewer is shown means a failed load never stops the
                // video.
                meVideoPlayer.Pause();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error opening the manual:\r\n " + ex.Message, "Error");
            }
        }
    }
}
