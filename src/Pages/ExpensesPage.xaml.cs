/*
 * Code-behind for a WPF page that lists, filters, pages and edits expense records through
 * ExpenseService. On load and after every successful save or delete, all expenses are fetched
 * again. ApplyFilters then narrows them in memory by date range and group, sorts them newest
 * first, shows the total, and hands the result to LoadPage, which fills the grid's bound
 * collection. Selecting a row fills a read-only detail form. Add and Edit unlock the form, and
 * Save chooses update or insert from _isEditMode together with _selectedExpense.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using HandyControl.Data;
using ServicePOS.Properties;
using ServicePOS.Services;
using ServicePOS.Models;
using ServicePOS.Dialogs;

namespace ServicePOS.Pages
{
    public partial class ExpensesPage : Page
    {
        /// <summary>
        /// Unfiltered list cached from the service, so filter changes re-run against memory without
        /// another fetch; the ?? fallback in LoadExpenses keeps it non-null.
        /// </summary>
        private List<Expense> _allExpenses;
        private List<ExpenseCategory> _categories;
        /// <summary>
        /// Row last picked in the grid, which Edit, Delete and Save act on; Add, Clear and a
        /// successful delete set it back to null.
        /// </summary>
        private Expense _selectedExpense;
        /// <summary>
        /// Set only by Edit; together with a non-null _selectedExpense it makes Save update instead
        /// of insert.
        /// </summary>
        private bool _isEditMode;

        // For grid pagination
        private ObservableCollection<Expense> _pagedExpenses = new ObservableCollection<Expense>();
        /// <summary>
        /// Rows per grid page; for example 31 matching expenses give pages of 15, 15 and 1.
        /// </summary>
        private int _pageSize = 15;
        /// <summary>
        /// Filtered, sorted result that LoadPage slices; it stays null until the first ApplyFilters
        /// run.
        /// </summary>
        private List<Expense> _filteredExpenses;

        public ExpensesPage()
        {
            // Must run before anything else here, since the named controls used below only exist
            // after it.
            InitializeComponent();

            // Set DataGrid ItemsSource to observable collection for pagination
            dgExpenses.ItemsSource = _pagedExpenses;

            // Set default date range (current month)
            dpFromDate.SelectedDate = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1);
            // The dates are set before LoadExpenses so the first filter covers the 1st of the
            // current month through today.
            dpToDate.SelectedDate = DateTime.Now;

            // Load data
            LoadCategories();
            // Ends in ApplyFilters, so the grid, total and pager are filled before the page is
            // shown.
            LoadExpenses();
        }

        private void LoadCategories()
        {
            // categories for form selection (new category will create by quick dialog)
            _categories = ExpenseService.GetAllCategories();
            // Save casts SelectedValue to int and LoadExpenseToForm assigns CategoryID to it, so
            // the combo's value has to be the category ID.
            cmbCategory.ItemsSource = _categories;
        }

        private void LoadExpenses()
        {
            // A null result becomes an empty list so ApplyFilters can enumerate without a check.
            _allExpenses = ExpenseService.GetAllExpenses() ?? new List<Expense>();
            ApplyFilters();
        }

        private void ApplyFilters()
        {
            // The filters below are deferred and run only once, at the ToList call after sorting.
            var filtered = _allExpenses.AsEnumerable();

            // Filter by date range
            if (dpFromDate.SelectedDate.HasValue)
            {
                // Only the date parts are compared, so an expense at 18:00 on the From day is
                // still included.
                filtered = filtered.Where(e => e.Date.Date >= dpFromDate.SelectedDate.Value.Date);
            }

            if (dpToDate.SelectedDate.HasValue)
            {
                // Comparing dates makes the To day inclusive for its whole length, whatever time
                // the picker holds.
                filtered = filtered.Where(e => e.Date.Date <= dpToDate.SelectedDate.Value.Date);
            }



            // Filter by group
            if (cmbExpenseGroup.SelectedItem is ComboBoxItem groupItem && groupItem.Content.ToString() != "All")
            {
                // Exact match against the item's display text; the "All" item skips this filter
                // entirely.
                var group = groupItem.Content.ToString();
                filtered = filtered.Where(e => e.ExpenseGroup == group);
            }

            // Store filtered list for pagination
            _filteredExpenses = filtered.OrderByDescending(e => e.Date).ToList();

            // Update total
            txtTotalExpenses.Text = _filteredExpenses.Sum(e => e.Amount).ToString("N2");

            // Update pagination and load first page
            int pageCount = (int)Math.Ceiling((double)_filteredExpenses.Count / _pageSize);
            // Example: 31 rows / 15 = 2.07, rounded up to 3 pages; no rows gives 0, which is
            // raised to 1 so the pager still has a page.
            Pagination.MaxPageCount = (pageCount == 0) ? 1 : pageCount;
            // Every filter run, including the reload after save or delete, returns the view to the
            // first page.
            Pagination.PageIndex = 1;
            LoadPage(1);
        }

        /// <summary>
        /// pageIndex is 1-based; for page 3 of 31 rows it skips (3-1)*15 = 30 rows and takes the
        /// last one.
        /// </summary>
        private void LoadPage(int pageIndex)
        {
            // With nothing to show, the grid is emptied and the pager is held at one page.
            if (_filteredExpenses == null || !_filteredExpenses.Any())
            {
                _pagedExpenses.Clear();
                Pagination.MaxPageCount = 1;
                return;
            }

            var items = _filteredExpenses
                .Skip((pageIndex - 1) * _pageSize)
                .Take(_pageSize)
                .ToList();

            // The same bound collection is refilled instead of replacing ItemsSource, so the grid
            // picks up the change through collection notifications.
            _pagedExpenses.Clear();
            foreach (var expense in items)
            {
                _pagedExpenses.Add(expense);
            }
        }

        /// <summary>
        /// e.Info carries the 1-based page the user moved to.
        /// </summary>
        private void Pagination_PageUpdated(object sender, FunctionEventArgs<int> e)
        {
            LoadPage(e.Info);
        }

        // ==================== EVENT HANDLERS ====================

        private void BtnFilter_Click(object sender, RoutedEventArgs e)
        {
            // Re-filters the cached list only; it does not fetch new data from the service.
            ApplyFilters();
        }

        /// <summary>
        /// A selected row is shown read-only and any pending edit is dropped.
        /// </summary>
        private void DgExpenses_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgExpenses.SelectedItem != null)
            {
                _selectedExpense = (Expense)dgExpenses.SelectedItem;
                LoadExpenseToForm(_selectedExpense);
                btnEdit.IsEnabled = true;
                btnDelete.IsEnabled = true;
                pnlDetails.IsEnabled = false;
                btnSave.IsEnabled = false;
                _isEditMode = false;
            }
            else
            {
                btnEdit.IsEnabled = false;
                btnDelete.IsEnabled = false;
                // A null selection also arrives when Add or Clear deselect the grid; Save then
                // follows whether the form is unlocked, so it stays enabled after Add.
                btnSave.IsEnabled = pnlDetails.IsEnabled;
            }
        }

        private void LoadExpenseToForm(Expense expense)
        {
            dpExpenseDate.SelectedDate = expense.Date;
            cmbCategory.SelectedValue = expense.CategoryID;
            // Any type other than "Fixed" maps to the second item.
            cmbType.SelectedIndex = (expense.Type == "Fixed") ? 0 : 1;
            chkIsDirect.IsChecked = expense.IsDirect;
            // Amount is decimal while the numeric control holds a double.
            numAmount.Value = (double)expense.Amount;
            txtDescription.Text = expense.Description;
            txtNotes.Text = expense.Notes;
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            ClearForm();
            pnlDetails.IsEnabled = true;
            btnSave.IsEnabled = true;
            btnEdit.IsEnabled = false;
            btnDelete.IsEnabled = false;
            _selectedExpense = null;
            _isEditMode = false;
            // This runs after the form is unlocked, so the SelectionChanged it triggers leaves
            // Save enabled.
            dgExpenses.SelectedItem = null;
            dpExpenseDate.SelectedDate = DateTime.Now;
            dpExpenseDate.Focus();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            // The form already holds the selected row from the selection handler, so Edit only
            // unlocks it.
            if (_selectedExpense == null)
            {
                HandyMessageBox.Show("Please select an expense to edit.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            pnlDetails.IsEnabled = true;
            btnSave.IsEnabled = true;
            btnEdit.IsEnabled = false;
            btnDelete.IsEnabled = false;
            _isEditMode = true;
            dpExpenseDate.Focus();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            if (!dpExpenseDate.SelectedDate.HasValue)
            {
                HandyMessageBox.Show("Please select a date.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                dpExpenseDate.Focus();
                return;
            }

            if (cmbCategory.SelectedItem == null)
            {
                HandyMessageBox.Show("Please select a category.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                cmbCategory.Focus();
                return;
            }

            // Rejects zero and negatives; ClearForm sets the amount to 0, so a new entry must
            // always have an amount typed in.
            if (!double.TryParse(numAmount.Value.ToString(), out double amount) || amount <= 0)
            {
                HandyMessageBox.Show("Please enter a valid amount greater than 0.", "Validation Error", MessageBoxButton.OK, MessageBoxImage.Warning);
                numAmount.Focus();
                return;
            }

            try
            {
                // Type comes from the item's text; a failing cast here, on the category value or
                // on the current user falls into the catch below.
                var selectedItem = cmbType.SelectedItem as ComboBoxItem;
                var expense = new Expense
                {
                    Date = dpExpenseDate.SelectedDate.Value,
                    CategoryID = (int)cmbCategory.SelectedValue,
                    Type = selectedItem.Content.ToString(),
                    IsDirect = chkIsDirect.IsChecked ?? false,
                    Amount = (decimal)numAmount.Value,
                    Description = txtDescription.Text.Trim(),
                    Notes = txtNotes.Text.Trim(),
                    UserId = SessionManager.CurrentUser.Id
                };

                // Both conditions must hold for an update; a fresh Add leaves _selectedExpense
                // null, so Save inserts.
                if (_isEditMode && _selectedExpense != null)
                {
                    // Carrying the existing ID makes the service overwrite that record instead of
                    // creating one.
                    expense.ExpenseID = _selectedExpense.ExpenseID;
                    bool success = ExpenseService.UpdateExpense(expense);
                    if (success)
                    {
                        HandyMessageBox.Show("Expense updated successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                        // Re-fetches and re-filters, so the grid shows the stored data and returns
                        // to page 1.
                        LoadExpenses();
                        ClearForm();
                        pnlDetails.IsEnabled = false;
                        btnSave.IsEnabled = false;
                        _isEditMode = false;
                    }
                    else
                    {
                        HandyMessageBox.Show("Failed to update expense.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // The service returns the new ID; zero or less counts as failure and the form
                    // stays open for another try.
                    int id = ExpenseService.AddExpense(expense);
                    if (id > 0)
                    {
                        HandyMessageBox.Show("Expense added successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                        LoadExpenses();
                        ClearForm();
                        pnlDetails.IsEnabled = false;
                        btnSave.IsEnabled = false;
                    }
                    else
                    {
                        HandyMessageBox.Show("Failed to add expense.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                HandyMessageBox.Show($"Error saving expense: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedExpense == null)
            {
                HandyMessageBox.Show("Please select an expense to delete.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Shows the amount, category and date so the user can confirm it is the right row
            // before the permanent delete.
            var result = HandyMessageBox.Show(
                $"Are you sure you want to delete this expense?\n\n" +
                $"Amount: {_selectedExpense.Amount:N2}\n" +
                $"Category: {_selectedExpense.CategoryName}\n" +
                $"Date: {_selectedExpense.Date:yyyy-MM-dd}\n\n" +
                $"This action cannot be undone.",
                "Confirm Delete",
                MessageBoxButton.YesNo,
                MessageBoxImage.Warning);

            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    // Delete is by ID only; on success the list is reloaded and the form and
                    // buttons go back to idle.
                    bool success = ExpenseService.DeleteExpense(_selectedExpense.ExpenseID);
                    if (success)
                    {
                        HandyMessageBox.Show("Expense deleted successfully!", "Success", MessageBoxButton.OK, MessageBoxImage.Information);
                        LoadExpenses();
                        ClearForm();
                        pnlDetails.IsEnabled = false;
                        btnSave.IsEnabled = false;
                        btnEdit.IsEnabled = false;
                        btnDelete.IsEnabled = false;
                        _selectedExpense = null;
                    }
                    else
                    {
                        HandyMessageBox.Show("Failed to delete expense.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    HandyMessageBox.Show($"Error deleting expense: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Returns the page to its idle state: empty locked form, no selection, and no edit mode.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearForm();
            pnlDetails.IsEnabled = false;
            btnSave.IsEnabled = false;
            btnEdit.IsEnabled = false;
            btnDelete.IsEnabled = false;
            _selectedExpense = null;
            _isEditMode = false;
            // Deselecting fires SelectionChanged after the form is locked, so Save stays disabled.
            dgExpenses.SelectedItem = null;
        }

        private void ClearForm()
        {
            dpExpenseDate.SelectedDate = null;
            cmbCategory.SelectedIndex = -1;
            // Index 0 is the item LoadExpenseToForm uses for "Fixed".
            cmbType.SelectedIndex = 0;
            chkIsDirect.IsChecked = false;
            numAmount.Value = 0;
            txtDescription.Text = string.Empty;
            txtNotes.Text = string.Empty;
        }

        /// <summary>
        /// Categories are reloaded only when the dialog closes with a true result, so cancelling
        /// leaves the combo as it was.
        /// </summary>
        private void BtnNewCategory_Click(object sender, RoutedEventArgs e)
        {
            var dlg = new QuickCategoryWindow();  // new window
            if (dlg.ShowDialog() == true)
            {
                LoadCategories();                 // refresh combo box
            }
        }
    }
}
