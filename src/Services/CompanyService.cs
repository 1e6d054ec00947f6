/*
 * Reads and writes the company profile stored in the Company table. GetCompany opens a fresh
 * connection from DatabaseManager, takes the first row the query returns and maps its columns onto
 * a Company object, or returns null when the table is empty. UpdateCompany writes every editable
 * column back in one parameterized UPDATE keyed on Id and reports whether a row changed. Neither
 * method keeps a connection or other state between calls. A caller normally reads the profile,
 * edits that object and passes it back, so its Id matches the stored row.
 */
using System;
using System.Data;
using ServicePOS.Data;
using ServicePOS.Models;

namespace ServicePOS.Services
{
    public static class CompanyService
    {
        /// <summary>
        /// Builds a Company from whichever row LIMIT 1 returns; with no ORDER BY, more than one row
        /// in the table means any of them may come back.
        /// </summary>
        public static Company GetCompany()
        {
            using (IDbConnection conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = "SELECT * FROM Company LIMIT 1";
                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        if (reader.Read())
                        {
                            // Columns follow three null rules. Logo, CRNumber and BranchNumber
                            // check for DBNull and become null. VATNumber, Address, Contact and
                            // Note use ?. on the column value, which is DBNull rather than null,
                            // so a NULL column gives DBNull's empty string. Name and InvoiceType
                            // call ToString directly. Logo is cast straight to byte[], so that
                            // column must hold binary data when not NULL.
                            return new Company
                            {
                                Id = Convert.ToInt32(reader["Id"]),
                                Name = reader["Name"].ToString() ?? "",
                                InvoiceType = reader["InvoiceType"].ToString() ?? "",
                                Logo = reader["Logo"] != DBNull.Value ? (byte[])reader["Logo"] : null,
                                VATNumber = reader["VATNumber"]?.ToString(),
                                CRNumber = reader["CRNumber"] != DBNull.Value ? reader["CRNumber"].ToString() : null,
                                BranchNumber = reader["BranchNumber"] != DBNull.Value ? reader["BranchNumber"].ToString() : null,
                                Address = reader["Address"]?.ToString(),
                                Contact = reader["Contact"]?.ToString(),
                                Note = reader["Note"]?.ToString()
                            };
                        }
                    }
                }
            }
            // Reached only when the query returns no rows, so callers must check for null before
            // using the result.
            return null;
        }

        public static bool UpdateCompany(Company company)
        {
            using (IDbConnection conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = @"UPDATE Company SET Name = @name, InvoiceType = @invoiceType, Logo = @logo, 
                                        VATNumber = @vat, CRNumber = @cr, BranchNumber = @branch,
                                        Address = @address, Contact = @contact, 
                                        Note = @note WHERE Id = @id";
                    
                    // Name and InvoiceType are passed as they are, with no DBNull substitution,
                    // unlike the optional fields below.
                    IDbDataParameter pName = cmd.CreateParameter(); pName.ParameterName = "@name"; pName.Value = company.Name; cmd.Parameters.Add(pName);
                    IDbDataParameter pType = cmd.CreateParameter(); pType.ParameterName = "@invoiceType"; pType.Value = company.InvoiceType; cmd.Parameters.Add(pType);
                    // A null model value is sent as DBNull.Value so the column is set to SQL NULL;
                    // the (object) cast lets ?? combine a byte[] or string with DBNull.
                    IDbDataParameter pLogo = cmd.CreateParameter(); pLogo.ParameterName = "@logo"; pLogo.Value = company.Logo ?? (object)DBNull.Value; cmd.Parameters.Add(pLogo);
                    IDbDataParameter pVat = cmd.CreateParameter(); pVat.ParameterName = "@vat"; pVat.Value = company.VATNumber ?? (object)DBNull.Value; cmd.Parameters.Add(pVat);
                    IDbDataParameter pCr = cmd.CreateParameter(); pCr.ParameterName = "@cr"; pCr.Value = company.CRNumber ?? (object)DBNull.Value; cmd.Parameters.Add(pCr);
                    IDbDataParameter pBranch = cmd.CreateParameter(); pBranch.ParameterName = "@branch"; pBranch.Value = company.BranchNumber ?? (object)DBNull.Value; cmd.Parameters.Add(pBranch);
                    IDbDataParameter pAddress = cmd.CreateParameter(); pAddress.ParameterName = "@address"; pAddress.Value = company.Address ?? (object)DBNull.Value; cmd.Parameters.Add(pAddress);
                    IDbDataParameter pContact = cmd.CreateParameter(); pContact.ParameterName = "@contact"; pContact.Value = company.Contact ?? (object)DBNull.Value; cmd.Parameters.Add(pContact);
                    IDbDataParameter pNote = cmd.CreateParameter(); pNote.ParameterName = "@note"; pNote.Value = company.Note ?? (object)DBNull.Value; cmd.Parameters.Add(pNote);
                    // Id only selects the row to overwrite and is never itself changed.
                    IDbDataParameter pId = cmd.CreateParameter(); pId.ParameterName = "@id"; pId.Value = company.Id; cmd.Parameters.Add(pId);
                    
                    // ExecuteNonQuery returns the affected-row count. For example, a matching Id
                    // gives 1 and true, and an Id with no row gives 0 and false.
                    return cmd.ExecuteNonQuery() > 0;
                }
            }
        }
    }
}
