// Stand-in for Syncfusion's BusyIndicator: shows its LoadingDescription while IsBusy and is
// collapsed otherwise.
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public class BusyIndicator : ContentControl
    {
        #region Dependency properties
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(BusyIndicator),
            new PropertyMetadata(false, OnIsBusyChanged));

        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(BusyIndicator),
            new PropertyMetadata(false));

        public static readonly DependencyProperty LoadingDescriptionProperty = DependencyProperty.Register("LoadingDescription", typeof(string), typeof(BusyIndicator),
            new PropertyMetadata(null, OnLoadingDescriptionChanged));
        #endregion

        #region Properties
        public bool IsBusy
        {
            get => (bool)GetValue(IsBusyProperty);
            set => SetValue(IsBusyProperty, value);
        }

        public bool IsIndeterminate
        {
            get => (bool)GetValue(IsIndeterminateProperty);
            set => SetValue(IsIndeterminateProperty, value);
        }

        public string LoadingDescription
        {
            get => (string)GetValue(LoadingDescriptionProperty);
            set => SetValue(LoadingDescriptionProperty, value);
        }
        #endregion

        public BusyIndicator()
        {
            Visibility = Visibility.Collapsed;
        }

        #region Methods
        private static void OnIsBusyChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BusyIndicator)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }

        private static void OnLoadingDescriptionChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((BusyIndicator)d).Content = e.NewValue;
        }
        #endregion
    }
}
