/*
 * Forwards each call to the MySQL or SQLite helper, chosen by the DatabaseType setting. The
 * setting is read on every call, so a change takes effect at once. It must equal "MySQL" or
 * "SQLite" exactly, case included. Any other value shows a message box, and the method then
 * returns nothing, null or zero.
 */
using ServicePOS.Dialogs;
using System;
using System.Data;

namespace ServicePOS.Database
{
    public static class DoSql
    {
        public static void ExecuteNonQuery(string sqlCommand)
        {
            if (Properties.Settings.Default.DatabaseType == "MySQL")
            {
                DoMySQL.ExecuteNonQuery(sqlCommand);
            }
            else if (Properties.Settings.Default.DatabaseType == "SQLite")
            {
                DoSQLite.ExecuteNonQuery(sqlCommand);
            }
            else
            {
                // Nothing is thrown for an unknown type, unlike backend failures, which the
                // backends rethrow, so the caller goes on.
                MsgBox.Show("Please check the database type.", "Database Tool", "Error");
            }
        }
        public static DataTable ExecuteReader(string sqlCommand)
        {
            if (Properties.Settings.Default.DatabaseType == "MySQL")
            {
                return DoMySQL.ExecuteReader(sqlCommand);
            }
            if (Properties.Settings.Default.DatabaseType == "SQLite")
            {
                return DoSQLite.ExecuteReader(sqlCommand);
            }
            MsgBox.Show("Please check the database type.", "Database Tool", "Error");
            return null;
        }
        public static T ExecuteScalar<T>(string sqlCommand)
        {
            if (Properties.Settings.Default.DatabaseType == "MySQL")
            {
                return DoMySQL.ExecuteScalar<T>(sqlCommand);
            }
            if (Properties.Settings.Default.DatabaseType == "SQLite")
            {
                return DoSQLite.ExecuteScalar<T>(sqlCommand);
            }
            MsgBox.Show("Please check the database type.", "Database Tool", "Error");
            // The same zero fallback as the backends: 0 for numeric T, "0" for string.
            return (T)Convert.ChangeType(0d, typeof(T));
        }
        public static void CloseConnection()
        {
            if (Properties.Settings.Default.DatabaseType == "MySQL")
            {
                DoMySQL.CloseConnection();
            }
            // This is a separate if rather than else if, but the two values differ, so at most one
            // backend runs. For an unknown type nothing happens and no message is shown.
            if (Properties.Settings.Default.DatabaseType == "SQLite")
            {
                DoSQLite.CloseConnection();
            }
        }
    }
}
