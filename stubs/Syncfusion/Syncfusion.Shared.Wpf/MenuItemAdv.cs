// Stand-in for Syncfusion's MenuItemAdv: a plain WPF MenuItem (Header, Click and the mouse events come from it).
// WPF's MenuItem marks a click's MouseLeftButtonUp handled; the windows hang their menu actions on that
// event, so it is passed on to them.
using System.Windows.Controls;
using System.Windows.Input;

namespace Syncfusion.Windows.Shared
{
    public class MenuItemAdv : MenuItem
    {
        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            e.Handled = false;
        }
    }
}
