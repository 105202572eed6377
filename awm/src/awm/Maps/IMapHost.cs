using zalnetec.awm.ArcGis.MapTools;
using System.Drawing;
using System.Windows.Media.Imaging;
using Zennetia.SyraLor;
using zalnetec.awm.Waste.Management;
using zalnetec.awm.Maps.Tools;

namespace zalnetec.awm.Maps
{
    /// <summary>
    /// Contract between the map tools and the window that hosts the Esri map view.
    /// </summary>
    public interface IMapHost
    {
        Esri.ArcGISRuntime.UI.Controls.MapView MapView { get; }

        /// <summary>
        /// Converts a WPF bitmap source into a Windows Forms bitmap.
        /// </summary>
        Bitmap GetBitmap(BitmapSource source);

        /// <summary>
        /// Aktualisiert die Anzeige der Karte
        /// </summary>
        void UpdateMap();

        /// <summary>
        /// Anzeigee einer Boundingbox
        /// </summary>
        void BestViewForBounds(BoundingBox bounds);

        /// <summary>
        /// Springt an eine (globale) Position
        /// </summary>
        /// <param name="location">globale Position</param>
        void JumpToPlace(LatLon location);

        /// <summary>
        /// Drehung der Karte mit Süd orientiert
        /// </summary>
        void RotateMap(double heading);
     
        /// <summary>
        /// Aktivieren eines Maptools.
        /// </summary>
        /// <param name="arcGisTool">Tool</param>
        /// <param name="owner">Besitzer</param>
        void ActivateMapTool(AbstractMapToolArcGis arcGisTool, object owner);

        /// <summary>
        /// Aktivieren eines SyraLor-Maptools.
        /// </summary>
        /// <param name="tool">Tool</param>
        /// <param name="owner">Besitzer</param>
        /// <param name="cursor">Mauszeiger während das Tool aktiv ist</param>
        void ActivateMapTool(MapTool tool, object owner = null, System.Windows.Input.Cursor cursor = null);

        /// <summary>
        /// Registriert einen SyraLor-Renderer, der beim Zeichnen der Karte aufgerufen wird.
        /// </summary>
        void AddRenderer(IMapRenderer renderer);

        /// <summary>
        /// Entfernt einen mit AddRenderer registrierten Renderer.
        /// </summary>
        void RemoveRenderer(object renderer);

        /// <summary>
        /// Tool 'arcGisTool' deaktivieren.
        /// </summary>
        /// <param name="arcGisTool">Tool</param>
        void DeactivateMapTool(AbstractMapToolArcGis arcGisTool);

        /// <summary>
        /// Tool mit Besitzer 'owner' deaktivieren.
        /// </summary>
        /// <param name="owner">Besitzer</param>
        void DeactivateMapTool(object owner);

        /// <summary>
        /// Das aktuelle Kartentool.
        /// </summary>
        AbstractMapToolArcGis CurrentMapToolArcGis { get; }

        /// <summary>
        /// Ist die Position des zu betrachtenden Objektes inView
        /// </summary>
        bool IsInView(LatLon position, int percentage);

        /// <summary>
        /// Converts a global position into a screen point on the map control.
        /// </summary>
        Point Convert(LatLon position);
    }
}
