/*
 * Runs a two-step password reset. The first click looks up the entered user's security question
 * and reveals the answer and new-password fields. The second click checks those inputs, verifies
 * the answer through UserService and stores the new password. The username captured in the first
 * step is kept in a field and reused by the second, so the reset applies to the account whose
 * question was shown.
 */
using System;
using System.Windows;
using ServicePOS.Dialogs;
using ServicePOS.Services;


namespace ServicePOS
{
    public partial class ForgotPasswordWindow : Window
    {
        /// <summary>
        /// Set only by BtnGetQuestion_Click, and trimmed there. It stays null until then, and later
        /// edits to the username box leave it unchanged until the question is fetched again.
        /// </summary>
        private string _username;

        public ForgotPasswordWindow()
        {
            InitializeComponent();
        }

        private void BtnGetQuestion_Click(object sender, RoutedEventArgs e)
        {
            _username = txtUsername.Text.Trim();
            if (string.IsNullOrWhiteSpace(_username))
            {
                HandyMessageBox.Show("Please enter a username.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var question = UserService.GetSecurityQuestion(_username);
            // A null or empty question is treated as an unknown user, and the reset fields are
            // left as they were.
            if (string.IsNullOrEmpty(question))
            {
                HandyMessageBox.Show("Username not found.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // Show security question section
            txtQuestion.Text = question;
            // The answer, password fields and Reset button are revealed only after a question was
            // found, which ties the second step to a looked-up _username.
            txtQuestion.Visibility = Visibility.Visible;
            txtAnswer.Visibility = Visibility.Visible;
            lblNewPassword.Visibility = Visibility.Visible;
            txtNewPassword.Visibility = Visibility.Visible;
            lblConfirmPassword.Visibility = Visibility.Visible;
            txtConfirmPassword.Visibility = Visibility.Visible;
            btnReset.Visibility = Visibility.Visible;
        }

        private void BtnReset_Click(object sender, RoutedEventArgs e)
        {
            // The answer is trimmed, but both passwords are taken exactly as typed, so leading or
            // trailing spaces become part of the new password.
            var securityAnswer = txtAnswer.Text.Trim();
            var newPassword = txtNewPassword.Password;
            var confirmPassword = txtConfirmPassword.Password;

            if (string.IsNullOrWhiteSpace(securityAnswer))
            {
                HandyMessageBox.Show("Please enter the security answer.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            if (string.IsNullOrWhiteSpace(newPassword))
            {
                HandyMessageBox.Show("Please enter a new password.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The local checks stop at the first failure, so VerifySecurityAnswer is called only
            // when both passwords are filled in and equal.
            if (newPassword != confirmPassword)
            {
                HandyMessageBox.Show("Passwords do not match.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            if (!UserService.VerifySecurityAnswer(_username, securityAnswer))
            {
                HandyMessageBox.Show("Incorrect security answer.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            // The password is written only after the answer check passes. On success the window
            // closes; on failure it stays open so the user can try again.
            if (UserService.UpdatePassword(_username, newPassword))
            {
                 HandyMessageBox.Show("Password reset successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                Close();
            }
            else
            {
                HandyMessageBox.Show("Failed to reset password.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
