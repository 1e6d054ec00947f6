/*
 * Lets the user type a license key and activate it. The key goes to LicenseManager.Activate, and
 * the page then moves within its frame to a MessagePage that reports success or failure. Cancel
 * closes the host window instead.
 */
using ServicePOS.Database;
using ServicePOS.Dialogs;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ServicePOS.Activation
{
    /// <summary>
    /// Interaction logic for ActivatePage.xaml
    /// </summary>
    public partial class ActivatePage : System.Windows.Controls.Page
    {
        public ActivatePage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Async void because it is an event handler. The wait cursor applies app-wide only while
        /// the activation call is awaited, and it is cleared before either result page is shown.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            Mouse.OverrideCursor = System.Windows.Input.Cursors.Wait;
            bool isValid = await LicenseManager.Activate(txtLicense.Text);
            Mouse.OverrideCursor = null;
            if (isValid)
            {
                NavigationService.Navigate(new MessagePage("Activation successful."));
            }
            else
            {
                NavigationService.Navigate(new MessagePage("Invalid license."));
            }
        }

        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            Window win = Window.GetWindow(this);
            if (win != null)
                win.Close();
        }
    }
}
