/*
 * XML root model holding an optional array of featureMember items.
 */
using System.Xml.Serialization;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.GML;

[XmlRoot("FeatureCollection")]
public class FeatureCollection
{
    [XmlArrayItem("featureMember")]
    public FeatureMember[]? Members { get; set; }
}
