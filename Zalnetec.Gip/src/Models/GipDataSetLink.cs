namespace Zalnetec.Gip.Models;

/// <summary>
/// Represents a link from a GIP data set.
/// </summary>
public sealed record GipDataSetLink
{
    /// <summary>
    /// GUID
    /// </summary>
    public string ObjectId { get; set; }

    public int ShortId { get; set; }

    /// <summary>
    /// Start-Referenzknoten GUID
    /// </summary>
    public string NodeFromId { get; set; }

    /// <summary>
    /// End-Referenzknoten GUID
    /// </summary>
    public string NodeToId { get; set; }

    public string NameTextHr { get; set; }

    public int AccessTow { get; set; }

    public int AccessBkw { get; set; }

    public string ConstructionState { get; set; }

    public string FunctionalClass { get; set; }

    public string Subnet { get; set; }

    public string RegionalCode { get; set; }

    /// <summary>
    /// Coordinates
    /// </summary>
    public NetTopologySuite.Geometries.Coordinate[] Coordinates { get; set; }

    /// <summary>
    /// Null when no way-name mapping exists for the link; otherwise filled by GipService and
    /// possibly empty.
    /// </summary>
    public HashSet<string>? StreetNames { get; set; }
    /// <summary>
    /// Set from the regional-code lookup table by GipService; null until then.
    /// </summary>
    public string? City { get; set; }
}
