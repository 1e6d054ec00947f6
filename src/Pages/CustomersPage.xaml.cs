/*
 * A WPF page for managing customers: it lists them in a grid, filters them by a search box, and
 * adds, edits and deletes them through CustomerService. The full list is loaded once into a cache,
 * and the search filter and the phone-duplicate check both read that cache. The cache is refreshed
 * after every successful save or delete. The page moves between an idle state, a read-only view of
 * the selected row, and an editable form. Which state it is in depends on the enabled flags of the
 * detail panel and the buttons plus _isEditMode, which tells Save whether to update or insert.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using ServicePOS.Dialogs;
using ServicePOS.Models;
using ServicePOS.Services;

namespace ServicePOS.Pages
{
    public partial class CustomersPage : System.Windows.Controls.Page
    {
        /// <summary>
        /// Holds the customers from the last LoadCustomers call, so it does not see changes made
        /// elsewhere until the next reload.
        /// </summary>
        private List<Customer> _allCustomers;
        /// <summary>
        /// Holds the row last picked in the grid. The null branch of SelectionChanged does not
        /// clear it; only Add, Clear and a successful delete set it back to null.
        /// </summary>
        private Customer _selectedCustomer;
        /// <summary>
        /// When true, Save updates _selectedCustomer's record instead of inserting one. Edit sets
        /// it, and Add, Clear and a successful update reset it. Picking another row leaves it
        /// unchanged but turns Save off.
        /// </summary>
        private bool _isEditMode;

        public CustomersPage()
        {
            // InitializeComponent has to run before LoadCustomers, because ApplySearch reads
            // txtSearch and dgCustomers.
            InitializeComponent();
            LoadCustomers();
        }

        private void LoadCustomers()
        {
            _allCustomers = CustomerService.GetAllCustomers();
            // The current search text is applied again to the fresh list, so an active filter
            // survives a save or delete.
            ApplySearch();
        }

        private void ApplySearch()
        {
            // Both the query and each field are lowercased, so matching ignores case; for example
            // "SMI" matches the name "John Smith".
            string searchText = txtSearch.Text.ToLower().Trim();

            if (string.IsNullOrWhiteSpace(searchText))
            {
                // An empty or blank query binds the cached list itself rather than a filtered
                // copy.
                dgCustomers.ItemsSource = _allCustomers;
                txtResultCount.Text = $"{_allCustomers.Count} customer(s) found";
                return;
            }

            // A customer matches if any of its four fields contains the query. A null field yields
            // null, and comparing that with true gives false, so it counts as no match instead of
            // throwing.
            var filtered = _allCustomers.Where(c =>
                (c.Name?.ToLower().Contains(searchText) == true) ||
                (c.Phone?.ToLower().Contains(searchText) == true) ||
                (c.Email?.ToLower().Contains(searchText) == true) ||
                (c.Address?.ToLower().Contains(searchText) == true)
            ).ToList();

            dgCustomers.ItemsSource = filtered;
            txtResultCount.Text = $"{filtered.Count} customer(s) found";
        }

        private void TxtSearch_TextChanged(object sender, System.Windows.Controls.TextChangedEventArgs e)
        {
            ApplySearch();
        }

        private void DgCustomers_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            if (dgCustomers.SelectedItem != null)
            {
                // Selecting a row puts the page in read-only view mode: the fields are filled in,
                // but the panel stays locked and Save stays off until Edit is clicked.
                _selectedCustomer = (Customer)dgCustomers.SelectedItem;
                LoadCustomerToForm(_selectedCustomer);
                btnEdit.IsEnabled = true;
                btnDelete.IsEnabled = true;
                pnlDetails.IsEnabled = false;
                btnSave.IsEnabled = false;
            }
            else
            {
                // The null branch only turns the buttons off. The form text, the panel and
                // _selectedCustomer stay as they were.
                btnEdit.IsEnabled = false;
                btnDelete.IsEnabled = false;
                btnSave.IsEnabled = false;
            }
        }

        private void LoadCustomerToForm(Customer customer)
        {
            txtName.Text = customer.Name;
            txtPhone.Text = customer.Phone;
            txtEmail.Text = customer.Email;
            txtAddress.Text = customer.Address;
            // The timestamp is shown as year-month-day with 24-hour time.
            txtCreatedDate.Text = $"Created: {customer.CreatedDate:yyyy-MM-dd HH:mm}";
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            ClearForm();
            pnlDetails.IsEnabled = true;
            btnEdit.IsEnabled = false;
            btnDelete.IsEnabled = false;
            // The selection is cleared before the grid's SelectedItem is reset. The
            // SelectionChanged handler then takes its null branch, which turns btnSave off, so
            // Save is enabled after that.
            _selectedCustomer = null;
            _isEditMode = false;
            dgCustomers.SelectedItem = null;
            btnSave.IsEnabled = true;
            txtName.Focus();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedCustomer == null)
            {
                HandyMessageBox.Show("Please select a customer to edit.", "Info",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // The fields already hold the selected customer from LoadCustomerToForm, so Edit only
            // unlocks them.
            pnlDetails.IsEnabled = true;
            btnSave.IsEnabled = true;
            btnEdit.IsEnabled = false;
            btnDelete.IsEnabled = false;
            _isEditMode = true;
            txtName.Focus();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Only the name is required. Phone, email and address may be blank and are saved as
            // trimmed strings.
            string name = txtName.Text.Trim();

            if (string.IsNullOrWhiteSpace(name))
            {
                HandyMessageBox.Show("Customer name is required.", "Validation Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtName.Focus();
                return;
            }
            
            // The duplicate check compares against the cached list loaded at the last
            // LoadCustomers, not a fresh query. In edit mode the customer being edited is excluded
            // so keeping its own phone is allowed. A blank phone is optional and never a duplicate.
            if (txtPhone.Text.Trim() != "" && _allCustomers.Any(c => c.Phone == txtPhone.Text.Trim() && !(_isEditMode && _selectedCustomer != null && c.Id == _selectedCustomer.Id)))
            {
                HandyMessageBox.Show("Phone number already exists.", "Validation Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtPhone.Focus();
                return;
            }
            try
            {
                var customer = new Customer
                {
                    Name = name,
                    Phone = txtPhone.Text.Trim(),
                    Email = txtEmail.Text.Trim(),
                    Address = txtAddress.Text.Trim()
                };

                // If the edit flag is set but no customer is selected, the save takes the add
                // branch.
                if (_isEditMode && _selectedCustomer != null)
                {
                    // The Id and CreatedDate are copied so the update targets the same record and
                    // keeps its original creation time. Every other field comes from the text
                    // boxes.
                    customer.Id = _selectedCustomer.Id;
                    customer.CreatedDate = _selectedCustomer.CreatedDate;
                    
                    if (CustomerService.UpdateCustomer(customer))
                    {
                        HandyMessageBox.Show("Customer updated successfully!", "Success",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        // The list is reloaded before ClearForm, so the grid shows the updated
                        // values when the form empties.
                        LoadCustomers();
                        ClearForm();
                        pnlDetails.IsEnabled = false;
                        btnSave.IsEnabled = false;
                        _isEditMode = false;
                    }
                    else
                        HandyMessageBox.Show("Failed to update customer.", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                }
                else
                {
                    customer.CreatedDate = DateTime.Now;
                    int newId = CustomerService.AddCustomer(customer);
                    
                    // Only an id greater than zero counts as a successful insert; zero or a
                    // negative id shows the failure message.
                    if (newId > 0)
                    {
                        HandyMessageBox.Show("Customer added successfully!", "Success",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        LoadCustomers();
                        ClearForm();
                        pnlDetails.IsEnabled = false;
                        btnSave.IsEnabled = false;

                        // The new customer is looked up in the reloaded list, so the selected
                        // object is one of the grid's items. Setting SelectedItem fires
                        // SelectionChanged, which fills the cleared form again and enables Edit
                        // and Delete. The page ends in view mode on the new customer.
                        var newCustomer = _allCustomers.FirstOrDefault(c => c.Id == newId);
                        if (newCustomer != null)
                        {
                            dgCustomers.SelectedItem = newCustomer;
                            dgCustomers.ScrollIntoView(newCustomer);
                        }
                    }
                    else
                        HandyMessageBox.Show("Failed to add customer.", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            catch (Exception ex)
            {
                // This catches exceptions from the service in either branch. The typed values stay
                // in the form, so the user can try again.
                HandyMessageBox.Show($"Error saving customer: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedCustomer == null)
            {
                HandyMessageBox.Show("Please select a customer to delete.", "Info",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            var result = HandyMessageBox.Show(
                $"Are you sure you want to delete the customer '{_selectedCustomer.Name}'?\n\nThis action cannot be undone.",
                "Confirm Delete",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            // Only Yes goes ahead; No or closing the dialog leaves the data and the page
            // untouched.
            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    // The delete goes by the selected customer's Id, and the cache is refreshed
                    // only when the service reports success.
                    if (CustomerService.DeleteCustomer(_selectedCustomer.Id))
                    {
                        HandyMessageBox.Show("Customer deleted successfully!", "Success",
                            MessageBoxButton.OK, MessageBoxImage.Information);
                        LoadCustomers();
                        ClearForm();
                        pnlDetails.IsEnabled = false;
                        btnSave.IsEnabled = false;
                        btnEdit.IsEnabled = false;
                        btnDelete.IsEnabled = false;
                        _selectedCustomer = null;
                    }
                    else
                        HandyMessageBox.Show("Failed to delete customer.", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                }
                catch (Exception ex)
                {
                    HandyMessageBox.Show($"Error deleting customer: {ex.Message}", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clear returns the page to idle: the form is empty and locked, every action button
            // but Add is off, and the page holds neither a selection nor edit mode.
            ClearForm();
            pnlDetails.IsEnabled = false;
            btnSave.IsEnabled = false;
            btnEdit.IsEnabled = false;
            btnDelete.IsEnabled = false;
            _selectedCustomer = null;
            _isEditMode = false;
            dgCustomers.SelectedItem = null;
        }

        private void ClearForm()
        {
            // This only clears text. Each caller sets the panel and button state itself.
            txtName.Text = string.Empty;
            txtPhone.Text = string.Empty;
            txtEmail.Text = string.Empty;
            txtAddress.Text = string.Empty;
            txtCreatedDate.Text = string.Empty;
        }
    }
}
