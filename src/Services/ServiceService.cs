/*
 * Reads, adds, updates and removes rows of the Services table, each call on its own connection
 * from DatabaseManager. AddService and UpdateService share AddServiceParameters for name,
 * description, price and IsActive, and UpdateService then adds @id. DeleteService only marks a row
 * inactive, while DeleteInActiveService removes it; both run through ExecuteById. Where SQLite and
 * MySQL differ, Properties.Settings.Default.DatabaseType picks the SQL.
 */
using System;
using System.Collections.Generic;
using System.Data;
using ServicePOS.Data;
using ServicePOS.Models;

namespace ServicePOS.Services
{
    /// <summary>
    /// Service access. Like CustomerService, it assumes the database is already set up.
    /// </summary>
    public static class ServiceService
    {
        /// <summary>
        /// Sorted by Name in the database's own collation; an empty table gives an empty list.
        /// </summary>
        public static List<Service> GetAllServices()
        {
            var services = new List<Service>();
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    // Inactive services are included: the export writes IsActive for each row.
                    cmd.CommandText = "SELECT * FROM Services ORDER BY Name";
                    using (var reader = cmd.ExecuteReader())
                    {
                        while (reader.Read())
                        {
                            // IsActive is true only when the column holds 1, and a NULL
                            // Description reads as an empty string, since DBNull is not null.
                            services.Add(new Service
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Name = reader["Name"].ToString(),
                                Description = reader["Description"]?.ToString(),
                                Price = Convert.ToDecimal(reader["Price"]),
                                IsActive = Convert.ToInt32(reader["IsActive"]) == 1
                            });
                        }
                    }
                }
            }
            return services;
        }

        public static int AddService(Service service)
        {
            // Any setting other than SQLite gets MySQL's LAST_INSERT_ID(), as in InvoiceService.
            string identityFunc = Properties.Settings.Default.DatabaseType == "SQLite" ? "last_insert_rowid()" : "LAST_INSERT_ID()";
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = $@"INSERT INTO Services (Name, Description, Price, IsActive)
                                        VALUES (@name, @description, @price, @isActive);
                                        SELECT {identityFunc};";
                    // The identity SELECT reads this insert's Id because both statements share the
                    // connection; any Id already set on the service is not written.
                    AddServiceParameters(cmd, service);

                    // Returns the new service Id from the trailing SELECT.
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }

        public static bool UpdateService(Service service)
        {
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"UPDATE Services SET Name = @name, Description = @description,
                                        Price = @price, IsActive = @isActive WHERE Id = @id";
                    // @id is added after the four shared parameters; the parameters are named, so
                    // its position does not change the binding.
                    AddServiceParameters(cmd, service);

                    IDbDataParameter pId = cmd.CreateParameter();
                    pId.ParameterName = "@id";
                    pId.Value = service.Id;
                    cmd.Parameters.Add(pId);

                    // Returns false when no service has this Id.
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Marks the service inactive; the row stays, so invoices that name it keep their link.
        /// </summary>
        public static bool DeleteService(int id)
        {
            // The row and its Id remain, so GetAllServices still lists the service, now with
            // IsActive false.
            return ExecuteById("UPDATE Services SET IsActive = 0 WHERE Id = @id", id);
        }

        /// <summary>
        /// Removes the row for good. It throws while an invoice item refers to the service: MySQL
        /// enforces the foreign key itself, SQLite only once it is turned on for the connection.
        /// </summary>
        public static bool DeleteInActiveService(int id)
        {
            // Prefixed into the same command because ExecuteById opens a new connection on every
            // call; for MySQL the prefix is empty.
            string foreignKeys = Properties.Settings.Default.DatabaseType == "SQLite" ? "PRAGMA foreign_keys = ON; " : "";
            // The service need not be inactive first: any Id is deleted as long as no invoice item
            // refers to it.
            return ExecuteById(foreignKeys + "DELETE FROM Services WHERE Id = @id", id);
        }

        private static bool ExecuteById(string sql, int id)
        {
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;
                    var p = cmd.CreateParameter();
                    p.ParameterName = "@id";
                    p.Value = id;
                    cmd.Parameters.Add(p);

                    // Returns false if the id does not exist.
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }

        /// <summary>
        /// Binds the four columns both writes share; a null Description becomes DBNull, and
        /// IsActive goes in as 1 or 0, the form GetAllServices reads back.
        /// </summary>
        private static void AddServiceParameters(IDbCommand cmd, Service service)
        {
            IDbDataParameter pName = cmd.CreateParameter();
            pName.ParameterName = "@name";
            pName.Value = service.Name;
            cmd.Parameters.Add(pName);

            IDbDataParameter pDescription = cmd.CreateParameter();
            pDescription.ParameterName = "@description";
            pDescription.Value = service.Description ?? (object)DBNull.Value;
            cmd.Parameters.Add(pDescription);

            IDbDataParameter pPrice = cmd.CreateParameter();
            pPrice.ParameterName = "@price";
            pPrice.Value = service.Price;
            cmd.Parameters.Add(pPrice);

            IDbDataParameter pActive = cmd.CreateParameter();
            pActive.ParameterName = "@isActive";
            pActive.Value = service.IsActive ? 1 : 0;
            cmd.Parameters.Add(pActive);
        }
    }
}
