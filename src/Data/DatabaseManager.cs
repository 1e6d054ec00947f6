/*
 * Sets up and serves the application's database, which is either a local SQLite file or a MySQL
 * server, chosen by the saved DatabaseType setting. InitializeDatabase settles the backend and
 * connection string, creating a new SQLite file when none is configured or the configured file is
 * gone. It then runs the schema and seed steps in a fixed order: tables first, then the default
 * admin user and AppInfo row, the company, settings and expense categories. Each step opens its
 * own connection through GetConnection, which rebuilds it from the saved settings on every call. A
 * failure in any step ends in ResetDB, which reverts the saved settings to an empty SQLite setup
 * so the next start builds a fresh database.
 */
using MySql.Data.MySqlClient;
using System;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using System.Windows.Input;
using ServicePOS.Dialogs;
using ServicePOS.Helpers;

namespace ServicePOS.Data {
    /// <summary>
    /// Static, so the backend type, connection string and error counter are shared by the whole
    /// process; InitializeDatabase must run before anything that relies on _dbType.
    /// </summary>
    public static class DatabaseManager {
        /// <summary>
        /// Set by InitializeDatabase to the string of the chosen backend; connections themselves
        /// are built by GetConnection from the saved settings, not from this field.
        /// </summary>
        private static string _connectionString;
        /// <summary>
        /// Picks the SQL dialect in CreateTables and the last-insert function in CreateDefaultUser;
        /// only InitializeDatabase assigns it.
        /// </summary>
        private static DatabaseType _dbType;
        /// <summary>
        /// Counts how many times ResetDB has shown its warning; it goes from 0 to 1 and no further,
        /// so the message appears once per process.
        /// </summary>
        private static int countError;

