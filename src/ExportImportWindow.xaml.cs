/*
 * Copies four groups of data (invoices with their items, services, customers and expenses) between
 * the database and CSV files in one chosen folder. The constructor's mode flag picks export or
 * import and relabels the window, and BtnExecute_Click checks that a folder and at least one table
 * are chosen before running ExportData or ImportData. Export writes one timestamped UTF-8 file per
 * table, with text passed through EscapeCsv. Import locates each file with FindCsv, splits it with
 * ReadCsvRecords and ParseCsvLine, and adds rows through the services while counting imported and
 * skipped rows.
 */
using ServicePOS.Data;
using ServicePOS.Dialogs;
using ServicePOS.Models;
using ServicePOS.Services;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;

namespace ServicePOS
{
    public partial class ExportImportWindow : System.Windows.Window
    {
        /// <summary>
        /// Set once in the constructor. It chooses the browse dialog text and whether the execute
        /// button exports or imports.
        /// </summary>
        private bool _isExport;

        /// <summary>
        /// Only import mode makes pnlImportOptions visible; in export mode the panel keeps whatever
        /// visibility the XAML gives it.
        /// </summary>
        public ExportImportWindow(bool isExport)
        {
            InitializeComponent();
            this._isExport = isExport;

            if (_isExport)
            {
                txtTitle.Text = "Export Data";
                txtSubtitle.Text = "Select tables to export as CSV files";
                btnExecute.Content = "Export";
                lblFilePath.Text = "Export Folder:";
                txtInfoTitle.Text = "Export Information";
                txtInfo.Text = "• Each table will be exported as a separate CSV file\n• Files will be named: TableName_YYYYMMDD_HHMMSS.csv\n• All data will be exported in UTF-8 encoding\n• Use these files to backup or transfer data";
            }
            else
            {
                txtTitle.Text = "Import Data";
                txtSubtitle.Text = "Select tables to import from CSV files";
                btnExecute.Content = "Import";
                lblFilePath.Text = "Import Folder:";
                pnlImportOptions.Visibility = Visibility.Visible;
                txtInfoTitle.Text = "Import Information";
                txtInfo.Text = "• Select folder containing CSV files to import\n• Files must be named: Invoices.csv, Services.csv, etc., or as an export named them\n• Existing records can be skipped or updated\n• Invalid data rows will be skipped with warnings";
            }
        }

        /// <summary>
        /// Copies the select-all state to the four table boxes; an indeterminate select-all counts
        /// as unchecked and clears them all.
        /// </summary>
        private void ChkSelectAll_Changed(object sender, RoutedEventArgs e)
        {
            bool isChecked = chkSelectAll.IsChecked == true;
            chkInvoices.IsChecked = isChecked;
            chkServices.IsChecked = isChecked;
            chkCustomers.IsChecked = isChecked;
            chkExpenses.IsChecked = isChecked;
        }

        /// <summary>
        /// Both modes use the same folder dialog with a different description. A cancelled dialog
        /// leaves the current path unchanged.
        /// </summary>
        private void BtnBrowse_Click(object sender, RoutedEventArgs e)
        {
            if (_isExport)
            {
                var folderDialog = new FolderBrowserDialog();
                folderDialog.Description = "Select folder to export files";
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    txtFilePath.Text = folderDialog.SelectedPath;
                }
            }
            else
            {
                var folderDialog = new FolderBrowserDialog();
                folderDialog.Description = "Select folder containing CSV files to import";
                if (folderDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    txtFilePath.Text = folderDialog.SelectedPath;
                }
            }
        }

