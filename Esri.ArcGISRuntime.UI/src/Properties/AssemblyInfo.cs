using System.Windows.Markup;

// The XAML namespace awm's map screens use for the map view (xmlns:esri="http://schemas.esri.com/arcgis/runtime/2013").
[assembly: XmlnsDefinition("http://schemas.esri.com/arcgis/runtime/2013", "Esri.ArcGISRuntime.UI.Controls")]
[assembly: XmlnsPrefix("http://schemas.esri.com/arcgis/runtime/2013", "esri")]
