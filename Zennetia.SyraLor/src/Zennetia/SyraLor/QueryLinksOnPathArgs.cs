/*
 * Carries the arguments of a query for links along a path: an origin, an array of ulong link
 * values and a search type, each marked for JSON serialization. The two-argument constructor fixes
 * the type at SearchPathOnly. The empty constructor leaves Links null and Type at SearchPathOnly,
 * since that member is 0.
 */
using System;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    [JSONSerializable]
    internal class QueryLinksOnPathArgs
    {
        [Unobfuscated]
        public enum SearchType
        {
            SearchPathOnly = 0,
            SearchNearbyLinks = 1,
        }

        public const int MaxSearchDepth = 3;

        public QueryLinksOnPathArgs()
        {
        }

        public QueryLinksOnPathArgs(LatLon origin, ulong[] links)
        {
            Links = links;
            Origin = origin;
            Type = SearchType.SearchPathOnly;
        }

        public QueryLinksOnPathArgs(LatLon origin, ulong[] links, SearchType type)
        {
            Links = links;
            Origin = origin;
            Type = type;
        }

        [Serialize]
        public ulong[] Links { get; set; }

        [Serialize]
        public LatLon Origin { get; set; }

        [Serialize]
        public SearchType Type { get; set; }
    }
}
