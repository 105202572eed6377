/*
 * Empty XML model classes; only LineString carries data, an optional posList string.
 */
using System.Xml.Serialization;

namespace zalnetec.awm.Transport.RoadNetworks.Creation.GML;

public class FeatureMember
{
}

[XmlRoot("SHAPE")]
public class Shape
{
}

[XmlRoot("MultiCurve")]
public class MultiCurve
{
}

public class CurveMember
{
}

public class LineString
{
    public string? posList { get; set; }
}
