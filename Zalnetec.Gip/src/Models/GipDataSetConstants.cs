namespace Zalnetec.Gip.Models;

/// <summary>
/// Constants for data set directories and files stored within them.
/// </summary>
public class GipDataSetConstants
{
    public const string LayerNameVersion = "version";

    public const string LayerNameLink = "LINK";

    public const string LayerNameNode = "NODE";

    /// <summary>
    /// These names are checked exactly against the file names in the data set directory.
    /// </summary>
    public const string LinkToWayNamesFileName = "idf_LINK_2_WAY_NAMES.txt";

    public const string WayNamesFileName = "idf_WAY_NAMES.txt";

    /// <summary>
    /// The layer names above are expected inside this file.
    /// </summary>
    public const string GipNetworkRepository = "gip_network_behoerde.gpkg";

    /// <summary>
    /// Defines the absolute maximum number of GIP Links allowed in one GIP network. 
    /// </summary>
    public const long DefaultMaxAllowedLinkCount = 250000;
}
