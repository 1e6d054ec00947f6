/*
 * Points the application at a SQLite database file. The user can browse to a .db file, create a
 * new database through DatabaseManager, or save the chosen path after checking that it holds an
 * AppInfo row. As on the MySQL page, saving reveals a confirmation panel first, and a successful
 * save turns cancel into a Close button that offers to restart the application.
 */
using Microsoft.Win32;
using ServicePOS.Data;
using ServicePOS.Dialogs;
using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace ServicePOS.Database
{
    /// <summary>
    /// Interaction logic for SQLitePage.xaml
    /// </summary>
    public partial class SQLitePage : Page
    {
        public SQLitePage()
        {
            InitializeComponent();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                txtDB.Text = Properties.Settings.Default.SQLitePath;
            }
            catch (Exception ex)
            {
                MsgBox.Show(ex.Message, "Error", MsgIcon.Error);
            }
        }

        private void btnOpen_Click(object sender, RoutedEventArgs e)
        {
            // Abre la ventana para seleccionar la ruta de la base de datos de SQLite.
            var op = new OpenFileDialog();
            //startup path
            string initialDirectory = Environment.ExpandEnvironmentVariables(@"%AppData%\EasyServices\Database\");
            // The folder is created so the file dialog can open there even on first use.
            if (!Directory.Exists(initialDirectory))
            {
                Directory.CreateDirectory(initialDirectory);

            }
            op.InitialDirectory = initialDirectory;
            op.Filter = "SQLite Database|*.db";
            if (op.ShowDialog() == true)
            {
                txtDB.Text = op.FileName;
            }
        }

        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            
            Properties.Settings.Default.DatabaseType = "SQLite";
            // The connection string is emptied before InitializeDatabase runs. The path shown
            // afterwards is whatever SQLitePath holds once initialization finishes.
            Properties.Settings.Default.SQLiteString = string.Empty;
            Properties.Settings.Default.Save();

            // Crea las tablas y valores por defecto.
            DatabaseManager.InitializeDatabase();

            // Muestra la ruta de la base de datos.
            txtDB.Text = Properties.Settings.Default.SQLitePath;

            // Muestra las credenciales de acceso.
            MsgBox.Show("New username: 'admin' and password 'admin123'\ncreated successfully.", "Info", MsgIcon.Info, MessageBoxButton.OK);            
            // Clears the static flag on LoginWindow after the credentials have been shown here.
            LoginWindow.showCredentialMessage = false;

        }
        private void hypYes_Click(object sender, RoutedEventArgs e)
        {
            // Revalidates here because the path can be edited between pressing save and
            // confirming.
            if (string.IsNullOrEmpty(txtDB.Text))
            {
                MsgBox.Show("The path field is required!", "Database", MsgIcon.Warning, MessageBoxButton.OK);
                return;
            }
            if (!IsCorrectDatabase(txtDB.Text))
            {
                ShowErrorMessage();
                return;
            }
            // Almacena la ruta de la nueva base de datos.
            Properties.Settings.Default.SQLitePath = txtDB.Text;
            Properties.Settings.Default.DatabaseType = "SQLite";
            // SQLitePath keeps the bare path for display, while SQLiteString holds the full
            // connection string built from it.
            Properties.Settings.Default.SQLiteString = "Data Source = " + txtDB.Text + "; Version = 3;";
            Properties.Settings.Default.Save();

            stackSave.Visibility = Visibility.Collapsed;
            btnCancel.Content = "Close";
        }
        private void hypNo_Click(object sender, RoutedEventArgs e)
        {
            // oculta el campo con el mensaje de advertencia.
            stackSave.Visibility = Visibility.Collapsed;
        }
        /// <summary>
        /// Checks the path and the database before revealing the confirmation panel. An invalid
        /// file shows the inline error area instead.
        /// </summary>
        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(txtDB.Text))
            {
                MsgBox.Show("The path field is required!", "Database Tool", "Information", MessageBoxButton.OK);
                return;
            }
            if (!IsCorrectDatabase(txtDB.Text))
            {
                ShowErrorMessage();
                return;
            }
            stackSave.Visibility = Visibility.Visible;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            var content = button.Content?.ToString();   
            switch (content)
            {
                case "Close":
                    {
                        // Settings saved here only take effect after a restart, so Close offers
                        // one. Declining closes the window.
                        var result = MsgBox.Show("The changes will take effect after restarting the application." +
                           " Restart now?", "Database", "Question", MessageBoxButton.YesNo);
                        if (result == MessageBoxResult.Yes)
                        {
                            RestartApplication();
                        }
                        else
                        {
                            var win = Window.GetWindow(button);
                            if (win != null)
                                win.Close();
                        }
                        break;
                    }
                case "Cancel":
                    {
                        NavigationService?.GoBack();
                        break;
                    }

            }            
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            HideErrorMessage();
        }
        private void ShowErrorMessage()
        {
            // Ajusta la vista.
            borderError.Visibility = Visibility.Visible;
            stackError.Visibility = Visibility.Visible;
        }

        private void HideErrorMessage()
        {
            // Ajusta la vista.
            borderError.Visibility = Visibility.Collapsed;
            stackError.Visibility = Visibility.Collapsed;
        }

        private void RestartApplication()
        {
            // Starts a new instance of the same executable before shutting this one down.
            Process.Start(Process.GetCurrentProcess().MainModule.FileName);
            System.Windows.Application.Current.Shutdown();
        }

        private bool IsCorrectDatabase(string filePath)
        {
            // Crear conexión a la base de datos.
            try
            {
                // Opened read-only so the check cannot modify the file. The file is accepted when
                // its first EasyServices row has SchemaVersion 1 or higher. A missing row gives
                // null, and any exception, such as a non-SQLite file or a missing table, yields
                // false.
                using (SQLiteConnection conn = new SQLiteConnection("Data Source=" + filePath + ";Read Only=True;"))
                {
                    conn.Open();
                    using (SQLiteCommand cmd = new SQLiteCommand(@"SELECT SchemaVersion FROM AppInfo 
                        WHERE AppName='EasyServices';", conn))
                    {
                        object result = cmd.ExecuteScalar();
                        return result != null && Convert.ToInt32(result) >= 1;
                    }
                }
            }
            catch
            {
                return false;
            }
        }
       
    }
}
