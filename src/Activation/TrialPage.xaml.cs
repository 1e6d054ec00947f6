/*
 * Fills the order count passed by the caller into its message text. It offers three ways out:
 * going to the activation page, opening a checkout page in the default browser, or closing the
 * hosting window.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using ServicePOS.Database;

namespace ServicePOS.Activation;

public partial class TrialPage : Page
{
    private int orders;

    public TrialPage(int orders)
    {
        InitializeComponent();
        this.orders = orders;
    }
    void Page_Loaded(object sender, RoutedEventArgs e)
    {
        int totalOrders = DoSql.ExecuteScalar<int>("SELECT COUNT(DISTINCT InvoiceNumber) as distinct_count FROM Invoices;");

        // Every literal X in the text is replaced, so with orders = 50 the text "X orders" becomes
        // "50 orders".
        txtMessage.Text = txtMessage.Text.Replace("X", orders.ToString());
    }
    private void btnActivate_Click(object sender, RoutedEventArgs e)
    {
        this.NavigationService.Navigate(new ActivatePage());
    }
    private void btnUpgrade_Click(object sender, RoutedEventArgs e)
    {
        string checkoutUrl =
        "https://shop.example/checkout/buy/YOUR_CHECKOUT_PRODUCT_ID";

        // UseShellExecute lets the shell open the URL with the default browser.
        Process.Start(new ProcessStartInfo
        {
            FileName = checkoutUrl,
            UseShellExecute = true
        });
    }
    private void Cancel_Click(object sender, RoutedEventArgs e)
    {
        Window win = Window.GetWindow(this);
        if (win != null)
            win.Close();
    }
}
