/*
 * Upgrade prompt window that receives an order count and writes it into its message text. Above
 * 100 orders it disables the continue button. The upgrade button opens a checkout page in the
 * default browser and then closes the window, and the window can be dragged by its border.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ServicePOS
{
    /// <summary>
    /// Interaction logic for BuyApp.xaml
    /// </summary>
    public partial class BuyApp : Window
    {
        int orders;
        public BuyApp(int orders)
        {
            InitializeComponent();
            this.orders = orders;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Replace swaps every capital X in the XAML text for the count; for example, "X
            // orders" with 120 becomes "120 orders".
            txtMessage.Text = txtMessage.Text.Replace("X", orders.ToString());
            // At exactly 100 orders the button stays enabled; only 101 and above disable it.
            if (orders > 100)
            {
                btnContinue.IsEnabled = false;
            }
        }
        private void Border_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void btnUpgrade_Click(object sender, RoutedEventArgs e)
        {
            const string url = "https://shop.example/checkout/buy/YOUR_CHECKOUT_ID";
            // UseShellExecute lets the shell open the URL in the default browser rather than
            // trying to start it as an executable.
            Process.Start(new ProcessStartInfo
            {
                FileName = url,
                UseShellExecute = true
            });
            Close();
        }


        private void btnClose_Click(object sender, RoutedEventArgs e) => Close();
        private void Cancel_Click(object sender, RoutedEventArgs e) => Close();
    }
}
