/*
 * Lists invoices filtered by status and date range, or by a free-text search, and shows them in
 * pages of 15. Each query result is held in _fullTable, and LoadPage copies one slice of it into
 * the grid, so paging never queries the database again. Selecting a row stores the invoice's id,
 * status, number and total, loads its items, and sets which buttons are enabled. Print, cancel and
 * refund act on those stored values, and a successful cancel or refund reruns the filtered load.
 */
using ServicePOS.Data;
using ServicePOS.Database;
using ServicePOS.Dialogs;
using ServicePOS.PrintPreview;
using ServicePOS.Services;
using System;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace ServicePOS.Pages
{
    /// <summary>
    /// Interaction logic for InvoicesPage.xaml
    /// </summary>
    public partial class InvoicesPage : Page
    {
        /// <summary>
        /// Zero means no row has been selected; the print, cancel and refund handlers check for it.
        /// </summary>
        private int _invoiceId = 0;
        private string _invoiceStatus;
        private string _invoiceNumber;
        /// <summary>
        /// Used only in the refund confirmation and success messages.
        /// </summary>
        private double _invoiceTotal = 0;

        /// <summary>
        /// Holds every row of the last query; each page is copied from it.
        /// </summary>
        private DataTable _fullTable;

        /// <summary>
        /// Used both for the page count and for the slice each page takes.
        /// </summary>
        private readonly int _pageSize = 15;
        public InvoicesPage()
        {
            InitializeComponent();
            // The list opens on the last 30 days up to now.
            dpFromDate.SelectedDate = DateTime.Now.AddDays(-30);
            dpToDate.SelectedDate = DateTime.Now;
            LoadInvoices();
        }

        /// <summary>
        /// Doubles each single quote so the value stays inside a quoted SQL literal, so it's
        /// becomes it''s. A null input returns null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value?.Replace("'", "''");
        }

        private void LoadInvoices()
        {
            string status = cmbStatus.Text;
            // "All" becomes an empty pattern, and LIKE '%%' then matches any non-null status.
            if (status == "All") status = "";

            // The From bound starts at midnight and the To bound is the selected day followed by
            // 23:59:59, so invoices from any time on the To day fall inside BETWEEN. A cleared
            // picker falls back to the minimum or maximum date.
            string sql = $@"
                SELECT 
                    i.*,
                    COALESCE(c.Name, 'Walk-in Customer') as CustomerName
                FROM Invoices i
                LEFT JOIN Customers c ON i.CustomerId = c.Id
                WHERE Status Like '%{EscapeSql(status)}%' 
                    AND IssueDate BETWEEN '{(dpFromDate.SelectedDate ?? DateTime.MinValue).Date:yyyy-MM-dd}' 
                    AND '{(dpToDate.SelectedDate ?? DateTime.MaxValue).Date:yyyy-MM-dd 23:59:59}'
                ORDER BY i.IssueDate DESC";

            _fullTable = InvoiceService.GetAllInvoicesWithDetailsToDB(sql);


            // Pagination is reset before the first page is loaded so the page count matches the
            // new result.
            SetupPagination();
            LoadPage(1);
        }

        /// <summary>
        /// Enter with an empty box reloads the filtered list. Otherwise the search ignores the
        /// status and date filters and matches the invoice number, the customer name (or "Walk-in
        /// Customer"), or the phone.
        /// </summary>
        private void txtSearch_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Enter)
            {
                if (string.IsNullOrEmpty(txtSearch.Text))
                    LoadInvoices();
                else
                {
                    string search = EscapeSql(txtSearch.Text);
                    string sql = $@"
                SELECT 
                    i.*,
                    COALESCE(c.Name, 'Walk-in Customer') as CustomerName,
	                c.Phone as CustomerPhone
                FROM Invoices i
                LEFT JOIN Customers c ON i.CustomerId = c.Id
                WHERE i.InvoiceNumber like '%{search}%' 
                    OR COALESCE(c.Name, 'Walk-in Customer') like '%{search}%' 
                    OR c.Phone like '%{search}%'
                ORDER BY i.IssueDate DESC;";

                    _fullTable = InvoiceService.GetAllInvoicesWithDetailsToDB(sql);

                    SetupPagination();
                    LoadPage(1);
                }
            }
        }

        private void BtnFilter_Click(object sender, RoutedEventArgs e)
        {
            LoadInvoices();
        }

        private void DgInvoices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgInvoices.SelectedItem != null)
            {
                // Rows are DataRowViews because the grid is bound to a DataTable's DefaultView in
                // LoadPage.
                var row = dgInvoices.SelectedItem as DataRowView;
                _invoiceId = Convert.ToInt32(row.Row["Id"]);
                _invoiceStatus = row.Row["Status"].ToString();
                _invoiceNumber = row.Row["InvoiceNumber"].ToString();

                _invoiceTotal = Convert.ToDouble(row.Row["Total"]);

                // Load invoice items
                DataTable dt = DoSql.ExecuteReader($"SELECT * FROM InvoiceItems WHERE InvoiceId = {_invoiceId}");

                // Reset ItemsSource
                dgInvoiceItems.ItemsSource = null;

                // Assign new DataView (use DefaultView)
                dgInvoiceItems.ItemsSource = dt.DefaultView;

                // Printing stays enabled for every status, but cancel and refund are enabled only
                // for valid invoices, matching the checks in their handlers.
                bool isValid = _invoiceStatus == "Valid";
                btnPrint.IsEnabled = true; // Allow printing for all statuses
                btnCancel.IsEnabled = isValid;
                btnRefund.IsEnabled = isValid;
            }
            else
            {
                // With nothing selected, the stored id and status keep their last values; only the
                // buttons and the item list are cleared.
                dgInvoiceItems.ItemsSource = null;
                btnPrint.IsEnabled = false;
                btnCancel.IsEnabled = false;
                btnRefund.IsEnabled = false;
            }
        }

        private void BtnPrint_Click(object sender, RoutedEventArgs e)
        {
            // Shows an info message if no invoice has ever been selected.
            if (_invoiceId == 0)
            {
                HandyMessageBox.Show("Please select an invoice to print.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            try
            {
                // As on the sale, an A4 print type takes the letter layout too.
                if (Properties.Settings.Default.PrintType == "Letter" || Properties.Settings.Default.PrintType == "A4")
                {
                    // Both print windows open modally, so this handler waits until the window
                    // closes.
                    var printWindow = new PrintLetter(_invoiceId);
                    printWindow.ShowDialog();
                }
                else
                {
                    var printWindow = new PrintPreviewWindow(_invoiceId);
                    printWindow.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show("Error printing invoice: " + ex.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            if (_invoiceId == 0)
            {
                HandyMessageBox.Show("Please select an invoice to cancel.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Repeated here as well as through the disabled button, so the status rule holds on
            // every click.
            if (_invoiceStatus != "Valid")
            {
                HandyMessageBox.Show($"This invoice is already {_invoiceStatus}.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var result = HandyMessageBox.Show($"Are you sure you want to cancel invoice {_invoiceNumber}?\n\nThis action cannot be undone.",
                "Confirm Cancellation", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                // The list reloads only on success, which reapplies the status and date filters
                // rather than any search.
                if (InvoiceService.UpdateInvoiceStatus(_invoiceId, "Cancelled"))
                {
                    HandyMessageBox.Show("Invoice cancelled successfully.", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    LoadInvoices();
                }
                else
                {
                    HandyMessageBox.Show("Failed to cancel invoice.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BtnRefund_Click(object sender, RoutedEventArgs e)
        {
            if (_invoiceId == 0)
            {
                HandyMessageBox.Show("Please select an invoice to refund.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Refund follows the same selection, status and confirmation steps as cancel, with the
            // stored total shown to two decimals.
            if (_invoiceStatus != "Valid")
            {
                HandyMessageBox.Show($"This invoice is already {_invoiceStatus}.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var result = HandyMessageBox.Show($"Are you sure you want to refund invoice {_invoiceNumber}?\n\n" +
                $"Amount to refund: {_invoiceTotal:N2}\n\n" +
                "This action cannot be undone.", "Confirm Refund", MessageBoxButton.YesNo, MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                if (InvoiceService.UpdateInvoiceStatus(_invoiceId, "Refunded"))
                {
                    HandyMessageBox.Show($"Invoice refunded successfully.\n\nRefund Amount: {_invoiceTotal:N2}", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                    LoadInvoices();
                }
                else
                {
                    HandyMessageBox.Show("Failed to refund invoice.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// The page count is rows divided by page size, rounded up: 31 rows give 3 pages, and 0
        /// rows give 0.
        /// </summary>
        private void SetupPagination()
        {
            int totalItems = _fullTable.Rows.Count;

            Pagination.MaxPageCount = (int)Math.Ceiling(totalItems / (double)_pageSize);

            Pagination.PageIndex = 1; // default page = 1
        }

        private void Pagination_PageUpdated(object sender, HandyControl.Data.FunctionEventArgs<int> e)
        {
            // HandyControl uses 1-based page index
            LoadPage(e.Info);
        }
        private void LoadPage(int pageIndex)
        {
            // Page indexes start at 1, so page 3 skips 30 rows and takes rows 31 to 45. A page
            // past the end produces an empty table.
            int skip = (pageIndex - 1) * _pageSize;

            // Clone copies only the columns, and ImportRow then copies each row of the slice into
            // the new table.
            DataTable pageTable = _fullTable.Clone();

            foreach (var row in _fullTable
                .AsEnumerable()
                .Skip(skip)
                .Take(_pageSize))
            {
                pageTable.ImportRow(row);
            }

            // Force reset
            dgInvoices.ItemsSource = null;
            // Clearing ItemsSource first forces the grid to rebind even if the view looks
            // equivalent.
            dgInvoices.ItemsSource = pageTable.DefaultView;
        }
    }
}
