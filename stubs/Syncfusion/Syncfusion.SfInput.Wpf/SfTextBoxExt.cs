// Stand-in for Syncfusion's SfTextBoxExt: a plain WPF TextBox.
using System.Windows.Controls;

namespace Syncfusion.Windows.Controls.Input
{
    public class SfTextBoxExt : TextBox
    {
    }
}
