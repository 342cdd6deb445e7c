// Stand-in for the XAML behaviors library (Microsoft.Xaml.Behaviors.Wpf): maps its XAML namespace to the CLR namespace.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/xaml/behaviors", "Microsoft.Xaml.Behaviors")]
