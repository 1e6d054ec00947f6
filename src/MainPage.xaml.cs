/*
 * Hosts the signed-in workspace: a status bar, a menu and a frame into which the feature pages are
 * loaded. Construction fills the status bar from SessionManager, hides the menu items the current
 * permissions deny and opens the first page the user may use. Each menu handler checks the same
 * permission again before navigating, so a denied feature shows an access-denied warning instead
 * of a page. Log off clears the session and returns to LoginWindow, and Exit shuts the application
 * down after a confirmation.
 */
using ServicePOS.Dialogs;
using ServicePOS.Pages;
using ServicePOS.Properties;
using ServicePOS.Services;
using HandyControl.Controls;
using System;
using System.Windows;
using System.Windows.Controls;
using Page = System.Windows.Controls.Page;

namespace ServicePOS
{
    public partial class MainPage : Page
    {
        public static string dbName;

        public MainPage()
        {
            // The order matters. The named controls exist only after InitializeComponent, and the
            // later steps read SessionManager, which LoginWindow fills before navigating here.
            InitializeComponent();
            InitializeStatusBar();
            ApplyPermissions();
            NavigateToFirstAvailablePage();
        }

        private void InitializeStatusBar()
        {
            // Set user info
            if (SessionManager.CurrentUser != null)
            {
                txtStatusUser.Text = $"User: {SessionManager.CurrentUser.Username}";
            }
            else
            {
                txtStatusUser.Text = "User: Not logged in";
            }

            // Set date
            txtStatusTime.Text = DateTime.Now.ToString("D");

            // Set database info
            txtConnection.Text = $"Connected to: {Settings.Default.DatabaseType}";
        }

        private void ApplyPermissions()
        {
            // With no permissions object the menu keeps the visibility set in the XAML, and
            // nothing is hidden.
            if (SessionManager.CurrentPermissions == null) return;

            var perms = SessionManager.CurrentPermissions;

            // Hide menu items based on permissions
            menuPOS.Visibility = perms.CanAccessPOS ? Visibility.Visible : Visibility.Collapsed;
            menuInvoices.Visibility = perms.CanAccessInvoices ? Visibility.Visible : Visibility.Collapsed;
            menuServices.Visibility = perms.CanAccessServices ? Visibility.Visible : Visibility.Collapsed;
            menuCustomers.Visibility = perms.CanAccessCustomers ? Visibility.Visible : Visibility.Collapsed;
            menuExpenses.Visibility = perms.CanAccessExpenses ? Visibility.Visible : Visibility.Collapsed;
            menuReports.Visibility = perms.CanAccessReports ? Visibility.Visible : Visibility.Collapsed;
            menuAdmin.Visibility = perms.CanAccessAdmin ? Visibility.Visible : Visibility.Collapsed;
            // Export and Import share the one CanAccessTools flag, so they are always shown or
            // hidden together.
            menuExport.Visibility = perms.CanAccessTools ? Visibility.Visible : Visibility.Collapsed;
            menuImport.Visibility = perms.CanAccessTools ? Visibility.Visible : Visibility.Collapsed;
        }

        private void NavigateToFirstAvailablePage()
        {
            // Navigate to first page user has access to
            if (SessionManager.CurrentPermissions == null)
            {
                // With no permissions object the POS page is opened; the menu handlers, by
                // contrast, treat a missing object as denied.
                MainFrame.Navigate(new POSPage());
                return;
            }

            var perms = SessionManager.CurrentPermissions;

            // The flags are checked in a fixed priority order and the first match wins: a user
            // allowed only Customers and Reports lands on CustomersPage. With no flag set the user
            // still gets UserSettingsPage, which needs no permission.
            if (perms.CanAccessPOS)
                MainFrame.Navigate(new POSPage());
            else if (perms.CanAccessInvoices)
                MainFrame.Navigate(new InvoicesPage());
            else if (perms.CanAccessServices)
                MainFrame.Navigate(new ServicesPage());
            else if (perms.CanAccessCustomers)
                MainFrame.Navigate(new CustomersPage());
            else if (perms.CanAccessExpenses)
                MainFrame.Navigate(new ExpensesPage());
            else if (perms.CanAccessReports)
                MainFrame.Navigate(new ReportsPage());
            else if (perms.CanAccessAdmin)
                MainFrame.Navigate(new AdminPage());
            else
                MainFrame.Navigate(new UserSettingsPage());
        }

