// Stand-in for Syncfusion's ButtonAdv size mode: only the mode the program sets.
namespace Syncfusion.Windows.Tools.Controls
{
    public enum SizeMode
    {
        Normal
    }
}
