/*
 * Admin screen with three areas: shared settings, user accounts and the single company record. The
 * constructor fills all three from the database and saved settings. User edits go through modal
 * dialogs, and the grid is reloaded after a confirmed change. Company edits, including the logo,
 * are held in the text boxes, the cached company object and a pending logo buffer. Nothing is
 * written until the save button copies them onto that object and sends it to the company service.
 */
using Microsoft.Win32;
using ServicePOS.Data;
using ServicePOS.Dialogs;
using ServicePOS.Services;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace ServicePOS.Pages
{
    public partial class AdminPage : Page
    {
        /// <summary>
        /// The list last fetched from the user service, bound as the grid's item source.
        /// </summary>
        private List<Models.User> _allUsers;
        /// <summary>
        /// The grid row in use; the edit, reset and delete handlers act on it and stop with a
        /// message when it is null.
        /// </summary>
        private Models.User _selectedUser;
        /// <summary>
        /// The company record loaded at startup; the save handler updates this same object in
        /// place, so it must be non-null.
        /// </summary>
        private Models.Company _company;
        /// <summary>
        /// A decoded logo waiting to be saved; null means no new upload is pending.
        /// </summary>
        private byte[] _newLogoData;

        /// <summary>
        /// Each tab's controls are filled before the page is shown; a failing service call here
        /// stops the page from being built.
        /// </summary>
        public AdminPage()
        {
            InitializeComponent();
            LoadSettings();
            LoadUsers();
            LoadCompanyData();
        }

        #region General Settings

        /// <summary>
        /// Currency, discount and tax are kept as text settings in the database, while the QR
        /// encoding type is stored in local application settings.
        /// </summary>
        private void LoadSettings()
        {
            // Load current settings
            txtCurrency.Text = DatabaseManager.GetSetting("Currency");
            txtDiscountRate.Text = DatabaseManager.GetSetting("DiscountRate");
            txtTaxRate.Text = DatabaseManager.GetSetting("TaxRate");
            cmbQRCode.Text = Properties.Settings.Default.EncodingType;
        }

        /// <summary>
        /// The values are written exactly as typed, with no parsing or range check. Any exception
        /// from a write is shown as one error message, so earlier writes in the same click may
        /// already be stored.
        /// </summary>
        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                DatabaseManager.SetSetting("Currency", txtCurrency.Text);
                DatabaseManager.SetSetting("DiscountRate", txtDiscountRate.Text);
                DatabaseManager.SetSetting("TaxRate", txtTaxRate.Text);
                Properties.Settings.Default.EncodingType = cmbQRCode.Text;
                // Save persists the local settings change; without it the encoding choice would
                // last only for this session.
                Properties.Settings.Default.Save();

                HandyMessageBox.Show("Settings saved successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show($"Error saving settings: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion

        #region User Management

        /// <summary>
        /// Fetches a fresh list and replaces the grid source, so the grid reflects deletes and
        /// dialog edits.
        /// </summary>
        private void LoadUsers()
        {
            _allUsers = UserService.GetAllUsers();
            dgUsers.ItemsSource = _allUsers;
        }

        /// <summary>
        /// Edit and reset are enabled for any selected user. Delete stays disabled for the Admin
        /// role, and a null selection disables all three buttons.
        /// </summary>
        private void DgUsers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgUsers.SelectedItem != null)
            {
                _selectedUser = (Models.User)dgUsers.SelectedItem;

                // Update user info display
                txtUserInfo.Text = $"Username: {_selectedUser.Username}\n" +
                                  $"Role: {_selectedUser.Role}\n" +
                                  $"Status: {(_selectedUser.IsActive ? "Active" : "Inactive")}\n" +
                                  $"Created: {_selectedUser.CreatedDate:yyyy-MM-dd HH:mm}";

                // Enable/disable buttons
                btnEditUser.IsEnabled = true;
                btnResetPassword.IsEnabled = true;
                btnDeleteUser.IsEnabled = _selectedUser.Role != "Admin";
            }
            else
            {
                txtUserInfo.Text = "Select a user to view details";
                btnEditUser.IsEnabled = false;
                btnResetPassword.IsEnabled = false;
                btnDeleteUser.IsEnabled = false;
            }
        }

        private void BtnAddUser_Click(object sender, RoutedEventArgs e)
        {
            var dlgUserMgt = new UserManagementWindow()
            {
                Owner = Window.GetWindow(this)
            };

            // The list is reloaded only when the dialog reports success; a cancelled dialog leaves
            // the grid as it was.
            if (dlgUserMgt.ShowDialog() == true)
            {
                LoadUsers(); // Refresh the users list
            }
        }

        private void BtnEditUser_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedUser == null)
            {
                HandyMessageBox.Show("Please select a user to edit.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Passing the selected user opens the same dialog for editing instead of creating a
            // new user.
            var dlgUserMgt = new UserManagementWindow(_selectedUser)
            {
                Owner = Window.GetWindow(this)
            };

            if (dlgUserMgt.ShowDialog() == true)
            {
                LoadUsers(); // Refresh the users list
            }
        }

        private void BtnResetPassword_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedUser == null)
            {
                HandyMessageBox.Show("Please select a user.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var dlgReset = new ResetPasswordWindow(_selectedUser)
            {
                Owner = Window.GetWindow(this)
            };
            // The grid is not reloaded afterwards, since a password reset changes nothing shown in
            // it.
            dlgReset.ShowDialog();
        }

        private void BtnDeleteUser_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedUser == null)
            {
                HandyMessageBox.Show("Please select a user to delete.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Repeats the button-state rule so that the Admin account cannot be deleted even if
            // this handler runs while the button is enabled.
            if (_selectedUser.Role == "Admin")
            {
                HandyMessageBox.Show("Cannot delete the Admin user.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }

            var result = HandyMessageBox.Show(
                $"Are you sure you want to delete user '{_selectedUser.Username}'?\n\n" +
                "This will also delete all permissions associated with this user.\n" +
                "This action cannot be undone.",
                "Confirm Delete",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    // A false return and a thrown exception are reported separately. On success
                    // the list is reloaded and the stale selection reference is dropped.
                    if (UserService.DeleteUser(_selectedUser.Id))
                    {
                        HandyMessageBox.Show("User deleted successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                        LoadUsers();
                        _selectedUser = null;
                    }
                    else
                    {
                        HandyMessageBox.Show("Failed to delete user.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    HandyMessageBox.Show($"Error deleting user: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        #endregion

        #region Company Management

        /// <summary>
        /// When no company record comes back, the fields and the cached object keep their previous
        /// state. A null or zero-length logo is not sent to DisplayLogo.
        /// </summary>
        private void LoadCompanyData()
        {
            _company = CompanyService.GetCompany();

            if (_company != null)
            {
                // Load company info
                txtCompanyName.Text = _company.Name;
                txtInvoiceType.Text = _company.InvoiceType;
                txtVATNumber.Text = _company.VATNumber;
                txtCRNumber.Text = _company.CRNumber;
                txtBranchNumber.Text = _company.BranchNumber;
                txtAddress.Text = _company.Address;
                txtContact.Text = _company.Contact;
                txtNote.Text = _company.Note;

                // Load logo
                if (_company.Logo != null && _company.Logo.Length > 0)
                {
                    DisplayLogo(_company.Logo);
                }
            }
        }

        /// <summary>
        /// Returns false when the bytes cannot be decoded as an image; the error is shown here.
        /// </summary>
        private bool DisplayLogo(byte[] logoData)
        {
            try
            {
                // With OnLoad caching the whole stream is decoded during EndInit, so a bad image
                // fails inside this try block. The bitmap then no longer needs the memory stream.
                var bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.StreamSource = new MemoryStream(logoData);
                bitmap.CacheOption = BitmapCacheOption.OnLoad;
                bitmap.EndInit();

                imgLogo.Source = bitmap;
                txtNoLogo.Visibility = Visibility.Collapsed;
                btnRemoveLogo.IsEnabled = true;

                // Update logo info
                double sizeKb = logoData.Length / 1024.0;
                txtLogoInfo.Text = $"Logo loaded ({sizeKb:N1} KB)";
                return true;
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show($"Error displaying logo: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                return false;
            }
        }

        private void BtnUploadLogo_Click(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new OpenFileDialog
            {
                Title = "Select Company Logo",
                Filter = "Image Files|*.png;*.jpg;*.jpeg;*.bmp|PNG Files|*.png|JPEG Files|*.jpg;*.jpeg|BMP Files|*.bmp",
                FilterIndex = 1
            };

            if (openFileDialog.ShowDialog() == true)
            {
                try
                {
                    // Check file size (limit to 2MB)
                    var fileInfo = new FileInfo(openFileDialog.FileName);
                    // The limit is 2 × 1024 × 1024 = 2,097,152 bytes; a file of exactly that size
                    // is accepted.
                    if (fileInfo.Length > 2 * 1024 * 1024)
                    {
                        HandyMessageBox.Show("Logo file size exceeds 2 MB. Please choose a smaller image.", 
                            "File Too Large", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    var logoData = File.ReadAllBytes(openFileDialog.FileName);
                    // If decoding fails, DisplayLogo shows its own error and nothing is kept.
                    if (!DisplayLogo(logoData))
                        return;
                    // Kept as pending only after it decodes, so a failed preview never reaches the
                    // save step.
                    _newLogoData = logoData;

                    HandyMessageBox.Show("Logo uploaded successfully. Click 'Save Company Information' to apply changes.", 
                        "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    HandyMessageBox.Show($"Error uploading logo: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BtnRemoveLogo_Click(object sender, RoutedEventArgs e)
        {
            var result = HandyMessageBox.Show(
                "Are you sure you want to remove the company logo?",
                "Confirm Removal",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // Only the pending upload and the display are cleared here; the stored logo is
                // removed when the company is saved.
                _newLogoData = null;
                imgLogo.Source = null;
                txtNoLogo.Visibility = Visibility.Visible;
                btnRemoveLogo.IsEnabled = false;
                txtLogoInfo.Text = "Logo removed. Click 'Save Company Information' to apply changes.";

                HandyMessageBox.Show("Logo will be removed when you save the company information.", 
                    "Info", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// The company name must not be blank. All other fields are trimmed and may be empty.
        /// </summary>
        private void BtnSaveCompany_Click(object sender, RoutedEventArgs e)
        {
            // Validate required fields
            if (string.IsNullOrWhiteSpace(txtCompanyName.Text))
            {
                HandyMessageBox.Show("Company name is required.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtCompanyName.Focus();
                return;
            }

            try
            {
                // The company record must already exist
                if (_company == null)
                {
                    HandyMessageBox.Show("Company record not found. Please restart the application.", 
                        "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return;
                }

                // Update company properties
                _company.Name = txtCompanyName.Text.Trim();
                _company.InvoiceType = txtInvoiceType.Text.Trim();
                _company.VATNumber = txtVATNumber.Text.Trim();
                _company.CRNumber = txtCRNumber.Text.Trim();
                _company.BranchNumber = txtBranchNumber.Text.Trim();
                _company.Address = txtAddress.Text.Trim();
                _company.Contact = txtContact.Text.Trim();
                _company.Note = txtNote.Text.Trim();

                // Update logo if a new one was uploaded
                if (_newLogoData != null)
                {
                    _company.Logo = _newLogoData;
                }
                else if (!btnRemoveLogo.IsEnabled && imgLogo.Source == null)
                {
                    // Logo was removed
                    _company.Logo = null;
                }

                if (CompanyService.UpdateCompany(_company))
                {
                    // The pending logo is cleared only after a successful update, so a failed save
                    // can be retried with the same upload.
                    _newLogoData = null; // Clear the temp logo data

                    // Reloading replaces the cached object with the record as it is now stored.
                    LoadCompanyData(); // Reload to show updated data
                    HandyControl.Controls.Growl.Success(new HandyControl.Data.GrowlInfo
                    {
                        Message = "Company information saved successfully!",
                        WaitTime = 3
                    });
                }
                else
                {
                    HandyMessageBox.Show("Failed to save company information.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show($"Error saving company information: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        #endregion
    }
}
