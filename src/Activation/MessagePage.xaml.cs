/*
 * Shows the message passed to its constructor and closes the hosting window when its button is
 * clicked.
 */
using System.Windows;
using System.Windows.Controls;
using ServicePOS.Database;

namespace ServicePOS.Activation;

public partial class MessagePage : Page
{
    string message = string.Empty;
    public MessagePage(string message)
    {
        InitializeComponent();
        this.message = message;
    }
    void Page_Loaded(object sender, RoutedEventArgs e)
    {

        txtMessage.Text = message;
    }
    private void Button_Click(object sender, RoutedEventArgs e)
    {
        Window win = Window.GetWindow(this);
        // GetWindow returns null when the page has no hosting window, and in that case the close
        // is skipped.
        if (win != null)
            win.Close();
    }
}
