using System.Xml.Serialization;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.GML;

/// <summary>
///     Serializer for the Geography Markup Language (GML)
///     https://www.ogc.org/standard/gml/
/// </summary>
public class GmlRoadNetworkSerializer
{
    /// <summary>
    ///     Read a gml file.
    /// </summary>
    /// <param name="filename">
    ///     The name of the file with an absolute or relative path.
    /// </param>
    /// <returns>
    ///     An instance of a road network.
    /// </returns>
    public RoadNetwork? Read(string filename)
    {
        return null;
    }
}
