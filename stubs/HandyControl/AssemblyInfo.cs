// Stands in for HandyControl, which the package registry does not serve: maps its XAML namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("https://handyorg.github.io/handycontrol", "HandyControl.Controls")]
