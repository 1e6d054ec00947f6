/*
 * Adds an expense category. After checking that a name and a group were entered, it inserts one
 * ExpenseCategories row and closes with DialogResult true; an exception leaves the window open
 * with the error shown.
 */
using ServicePOS.Database;
using ServicePOS.Dialogs;
using ServicePOS.Pages;
using System;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;

namespace ServicePOS
{
    public partial class QuickCategoryWindow : Window
    {
        public QuickCategoryWindow()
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
                // Only empty text is rejected, so a name made only of spaces passes this check.
                if (string.IsNullOrEmpty(txtCategoryName.Text) || string.IsNullOrEmpty(cmbExpenseGroup.Text))
                {
                   HandyMessageBox.Show("Please enter customer name.", "Info", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // Each single quote is doubled so the entered text fits inside the SQL string
                // literals built here.
                DoSql.ExecuteNonQuery(@"INSERT INTO ExpenseCategories (CategoryName, ExpenseGroup) VALUES ('" + (txtCategoryName.Text.Replace("'", "''")) + "', " +
                        "'" + (cmbExpenseGroup.Text.Replace("'", "''")) + "')");

                // DialogResult is set only after the insert returns without an exception, so a
                // caller sees true only when the row was written.
                DialogResult = true;
                this.Close();

            }
            catch (Exception ex)
            {
                 HandyMessageBox.Show($"Error adding customer: {ex.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }
    }
}
