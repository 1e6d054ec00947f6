/*
 * Shows a modal, styled message box whose icon is chosen by a string instead of a MessageBoxImage.
 * Show fills in the text and shows either the OK button or the Yes and No buttons. It then maps
 * the lower-cased type name to an icon geometry and colour, and blocks in ShowDialog. The click
 * handlers store the result in _result and close the window, and Show returns that field.
 */
using System.Windows;
using System.Windows.Media;

namespace ServicePOS.Dialogs
{
    public partial class MsgBox : Window
    {
        // Static icon paths (no dependencies, works everywhere)
        private const string ErrorIcon = "M12 2C6.47 2 2 6.47 2 12s4.47 10 10 10 10-4.47 10-10S17.53 2 12 2zm5 13.59L15.59 17 12 13.41 8.41 17 7 15.59 10.59 12 7 8.41 8.41 7 12 10.59 15.59 7 17 8.41 13.41 12 17 15.59z";
        private const string QuestionIcon = "M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 17h-2v-2h2v2zm2.07-7.75l-.9.92C13.45 12.9 13 13.5 13 15h-2v-.5c0-1.1.45-2.1 1.17-2.83l1.24-1.26c.37-.36.59-.86.59-1.41 0-1.1-.9-2-2-2s-2 .9-2 2H8c0-2.21 1.79-4 4-4s4 1.79 4 4c0 .88-.36 1.68-.93 2.25z";
        private const string InfoIcon = "M12 2C6.48 2 2 6.48 2 12s4.48 10 10 10 10-4.48 10-10S17.52 2 12 2zm1 15h-2v-6h2v6zm0-8h-2V7h2v2z";
        private const string WarningIcon = "M1 21h22L12 2 1 21zm12-3h-2v-2h2v2zm0-4h-2v-4h2v4z";

        /// <summary>
        /// Stays No when the window is closed without a button, so an OK-only box closed from the
        /// title bar returns No.
        /// </summary>
        private MessageBoxResult _result = MessageBoxResult.No;

        public MsgBox()
        {
            InitializeComponent();
        }

        public static MessageBoxResult Show(
            string message,
            string title,
            string type = "Warning",
            MessageBoxButton buttons = MessageBoxButton.OK)
        {
            var box = new MsgBox();
            box.txtMessage.Text = message;
            box.txtTitle.Text = title;

            // Setup buttons
            if (buttons == MessageBoxButton.OK)
            {
                box.btnOk.Visibility = Visibility.Visible;
                box.btnOk.IsDefault = true;
            }
            else if (buttons == MessageBoxButton.YesNo)
            {
                box.btnYes.Visibility = Visibility.Visible;
                box.btnNo.Visibility = Visibility.Visible;
                box.btnYes.IsDefault = true;
            }

            // Set icon + colors (type is string!)
            switch (type.ToLower())
            {
                case "error":
                    box.IconPath.Data = Geometry.Parse(ErrorIcon);
                    box.IconPath.Fill = Brushes.Crimson;
                    break;
                case "question":
                    box.IconPath.Data = Geometry.Parse(QuestionIcon);
                    box.IconPath.Fill = Brushes.CornflowerBlue;
                    break;
                case "warning":
                    box.IconPath.Data = Geometry.Parse(WarningIcon);
                    box.IconPath.Fill = Brushes.Orange;
                    break;
                case "info":
                default:
                    box.IconPath.Data = Geometry.Parse(InfoIcon);
                    box.IconPath.Fill = Brushes.DodgerBlue;
                    break;
            }

            // Blocks until one of the button handlers closes the window.
            box.ShowDialog();
            return box._result;
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.Yes;
            Close();
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.No;
            Close();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.OK;
            Close();
        }
    }
}
