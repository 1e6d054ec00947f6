/*
 * Reads and writes user accounts and per-user permission flags, with each method opening its own
 * connection from DatabaseManager and disposing it on return. User-supplied values travel only as
 * command parameters. Passwords and security answers are stored as SecurityHelper.HashPassword
 * output and checked with SecurityHelper.VerifyPassword, which takes the plain value and the
 * stored hash. Some methods find rows by Username and others by Id. DeleteUser and
 * SaveUserPermissions are the methods that touch the UserPermissions table when writing.
 */
using System;
using System.Collections.Generic;
using ServicePOS.Data;
using ServicePOS.Helpers;
using ServicePOS.Models;
using ServicePOS.Properties;

namespace ServicePOS.Services
{
    public static class UserService
    {
        /// <summary>
        /// Returns a User only when an active row with this username exists and the password
        /// verifies against its stored hash. A missing user, an inactive user and a wrong password
        /// all give the same null. Only the first matching row is read.
        /// </summary>
        public static User AuthenticateUser(string username, string password)
        {
            using (var connection = DatabaseManager.GetConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // The IsActive = 1 filter is what keeps deactivated accounts from logging in.
                    // UpdateUserInfo writes 1 or 0 to this column.
                    command.CommandText = @"SELECT Id, Username, PasswordHash, SecurityQuestion, 
                                        SecurityAnswer, IsActive, CreatedDate 
                                        FROM Users WHERE Username = @username AND IsActive = 1";

                    var userParam = command.CreateParameter();
                    userParam.ParameterName = "@username";
                    userParam.Value = username;
                    command.Parameters.Add(userParam);

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            string storedHash = reader["PasswordHash"].ToString();
                            if (SecurityHelper.VerifyPassword(password, storedHash))
                            {
                                // The object is built while the reader is still open, because the
                                // using blocks close it on return. IsActive is always true here
                                // because the query filters on it. DateTime.Parse uses the current
                                // culture and throws FormatException on text it cannot read, such
                                // as text not written in the pattern CreateUser uses.
                                return new User
                                {
                                    Id = Convert.ToInt32(reader["Id"]),
                                    Username = reader["Username"].ToString(),
                                    PasswordHash = storedHash,
                                    SecurityQuestion = reader["SecurityQuestion"].ToString(),
                                    SecurityAnswer = reader["SecurityAnswer"].ToString(),
                                    IsActive = Convert.ToInt32(reader["IsActive"]) == 1,
                                    CreatedDate = DateTime.Parse(reader["CreatedDate"].ToString())
                                };
                            }
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Unlike AuthenticateUser, this does not filter on IsActive. The stored answer is a hash
        /// written by CreateUser, UpdatePasswordAndSecurity or UpdateSecurityQuestion, so the plain
        /// answer is verified against it like a password.
        /// </summary>
        public static bool VerifySecurityAnswer(string username, string answer)
        {
            using (var connection = DatabaseManager.GetConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT SecurityAnswer FROM Users WHERE Username = @username";

                    var userParam = command.CreateParameter();
                    userParam.ParameterName = "@username";
                    userParam.Value = username;
                    command.Parameters.Add(userParam);

                    var result = command.ExecuteScalar();
                    // ExecuteScalar gives null when no row matches, which returns false. A NULL
                    // column comes back as DBNull, whose ToString is an empty string, and that
                    // value is passed on to VerifyPassword.
                    if (result != null)
                    {
                        return SecurityHelper.VerifyPassword(answer, result.ToString());
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when the username has no row, and an empty string when the question column
        /// is NULL, since DBNull turns into an empty string. The question is stored as plain text,
        /// so it is returned as entered.
        /// </summary>
        public static string GetSecurityQuestion(string username)
        {
            using (var connection = DatabaseManager.GetConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT SecurityQuestion FROM Users WHERE Username = @username";

                    var userParam = command.CreateParameter();
                    userParam.ParameterName = "@username";
                    userParam.Value = username;
                    command.Parameters.Add(userParam);

                    return command.ExecuteScalar()?.ToString();
                }
            }
        }

        /// <summary>
        /// Changes every row with this username and returns true if at least one row changed. It
        /// checks neither the old password nor the security answer, so any check such as
        /// VerifySecurityAnswer has to run before this call.
        /// </summary>
        public static bool UpdatePassword(string username, string newPassword)
        {
            using (var connection = DatabaseManager.GetConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "UPDATE Users SET PasswordHash = @password WHERE Username = @username";

                    var passwordParam = command.CreateParameter();
                    passwordParam.ParameterName = "@password";
                    passwordParam.Value = SecurityHelper.HashPassword(newPassword);
                    command.Parameters.Add(passwordParam);

                    var usernameParam = command.CreateParameter();
                    usernameParam.ParameterName = "@username";
                    usernameParam.Value = username;
                    command.Parameters.Add(usernameParam);

                    return command.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Replaces the password hash, the question and the hashed answer of one user in a single
        /// statement, so the three values never change separately. Returns false when no row has
        /// this Id.
        /// </summary>
        public static bool UpdatePasswordAndSecurity(int userId, string newPassword, string securityQuestion, string securityAnswer)
        {
            using (var connection = DatabaseManager.GetConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"UPDATE Users SET PasswordHash = @password, 
                                        SecurityQuestion = @question, SecurityAnswer = @answer 
                                        WHERE Id = @id";

                    var passwordParam = command.CreateParameter();
                    passwordParam.ParameterName = "@password";
                    passwordParam.Value = SecurityHelper.HashPassword(newPassword);
                    command.Parameters.Add(passwordParam);

                    var questionParam = command.CreateParameter();
                    questionParam.ParameterName = "@question";
                    questionParam.Value = securityQuestion;
                    command.Parameters.Add(questionParam);

                    var answerParam = command.CreateParameter();
                    answerParam.ParameterName = "@answer";
                    answerParam.Value = SecurityHelper.HashPassword(securityAnswer);
                    command.Parameters.Add(answerParam);

                    var idParam = command.CreateParameter();
                    idParam.ParameterName = "@id";
                    idParam.Value = userId;
                    command.Parameters.Add(idParam);

                    return command.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Same as UpdatePasswordAndSecurity but leaves PasswordHash untouched. The question is
        /// stored as given and the answer is hashed.
        /// </summary>
        public static bool UpdateSecurityQuestion(int userId, string securityQuestion, string securityAnswer)
        {
            using (var connection = DatabaseManager.GetConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = @"UPDATE Users SET SecurityQuestion = @question, 
                                SecurityAnswer = @answer WHERE Id = @id";

                    var questionParam = command.CreateParameter();
                    questionParam.ParameterName = "@question";
                    questionParam.Value = securityQuestion;
                    command.Parameters.Add(questionParam);

                    var answerParam = command.CreateParameter();
                    answerParam.ParameterName = "@answer";
                    answerParam.Value = SecurityHelper.HashPassword(securityAnswer);
                    command.Parameters.Add(answerParam);

                    var idParam = command.CreateParameter();
                    idParam.ParameterName = "@id";
                    idParam.Value = userId;
                    command.Parameters.Add(idParam);

                    return command.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Includes inactive users and returns an empty list for an empty table. PasswordHash,
        /// SecurityQuestion and SecurityAnswer are not selected, so they keep their defaults on the
        /// returned objects and cannot be used to verify anything. Rows come back sorted by
        /// Username.
        /// </summary>
        public static List<User> GetAllUsers()
        {
            var users = new List<User>();
            using (var connection = DatabaseManager.GetConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT Id, Username, IsActive, CreatedDate, Role FROM Users ORDER BY Username";
                    using (var reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            users.Add(new User
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Username = reader["Username"].ToString(),
                                IsActive = Convert.ToInt32(reader["IsActive"]) == 1,
                                CreatedDate = DateTime.Parse(reader["CreatedDate"].ToString()),
                                Role = reader["Role"] != DBNull.Value ? reader["Role"].ToString() : "User"
                            });
                        }
                    }
                }
            }
            return users;
        }

        /// <summary>
        /// Inserts a new active user with the role "User" and returns the new Id, in one command.
        /// The value of the trailing SELECT is what ExecuteScalar returns.
        /// </summary>
        public static int CreateUser(string username, string password, string securityQuestion, string securityAnswer)
        {
            using (var connection = DatabaseManager.GetConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // The comparison is exact and case-sensitive. Any DatabaseType other than
                    // "SQLite", including "sqlite", uses LAST_INSERT_ID().
                    string identityFunc = Settings.Default.DatabaseType == "SQLite" ? "last_insert_rowid()" : "LAST_INSERT_ID()";
                    // Only identityFunc is interpolated, and it can only be one of the two fixed
                    // function names above. Every caller value goes through a parameter.
                    command.CommandText = $@"
                        INSERT INTO Users (Username, PasswordHash, SecurityQuestion, SecurityAnswer, IsActive, CreatedDate, Role)
                        VALUES (@username, @password, @question, @answer, 1, @date, 'User');
                        SELECT {identityFunc};";

                    var usernameParam = command.CreateParameter();
                    usernameParam.ParameterName = "@username";
                    usernameParam.Value = username;
                    command.Parameters.Add(usernameParam);

                    var passwordParam = command.CreateParameter();
                    passwordParam.ParameterName = "@password";
                    passwordParam.Value = SecurityHelper.HashPassword(password);
                    command.Parameters.Add(passwordParam);

                    var questionParam = command.CreateParameter();
                    questionParam.ParameterName = "@question";
                    questionParam.Value = securityQuestion;
                    command.Parameters.Add(questionParam);

                    var answerParam = command.CreateParameter();
                    answerParam.ParameterName = "@answer";
                    answerParam.Value = SecurityHelper.HashPassword(securityAnswer);
                    command.Parameters.Add(answerParam);

                    var dateParam = command.CreateParameter();
                    dateParam.ParameterName = "@date";
                    // DateTime.Now stores local time as text. In a custom format ":" is the
                    // current culture's time separator, so the stored text follows this pattern
                    // exactly only where that separator is a colon.
                    dateParam.Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    command.Parameters.Add(dateParam);

                    // The identity can come back as a 64-bit value, and Convert.ToInt32 narrows
                    // it. Ids above int.MaxValue throw OverflowException.
                    return Convert.ToInt32(command.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Renames and activates or deactivates one user, writing 1 or 0 so that the "== 1" checks
        /// elsewhere read it back correctly. Setting isActive to false makes AuthenticateUser
        /// return null for that user.
        /// </summary>
        public static bool UpdateUserInfo(int userId, string username, bool isActive)
        {
            using (var connection = DatabaseManager.GetConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "UPDATE Users SET Username = @username, IsActive = @active WHERE Id = @id";

                    var usernameParam = command.CreateParameter();
                    usernameParam.ParameterName = "@username";
                    usernameParam.Value = username;
                    command.Parameters.Add(usernameParam);

                    var activeParam = command.CreateParameter();
                    activeParam.ParameterName = "@active";
                    activeParam.Value = isActive ? 1 : 0;
                    command.Parameters.Add(activeParam);

                    var idParam = command.CreateParameter();
                    idParam.ParameterName = "@id";
                    idParam.Value = userId;
                    command.Parameters.Add(idParam);

                    return command.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Sets a new hashed password by Id without checking any old credential. Returns false when
        /// no row has this Id.
        /// </summary>
        public static bool ResetUserPassword(int userId, string newPassword)
        {
            using (var connection = DatabaseManager.GetConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "UPDATE Users SET PasswordHash = @password WHERE Id = @id";

                    var passwordParam = command.CreateParameter();
                    passwordParam.ParameterName = "@password";
                    passwordParam.Value = SecurityHelper.HashPassword(newPassword);
                    command.Parameters.Add(passwordParam);

                    var idParam = command.CreateParameter();
                    idParam.ParameterName = "@id";
                    idParam.Value = userId;
                    command.Parameters.Add(idParam);

                    return command.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Deletes the user's permission row and then the user in one transaction, so either both
        /// are removed or neither is. It returns true after commit even when no rows matched. Any
        /// failure rolls back and is rethrown to the caller.
        /// </summary>
        public static bool DeleteUser(int userId)
        {
            using (var connection = DatabaseManager.GetConnection())
            {
                connection.Open();
                using (var transaction = connection.BeginTransaction())
                {
                    try
                    {
                        using (var command = connection.CreateCommand())
                        {
                            // Attaching the transaction makes both DELETE statements run inside
                            // it. Without it, the rollback in the catch would not undo them.
                            command.Transaction = transaction;
                            
                            // Delete permissions first
                            command.CommandText = "DELETE FROM UserPermissions WHERE UserId = @id";
                            var idParam = command.CreateParameter();
                            idParam.ParameterName = "@id";
                            idParam.Value = userId;
                            command.Parameters.Add(idParam);
                            command.ExecuteNonQuery();

                            // Delete user
                            command.CommandText = "DELETE FROM Users WHERE Id = @id";
                            command.ExecuteNonQuery();

                            transaction.Commit();
                            return true;
                        }
                    }
                    catch
                    {
                        transaction.Rollback();
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Returns the first permission row for the user, or null when the user has none. Each flag
        /// is true only when its column holds exactly 1. Columns are read by name, so the table
        /// must have every one of them even though the query uses SELECT *.
        /// </summary>
        public static UserPermissions GetUserPermissions(int userId)
        {
            using (var connection = DatabaseManager.GetConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = "SELECT * FROM UserPermissions WHERE UserId = @id";
                    var param = command.CreateParameter();
                    param.ParameterName = "@id";
                    param.Value = userId;
                    command.Parameters.Add(param);

                    using (var reader = command.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return new UserPermissions
                            {
                                PermissionID = Convert.ToInt32(reader["PermissionID"]),
                                UserId = Convert.ToInt32(reader["UserId"]),
                                CanAccessPOS = Convert.ToInt32(reader["CanAccessPOS"]) == 1,
                                CanAccessInvoices = Convert.ToInt32(reader["CanAccessInvoices"]) == 1,
                                CanAccessServices = Convert.ToInt32(reader["CanAccessServices"]) == 1,
                                CanAccessCustomers = Convert.ToInt32(reader["CanAccessCustomers"]) == 1,
                                CanAccessExpenses = Convert.ToInt32(reader["CanAccessExpenses"]) == 1,
                                CanAccessReports = Convert.ToInt32(reader["CanAccessReports"]) == 1,
                                CanAccessAdmin = Convert.ToInt32(reader["CanAccessAdmin"]) == 1,
                                CanAccessTools = Convert.ToInt32(reader["CanAccessTools"]) == 1
                            };
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Updates the user's permission row if one exists and inserts one otherwise. The count
        /// query and the write share one command. Returns true when the write affected a row.
        /// </summary>
        public static bool SaveUserPermissions(UserPermissions permissions)
        {
            using (var connection = DatabaseManager.GetConnection())
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    // Check if exists
                    command.CommandText = "SELECT COUNT(*) FROM UserPermissions WHERE UserId = @userId";
                    var checkParam = command.CreateParameter();
                    checkParam.ParameterName = "@userId";
                    checkParam.Value = permissions.UserId;
                    command.Parameters.Add(checkParam);
                    // Convert.ToInt64 accepts whichever integer type the provider returns for
                    // COUNT(*).
                    long exists = Convert.ToInt64(command.ExecuteScalar());

                    if (exists > 0)
                    {
                        command.CommandText = @"
                    UPDATE UserPermissions SET 
                        CanAccessPOS = @pos, CanAccessInvoices = @invoices, CanAccessServices = @services,
                        CanAccessCustomers = @customers, CanAccessExpenses = @expenses, CanAccessReports = @reports,
                        CanAccessAdmin = @admin, CanAccessTools = @tools
                    WHERE UserId = @userId";
                    }
                    else
                    {
                        command.CommandText = @"
                    INSERT INTO UserPermissions 
                        (UserId, CanAccessPOS, CanAccessInvoices, CanAccessServices, CanAccessCustomers,
                         CanAccessExpenses, CanAccessReports, CanAccessAdmin, CanAccessTools)
                    VALUES (@userId, @pos, @invoices, @services, @customers, @expenses, @reports, @admin, @tools)";
                    }

                    // Clearing removes the @userId parameter added for the count query. Adding it
                    // again below without clearing would give the command two parameters with that
                    // name. The same nine parameters serve both the UPDATE, which uses @userId in
                    // its WHERE clause, and the INSERT, which uses it as a value.
                    command.Parameters.Clear();
                    var uIdParam = command.CreateParameter(); uIdParam.ParameterName = "@userId"; uIdParam.Value = permissions.UserId; command.Parameters.Add(uIdParam);
                    var posParam = command.CreateParameter(); posParam.ParameterName = "@pos"; posParam.Value = permissions.CanAccessPOS ? 1 : 0; command.Parameters.Add(posParam);
                    var invParam = command.CreateParameter(); invParam.ParameterName = "@invoices"; invParam.Value = permissions.CanAccessInvoices ? 1 : 0; command.Parameters.Add(invParam);
                    var servParam = command.CreateParameter(); servParam.ParameterName = "@services"; servParam.Value = permissions.CanAccessServices ? 1 : 0; command.Parameters.Add(servParam);
                    var custParam = command.CreateParameter(); custParam.ParameterName = "@customers"; custParam.Value = permissions.CanAccessCustomers ? 1 : 0; command.Parameters.Add(custParam);
                    var expParam = command.CreateParameter(); expParam.ParameterName = "@expenses"; expParam.Value = permissions.CanAccessExpenses ? 1 : 0; command.Parameters.Add(expParam);
                    var repParam = command.CreateParameter(); repParam.ParameterName = "@reports"; repParam.Value = permissions.CanAccessReports ? 1 : 0; command.Parameters.Add(repParam);
                    var admParam = command.CreateParameter(); admParam.ParameterName = "@admin"; admParam.Value = permissions.CanAccessAdmin ? 1 : 0; command.Parameters.Add(admParam);
                    var tolParam = command.CreateParameter(); tolParam.ParameterName = "@tools"; tolParam.Value = permissions.CanAccessTools ? 1 : 0; command.Parameters.Add(tolParam);

                    return command.ExecuteNonQuery() > 0;
                }
            }
        }
    }
}
