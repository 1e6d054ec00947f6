// Stands in for HandyControl's InfoElement: a title beside a field (drawn by the theme's TextBox
// template and by PasswordBox) and a grey placeholder over an empty field.
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Media;

namespace HandyControl.Controls
{
    public static class InfoElement
    {
        public static readonly DependencyProperty PlaceholderProperty = DependencyProperty.RegisterAttached(
            "Placeholder", typeof(string), typeof(InfoElement), new PropertyMetadata(null, OnPlaceholderChanged));

        public static readonly DependencyProperty TitleProperty = DependencyProperty.RegisterAttached(
            "Title", typeof(string), typeof(InfoElement), new PropertyMetadata(null));

        public static readonly DependencyProperty TitlePlacementProperty = DependencyProperty.RegisterAttached(
            "TitlePlacement", typeof(Dock), typeof(InfoElement), new PropertyMetadata(Dock.Top));

        public static string GetPlaceholder(DependencyObject element) => (string)element.GetValue(PlaceholderProperty);

        public static void SetPlaceholder(DependencyObject element, string value) => element.SetValue(PlaceholderProperty, value);

        public static string GetTitle(DependencyObject element) => (string)element.GetValue(TitleProperty);

        public static void SetTitle(DependencyObject element, string value) => element.SetValue(TitleProperty, value);

        public static Dock GetTitlePlacement(DependencyObject element) => (Dock)element.GetValue(TitlePlacementProperty);

        public static void SetTitlePlacement(DependencyObject element, Dock value) => element.SetValue(TitlePlacementProperty, value);

        private static void OnPlaceholderChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not FrameworkElement element || e.OldValue != null) return;
            element.Loaded += (s, args) =>
            {
                var layer = AdornerLayer.GetAdornerLayer(element);
                if (layer == null || layer.GetAdorners(element) != null) return;
                var adorner = new PlaceholderAdorner(element);
                layer.Add(adorner);
                element.AddHandler(TextBoxBase.TextChangedEvent, new RoutedEventHandler((o, a) => adorner.InvalidateVisual()));
                element.AddHandler(System.Windows.Controls.PasswordBox.PasswordChangedEvent, new RoutedEventHandler((o, a) => adorner.InvalidateVisual()));
            };
        }

        private sealed class PlaceholderAdorner : Adorner
        {
            public PlaceholderAdorner(UIElement element) : base(element)
            {
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext drawingContext)
            {
                var element = (FrameworkElement)AdornedElement;
                string text = element switch
                {
                    PasswordBox box => box.Password,
                    System.Windows.Controls.TextBox box => box.Text,
                    System.Windows.Controls.ComboBox box => box.Text,
                    _ => null
                };
                string placeholder = GetPlaceholder(element);
                if (!string.IsNullOrEmpty(text) || string.IsNullOrEmpty(placeholder)) return;
                var control = element as Control;
                var formatted = new FormattedText(placeholder, CultureInfo.CurrentUICulture, element.FlowDirection,
                    new Typeface(control?.FontFamily ?? SystemFonts.MessageFontFamily, FontStyles.Normal, FontWeights.Normal, FontStretches.Normal),
                    control?.FontSize ?? SystemFonts.MessageFontSize, Brushes.Gray, VisualTreeHelper.GetDpi(element).PixelsPerDip);
                drawingContext.DrawText(formatted, new Point(6, (element.ActualHeight - formatted.Height) / 2));
            }
        }
    }
}
