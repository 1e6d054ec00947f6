/*
 * Settings page for the signed-in user's account, printing options and receipt language. The
 * constructor shows the current security question and builds the language list from culture
 * folders next to the executable. Each Loaded event refills the printer list and print controls
 * from Settings.Default. The password and security-question handlers validate input, check a
 * password against the session user's hash, call UserService, and then copy the change into
 * SessionManager.CurrentUser. The checkbox handlers change Settings.Default in memory only; the
 * values reach disk when the save-settings or save-language button calls Settings.Default.Save.
 */
using HandyControl.Controls;
using ServicePOS.Dialogs;
using ServicePOS.Helpers;
using ServicePOS.Properties;
using ServicePOS.Services;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Printing;
using System.Reflection;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ServicePOS.Pages
{
    public partial class UserSettingsPage : Page
    {
        public UserSettingsPage()
        {
            InitializeComponent();
            LoadCurrentSettings();
            LoadLanguages();
        }
        /// <summary>
        /// Reads only the session user; with no user signed in, the text block keeps whatever it
        /// already shows. A blank or whitespace-only question gets an italic placeholder.
        /// </summary>
        private void LoadCurrentSettings()
        {
            if (SessionManager.CurrentUser != null)
            {
                if (!string.IsNullOrWhiteSpace(SessionManager.CurrentUser.SecurityQuestion))
                {
                    txtCurrentQuestion.Text = SessionManager.CurrentUser.SecurityQuestion;
                    txtCurrentQuestion.FontStyle = FontStyles.Normal;
                }
                else
                {
                    txtCurrentQuestion.Text = "No security question set";
                    txtCurrentQuestion.FontStyle = FontStyles.Italic;
                }
            }
        }

        /// <summary>
        /// Printers are filled on Loaded instead of in the constructor. Each Loaded event lists
        /// the queues afresh, so a page that is loaded twice lists each printer once.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            AddPrinters();
        }

        private void AddPrinters()
        {
            try
            {
                using LocalPrintServer printServer = new LocalPrintServer();
                // Lists local queues and connections to shared printers; both the server and the
                // collection are disposed when the try block exits, including on an exception.
                using var printers = printServer.GetPrintQueues(new[] { EnumeratedPrintQueueTypes.Local, EnumeratedPrintQueueTypes.Connections }); 
                // Clearing first keeps the list from doubling when Loaded fires again.
                cmbPrinters.Items.Clear();
                foreach (PrintQueue printer in printers)
                {
                    cmbPrinters.Items.Add(printer.Name);
                    // Only the name is kept, so each queue is disposed as soon as its name has
                    // been read.
                    printer.Dispose();
                }
                // Must run after the list is filled, because it searches these combo items for the
                // saved printer name.
                CheckPrinterExist();

                chkShowPrintDialog.IsChecked = Settings.Default.ShowPrintDialog;
                // Any PrintType other than "Letter" or "A4" leaves the box unchecked, which means thermal.
                chkPrintType.IsChecked = Settings.Default.PrintType == "Letter" || Settings.Default.PrintType == "A4";
                chkPrintLogo.IsChecked = Settings.Default.PrintLogo;
                // Margins are shown in the current culture's number format, which
                // GetDoubleOrDefault parses back when settings are saved.
                txtTopMargin.Text = Settings.Default.TopMargin.ToString();
                txtBottomMargin.Text = Settings.Default.BottomMargin.ToString();

                // Matches chkPrintType_Checked: while page-size printing is on, the printer list
                // and print-dialog option are disabled.
                if (chkPrintType.IsChecked == true)
                {
                    cmbPrinters.IsEnabled = false;
                    chkShowPrintDialog.IsEnabled = false;
                }
            }
            catch (Exception ex)
            {
                // Any exception is shown as an error, and the controls after the failing line are
                // left unfilled.
                MsgBox.Show(ex.Message, "Error", "error", MessageBoxButton.OK);
            }
        }

        private void CheckPrinterExist()
        {
            // The cast to string holds because AddPrinters fills the combo only with queue names.
            var printers = cmbPrinters.Items.Cast<string>().ToList();
            // The match ignores case, so a saved "office printer" selects "Office Printer". If
            // nothing matches, index is -1 and the selection is left unchanged.
            var index = printers.FindIndex(item => item.Equals(Settings.Default.PrinterName, StringComparison.OrdinalIgnoreCase));
            if (index != -1)
            {
                cmbPrinters.SelectedIndex = index;
            }
        }

        // Account Settings Event Handlers
        private void BtnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            string currentPassword = txtCurrentPassword.Password;
            string newPassword = txtNewPassword.Password;
            string confirmPassword = txtConfirmPassword.Password;

            // Validation
            if (string.IsNullOrWhiteSpace(currentPassword))
            {
                HandyMessageBox.Show("Please enter your current password.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtCurrentPassword.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(newPassword))
            {
                HandyMessageBox.Show("Please enter a new password.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtNewPassword.Focus();
                return;
            }

            // Length is checked after the whitespace test, so "abc12" (5 characters) is rejected
            // here. A password of six spaces was already rejected above.
            if (newPassword.Length < 6)
            {
                HandyMessageBox.Show("Password must be at least 6 characters long.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtNewPassword.Focus();
                return;
            }

            // String == is ordinal and case-sensitive, so "Secret1" and "secret1" count as
            // different.
            if (newPassword != confirmPassword)
            {
                HandyMessageBox.Show("New password and confirmation do not match.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtConfirmPassword.Focus();
                return;
            }

            // Runs before hash verification, so reusing the same text is rejected without calling
            // VerifyPassword.
            if (currentPassword == newPassword)
            {
                HandyMessageBox.Show("New password must be different from current password.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                txtNewPassword.Focus();
                return;
            }

            // Verify current password
            if (!SecurityHelper.VerifyPassword(currentPassword, SessionManager.CurrentUser.PasswordHash))
            {
                HandyMessageBox.Show("Current password is incorrect.", "Authentication Error", MessageBoxButton.OK, MessageBoxImage.Error);
                txtCurrentPassword.Focus();
                return;
            }

            try
            {
                // Update password using existing UserService method
                bool success = UserService.UpdatePassword(SessionManager.CurrentUser.Username, newPassword);
                
                // The update is keyed by username. Only a true result updates the session, while
                // false or an exception leaves the session hash and the typed fields untouched.
                if (success)
                {
                    // Update session with new password hash
                    SessionManager.CurrentUser.PasswordHash = SecurityHelper.HashPassword(newPassword);
                    
                    // The session hash was replaced just above, so later checks on this page, such
                    // as the security-question update, verify against the new password.
                    HandyMessageBox.Show("Password updated successfully!", "Success", 
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    
                    // Clear password fields
                    txtCurrentPassword.Password = string.Empty;
                    txtNewPassword.Password = string.Empty;
                    txtConfirmPassword.Password = string.Empty;
                }
                else
                {
                    HandyMessageBox.Show("Failed to update password. Please try again.", "Error", 
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show("Error updating password: " + ex.Message, "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnUpdateSecurity_Click(object sender, RoutedEventArgs e)
        {
            // Question and answer are trimmed, so the length rules below count only the inner
            // text; "  Pet?  " counts as 4 characters.
            string securityQuestion = txtSecurityQuestion.Text.Trim();
            string securityAnswer = txtSecurityAnswer.Text.Trim();
            // Unlike the question and answer, the password is read untrimmed.
            string passwordVerify = txtPasswordVerify.Password;

            // Validation
            if (string.IsNullOrWhiteSpace(securityQuestion))
            {
                HandyMessageBox.Show("Please enter a security question.", "Validation Error", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtSecurityQuestion.Focus();
                return;
            }

            // A trimmed question of 9 characters, such as "Your pet?", is rejected; 10 or more
            // pass.
            if (securityQuestion.Length < 10)
            {
                HandyMessageBox.Show("Security question must be at least 10 characters long.", "Validation Error", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtSecurityQuestion.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(securityAnswer))
            {
                HandyMessageBox.Show("Please enter an answer to your security question.", "Validation Error", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtSecurityAnswer.Focus();
                return;
            }

            // A one-character answer such as "x" is rejected; two or more characters pass.
            if (securityAnswer.Length < 2)
            {
                HandyMessageBox.Show("Security answer must be at least 2 characters long.", "Validation Error", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtSecurityAnswer.Focus();
                return;
            }

            if (string.IsNullOrWhiteSpace(passwordVerify))
            {
                HandyMessageBox.Show("Please enter your current password for verification.", "Validation Error", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtPasswordVerify.Focus();
                return;
            }

            // Verify password (case-sensitive)
            if (!SecurityHelper.VerifyPassword(passwordVerify, SessionManager.CurrentUser.PasswordHash))
            {
                HandyMessageBox.Show("Password verification failed. Incorrect password.", "Authentication Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
                txtPasswordVerify.Focus();
                return;
            }

            try
            {
                // Update security question using existing UserService method
                bool success = UserService.UpdateSecurityQuestion(SessionManager.CurrentUser.Id, securityQuestion, securityAnswer);
                
                // This update is keyed by user Id, whereas the password change uses the username.
                // Only on success are the session question and answer replaced.
                if (success)
                {
                    // Update session with new security settings
                    SessionManager.CurrentUser.SecurityQuestion = securityQuestion;
                    // The answer goes into the session hashed with the password helper, not as
                    // typed.
                    SessionManager.CurrentUser.SecurityAnswer = SecurityHelper.HashPassword(securityAnswer);
                    
                    HandyMessageBox.Show("Security question and answer updated successfully!", "Success", 
                        MessageBoxButton.OK, MessageBoxImage.Information);
                    
                    // Clear input fields
                    txtSecurityQuestion.Text = string.Empty;
                    txtSecurityAnswer.Text = string.Empty;
                    // Fields are cleared before LoadCurrentSettings re-reads the session, which
                    // then shows the new question in normal style.
                    txtPasswordVerify.Password = string.Empty;
                    
                    // Reload current settings
                    LoadCurrentSettings();
                }
                else
                {
                    HandyMessageBox.Show("Failed to update security question. Please try again.", "Error", 
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show("Error updating security question: " + ex.Message, "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
        // Printing Settings 
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            // Changes the setting in memory only; nothing is written until Settings.Default.Save
            // runs in BtnSaveSettings_Click or SaveLanguage_Click.
            Settings.Default.ShowPrintDialog = true;
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.ShowPrintDialog = false;
        }


        private void BtnSaveSettings_Click(object sender, RoutedEventArgs e)
        {
            // Each margin is parsed here and again when stored. Text that does not parse counts as
            // 40, so "abc" passes this check and is saved as 40. "250" is rejected, and nothing is
            // saved. Only the upper bound is checked.
            if (GetDoubleOrDefault(txtTopMargin.Text) > 200 || GetDoubleOrDefault(txtBottomMargin.Text) > 200)
            {
                MsgBox.Show("Max Top/Bottom margins cannot exceed 200.", "Invoice Settings",
                       "info", MessageBoxButton.OK);
                return;
            }
            

            // Stores whatever text the combo shows; it is not checked against the printer list
            // here.
            Settings.Default.PrinterName = cmbPrinters.Text; 
            Settings.Default.PrintLogo = chkPrintLogo.IsChecked == true;
            
            Settings.Default.TopMargin = GetDoubleOrDefault(txtTopMargin.Text);
            Settings.Default.BottomMargin = GetDoubleOrDefault(txtBottomMargin.Text);

            // Save also writes every pending change made earlier by the checkbox handlers, such as
            // ShowPrintDialog and PrintType.
            Settings.Default.Save();

            HandyMessageBox.Show("Settings saved successfully!", "Success",
                MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Parses in the current culture and returns defaultValue (40 unless given) for empty or
        /// unparseable text. For example, "12.5" gives 12.5 under a culture that uses '.' as the
        /// decimal separator.
        /// </summary>
        private double GetDoubleOrDefault(string text, double defaultValue = 40)
        {
            double result;
            return double.TryParse(text, out result) ? result : defaultValue;
        }


        private void SaveLanguage_Click(object sender, RoutedEventArgs e)
        {
            // With nothing selected, nothing is saved and no message appears. Otherwise Save also
            // writes any pending print-setting changes.
            if (LanguageComboBox.SelectedItem is LanguageItem selected)
            {
                Settings.Default.Language = selected.Code;
                Settings.Default.Save();
                MsgBox.Show("Language has been applied.", "Receipt Language",
                    "info", MessageBoxButton.OK);
            }
        }

        private void LoadLanguages()
        {
            // The list is rebuilt on each call. The default English entry is always first, which
            // the fallback selection at the end relies on.
            var languages = new List<LanguageItem>();

            // Hardcoded default (always first)
            languages.Add(new LanguageItem
            {
                Code = "en",
                DisplayName = "Default (English)"
            });

            // Each immediate subfolder of the application's base directory is a candidate
            // satellite-resource folder named after a culture.
            string exeDir = AppDomain.CurrentDomain.BaseDirectory;

            // Scan for subdirectories containing .resources.dll
            foreach (string subDir in Directory.GetDirectories(exeDir))
            {
                string folderName = Path.GetFileName(subDir);

                // A folder name that CultureInfo rejects throws CultureNotFoundException and is
                // skipped. A name it accepts is still listed only if the resource assembly below
                // exists.
                try
                {
                    // Validates this is a real culture (e.g. "vi", "fr-FR", "ar-SA", "sr-Latn-RS")
                    var culture = new CultureInfo(folderName);

                    // The expected file is named after the entry assembly with ".resources.dll"
                    // appended, the usual naming for .NET satellite resource assemblies.
                    string resourceDll = Path.Combine(subDir, Assembly.GetEntryAssembly().GetName().Name + ".resources.dll");

                    // An "en" folder holding resources adds a second "en" item; the FirstOrDefault
                    // lookup below still picks the default entry because it comes first.
                    if (File.Exists(resourceDll))
                    {
                        languages.Add(new LanguageItem
                        {
                            Code = folderName,
                            DisplayName = culture.NativeName  // ← auto-generated from culture info
                        });
                    }
                }
                catch (CultureNotFoundException)
                {
                    // Skip invalid folder names
                    continue;
                }
            }


            // Bind and select saved language (or fallback to first)
            LanguageComboBox.ItemsSource = languages;

            // The match is exact and case-sensitive, so a saved "FR" does not select an "fr" entry
            // and falls back to the first item. First never throws, because the default entry is
            // always in the list.
            string savedLang = Settings.Default.Language;
            var selectedLang = languages.FirstOrDefault(l => l.Code == savedLang);
            LanguageComboBox.SelectedItem = selectedLang ?? languages.First();
        }

        private void chkPrintType_Checked(object sender, RoutedEventArgs e)
        {
            // Checking stores "Letter" even if "A4" was loaded, and disables the printer choice
            // and print-dialog option.
            cmbPrinters.IsEnabled = false;
            chkShowPrintDialog.IsEnabled = false;
            Settings.Default.PrintType = "Letter";
        }

        private void chkPrintType_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking reverses that and stores "Thermal"; the change reaches disk only when
            // Settings.Default.Save runs.
            cmbPrinters.IsEnabled = true;
            chkShowPrintDialog.IsEnabled = true;
            Settings.Default.PrintType = "Thermal";
        }

        /// <summary>
        /// PrintLogo is also written from the checkbox state in BtnSaveSettings_Click, so both
        /// paths store the same value.
        /// </summary>
        private void chkPrintLogo_Checked(object sender, RoutedEventArgs e)
        {
            Settings.Default.PrintLogo = true;
        }

        private void chkPrintLogo_Unchecked(object sender, RoutedEventArgs e)
        {
            Settings.Default.PrintLogo = false;
        }

        /// <summary>
        /// One entry in the language list. Code is the culture name stored in
        /// Settings.Default.Language, and DisplayName is the text shown for it.
        /// </summary>
        private class LanguageItem
        {
            public string Code { get; set; }         // e.g. "vi"
            public string DisplayName { get; set; }  // e.g. "Tiếng Việt"
        }
    }

}
