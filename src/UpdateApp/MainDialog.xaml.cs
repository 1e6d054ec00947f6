/*
 * Update window that loads MainUpdatePage into DialogFrame when it is created and lets the user
 * drag it by pressing the left mouse button on its dock panel.
 */
using System.Windows;
using System.Windows.Input;

namespace ServicePOS.UpdateApp {
    /// <summary>
    /// Interaction logic for MainDialog.xaml
    /// </summary>
    public partial class MainDialog : Window {
        public MainDialog() {
            InitializeComponent();
            DialogFrame.Navigate(new MainUpdatePage());
        }

        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e) {
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }
    }
}
