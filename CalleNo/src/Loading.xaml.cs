using System.Windows;
using System.Windows.Controls;

namespace CalleNo
{
    /// <summary>
    /// Interaction logic for Loading.xaml
    /// </summary>
    public partial class Loading : UserControl
    {
        public Loading()
        {
            // Builds the layout from Loading.xaml; without it nothing is shown.
            InitializeComponent();
        }
    }
}
