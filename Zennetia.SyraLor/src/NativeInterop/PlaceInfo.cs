/*
 * Plain data holder for a place result, carrying name, bounds, location, rank, country, tags,
 * index offset and route state; Tags defaults to an empty array and Limit to int.MaxValue.
 */
using System.Collections.Generic;
using NativeInterop;
using Zennetia.SyraLor;

namespace NativeInterop
{
    class PlaceInfo
    {
        public string Name;

        public BoundingBox Bounds;
        public LatLon Location;
        public int Rank;
        public Country Country;
        public int Zone;

        public string[] Tags = new string[0];

        public uint Offset;

        public string Alias;
        public RouteState Route;

        public AutocompleteQuery.PostcodeQuery Category;

        public int Tier;

        public List<MatchScore> Links;

        public int Limit = int.MaxValue;
    }
}
