/*
 * Shows a read-only summary of the running build, the signed-in user and the database connection
 * settings, filled in once when the page loads. The close button returns to the previous page in
 * the navigation history.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ServicePOS.Pages
{
    public partial class AboutPage : Page
    {
        public AboutPage()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Each text block is filled from the executing assembly's version, the session's current
        /// user and the saved application settings; nothing is written back.
        /// </summary>
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            // Get app version
            txtVersion.Text = "Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

            txtUsername.Text = SessionManager.CurrentUser.Username;
            txtDatabase.Text = Properties.Settings.Default.DatabaseType;
            // The connection string is split on ';' and read by position: segment 0 is the server,
            // 1 the port and 2 the database, each with its key prefix removed. For
            // "Server=host;Port=p;Database=db" this shows "db", "host" and "p". A missing segment
            // or null string gives an empty field.
            txtDatabaseName.Text = Properties.Settings.Default.MySQLString?.Split(';').ElementAtOrDefault(2)?.Replace("Database=", "") ?? string.Empty;
            txtDatabaseServer.Text = Properties.Settings.Default.MySQLString?.Split(';').ElementAtOrDefault(0)?.Replace("Server=", "") ?? string.Empty;
            txtDatabasePort.Text = Properties.Settings.Default.MySQLString?.Split(';').ElementAtOrDefault(1)?.Replace("Port=", "") ?? string.Empty;

            // An empty saved path is shown as "Not specified." rather than left blank.
            txtSQLitePath.Text = Properties.Settings.Default.SQLitePath == "" ? "Not specified." : Properties.Settings.Default.SQLitePath;
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when there is no earlier page to return to.
            if (NavigationService.CanGoBack)
            {
                NavigationService.GoBack();
            }
        }
    }
}
