using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Maps.Tools.Transport.RoadNetworks
{
    /// <summary>
    /// Interface for map mouse tool to edit average drive speed.
    /// </summary>
    public interface IRoadNetworkSpeedTool
    {
        #region public Methods

        /// <summary>
        /// Gibt den eingestellten Wert für die durchschnittliche Sammelgeschwindigkeit zurück
        /// </summary>
        double AvgCollectionSpeed { get; set; }

        /// <summary>
        /// Gibt den eingestellten Wert für die durchschnittliche Anfahrtsgeschwindigkeit zurück
        /// </summary>
        double AvgConnectionSpeed { get; set; }

        /// <summary>
        /// Gibt den eingestellten Wert für die durchschnittliche Transfergeschwindigkeit zurück
        /// </summary>
        double AvgTransferSpeed { get; set; }

        #endregion public Methods
    }
}
