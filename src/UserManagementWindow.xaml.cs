/*
 * A dialog for creating a user or editing an existing one, together with that user's eight
 * permission flags. The constructor's user argument picks the mode: null shows the new-user fields
 * with default permissions, while a user fills the name and Active box, hides pnlNewUser and loads
 * the saved permissions. Save checks the fields its mode needs, then creates the user or updates
 * its name and Active flag, and in both modes writes the permissions under the resulting Id,
 * setting DialogResult true only when all of that succeeded.
 */
using ServicePOS.Dialogs;
using ServicePOS.Models;
using ServicePOS.Services;
using System;
using System.Windows;

namespace ServicePOS
{
    /// <summary>
    /// Adds a user, or edits one from UserService.GetAllUsers, with the menu permissions. An edit
    /// changes only the username and Active: that user carries no password or security fields.
    /// </summary>
    public partial class UserManagementWindow : Window
    {
        /// <summary>
        /// Null means add mode; every later branch tests it instead of a separate flag.
        /// </summary>
        private readonly User _user;

        public UserManagementWindow() : this(null)
        {
        }

        public UserManagementWindow(User user)
        {
            InitializeComponent();
            _user = user;

            if (_user == null)
            {
                // Returning here skips the edit-only setup below, so the title, Active box and
                // new-user panel stay as the window was created.
                LoadPermissions(null);
                return;
            }

            Title = "Edit User";
            txtUsername.Text = _user.Username;
            chkIsActive.IsChecked = _user.IsActive;
            chkIsActive.Visibility = Visibility.Visible;
            pnlNewUser.Visibility = Visibility.Collapsed;
            LoadPermissions(UserService.GetUserPermissions(_user.Id));
        }

        private void LoadPermissions(UserPermissions permissions)
        {
            // A user with no saved row starts with the defaults LoginWindow gives at first login.
            permissions = permissions ?? new UserPermissions { CanAccessPOS = true, CanAccessInvoices = true, CanAccessCustomers = true };
            chkPOS.IsChecked = permissions.CanAccessPOS;
            chkInvoices.IsChecked = permissions.CanAccessInvoices;
            chkServices.IsChecked = permissions.CanAccessServices;
            chkCustomers.IsChecked = permissions.CanAccessCustomers;
            chkExpenses.IsChecked = permissions.CanAccessExpenses;
            chkReports.IsChecked = permissions.CanAccessReports;
            chkAdmin.IsChecked = permissions.CanAccessAdmin;
            chkTools.IsChecked = permissions.CanAccessTools;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            string username = txtUsername.Text.Trim();
            // Editing needs only the username; a new user also needs a non-blank password,
            // question and answer. The password is checked for blank but passed untrimmed, while
            // question and answer are trimmed.
            if (string.IsNullOrWhiteSpace(username) || (_user == null && (string.IsNullOrWhiteSpace(txtPassword.Password)
                || string.IsNullOrWhiteSpace(txtSecurityQuestion.Text) || string.IsNullOrWhiteSpace(txtSecurityAnswer.Text))))
            {
                HandyMessageBox.Show("Please fill in all required fields.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                int userId;
                if (_user == null)
                {
                    // The Id CreateUser returns is the one the permissions below are saved under.
                    userId = UserService.CreateUser(username, txtPassword.Password, txtSecurityQuestion.Text.Trim(), txtSecurityAnswer.Text.Trim());
                }
                else
                {
                    userId = _user.Id;
                    // IsChecked is a bool?, so == true turns an unset box into false; the same
                    // holds for every flag below.
                    UserService.UpdateUserInfo(userId, username, chkIsActive.IsChecked == true);
                }

                // A separate call after the user write; if it throws, the catch shows the error
                // and the window stays open without DialogResult.
                UserService.SaveUserPermissions(new UserPermissions
                {
                    UserId = userId,
                    CanAccessPOS = chkPOS.IsChecked == true,
                    CanAccessInvoices = chkInvoices.IsChecked == true,
                    CanAccessServices = chkServices.IsChecked == true,
                    CanAccessCustomers = chkCustomers.IsChecked == true,
                    CanAccessExpenses = chkExpenses.IsChecked == true,
                    CanAccessReports = chkReports.IsChecked == true,
                    CanAccessAdmin = chkAdmin.IsChecked == true,
                    CanAccessTools = chkTools.IsChecked == true
                });

                DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show($"Error saving user: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
