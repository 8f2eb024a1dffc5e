// Stand-in for Syncfusion's ComboBoxAdv: a plain WPF ComboBox.
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public class ComboBoxAdv : ComboBox
    {
    }
}
