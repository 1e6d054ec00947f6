/*
 * Produces a sales report from invoices for a chosen date range. The generate handler checks the
 * inputs. GenerateReport then builds one grouped SQL query over valid invoices joined to their
 * items, using the Year or Month choice, the optional service name and description columns and the
 * checked sums, and loads the result into _reportData. DisplayReport builds the grid columns from
 * that table at run time. It also fills the summary boxes, subtracting an expense total from a
 * separate query from the summed revenue column. Export writes the same table plus the on-screen
 * summary text to a CSV file, so a report must be generated first.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Data;
using Microsoft.Win32;
using System.Text;
using System.IO;
using ServicePOS.Data;
using ServicePOS.Dialogs;

using MySql.Data.MySqlClient;
using System.Linq;

namespace ServicePOS.Pages
{
    public partial class ReportsPage : Page
    {
        /// <summary>
        /// Result of the last query that loaded; null until the first report. Both the grid display
        /// and the CSV export read it.
        /// </summary>
        private DataTable _reportData;

        /// <summary>
        /// Defaults the range to run from the first day of the current month up to now. The To
        /// date's time of day is dropped later, when the date is formatted as yyyy-MM-dd.
        /// </summary>
        public ReportsPage()
        {
            InitializeComponent();
            
            // Set default dates
            dpFromDate.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            dpToDate.SelectedDate = DateTime.Now;
        }

        /// <summary>
        /// Copies the master box's state to both grouping-column boxes. An indeterminate master
        /// counts as unchecked, because only an explicit true is compared.
        /// </summary>
        private void ChkAllColumns_Changed(object sender, RoutedEventArgs e)
        {
            bool isChecked = chkAllColumns.IsChecked == true;
            chkServiceName.IsChecked = isChecked;
            chkDescription.IsChecked = isChecked;
        }

        /// <summary>
        /// Copies the master box's state to all five value boxes, again treating an indeterminate
        /// master as unchecked.
        /// </summary>
        private void ChkAllValues_Changed(object sender, RoutedEventArgs e)
        {
            bool isChecked = chkAllValues.IsChecked == true;
            chkQuantity.IsChecked = isChecked;
            chkTotalPrice.IsChecked = isChecked;
            chkTotalDiscounts.IsChecked = isChecked;
            chkTotalTaxes.IsChecked = isChecked;
            chkRevenue.IsChecked = isChecked;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure with a warning. The selectedValues
        /// list is used here only for its count, since GenerateReport reads the checkboxes again
        /// itself.
        /// </summary>
        private void BtnGenerate_Click(object sender, RoutedEventArgs e)
        {
            // Validate date selection
            if (!dpFromDate.SelectedDate.HasValue || !dpToDate.SelectedDate.HasValue)
            {
                HandyMessageBox.Show("Please select both From and To dates.", "Validation Error", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Equal dates pass and give a single-day report, because both bounds are inclusive in
            // the query.
            if (dpFromDate.SelectedDate.Value > dpToDate.SelectedDate.Value)
            {
                HandyMessageBox.Show("From Date cannot be later than To Date.", "Validation Error", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Validate values selection
            var selectedValues = new List<string>();
            if (chkQuantity.IsChecked == true)
                selectedValues.Add("Quantity");
            if (chkTotalPrice.IsChecked == true)
                selectedValues.Add("TotalPrice");
            if (chkTotalDiscounts.IsChecked == true)
                selectedValues.Add("TotalDiscounts");
            if (chkTotalTaxes.IsChecked == true)
                selectedValues.Add("TotalTaxes");
            if (chkRevenue.IsChecked == true)
                selectedValues.Add("Revenue");

            if (selectedValues.Count == 0)
            {
                HandyMessageBox.Show("Please select at least one value to display.", "Validation Error", 
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            // Any exception from building, running or displaying the report is shown as a message
            // instead of leaving the click handler. If the query itself fails, _reportData keeps
            // the previous table.
            try
            {
                GenerateReport();
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show($"Error generating report: {ex.Message}", "Error", 
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void GenerateReport()
        {
            DatabaseManager.InitializeDatabase();

            DateTime fromDate = dpFromDate.SelectedDate.Value;
            DateTime toDate = dpToDate.SelectedDate.Value;

            // Build SQL query based on selections
            string groupByClause = "";
            string selectClause = "";
            // Every expression selected outside an aggregate is also added here, so GROUP BY and
            // ORDER BY list the same non-aggregated columns that the select list has.
            List<string> groupByColumns = new List<string>();

            // Time grouping
            string yearFormat = Properties.Settings.Default.DatabaseType == "SQLite" 
                ? "strftime('%Y', i.IssueDate)" 
                : "DATE_FORMAT(i.IssueDate, '%Y')";
            
            // The DatabaseType setting picks the dialect: SQLite strftime when it equals "SQLite",
            // otherwise the MySQL DATE_FORMAT. Both yield year or year-dash-month text, which
            // sorts in calendar order.
            string monthFormat = Properties.Settings.Default.DatabaseType == "SQLite" 
                ? "strftime('%Y-%m', i.IssueDate)" 
                : "DATE_FORMAT(i.IssueDate, '%Y-%m')";

            // Year is tested before Month. The period expression starts the select list, and the
            // later columns are appended with a leading comma.
            if (rbYear.IsChecked == true)
            {
                selectClause = $"{yearFormat} as Year";
                groupByColumns.Add(yearFormat);
            }
            else if (rbMonth.IsChecked == true)
            {
                selectClause = $"{monthFormat} as Month";
                groupByColumns.Add(monthFormat);
            }

            // Service name and description
            if (chkServiceName.IsChecked == true)
            {
                selectClause += ", ii.ServiceName";
                groupByColumns.Add("ii.ServiceName");
            }
            if (chkDescription.IsChecked == true)
            {
                selectClause += ", ii.Description";
                groupByColumns.Add("ii.Description");
            }

            // Grouping and ordering share this list, so rows come back sorted by period first,
            // then by service name, then by description.
            groupByClause = string.Join(", ", groupByColumns);

            // Aggregate values
            List<string> valueClause = new List<string>();
            // Each checked value becomes one SUM whose alias is the name that DisplayReport and
            // RenameColumnHeader match on, so the aliases must stay in step with those names.
            if (chkQuantity.IsChecked == true)
                valueClause.Add("SUM(ii.Quantity) as Quantity");
            
            if (chkTotalPrice.IsChecked == true)
                valueClause.Add("SUM(ii.Quantity * ii.UnitPrice) as TotalPrice");
            
           // The discount amount is quantity times price times the percent over 100. For example,
           // 2 items at 50 with a 10 percent discount give 10.
           if (chkTotalDiscounts.IsChecked == true)
                valueClause.Add("SUM(ii.Quantity * ii.UnitPrice * ii.DiscountPercent / 100) as TotalDiscounts");
            
           // Tax is charged on the price after discount. With 2 items at 50, a 10 percent discount
           // and a 20 percent tax, the tax is 100 × 0.9 × 0.2 = 18.
           if (chkTotalTaxes.IsChecked == true)
               {
                   string taxFormula = $@"SUM(
                                          (ii.Quantity * ii.UnitPrice) 
                                          * (1 - ii.DiscountPercent / 100.0)
                                          * ii.TaxPercent / 100.0
                                        ) AS TotalTaxes";

           valueClause.Add(taxFormula);
               }
            
            // Revenue is gross minus discounts and leaves tax out; for the same item it is 100 −
            // 10 = 90. This is the only value column the summary adds up.
            if (chkRevenue.IsChecked == true)
                valueClause.Add("SUM(ii.Quantity * ii.UnitPrice) - SUM(ii.Quantity * ii.UnitPrice * ii.DiscountPercent / 100) as Revenue");

            // The period and column choices are placed into the SQL text, while the dates go in as
            // parameters. Only invoices with Status 'Valid' count. Comparing DATE(IssueDate) with
            // yyyy-MM-dd text makes both ends whole, inclusive days.
            string valueString = string.Join(", ", valueClause);

            // Final SQL query
            string sql = $@"
                SELECT 
                    {selectClause},
                    {valueString}
                FROM Invoices i
                INNER JOIN InvoiceItems ii ON i.Id = ii.InvoiceId
                WHERE i.Status = 'Valid'
                    AND DATE(i.IssueDate) >= @fromDate
                    AND DATE(i.IssueDate) <= @toDate
                GROUP BY {groupByClause}
                ORDER BY {groupByClause}";

            // Execute query. The table replaces the shown report only once it has loaded.
            var reportData = new DataTable();

            using (IDbConnection conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = sql;

                    // Dates are passed as yyyy-MM-dd strings, the same form DATE() returns. The
                    // current time held in the default To date therefore does not cut off invoices
                    // later that day.
                    IDbDataParameter p1 = cmd.CreateParameter();
                    p1.ParameterName = "@fromDate";
                    p1.Value = fromDate.ToString("yyyy-MM-dd");
                    cmd.Parameters.Add(p1);

                    IDbDataParameter p2 = cmd.CreateParameter();
                    p2.ParameterName = "@toDate";
                    p2.Value = toDate.ToString("yyyy-MM-dd");
                    cmd.Parameters.Add(p2);

                    using (IDataReader reader = cmd.ExecuteReader())
                    {
                        // Load takes the column names and types from the reader, so the grid
                        // columns follow the select aliases and the numeric types the provider
                        // returns.
                        reportData.Load(reader);
                    }
                }
            }

            // DisplayReport reads this field and the date pickers directly, so the field must be
            // set before the call.
            _reportData = reportData;
            DisplayReport();
        }

        /// <summary>
        /// Sums Amount for expenses whose Date falls in the inclusive day range, independent of any
        /// invoice grouping. SUM over no matching rows gives NULL, which arrives as DBNull and is
        /// returned as 0.
        /// </summary>
        private decimal GetTotalExpenses(DateTime fromDate, DateTime toDate)
        {
            // Sum of the expenses in the date range
            using (IDbConnection conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (IDbCommand cmd = conn.CreateCommand())
                {
                    cmd.CommandText = $@"
                        SELECT SUM(Amount) as TotalExpense
                        FROM Expenses
                        WHERE DATE(Date) >= @fromDate AND DATE(Date) <= @toDate";

                    IDbDataParameter param1 = cmd.CreateParameter();
                    param1.ParameterName = "@fromDate";
                    param1.Value = fromDate.ToString("yyyy-MM-dd");
                    cmd.Parameters.Add(param1);

                    IDbDataParameter param2 = cmd.CreateParameter();
                    param2.ParameterName = "@toDate";
                    param2.Value = toDate.ToString("yyyy-MM-dd");
                    cmd.Parameters.Add(param2);

                    object result = cmd.ExecuteScalar();
                    return result != DBNull.Value ? Convert.ToDecimal(result) : 0;
                }
            }
        }

        /// <summary>
        /// Rebuilds the grid from _reportData, computes the revenue, expense and profit summary,
        /// and enables export only when rows exist.
        /// </summary>
        private void DisplayReport()
        {
            // Clear previous columns
            dgReport.Columns.Clear();

            // Add columns dynamically
            foreach (DataColumn column in _reportData.Columns)
            {
                // The header shows the display name, and the binding uses the raw column name,
                // which matches the DataView's property for that column.
                var dgColumn = new DataGridTextColumn
                {
                    Header = RenameColumnHeader(column.ColumnName),
                    Binding = new System.Windows.Data.Binding(column.ColumnName)
                };

                // Check if this is a numeric column (quantity, price, discounts, taxes, revenue)
                if (column.ColumnName == "Quantity" || column.ColumnName == "TotalPrice" || 
                    column.ColumnName == "TotalDiscounts" || column.ColumnName == "TotalTaxes" || 
                    column.ColumnName == "Revenue")
                {
                    // Create style for header alignment
                    var headerStyle = new Style(typeof(System.Windows.Controls.Primitives.DataGridColumnHeader), dgReport.ColumnHeaderStyle);
                    // The new style is based on the grid's ColumnHeaderStyle, so only the
                    // alignment changes and the rest of the header look is kept.
                    headerStyle.Setters.Add(new Setter(Control.HorizontalContentAlignmentProperty, HorizontalAlignment.Right));
                    dgColumn.HeaderStyle = headerStyle;
                }

                // Format numeric columns
                if (column.DataType == typeof(decimal) || column.DataType == typeof(double))
                {
                    // Decimal and double cells show two decimals with group separators. For
                    // example, 1234.5 shows as 1,234.50 in a culture that groups with commas.
                    dgColumn.Binding.StringFormat = "N2";
                    var style = new Style(typeof(TextBlock));
                    style.Setters.Add(new Setter(TextBlock.HorizontalAlignmentProperty, HorizontalAlignment.Right));
                    
                    // Bold for net profit
                    if (column.ColumnName == "NetProfit")
                    {
                        style.Setters.Add(new Setter(TextBlock.FontWeightProperty, FontWeights.Bold));
                    }
                    
                    dgColumn.ElementStyle = style;
                }

                // Set column widths
                if (column.ColumnName == "ServiceName")
                {
                    dgColumn.Width = new DataGridLength(1, DataGridLengthUnitType.Star); // 1 star
                }
                else if (column.ColumnName == "Description")
                {
                    dgColumn.Width = new DataGridLength(2, DataGridLengthUnitType.Star); // 2 stars (twice as wide as ServiceName)
                }
                else
                {
                    // Year, Month and every value column get a fixed width of 150, while the text
                    // columns share the remaining space by star sizing.
                    dgColumn.Width = 150; // Fixed width for other columns
                }

                dgReport.Columns.Add(dgColumn);
            }

            dgReport.ItemsSource = _reportData.DefaultView;

            // Calculate summary totals
            DateTime fromDate = dpFromDate.SelectedDate.Value;
            DateTime toDate = dpToDate.SelectedDate.Value;
            // Expenses are taken for the whole range, not per group. Net profit compares revenue
            // summed over all rows with this single total.
            decimal totalExpenses = GetTotalExpenses(fromDate, toDate);
            decimal totalRevenue = 0;

            // Without a Revenue column, total revenue stays 0, so the profit shown is the negative
            // of expenses, or zero.
            if (_reportData.Columns.Contains("Revenue"))
            {
                totalRevenue = _reportData.AsEnumerable()
                    .Sum(r => Convert.ToDecimal(r["Revenue"]));
            }

            // For example, revenue 90 and expenses 120 give −30, which is shown in red. Zero
            // counts as non-negative and is shown in green.
            decimal netProfit = totalRevenue - totalExpenses;

            // This N2 text is what ExportToCsv later reads back for the summary lines.
            txtSummaryRevenue.Text = totalRevenue.ToString("N2");
            txtSummaryExpenses.Text = totalExpenses.ToString("N2");
            txtSummaryProfit.Text = netProfit.ToString("N2");
            txtSummaryProfit.Foreground = netProfit >= 0 
                ? new SolidColorBrush(System.Windows.Media.Colors.Green) 
                : new SolidColorBrush(System.Windows.Media.Colors.Red);

            // Enable export
            btnExport.IsEnabled = _reportData.Rows.Count > 0;

            // Show success notification
            HandyControl.Controls.Growl.Success(new HandyControl.Data.GrowlInfo
            {
                Message = $"Report generated successfully!\n\n{_reportData.Rows.Count} record(s) found.",
                WaitTime = 3
            });
        }

        /// <summary>
        /// Maps query aliases to the headers used in both the grid and the CSV. Names without a
        /// case, such as Quantity and Revenue, pass through unchanged.
        /// </summary>
        private string RenameColumnHeader(string columnName)
        {
            switch (columnName)
            {
                case "Year": return "Year";
                case "Month": return "Month";
                case "ServiceName": return "Service Name";
                case "Description": return "Description";
                case "TotalPrice": return "Total Price";
                case "TotalDiscounts": return "Total Discounts";
                case "TotalTaxes": return "Total Taxes";
                default: return columnName;
            }
        }

        /// <summary>
        /// Guards against exporting before any report, or after one that returned no rows.
        /// </summary>
        private void BtnExport_Click(object sender, RoutedEventArgs e)
        {
            if (_reportData == null || _reportData.Rows.Count == 0)
            {
                HandyMessageBox.Show("No data to export. Please generate a report first.", "Info",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The suggested name carries a timestamp down to the second, so repeated exports get
            // different default names.
            SaveFileDialog saveDialog = new SaveFileDialog
            {
                Filter = "CSV Files (*.csv)|*.csv",
                FileName = $"Report_{DateTime.Now:yyyyMMdd_HHmmss}.csv"
            };

            if (saveDialog.ShowDialog() == true)
            {
                try
                {
                    ExportToCsv(saveDialog.FileName);
                    HandyMessageBox.Show("Report exported successfully!", "Success",
                        MessageBoxButton.OK, MessageBoxImage.Information);
                }
                catch (Exception ex)
                {
                    HandyMessageBox.Show($"Error exporting report: {ex.Message}", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Headers use the same display names as the grid. Cells use plain ToString, so numbers are
        /// written in the current culture without the grid's N2 formatting.
        /// </summary>
        private void ExportToCsv(string filePath)
        {
            // Build CSV content
            StringBuilder csv = new StringBuilder();

            // Header row with the column names
            List<string> headers = new List<string>();
            foreach (DataColumn col in _reportData.Columns)
            {
                headers.Add(RenameColumnHeader(col.ColumnName));
            }
            csv.AppendLine(string.Join(",", headers));

            // Data rows
            foreach (DataRow row in _reportData.Rows)
            {
                List<string> values = new List<string>();
                foreach (var item in row.ItemArray)
                {
                    string value = item.ToString();
                    // Fields with a comma, quote or line break are wrapped in quotes and inner quotes
                    // are doubled. For example, a"b,c becomes "a""b,c".
                    if (value.Contains(",") || value.Contains("\"") || value.Contains("\n"))
                        value = $"\"{value.Replace("\"", "\"\"")}\"";
                    values.Add(value);
                }
                csv.AppendLine(string.Join(",", values));
            }

            // Add summary section
            csv.AppendLine();
            csv.AppendLine("Summary");
            // Values are copied from the on-screen text with the commas removed, so group
            // separators do not split them into extra CSV fields; 1,234.50 becomes 1234.50. Each
            // label and value are separated by a comma and a space.
            csv.AppendLine($"Total Revenue, {txtSummaryRevenue.Text.Replace(",", "")}");
            csv.AppendLine($"Total Expenses, {txtSummaryExpenses.Text.Replace(",", "")}");
            csv.AppendLine($"Net Profit, {txtSummaryProfit.Text.Replace(",", "")}");

            // Replaces any existing file at the chosen path. This overload writes UTF-8 text
            // without a byte order mark.
            File.WriteAllText(filePath, csv.ToString());
        }
    }
}
