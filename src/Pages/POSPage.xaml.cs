/*
 * Runs the sale screen. Services picked from a list become invoice lines in an observable
 * collection bound to the grid. Every change to that collection, or to a line's quantity, price or
 * discount, is followed by recomputing the page totals in the text boxes. Completing the order
 * checks the activation limit and the inputs, then stores the invoice with totals read back from
 * those text boxes. It then opens the letter layout or prints or previews the receipt by invoice
 * id, and clears the form. Customers and active services are reloaded whenever LoadData runs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ServicePOS.Models;
using ServicePOS.Services;
using ServicePOS.Dialogs;
using System.Collections.ObjectModel;
using ServicePOS.Data;
using ServicePOS.Database;
using System.Windows.Input;
using ServicePOS.Activation;
using ServicePOS.PrintPreview;

namespace ServicePOS.Pages
{
    public partial class POSPage : Page
    {
        /// <summary>
        /// Lines of the open invoice. The grid and the CollectionChanged handler are attached to
        /// this same instance, so it must be changed in place and never replaced.
        /// </summary>
        private ObservableCollection<InvoiceItem> _items = new ObservableCollection<InvoiceItem>();
        /// <summary>
        /// Replaced on every LoadData call, so finding a customer here, such as a newly added one,
        /// must be done by id in the current list.
        /// </summary>
        private List<Customer> _customers = new List<Customer>();
        private List<Service> _services = new List<Service>();

        public POSPage()
        {
            InitializeComponent();

            // استعلام البيانات
            LoadData();

            // ربط العناصر بالجدول
            dgItems.ItemsSource = _items;

            // تحديث المجاميع عند تغيير الأصناف
            _items.CollectionChanged += (s, e) =>
            {
                // Adding, removing or clearing lines recomputes the totals here. Changing a line's
                // own properties does not raise this event, which is why the add and edit paths
                // call UpdateTotals themselves.
                UpdateTotals();
            };

            dgItems.CellEditEnding += DgItems_CellEditEnding;
        }
        #region LOAD Saved DATA
        private void LoadData()
        {
            // تحميل العملاء
            _customers = CustomerService.GetAllCustomers();
            cmbCustomer.ItemsSource = _customers;

            // تحميل الخدمات
            // A deleted service is only marked inactive, and is not sold.
            _services = ServiceService.GetAllServices().Where(s => s.IsActive).ToList();
            cmbService.ItemsSource = _services;
        }
        #endregion

        #region Items Section
        /// <summary>
        /// Adds the selected service as a new line, or raises the quantity of the line that already
        /// holds it, so this button never creates a second line for the same service.
        /// </summary>
        private void BtnAddItem_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (cmbService.SelectedItem == null)
                {
                    MsgBox.Show("Please select a service.", "Info", "Info", MessageBoxButton.OK);
                    return;
                }

                var selectedService = (Service)cmbService.SelectedItem;

                // البحث عن الخدمة في العناصر الحالية
                var existingItem = _items.FirstOrDefault(i => i.ServiceId == selectedService.Id);

                // Raising Quantity on an existing line does not raise CollectionChanged, so the
                // line total, the grid display and the page totals are refreshed by hand below.
                // For example, a line at quantity 2 becomes 3 and its Total is recomputed from 3 ×
                // UnitPrice.
                if (existingItem != null)
                {
                    // زيادة الكمية
                    existingItem.Quantity += 1;

                    // إعادة حساب الإجمالي
                    RecalculateItemTotal(existingItem);

                    // تحديث البيانات في DataGrid
                    dgItems.Items.Refresh();

                    // إعادة حساب مجاميع الفاتورة
                    UpdateTotals();

                    // عرض رسالة
                    MsgBox.Show($"Service '{selectedService.Name}' quantity increased to {existingItem.Quantity}.", "Info", "Info", MessageBoxButton.OK);
                    // Clearing the selection means the next click needs a fresh pick.
                    cmbService.SelectedIndex = -1;
                    return;
                }

                // إنشاء بند جديد
                var newItem = new InvoiceItem
                {
                    ServiceId = selectedService.Id,
                    ServiceName = selectedService.Name,
                    Description = selectedService.Description,
                    Quantity = 1,
                    UnitPrice = selectedService.Price,
                    DiscountPercent = decimal.Parse(DatabaseManager.GetSetting("DiscountRate") ?? "0"),
                    TaxPercent = decimal.Parse(DatabaseManager.GetSetting("TaxRate") ?? "0"),
                    Total = selectedService.Price
                };

                // حساب الإجمالي الأولي
                RecalculateItemTotal(newItem);

                // Adding raises CollectionChanged, which updates the page totals, so no explicit
                // UpdateTotals call is needed on this path.
                _items.Add(newItem);
                cmbService.SelectedIndex = -1;
                txtNotes.Focus();

            }
            catch (Exception ex)
            {
                // Reached when the DiscountRate or TaxRate setting is present but not a number.
                // decimal.Parse throws before the line is added, so the invoice is unchanged. A
                // missing setting counts as 0.
                MsgBox.Show($"Error creating invoice: {ex.Message}", "Error", "Error", MessageBoxButton.OK);
            }
        }
        /// <summary>
        /// Removing raises CollectionChanged, so the totals update without an explicit call.
        /// Nothing happens when no row is selected.
        /// </summary>
        private void BtnRemoveItem_Click(object sender, RoutedEventArgs e)
        {
            if (dgItems.SelectedItem is InvoiceItem item)
            {
                _items.Remove(item);
            }
        }
        // تحديث الإجماليات عند تغيير الكمية أو سعر الوحدة
        private void DgItems_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            try
            {
                // Only committed edits trigger a recalculation; a cancelled edit leaves the line
                // as it was.
                if (e.EditAction == DataGridEditAction.Commit)
                {
                    // استرجاع العنصر الذي تم تعديله
                    var item = e.Row.Item as InvoiceItem;
                    // When CellEditEnding fires, the new cell value has not yet reached the item,
                    // so the work is queued at Background priority to run after the edit commits.
                    // Calling Items.Refresh while the row is still being edited would also be
                    // refused by WPF.
                    if (item != null)
                    {
                        // إعادة حساب المجاميع بعد اكتمال تعديل الخانة
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            RecalculateItemTotal(item); // حساب الإجمالي لعنصر واحد
                            try
                            {
                            // Refresh the DataGrid
                            if (dgItems.HasItems)
                            {
                                dgItems.Items.Refresh();
                            }
                            else
                            {
                                // Clear the DataGrid if there are no items
                                dgItems.ItemsSource = null;
                            }
                            }
                            catch
                            {
                                e.Cancel = true;
                                (sender as DataGrid).CancelEdit();
                            }
                            // Needed because a property change on a line never reaches the
                            // collection's CollectionChanged handler.
                            UpdateTotals(); // إعادة حساب الإجماليات
                        }), System.Windows.Threading.DispatcherPriority.Background);
                        // Runs at once, before the queued recalculation.
                        txtNotes.Focus();
                    }
                }
            }
            catch (Exception)
            {
                e.Cancel = true;
                (sender as DataGrid).CancelEdit();
            }
        }

        /// <summary>
        /// Line total after discount but before tax: Quantity × UnitPrice minus DiscountPercent of
        /// that amount. For example, 2 × 50 = 100, a 10% discount is 10, so Total is 90. The line's
        /// TaxPercent is not used here.
        /// </summary>
        private void RecalculateItemTotal(InvoiceItem item)
        {
            decimal total = item.Quantity * item.UnitPrice; // إجمالي الخدمة قبل الخصم
            decimal discount = total * (item.DiscountPercent / 100); // قيمة الخصم
            item.Total = total - discount; // سعر الخدمة بعد الخصم
        }
        /// <summary>
        /// Sums all lines, then applies tax once to the discounted sum, using the current TaxRate
        /// setting rather than each line's TaxPercent. For example, lines worth 100 with 10
        /// discount and TaxRate 15 give 90 after discount, 13.5 tax and a total of 103.5. With no
        /// lines, every box shows 0.00.
        /// </summary>
        private void UpdateTotals()
        {
                var subtotal = 0m;
                var discount = 0m;

                foreach (var item in _items)
                {
                    subtotal += item.UnitPrice * item.Quantity; // الإجمالي قبل الخصم
                    discount += item.UnitPrice * item.Quantity * item.DiscountPercent / 100; // الخصم
                }
                var taxRate = decimal.Parse(DatabaseManager.GetSetting("TaxRate") ?? "0");
                var totalAfterDiscount = subtotal - discount; // الإجمالي بعد الخصم
                var tax = totalAfterDiscount * (taxRate / 100); // الضريبة بعد الخصم
                var total = totalAfterDiscount + tax;    // الإجمالي النهائي

                // Shown with two decimals in the current culture. CompleteOrder parses these
                // strings back, so the stored amounts are the rounded figures on screen.
                txtSubtotal.Text = subtotal.ToString("N2");
                txtTotalAfterDiscount.Text = totalAfterDiscount.ToString("N2"); // الإجمالي بعد الخصم
                txtDiscount.Text = discount.ToString("N2");
                txtTax.Text = tax.ToString("N2");
                txtTotal.Text = total.ToString("N2");
        }
        #endregion 

        #region Completed Order

        private void BtnCompleteSale_Click(object sender, RoutedEventArgs e)
        {
            CompleteOrder();
        }
        /// <summary>
        /// Shared by the Complete Sale button and F12. The checks run in order: activation limit,
        /// at least one line, customer confirmation, print confirmation. Any refusal returns
        /// without saving.
        /// </summary>
        private void CompleteOrder()
        {
            // An unactivated copy saves invoices only until more than 1000 distinct invoice
            // numbers exist. Past that, the activation window opens and nothing is saved.
            if (CheckLicense.isActivated == false && DoSql.ExecuteScalar<int>("SELECT COUNT(DISTINCT InvoiceNumber) as distinct_count FROM Invoices;") > 1000) // 1000 limit
            {
                var activation = new ActivationWindow();
                activation.ShowDialog();
                return;
            }
            if (_items.Count == 0)
            {
                MsgBox.Show("Please add at least one item.", "Info", "Info", MessageBoxButton.OK);
                return;
            }
            // Declining returns; accepting goes on with customerId left null.
            if (cmbCustomer.SelectedItem == null && MsgBox.Show("No customer selected. Continue with 'Walk-in Customer'?", "Confirm", "Question", MessageBoxButton.YesNo) == MessageBoxResult.No) return;

            var result = MsgBox.Show("Do you want to complete the order and print the invoice?", "Print", "Question", MessageBoxButton.YesNo);
            if (result == MessageBoxResult.No) return;
            try
            {
                // decimal.Parse's default style accepts the group separators that N2 formatting
                // adds, as long as the culture is the same when formatting and parsing.
                decimal subtotal = decimal.Parse(txtSubtotal.Text);
                decimal discount = decimal.Parse(txtDiscount.Text);
                decimal tax = decimal.Parse(txtTax.Text);
                decimal total = decimal.Parse(txtTotal.Text);

                int? customerId = null;
                if (cmbCustomer.SelectedItem is Customer customer)
                    customerId = customer.Id;

                // إنشاء الفاتورة
                int invoiceId = InvoiceService.CreateInvoice(
                    customerId,
                    subtotal,
                    discount,
                    tax,
                    total,
                    txtNotes.Text,
                    SessionManager.CurrentUser.Id,
                    _items.ToList());

                // Letter or A4 opens the modal letter layout; any other value takes the receipt
                // path.
                if (Properties.Settings.Default.PrintType == "Letter" || Properties.Settings.Default.PrintType == "A4")
                {
                    PrintLetter printLetter = new PrintLetter(invoiceId);
                    printLetter.ShowDialog();
                }
                else
                {
                    // Receives only the invoice id, so clearing the form afterwards does not
                    // affect what is printed.
                    PrintInvoice(invoiceId);
                }

                // إعادة تعيين النموذج
                BtnClearAll_Click(null, null);
            }
            catch (Exception ex)
            {
                // Because this catch also covers CreateInvoice, a failure there skips the clearing
                // step and leaves the lines and customer on screen for another try.
                MsgBox.Show($"Error creating invoice: {ex.Message}", "Error", "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Prints straight away only when the print dialog is turned off and a printer name is
        /// saved. Otherwise it opens the preview non-modally, so CompleteOrder clears the form
        /// while the preview stays open.
        /// </summary>
        private void PrintInvoice(int invoiceId)
        {
            try
            {
                if (!Properties.Settings.Default.ShowPrintDialog && !string.IsNullOrEmpty(Properties.Settings.Default.PrinterName))
                {
                    InvoiceGridControl invoice = new InvoiceGridControl(invoiceId);
                    invoice.DirectPrint();
                }
                else
                {
                    var printPreviewWindow = new PrintPreviewWindow(invoiceId);
                    printPreviewWindow.Show();
                }

            }
            catch (Exception ex)
            {
                MsgBox.Show($"Error printing invoice: {ex.Message}", "Error", "Error", MessageBoxButton.OK);
            }
        }

        /// <summary>
        /// Clear raises CollectionChanged, which already updates the totals; the call below repeats
        /// it. CompleteOrder calls this with null arguments, which are never read.
        /// </summary>
        private void BtnClearAll_Click(object sender, RoutedEventArgs e)
        {
            _items.Clear();
            cmbCustomer.SelectedIndex = -1;
            cmbService.SelectedIndex = -1;
            txtNotes.Text = string.Empty;
            UpdateTotals();
        }

        /// <summary>
        /// After a customer is saved, both lists are reloaded and the customer with the id the
        /// dialog reports is selected. If that id is not in the reloaded list, no customer is
        /// selected.
        /// </summary>
        private void BtnNewCustomer_Click(object sender, RoutedEventArgs e)
        {
            var quickWindow = new QuickCustomerWindow();
            if (quickWindow.ShowDialog() == true)
            {
                LoadData();

                // تحديد العميل الجديد تلقائياً
                var customer = _customers.FirstOrDefault(c => c.Id == quickWindow.NewCustomerId);
                if (customer != null)
                {
                    cmbCustomer.SelectedItem = customer;
                }
            }
        }
        #endregion
        /// <summary>
        /// F12 does the same as the Complete Sale button.
        /// </summary>
        private void Page_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.F12)
            {
                CompleteOrder();
            }
        }
    }
}
