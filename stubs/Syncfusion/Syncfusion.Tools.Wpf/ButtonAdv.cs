// Stand-in for Syncfusion's ButtonAdv: a WPF Button that shows its Label.
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Tools.Controls
{
    public class ButtonAdv : Button
    {
        #region Dependency properties
        public static readonly DependencyProperty LabelProperty = DependencyProperty.Register("Label", typeof(string), typeof(ButtonAdv),
            new PropertyMetadata(null, OnLabelChanged));

        /// <summary>
        /// Only stored here; this stub draws no size layout, unlike Syncfusion's ButtonAdv, which
        /// draws small, normal or large.
        /// </summary>
        public static readonly DependencyProperty SizeModeProperty = DependencyProperty.Register("SizeMode", typeof(SizeMode), typeof(ButtonAdv),
            new PropertyMetadata(SizeMode.Normal));
        #endregion

        #region Properties
        public string Label
        {
            get => (string)GetValue(LabelProperty);
            set => SetValue(LabelProperty, value);
        }

        public SizeMode SizeMode
        {
            get => (SizeMode)GetValue(SizeModeProperty);
            set => SetValue(SizeModeProperty, value);
        }
        #endregion

        private static void OnLabelChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ButtonAdv)d).Content = e.NewValue;
        }
    }
}
