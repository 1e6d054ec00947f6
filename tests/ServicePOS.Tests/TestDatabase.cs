/*
 * Builds one throwaway database for each test class that uses it as a fixture: either a SQLite
 * file in the temp folder or a new schema on a local MariaDB server. xUnit creates each fixture
 * once for its class and disposes it after the class's last test. Settings.Default and
 * DatabaseManager's _dbType are static, so the assembly attribute below turns off parallel runs;
 * two classes running at once would point the services at each other's database.
 */
using System;
using System.IO;
using System.Reflection;
using MySql.Data.MySqlClient;
using ServicePOS.Data;
using ServicePOS.Properties;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ServicePOS.Tests
{
    /// <summary>
    /// A fresh database for one test class, built by the program's own DatabaseManager steps
    /// (those that load without WPF). Use() points Settings.Default at it before each test.
    /// </summary>
    public abstract class TestDatabase : IDisposable
    {
        /// <summary>
        /// Use runs first so that Settings.Default names this database before any step runs. Next,
        /// _dbType is set by reflection to this fixture's type. Then the four steps run in order:
        /// the tables first, then the default company, settings and expense categories that fill
        /// them. If a step or the field is renamed in DatabaseManager, the lookup returns null and
        /// the fixture's constructor throws.
        /// </summary>
        protected void CreateSchema(DatabaseManager.DatabaseType type)
        {
            Use();
            typeof(DatabaseManager).GetField("_dbType", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, type);
            foreach (var step in new[] { "CreateTables", "CreateDefaultCompany", "InsertDefaultSettings", "CreateDefaultExpenseCategories" })
                typeof(DatabaseManager).GetMethod(step, BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static).Invoke(null, null);
        }

        public abstract void Use();

        public abstract void Dispose();
    }

    public sealed class SqliteDatabase : TestDatabase
    {
        /// <summary>
        /// The Guid keeps the files of different fixtures and different runs apart.
        /// </summary>
        private readonly string _path = Path.Combine(Path.GetTempPath(), $"servicepos-test-{Guid.NewGuid():N}.db");

        public SqliteDatabase()
        {
            CreateSchema(DatabaseManager.DatabaseType.SQLite);
        }

        public override void Use()
        {
            Settings.Default.DatabaseType = "SQLite";
            Settings.Default.SQLitePath = _path;
            Settings.Default.SQLiteString = $"Data Source={_path};Version=3;";
        }

        public override void Dispose()
        {
            // Pooled connections can hold the file open; clearing the pools first lets File.Delete
            // remove it, which fails on Windows while a handle is still open.
            System.Data.SQLite.SQLiteConnection.ClearAllPools();
            File.Delete(_path);
        }
    }

    /// <summary>
    /// A new schema on the MariaDB server that tests/run.sh starts on this machine.
    /// </summary>
    public sealed class MariaDbDatabase : TestDatabase
    {
        /// <summary>
        /// This string has no Database= part, so its connections reach the server itself, as CREATE
        /// DATABASE and DROP DATABASE need; Use adds the database name.
        /// </summary>
        private const string Server = "Server=127.0.0.1;Port=3306;Uid=servicepos;Pwd=servicepos;";
        /// <summary>
        /// servicepos_test_ plus 32 hex digits makes 48 characters, which is within MySQL's
        /// 64-character name limit and needs no quoting in the SQL below.
        /// </summary>
        private readonly string _name = $"servicepos_test_{Guid.NewGuid():N}";

        public MariaDbDatabase()
        {
            // The schema has to exist before CreateSchema's steps connect to it.
            Execute($"CREATE DATABASE {_name}");
            CreateSchema(DatabaseManager.DatabaseType.MySQL);
        }

        public override void Use()
        {
            Settings.Default.DatabaseType = "MySQL";
            Settings.Default.MySQLString = Server + $"Database={_name};";
        }

        public override void Dispose()
        {
            Execute($"DROP DATABASE IF EXISTS {_name}");
        }

        private static void Execute(string sql)
        {
            // Each statement gets a new connection, which is closed when the statement is done.
            using (var conn = new MySqlConnection(Server))
            {
                conn.Open();
                using (var cmd = new MySqlCommand(sql, conn))
                    cmd.ExecuteNonQuery();
            }
        }
    }
}
