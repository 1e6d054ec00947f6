/*
 * Runs one SQL string against MySQL with a new connection per call, built from the MySQLString
 * setting and closed again before returning. The three methods handle failure differently:
 * ExecuteNonQuery passes the exception up, ExecuteReader shows a message box and returns null, and
 * ExecuteScalar returns zero converted to the requested type.
 */
using MySql.Data.MySqlClient;
using ServicePOS.Dialogs;
using System;
using System.Data;
using System.Windows.Input;

namespace ServicePOS.Database
{
    internal static class DoMySQL
    {
        /// <summary>
        /// Any error from opening the connection or running the statement reaches the caller, after
        /// the finally block has closed the connection.
        /// </summary>
        public static void ExecuteNonQuery(string sqlCommand)
        {
            using (MySqlConnection connection = new MySqlConnection(Properties.Settings.Default.MySQLString))
            {
                using (MySqlCommand command = new MySqlCommand(sqlCommand, connection))
                {
                    try
                    {
                        // A connection created just above starts closed, so this opens it on every
                        // call.
                        if (connection.State != ConnectionState.Open)
                        {
                            connection.Open();
                        }
                        command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        // The caller shows the failure, so it does not go on as if the data were saved.
                        throw;
                    }
                    finally
                    {
                        // Closing happens here even when the exception is rethrown, before the
                        // using block disposes the connection.
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// The adapter loads the whole result into a DataTable in memory. Any failure gives null
        /// instead of an exception, so callers must check for null before reading rows.
        /// </summary>
        public static DataTable ExecuteReader(string sqlCommand)
        {
            using (MySqlConnection connection = new MySqlConnection(Properties.Settings.Default.MySQLString))
            {
                using (MySqlCommand command = new MySqlCommand(sqlCommand, connection))
                {
                    try
                    {
                        if (connection.State != ConnectionState.Open)
                        {
                            connection.Open();
                        }
                        DataTable dt = new DataTable();
                        MySqlDataAdapter sda = new MySqlDataAdapter(command);
                        sda.Fill(dt);
                        return dt;
                    }
                    catch (Exception)
                    {
                        // Clears any wait cursor a caller set, so the message box is not shown
                        // under a busy cursor.
                        Mouse.OverrideCursor = null;
                        // This same text is shown for every exception caught here, whatever its
                        // cause.
                        MsgBox.Show("No database is attached.\nPlease select a valid database or create a new one.", "Database Error", "Error");
                        return null;
                    }
                    finally
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Converts the first column of the first row to T, e.g. SELECT COUNT(*) returning the long
        /// 5 with T = int gives 5. For a value type T, no row or a NULL result makes the conversion
        /// throw, which also ends in the zero result below.
        /// </summary>
        public static T ExecuteScalar<T>(string sqlCommand)
        {
            using (MySqlConnection connection = new MySqlConnection(Properties.Settings.Default.MySQLString))
            {
                using (MySqlCommand command = new MySqlCommand(sqlCommand, connection))
                {
                    try
                    {
                        if (connection.State != ConnectionState.Open)
                        {
                            connection.Open();
                        }
                        return (T)Convert.ChangeType(command.ExecuteScalar(), typeof(T));
                    }
                    catch (Exception)
                    {
                        // A failed query therefore looks the same as a real zero: T = int gives 0,
                        // T = string gives "0".
                        return (T)Convert.ChangeType(0, typeof(T));
                    }
                    finally
                    {
                        if (connection.State == ConnectionState.Open)
                        {
                            connection.Close();
                        }
                    }
                }
            }
        }
        public static void CloseConnection()
        {
            using (MySqlConnection connection = new MySqlConnection(Properties.Settings.Default.MySQLString))
            {
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }
    }
}
