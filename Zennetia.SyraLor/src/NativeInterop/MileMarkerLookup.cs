/*
 * Pulls a mile marker out of a search query, finds matching highway mile-marker ranges in a
 * database file inside each simple sub-repository, and turns each hit into map points.
 * FindMileMarkers splits the query into highway and region. GetEntries then runs GetMileMarkers on
 * every sub-repository, and GetCoordinateAtMileMarker asks native code for the point at that mile
 * and snaps it onto a nearby link that carries a matching highway name. One set of already-added
 * snapped points is shared across all sub-repositories, so a point is reported once.
 * GetMileMarkerRanges instead gathers every range for a street and region with no mile filter and
 * merges ranges that overlap or touch.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text.RegularExpressions;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Database;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Normalization;
using MileMarkerRange = Zennetia.SyraLor.StreetData.MileMarkerRange;

namespace NativeInterop
{
    class MileMarkerLookup
    {
        /// <summary>
        /// Sentinel meaning "no mile filter": GetMileMarkers then leaves out both the range
        /// condition and its parameter, so every range for the highway comes back.
        /// </summary>
        public const int NoMileMarker = -1;
        private const string MilemarkerDBFilename = "milemarkers.gbdb";

        /// <summary>
        /// One database row, plus the native search point and the snapped point once
        /// GetCoordinateAtMileMarker has matched it; ReadHighwayResult leaves both points unset.
        /// </summary>
        public struct MileMarkerEntry
        {
            /// <summary>
            /// Straight from the database this is a ';'-delimited name list; in results it is
            /// replaced by one name group joined with '/'.
            /// </summary>
            public string Highway;
            public string Region;
            public double StartMile;
            public double EndMile;
            public int FileOffset;
            public LatLon SearchPoint;
            public LatLon MatchedPoint;
            public Country Country;

            /// <summary>
            /// Used so each result starts from the queried row's values and then overwrites its own
            /// highway and points.
            /// </summary>
            public MileMarkerEntry(MileMarkerEntry result)
            {
                Highway = result.Highway;
                Region = result.Region;
                StartMile = result.StartMile;
                EndMile = result.EndMile;
                FileOffset = result.FileOffset;
                SearchPoint = result.SearchPoint;
                MatchedPoint = result.MatchedPoint;
                Country = result.Country;
            }

            public override string ToString()
            {
                return string.Format("[{0}-{1}], {2}, {3}, {4} {5}", StartMile, EndMile, Highway, Region, SearchPoint, MatchedPoint);
            }
        }

        /// <summary>
        /// Accepts "mm" or "milemarker" (optionally after '('), then spaces or colons, then a
        /// number. For example, "mm 12.5 I-95" sets milemarker to 12.5 and returns " I-95" with its
        /// leading space. With no match, the query comes back unchanged and milemarker is left
        /// untouched.
        /// </summary>
        public static string ExtractMileMarker(string query, ref double milemarker)
        {
            Match m = Regex.Match(query, @"^(mm|\(?milemarker)[ :]*(?<distance>\d+\.?\d*)\)?(?<rest>.*)", RegexOptions.IgnoreCase);
            if (m.Success)
            {
                Group group = m.Groups["distance"];
                if (group.Value == string.Empty)
                    return query;
                // Parses with the invariant culture, so the '.' in the pattern always acts as the
                // decimal point.
                milemarker = double.Parse(group.Value, CultureInfo.InvariantCulture);
                return m.Groups["rest"].Value;
            }
            return query;
        }

        /// <summary>
        /// Queries under 3 characters give an empty list. "I-95,FL" splits into highway "I-95" and
        /// region "FL", and anything after a second comma is dropped. With no comma the region is
        /// empty, so its LIKE pattern becomes '%%'.
        /// </summary>
        public static List<MileMarkerEntry> FindMileMarkers(Repository rep, Country country, string highwayQuery, double milemarker)
        {
            if (highwayQuery.Length < 3)
                return new List<MileMarkerEntry>();
            string[] expanded = highwayQuery.Split(',');
            string hw = expanded[0];
            string r = (expanded.Length > 1 ? expanded[1] : string.Empty);
            return GetEntries(rep, country, hw, r, milemarker);
        }

        public static List<MileMarkerEntry> GetEntries(Repository rep, Country country, string highwayQuery, string regionQuery, double milemarker)
        {
            // Shared by every sub-repository, so the same snapped point found through two
            // repositories is added only once.
            Set<LatLon> addedPoints = new Set<LatLon>();
            List<MileMarkerEntry> resultList = new List<MileMarkerEntry>();
            highwayQuery = highwayQuery.Trim();
            regionQuery = regionQuery.Trim();

            foreach (Repository r in rep.GetSubRepositories())
            {
                SimpleRepository sr = r as SimpleRepository;
                if (sr != null)
                {
                    // The leading ';' makes the LIKE pattern "%;I-95%" require the query to start
                    // one of the listed names. It does not anchor the end, so ";I-955;" also
                    // matches.
                    string canonizedHwStr = ";" + highwayQuery; // canonical highway Format is: ";HW1;HW2;HW3;"
                    IList<MileMarkerEntry> pmResults = GetMileMarkers(sr, country, canonizedHwStr, regionQuery, milemarker);

                    foreach (MileMarkerEntry pm in pmResults)
                    {
                        GetCoordinateAtMileMarker(pm, sr, highwayQuery, milemarker, addedPoints, resultList);
                    }
                }
            }

            // Culture-sensitive ordering by highway group, then by region.
            resultList.Sort((c1, c2) => {
                    if (c1.Highway != c2.Highway)
                        return c1.Highway.CompareTo(c2.Highway);

                    return c1.Region.CompareTo(c2.Region);
                });

            return resultList;
        }

        /// <summary>
        /// Returns an empty list when the repository has no mile-marker file; the "!" path
        /// addresses that file inside the repository file. Highway and region are substring LIKE
        /// matches. The mile bounds are inclusive, so mile 12.5 selects a row with startMile 10 and
        /// endMile 20, and also a row that ends exactly at 12.5.
        /// </summary>
        private static List<MileMarkerEntry> GetMileMarkers(SimpleRepository rep, Country country, string highwayQuery, string regionQuery, double milemarker)
        {
            List<MileMarkerEntry> mmList = new List<MileMarkerEntry>();

            if (rep.FileExists(MilemarkerDBFilename))
            {
                DBConnection conn = new DBConnection(rep.FileName + "!" + MilemarkerDBFilename, DBOpenFlags.OPEN_READONLY);

                if (conn != null)
                {
                    string sql = "SELECT s.NameString, r.name, mm.startMile, mm.endMile, mm.fileOffset, mm.Country " +
                        "FROM MileMarker mm, Streets s, Region r " +
                        "WHERE mm.Region_ID = r.ID AND mm.Streets_ID = s.ID ";

                    // The condition and its Bind below must stay under the same test, or the
                    // statement would have an unbound parameter.
                    if (milemarker != NoMileMarker)
                        sql += "AND mm.startMile <= @mileMarkerNumber AND mm.endMile >= @mileMarkerNumber ";
                    sql += "AND s.NameString like @highwayQuery AND r.Name like @regionQuery AND mm.Country = @country";

                    using (PreparedStatement ps = conn.Prepare(sql))
                    {
                        ps.Bind("highwayQuery", string.Format("%{0}%", highwayQuery));
                        ps.Bind("regionQuery", string.Format("%{0}%", regionQuery));
                        ps.Bind("country", (int)country);
                        if (milemarker != NoMileMarker)
                            ps.Bind("mileMarkerNumber", milemarker);
                        while (ps.Read())
                            mmList.Add(ReadHighwayResult(ps));
                    }

                    conn.Close();
                }
            }

            return mmList;
        }

        /// <summary>
        /// Column indexes follow the SELECT order in GetMileMarkers. Region loses its ';'
        /// delimiters, and fileOffset is read as a double and truncated to int.
        /// </summary>
        private static MileMarkerEntry ReadHighwayResult(PreparedStatement ps)
        {
            return new MileMarkerEntry
            {
                Highway = ps.ReadText(0),
                Region = ps.ReadText(1).Trim(';'),
                StartMile = ps.ReadDouble(2),
                EndMile = ps.ReadDouble(3),
                FileOffset = (int)ps.ReadDouble(4),
                Country = (Country)ps.ReadInt(5)
            };
        }

        /// <summary>
        /// Native code fills c with the position at the requested mile along the geometry found by
        /// the repository id and file offset. When c is invalid, nothing is added. Each name group
        /// containing the query is snapped name by name. Because PerformPhysicalMatch falls back to
        /// its input point, searchFor is valid whenever c is. A later name is tried only when an
        /// earlier one lands on an already-added point.
        /// </summary>
        private static void GetCoordinateAtMileMarker(MileMarkerEntry mm, SimpleRepository primaryRep, string highwayQuery, double milemarker, Set<LatLon> addedPoints, List<MileMarkerEntry> resultList)
        {
            NormalizationProfile profile = primaryRep.GetNormalizationProfile(mm.Country);
            // These whole-word tokens are the suffixes GetNormalizedHighway uses to split the
            // highway names into groups.
            List<string> tokenValues = profile.GetTokensOfType(NormalizationProfile.SubstituteTypes.Option8, NormalizationProfile.WordPosition.WholeWord, 1);
            List<string[]> normalizedHighway = GetNormalizedHighway(tokenValues, mm.Highway);
            LatLon c = LatLon.Empty;
            NativeMethods.GetPointFromMileMarker((int)primaryRep.Id, mm.FileOffset, mm.StartMile, mm.EndMile, milemarker, ref c);

            if (c.IsValid)
            {
                foreach (string[] r in normalizedHighway)
                {
                    // Case-insensitive substring test, so the query "95" matches a group holding
                    // "I-95".
                    if (ArrayUtils.Any(r, x => x.IndexOf(highwayQuery, StringComparison.OrdinalIgnoreCase) >= 0))
                    {
                        foreach (string str in r)
                        {
                            LatLon searchFor = SnapToStreetName(c, str);
                            if (searchFor.IsValid && !addedPoints.Contains(searchFor))
                            {
                                MileMarkerEntry rr = new MileMarkerEntry(mm);
                                rr.Highway = string.Join("/", r);
                                rr.MatchedPoint = searchFor;
                                rr.SearchPoint = c;
                                addedPoints.Add(searchFor);
                                resultList.Add(rr);
                                // At most one result per name group.
                                break;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Splits ";US 1 Expy;US 1 Hwy;Main St;" into names. Each token pulls out the names ending
        /// in " " + token, removing them from the pool, so a name joins only the first token's
        /// group. With tokens Expy and Hwy, the groups ["US 1 Expy"] and ["US 1 Hwy"] are each
        /// combined with the leftover "Main St". If no name ends in any token, the result is empty
        /// and no point is produced.
        /// </summary>
        private static List<string[]> GetNormalizedHighway(List<string> tokens, string highway)
        {
            string[] normalizedWays = highway.Trim(';').Split(';');
            List<string[]> normalizedHighway = new List<string[]>();
            foreach (string token in tokens)
            {
                string[] nh = FindMatches(" " + token, ref normalizedWays);

                if (nh.Length > 0)
                    normalizedHighway.Add(nh);
            }

            List<string[]> results = new List<string[]>();
            foreach (string[] values in normalizedHighway)
            {
                results.Add(ArrayUtils.Concat(values, normalizedWays));
            }

            return results;
        }

        /// <summary>
        /// Returns the matching names and, through ref, replaces values with those that did not
        /// match.
        /// </summary>
        private static string[] FindMatches(string identifier, ref string[] values)
        {
            string[] matches = ArrayUtils.FindAll(values, x => x.EndsWith(identifier, StringComparison.OrdinalIgnoreCase));
            values = ArrayUtils.FindAll(values, x => !x.EndsWith(identifier, StringComparison.OrdinalIgnoreCase));
            return matches;
        }

        /// <summary>
        /// Wrapping both strings in ';' makes the LIKE patterns "%;name;%" match only a whole
        /// listed name; first is used as the region. Passing -1 (NoMileMarker) drops the mile
        /// filter.
        /// </summary>
        public static MileMarkerRange[] GetMileMarkerRanges(Repository rep, Country country, string primaryStreet, string first)
        {
            primaryStreet = ";" + primaryStreet.Trim(';') + ";";
            first = ";" + first.Trim(';') + ";";

            List<MileMarkerEntry> pmResults = new List<MileMarkerEntry>();
            foreach (Repository r in rep.GetSubRepositories())
            {
                SimpleRepository sr = r as SimpleRepository;
                if (sr != null)
                    pmResults.AddRange(GetMileMarkers(sr, country, primaryStreet, first, -1));
            }

            return MergeMileMarkerRanges(pmResults);
        }

        /// <summary>
        /// Sorts by start mile, then sweeps once: a range that overlaps or touches the current one
        /// widens it, and any other range closes it. For example, [0-5] and [3-8] become [0-8];
        /// [20-25] stays separate if it neither overlaps nor counts as adjacent.
        /// </summary>
        private static MileMarkerRange[] MergeMileMarkerRanges(List<MileMarkerEntry> pmResults)
        {
            if (pmResults.Count == 0)
                return new MileMarkerRange[] { };

            pmResults.Sort(delegate(MileMarkerEntry left, MileMarkerEntry right)
                {
                    if (left.StartMile != right.StartMile)
                    {
                        if (left.StartMile < right.StartMile)
                            return -1;
                        else
                            return 1;
                    }

                    return 0;
                });

            List<MileMarkerRange> mmRanges = pmResults.ConvertAll(delegate(MileMarkerEntry res)
                {
                    return new MileMarkerRange(res.StartMile, res.EndMile);
                });

            List<MileMarkerRange> mileMarkers = new List<MileMarkerRange>();
            // Indexing the first range is fine because an empty input returned earlier.
            MileMarkerRange currentRange = mmRanges[0];
            
            for (int i = 1; i < mmRanges.Count; i++)
            {
                if (currentRange.Overlaps(mmRanges[i]) || currentRange.AdjacentTo(mmRanges[i]))
                {
                    currentRange = new MileMarkerRange(Math.Min(currentRange.StartMile, mmRanges[i].StartMile), Math.Max(currentRange.EndMile, mmRanges[i].EndMile));
                }
                else
                {
                    mileMarkers.Add(currentRange);
                    currentRange = mmRanges[i];
                }
            }
            
            mileMarkers.Add(currentRange);
            return mileMarkers.ToArray();
        }

        /// <summary>
        /// Candidate links are chosen in falling priority: those carrying the primary name, then
        /// any of the primary names, then any street name. Only the first non-empty tier is used.
        /// </summary>
        public static LatLon SnapToStreet(LatLon coord, StreetData street)
        {
            return PerformPhysicalMatch(coord, (raw =>
                {
                    List<StreetLink> rawLinks = new List<StreetLink>(ArrayUtils.FindAll(raw, x => ArrayUtils.Contains(x.Names, street.PrimaryName)));
                    if (rawLinks.Count == 0)
                        rawLinks.AddRange(ArrayUtils.FindAll(raw, x => ArrayUtils.Intersects(x.Names, street.PrimaryNames)));
                    if (rawLinks.Count == 0)
                        rawLinks.AddRange(ArrayUtils.FindAll(raw, x => ArrayUtils.Intersects(x.Names, street.StreetNames)));
                    
                    return rawLinks;
                }));
        }

        /// <summary>
        /// Keeps only links whose name list contains exactly this name.
        /// </summary>
        private static LatLon SnapToStreetName(LatLon coord, string streetName)
        {
            return PerformPhysicalMatch(coord, (raw =>
                {
                    List<StreetLink> links = new List<StreetLink>();
                    foreach (StreetLink link in raw)
                    {
                        if (ArrayUtils.Contains(link.Names, streetName))
                            links.Add(link);
                    }

                    return links;
                }));
        }

        private delegate List<StreetLink> LinkSelector(StreetLink[] rawLinks);
        /// <summary>
        /// Starts with a box 200 m around coord and makes up to 4 rounds. Each round filters the
        /// links in the box with matcher and ranks them by distance from coord to the straight line
        /// between each link's first and last points, so a curved link is ranked by its chord. The
        /// nearest one is then projected onto. A round with no candidates, or an invalid
        /// projection, enlarges the box and retries. After the last round coord is returned
        /// unchanged.
        /// </summary>
        private static LatLon PerformPhysicalMatch(LatLon coord, LinkSelector matcher)
        {
            BoundingBox bb = new BoundingBox(coord);
            bb.Inflate(MathUtil.ToDegrees(MathUtil.UnitsToRadians(200, DistanceUnit.METERS)));

            for (int i = 0; i < 4; i++)
            {
                StreetLink[] rawLinks = DataQuery.QueryLinks(bb);
                // Distances are computed once per link so the sort comparator only looks them up.
                Dictionary<StreetLink, double> distances = new Dictionary<StreetLink, double>();
                List<StreetLink> links2 = matcher(rawLinks);

                // compute the shortest distance for each link
                foreach (StreetLink link in links2)
                {
                    double delta;
                    distances[link] = MathUtil.QuickDistanceFromPointToLine(coord, link.FirstPoint, link.LastPoint, DistanceUnit.METERS, out delta);
                }

                links2.Sort((link1, link2) =>
                    {
                        double left = distances[link1];
                        double right = distances[link2];

                        if (left != right)
                        {
                            if (left < right)
                                return -1;
                            else
                                return 1;
                        }

                        return 0;
                    });


                if (links2.Count > 0)
                {
                    LatLon newCoord = GetClosestCoord(coord, links2[0]);

                    if (newCoord.IsValid)
                        return newCoord;
                }

                bb.InflateBy(2);
            }

            return coord;
        }

        /// <summary>
        /// Picks the consecutive point pair nearest to coord, keeping the earlier pair on ties, and
        /// returns the closest point on it. Expects at least two points, since it reads
        /// Points[index + 1].
        /// </summary>
        private static LatLon GetClosestCoord(LatLon coord, StreetLink nearestLink)
        {
            int index = 0;
            double shortest = double.PositiveInfinity;
            for (int i = 0; i < (nearestLink.Points.Length - 1); i++)
            {
                double delta;
                double dis = MathUtil.QuickDistanceFromPointToLine(coord, nearestLink.Points[i], nearestLink.Points[i + 1], DistanceUnit.METERS, out delta);
                if (dis < shortest)
                {
                    index = i;
                    shortest = dis;
                }
            }
            return MathUtil.QuickClosestPointOnLine(coord, nearestLink.Points[index], nearestLink.Points[index + 1]);
        }
    }
}