        private void MenuPOS_Click(object sender, RoutedEventArgs e)
        {
            // The `?.` combined with `== true` turns a missing permissions object into false, so
            // every guarded menu item is refused when SessionManager holds no permissions.
            if (CheckPermission(SessionManager.CurrentPermissions?.CanAccessPOS == true, "POS"))
                MainFrame.Navigate(new POSPage());
        }

        private void MenuInvoices_Click(object sender, RoutedEventArgs e)
        {
            if (CheckPermission(SessionManager.CurrentPermissions?.CanAccessInvoices == true, "Invoices"))
                MainFrame.Navigate(new InvoicesPage());
        }

        private void MenuServices_Click(object sender, RoutedEventArgs e)
        {
            if (CheckPermission(SessionManager.CurrentPermissions?.CanAccessServices == true, "Services"))
                MainFrame.Navigate(new ServicesPage());
        }

        private void MenuCustomers_Click(object sender, RoutedEventArgs e)
        {
            if (CheckPermission(SessionManager.CurrentPermissions?.CanAccessCustomers == true, "Customers"))
                MainFrame.Navigate(new CustomersPage());
        }

        private void MenuExpenses_Click(object sender, RoutedEventArgs e)
        {
            if (CheckPermission(SessionManager.CurrentPermissions?.CanAccessExpenses == true, "Expenses"))
                MainFrame.Navigate(new ExpensesPage());
        }

        private void MenuReports_Click(object sender, RoutedEventArgs e)
        {
            if (CheckPermission(SessionManager.CurrentPermissions?.CanAccessReports == true, "Reports"))
                MainFrame.Navigate(new ReportsPage());
        }

        private void MenuAdmin_Click(object sender, RoutedEventArgs e)
        {
            if (CheckPermission(SessionManager.CurrentPermissions?.CanAccessAdmin == true, "Admin Settings"))
                MainFrame.Navigate(new AdminPage());
        }

        private void MenuUserSettings_Click(object sender, RoutedEventArgs e)
        {
            // This page opens without a permission check, like About, so every signed-in user can
            // reach it.
            MainFrame.Navigate(new UserSettingsPage());
        }

        private void MenuExport_Click(object sender, RoutedEventArgs e)
        {
            if (CheckPermission(SessionManager.CurrentPermissions?.CanAccessTools == true, "Export/Import Tools"))
            {
                // The constructor flag is true from the Export menu and false from Import. The
                // window is modal, so this handler waits until it closes.
                var win = new ExportImportWindow(true);
                win.ShowDialog();
            }
        }

        private void MenuImport_Click(object sender, RoutedEventArgs e)
        {
            if (CheckPermission(SessionManager.CurrentPermissions?.CanAccessTools == true, "Export/Import Tools"))
            {
                var win = new ExportImportWindow(false);
                win.ShowDialog();
            }
        }

        private void MenuAbout_Click(object sender, RoutedEventArgs e)
        {
            MainFrame.Navigate(new AboutPage());
        }

        /// <summary>
        /// When the flag is false it shows a warning naming the feature and returns false; callers
        /// navigate only on true.
        /// </summary>
        private bool CheckPermission(bool hasPermission, string featureName)
        {
            if (!hasPermission)
            {
                HandyControl.Controls.MessageBox.Show($"You do not have permission to access {featureName}.\n\nPlease contact your administrator.",
                    "Access Denied",
                    MessageBoxButton.OK,
                    MessageBoxImage.Warning,
                    MessageBoxResult.None);
                return false;
            }
            return true;
        }

        private void MenuLogOff_Click(object sender, RoutedEventArgs e)
        {
            if (MsgBox.Show("Are you sure you want to log off?", "Log Off", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // CurrentUser is nulled and ClearSession is called before leaving, so LoginWindow
                // starts with no signed-in user; its Page_Loaded then empties the back stack.
                SessionManager.CurrentUser = null;
                SessionManager.ClearSession();
                NavigationService.Navigate(new LoginWindow());
            }
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            if (MsgBox.Show("Are you sure you want to exit?", "Exit Application", "Question", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
            {
                // Runs only on a Yes answer and ends the whole application, not only this page.
                System.Windows.Application.Current.Shutdown();
            }
        }

        private void CheckForUpdate_Click(object sender, RoutedEventArgs e)
        {
            var updateDialog = new UpdateApp.MainDialog();
            updateDialog.ShowDialog();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Drops the newest back entry, the page that navigated here, so Back cannot return to
            // the login page.
            if (NavigationService.CanGoBack)
                NavigationService.RemoveBackEntry();
        }
    }
}
