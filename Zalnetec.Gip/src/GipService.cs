/*
 * Assembles a road network for a filter by loading the matching links from the data set
 * repository, then fetching the nodes at both ends of those links. Each link is then given a city
 * name from the regional code lookup table and a set of street names, resolved through the
 * link-to-way and way-name streams. Both repositories are injected and held for the service's
 * lifetime, and GetGipVersion only forwards to the data set repository.
 */
using zalnetec.Road_Network.Objects.Gip;

namespace Zalnetec.Gip;

/// <summary>
/// Provides a service for retrieving GIP networks.
/// </summary>
public sealed class GipService
{
    private readonly GipDataSetRepository dataSetRepository;

    private readonly LookupTableRepository lookupTableRepository;

    /// <summary>
    /// Constructs the service.
    /// </summary>
    /// <param name="dataSetRepository">An instance of the repository for accessing GIP datasets.</param>
    /// <param name="lookupTableRepository">An instance of the repository for accessing lookup tables.</param>
    public GipService(
        GipDataSetRepository dataSetRepository,
        LookupTableRepository lookupTableRepository)
    {
        this.dataSetRepository = dataSetRepository;
        this.lookupTableRepository = lookupTableRepository;
    }

    /// <summary>
    /// Gets a single GIP network as configured by the provided filter.
    /// </summary>
    public async Task<Models.GipNetwork> GetGipNetwork(GipFilter filter)
    {
        // Materialized once so the links can be enumerated several times and changed in place
        // further down.
        var links = dataSetRepository.GetDataSetLinks(filter).ToList();
        if (!links.Any())
        {
            // An empty result returns an empty network without reading nodes, way names or lookup
            // tables.
            return new Models.GipNetwork
            {
                Links = new(),
                Nodes = new()
            };
        }

        var from = links.Select(link => link.NodeFromId);
        var to = links.Select(link => link.NodeToId);
        // Distinct makes a node shared by several links be requested once, e.g. links A→B and B→C
        // give the ids A, B, C.
        var ids = Enumerable.Concat(from, to).Distinct().ToList();

        var nodes = dataSetRepository.GetDataSetNodesByIds(ids).ToList();

        // The mapping streams below are read in full and filtered here, so a set keeps each
        // membership check cheap.
        var linkObjectIds = new HashSet<string>(links.Select(link => link.ObjectId));
        var wayObjectIds = new HashSet<string>();
        var linkToWayNames = new Dictionary<string, HashSet<string>>();
        // A link may map to several ways, and duplicate pairs collapse in the per-link set;
        // wayObjectIds collects only ways referenced by loaded links so the next pass keeps just
        // their names.
        await foreach (var linkToWayName in dataSetRepository.GetLinkToWayNames())
        {
            if (linkObjectIds.Contains(linkToWayName.LinkObjectId))
            {
                if (linkToWayNames.ContainsKey(linkToWayName.LinkObjectId))
                {
                    linkToWayNames[linkToWayName.LinkObjectId].Add(linkToWayName.WayObjectId);
                }
                else
                {
                    linkToWayNames.Add(linkToWayName.LinkObjectId, new() { linkToWayName.WayObjectId });
                }

                wayObjectIds.Add(linkToWayName.WayObjectId);
            }
        }

        var wayNames = new Dictionary<string, string>();
        await foreach (var wayName in dataSetRepository.GetWayNames())
        {
            if (wayObjectIds.Contains(wayName.WayObjectId))
            {
                // A way id that appears twice keeps the last name read.
                wayNames[wayName.WayObjectId] = wayName.WayName;
            }
        }

        var regionalCodeLookupTable = new Dictionary<string, string>();
        await foreach (var lookupEntry in lookupTableRepository.GetLookupTable(Models.LookupTableName.REGIONAL_CODE))
        {
            // For a key that appears twice, the last entry wins.
            regionalCodeLookupTable[lookupEntry.Key] = lookupEntry.Value;
        }

        foreach (var link in links)
        {
            // If a link's regional code is not in the table, the indexer throws
            // KeyNotFoundException and the whole call fails.
            link.City = regionalCodeLookupTable[link.RegionalCode];
            linkToWayNames.TryGetValue(link.ObjectId, out var linkWayObjectIds);
            // Links with no way mapping keep whatever StreetNames value the repository gave them.
            if (linkWayObjectIds is not null)
            {
                link.StreetNames = new HashSet<string>();
                foreach (var linkWayObjectId in linkWayObjectIds)
                {
                    // Way ids without a name entry are skipped, so StreetNames can end up as an
                    // empty set.
                    if (wayNames.TryGetValue(linkWayObjectId, out var wayName))
                    {
                        link.StreetNames.Add(wayName);
                    }
                }
            }
        }

        return new Models.GipNetwork
        {
            Links = links,
            Nodes = nodes
        };
    }

    public Models.GipDataSetVersion GetGipVersion() => dataSetRepository.GetDataSetVersion();
}
