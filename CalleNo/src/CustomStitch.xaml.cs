/*
 * A dialog window that only records whether OK closed it. OkClicked starts false and turns true
 * just before Close, so the code that opened the window can read it afterwards.
 */
using MiteRex.Properties;
using SeldeTia.Util;
using Syncfusion.Windows.Controls.Input;
using Syncfusion.Windows.Shared;
using System.Windows;
using System.Windows.Controls;

namespace CalleNo
{
    /// <summary>
    /// Interaction logic for CustomStitch.xaml
    /// </summary>
    public partial class CustomStitch : ChromelessWindow
    {
        public bool OkClicked = false;
        public CustomStitch()
        {
            InitializeComponent();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            OkClicked = true;
            this.Close();
        }
    }
}
