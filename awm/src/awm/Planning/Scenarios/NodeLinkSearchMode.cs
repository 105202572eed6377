using zalnetec.awm.Waste.Management;
using System;
using System.ComponentModel;

namespace zalnetec.awm.Planning.Scenarios
{
    /// <summary>
    /// Enum für die Suchparameter bei der Knoten-Kante-Zuordnung
    /// </summary>
    public enum NodeLinkSearchMode
    {
        /// <summary>
        /// Descriptions give the German UI text; the member names say how each mode works.
        /// </summary>
        [Description("Wegpunkte suchen")]
        NearestNeighbour = 0,

        [Description("Manuell zuordnen")]
        ManualSelection = 1,

        [Description("Wegpunkte erstellen")]
        CreateArtificial = 2
    }
}