        public static void InitializeDatabase() {
            // Initialize database settings from config
            string dbTypeStr = Properties.Settings.Default.DatabaseType;
            // Any value other than empty or exactly "SQLite" selects MySQL; the comparison is
            // case-sensitive, so a stored "sqlite" counts as MySQL.
            _dbType = string.IsNullOrEmpty(dbTypeStr) || dbTypeStr == "SQLite" ? DatabaseType.SQLite : DatabaseType.MySQL;
            // The other readers of the setting take only "SQLite" as SQLite, so an empty type is set to it.
            if (_dbType == DatabaseType.SQLite) Properties.Settings.Default.DatabaseType = "SQLite";
            // Check current connection strings
            if (_dbType == DatabaseType.SQLite) {
                string currentSQLiteString = Properties.Settings.Default.SQLiteString;
                string dataSource = null;
                if (!string.IsNullOrWhiteSpace(currentSQLiteString)) {
                    // The builder parses the stored string to pull out the file path held under
                    // Data Source.
                    dataSource = new SQLiteConnectionStringBuilder(currentSQLiteString).DataSource;
                    // File not exist
                    if (!File.Exists(dataSource)) {
                        // The stale string is cleared and saved before a replacement is made, so
                        // the settings stop pointing at the missing file even if creation below
                        // fails.
                        Properties.Settings.Default.SQLiteString = string.Empty;
                        Properties.Settings.Default.Save();
                        // Nulling the local copy sends control into the create branch below.
                        currentSQLiteString = null;
                    }
                }
                if (string.IsNullOrWhiteSpace(currentSQLiteString)) {
                    // If no existing SQLite database, create a new one
                    string appDataFolder = Environment.ExpandEnvironmentVariables(@"%AppData%\EasyServices\Database\");
                    // %AppData% expands to the user's roaming profile folder; CreateDirectory
                    // builds all the nested folders in one call.
                    if (!Directory.Exists(appDataFolder)) {
                        Directory.CreateDirectory(appDataFolder);
                    }
                    // Only set SQLite path if not already configured
                    var newDataName = $"POSServices_{DateTime.Now:ddMMyyHHmmss}.db";
                    // The name carries day, month, two-digit year, hour, minute and second, so two
                    // databases made in different seconds get different files.
                    dataSource = Path.Combine(appDataFolder, newDataName);
                    // CreateFile makes an empty file that SQLite opens as a new database; the
                    // tables are added later by CreateTables.
                    SQLiteConnection.CreateFile(dataSource);
                    // Version=3 selects the SQLite 3 file format.
                    _connectionString = $"Data Source={dataSource};Version=3;";
                    Properties.Settings.Default.SQLiteString = _connectionString;
                    Properties.Settings.Default.SQLitePath = dataSource;
                    // Saved here because GetConnection reads the settings, so CreateTables and the
                    // seed steps open this new file.
                    Properties.Settings.Default.Save();
                }
                else {
                    _connectionString = currentSQLiteString;
                }
            }
            else {
                // The MySQL string is taken as stored; a bad or unreachable server surfaces when
                // CreateTables opens a connection, and that ends in ResetDB.
                _connectionString = Properties.Settings.Default.MySQLString;
            }
            // Tables must exist before the seed steps, since each seed step first counts rows in
            // its table.
            try {
                CreateTables();
                CreateDefaultUser();
                CreateDefaultCompany();
                InsertDefaultSettings();
                CreateDefaultExpenseCategories();
            }
            catch (Exception) {
                // The first four steps catch their own errors and call ResetDB themselves, so this
                // catch receives failures from CreateDefaultExpenseCategories, which has no
                // handler, or from a ResetDB call that throws.
                ResetDB();
            }
        }

        /// <summary>
        /// Returns an unopened connection built fresh from the saved settings; callers open and
        /// dispose it, as each caller in this class does with using.
        /// </summary>
        public static IDbConnection GetConnection() {
            // An empty type means SQLite, as InitializeDatabase reads it.
            if (string.IsNullOrEmpty(Properties.Settings.Default.DatabaseType) || Properties.Settings.Default.DatabaseType == "SQLite") {
                return new SQLiteConnection(Properties.Settings.Default.SQLiteString);
            }
            return new MySqlConnection(Properties.Settings.Default.MySQLString);
        }

        /// <summary>
        /// Every statement uses CREATE TABLE IF NOT EXISTS, so running it on each start is
        /// harmless, but a table that already exists keeps its old columns and won't gain new ones
        /// from here.
        /// </summary>
        private static void CreateTables() {
            try {
                var dbType = _dbType;
                // On SQLite the default is the local date alone, with no time; on MySQL it is a
                // DATETIME holding the current date and time.
                string dateTimeNow = dbType == DatabaseType.SQLite ? "DATE DEFAULT (date('now', 'localtime'))" : "DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP";
                // Used for the UNIQUE columns Username, InvoiceNumber and SettingKey, because
                // MySQL can't put a UNIQUE index on a TEXT column without a prefix length.
                string columnType = dbType == DatabaseType.SQLite ? "TEXT" : "VARCHAR(255)";
                // Used for Role and Status, which carry literal defaults, and MySQL accepts
                // literal defaults on VARCHAR.
                string shortTextType = dbType == DatabaseType.SQLite ? "TEXT" : "VARCHAR(20)";

                // One connection and one command are reused for all tables by replacing
                // CommandText before each ExecuteNonQuery.
                using (IDbConnection connection = GetConnection()) {
                    connection.Open();
                    using (IDbCommand command = connection.CreateCommand()) {
                        // AppInfo table
                        command.CommandText = @"
                        CREATE TABLE IF NOT EXISTS AppInfo (
				            AppName TEXT,
				            SchemaVersion INTEGER
			            );";
                        // AppInfo has no key; CreateDefaultUser keeps it at a single row holding
                        // the name and schema version.
                        command.ExecuteNonQuery();

                        // Users table
                        command.CommandText = $@"
                        CREATE TABLE IF NOT EXISTS Users (
                            Id INTEGER PRIMARY KEY {(dbType == DatabaseType.SQLite ? "AUTOINCREMENT" : "AUTO_INCREMENT")},
                            Username {columnType} NOT NULL UNIQUE,
                            PasswordHash TEXT NOT NULL,
                            SecurityQuestion TEXT,
                            SecurityAnswer TEXT,
                            IsActive INTEGER DEFAULT 1,
                            Role {shortTextType} DEFAULT 'User',
                            CreatedDate {dateTimeNow}
                        )";
                        // Username is UNIQUE, so a second account with the same name fails on
                        // insert; new rows default to IsActive 1 and Role 'User'.
                        command.ExecuteNonQuery();

                        // Company table
                        command.CommandText = $@"
                        CREATE TABLE IF NOT EXISTS Company (
                            Id INTEGER PRIMARY KEY {(dbType == DatabaseType.SQLite ? "AUTOINCREMENT" : "AUTO_INCREMENT")},
                            Name TEXT NOT NULL,
                            InvoiceType TEXT NOT NULL,
                            Logo {(dbType == DatabaseType.SQLite ? "BLOB" : "MEDIUMBLOB")},
                            VATNumber TEXT,
                            CRNumber TEXT,
                            BranchNumber TEXT,
                            Address TEXT,
                            Contact TEXT,
                            Note TEXT
                        )";
                        // MEDIUMBLOB is used on MySQL because plain BLOB there stops at 64 KB,
                        // while MEDIUMBLOB holds up to 16 MB.
                        command.ExecuteNonQuery();

                        // Customers table
                        command.CommandText = $@"
                        CREATE TABLE IF NOT EXISTS Customers (
                            Id INTEGER PRIMARY KEY {(dbType == DatabaseType.SQLite ? "AUTOINCREMENT" : "AUTO_INCREMENT")},
                            Name TEXT NOT NULL,
                            Phone TEXT,
                            Email TEXT,
                            Address TEXT,
                            CreatedDate {dateTimeNow}
                        )";
                        command.ExecuteNonQuery();

                        // Services table
                        command.CommandText = $@"
                        CREATE TABLE IF NOT EXISTS Services (
                            Id INTEGER PRIMARY KEY {(dbType == DatabaseType.SQLite ? "AUTOINCREMENT" : "AUTO_INCREMENT")},
                            Name TEXT NOT NULL,
                            Description TEXT,
                            Price REAL NOT NULL,
                            IsActive INTEGER DEFAULT 1
                        )";
                        command.ExecuteNonQuery();

                        // Invoices table
                        command.CommandText = $@"
                        CREATE TABLE IF NOT EXISTS Invoices (
                            Id INTEGER PRIMARY KEY {(dbType == DatabaseType.SQLite ? "AUTOINCREMENT" : "AUTO_INCREMENT")},
                            InvoiceNumber {columnType} NOT NULL UNIQUE,
                            CustomerId INTEGER,
                            IssueDate {dateTimeNow},
                            SubTotal REAL NOT NULL,
                            DiscountAmount REAL DEFAULT 0,
                            TaxAmount REAL DEFAULT 0,
                            Total REAL NOT NULL,
                            Notes TEXT,
                            UserId INTEGER,
                            Status {shortTextType} DEFAULT 'Valid',
                            FOREIGN KEY(CustomerId) REFERENCES Customers(Id),
                            FOREIGN KEY(UserId) REFERENCES Users(Id)
                        )";
                        // Invoices reference Customers and Users, which are created above; MySQL
                        // needs a referenced table to exist when the foreign key is declared, so
                        // this order must hold.
                        command.ExecuteNonQuery();

                        // InvoiceItems table
                        command.CommandText = $@"
                        CREATE TABLE IF NOT EXISTS InvoiceItems (
                            Id INTEGER PRIMARY KEY {(dbType == DatabaseType.SQLite ? "AUTOINCREMENT" : "AUTO_INCREMENT")},
                            InvoiceId INTEGER NOT NULL,
                            ServiceId INTEGER,
                            ServiceName TEXT NOT NULL,
                            Description TEXT,
                            Quantity REAL DEFAULT 1,
                            UnitPrice REAL NOT NULL,
                            DiscountPercent REAL DEFAULT 0,
                            TaxPercent REAL DEFAULT 0,
                            Total REAL NOT NULL,
                            FOREIGN KEY(InvoiceId) REFERENCES Invoices(Id),
                            FOREIGN KEY(ServiceId) REFERENCES Services(Id)
                        )";
                        // ServiceName is NOT NULL while ServiceId may be null, so an item row
                        // holds its own name text apart from any Services row.
                        command.ExecuteNonQuery();

                        // AppSettings table
                        command.CommandText = $@"
                        CREATE TABLE IF NOT EXISTS AppSettings (
                            Id INTEGER PRIMARY KEY {(dbType == DatabaseType.SQLite ? "AUTOINCREMENT" : "AUTO_INCREMENT")},
                            SettingKey {columnType} NOT NULL UNIQUE,
                            SettingValue TEXT
                        )";
                        // SettingKey is UNIQUE, and it is the column GetSetting and SetSetting
                        // look rows up by.
                        command.ExecuteNonQuery();

                        // ExpenseCategories table
                        command.CommandText = $@"
                            CREATE TABLE IF NOT EXISTS ExpenseCategories (
                                CategoryID INTEGER PRIMARY KEY {(dbType == DatabaseType.SQLite ? "AUTOINCREMENT" : "AUTO_INCREMENT")},
                                CategoryName TEXT NOT NULL,
                                ExpenseGroup TEXT NOT NULL
                            )";
                        // ExpenseCategories must come before Expenses, whose CategoryID references
                        // it.
                        command.ExecuteNonQuery();

                        // Expenses table
                        command.CommandText = $@"
                            CREATE TABLE IF NOT EXISTS Expenses (
                                ExpenseID INTEGER PRIMARY KEY {(dbType == DatabaseType.SQLite ? "AUTOINCREMENT" : "AUTO_INCREMENT")},
                                Date TEXT NOT NULL,
                                Amount REAL NOT NULL,
                                CategoryID INTEGER,
                                Type TEXT NOT NULL,
                                IsDirect INTEGER NOT NULL,
                                Description TEXT,
                                Notes TEXT,
                                UserId INTEGER,
                                FOREIGN KEY(CategoryID) REFERENCES ExpenseCategories(CategoryID),
                                FOREIGN KEY(UserId) REFERENCES Users(Id)
                            )";
                        // Date here is plain TEXT with no default, unlike the other date columns,
                        // so each insert must supply it.
                        command.ExecuteNonQuery();

                        // UserPermissions table
                        command.CommandText = $@"
                            CREATE TABLE IF NOT EXISTS UserPermissions (
                                PermissionID INTEGER PRIMARY KEY {(dbType == DatabaseType.SQLite ? "AUTOINCREMENT" : "AUTO_INCREMENT")},
                                UserId INTEGER NOT NULL,
                                CanAccessPOS INTEGER DEFAULT 1,
                                CanAccessInvoices INTEGER DEFAULT 1,
                                CanAccessServices INTEGER DEFAULT 0,
                                CanAccessCustomers INTEGER DEFAULT 1,
                                CanAccessExpenses INTEGER DEFAULT 0,
                                CanAccessReports INTEGER DEFAULT 0,
                                CanAccessAdmin INTEGER DEFAULT 0,
                                CanAccessTools INTEGER DEFAULT 0,
                                FOREIGN KEY(UserId) REFERENCES Users(Id)
                            )";
                        // Rows that leave a flag out get POS, Invoices and Customers access and no
                        // access to Services, Expenses, Reports, Admin or Tools; UserId has no
                        // UNIQUE rule.
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception) {
                // Any failure while creating tables reverts the saved settings; InitializeDatabase
                // still goes on to the next steps.
                ResetDB();
            }
        }

        /// <summary>
        /// Seeds an admin account with full permissions when Users is empty, then writes the
        /// AppInfo row.
        /// </summary>
        private static void CreateDefaultUser() {
            try {
                using (IDbConnection connection = GetConnection()) {
                    connection.Open();
                    using (IDbCommand command = connection.CreateCommand()) {
                        command.CommandText = "SELECT COUNT(*) FROM Users";
                        // COUNT(*) comes back as a 64-bit integer from both providers, hence the
                        // cast to long.
                        if ((long)command.ExecuteScalar() == 0) {
                            // Both functions return the id generated by the last insert on this
                            // same connection, so the id belongs to the row inserted just above.
                            string lastInsertId = _dbType == DatabaseType.SQLite ? "last_insert_rowid()" : "LAST_INSERT_ID()";

                            // The INSERT and the SELECT run as one command, so ExecuteScalar
                            // returns the new user's Id from the trailing SELECT.
                            command.CommandText = $@"
                                            INSERT INTO Users (Username, PasswordHash, SecurityQuestion, SecurityAnswer, IsActive, CreatedDate, Role)
                                            VALUES (@username, @password, @question, @answer, 1, @date, 'Admin');
                                            SELECT {lastInsertId};";

                            var usernameParam = command.CreateParameter();
                            usernameParam.ParameterName = "@username";
                            usernameParam.Value = "admin";
                            command.Parameters.Add(usernameParam);

                            var passwordParam = command.CreateParameter();
                            passwordParam.ParameterName = "@password";
                            // HashPassword adds a random salt, so the stored value differs on each
                            // run and only VerifyPassword can match it.
                            passwordParam.Value = SecurityHelper.HashPassword("admin123");
                            command.Parameters.Add(passwordParam);

                            var questionParam = command.CreateParameter();
                            questionParam.ParameterName = "@question";
                            questionParam.Value = "What is your favorite color?";
                            command.Parameters.Add(questionParam);

                            var answerParam = command.CreateParameter();
                            answerParam.ParameterName = "@answer";
                            // The security answer is hashed the same salted way, so it too must be
                            // checked with VerifyPassword.
                            answerParam.Value = SecurityHelper.HashPassword("blue");
                            command.Parameters.Add(answerParam);

                            var dateParam = command.CreateParameter();
                            dateParam.ParameterName = "@date";
                            // The creation time is passed as "yyyy-MM-dd HH:mm:ss" text, which
                            // overrides the column default and keeps the time even on SQLite.
                            dateParam.Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                            command.Parameters.Add(dateParam);

                            // Convert.ToInt32 accepts the long that the providers return for the
                            // new Id.
                            int lastRowId = Convert.ToInt32(command.ExecuteScalar());

                            // Create default permissions for admin user
                            command.CommandText = @"
                                            INSERT INTO UserPermissions 
                                                (UserId, CanAccessPOS, CanAccessInvoices, CanAccessServices, CanAccessCustomers, 
                                                 CanAccessExpenses, CanAccessReports, CanAccessAdmin, CanAccessTools)
                                            VALUES (@userId, 1, 1, 1, 1, 1, 1, 1, 1);";
                            // The old parameters are cleared so that only @userId goes with the
                            // permissions statement.
                            command.Parameters.Clear();
                            var permUserIdParam = command.CreateParameter();
                            permUserIdParam.ParameterName = "@userId";
                            permUserIdParam.Value = lastRowId;
                            command.Parameters.Add(permUserIdParam);
                            // The admin row grants all eight access flags, overriding the column
                            // defaults.
                            command.ExecuteNonQuery();

                            // Raised only when the default account was created in this run.
                            LoginWindow.showCredentialMessage = true;
                        }

                        // AppInfo is written on every run, even when users already exist; the
                        // UPDATE has no WHERE, so it rewrites every row to the same name and
                        // version 1.
                        command.CommandText = "SELECT COUNT(*) FROM AppInfo";
                        if ((long)command.ExecuteScalar() == 0) {
                            command.CommandText = "INSERT INTO AppInfo (AppName, SchemaVersion) VALUES ('EasyServices', 1);";
                        }
                        else {
                            command.CommandText = "UPDATE AppInfo Set AppName = 'EasyServices', SchemaVersion = 1;";
                        }
                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception ex) {
                // The exception text is shown first, and ResetDB may then show its own warning as
                // well.
                MsgBox.Show(ex.Message, "Error", "Warning", MessageBoxButton.OK);
                ResetDB();
            }
        }

        /// <summary>
        /// Inserts one placeholder company row when Company is empty; Logo is left null.
        /// </summary>
        private static void CreateDefaultCompany() {
            try {
                using (IDbConnection connection = GetConnection()) {
                    connection.Open();
                    using (IDbCommand command = connection.CreateCommand()) {
                        command.CommandText = "SELECT COUNT(*) FROM Company";
                        if ((long)command.ExecuteScalar() == 0) {
                            command.CommandText = @"
                            INSERT INTO Company (Name, InvoiceType, VATNumber, CRNumber, BranchNumber, Address, Contact, Note)
                            VALUES (@name, @invoiceType, @vat, @cr, @branch, @address, @contact, @note)";
                            var nameParam = command.CreateParameter();
                            nameParam.ParameterName = "@name";
                            nameParam.Value = "Your Company Name";
                            command.Parameters.Add(nameParam);

                            var invoiceTypeParam = command.CreateParameter();
                            invoiceTypeParam.ParameterName = "@invoiceType";
                            invoiceTypeParam.Value = "Simplified Invoice";
                            command.Parameters.Add(invoiceTypeParam);

                            var vatParam = command.CreateParameter();
                            vatParam.ParameterName = "@vat";
                            vatParam.Value = "123456789";
                            command.Parameters.Add(vatParam);

                            var crParam = command.CreateParameter();
                            crParam.ParameterName = "@cr";
                            crParam.Value = "123456789";
                            command.Parameters.Add(crParam);

                            var branchParam = command.CreateParameter();
                            branchParam.ParameterName = "@branch";
                            branchParam.Value = "1";
                            command.Parameters.Add(branchParam);

                            var addressParam = command.CreateParameter();
                            addressParam.ParameterName = "@address";
                            addressParam.Value = "Company Address";
                            command.Parameters.Add(addressParam);

                            var contactParam = command.CreateParameter();
                            contactParam.ParameterName = "@contact";
                            contactParam.Value = "Phone: 123-456-7890";
                            command.Parameters.Add(contactParam);

                            var noteParam = command.CreateParameter();
                            noteParam.ParameterName = "@note";
                            noteParam.Value = "Thank you for your business!";
                            command.Parameters.Add(noteParam);

                            // Runs only when the table had no rows, so edited company details are
                            // never overwritten.
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception) {
                ResetDB();
            }
        }

        /// <summary>
        /// Each key is checked on its own, so a missing key is added while existing values stay as
        /// they are; all values are stored as text, such as '0' for TaxRate.
        /// </summary>
        public static void InsertDefaultSettings() {
            try {
                using (IDbConnection connection = GetConnection()) {
                    connection.Open();
                    using (IDbCommand command = connection.CreateCommand()) {
                        // Check if settings exist, if not insert defaults
                        command.CommandText = "SELECT COUNT(*) FROM AppSettings WHERE SettingKey = 'Currency'";
                        if ((long)command.ExecuteScalar() == 0) {
                            command.CommandText = "INSERT INTO AppSettings (SettingKey, SettingValue) VALUES ('Currency', 'USD')";
                            command.ExecuteNonQuery();
                        }

                        command.CommandText = "SELECT COUNT(*) FROM AppSettings WHERE SettingKey = 'DiscountRate'";
                        if ((long)command.ExecuteScalar() == 0) {
                            command.CommandText = "INSERT INTO AppSettings (SettingKey, SettingValue) VALUES ('DiscountRate', '0')";
                            command.ExecuteNonQuery();
                        }

                        command.CommandText = "SELECT COUNT(*) FROM AppSettings WHERE SettingKey = 'TaxRate'";
                        if ((long)command.ExecuteScalar() == 0) {
                            command.CommandText = "INSERT INTO AppSettings (SettingKey, SettingValue) VALUES ('TaxRate', '0')";
                            command.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception) {
                ResetDB();
            }
        }

        /// <summary>
        /// Has no catch, so connection or query errors reach the caller.
        /// </summary>
        public static string GetSetting(string key) {
            using (IDbConnection connection = GetConnection()) {
                connection.Open();
                using (IDbCommand command = connection.CreateCommand()) {
                    command.CommandText = "SELECT SettingValue FROM AppSettings WHERE SettingKey = @key";
                    var param = command.CreateParameter();
                    param.ParameterName = "@key";
                    param.Value = key;
                    command.Parameters.Add(param);
                    var result = command.ExecuteScalar();
                    // A missing key gives null from ExecuteScalar and a NULL value gives DBNull,
                    // which prints as empty, so both come back as "" and callers can't tell them
                    // apart.
                    return result?.ToString() ?? string.Empty;
                }
            }
        }

        /// <summary>
        /// Checks for the key, then updates or inserts, as two statements with no transaction
        /// around them; if another writer adds the same key in between, the UNIQUE rule makes the
        /// insert throw.
        /// </summary>
        public static void SetSetting(string key, string value) {
            try {
                using (IDbConnection connection = GetConnection()) {
                    connection.Open();
                    using (IDbCommand command = connection.CreateCommand()) {
                        // Check if exists
                        command.CommandText = "SELECT COUNT(*) FROM AppSettings WHERE SettingKey = @key";
                        var param = command.CreateParameter();
                        param.ParameterName = "@key";
                        param.Value = key;
                        command.Parameters.Add(param);

                        bool exists = (long)command.ExecuteScalar() > 0;

                        if (exists) {
                            command.CommandText = "UPDATE AppSettings SET SettingValue = @value WHERE SettingKey = @key";
                        }
                        else {
                            command.CommandText = "INSERT INTO AppSettings (SettingKey, SettingValue) VALUES (@key, @value)";
                        }

                        // Cleared and rebuilt because the new statement needs both @key and
                        // @value.
                        command.Parameters.Clear();

                        var keyParam = command.CreateParameter();
                        keyParam.ParameterName = "@key";
                        keyParam.Value = key;
                        command.Parameters.Add(keyParam);

                        var valueParam = command.CreateParameter();
                        valueParam.ParameterName = "@value";
                        valueParam.Value = value;
                        command.Parameters.Add(valueParam);

                        command.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception) {
                // The caller reports the failure; the stored connection settings stay as they are.
                throw;
            }
        }

        /// <summary>
        /// Has no catch, so a failure here is handled by InitializeDatabase's catch.
        /// </summary>
        private static void CreateDefaultExpenseCategories() {
            using (IDbConnection conn = GetConnection()) {
                conn.Open();
                using (IDbCommand cmd = conn.CreateCommand()) {
                    cmd.CommandText = "SELECT COUNT(*) FROM ExpenseCategories";
                    // Seeds 12 categories in three groups, 5 Operating, 3 Marketing and 4 Admin,
                    // only when the table has no rows; any existing row skips the whole seed.
                    if ((long)cmd.ExecuteScalar() == 0) {
                        // Operational Expenses
                        InsertCategory(conn, "Rent", "Operating");
                        InsertCategory(conn, "Utilities", "Operating");
                        InsertCategory(conn, "Equipment", "Operating");
                        InsertCategory(conn, "Supplies", "Operating");
                        InsertCategory(conn, "Maintenance", "Operating");
                        // Marketing Expenses
                        InsertCategory(conn, "Advertising", "Marketing");
                        InsertCategory(conn, "Social Media", "Marketing");
                        InsertCategory(conn, "Promotions", "Marketing");
                        // Administrative Expenses
                        InsertCategory(conn, "Salaries", "Admin");
                        InsertCategory(conn, "Insurance", "Admin");
                        InsertCategory(conn, "Legal & Professional", "Admin");
                        InsertCategory(conn, "Office Supplies", "Admin");
                    }
                }
            }
        }

        /// <summary>
        /// Needs the caller's connection to be open already; each row uses its own command and is
        /// committed on its own, with no transaction.
        /// </summary>
        private static void InsertCategory(IDbConnection conn, string name, string group) {
            using (IDbCommand cmd = conn.CreateCommand()) {
                cmd.CommandText = "INSERT INTO ExpenseCategories (CategoryName, ExpenseGroup) VALUES (@name, @group)";
                var nameParam = cmd.CreateParameter();
                nameParam.ParameterName = "@name";
                nameParam.Value = name;
                cmd.Parameters.Add(nameParam);

                var groupParam = cmd.CreateParameter();
                groupParam.ParameterName = "@group";
                groupParam.Value = group;
                cmd.Parameters.Add(groupParam);
                cmd.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Brings the saved settings back to an empty SQLite setup after a database error.
        /// </summary>
        private static void ResetDB() {
            // Clears any cursor override so the normal pointer shows with the message.
            Mouse.OverrideCursor = null;
            // Shows the warning only the first time in a process, since countError stays at 1
            // afterwards.
            if(countError == 0){
               MsgBox.Show("Error reading database. Default settings have been applied.\nPlease restart the application.", "Database", "Warning", MessageBoxButton.OK);
               countError++;
            }
            // With SQLite selected and a blank string, the next InitializeDatabase creates a new
            // database file; this code doesn't delete the old file, and the MySQL string is erased
            // as well.
            Properties.Settings.Default.DatabaseType = "SQLite";
            Properties.Settings.Default.SQLiteString = "";
            Properties.Settings.Default.MySQLString = "";
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// The setting stores the text "SQLite" rather than these numbers; the enum is used only
        /// for _dbType.
        /// </summary>
        public enum DatabaseType {
            SQLite = 0,
            MySQL = 1
        }
    }
}
