/*
 * Handles sign-in by checking the entered credentials through UserService. On success it puts the
 * user and their permissions into SessionManager and then moves the frame to MainPage. A user with
 * no stored permissions gets a default set that is saved on the spot. On load the page also shows
 * the assembly version, empties the navigation back stack and, when the static flag is set, shows
 * a notice about newly created credentials.
 */
using ServicePOS.Activation;
using ServicePOS.Database;
using ServicePOS.Dialogs;
using ServicePOS.Models;
using ServicePOS.Services;
using System;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;

namespace ServicePOS
{
    public partial class LoginWindow : Page
    {
        /// <summary>
        /// Static, so it can be set before this page is created and keeps its value across page
        /// instances.
        /// </summary>
        public static bool showCredentialMessage = false;

        public LoginWindow()
        {
            InitializeComponent();
            txtUsername.Focus();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            var version = Assembly.GetExecutingAssembly().GetName().Version;

            txtVersion.Text = "Version " + version.ToString();

            // Cleanup any leftover back entries
            while (NavigationService?.CanGoBack == true)
                NavigationService?.RemoveBackEntry();

            // Show credentials message once
            if (showCredentialMessage)
            {
                // Cleared before the message is shown, so a later reload of this page does not
                // repeat it.
                showCredentialMessage = false;
                ShowMessage();
            }
        }

        private void ShowMessage()
        {
          MsgBox.Show("New username: 'admin' and password 'admin123'\ncreated successfully.", "Info", "Info", MessageBoxButton.OK);
        }

        private void BtnLogin_Click(object sender, RoutedEventArgs e)
        {
            AttemptLogin();
        }

        private void TxtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                AttemptLogin();
            }
        }

        private void AttemptLogin()
        {
            var username = txtUsername.Text.Trim();
            // Only the username is trimmed; the password is passed as typed. Pressing Enter in the
            // password box and clicking the Login button both end up here.
            var password = txtPassword.Password;

            if (string.IsNullOrWhiteSpace(username) || string.IsNullOrWhiteSpace(password))
            {
                ShowError("Please enter username and password.");
                return;
            }

            var user = UserService.AuthenticateUser(username, password);
            if (user != null)
            {
                SessionManager.CurrentUser = user;
                SessionManager.CurrentPermissions = UserService.GetUserPermissions(user.Id);

                // This is the fallback for a user with no stored permissions: POS, invoices and
                // customers are allowed and everything else is denied. Saving it means the next
                // login finds a stored set.
                if (SessionManager.CurrentPermissions == null)
                {
                    SessionManager.CurrentPermissions = new UserPermissions
                    {
                        UserId = user.Id,
                        CanAccessPOS = true,
                        CanAccessInvoices = true,
                        CanAccessServices = false,
                        CanAccessCustomers = true,
                        CanAccessExpenses = false,
                        CanAccessReports = false,
                        CanAccessAdmin = false,
                        CanAccessTools = false
                    };
                    UserService.SaveUserPermissions(SessionManager.CurrentPermissions);
                }

                // CheckLicense.Main runs only after a successful login, once navigation to
                // MainPage has been requested.
                NavigationService.Navigate(new MainPage());

                BuyNow();
            }
            else
            {
                ShowError("Invalid username or password.");
            }
        }

        private void ShowError(string message)
        {
            txtError.Text = message;
            txtError.Visibility = Visibility.Visible;
        }

        private void ForgotPassword_Click(object sender, RoutedEventArgs e)
        {
            var win = new ForgotPasswordWindow();
            win.ShowDialog();
        }


        private void Database_Click(object sender, RoutedEventArgs e)
        {
            DatabaseFile win = new DatabaseFile();
            win.Show();
        }

        private void Exit_Click(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }


        private void BuyNow()
        {
            CheckLicense.Main();
        }

    }
}
