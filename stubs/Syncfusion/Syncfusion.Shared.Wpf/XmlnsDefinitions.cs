// Stand-in for the Syncfusion shared controls assembly: maps its namespace to the Syncfusion XAML namespace URI.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.Windows.Shared")]
