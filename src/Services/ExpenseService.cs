/*
 * Reads and maintains expenses and their categories. Every method calls
 * DatabaseManager.InitializeDatabase before it opens its own connection and runs a single command,
 * so no connection outlives a call. Categories are only read here, and are listed grouped by
 * ExpenseGroup. Expenses are read joined to their category, so each Expense carries the category's
 * name and group. They are written with the date as formatted text and IsDirect as 0 or 1.
 * AddExpense returns the generated ExpenseID, which UpdateExpense and DeleteExpense use as their
 * key.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ServicePOS.Data;
using ServicePOS.Models;

namespace ServicePOS.Services
{
    public static class ExpenseService
    {
        // Categories
        public static List<ExpenseCategory> GetAllCategories()
        {
            DatabaseManager.InitializeDatabase();
            // Returns all categories ordered by ExpenseGroup, then by CategoryName within each
            // group. An empty table gives an empty list.
            var list = new List<ExpenseCategory>();
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM ExpenseCategories ORDER BY ExpenseGroup, CategoryName";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // CategoryName and ExpenseGroup call ToString directly, so a NULL
                            // column becomes DBNull's empty string.
                            list.Add(new ExpenseCategory
                            {
                                CategoryID = Convert.ToInt32(reader["CategoryID"]),
                                CategoryName = reader["CategoryName"].ToString() ?? "",
                                ExpenseGroup = reader["ExpenseGroup"].ToString() ?? ""
                            });
                        }
                    }
                }
            }
            return list;
        }

        // Expenses
        public static List<Expense> GetAllExpenses()
        {
            DatabaseManager.InitializeDatabase();
            var list = new List<Expense>();
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // The LEFT JOIN keeps expenses whose CategoryID matches no category; for those
                    // rows CategoryName and ExpenseGroup come back NULL. Rows are sorted newest
                    // first by Date. The yyyy-MM-dd HH:mm:ss format written by AddExpense sorts
                    // the same way as text and as time.
                    cmd.CommandText = @"
                        SELECT e.*, ec.CategoryName, ec.ExpenseGroup
                        FROM Expenses e
                        LEFT JOIN ExpenseCategories ec ON e.CategoryID = ec.CategoryID
                        ORDER BY e.Date DESC";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Only an IsDirect value of 1 reads as true, so 0 or any other number,
                            // such as 2, reads as false. CategoryID and UserId must be non-NULL,
                            // because Convert.ToInt32 throws on DBNull. CategoryName and
                            // ExpenseGroup use ?. on a DBNull value, so unmatched categories give
                            // empty strings rather than null.
                            list.Add(new Expense
                            {
                                ExpenseID = Convert.ToInt32(reader["ExpenseID"]),
                                Date = DateTime.Parse(reader["Date"].ToString()),
                                Amount = Convert.ToDecimal(reader["Amount"]),
                                CategoryID = Convert.ToInt32(reader["CategoryID"]),
                                CategoryName = reader["CategoryName"]?.ToString(),
                                ExpenseGroup = reader["ExpenseGroup"]?.ToString(),
                                Type = reader["Type"].ToString() ?? "",
                                IsDirect = Convert.ToInt32(reader["IsDirect"]) == 1,
                                Description = reader["Description"]?.ToString(),
                                Notes = reader["Notes"]?.ToString(),
                                UserId = Convert.ToInt32(reader["UserId"])
                            });
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Inserts an expense and returns its new ExpenseID.
        /// </summary>
        public static int AddExpense(Expense expense)
        {
            DatabaseManager.InitializeDatabase();
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // Uses the same identity choice as customer inserts: exactly "SQLite" selects
                    // last_insert_rowid(), and anything else selects LAST_INSERT_ID(). The choice
                    // relies on the INSERT and the SELECT running on this one connection.
                    string identityFunc = Properties.Settings.Default.DatabaseType == "SQLite" ? "last_insert_rowid()" : "LAST_INSERT_ID()";
                    cmd.CommandText = $@"
                        INSERT INTO Expenses (Date, Amount, CategoryID, Type, IsDirect, Description, Notes, UserId)
                        VALUES (@date, @amount, @category, @type, @isDirect, @description, @notes, @userId);
                        SELECT {identityFunc};";
                    
                    // The date is stored as yyyy-MM-dd HH:mm:ss text, which GetAllExpenses parses
                    // back and sorts on.
                    IDbDataParameter pDate = cmd.CreateParameter(); pDate.ParameterName = "@date"; pDate.Value = expense.Date.ToString("yyyy-MM-dd HH:mm:ss"); cmd.Parameters.Add(pDate);
                    IDbDataParameter pAmount = cmd.CreateParameter(); pAmount.ParameterName = "@amount"; pAmount.Value = expense.Amount; cmd.Parameters.Add(pAmount);
                    IDbDataParameter pCat = cmd.CreateParameter(); pCat.ParameterName = "@category"; pCat.Value = expense.CategoryID; cmd.Parameters.Add(pCat);
                    IDbDataParameter pType = cmd.CreateParameter(); pType.ParameterName = "@type"; pType.Value = expense.Type; cmd.Parameters.Add(pType);
                    // The bool becomes 1 or 0, the pair the read side's == 1 check expects.
                    IDbDataParameter pDir = cmd.CreateParameter(); pDir.ParameterName = "@isDirect"; pDir.Value = expense.IsDirect ? 1 : 0; cmd.Parameters.Add(pDir);
                    IDbDataParameter pDesc = cmd.CreateParameter(); pDesc.ParameterName = "@description"; pDesc.Value = expense.Description ?? (object)DBNull.Value; cmd.Parameters.Add(pDesc);
                    IDbDataParameter pNotes = cmd.CreateParameter(); pNotes.ParameterName = "@notes"; pNotes.Value = expense.Notes ?? (object)DBNull.Value; cmd.Parameters.Add(pNotes);
                    // UserId is written only here, because UpdateExpense leaves it out of its SET
                    // list.
                    IDbDataParameter pUser = cmd.CreateParameter(); pUser.ParameterName = "@userId"; pUser.Value = expense.UserId; cmd.Parameters.Add(pUser);
                    
                    // ExecuteScalar returns the SELECT's id, and Convert.ToInt32 narrows it from
                    // whatever numeric type the provider uses.
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Overwrites every column except UserId for the row whose key is expense.ExpenseID, and
        /// returns false if no row has that id.
        /// </summary>
        public static bool UpdateExpense(Expense expense)
        {
            DatabaseManager.InitializeDatabase();
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"
                        UPDATE Expenses 
                        SET Date = @date, Amount = @amount, CategoryID = @category, 
                            Type = @type, IsDirect = @isDirect, Description = @description, 
                            Notes = @notes
                        WHERE ExpenseID = @id";
                    
                    IDbDataParameter pDate = cmd.CreateParameter(); pDate.ParameterName = "@date"; pDate.Value = expense.Date.ToString("yyyy-MM-dd HH:mm:ss"); cmd.Parameters.Add(pDate);
                    IDbDataParameter pAmount = cmd.CreateParameter(); pAmount.ParameterName = "@amount"; pAmount.Value = expense.Amount; cmd.Parameters.Add(pAmount);
                    IDbDataParameter pCat = cmd.CreateParameter(); pCat.ParameterName = "@category"; pCat.Value = expense.CategoryID; cmd.Parameters.Add(pCat);
                    IDbDataParameter pType = cmd.CreateParameter(); pType.ParameterName = "@type"; pType.Value = expense.Type; cmd.Parameters.Add(pType);
                    IDbDataParameter pDir = cmd.CreateParameter(); pDir.ParameterName = "@isDirect"; pDir.Value = expense.IsDirect ? 1 : 0; cmd.Parameters.Add(pDir);
                    IDbDataParameter pDesc = cmd.CreateParameter(); pDesc.ParameterName = "@description"; pDesc.Value = expense.Description ?? (object)DBNull.Value; cmd.Parameters.Add(pDesc);
                    IDbDataParameter pNotes = cmd.CreateParameter(); pNotes.ParameterName = "@notes"; pNotes.Value = expense.Notes ?? (object)DBNull.Value; cmd.Parameters.Add(pNotes);
                    IDbDataParameter pId = cmd.CreateParameter(); pId.ParameterName = "@id"; pId.Value = expense.ExpenseID; cmd.Parameters.Add(pId);
                    
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Deletes one expense by ExpenseID and returns true only when a row was removed.
        /// </summary>
        public static bool DeleteExpense(int expenseId)
        {
            DatabaseManager.InitializeDatabase();
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM Expenses WHERE ExpenseID = @id";
                    IDbDataParameter p = cmd.CreateParameter();
                    p.ParameterName = "@id";
                    p.Value = expenseId;
                    cmd.Parameters.Add(p);
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }
    }
}
