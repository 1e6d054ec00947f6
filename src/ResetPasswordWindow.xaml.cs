/*
 * A dialog that sets a new password for one user passed in by the caller. The constructor keeps
 * the user and shows its name; Reset checks that the new password is not blank and matches the
 * confirmation, then hands it to UserService.ResetUserPassword and closes only when that returns
 * true.
 */
using ServicePOS.Dialogs;
using ServicePOS.Models;
using ServicePOS.Services;
using System;
using System.Windows;

namespace ServicePOS
{
    public partial class ResetPasswordWindow : Window
    {
        /// <summary>
        /// Must not be null: the constructor reads its Username at once, and Reset sends its Id.
        /// </summary>
        private readonly User _user;

        public ResetPasswordWindow(User user)
        {
            InitializeComponent();
            _user = user;
            txtUser.Text = $"User: {_user.Username}";
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // A password of only spaces counts as blank, but any other password is passed exactly
            // as typed, spaces included, since nothing here trims it.
            if (string.IsNullOrWhiteSpace(txtNewPassword.Password))
            {
                HandyMessageBox.Show("Please enter a new password.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (txtNewPassword.Password != txtConfirmPassword.Password)
            {
                HandyMessageBox.Show("Passwords do not match.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            try
            {
                // On false the window stays open so the user can try again; an exception is shown
                // by the catch below instead.
                if (UserService.ResetUserPassword(_user.Id, txtNewPassword.Password))
                {
                    HandyMessageBox.Show("Password reset successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    this.Close();
                }
                else
                {
                    HandyMessageBox.Show("Failed to reset password.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show($"Error resetting password: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
