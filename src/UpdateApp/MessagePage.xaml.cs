/*
 * Shows a message passed in by the caller. For the "YesNo" mode it replaces the page's buttons
 * with No and Yes. Yes navigates to a DownloadPage. No steps back through the navigation history,
 * and closes the host window if that throws.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ServicePOS.UpdateApp
{
    public partial class MessagePage : Page
    {
        /// <summary>
        /// Both values are only stored by the constructor and take effect when Page_Loaded runs.
        /// </summary>
        private string message = string.Empty;
        private string buttons = string.Empty;

        public MessagePage(string message, string buttons)
        {
            InitializeComponent();
            this.message = message;
            this.buttons = buttons;
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // An empty message is replaced with a default up-to-date text.
            if (message == string.Empty)
            {
                message = "EasyServices is up-to-date.";
            }
            txtMessage.Text = message;

            // Only "YesNo" changes the buttons; any other value, such as "Ok", leaves stackButtons
            // as the page defined it.
            switch (buttons)
            {
                case "YesNo":
                    CreateYesNoButton();
                    break;
            }
        }

        private void CreateYesNoButton()
        {
            // Clearing first leaves only the new pair. No is added first, then a transparent
            // 10-wide separator, then Yes, so the stack shows No before Yes.
            stackButtons.Children.Clear();
            Button btnYes = new Button() { Content = "Yes", Width = 120, Height = 40, FontSize = 14 };
            btnYes.Click += ButtonYes_Click;
            Separator sep = new Separator() { Width = 10, Background = Brushes.Transparent };

            Button btnNo = new Button() { Content = "No", Width = 120, Height = 40, FontSize = 14 };
            btnNo.Click += Button_Click;

            stackButtons.Children.Add(btnNo);
            stackButtons.Children.Add(sep);
            stackButtons.Children.Add(btnYes);
        }

        private void ButtonYes_Click(object sender, RoutedEventArgs e)
        {
            NavigationService?.Navigate(new DownloadPage());
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Goes back until CanGoBack is false, returning toward the first page. Any
                // exception, including one from a null NavigationService, closes the host window
                // instead.
                while (NavigationService.CanGoBack)
                {
                    NavigationService.GoBack();
                }
            }
            catch (Exception)
            {
                Window parentWindow = Window.GetWindow(this);
                if (parentWindow != null)
                {
                    parentWindow.Close();
                }
            }
        }
    }
}
