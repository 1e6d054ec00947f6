// Stands in for HandyControl's TextBox and ComboBox: the WPF ones, which InfoElement and the theme dress.
namespace HandyControl.Controls
{
    public class TextBox : System.Windows.Controls.TextBox
    {
    }

    public class ComboBox : System.Windows.Controls.ComboBox
    {
    }
}
