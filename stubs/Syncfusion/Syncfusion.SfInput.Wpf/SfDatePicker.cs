// Stand-in for Syncfusion's SfDatePicker: a WPF DatePicker whose Value (today at first) follows the
// picked date, raising ValueChanged on a change.
using System;
using System.Windows;
using System.Windows.Controls;

namespace Syncfusion.Windows.Controls.Input
{
    public class SfDatePicker : DatePicker
    {
        #region Dependency properties
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(DateTime?), typeof(SfDatePicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));
        #endregion

        #region Properties
        public DateTime? Value
        {
            get => (DateTime?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }
        #endregion

        /// <summary>
        /// Raised with the old and new Value whenever Value changes.
        /// </summary>
        public event PropertyChangedCallback ValueChanged;

        public SfDatePicker()
        {
            SetCurrentValue(ValueProperty, DateTime.Today);
        }

        #region Methods
        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SfDatePicker picker = (SfDatePicker)d;
            picker.SetCurrentValue(SelectedDateProperty, e.NewValue);
            picker.ValueChanged?.Invoke(d, e);
        }

        protected override void OnSelectedDateChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectedDateChanged(e);
            SetCurrentValue(ValueProperty, SelectedDate);
        }
        #endregion
    }
}
