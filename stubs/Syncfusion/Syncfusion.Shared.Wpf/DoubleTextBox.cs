// Stand-in for Syncfusion's DoubleTextBox: a text box whose text, read as a number, is its Value;
// ValueChanged is raised when that number changes.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Shared
{
    public class DoubleTextBox : TextBox
    {
        #region Dependency properties
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(DoubleTextBox),
            new PropertyMetadata(null, OnValueChanged));
        #endregion

        #region Properties
        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        #endregion

        /// <summary>
        /// Raised with the old and new Value whenever Value changes.
        /// </summary>
        public event PropertyChangedCallback ValueChanged;

        #region Methods
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((DoubleTextBox)d).ValueChanged?.Invoke(d, e);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            double? value = null;
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double parsed))
            {
                value = parsed;
            }
            SetCurrentValue(ValueProperty, value);
        }
        #endregion
    }
}
