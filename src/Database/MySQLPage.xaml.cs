/*
 * Points the application at a MySQL database. The page loads the saved connection string into the
 * form, lists the server's schemas whose names start with posservices, can create or drop such a
 * schema, and saves a chosen one after checking its AppInfo row. Saving takes two steps:
 * btnSave_Click validates the fields and reveals the stackSave confirmation panel, and
 * hypYes_Click runs the check and writes the settings. The changes flag ties create, save and
 * cancel together. Each server call builds its own connection string from the text fields and the
 * password box.
 */
using MySql.Data.MySqlClient;
using ServicePOS.Data;
using ServicePOS.Database;
using ServicePOS.Dialogs;
using System;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ServicePOS.Database
{
    /// <summary>
    /// Interaction logic for MySQLPage.xaml
    /// </summary>
    public partial class MySQLPage : Page
    {
        #region Private area.
        /// <summary>
        /// Set true after a database is created and false after a successful save. While true,
        /// cancel asks whether to save before closing.
        /// </summary>
        bool changes = false;
        #endregion

        public MySQLPage()
        {
            InitializeComponent();
        }
        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(Properties.Settings.Default.MySQLString)) return;
                // Expects the Server, Port, Database and Uid segments in that order, as built by
                // the create and save paths. A string with fewer segments throws, and the
                // exception message is shown. The password is never restored, so it must be
                // retyped.
                string[] parts = Properties.Settings.Default.MySQLString.Split(';');
                if (parts.Length < 1) return;
                txtServer.Text = parts[0].Replace("Server=", "");
                txtPort.Text = parts[1].Replace("Port=", "");
                cmbDB.Items.Add(parts[2].Replace("Database=", ""));
                if (cmbDB.Items.Count > 0) cmbDB.SelectedIndex = 0;
                txtUid.Text = parts[3].Replace("Uid=", "");
                txtPassword.Password = "";
                return;
            }
            catch (Exception ex)
            {
                MsgBox.Show(ex.Message, "Error", MsgIcon.Error);
                return;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Verifica si hay cambios en la entrada.
            if (changes)
            {
                // Answering Yes only opens the save confirmation through btnSave_Click and leaves
                // the window open. Answering No closes the window without saving.
                var result = MsgBox.Show("Save changes?", "Database Tool", "Question", MessageBoxButton.YesNo);
                if (result == MessageBoxResult.Yes)
                {
                    btnSave_Click(sender, e);
                    return;
                }                
                var win = Window.GetWindow(this);  // cierra la ventana actual.
                if (win != null)
                    win.Close();
            }
            else
            {
                // With no pending changes, the button's caption decides the action. After a
                // successful save the caption reads Close, so the window closes instead of
                // navigating back.
                var button = sender as Button;
                var content = button.Content?.ToString();
                
                switch (content)
                {
                    case "Close":
                        {  // cierra la ventana actual.
                            var win = Window.GetWindow(button);
                            if (win != null)
                                win.Close();
                            break;
                        }                       
                    case "Cancel":
                        {  
                            NavigationService?.GoBack(); // regresa a la página anterior sin hacer cambios.
                            break;
                        }                            
                }  
            }
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only checks the fields and reveals the confirmation panel. The actual save runs in
            // SaveMySQLDB when the user confirms.
            if (string.IsNullOrEmpty(txtServer.Text) ||
                    string.IsNullOrEmpty(cmbDB.Text) ||
                    string.IsNullOrEmpty(txtPort.Text) ||
                    string.IsNullOrEmpty(txtUid.Text) ||
                    string.IsNullOrEmpty(txtPassword.Password))
            {
                MsgBox.Show("All fields are required!", "Database", MsgIcon.Info, MessageBoxButton.OK);
                return;
            }
            stackSave.Visibility = Visibility.Visible;
        }
        /// <summary>
        /// Unlike save, this check does not require the user id or a selected database, because the
        /// schema is created from a generated name.
        /// </summary>
        private void btnCreate_Click(object sender, RoutedEventArgs e)
        {
            // Verifica si los campos están vacíos.
            if (string.IsNullOrEmpty(txtServer.Text) ||
                    string.IsNullOrEmpty(txtPort.Text) ||
                    string.IsNullOrEmpty(txtPassword.Password))
            {
                MsgBox.Show("All fields are required!", "Database", MsgIcon.Info, MessageBoxButton.OK);
                return;
            }
            // Muestra mensaje.
            var result = MsgBox.Show("This will create a new database" +
                " or modify the selected one. Continue?",
                "Database", MsgIcon.Question, MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No)
            {
                return;
            }           
            try
            {               
                Mouse.OverrideCursor = Cursors.Wait;
                // Crea una nueva cadena de conexión.
                string serverConnectionString = "Server=" + txtServer.Text + ";Port=" + txtPort.Text +
                    ";Uid=" + txtUid.Text + ";Pwd=" + txtPassword.Password + ";";
                // Crear una nueva base de datos con un nombre único.
                DateTime currentTime = DateTime.Now;
                // The timestamp gives ten digits (day, month, two-digit year, hour, minute), so
                // the name is 22 characters long. Two creations within the same minute produce the
                // same name, and IF NOT EXISTS then reuses the existing schema.
                var name = string.Format("POSServices_{0:ddMMyyHHmm}", currentTime);
                using (var conn = new MySqlConnection(serverConnectionString))
                {
                    conn.Open();
                    using (var cmd = new MySqlCommand($"CREATE DATABASE IF NOT EXISTS `{name}`;", conn))
                    {
                        cmd.ExecuteNonQuery();
                    }
                }
                // Crea una nueva base de datos.
                string connectionString = "Server=" + txtServer.Text +
                    ";Port=" + txtPort.Text + ";Database=" + name +
                    ";Uid=" + txtUid.Text + ";Pwd=" + txtPassword.Password + ";";

                // Almacena la nueva cadena de conexión a la base de datos.
                Properties.Settings.Default.DatabaseType = "MySQL";
                // The settings are written before InitializeDatabase runs, so they already hold
                // the new database name when tables and defaults are created.
                Properties.Settings.Default.MySQLString = connectionString;
                Properties.Settings.Default.Save();
                
                // Crea las tablas y valores por defecto.
                DatabaseManager.InitializeDatabase();
               
                // Muestra el nombre de la nueva base de datos.
                cmbDB.Text = name;

                // Obtiene la lista con las bases de datos disponibles.
                btnGet_Click(sender, e);

                // Selecciona la nueva base de datos.
                cmbDB.SelectedItem = name;

                // Marks the page as changed, so closing from cancel offers to save the new
                // selection.
                changes = true;

                Mouse.OverrideCursor = null;
            }
            catch (Exception ex)
            {
                Mouse.OverrideCursor = null;
                MsgBox.Show(ex.Message, "Database", MsgIcon.Warning, MessageBoxButton.OK);
            }
        }
        private void hypYes_Click(object sender, RoutedEventArgs e)
        {
            SaveMySQLDB();
        }
        private void SaveMySQLDB()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;
                var dbname = cmbDB.Text;
                // Crea una nueva conexión.
                var connectionString = "Server=" + txtServer.Text + ";Port=" + txtPort.Text +
                    ";Database=" + dbname + ";Uid=" + txtUid.Text +
                    ";Pwd=" + txtPassword.Password + "; SslMode=Preferred;";
                // Abre la nueva conexión.
                using var conn = new MySqlConnection(connectionString);
                // The using declaration closes the connection on every path, the catch included.
                conn.Open();

                // Both conditions must match, so a schema with a different AppName or
                // SchemaVersion fails the check. COUNT(*) comes back as a 64-bit integer, hence
                // the long cast.
                using (var cmd = new MySqlCommand("SELECT COUNT(*) FROM AppInfo WHERE " +
                    "AppName = 'EasyServices' AND SchemaVersion = 1;", conn))
                {
                    // The row count must be exactly 1. Duplicate AppInfo rows count as invalid,
                    // and so does no row.
                    var exists = (long)cmd.ExecuteScalar() == 1;

                    if (exists)
                    {
                        if (conn.State == ConnectionState.Open)
                        {
                            Properties.Settings.Default.DatabaseType = "MySQL";
                            Properties.Settings.Default.MySQLString = connectionString;
                            Properties.Settings.Default.Save();
                            changes = false;
                            // Changing the caption switches cancel to its close behaviour.
                            btnCancel.Content = "Close";
                            // oculta el campo con el mensaje de advertencia.
                            stackSave.Visibility = Visibility.Collapsed;
                            txtTip.Text = "Database saved successfully.";
                            txtTip.Visibility = Visibility.Visible;
                            // The continuation runs on the UI synchronization context because it
                            // touches a WPF control. Hiding the tip after one second leaves its
                            // space in the layout reserved.
                            System.Threading.Tasks.Task.Delay(1000).ContinueWith((_) =>
                            {
                                // Ocultar TextBlock.
                                txtTip.Visibility = Visibility.Hidden;
                            }, System.Threading.Tasks.TaskScheduler.FromCurrentSynchronizationContext());
                        }
                    }
                    else
                    {
                        MsgBox.Show("Invalid connection or database!", "Database Tool", MsgIcon.Error, MessageBoxButton.OK);
                    }
                }

                if (conn.State == ConnectionState.Open)
                {
                    conn.Close();
                }
                Mouse.OverrideCursor = null;
            }
            catch (Exception)
            {
                Mouse.OverrideCursor = null;
                // Any failure, such as a refused connection or a missing AppInfo table, lands here
                // with the same generic message.
                MsgBox.Show("Invalid data!\nPlease check and try again.", "Database", MsgIcon.Info, MessageBoxButton.OK);
            }          
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }
        private void hypNo_Click(object sender, RoutedEventArgs e)
        {
            // oculta el campo con el mensaje de advertencia.
            stackSave.Visibility = Visibility.Collapsed;
        }
        private void btnGet_Click(object sender, RoutedEventArgs e)
        {
            GetDBList();
        }
        /// <summary>
        /// Connects without a Database segment, so any existing schema can be listed from
        /// information_schema.
        /// </summary>
        private void GetDBList()
        {
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Consulta SQL para obtener las bases de datos
                var query = "select SCHEMA_NAME from information_schema.SCHEMATA;";

                // Crea una nueva conexión.
                using var conn = new MySqlConnection("Server=" + txtServer.Text +
                        ";Port=" + txtPort.Text + ";Uid=" + txtUid.Text +
                        ";Pwd=" + txtPassword.Password + ";");
                // Crea un nuevo comando.
                using var cmd = new MySqlCommand(query, conn);
                // Abre la nueva conexión.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }

                var dbtable = new DataTable();
                // Rellena la tabla si trae algún resultado.
                using MySqlDataAdapter adapter = new MySqlDataAdapter(cmd);
                adapter.Fill(dbtable);

                // Elimina los resultados anteriores.    
                cmbDB.Items.Clear();

                // Filtra los resultados que coincidan con el prefijo esperado
                for (int i = 0; i < dbtable.Rows.Count; i++)
                {
                    var schemaName = dbtable.Rows[i]["SCHEMA_NAME"].ToString();
                    // The Contains test runs first, so Substring is only reached for names
                    // containing the 11-character word, which are at least 11 characters long. For
                    // example, POSServices_0503241407 is kept, while old_posservices passes
                    // Contains but fails the prefix test.
                    if ((schemaName.ToLower().Contains("posservices"))
                            && (schemaName.Substring(0, 11).ToLower() == "posservices"))
                    {
                        // Muestra los nombres en la ventana.
                        cmbDB.Items.Add(schemaName);
                    }
                }
                Mouse.OverrideCursor = null;
                // When matches exist, the first one is selected. An empty list keeps the combo
                // empty and tells the user to create a database.
                if (cmbDB.Items.Count > 0)
                {
                    cmbDB.SelectedIndex = 0;

                }
                else
                {
                    MsgBox.Show("No database exists.\nPlease create a new database and try again.", "Database", MsgIcon.Info, MessageBoxButton.OK);
                }
            }
            catch (Exception)
            {
                Mouse.OverrideCursor = null;
                // Every failure, including an unreachable server, is reported as a credentials
                // problem.
                MsgBox.Show("Username or password is incorrect.\nPlease check and try again.", "Database", MsgIcon.Info, MessageBoxButton.OK);
            }         
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        /// <summary>
        /// Drops whatever name the combo shows after a Yes/No prompt, then refreshes the list.
        /// </summary>
        private void btnDrop_Click(object sender, RoutedEventArgs e)
        {
            // Muestra el mensaje.
            var result = MsgBox.Show("Drop database '" + cmbDB.Text + "' from server?",
                "Database", MsgIcon.Question, MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No)
            {
                return;
            }           
            try
            {
                Mouse.OverrideCursor = Cursors.Wait;

                // Elimina la base de datos.
                var dropSql = "DROP DATABASE `" + cmbDB.Text.Replace("`", "``") + "`;";

                // Crea una nueva conexión.
                using var conn = new MySqlConnection("Server=" + txtServer.Text + 
                    ";Port=" + txtPort.Text + ";Uid=" + txtUid.Text + 
                    ";Pwd=" + txtPassword.Password + ";");
                // Crea un nuevo comando.
                using var cmd = new MySqlCommand(dropSql, conn);
                // Abre la nueva conexión.
                if (conn.State != ConnectionState.Open)
                {
                    conn.Open();
                }
                
                // Elimina la base de datos.
                cmd.ExecuteNonQuery();               

                // Refresca la lista de bases de datos.
                GetDBList();
            }
            catch (Exception ex)
            {
                MsgBox.Show(ex.Message, "Database", MsgIcon.Info, MessageBoxButton.OK);
            }        
            finally
            {
                Mouse.OverrideCursor = null;
            }
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            var win = Window.GetWindow(this);
            if (win != null)
                win.Close();
        }

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            string url = "https://www.mysql.com/downloads/";
            // UseShellExecute must be true for a URL to be handed to the default handler rather
            // than started as an executable.
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo { FileName = url, UseShellExecute = true });
        }

        private void txtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            // Verifica que el botón pulsado sea Intro.
            if (e.Key == Key.Return)
            {                
                // Enter in the password box fetches the database list, so the user can connect
                // without pressing the Get button.
                GetDBList();
                // Marca el evento como controlado para evitar que se propague.
                e.Handled = true;
            }
        }
    }
}
