/*
 * Runs SQL strings against a SQLite file, opening a new connection per call from a connection
 * string built each time from the stored path and password. ExecuteNonQuery and TruncateTable pass
 * errors to the caller. ExecuteReader and ExecuteScalar show the exception's message in a box and
 * return null or zero instead. TruncateTable empties a table and resets its AUTOINCREMENT counter
 * in one command.
 */
using ServicePOS.Dialogs;
using System;
using System.Data;
using System.Data.SQLite;

namespace ServicePOS.Database
{
    internal static class DoSQLite
    {
        /// <summary>
        /// Read once, when the class is first used, so a later change to the SQLitePath setting is
        /// not seen until the process restarts.
        /// </summary>
        static string path = Properties.Settings.Default.SQLitePath;
        /// <summary>
        /// The connection strings below add a Password key only when pass is not empty.
        /// </summary>
        static string pass = string.Empty;
        public static void ExecuteNonQuery(string sqlCommand)
        {
            // For a path of shop.db and no password this gives "Data Source = shop.db; Version =
            // 3;".
            string connStr = pass != "" ? "Data Source = " + path + "; Version = 3; Password=" + pass + ";" : "Data Source = " + path + "; Version = 3;";
            using (SQLiteConnection connection = new SQLiteConnection(connStr))
            {
                using (SQLiteCommand command = new SQLiteCommand(sqlCommand, connection))
                {
                    try
                    {
                        if (connection.State != ConnectionState.Open)
                        {
                            connection.Open();
                        }
                        // There is no finally here; disposing the connection at the end of the
                        // using block closes it, also when the exception is rethrown.
                        command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        // The caller shows the failure, so it does not go on as if the data were saved.
                        throw;
                    }

                }
            }
        }
        /// <summary>
        /// Fills a DataTable with the whole result. On failure it shows the exception's own message
        /// and returns null, so callers must check for null.
        /// </summary>
        public static DataTable ExecuteReader(string sqlCommand)
        {
            string connStr = pass != "" ? "Data Source = " + path + "; Version = 3; Password=" + pass + ";" : "Data Source = " + path + "; Version = 3;";
            using (SQLiteConnection connection = new SQLiteConnection(connStr))
            {
                using (SQLiteCommand command = new SQLiteCommand(sqlCommand, connection))
                {
                    try
                    {
                        if (connection.State != ConnectionState.Open)
                        {
                            connection.Open();
                        }
                        DataTable dt = new DataTable();
                        SQLiteDataAdapter sda = new SQLiteDataAdapter(command);
                        sda.Fill(dt);
                        return dt;
                    }
                    catch (Exception ex)
                    {
                        MsgBox.Show(ex.Message, "Database Error", "Error");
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
        public static T ExecuteScalar<T>(string sqlCommand)
        {
            string connStr = pass != "" ? "Data Source = " + path + "; Version = 3; Password=" + pass + ";" : "Data Source = " + path + "; Version = 3;";
            using (SQLiteConnection connection = new SQLiteConnection(connStr))
            {
                using (SQLiteCommand command = new SQLiteCommand(sqlCommand, connection))
                {
                    try
                    {
                        if (connection.State != ConnectionState.Open)
                        {
                            connection.Open();
                        }
                        // System.Data.SQLite returns COUNT(*) as a long, so with T = int a count
                        // of 7 converts to 7. For a value type T, no row or a NULL result makes
                        // the conversion throw and lands in the catch.
                        return (T)Convert.ChangeType(command.ExecuteScalar(), typeof(T));
                    }
                    catch (Exception ex)
                    {
                        MsgBox.Show(ex.Message, "Database Error", "Error");
                        // 0d is a double; converted to int it gives 0, and to string it gives "0".
                        return (T)Convert.ChangeType(0d, typeof(T));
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
        /// Deleting the table's row in sqlite_sequence resets its AUTOINCREMENT counter, so ids of
        /// new rows start again from 1. Both statements run in one command.
        /// </summary>
        public static void TruncateTable(string tableName)
        {
            string connStr = pass != "" ? "Data Source = " + path + "; Version = 3; Password=" + pass + ";" : "Data Source = " + path + "; Version = 3;";
            // A table name cannot be a parameter, so it is quoted as an identifier with inner
            // double quotes doubled: my"t becomes "my""t". A null name becomes "", and its DBNull
            // parameter matches no sequence row, since name = NULL is never true.
            string sqlCommand = "DELETE FROM \"" + (tableName ?? string.Empty).Replace("\"", "\"\"") + "\"; DELETE FROM sqlite_sequence WHERE name = @name;";
            using (SQLiteConnection connection = new SQLiteConnection(connStr))
            {
                using (SQLiteCommand command = new SQLiteCommand(sqlCommand, connection))
                {
                    // The name in sqlite_sequence is compared as a value, so it is passed as a
                    // parameter.
                    command.Parameters.AddWithValue("@name", (object)tableName ?? DBNull.Value);
                    try
                    {
                        if (connection.State != ConnectionState.Open)
                        {
                            connection.Open();
                        }
                        command.ExecuteNonQuery();
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    
                }
            }
        }
        //code to close database connections
        public static void CloseConnection()
        {
            string connStr = pass != "" ? "Data Source = " + path + "; Version = 3; Password=" + pass + ";" : "Data Source = " + path + "; Version = 3;";
            using (SQLiteConnection connection = new SQLiteConnection(connStr))
            {
                if (connection.State == ConnectionState.Open)
                {
                    connection.Close();
                }
            }
        }

    }
}
