// Stand-in for Syncfusion's MenuAdv: a plain WPF Menu.
using System.Windows.Controls;

namespace Syncfusion.Windows.Shared
{
    public class MenuAdv : Menu
    {
    }
}
