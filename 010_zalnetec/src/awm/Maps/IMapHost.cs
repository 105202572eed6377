using zalnetec.awm.ArcGis.MapTools;
using System.Drawing;
using System.Windows.Media.Imaging;
using Zennetia.SyraLor;
using zalnetec.awm.Waste.Management;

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
