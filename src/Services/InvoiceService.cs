/*
 * Writes and reads invoices and their items over a connection from DatabaseManager, using SQLite
 * or MySQL syntax as Properties.Settings.Default.DatabaseType says. Both create methods go through
 * SaveInvoice, which numbers the invoice when no number is given, inserts the header, takes its
 * new Id from the identity function in the same batch and then inserts each item under that Id,
 * all on one command inside one transaction. The readers open their own connection for each call
 * and map rows to Invoice and InvoiceItem, turning a NULL customer into 0. Values go in as
 * parameters through AddParameter.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ServicePOS.Data;
using ServicePOS.Models;

namespace ServicePOS.Services
{
    /// <summary>
    /// Invoices and their items. An invoice and its items are written in one transaction, so a
    /// failed item leaves no invoice behind.
    /// </summary>
    public static class InvoiceService
    {
        /// <summary>
        /// A new sale: numbered here, dated now and Valid. A walk-in customer (null) is stored as
        /// NULL. Returns the new Invoices.Id.
        /// </summary>
        public static int CreateInvoice(int? customerId, decimal subTotal, decimal discountAmount, decimal taxAmount,
            decimal total, string notes, int userId, List<InvoiceItem> items)
        {
            // The date is local time, and the null number makes SaveInvoice call NextInvoiceNumber
            // inside the same transaction as the insert.
            return SaveInvoice(null, DateTime.Now, customerId, subTotal, discountAmount, taxAmount, total, notes, userId, "Valid", items);
        }

        /// <summary>
        /// An imported invoice keeps its number, date and status. The export writes a walk-in
        /// customer as 0, so 0 is stored as NULL too. Throws when the rows cannot be written.
        /// </summary>
        public static int CreateInvoiceWithDetails(string invoiceNumber, DateTime issueDate, int? customerId, decimal subTotal,
            decimal discountAmount, decimal taxAmount, decimal total, string notes, int userId, string status, List<InvoiceItem> items)
        {
            // A non-null invoiceNumber is written as given: NextInvoiceNumber is not run, and this
            // method does not compare the number with rows already stored.
            return SaveInvoice(invoiceNumber, issueDate, customerId, subTotal, discountAmount, taxAmount, total, notes, userId, status, items);
        }

        private static int SaveInvoice(string invoiceNumber, DateTime issueDate, int? customerId, decimal subTotal,
            decimal discountAmount, decimal taxAmount, decimal total, string notes, int userId, string status, List<InvoiceItem> items)
        {
            // Chosen on each call from the setting; any value other than SQLite gets MySQL's
            // LAST_INSERT_ID().
            string identityFunc = Properties.Settings.Default.DatabaseType == "SQLite" ? "last_insert_rowid()" : "LAST_INSERT_ID()";
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                // If anything throws before Commit, disposing the uncommitted transaction rolls
                // back both the header and any items already inserted.
                using (var transaction = conn.BeginTransaction())
                using (var cmd = conn.CreateCommand())
                {
                    // Set before the first query, because the numbering queries and every insert
                    // below all run on this one command.
                    cmd.Transaction = transaction;
                    // NextInvoiceNumber must run before any header parameter is added: it expects
                    // an empty parameter list and clears it again before returning.
                    string number = invoiceNumber ?? NextInvoiceNumber(cmd);
                    cmd.CommandText = $@"INSERT INTO Invoices (InvoiceNumber, CustomerId, IssueDate, SubTotal, DiscountAmount,
                                        TaxAmount, Total, Notes, UserId, Status)
                                        VALUES (@number, @customerId, @issueDate, @subTotal, @discount, @tax, @total,
                                        @notes, @userId, @status);
                                        SELECT {identityFunc};";
                    AddParameter(cmd, "@number", number);
                    // A lifted comparison with null is false, so null, 0 and negative Ids are all
                    // written as NULL; for example 0 from an import gives NULL and 12 gives 12.
                    AddParameter(cmd, "@customerId", customerId > 0 ? customerId : null);
                    // Stored as text, so InvoicesPage's BETWEEN and the reports' date functions read it.
                    AddParameter(cmd, "@issueDate", issueDate.ToString("yyyy-MM-dd HH:mm:ss"));
                    AddParameter(cmd, "@subTotal", subTotal);
                    AddParameter(cmd, "@discount", discountAmount);
                    AddParameter(cmd, "@tax", taxAmount);
                    AddParameter(cmd, "@total", total);
                    AddParameter(cmd, "@notes", notes);
                    AddParameter(cmd, "@userId", userId);
                    AddParameter(cmd, "@status", status);
                    // The INSERT returns no rows, so ExecuteScalar yields the SELECT's identity
                    // value; both identity functions are per connection, which is why the SELECT
                    // shares this command's connection.
                    int invoiceId = Convert.ToInt32(cmd.ExecuteScalar());

                    // The header parameters are still attached here; the loop clears them before
                    // each item so the item insert gets its own @total. An empty items list
                    // commits a header with no items, and a null list throws and rolls back.
                    cmd.CommandText = @"INSERT INTO InvoiceItems (InvoiceId, ServiceId, ServiceName, Description, Quantity,
                                        UnitPrice, DiscountPercent, TaxPercent, Total)
                                        VALUES (@invoiceId, @serviceId, @serviceName, @description, @quantity,
                                        @unitPrice, @discountPercent, @taxPercent, @total)";
                    foreach (var item in items)
                    {
                        cmd.Parameters.Clear();
                        AddParameter(cmd, "@invoiceId", invoiceId);
                        AddParameter(cmd, "@serviceId", item.ServiceId);
                        AddParameter(cmd, "@serviceName", item.ServiceName);
                        AddParameter(cmd, "@description", item.Description);
                        AddParameter(cmd, "@quantity", item.Quantity);
                        AddParameter(cmd, "@unitPrice", item.UnitPrice);
                        AddParameter(cmd, "@discountPercent", item.DiscountPercent);
                        AddParameter(cmd, "@taxPercent", item.TaxPercent);
                        AddParameter(cmd, "@total", item.Total);
                        cmd.ExecuteNonQuery();
                    }

                    // Reached only after every item insert succeeded.
                    transaction.Commit();
                    return invoiceId;
                }
            }
        }

        /// <summary>
        /// INV-000001 upwards: one past the number of invoices, moved on past any number already
        /// taken (an imported invoice may hold it).
        /// </summary>
        private static string NextInvoiceNumber(IDbCommand cmd)
        {
            // Starts from the row count, not the highest number: with 5 rows the first try is
            // INV-000006.
            cmd.CommandText = "SELECT COUNT(*) FROM Invoices";
            long next = Convert.ToInt64(cmd.ExecuteScalar());
            cmd.CommandText = "SELECT COUNT(*) FROM Invoices WHERE InvoiceNumber = @number";
            // A placeholder holding DBNull, whose Value the loop overwrites on each try; it is
            // Parameters[0] only because the command had no parameters on entry.
            AddParameter(cmd, "@number", null);
            // With 5 rows and INV-000006 already imported, the first pass tries INV-000006 and
            // finds it, the second tries INV-000007 and finds none, leaving next at 7. D6 pads to
            // at least six digits, so past 999999 the number just grows, as in INV-1000000.
            do
            {
                ((IDbDataParameter)cmd.Parameters[0]).Value = $"INV-{++next:D6}";
            } while (Convert.ToInt64(cmd.ExecuteScalar()) > 0);
            // Cleared so the caller's header parameters start from an empty list; the caller
            // replaces CommandText.
            cmd.Parameters.Clear();
            return $"INV-{next:D6}";
        }

        public static Invoice GetInvoiceById(int id)
        {
            var invoices = ReadInvoices("SELECT * FROM Invoices WHERE Id = @id", id);
            // Null when no invoice has this Id.
            return invoices.Count > 0 ? invoices[0] : null;
        }

        public static List<Invoice> GetAllInvoices()
        {
            // Ordered by Id, that is by insert order, so an imported invoice with an older
            // IssueDate can come after newer sales.
            return ReadInvoices("SELECT * FROM Invoices ORDER BY Id", null);
        }

        private static List<Invoice> ReadInvoices(string sql, int? id)
        {
            var invoices = new List<Invoice>();
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    if (id.HasValue)
                        AddParameter(cmd, "@id", id.Value);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // Columns are read by name from SELECT *. A NULL Notes comes back as
                            // DBNull, not null, so the ?. does not apply and ToString gives an
                            // empty string.
                            invoices.Add(new Invoice
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                InvoiceNumber = reader["InvoiceNumber"].ToString(),
                                // A walk-in customer is stored as NULL and read as 0.
                                CustomerId = reader["CustomerId"] == DBNull.Value ? 0 : Convert.ToInt32(reader["CustomerId"]),
                                IssueDate = Convert.ToDateTime(reader["IssueDate"]),
                                SubTotal = Convert.ToDecimal(reader["SubTotal"]),
                                DiscountAmount = Convert.ToDecimal(reader["DiscountAmount"]),
                                TaxAmount = Convert.ToDecimal(reader["TaxAmount"]),
                                Total = Convert.ToDecimal(reader["Total"]),
                                Notes = reader["Notes"]?.ToString(),
                                UserId = Convert.ToInt32(reader["UserId"]),
                                Status = reader["Status"].ToString()
                            });
                        }
                    }
                }
            }
            return invoices;
        }

        /// <summary>
        /// Items come back by Id, the order SaveInvoice wrote them in; an unknown invoiceId gives
        /// an empty list.
        /// </summary>
        public static List<InvoiceItem> GetInvoiceItems(int invoiceId)
        {
            var items = new List<InvoiceItem>();
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM InvoiceItems WHERE InvoiceId = @invoiceId ORDER BY Id";
                    AddParameter(cmd, "@invoiceId", invoiceId);

                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // ServiceId keeps NULL as null, unlike the invoice's CustomerId, which
                            // becomes 0; a NULL Description reads as an empty string.
                            items.Add(new InvoiceItem
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                InvoiceId = Convert.ToInt32(reader["InvoiceId"]),
                                ServiceId = reader["ServiceId"] == DBNull.Value ? (int?)null : Convert.ToInt32(reader["ServiceId"]),
                                ServiceName = reader["ServiceName"].ToString(),
                                Description = reader["Description"]?.ToString(),
                                Quantity = Convert.ToDecimal(reader["Quantity"]),
                                UnitPrice = Convert.ToDecimal(reader["UnitPrice"]),
                                DiscountPercent = Convert.ToDecimal(reader["DiscountPercent"]),
                                TaxPercent = Convert.ToDecimal(reader["TaxPercent"]),
                                Total = Convert.ToDecimal(reader["Total"])
                            });
                        }
                    }
                }
            }
            return items;
        }

        /// <summary>
        /// Runs the caller's own SELECT (InvoicesPage builds it) and returns its rows; an empty
        /// table when none match.
        /// </summary>
        public static DataTable GetAllInvoicesWithDetailsToDB(string sql)
        {
            var table = new DataTable();
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    using (var reader = cmd.ExecuteReader())
                    {
                        // Load takes its columns from the reader, so the table has whatever
                        // columns the caller's SELECT returns.
                        table.Load(reader);
                    }
                }
            }
            return table;
        }

        /// <summary>
        /// Cancelled or Refunded. Returns false when no invoice has this Id.
        /// </summary>
        public static bool UpdateInvoiceStatus(int invoiceId, string status)
        {
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "UPDATE Invoices SET Status = @status WHERE Id = @id";
                    AddParameter(cmd, "@status", status);
                    AddParameter(cmd, "@id", invoiceId);
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Used by every query in this class; a C# null, including an empty int?, is sent as
        /// DBNull.Value, the ADO.NET value for SQL NULL.
        /// </summary>
        private static void AddParameter(IDbCommand cmd, string name, object value)
        {
            IDbDataParameter parameter = cmd.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value ?? DBNull.Value;
            cmd.Parameters.Add(parameter);
        }
    }
}
