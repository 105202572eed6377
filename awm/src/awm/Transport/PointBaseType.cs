using System.ComponentModel;
using Zennetia.SyraLor;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Transport
{
    /// <summary>
    /// Art der GeoPoint
    /// </summary>
    public enum PointBaseType
    {
        /// <summary>
        /// Normaler Punkt
        /// </summary>
        [Description("Wegpunkt")]
        WEGPUNKT = 0,

        /// <summary>
        /// Punkt, an dem das Fahrzeug steht (Grundlage der Pausenerkennung)
        /// </summary>
        [Description("Stoppunkt")]
        STOPPUNKT = 1,
        
        /// <summary>
        /// Kreuzung
        /// </summary>
        [Description("Kreuzung")]
        KREUZUNG = 6, 
        
        /// <summary>
        /// Entladestelle
        /// </summary>
        [Description("Entladestelle")]
        ENTLADESTELLE = 7, 
        
        /// <summary>
        /// Rückwärts
        /// </summary>
        [Description("Rückwärts")]
        RÜCKWÄRTS = 8, 
        
        /// <summary>
        /// Vorwärts
        /// </summary>
        [Description("Vorwärts")]
        VORWÄRTS = 9, 
        
        /// <summary>
        /// Einbahn
        /// </summary>
        [Description("Einbahn")]
        EINBAHN = 10, 
        
        /// <summary>
        /// Deponie Einfahrt
        /// </summary>
        [Description("Deponie Einfahrt")]
        ENTLADESTELLE_BEGINN = 11, 
        
        /// <summary>
        /// Deponie Ausfahrt
        /// </summary>
        [Description("Deponie Ausfahrt")]
        ENTLADESTELLE_ENDE = 12, 
        
        /// <summary>
        /// Sammlung endet
        /// </summary>
        [Description("Sammlung endet")]
        SAMMLUNG_ENDE = 17, 
        
        /// <summary>
        /// Gefahrenstelle
        /// </summary>
        [Description("Gefahrenstelle")]
        GEFAHRENSTELLE = 18, 

        /// <summary>
        /// Unbekannt
        /// </summary>
        [Description("")]
        UNBEKANNT = 28, 

        /// <summary>
        /// Linksabbiegen
        /// </summary>
        [Description("Linksabbiegen")]
        LINKSABBIEGEN = 30, 

        /// <summary>
        /// Rechtsabbiegen
        /// </summary>
        [Description("Rechtsabbiegen")]
        RECHTSABBIEGEN = 31, 

        /// <summary>
        /// Wenden
        /// </summary>
        [Description("Wenden")]
        WENDEN = 32, 

        /// <summary>
        /// Sammlung rechts
        /// </summary>
        [Description("Sammlung rechts")]
        RECHTSSEITIG = 33, 

        /// <summary>
        /// Sammlung beidseitig
        /// </summary>
        [Description("Sammlung beidseitig")]
        BEIDSEITIG = 34, 

        /// <summary>
        /// Anfang beidseitige Straßen
        /// </summary>
        [Description("Beidseitige Sammlung beginnt")]
        BEIDSEITIG_BEGINN = 35, 

        /// <summary>
        /// Anfang rechtsseitige Straßen
        /// </summary>
        [Description("Rechtsseitige Sammlung beginnt")]
        RECHTSSEITIG_BEGINN = 36, 

        /// <summary>
        /// Kommentar
        /// </summary>
        [Description("Kommentar")]
        KOMMENTAR = 37, 

        /// <summary>
        /// Pause beginnt
        /// </summary>
        [Description("Pause beginnt")]
        PAUSE_BEGINN = 38, 

        /// <summary>
        /// Pause endet
        /// </summary>
        [Description("Pause beendet")]
        PAUSE_ENDE = 39, 

        /// <summary>
        /// Sonstiger Punkt
        /// </summary>
        [Description("Systeminfo")]
        LOG = 50,

        /// <summary>
        /// Punkt nach Beifahrerausstieg
        /// </summary>
        [Description("Beifahrerausstieg")]
        BEIFAHRER_AUSSTIEG = 51
    }
}
