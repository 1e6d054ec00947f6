/*
 * First page of the database setup. It preselects a radio button from the saved database type and,
 * on Next, navigates to the MySQL or SQLite page. With no choice made it shows a snackbar message
 * that fades in and fades out after a timeout. Cancel closes the window that hosts the page.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace ServicePOS.Database
{
    public partial class MainDbPage : Page
    {
        private DispatcherTimer _snackbarTimer;
        public MainDbPage()
        {
            InitializeComponent();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            string dbType = Properties.Settings.Default.DatabaseType;
            // An empty setting leaves both buttons unchecked, so the user must choose; an unknown
            // value sets both to false.
            if (!string.IsNullOrEmpty(dbType))
            {
                MySQLRadio.IsChecked = dbType == "MySQL";
                SQLiteRadio.IsChecked = dbType == "SQLite";
            }
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The language is set again before the next page is built.
            HandyControl.Tools.ConfigHelper.Instance.SetLang("en");
            if (MySQLRadio.IsChecked == true)
            {
                NavigationService.Navigate(new MySQLPage());
            }
            else if (SQLiteRadio.IsChecked == true)
            {
                NavigationService.Navigate(new SQLitePage());
            }
            else
            {
                ShowSnackbar("Please select your preferred database.");
            }
        }
        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            var window = Window.GetWindow(this);
            // GetWindow returns null when the page is not inside a window, which the
            // null-conditional call skips.
            window?.Close();
        }
        public void ShowSnackbar(string message, int milliseconds = 3000)
        {
            SnackbarText.Text = message;
            Snackbar.Visibility = Visibility.Visible;
            // Fades in from fully transparent over 200 ms.
            Snackbar.BeginAnimation(OpacityProperty, new DoubleAnimation(0, 1, TimeSpan.FromMilliseconds(200)));
            // Stopping the earlier timer keeps an older message's tick from hiding this one early.
            // For example, a second call 2 s after the first gets its own full 3 s.
            _snackbarTimer?.Stop();
            _snackbarTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(milliseconds) };
            _snackbarTimer.Tick += (s, e) =>
            {
                // Stopping here makes the timer fire only once per message.
                _snackbarTimer.Stop();
                // Visibility is collapsed once the fade-out has run, so the fade is seen.
                var fadeOut = new DoubleAnimation(1, 0, TimeSpan.FromMilliseconds(200));
                fadeOut.Completed += (_, _) => Snackbar.Visibility = Visibility.Collapsed;
                Snackbar.BeginAnimation(OpacityProperty, fadeOut);
            };
            _snackbarTimer.Start();
        }
    }
}
