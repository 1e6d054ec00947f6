/*
 * Provides create, read, update and delete access to the Customers table. Each method opens its
 * own connection from DatabaseManager, runs one parameterized command and disposes everything
 * before returning, so no state is shared between calls. Both read methods map rows onto Customer
 * with the same column rules. AddCustomer stamps the creation time itself and returns the new Id,
 * which is the key that GetCustomerById, UpdateCustomer and DeleteCustomer match on.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ServicePOS.Data;
using ServicePOS.Models;

namespace ServicePOS.Services
{
    public static class CustomerService
    {
        /// <summary>
        /// Returns every customer sorted by Name. An empty table gives an empty list, never null.
        /// </summary>
        public static List<Customer> GetAllCustomers()
        {
            var customers = new List<Customer>();
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM Customers ORDER BY Name";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // CreatedDate is read as text and parsed with DateTime.Parse under the
                            // current culture; the yyyy-MM-dd HH:mm:ss text written by AddCustomer
                            // parses back to the same moment. Phone, Email and Address use ?. on a
                            // value that is DBNull rather than null, so a NULL column becomes an
                            // empty string.
                            customers.Add(new Customer
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Name = reader["Name"].ToString() ?? "",
                                Phone = reader["Phone"]?.ToString(),
                                Email = reader["Email"]?.ToString(),
                                Address = reader["Address"]?.ToString(),
                                CreatedDate = DateTime.Parse(reader["CreatedDate"].ToString())
                            });
                        }
                    }
                }
            }
            return customers;
        }

        /// <summary>
        /// Looks up one customer by primary key and returns null when no row matches.
        /// </summary>
        public static Customer GetCustomerById(int id)
        {
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // The id is bound as a parameter rather than concatenated into the SQL text.
                    cmd.CommandText = "SELECT * FROM Customers WHERE Id = @id";
                    var p = cmd.CreateParameter();
                    p.ParameterName = "@id";
                    p.Value = id;
                    cmd.Parameters.Add(p);

                    using (var reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            return new Customer
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Name = reader["Name"].ToString() ?? "",
                                Phone = reader["Phone"]?.ToString(),
                                Email = reader["Email"]?.ToString(),
                                Address = reader["Address"]?.ToString(),
                                CreatedDate = DateTime.Parse(reader["CreatedDate"].ToString())
                            };
                        }
                    }
                }
            }
            return null;
        }

        public static int AddCustomer(Customer customer)
        {
            // Picks the identity function from the DatabaseType setting. Exactly "SQLite" selects
            // last_insert_rowid(), and any other value selects LAST_INSERT_ID(). Both report the
            // id generated on the current connection, which is why the INSERT and the SELECT share
            // one command on one open connection.
            string identityFunc = Properties.Settings.Default.DatabaseType == "SQLite" ? "last_insert_rowid()" : "LAST_INSERT_ID()";
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // Two statements run as one batch. ExecuteScalar returns the first column of
                    // the first row produced, which is the new id from the SELECT, because the
                    // INSERT yields no rows.
                    cmd.CommandText = $@"INSERT INTO Customers (Name, Phone, Email, Address, CreatedDate) 
                                        VALUES (@name, @phone, @email, @address, @date);
                                        SELECT {identityFunc};";
                    
                    IDbDataParameter pName = cmd.CreateParameter();
                    pName.ParameterName = "@name";
                    // Name goes in as it is, while the optional fields below map null to
                    // DBNull.Value so they store SQL NULL.
                    pName.Value = customer.Name;
                    cmd.Parameters.Add(pName);

                    IDbDataParameter pPhone = cmd.CreateParameter();
                    pPhone.ParameterName = "@phone";
                    pPhone.Value = customer.Phone ?? (object)DBNull.Value;
                    cmd.Parameters.Add(pPhone);

                    IDbDataParameter pEmail = cmd.CreateParameter();
                    pEmail.ParameterName = "@email";
                    pEmail.Value = customer.Email ?? (object)DBNull.Value;
                    cmd.Parameters.Add(pEmail);

                    IDbDataParameter pAddress = cmd.CreateParameter();
                    pAddress.ParameterName = "@address";
                    pAddress.Value = customer.Address ?? (object)DBNull.Value;
                    cmd.Parameters.Add(pAddress);

                    IDbDataParameter pDate = cmd.CreateParameter();
                    pDate.ParameterName = "@date";
                    // The creation time comes from the local clock at insert, not from
                    // customer.CreatedDate. It is stored as yyyy-MM-dd HH:mm:ss text, which the
                    // read methods parse back.
                    pDate.Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    cmd.Parameters.Add(pDate);

                    // Convert.ToInt32 accepts the id whether the provider returns it as a long or
                    // as another numeric type.
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }

        /// <summary>
        /// Overwrites Name, Phone, Email and Address for the row whose Id is customer.Id and leaves
        /// CreatedDate untouched. It returns false when no row has that Id.
        /// </summary>
        public static bool UpdateCustomer(Customer customer)
        {
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"UPDATE Customers SET Name = @name, Phone = @phone, 
                                        Email = @email, Address = @address WHERE Id = @id";
                    
                    IDbDataParameter pName = cmd.CreateParameter();
                    pName.ParameterName = "@name";
                    pName.Value = customer.Name;
                    cmd.Parameters.Add(pName);

                    IDbDataParameter pPhone = cmd.CreateParameter();
                    pPhone.ParameterName = "@phone";
                    pPhone.Value = customer.Phone ?? (object)DBNull.Value;
                    cmd.Parameters.Add(pPhone);

                    IDbDataParameter pEmail = cmd.CreateParameter();
                    pEmail.ParameterName = "@email";
                    pEmail.Value = customer.Email ?? (object)DBNull.Value;
                    cmd.Parameters.Add(pEmail);

                    IDbDataParameter pAddress = cmd.CreateParameter();
                    pAddress.ParameterName = "@address";
                    pAddress.Value = customer.Address ?? (object)DBNull.Value;
                    cmd.Parameters.Add(pAddress);

                    IDbDataParameter pId = cmd.CreateParameter();
                    pId.ParameterName = "@id";
                    pId.Value = customer.Id;
                    cmd.Parameters.Add(pId);

                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Deletes by Id. A missing Id affects 0 rows, so the method returns false.
        /// </summary>
        public static bool DeleteCustomer(int id)
        {
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "DELETE FROM Customers WHERE Id = @id";
                    var p = cmd.CreateParameter();
                    p.ParameterName = "@id";
                    p.Value = id;
                    cmd.Parameters.Add(p);

                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }
    }
}