        private void BtnExecute_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(txtFilePath.Text))
            {
                HandyMessageBox.Show("Please select a folder.", "Info",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Reading .Value requires each table box to hold true or false rather than null at
            // this point.
            if (!chkInvoices.IsChecked.Value && !chkServices.IsChecked.Value &&
                !chkCustomers.IsChecked.Value && !chkExpenses.IsChecked.Value)
            {
                HandyMessageBox.Show("Please select at least one table.", "Info",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // ExportData and ImportData each catch their own exceptions and show their own
            // message, so this catch only sees failures that escape them.
            try
            {
                if (_isExport)
                {
                    ExportData();
                }
                else
                {
                    ImportData();
                }
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show($"Error: {ex.Message}", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportData()
        {
            string folderPath = txtFilePath.Text;
            // The timestamp is taken once before any file is written, so every file of one run
            // ends in the same yyyyMMdd_HHmmss suffix. FindCsv later picks these files up as a
            // set.
            string timestamp = DateTime.Now.ToString("yyyyMMdd_HHmmss");
            List<string> exportedFiles = new List<string>();

            try
            {
                // Export Invoices
                if (chkInvoices.IsChecked == true)
                {
                    // The invoices box always produces two files, the invoices and their items, so
                    // the success count includes both.
                    string invoicePath = Path.Combine(folderPath, $"Invoices_{timestamp}.csv");
                    ExportInvoices(invoicePath);
                    exportedFiles.Add(invoicePath);

                    string invoiceItemsPath = Path.Combine(folderPath, $"InvoiceItems_{timestamp}.csv");
                    ExportInvoiceItems(invoiceItemsPath);
                    exportedFiles.Add(invoiceItemsPath);
                }

                // Export Services
                if (chkServices.IsChecked == true)
                {
                    string servicePath = Path.Combine(folderPath, $"Services_{timestamp}.csv");
                    ExportServices(servicePath);
                    exportedFiles.Add(servicePath);
                }

                // Export Customers
                if (chkCustomers.IsChecked == true)
                {
                    string customerPath = Path.Combine(folderPath, $"Customers_{timestamp}.csv");
                    ExportCustomers(customerPath);
                    exportedFiles.Add(customerPath);
                }

                // Export Expenses
                if (chkExpenses.IsChecked == true)
                {
                    string expensePath = Path.Combine(folderPath, $"Expenses_{timestamp}.csv");
                    ExportExpenses(expensePath);
                    exportedFiles.Add(expensePath);
                }

                // On success the dialog closes with DialogResult true. On failure it stays open,
                // and any files written by earlier steps remain in the folder.
                HandyMessageBox.Show($"Export completed successfully!\n\n{exportedFiles.Count} file(s) exported to:\n{folderPath}",
                               "Success",
                               MessageBoxButton.OK,
                               MessageBoxImage.Information);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show($"Export failed: {ex.Message}", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void ExportInvoices(string fileName)
        {
            var invoices = InvoiceService.GetAllInvoices();
            // The customer is named as well, because an imported customer gets a new id. Amounts
            // are written in the invariant culture, so a decimal comma cannot split a field.
            var customerNames = CustomerService.GetAllCustomers().ToDictionary(c => c.Id, c => c.Name);
            var sb = new StringBuilder();
            // The column order must match the indexes ImportInvoices reads: 0 number, 1 customer,
            // 2 date, 3 to 6 amounts, 7 notes, 9 status, 10 customer name.
            sb.AppendLine("InvoiceNumber,CustomerId,IssueDate,SubTotal,DiscountAmount,TaxAmount,Total,Notes,UserId,Status,CustomerName");

            foreach (var invoice in invoices)
            {
                // A customer id with no matching customer gives a null name, which EscapeCsv
                // writes as an empty field. The import then falls back to the numeric id in column
                // 1.
                sb.AppendLine($"{EscapeCsv(invoice.InvoiceNumber)}," +
                             $"{invoice.CustomerId}," +
                             $"{invoice.IssueDate:yyyy-MM-dd HH:mm:ss}," +
                             $"{invoice.SubTotal.ToString(CultureInfo.InvariantCulture)}," +
                             $"{invoice.DiscountAmount.ToString(CultureInfo.InvariantCulture)}," +
                             $"{invoice.TaxAmount.ToString(CultureInfo.InvariantCulture)}," +
                             $"{invoice.Total.ToString(CultureInfo.InvariantCulture)}," +
                             $"{EscapeCsv(invoice.Notes)}," +
                             $"{invoice.UserId}," +
                             $"{EscapeCsv(invoice.Status)}," +
                             $"{EscapeCsv(customerNames.GetValueOrDefault(invoice.CustomerId))}");
            }

            // Encoding.UTF8 writes a byte-order mark; File.ReadAllText in ReadCsvRecords strips it
            // again, so it does not end up in the first header field.
            File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// Reads items directly from the database, joined to their invoice so that each row carries
        /// the invoice number. ImportInvoices groups items by that number because it creates
        /// invoices without reusing their ids.
        /// </summary>
        private void ExportInvoiceItems(string fileName)
        {
            var sb = new StringBuilder();
            sb.AppendLine("InvoiceNumber,ServiceId,ServiceName,Description,Quantity,UnitPrice,DiscountPercent,TaxPercent,Total");

            using (IDbConnection conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    // The INNER JOIN drops any item whose invoice row does not exist, and ordering
                    // by number keeps each invoice's items together in the file.
                    cmd.CommandText = @"
                        SELECT i.InvoiceNumber, ii.ServiceId, ii.ServiceName, ii.Description, 
                               ii.Quantity, ii.UnitPrice, ii.DiscountPercent, ii.TaxPercent, ii.Total
                        FROM InvoiceItems ii
                        INNER JOIN Invoices i ON ii.InvoiceId = i.Id
                        ORDER BY i.InvoiceNumber";

                    using (IDataReader rdr = cmd.ExecuteReader())
                    {
                        while (rdr.Read())
                        {
                            // A null ServiceId reads as DBNull, which formats as an empty field;
                            // ImportInvoices turns that empty field back into a null ServiceId.
                            sb.AppendLine($"{EscapeCsv(rdr["InvoiceNumber"].ToString())}," +
                                         $"{rdr["ServiceId"]}," +
                                         $"{EscapeCsv(rdr["ServiceName"].ToString())}," +
                                         $"{EscapeCsv(rdr["Description"]?.ToString())}," +
                                         $"{Convert.ToString(rdr["Quantity"], CultureInfo.InvariantCulture)}," +
                                         $"{Convert.ToString(rdr["UnitPrice"], CultureInfo.InvariantCulture)}," +
                                         $"{Convert.ToString(rdr["DiscountPercent"], CultureInfo.InvariantCulture)}," +
                                         $"{Convert.ToString(rdr["TaxPercent"], CultureInfo.InvariantCulture)}," +
                                         $"{Convert.ToString(rdr["Total"], CultureInfo.InvariantCulture)}");
                        }
                    }
                }
            }

            File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// No id is exported, because the import matches services by Name alone. IsActive is
        /// written as 1 or 0, and only an exact "1" is read back as true.
        /// </summary>
        private void ExportServices(string fileName)
        {
            var services = ServiceService.GetAllServices();
            var sb = new StringBuilder();
            sb.AppendLine("Name,Description,Price,IsActive");

            foreach (var service in services)
            {
                sb.AppendLine($"{EscapeCsv(service.Name)}," +
                             $"{EscapeCsv(service.Description)}," +
                             $"{service.Price.ToString(CultureInfo.InvariantCulture)}," +
                             $"{(service.IsActive ? 1 : 0)}");
            }

            File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// The column order Name, Phone, Email, Address, CreatedDate matches indexes 0 to 4 in
        /// ImportCustomers.
        /// </summary>
        private void ExportCustomers(string fileName)
        {
            var customers = CustomerService.GetAllCustomers();
            var sb = new StringBuilder();
            sb.AppendLine("Name,Phone,Email,Address,CreatedDate");

            foreach (var customer in customers)
            {
                sb.AppendLine($"{EscapeCsv(customer.Name)}," +
                             $"{EscapeCsv(customer.Phone)}," +
                             $"{EscapeCsv(customer.Email)}," +
                             $"{EscapeCsv(customer.Address)}," +
                             $"{customer.CreatedDate:yyyy-MM-dd HH:mm:ss}");
            }

            File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
        }

        /// <summary>
        /// The category is written by name rather than id. ImportExpenses looks the name up and
        /// skips the row when no category of that name exists.
        /// </summary>
        private void ExportExpenses(string fileName)
        {
            var expenses = ExpenseService.GetAllExpenses();
            var sb = new StringBuilder();
            sb.AppendLine("Date,CategoryName,Type,IsDirect,Amount,Description,Notes");

            foreach (var expense in expenses)
            {
                sb.AppendLine($"{expense.Date:yyyy-MM-dd HH:mm:ss}," +
                             $"{EscapeCsv(expense.CategoryName)}," +
                             $"{EscapeCsv(expense.Type)}," +
                             $"{(expense.IsDirect ? 1 : 0)}," +
                             $"{expense.Amount.ToString(CultureInfo.InvariantCulture)}," +
                             $"{EscapeCsv(expense.Description)}," +
                             $"{EscapeCsv(expense.Notes)}");
            }

            File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
        }

        private void ImportData()
        {
            // Each table is read from TableName.csv, or else from the newest file an export wrote
            // for it (TableName_YYYYMMDD_HHMMSS.csv), so an exported folder imports as it stands.
            string folderPath = txtFilePath.Text;
            // The comparison with false makes both checked and indeterminate mean skip; only an
            // explicitly unchecked box turns duplicate skipping off.
            bool skipDuplicates = chkSkipDuplicates.IsChecked != false;
            List<string> summaryLines = new List<string>();
            int totalImported = 0;
            int totalSkipped = 0;

            try
            {
                // Import Customers
                if (chkCustomers.IsChecked == true)
                {
                    // A missing file returns 0 imported and 0 skipped, so a summary line still
                    // appears for every checked table.
                    var result = ImportCustomers(FindCsv(folderPath, "Customers"), skipDuplicates);
                    summaryLines.Add($"Customers: {result.Item1} imported, {result.Item2} skipped");
                    totalImported += result.Item1;
                    totalSkipped += result.Item2;
                }

                // Import Services
                if (chkServices.IsChecked == true)
                {
                    var result = ImportServices(FindCsv(folderPath, "Services"), skipDuplicates);
                    summaryLines.Add($"Services: {result.Item1} imported, {result.Item2} skipped");
                    totalImported += result.Item1;
                    totalSkipped += result.Item2;
                }

                // Import Expenses
                if (chkExpenses.IsChecked == true)
                {
                    // Expenses take no duplicate flag, so importing the same file twice adds every
                    // expense twice.
                    var result = ImportExpenses(FindCsv(folderPath, "Expenses"));
                    summaryLines.Add($"Expenses: {result.Item1} imported, {result.Item2} skipped");
                    totalImported += result.Item1;
                    totalSkipped += result.Item2;
                }

                // Import Invoices
                if (chkInvoices.IsChecked == true)
                {
                    // Invoices receive the folder rather than a single path, because they need
                    // both the Invoices file and the InvoiceItems file.
                    var result = ImportInvoices(folderPath, skipDuplicates);
                    summaryLines.Add($"Invoices: {result.Item1} imported, {result.Item2} skipped");
                    totalImported += result.Item1;
                    totalSkipped += result.Item2;
                }

                string summary = string.Join("\n", summaryLines);
                // If one table throws past its own row handling, the outer catch shows the error.
                // Tables imported before it stay in the database, and the dialog stays open.
                HandyMessageBox.Show($"Import completed!\n\n{summary}\n\nTotal: {totalImported} imported, {totalSkipped} skipped",
                               "Success",
                               MessageBoxButton.OK,
                               MessageBoxImage.Information);
                DialogResult = true;
                Close();
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show($"Import failed: {ex.Message}", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private static string FindCsv(string folderPath, string tableName)
        {
            string plainName = Path.Combine(folderPath, tableName + ".csv");
            // A missing folder returns the plain path unchanged, which keeps Directory.GetFiles
            // from being called on a folder that does not exist; the caller's File.Exists check
            // then yields zero counts.
            if (File.Exists(plainName) || !Directory.Exists(folderPath))
                return plainName;
            // The timestamp sorts by time, so the last name is the newest export.
            return Directory.GetFiles(folderPath, tableName + "_*.csv").OrderBy(f => f).LastOrDefault() ?? plainName;
        }

        /// <summary>
        /// Record 0 is the header and is skipped. Rows with fewer than five fields are passed over
        /// without being counted as either imported or skipped.
        /// </summary>
        private Tuple<int, int> ImportCustomers(string fileName, bool skipDuplicates)
        {
            if (!File.Exists(fileName))
                return new Tuple<int, int>(0, 0);

            var lines = ReadCsvRecords(fileName);
            int imported = 0, skipped = 0;

            for (int i = 1; i < lines.Length; i++)
            {
                try
                {
                    var values = ParseCsvLine(lines[i]);
                    if (values.Length < 5) continue;

                    string name = values[0];
                    if (skipDuplicates)
                    {
                        // The customer list is reloaded for every row, so a name added earlier
                        // from the same file is found and a second row with that name is skipped.
                        var existing = CustomerService.GetAllCustomers().FirstOrDefault(c => c.Name == name);
                        if (existing != null)
                        {
                            skipped++;
                            continue;
                        }
                    }

                    // DateTime.Parse uses the current culture. A date it cannot read throws into
                    // the catch, and the row counts as skipped.
                    var customer = new Customer
                    {
                        Name = name,
                        Phone = values[1],
                        Email = values[2],
                        Address = values[3],
                        CreatedDate = DateTime.Parse(values[4])
                    };

                    CustomerService.AddCustomer(customer);
                    imported++;
                }
                catch
                {
                    // Any failure on a row, whether from parsing or from AddCustomer, counts it as
                    // skipped and moves on to the next row.
                    skipped++;
                }
            }

            return new Tuple<int, int>(imported, skipped);
        }

        /// <summary>
        /// Uses the same row loop as ImportCustomers with four columns. Price is parsed in the
        /// invariant culture to match how ExportServices wrote it.
        /// </summary>
        private Tuple<int, int> ImportServices(string fileName, bool skipDuplicates)
        {
            if (!File.Exists(fileName))
                return new Tuple<int, int>(0, 0);

            var lines = ReadCsvRecords(fileName);
            int imported = 0, skipped = 0;

            for (int i = 1; i < lines.Length; i++)
            {
                try
                {
                    var values = ParseCsvLine(lines[i]);
                    if (values.Length < 4) continue;

                    string name = values[0];
                    if (skipDuplicates)
                    {
                        // Services are reloaded per row, like customers, so duplicate names within
                        // one file are also caught.
                        var existing = ServiceService.GetAllServices().FirstOrDefault(s => s.Name == name);
                        if (existing != null)
                        {
                            skipped++;
                            continue;
                        }
                    }

                    var service = new Service
                    {
                        Name = name,
                        Description = values[1],
                        Price = decimal.Parse(values[2], CultureInfo.InvariantCulture),
                        IsActive = values[3] == "1"
                    };

                    ServiceService.AddService(service);
                    imported++;
                }
                catch
                {
                    skipped++;
                }
            }

            return new Tuple<int, int>(imported, skipped);
        }

        /// <summary>
        /// Takes no duplicate flag, so every valid row is added. Each expense is recorded under the
        /// current session user rather than anyone named in the file.
        /// </summary>
        private Tuple<int, int> ImportExpenses(string fileName)
        {
            if (!File.Exists(fileName))
                return new Tuple<int, int>(0, 0);

            var lines = ReadCsvRecords(fileName);
            int imported = 0, skipped = 0;

            for (int i = 1; i < lines.Length; i++)
            {
                try
                {
                    var values = ParseCsvLine(lines[i]);
                    if (values.Length < 7) continue;

                    // Categories are read again for each row. A category name that matches none of
                    // them counts the row as skipped rather than creating a new category.
                    var categories = ExpenseService.GetAllCategories();
                    var category = categories.FirstOrDefault(c => c.CategoryName == values[1]);
                    if (category == null) { skipped++; continue; }

                    var expense = new Expense
                    {
                        Date = DateTime.Parse(values[0]),
                        CategoryID = category.CategoryID,
                        Type = values[2],
                        IsDirect = values[3] == "1",
                        Amount = decimal.Parse(values[4], CultureInfo.InvariantCulture),
                        Description = values[5],
                        Notes = values[6],
                        UserId = SessionManager.CurrentUser.Id
                    };

                    ExpenseService.AddExpense(expense);
                    imported++;
                }
                catch
                {
                    skipped++;
                }
            }

            return new Tuple<int, int>(imported, skipped);
        }

        /// <summary>
        /// Both the invoice file and the item file must exist, otherwise the result is 0 and 0.
        /// Items are grouped by invoice number before any invoice is read, so each invoice finds
        /// its items wherever they appear in the item file.
        /// </summary>
        private Tuple<int, int> ImportInvoices(string folderPath, bool skipDuplicates)
        {
            string invoicesFile = FindCsv(folderPath, "Invoices");
            string invoiceItemsFile = FindCsv(folderPath, "InvoiceItems");

            if (!File.Exists(invoicesFile) || !File.Exists(invoiceItemsFile))
                return new Tuple<int, int>(0, 0);

            var invoiceLines = ReadCsvRecords(invoicesFile);
            var itemLines = ReadCsvRecords(invoiceItemsFile);

            int imported = 0, skipped = 0;

            // Parse invoice items first
            Dictionary<string, List<string[]>> invoiceItemsDict = new Dictionary<string, List<string[]>>();
            // Item rows with fewer than nine fields are dropped without counting. Within each
            // invoice, items keep the order they had in the file.
            for (int i = 1; i < itemLines.Length; i++)
            {
                var values = ParseCsvLine(itemLines[i]);
                if (values.Length >= 9)
                {
                    string invoiceNumber = values[0];
                    if (!invoiceItemsDict.ContainsKey(invoiceNumber))
                        invoiceItemsDict[invoiceNumber] = new List<string[]>();
                    invoiceItemsDict[invoiceNumber].Add(values);
                }
            }

            // Customers are imported before invoices, so one read finds every named customer.
            var customers = CustomerService.GetAllCustomers();

            // Import invoices
            for (int i = 1; i < invoiceLines.Length; i++)
            {
                try
                {
                    var values = ParseCsvLine(invoiceLines[i]);
                    // Rows with fewer than ten fields are passed over uncounted, like the short
                    // rows of the other tables.
                    if (values.Length < 10) continue;

                    string invoiceNumber = values[0];
                    // The date is parsed before the duplicate check, so a row with an unreadable
                    // date counts as skipped even when its number already exists.
                    DateTime issueDate = DateTime.Parse(values[2]);
                    string status = values.Length > 9 ? values[9] : "Valid";

                    // Check for duplicates
                    if (skipDuplicates)
                    {
                        var existing = InvoiceService.GetAllInvoices().FirstOrDefault(inv => inv.InvoiceNumber == invoiceNumber);
                        if (existing != null)
                        {
                            skipped++;
                            continue;
                        }
                    }

                    // Get invoice items
                    if (!invoiceItemsDict.ContainsKey(invoiceNumber))
                    {
                        skipped++;
                        continue;
                    }

                    var items = new List<InvoiceItem>();
                    // If any single item fails to parse, the exception skips the whole invoice,
                    // not just that item.
                    foreach (var itemData in invoiceItemsDict[invoiceNumber])
                    {
                        items.Add(new InvoiceItem
                        {
                            ServiceId = string.IsNullOrEmpty(itemData[1]) ? (int?)null : int.Parse(itemData[1]),
                            ServiceName = itemData[2],
                            Description = itemData[3],
                            Quantity = decimal.Parse(itemData[4], CultureInfo.InvariantCulture),
                            UnitPrice = decimal.Parse(itemData[5], CultureInfo.InvariantCulture),
                            DiscountPercent = decimal.Parse(itemData[6], CultureInfo.InvariantCulture),
                            TaxPercent = decimal.Parse(itemData[7], CultureInfo.InvariantCulture),
                            Total = decimal.Parse(itemData[8], CultureInfo.InvariantCulture)
                        });
                    }

                    // Create invoice
                    InvoiceService.CreateInvoiceWithDetails(
                        invoiceNumber,
                        issueDate,
                        // A named customer is found by name, since it has a new id once imported.
                        values.Length > 10 && values[10] != "" ? customers.First(c => c.Name == values[10]).Id
                            : string.IsNullOrEmpty(values[1]) ? (int?)null : int.Parse(values[1]),
                        decimal.Parse(values[3], CultureInfo.InvariantCulture),
                        decimal.Parse(values[4], CultureInfo.InvariantCulture),
                        decimal.Parse(values[5], CultureInfo.InvariantCulture),
                        decimal.Parse(values[6], CultureInfo.InvariantCulture),
                        values[7],
                        SessionManager.CurrentUser.Id,
                        status,
                        items
                    );

                    imported++;
                }
                catch (Exception)
                {
                    skipped++;
                }
            }

            return new Tuple<int, int>(imported, skipped);
        }

        /// <summary>
        /// Null and empty values both become an empty field, so the import reads them back as ""
        /// rather than null. A value containing a comma, quote or line feed is wrapped in quotes
        /// with inner quotes doubled; for example, a"b,c becomes "a""b,c".
        /// </summary>
        private string EscapeCsv(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            if (value.Contains(",") || value.Contains("\"") || value.Contains("\n"))
                return $"\"{value.Replace("\"", "\"\"")}\"";

            return value;
        }

        /// <summary>
        /// Splits the file into records at line breaks outside quotes, so a quoted field keeps its
        /// line breaks.
        /// </summary>
        private static string[] ReadCsvRecords(string fileName)
        {
            var records = new List<string>();
            var current = new StringBuilder();
            bool inQuotes = false;
            foreach (char c in File.ReadAllText(fileName, Encoding.UTF8))
            {
                // A doubled quote toggles the state twice and leaves it unchanged, so escaped
                // quotes do not end a quoted section.
                if (c == '"')
                    inQuotes = !inQuotes;
                // Outside quotes a carriage return is dropped and a line feed ends a record, so
                // files with either CRLF or LF breaks split the same way.
                if (!inQuotes && (c == '\r' || c == '\n'))
                {
                    if (c == '\n')
                    {
                        records.Add(current.ToString());
                        current.Clear();
                    }
                    continue;
                }
                current.Append(c);
            }
            // A last line with no trailing break is kept, while a blank line becomes an empty
            // record that fails every column-count check.
            if (current.Length > 0)
                records.Add(current.ToString());
            return records.ToArray();
        }

        /// <summary>
        /// Splits one record at commas outside quotes; quotes that open or close a field are
        /// dropped. Example: "a""b,c",1 gives the two fields a"b,c and 1. The last field is added
        /// after the loop, so an empty line yields one empty field and a trailing comma yields an
        /// extra empty field.
        /// </summary>
        private string[] ParseCsvLine(string line)
        {
            var result = new List<string>();
            bool inQuotes = false;
            StringBuilder current = new StringBuilder();

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];

                if (c == '"')
                {
                    // Only inside quotes does a doubled quote become one literal quote. Outside
                    // quotes, "" toggles twice and adds nothing.
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                }
                else if (c == ',' && !inQuotes)
                {
                    result.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }

            result.Add(current.ToString());
            return result.ToArray();
        }

        /// <summary>
        /// Setting DialogResult to false closes the window and returns false to whoever opened it
        /// with ShowDialog.
        /// </summary>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}
