/*
 * A reusable log window. Reset clears the text, sets the title and shows the window. WriteLine
 * appends a line and scrolls to the end. HideWindow hides the window and wipes its title and text,
 * so the next Reset starts empty. The window dims whenever the mouse leaves it or it loses focus.
 */
using Syncfusion.Windows.Shared;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace CalleNo
{
    /// <summary>
    /// Interaction logic for LogWindow.xaml
    /// </summary>
    public partial class LogWindow : ChromelessWindow
    {
        public LogWindow()
        {
            InitializeComponent();
        }

        private void chxAlwaysOnTop_Click(object sender, RoutedEventArgs e)
        {
            this.Topmost = (bool)chxAlwaysOnTop.IsChecked;
        }

        public void WriteLine(string Line)
        {
            // Each line gets a carriage return and line feed, then the view scrolls so the newest
            // line is visible.
            rtbLog.AppendText(Line + "\r\n");
            rtbLog.ScrollToEnd();
        }

        public void HideWindow()
        {
            this.Hide();
            this.Title = "";
            rtbLog.ScrollToHome();
            // Clearing the document blocks removes all logged text, so a hidden window keeps no
            // old output.
            rtbLog.Document.Blocks.Clear();
        }

        public void Reset(string Title)
        {
            rtbLog.ScrollToHome();
            rtbLog.Document.Blocks.Clear();
            this.Title = Title;
            this.Show();
        }

        private void ChromelessWindow_LostFocus(object sender, RoutedEventArgs e)
        {
            // Opacity runs from 0 to 1, so 0.4 dims the window and 1 makes it fully opaque.
            this.Opacity = 0.4;
        }

        private void ChromelessWindow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Entering restores full opacity; the dim value of 0.4 comes back on mouse leave or
            // lost focus.
            this.Opacity = 1;
        }

        private void ChromelessWindow_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            this.Opacity = 0.4;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
