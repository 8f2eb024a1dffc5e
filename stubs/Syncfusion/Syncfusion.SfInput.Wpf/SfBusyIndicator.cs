// Stand-in for Syncfusion's SfBusyIndicator: a headered content control (HeaderTemplate comes from
// it) that is shown only while IsBusy.
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Controls.Notification
{
    /// <summary>
    /// Stays collapsed until IsBusy is first set true.
    /// </summary>
    public class SfBusyIndicator : HeaderedContentControl
    {
        #region Dependency properties
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(SfBusyIndicator),
            new PropertyMetadata(false, OnIsBusyChanged));
        #endregion

        #region Properties
        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }
        #endregion

        public SfBusyIndicator()
        {
            Visibility = Visibility.Collapsed;
        }

        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((SfBusyIndicator)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
