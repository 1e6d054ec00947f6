/*
 * A small dialog that adds a customer from a name and an optional phone. On Add a blank name stops
 * with a notice; otherwise CustomerService stores the trimmed name and phone, with a blank phone
 * sent as null, NewCustomerId takes the returned Id and DialogResult is set true before closing.
 * Cancel closes without setting DialogResult, so ShowDialog returns false.
 */
using ServicePOS.Dialogs;
using ServicePOS.Models;
using ServicePOS.Services;
using System;
using System.Windows;

namespace ServicePOS
{
    public partial class QuickCustomerWindow : Window
    {
        /// <summary>
        /// The Id of the customer just added, read by POSPage after ShowDialog returns true.
        /// </summary>
        public int NewCustomerId { get; private set; }

        public QuickCustomerWindow()
        {
            InitializeComponent();
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void BtnAdd_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(txtName.Text))
                {
                    HandyMessageBox.Show("Please enter customer name.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                NewCustomerId = CustomerService.AddCustomer(new Customer
                {
                    Name = txtName.Text.Trim(),
                    Phone = string.IsNullOrWhiteSpace(txtPhone.Text) ? null : txtPhone.Text.Trim()
                });

                DialogResult = true;
                this.Close();
            }
            catch (Exception ex)
            {
                // Any failure leaves the dialog open with its fields as typed, so the user can
                // correct them and press Add again.
                HandyMessageBox.Show($"Error adding customer: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
