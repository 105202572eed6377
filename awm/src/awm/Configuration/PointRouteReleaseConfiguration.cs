using zalnetec.awm.Transport.RoadNetworks.Turns;
using System.Configuration;
using System.Xml.Serialization;

namespace zalnetec.awm.Configuration
{
    /// <summary>
    /// Konfiguration für Kollektorfreigabe.
    /// </summary>
    public class PointRouteReleaseConfiguration
    {
        /// <summary>
        /// Kommentare an Ihrem Standort als Popup erzeugen?
        /// </summary>
        public bool ConvertCollectionPointCommentsAsPopups { get; set; }

        /// <summary>
        /// Entsorgungspunkte mit der Bedienung 'I', also Sonderpunkt, exportieren?
        /// </summary>
        public bool ConvertCollectionPointService { get; set; }

        /// <summary>
        /// Entsorgungspunkte mit der Bedienung 'I', also Sonderpunkt, exportieren? (als Popup)
        /// </summary>
        public bool ConvertCollectionPointServiceAsPopups { get; set; }

        /// <summary>
        /// Behälter mit der Bedienung 'I', also Sonderpunkt, exportieren?
        /// </summary>
        public bool ConvertBinService { get; set; }

        /// <summary>
        /// Behälter exportieren? (als Popup)
        /// </summary>
        public bool ConvertBinServiceAsPopups { get; set; }

        /// <summary>
        /// Lücken zwischen Standorten, der Behälter und den Wegpunkten automatisch schließen.
        /// </summary>
        public bool AutoConnect { get; set; }

        /// <summary>
        /// Interpolation der Wegpunkte an den Verbindungsstellen.
        /// </summary>
        public bool InterpolateWaypoints { get; set; }

        /// <summary>
        /// Gültigkeit der Wegpunktinterpolation bei automatisch freigegebenen Verbindungsstrecken (in Meter).
        /// </summary>
        public double MaxDistanceForInterpolation { get; set; }

        /// <summary>
        /// Abbiegeanalyse bei Kollektortourfreigabe durchführen.
        /// </summary>
        public bool ReleasePointRoute { get; set; } = true;

        /// <summary>
        /// Abbiegeanalyse über Kollektortourfreigabe (obere Abbiegeanalyse, klassisch) oder Verbindungsstücken (untenliegende Abbiegeanalyse) erzeugen?
        /// </summary>
        public TurnTypeCalculation TurnCalculation { get; set; } = TurnTypeCalculation.ArcConnections;

        /// <summary>
        /// Benutze Wendemöglichkeit bei Sackgasse.
        /// </summary>
        public bool UseImmediateTurnInDeadEnd { get; set; } = true;

        /// <summary>
        /// Die Kommentare exportieren?
        /// Betrifft Kollektorpunkte mit Kommentar an der Verbindungsstelle.
        /// </summary>
        public bool ConvertRoadNetworkComments { get; set; } = true;
        /// <summary>
        /// Die Kommentare exportieren? (als Popup)
        /// Betrifft Kollektorpunkte mit Kommentar an der Verbindungsstelle.
        /// </summary>
        public bool ConvertRoadNetworkCommentsAsPopups { get; set; } = true;

        /// <summary>
        /// Die Kommentare am Standort exportieren.
        /// Betrifft Kollektorpunkte mit Kommentar an Ihrem Standort, die nicht an der Verbindungsstelle liegen.
        /// </summary>
        public bool ConvertCollectionPointComments { get; set; } = true;
        /// <summary>
        /// Nach der Tourfreigabe alle KOMMENT_START/KOMMENT_ENDE-Paare löschen, ausgenommen solche die einer Kollektortour zugeordnet sind.
        /// Achtung: diese Einstellung ist veraltet und sollte grundsätzlich auf JA stehen. Eine Löschung kann andernfalls zu Inkonsistenzen
        /// und Fehler bei der Kollektortourfreigabe führen, da die Abbiegeanalyse die Daten an KOMMENT_START/KOMMENT_ENDE- sowie an den
        /// WEGPUNKT-Punkten voraussetzt. 
        /// </summary>
        public bool DeletePathPoints { get; set; } = true;

        /// <summary>
        /// Zulässige Abweichung eines Streckenpunktes für die Komprimierung, in Meter.
        /// </summary>
        public double PathDeviationForCompression { get; set; } = 10;

        /// <summary>
        /// Minimale Distanz zwischen zwei Streckenpunkten der Kollektortour nach Komprimierung, in Meter.
        /// </summary>
        public double MinDistanceForCompression { get; set; } = 100;

        /// <summary>
        /// Maximale Distanz zwischen zwei Streckenpunkten der Kollektortour vor Komprimierung, in Meter.
        /// </summary>
        public double MaxDistanceForCompression { get; set; } = 1000;

        /// <summary>
        /// Minimale Länge pro Verbindungsstrecke, in Meter.
        /// </summary>
        public double MinConnectionLength { get; set; } = 500;
    }
}
