/*
 * Lets a user browse, search, add, edit and remove services in a grid filled from the Services
 * table. LoadServices reads rows into _allServices and binds the grid to that list, and the search
 * box then filters the list in memory without querying again. Selecting a row copies it into a
 * locked detail form. Add New or Edit unlocks the form, and Save inserts or updates the service
 * through ServiceService, refusing a new or changed name that is already stored. _selectedService
 * and _isEditMode together decide what Save and Delete act on, and each successful change reloads
 * active services and resets the form.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using ServicePOS.Data;
using ServicePOS.Dialogs;
using ServicePOS.Models;
using ServicePOS.Services;

namespace ServicePOS.Pages
{
    public partial class ServicesPage : Page
    {
        /// <summary>
        /// Last list loaded from the database, which the grid shows directly or through a filtered
        /// copy; Save also looks a newly added row up in it by Id. Each load replaces it with a new
        /// list.
        /// </summary>
        private List<Service> _allServices;
        /// <summary>
        /// Row the form currently shows. It is set to null after Add New, Clear or a successful
        /// save or delete, and a null value makes Edit and Delete show a prompt instead of acting.
        /// </summary>
        private Service _selectedService;
        /// <summary>
        /// Set only by Edit. When this is true and a row is selected, Save updates that row;
        /// otherwise Save inserts a new service.
        /// </summary>
        private bool _isEditMode = false;

        public ServicesPage()
        {
            InitializeComponent();
            // The page starts with only active services, and the show-all box is unticked to
            // match.
            LoadActiveServices();
            
            
        }

        private void LoadActiveServices()
        {
            // Unticking the box keeps it consistent with the active-only query that follows, even
            // when the box was ticked before.
            chkShowAllServices.IsChecked = false;
            LoadServices("SELECT * FROM Services WHERE IsActive = 1 ORDER BY Name;");
        }

        /// <summary>
        /// Runs the given query and rebinds the grid to a fresh list. The query must return Id,
        /// Name, Description, Price and IsActive columns, and its text runs unchanged with no
        /// parameters; every caller here passes a fixed statement. IsActive is read as an integer,
        /// where 1 gives true and any other value gives false.
        /// </summary>
        private void LoadServices(string query)
        {
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = query;

                    using (var reader = cmd.ExecuteReader())
                    {
                        // A new list is built on each call and bound only after the reader and
                        // connection are closed.
                        _allServices= new List<Service>();
                        while (reader.Read())
                        {
                            _allServices.Add(new Service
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
            dgServices.ItemsSource = _allServices;
        }

        private int CountServicesByName(string query, string name)
        {
            using (var conn = DatabaseManager.GetConnection())
            {
                conn.Open();
                using (var cmd = conn.CreateCommand())
                {
                    cmd.CommandText = query;
                    var param = cmd.CreateParameter();
                    param.ParameterName = "@Name";
                    param.Value = name;
                    cmd.Parameters.Add(param);
                    return Convert.ToInt32(cmd.ExecuteScalar());
                }
            }
        }

        private void TxtSearch_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The text is lowercased once so the match below ignores case; for example, "OIL"
            // finds a service named "Oil Change".
            var searchText = txtSearch.Text.ToLower();

            if (string.IsNullOrWhiteSpace(searchText))
            {
                dgServices.ItemsSource = _allServices;
                return;
            }

            // Filters the in-memory list rather than the database, matching the text anywhere in
            // the name or in the description when one exists. The result is a new list, so
            // _allServices stays unchanged.
            var filteredServices = _allServices.Where(s =>
                s.Name.ToLower().Contains(searchText) ||
                (s.Description != null && s.Description.ToLower().Contains(searchText))
            ).ToList();

            dgServices.ItemsSource = filteredServices;
        }

        private void DgServices_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Showing a row overwrites the form and ends any edit in progress, so changing rows
            // during an edit discards the unsaved values.
            if (dgServices.SelectedItem != null)
            {
                _selectedService = (Service)dgServices.SelectedItem;
                LoadServiceToForm(_selectedService);

                // Enable Edit and Delete buttons
                btnEdit.IsEnabled = true;
                btnDelete.IsEnabled = true;

                // Disable panel (read-only mode)
                pnlDetails.IsEnabled = false;
                btnSave.IsEnabled = false;
                _isEditMode = false;
            }
            else
            {
                // With no selection only the buttons are disabled; _selectedService and the form
                // keep their previous contents.
                btnEdit.IsEnabled = false;
                btnDelete.IsEnabled = false;
                btnSave.IsEnabled = false;
            }
        }

        /// <summary>
        /// Price is converted to double for the numeric control, and Save converts it back to
        /// decimal.
        /// </summary>
        private void LoadServiceToForm(Service service)
        {
            txtServiceName.Text = service.Name;
            txtDescription.Text = service.Description;
            numPrice.Value = (double)service.Price;
            chkIsActive.IsChecked = service.IsActive;
        }

        private void BtnAddNew_Click(object sender, RoutedEventArgs e)
        {
            // Leaves a blank form with the active box ticked, so a new service is active by
            // default.
            ClearForm();

            // Enable panel for adding new service
            pnlDetails.IsEnabled = true;
            btnSave.IsEnabled = true;
            btnEdit.IsEnabled = false;
            btnDelete.IsEnabled = false;

            _selectedService = null;
            _isEditMode = false;
            // Clearing the selection can raise SelectionChanged, whose no-selection branch
            // disables Save, so Save is enabled again after this line.
            dgServices.SelectedItem = null;

            btnSave.IsEnabled = true;
            txtServiceName.Focus();
        }

        private void BtnEdit_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedService == null)
            {
                HandyMessageBox.Show("Please select a service to edit.", "Info",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }

            // Enable panel for editing
            pnlDetails.IsEnabled = true;
            btnSave.IsEnabled = true;
            btnEdit.IsEnabled = false;
            btnDelete.IsEnabled = false;

            // Marks the next Save as an update of _selectedService. The form still holds the
            // values copied from the selection.
            _isEditMode = true;
            txtServiceName.Focus();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            // Validation
            if (string.IsNullOrWhiteSpace(txtServiceName.Text))
            {
                HandyMessageBox.Show("Please enter a service name.", "Validation Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                txtServiceName.Focus();
                return;
            }

            // Rejects any price of zero or below. Zero is what ClearForm sets, so a new service
            // saved without a price entered stops here.
            if (string.IsNullOrEmpty(numPrice.Value.ToString()) || numPrice.Value <= 0)
            {
                HandyMessageBox.Show("Please enter a valid price greater than 0.", "Validation Error",
                    MessageBoxButton.OK, MessageBoxImage.Warning);
                numPrice.Focus();
                return;
            }

            try
            {
                // Built from the trimmed form values. A checkbox with no value counts as active.
                var service = new Service
                {
                    Name = txtServiceName.Text.Trim(),
                    Description = txtDescription.Text.Trim(),
                    Price = (decimal)numPrice.Value,
                    IsActive = chkIsActive.IsChecked ?? true
                };

                // Editing needs both the flag and a selection. Otherwise the form is saved as a
                // new service. Both branches refuse the name of another stored service.
                if (_isEditMode && _selectedService != null)
                {
                    // Update existing service
                    service.Id = _selectedService.Id;

                    // A rename is checked like a new name; keeping the service's own name is not.
                    if (!string.Equals(service.Name, _selectedService.Name, StringComparison.OrdinalIgnoreCase)
                        && CountServicesByName("SELECT count(Name) FROM Services WHERE Name = @Name;", service.Name) > 0)
                    {
                        HandyMessageBox.Show("This service already exists.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        txtServiceName.Focus();
                        return;
                    }

                    // Success is reported as a boolean. On false, the form and the edit state stay
                    // as they were, so the user can retry.
                    if (ServiceService.UpdateService(service))
                    {
                        HandyMessageBox.Show("Service updated successfully!", "Success",
                            MessageBoxButton.OK, MessageBoxImage.Information);

                        // The reload shows active services only, so a service saved as inactive
                        // drops out of the grid.
                        LoadActiveServices();
                        ClearForm();

                        // Reset UI state
                        pnlDetails.IsEnabled = false;
                        btnSave.IsEnabled = false;
                        btnEdit.IsEnabled = false;
                        btnDelete.IsEnabled = false;
                        _isEditMode = false;
                        _selectedService = null;
                    }
                    else
                    {
                        HandyMessageBox.Show("Failed to update service.", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                else
                {
                    // Checks the same trimmed name that is stored in service.Name.
                    int count = CountServicesByName("SELECT count(Name) FROM Services WHERE Name = @Name;", txtServiceName.Text.Trim());
                    if (count > 0)
                    {
                        HandyMessageBox.Show("This service already exists.", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                        txtServiceName.Focus();
                        return;
                    }
                    // Add new service
                    int newId = ServiceService.AddService(service);
                    // A positive id counts as success, and the same id is used below to find the
                    // new row.
                    if (newId > 0)
                    {
                        HandyMessageBox.Show("Service added successfully!", "Success",
                            MessageBoxButton.OK, MessageBoxImage.Information);

                        LoadActiveServices();
                        ClearForm();

                        // Reset UI state
                        pnlDetails.IsEnabled = false;
                        btnSave.IsEnabled = false;
                        btnEdit.IsEnabled = false;
                        btnDelete.IsEnabled = false;
                        _isEditMode = false;
                        _selectedService = null;

                        // Select the newly added service
                        var newService = _allServices.FirstOrDefault(s => s.Id == newId);
                        if (newService != null)
                        {
                            dgServices.SelectedItem = newService;
                            dgServices.ScrollIntoView(newService);
                        }
                    }
                    else
                    {
                        HandyMessageBox.Show("Failed to add service.", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
            }
            catch (Exception ex)
            {
                // An exception from the duplicate check, the add or the update is shown with its
                // message, and the form keeps the entered values.
                HandyMessageBox.Show($"Error saving service: {ex.Message}", "Error",
                    MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        private void BtnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (_selectedService == null)
            {
                HandyMessageBox.Show("Please select a service to delete.", "Info",
                    MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
          
            // An inactive service goes to the permanent-delete path, which asks its own question;
            // an active one goes through DeleteService below.
            if(_selectedService.IsActive == false)
            {
                DeleteInActiveService();
                return;
            }

            var result = HandyMessageBox.Show(
                $"Are you sure you want to delete the service '{_selectedService.Name}'?\n\nThis will mark it as inactive rather than permanently deleting it.",
                "Confirm Delete",
                MessageBoxButton.YesNo,
                MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    // A false result and a thrown exception are reported by separate messages.
                    if (ServiceService.DeleteService(_selectedService.Id))
                    {
                        HandyMessageBox.Show("Service deleted successfully!", "Success",
                            MessageBoxButton.OK, MessageBoxImage.Information);

                        LoadActiveServices();
                        ClearForm();

                        // Reset UI state
                        pnlDetails.IsEnabled = false;
                        btnSave.IsEnabled = false;
                        btnEdit.IsEnabled = false;
                        btnDelete.IsEnabled = false;
                        _selectedService = null;
                    }
                    else
                    {
                        HandyMessageBox.Show("Failed to delete service.", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    HandyMessageBox.Show($"Error deleting service: {ex.Message}", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

      
        /// <summary>
        /// Permanently deletes _selectedService after confirmation. The only caller has already
        /// checked that the service is non-null and inactive.
        /// </summary>
        private void DeleteInActiveService()
        {
            var result = HandyMessageBox.Show(
               $"Are you sure you want to permanently delete the service '{_selectedService.Name}'?",
               "Confirm Delete",
               MessageBoxButton.YesNo,
               MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                try
                {
                    if (ServiceService.DeleteInActiveService(_selectedService.Id))
                    {
                        HandyMessageBox.Show("Service deleted successfully!", "Success",
                            MessageBoxButton.OK, MessageBoxImage.Information);

                        // Reloading active services also unticks show-all, so the grid returns to
                        // its default view, where the deleted service would not appear anyway.
                        LoadActiveServices();
                        ClearForm();

                        // Reset UI state
                        pnlDetails.IsEnabled = false;
                        btnSave.IsEnabled = false;
                        btnEdit.IsEnabled = false;
                        btnDelete.IsEnabled = false;
                        _selectedService = null;
                    }
                    else
                    {
                        HandyMessageBox.Show("Failed to delete service.", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                    }
                }
                catch (Exception ex)
                {
                    // Only a foreign-key refusal means an issued invoice still refers to the
                    // service; any other failure is shown as it is.
                    bool usedByInvoice = ex is SQLiteException { ResultCode: SQLiteErrorCode.Constraint } || ex is MySqlException { Number: 1451 };
                    HandyMessageBox.Show(usedByInvoice ? "Cannot delete this service because it is part of an issued invoice." : $"Error deleting service: {ex.Message}", "Error",
                            MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }
        /// <summary>
        /// Cancels any add or edit: it empties and locks the form, forgets the selection and clears
        /// the grid highlight.
        /// </summary>
        private void BtnClear_Click(object sender, RoutedEventArgs e)
        {
            ClearForm();
            pnlDetails.IsEnabled = false;
            btnSave.IsEnabled = false;
            btnEdit.IsEnabled = false;
            btnDelete.IsEnabled = false;
            _selectedService = null;
            _isEditMode = false;
            dgServices.SelectedItem = null;
        }

        private void ClearForm()
        {
            txtServiceName.Text = string.Empty;
            txtDescription.Text = string.Empty;
            // A zero price means Save refuses the form until a price greater than zero is entered.
            numPrice.Value = 0;
            chkIsActive.IsChecked = true;
        }

      

        

        /// <summary>
        /// Lists inactive services as well, which is the only way to select one for permanent
        /// deletion.
        /// </summary>
        private void CheckBox_Checked(object sender, RoutedEventArgs e)
        {
            LoadServices("SELECT * FROM Services ORDER BY Name;");
        }

        private void CheckBox_Unchecked(object sender, RoutedEventArgs e)
        {
            // Uses the same active-only query as LoadActiveServices, but leaves the checkbox alone
            // because the user just unticked it.
            LoadServices("SELECT * FROM Services WHERE IsActive = 1 ORDER BY Name;");
        }
    }
}
