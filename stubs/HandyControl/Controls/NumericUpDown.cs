// Stands in for HandyControl's NumericUpDown: a text box whose typed number becomes Value, kept
// within Minimum and Maximum; the Up and Down keys step it by one.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace HandyControl.Controls
{
    public class NumericUpDown : System.Windows.Controls.TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MinValue, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(NumericUpDown), new PropertyMetadata(double.MaxValue, OnRangeChanged));

        public static readonly DependencyProperty DecimalPlacesProperty = DependencyProperty.Register(
            nameof(DecimalPlaces), typeof(int?), typeof(NumericUpDown), new PropertyMetadata(null, OnRangeChanged));

        private bool typing;

        public NumericUpDown()
        {
            Text = Format(Value);
        }

        public double Value
        {
            get => (double)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public int? DecimalPlaces
        {
            get => (int?)GetValue(DecimalPlacesProperty);
            set => SetValue(DecimalPlacesProperty, value);
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (!double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out double typed)) return;
            typing = true;
            Value = typed;
            typing = false;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Text = Format(Value);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled || (e.Key != Key.Up && e.Key != Key.Down)) return;
            Value += e.Key == Key.Up ? 1 : -1;
            e.Handled = true;
        }

        private string Format(double value) =>
            DecimalPlaces is int places ? value.ToString("F" + places, CultureInfo.CurrentCulture) : value.ToString(CultureInfo.CurrentCulture);

        private static object CoerceValue(DependencyObject d, object value)
        {
            var control = (NumericUpDown)d;
            return Math.Max(control.Minimum, Math.Min(control.Maximum, (double)value));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericUpDown)d;
            if (!control.typing) control.Text = control.Format((double)e.NewValue);
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var control = (NumericUpDown)d;
            control.CoerceValue(ValueProperty);
            if (!control.IsKeyboardFocused) control.Text = control.Format(control.Value);
        }
    }
}
