/*
 * A borderless window that hosts the database setup pages: once loaded it shows MainDbPage in its
 * frame, it can be dragged by its top panel, and its close button shuts it.
 */
using ServicePOS.Dialogs;
using System.Drawing;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Image = System.Windows.Controls.Image;

namespace ServicePOS.Database
{
    public partial class DatabaseFile : Window
    {
        public DatabaseFile()
        {
            // The language is set before InitializeComponent, so it is already in place when the
            // window's controls are built.
            HandyControl.Tools.ConfigHelper.Instance.SetLang("en");
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // The frame gets its first page only in Loaded, once the window's controls exist.
            ParentFrame.Navigate(new MainDbPage());
        }

        private void DockPanel_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // DragMove works only while the left button is down.
            if (e.ChangedButton == MouseButton.Left) DragMove();
        }

        private void Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
