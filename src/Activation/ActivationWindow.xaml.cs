/*
 * Hosts the activation flow in a borderless-style draggable window whose frame opens on a
 * TrialPage, passing it the number of distinct invoice numbers already in the Invoices table.
 */
using System.Windows;
using System.Windows.Input;
using System.Windows.Media.Effects;

namespace ServicePOS.Activation
{
    /// <summary>
    /// Interaction logic for ActivationWindow.xaml
    /// </summary>
    public partial class ActivationWindow : Window
    {
        public ActivationWindow()
        {
            InitializeComponent();
            var records = Database.DoSql.ExecuteScalar<int>(@"SELECT COUNT(DISTINCT InvoiceNumber) as distinct_count 
                FROM Invoices;");
            DialogFrame.Navigate(new TrialPage(records));
        }

        private void StackPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove is only valid while the left button is down, so other buttons are ignored.
            if (e.ChangedButton == MouseButton.Left) this.DragMove();
        }
    }
}
