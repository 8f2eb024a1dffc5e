// Stand-in for Syncfusion's ChromelessWindow: a plain WPF Window (the program uses only Window members).
using System.Windows;

namespace Syncfusion.Windows.Shared
{
    public class ChromelessWindow : Window
    {
    }
}
