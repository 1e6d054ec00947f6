// Stands in for HandyControl's PasswordBox: a WPF password box with an InfoElement title and an eye
// button that shows what was typed. Keys typed in it (Enter too) reach this control's KeyDown.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace HandyControl.Controls
{
    public class PasswordBox : UserControl
    {
        public static readonly DependencyProperty ShowEyeButtonProperty = DependencyProperty.Register(
            nameof(ShowEyeButton), typeof(bool), typeof(PasswordBox),
            new PropertyMetadata(false, (d, e) => ((PasswordBox)d).eye.Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed));

        private readonly System.Windows.Controls.PasswordBox box = new System.Windows.Controls.PasswordBox();
        private readonly System.Windows.Controls.TextBox plain = new System.Windows.Controls.TextBox { Visibility = Visibility.Collapsed };
        private readonly TextBlock title = new TextBlock { Margin = new Thickness(0, 0, 6, 4), Visibility = Visibility.Collapsed };
        private readonly ToggleButton eye = new ToggleButton { Content = "\U0001F441", Width = 28, Focusable = false, Visibility = Visibility.Collapsed };

        public PasswordBox()
        {
            Focusable = true;
            IsTabStop = false;

            DockPanel.SetDock(eye, Dock.Right);
            var field = new DockPanel();
            field.Children.Add(eye);
            field.Children.Add(new Grid { Children = { box, plain } });

            var panel = new DockPanel();
            panel.Children.Add(title);
            panel.Children.Add(field);
            Content = panel;

            box.PasswordChanged += (s, e) => { if (plain.Text != box.Password) plain.Text = box.Password; };
            plain.TextChanged += (s, e) => { if (box.Password != plain.Text) box.Password = plain.Text; };
            eye.Checked += (s, e) => Reveal(true);
            eye.Unchecked += (s, e) => Reveal(false);
        }

        public string Password
        {
            get => box.Password;
            set => box.Password = value;
        }

        public bool ShowEyeButton
        {
            get => (bool)GetValue(ShowEyeButtonProperty);
            set => SetValue(ShowEyeButtonProperty, value);
        }

        protected override void OnGotKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnGotKeyboardFocus(e);
            if (e.NewFocus == this)
                (eye.IsChecked == true ? (UIElement)plain : box).Focus();
        }

        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);
            if (e.Property == InfoElement.TitleProperty)
            {
                title.Text = (string)e.NewValue;
                title.Visibility = string.IsNullOrEmpty(title.Text) ? Visibility.Collapsed : Visibility.Visible;
            }
            else if (e.Property == InfoElement.TitlePlacementProperty)
            {
                DockPanel.SetDock(title, (Dock)e.NewValue);
            }
        }

        private void Reveal(bool show)
        {
            plain.Visibility = show ? Visibility.Visible : Visibility.Collapsed;
            box.Visibility = show ? Visibility.Collapsed : Visibility.Visible;
        }
    }
}
