/*
 * Code-behind for a window whose only logic loads its XAML content and closes the window when the
 * close button is clicked.
 */
using System.Windows;

namespace ServicePOS
{
    /// <summary>
    /// Interaction logic for AboutWindow.xaml
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
        }

        private void BtnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
