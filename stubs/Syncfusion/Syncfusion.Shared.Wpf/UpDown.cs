// Stand-in for Syncfusion's UpDown: a numeric text box holding a nullable double Value kept within
// MinValue..MaxValue, shown with NumberDecimalDigits decimals, raising ValueChanged on a change.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Shared
{
    /// <summary>
    /// A bare TextBox here, with no up and down buttons and no step, unlike Syncfusion's UpDown,
    /// which changes Value by a step from its buttons.
    /// </summary>
    public class UpDown : TextBox
    {
        #region Dependency properties
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(UpDown),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinValueProperty = DependencyProperty.Register("MinValue", typeof(double), typeof(UpDown),
            new PropertyMetadata(double.MinValue, OnLimitChanged));

        public static readonly DependencyProperty MaxValueProperty = DependencyProperty.Register("MaxValue", typeof(double), typeof(UpDown),
            new PropertyMetadata(double.MaxValue, OnLimitChanged));

        public static readonly DependencyProperty NumberDecimalDigitsProperty = DependencyProperty.Register("NumberDecimalDigits", typeof(int), typeof(UpDown),
            new PropertyMetadata(2, OnLimitChanged));
        #endregion

        #region Properties
        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double MinValue
        {
            get => (double)GetValue(MinValueProperty);
            set => SetValue(MinValueProperty, value);
        }

        public double MaxValue
        {
            get => (double)GetValue(MaxValueProperty);
            set => SetValue(MaxValueProperty, value);
        }

        public int NumberDecimalDigits
        {
            get => (int)GetValue(NumberDecimalDigitsProperty);
            set => SetValue(NumberDecimalDigitsProperty, value);
        }
        #endregion

        /// <summary>
        /// Raised with the old and new Value whenever Value changes.
        /// </summary>
        public event PropertyChangedCallback ValueChanged;

        public UpDown()
        {
            ShowValue();
        }

        #region Methods
        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            UpDown upDown = (UpDown)d;
            double? value = (double?)baseValue;
            if (value == null)
            {
                return null;
            }
            return Math.Max(upDown.MinValue, Math.Min(upDown.MaxValue, value.Value));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDown upDown = (UpDown)d;
            upDown.ShowValue();
            upDown.ValueChanged?.Invoke(d, e);
        }

        private static void OnLimitChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            UpDown upDown = (UpDown)d;
            upDown.CoerceValue(ValueProperty);
            upDown.ShowValue();
        }

        private void ShowValue()
        {
            Text = Value == null ? "" : Value.Value.ToString("F" + NumberDecimalDigits, CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// Typed text becomes the Value when the box loses focus; text that is not a number is
        /// replaced by the current Value.
        /// </summary>
        protected override void OnLostFocus(RoutedEventArgs e)
        {
            base.OnLostFocus(e);
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double typed))
            {
                SetCurrentValue(ValueProperty, Math.Round(typed, NumberDecimalDigits));
            }
            ShowValue();
        }
        #endregion
    }
}
