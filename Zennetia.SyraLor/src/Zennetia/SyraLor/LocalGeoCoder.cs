/*
 * Turns addresses into geocoded candidates and coordinates back into addresses. Each forward path
 * (one-line, structured, or fully split street fields) builds a search delegate and an optional
 * external-geocoder delegate, then hands both to FillSearch. FillSearch runs the internal search,
 * falls back to the external one when nothing is found, and stamps every result with the raw
 * input. Internal searches build AddressSearchCallback requests that parse the input, normalise
 * postcodes and state names in the native structs, and run them through the desktop geocoder,
 * whose results are de-duplicated, ranked by confidence and capped. Reverse geocoding can also
 * attach a lazily computed cross street, found either by walking nearby links in managed code or
 * by a native call.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Util;
using System.Globalization;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.GeoStream;
using System.Text.RegularExpressions;
using NativeInterop;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Exposes a variety of geocode related capabilities.
    /// </summary>
    public class LocalGeoCoder
    {
        /// <summary>
        /// Looks up an external geocoder per country; used only by the GeocodeExternally overloads
        /// as the fallback when the internal search yields nothing.
        /// </summary>
        private IGeocoderRegistry m_geocoderRegistry;

        /// <summary>
        /// Desktop geocoder that prepares, splits and runs native searches; every internal forward
        /// path ends in one of its GeoCode overloads.
        /// </summary>
        private IGeoCoderIntDesktop m_geocoder;

        /// <summary>
        /// Shape of the external fallback search: it only yields addresses, with no failure text,
        /// because FillSearch logs failures only for the internal search.
        /// </summary>
        private delegate void AddressResultDelegate(out GeocodeAddress[] addresses);

        /// <summary>
        /// Shape of an internal search: it yields the matched addresses plus a failure message,
        /// which is empty unless the search found nothing.
        /// </summary>
        private delegate void AddressWithMessageDelegate(out GeocodeAddress[] addresses, out string failedMessage);

        /// <summary>
        /// Upper bound on the trimmed address length; longer input makes the internal search throw
        /// AddressIsTooLongException, which FillSearch records as its error.
        /// </summary>
        const int MAX_SEARCH_LENGTH = 0xffff;
        /// <summary>
        /// ParseAddress does not call the parser when the input splits into more words than this,
        /// and returns empty results instead.
        /// </summary>
        const int MAX_HAND_SEARCH_WORDS = 16;

        #region Private Constructor

        /// <summary>
        /// Parameterless constructor used only to build the singleton, wiring in the process-wide
        /// registry and desktop geocoder.
        /// </summary>
        LocalGeoCoder() : this(GeocoderRegistry.Instance, GeoCoderIntDesktop.Instance) { }

        /// <summary>
        /// Separators that HandleIntersection looks for to split "cross street &lt;separator&gt;
        /// address" input; the surrounding spaces keep them from matching inside words.
        /// </summary>
        readonly string[] AndSeparator = new[] { " & ", " et ", " and " };

        /// <summary>
        /// Stores the two collaborators; nothing else is set up here, so an instance is ready to
        /// use immediately.
        /// </summary>
        LocalGeoCoder(IGeocoderRegistry registry, IGeoCoderIntDesktop geocoder)
        {
            m_geocoderRegistry = registry;
            m_geocoder = geocoder;
        }
        #endregion Private Constructor

        #region Singleton Instance

        /// <summary>
        /// Built during static initialisation of the type, so every static GeoCode entry point
        /// shares this one instance and its collaborators.
        /// </summary>
        static readonly LocalGeoCoder s_instance = new LocalGeoCoder();

        /// <summary>
        /// Shared instance used by the static GeoCode wrappers and by the number/prefix GeoCode
        /// overload.
        /// </summary>
        internal static LocalGeoCoder Instance
        {
            get
            {
                return s_instance;
            }
        }
        #endregion Singleton Instance

        /// <summary>
        /// Builds a separate instance with supplied collaborators, so a caller can swap the
        /// registry or geocoder without touching the shared instance.
        /// </summary>
        internal static LocalGeoCoder Create(IGeocoderRegistry registry, IGeoCoderIntDesktop geocoder)
        {
            return new LocalGeoCoder(registry, geocoder);
        }

        #region Public Methods

        /// <summary>
        /// Reverse geocodes a latitude / longitude to find the nearest address.
        /// </summary>
        /// <param name="location">The latitude and longitude to reverse geocode</param>
        /// <returns>The address that the latitude and longitude lies on.</returns>
        [Obsolete("Please use Zennetia.SyraLor.GeoCoder")]
        public static Address ReverseGeoCode(LatLon location)
        {
            // The licence check runs before any native call, so an unlicensed caller fails before
            // any lookup is made.
            SyraLorLicense.RequireGeocoding();
            return GBMarshalHelper.ReverseGeocode(location);
        }

        /// <summary>
        /// Uses only the location from the arguments; heading and cross-street distance are read
        /// only by ReverseGeoCodeFull.
        /// </summary>
        internal static Address ReverseGeoCode2(ReverseGeoCodeArgs args)
        {
            SyraLorLicense.RequireGeocoding();
            return GBMarshalHelper.ReverseGeocode(args.Location);
        }

        /// <summary>
        /// Returns all the data matching the argument given.
        /// </summary>
        internal static GeoCodeFull ReverseGeoCodeFull(ReverseGeoCodeArgs args)
        {
            SyraLorLicense.RequireGeocoding();

            // Full flag asks the helper for the extended record (feature, offsets, origin and
            // destination) that the rest of this method reads.
            var full = GBMarshalHelper.ReverseGeoCodeFull(args, GBMarshalHelper.ReverseGeocodeFlags.Full);

            // No record means nothing was found near the point, and callers such as
            // ReverseGeoCodeStreetLink check for null.
            if (full == null)
                return null;

            var result = new GeoCodeFull();
            result.Address = full.Address;
            // The raw address records the queried point, so the result can be traced back to the
            // input coordinates.
            result.Address.RawAddress = new OneLineAddressData() { Location = args.Location };

            // The link, time zone and cross-street fields are filled only when IsComplete is
            // false; otherwise the result carries just the address.
            if (!full.IsComplete)
            {
                result.Intersection = full.Origin;
                result.Location = full.Destination;
                // The time zone is resolved from the feature's file number together with the
                // record's priority value.
                result.TimeZone = TimeZone.GetTimeZone((int)full.Feature.file, full.Priority);
                LocalStreetLink streetLink = LocalStreetLink.GetStreetLink(full.Feature, full.FileOffset);
                result.StreetLink = streetLink;
                result.heading = args.Heading;
                // The cross street is not computed here; it is wrapped in a lazy value and worked
                // out only when read, using the same heading and distance limit.
                result.LazyCrossStreet = CalcCrossStreet(streetLink, result.Intersection, args.Heading, args.CrossStreetDist);
            }

            return result;
        }

        /// <summary>
        /// Runs a full reverse geocode and wraps its street link, returning null when no record or
        /// no link was found.
        /// </summary>
        internal static LogicalStreetLink ReverseGeoCodeStreetLink(ReverseGeoCodeArgs args)
        {
            LogicalStreetLink link = null;
            var full = ReverseGeoCodeFull(args);

            // Both checks are needed: a null record and a record with no street link each leave
            // the link null.
            if (full != null && full.StreetLink != null)
            {
                link = LogicalStreetLink.Get(full.StreetLink);
            }

            return link;
        }

        /// <summary>
        /// Returns a deferred cross-street lookup; the callers' arguments are captured now and used
        /// only when the lazy value is first read.
        /// </summary>
        static LazyValue<StreetLocationPair> CalcCrossStreet(LocalStreetLink origStreetLink, LatLon intersection, double heading, double maxDist)
        {
            LatLon crossLocation = LatLon.Empty;
            // The repository active on the calling thread is captured here because the lazy value
            // may be read later, when a different repository, or none, is current.
            Repository repo = Repository.CurrentThreadRepository;
            return new LazyValue<StreetLocationPair>(() =>
            {
                // Restores the captured repository for the duration of the lookup so DataQuery and
                // QueryStreet read the same dataset as the reverse geocode did.
                using (new WithRepository(repo))
                {
                    // Headings below 1000 take the managed link-walking search; any other value
                    // goes to the native search, which is the only path that uses maxDist.
                    if (heading < 1000)
                    {
                        Street s = GetCrossStreet(origStreetLink, intersection, heading, out crossLocation);
                        if (s != null)
                            return new StreetLocationPair(s, crossLocation);
                        else
                            return null;
                    }

                    FeatureInfo info = FeatureInfo.Unknown;
                    // The native call writes the cross street's feature and its location into the
                    // two ref arguments.
                    NativeMethods2.SyraLorGetCrossStreet(origStreetLink.linkid, intersection, ref info,
                        maxDist, heading, ref crossLocation);

                    // A result is used only when the feature's file and offset are both below
                    // uint.MaxValue; otherwise no cross street is reported.
                    if (info.file < uint.MaxValue && info.offset < uint.MaxValue)
                    {
                        var st = GBMarshalHelper.QueryStreet(info);
                        return new StreetLocationPair(st, crossLocation);
                    }
                    else
                        return null;
                }
            });
        }

        /// <summary>
        /// Finds the nearest cross street to a point on a link, searching the link itself and then
        /// every same-named link found at its ends, and keeping the closest result.
        /// </summary>
        static Street GetCrossStreet(LocalStreetLink origStreet, LatLon point, double heading, out LatLon crossStreetIntersection)
        {
            // Get a list of all the links that intersect that start or end point
            var alsoa = new List<LocalStreetLink>();

            LocalStreetLink bestLink = null;
            double dist;
            double bestDist = 0;
            LatLon bestIntersection = LatLon.Empty;
            LatLon dummy = LatLon.Empty;
            // Extract the best cross street for this street link.
            LocalStreetLink bestLink2 = _GetCrossStreetMatch(origStreet, alsoa, point, heading, out dist, out dummy);

            if (bestLink2 != null)
            {
                bestLink = bestLink2;
                bestDist = dist;
                bestIntersection = dummy;
            }

            // Now iterate over each of those links and extract the cross streets for them
            foreach (var a in alsoa)
            {
                // Alternatives get a null list, so their own neighbours are not gathered; the
                // search reaches only one link beyond the original.
                bestLink2 = _GetCrossStreetMatch(a, null, point, heading, out dist, out dummy);

                // If this new link gives us a better match then set it to the current best link.
                if (bestLink2 != null && (bestLink == null || dist < bestDist))
                {
                    bestLink = bestLink2;
                    bestDist = dist;
                    bestIntersection = dummy;
                }
            }

            // The strict less-than keeps the earlier candidate on equal distances, so the original
            // link wins ties against its alternatives.
            crossStreetIntersection = bestIntersection;
            return bestLink == null ? null : bestLink.Street;
        }

        /// <summary>
        /// For one link, picks a cross street at its first or last point depending on travel
        /// direction, and reports the distance along the link from the point to that end.
        /// </summary>
        static LocalStreetLink _GetCrossStreetMatch(LocalStreetLink bestLink,
                                                    List<LocalStreetLink> alsoalinks, LatLon point, double heading, out double outbestdist, out LatLon intersection)
        {
            int index;

            // find the exact place of the intersection point.
            MathUtil.Distance(bestLink.Points, out index, point);

            // Heading of the segment nearest the point; reading index + 1 requires the link to
            // have at least two points.
            double bestheading = MathUtil.GetHeading(bestLink.Points[index], bestLink.Points[index + 1]);

            // Compares the travel heading with the segment heading; for example, heading 90
            // against segment heading 80 gives a difference of 10.
            double diff = Math.Abs(MathUtil.HeadingDiff(heading, bestheading));
            bool inheading = true;
            bool outheading = true;

            // Under 30 degrees the travel runs with the link, so only the last point (ahead) is
            // searched; over 150 it runs against it, so only the first point; in between both ends
            // are searched.
            if (diff < 30)
                inheading = false;
            else if (diff > 150)
                outheading = false;

            // Find the first or last point of the street link and set the in/out heading.
            if (index == 0 || index == bestLink.Points.Length - 2)
            {
                double pt;
                // The output value is compared with 0 and 1 below to tell when the point lies
                // beyond the start of the first segment or past the end of the last.
                MathUtil.QuickDistanceFromPointToLine(point,
                                                      bestLink.Points[index], bestLink.Points[index + 1],
                                                      DistanceUnit.DEGREES,
                                                      out pt);

                // Beyond either end of the link the direction test says little, so both ends are
                // searched again.
                if (index == 0 && pt < 0.0)
                {
                    inheading = true;
                    outheading = true;
                }
                else if (index == bestLink.Points.Length - 2 && pt > 1.0)
                {
                    inheading = true;
                    outheading = true;
                }
            }

            LocalStreetLink inSt = null;
            LocalStreetLink outSt = null;
            LatLon inStpt = LatLon.Empty;
            LatLon outStpt = LatLon.Empty;
            double indist = 0;
            double outdist = 0;

            // The first point is searched for a cross street, and the distance is measured along
            // the vertices from the first point up to the segment start, then to the point itself.
            if (inheading)
            {
                // Find the street along the line most closely match the direction
                inSt = _FindCrossStreet(bestLink.Names,
                                        bestLink.FirstPoint, alsoalinks);

                inStpt = bestLink.FirstPoint;
                // Measure the distance between the points.
                DistanceMeter total = new DistanceMeter();

                // The loop includes vertex index, so the measured path follows the link geometry
                // rather than a straight line to the point.
                for (int i = 0; i <= index; i++)
                {
                    total.Add(bestLink.Points[i]);
                }

                total.Add(point);
                indist = total.Distance(DistanceUnit.METERS);
            }

            // Mirror of the first-point case: the distance runs from the point through every
            // remaining vertex to the last point.
            if (outheading)
            {
                // calc for the outstreet as was done for the instreet.
                outSt = _FindCrossStreet(bestLink.Names,
                                         bestLink.LastPoint, alsoalinks);

                outStpt = bestLink.LastPoint;
                DistanceMeter total = new DistanceMeter();
                total.Add(point);

                for (int i = index + 1; i < bestLink.Points.Length; i++)
                {
                    total.Add(bestLink.Points[i]);
                }

                outdist = total.Distance(DistanceUnit.METERS);
            }

            // When both ends have a cross street the nearer one is chosen; equal distances fall to
            // the last point.
            if (inSt != null && outSt != null)
            {
                if (indist < outdist)
                {
                    outbestdist = indist;
                    intersection = inStpt;
                    return inSt;
                }
                else
                {
                    outbestdist = outdist;
                    intersection = outStpt;
                    return outSt;
                }

            }
            else if (inSt != null)
            {
                outbestdist = indist;
                intersection = inStpt;
                return inSt;

            }
            else if (outSt != null)
            {
                outbestdist = outdist;
                intersection = outStpt;
                return outSt;
            }

            // Zero distance and an empty intersection go with the null result, and callers ignore
            // them when the link is null.
            outbestdist = 0;
            intersection = LatLon.Empty;

            // With no match, the gathered alternative links are kept. GetCrossStreet then tries
            // each of them.
            return null;
        }

        /// <summary>
        /// Filters the streetLinks based on the names to find the best match.
        /// </summary>
        /// <param name="names">The names of the links to match</param>
        /// <param name="nodepoint">The point that has to match on the link</param>
        /// <param name="alsoalinks">The materialised set of links that may be
        /// related to the streetlinks and names</param>
        /// <returns>The single best match streetLink.</returns>
        static LocalStreetLink _FindCrossStreet(string[] names, LatLon nodepoint, List<LocalStreetLink> alsoalinks)
        {
            // The box around the node is grown by 40 metres, converted to degrees, so the spatial
            // query returns only links near this end of the street.
            BoundingBox bb = new BoundingBox();
            bb.Add(nodepoint);
            bb.Inflate(MathUtil.ConvertUnits(40, DistanceUnit.METERS, DistanceUnit.DEGREES));

            StreetLink[] foundlinks;
            foundlinks = DataQuery.QueryLinks(bb);

            LocalStreetLink selectedlink = null;

            foreach (StreetLink l in foundlinks)
            {
                // The box is square, so this second check drops links whose ends are both more
                // than 40 metres from the node.
                if (l.FirstPoint.DistanceTo(nodepoint, DistanceUnit.METERS) > 40
                    && l.LastPoint.DistanceTo(nodepoint, DistanceUnit.METERS) > 40)
                    continue;

                bool matches = false;

                // A name matches when either name starts with the other, so a short form and its
                // longer form still match.
                foreach (string name in names)
                {
                    foreach (string lname in l.Names)
                    {
                        // string.IndexOf with an empty search string returns 0, so a link name
                        // that is an empty string matches any name.
                        if (name.IndexOf(lname) == 0 || lname.IndexOf(name) == 0)
                        {
                            matches = true;
                            break;
                        }
                    }
                }

                if (matches)
                {
                    // found the intersection with matching name, it may be
                    // the best match, but keep track of it like the alternative links
                    if (alsoalinks != null)
                    {
                        // Same-named links are continuations of the street rather than cross
                        // streets, so they are only gathered for GetCrossStreet to try, and only
                        // when a list was passed.
                        alsoalinks.Add((LocalStreetLink)l);
                    }
                }
                else
                {
                    // Unnamed links are never returned as cross streets.
                    if (l.Names.Length > 0)
                    {
                        // A differently named link must start or end exactly at the node; if
                        // several do, the last one in query order is returned.
                        if (l.FirstPoint == nodepoint || l.LastPoint == nodepoint)
                        {
                            // the intersection street with no matching name, 
                            // it is the most desirable result if no match name is found
                            selectedlink = (LocalStreetLink)l;
                        }
                    }
                }
            }

            // Null means no differently named link meets the node within the radius.
            return selectedlink;
        }

        /// <summary>
        /// Removes duplicates by collation key, orders by confidence, and applies the cap; a
        /// maxresults of zero or less means no cap.
        /// </summary>
        GeocodeAddress[] m_removeDuplicatesAndApplyMaxResults(GeocodeAddress[] addresses, int maxresults)
        {
            addresses = ArrayUtils.RemoveDuplicates<GeocodeAddress, string>(addresses, delegate(GeocodeAddress gca)
            {
                return gca.CollationKey;
            });

            // ResultIndex records each address's position after de-duplication and is used as the
            // tie-breaker below.
            for (int i = 0; i < addresses.Length; i++)
            {
                addresses[i].ResultIndex = i;
            }

            // Array.Sort is not stable, so ties on confidence are broken by ResultIndex to keep
            // the geocoder's original order; higher confidence comes first.
            Array.Sort<GeocodeAddress>(addresses, delegate(GeocodeAddress g1, GeocodeAddress g2)
            {
                int result = g2.Confidence.CompareTo(g1.Confidence);

                if (result != 0)
                {
                    return result;
                }

                return g1.ResultIndex.CompareTo(g2.ResultIndex);
            });

            // Example: 12 unique addresses with maxresults 5 return the five most confident; with
            // maxresults 0 all 12 are returned.
            if (maxresults > 0 && addresses.Length > maxresults)
            {
                GeocodeAddress[] ga = new GeocodeAddress[maxresults];

                Array.Copy(addresses, ga, maxresults);

                return ga;
            }
            else
            {
                return addresses;
            }
        }

        /// <summary>
        /// One-line geocode with no cancellation token; GeoCode6 supplies a fresh one.
        /// </summary>
        internal GeocodeAddress[] GeoCode7(OneLineGeoCodeArgs args)
        {
            return GeoCode6(args, null);
        }

        /// <summary>
        /// Entry point for one-line geocoding: builds the internal and external searches and lets
        /// FillSearch decide which ones run.
        /// </summary>
        internal GeocodeAddress[] GeoCode6(OneLineGeoCodeArgs args, GeocodingCancellation.CancelToken options)
        {
            // A fresh token is never cancelled, so the IsCancelled checks further down pass.
            if (options == null)
            {
                options = new GeocodingCancellation().CreateToken();
            }

            // The internal search runs through the desktop geocoder's SearchDatabase callback;
            // CreateSearch defers all work until FillSearch invokes it.
            AddressWithMessageDelegate search = CreateSearch(new NativeGeocodeCallback(GeoCoderIntDesktop.SearchDatabase), args, options);
            AddressResultDelegate externalSearch = delegate(out GeocodeAddress[] addresses)
            {
                addresses = GeocodeExternally(args, options);
            };
            // The raw address is taken from the arguments as given; the search delegate replaces
            // OneLineAddress with a trimmed copy only later.
            IAddressData rawAddress = new OneLineAddressData(args.OneLineAddress, args.Country);

            return this.FillSearch(rawAddress, search, externalSearch, args, options);
        }

        /// <summary>
        /// Runs a one-line search: a mile-marker lookup when the text carries one, otherwise a
        /// parsed or database-only request against the selected databases.
        /// </summary>
        private GeocodeAddress[] m_getAddressesByOneLineAddress(string address, Country country, int maxResults, int[] geocoderIndexes,
            IGeoCoder geocoder, NativeGeocodeCallback searchDelegate, GeocodingCancellation.CancelToken options)
        {
            double mileMarker = -1;
            // ExtractMileMarker returns the address without the marker and sets mileMarker, which
            // stays -1 when no marker was found.
            address = MileMarkerLookup.ExtractMileMarker(address, ref mileMarker);
            GeocodeAddress[] addresses = new GeocodeAddress[0];

            // Mile-marker input skips the database search, so neither the cancellation check nor
            // maxResults applies to it.
            if (mileMarker != -1)
            {
                List<MileMarkerLookup.MileMarkerEntry> entries = MileMarkerLookup.FindMileMarkers(Repository.CurrentThreadRepository, country, address, mileMarker);
                return ToMileMarkerAddresses(entries, mileMarker);
            }

            if (!options.IsCancelled)
            {
                AddressSearchCallback request = null;

                // Without a parser for the country the request relies on database preparation
                // alone, which CreateDatabaseRequest allows only for the USA.
                if (geocoder == null)
                {
                    request = CreateDatabaseRequest(address, geocoderIndexes, country);
                }
                else
                {
                    // The trailing country name is stripped before parsing.
                    address = StripCountrySuffix(address, country);
                    request = CreateParserRequest(address, geocoder, geocoderIndexes, country);
                }

                addresses = GeoCodeFromDatabase(address, maxResults, request, searchDelegate, options);
            }

            return addresses;
        }

        /// <summary>
        /// Removes a trailing ", &lt;country name&gt;" so the parser sees only the address; input
        /// without that suffix is returned unchanged.
        /// </summary>
        internal static string StripCountrySuffix(string address, Country country)
        {
            // The greedy group stops at the last comma followed by the country's raw name and
            // optional spaces before the end; matching is case-sensitive.
            Regex regex = new Regex("(.*),\\s*" + CountryToString.GetRawName(country) + "\\s*$");
            Match match = regex.Match(address);

            if (match.Success)
            {
                return match.Groups[1].Value.Trim();
            }

            return address;
        }

        /// <summary>
        /// Wraps each mile-marker entry in an address that carries the requested marker value,
        /// keeping the entries' order.
        /// </summary>
        private GeocodeAddress[] ToMileMarkerAddresses(List<MileMarkerLookup.MileMarkerEntry> entries, double mileMarker)
        {
            MileMarkerAddress[] addresses = new MileMarkerAddress[entries.Count];

            for (int i = 0; i < entries.Count; i++)
            {
                addresses[i] = new MileMarkerAddress(entries[i], mileMarker);
            }

            return addresses;
        }

        /// <summary>
        /// The address parameter is not read here; the request delegate carries the input the
        /// search uses.
        /// </summary>
        internal GeocodeAddress[] GeoCodeFromDatabase(string address, int maxResults, AddressSearchCallback request,
            NativeGeocodeCallback searchDelegate, GeocodingCancellation.CancelToken options)
        {
            // Raw results from the native search go through the same de-duplication, confidence
            // ordering and cap as every internal search.
            GeocodeAddress[] addresses = m_removeDuplicatesAndApplyMaxResults(m_geocoder.GeoCode(request, searchDelegate, options), maxResults);
            return addresses;
        }

        /// <summary>
        /// Builds the text for the exception that wraps failures in structured search, leaving out
        /// the city, region and postal lines when they are null.
        /// </summary>
        private string CreateExceptionMessage(string address, string city, string region, string postal, Country country, int maxResults)
        {
            string newLine = Environment.NewLine;

            // Concat of objects lets maxResults be written without an explicit conversion; the
            // country is written by its enum name.
            return string.Concat(new object[]
            {
                "Exception occured while trying to obtain geocode for address with the following details:", newLine,
                "Address: ", address, newLine,
                city != null ? "City: " + city + newLine : string.Empty,
                region != null ? "Region: " + region + newLine : string.Empty,
                postal != null ? "Postal Code: " + postal + newLine : string.Empty,
                "Country: ", Enum.GetName(typeof(Country), country), newLine,
                "Max results requested: ", maxResults, newLine,
                "Exception details follow: "
            });
        }

        /// <summary>
        /// External fallback for one-line input; returns an empty array when no geocoder is
        /// registered for the country or it finds nothing.
        /// </summary>
        private GeocodeAddress[] GeocodeExternally(OneLineGeoCodeArgs args, GeocodingCancellation.CancelToken options)
        {
            IExternalGeocoder externalGeocoder = m_geocoderRegistry.GetGeocoder(args.Country);

            if (externalGeocoder != null)
            {
                GeocodeAddress[] addresses = externalGeocoder.Geocode(args.OneLineAddress, args.Country);

                // Cancellation is checked only after the external call returns, so a cancelled
                // search still waits for it but then returns nothing.
                if (addresses.Length != 0 && !options.IsCancelled)
                {
                    return ProcessGeocodeAddresses(addresses, args);
                }
            }

            return new GeocodeAddress[0];
        }

        /// <summary>
        /// Structured counterpart of the one-line fallback, passing the address parts separately to
        /// the external geocoder.
        /// </summary>
        private GeocodeAddress[] GeocodeExternally(StructuredGeoCodeArgs args, GeocodingCancellation.CancelToken options)
        {
            IExternalGeocoder externalGeocoder = m_geocoderRegistry.GetGeocoder(args.Country);

            if (externalGeocoder != null)
            {
                GeocodeAddress[] addresses = externalGeocoder.Geocode(args.Address, args.City, args.Region, args.PostalCode, args.Country);

                if (addresses.Length != 0 && !options.IsCancelled)
                {
                    return ProcessGeocodeAddresses(addresses, args);
                }
            }

            return new GeocodeAddress[0];
        }

        /// <summary>
        /// Caps external results at MaxResults without sorting or de-duplicating them, so the
        /// external geocoder's order is kept.
        /// </summary>
        static GeocodeAddress[] ProcessGeocodeAddresses(GeocodeAddress[] addresses, GeoCodeArgs args)
        {
            int maxresults = addresses.Length;

            if (args.MaxResults > 0 && addresses.Length > args.MaxResults)
                maxresults = args.MaxResults;

            GeocodeAddress[] b = new GeocodeAddress[maxresults];
            Array.Copy(addresses, b, maxresults);

            return b;
        }

        /// <summary>
        /// Treats input of the form "lat, lon" as coordinates and reverse geocodes them; returns
        /// null when the text is not a valid pair, which callers treat as "search normally".
        /// </summary>
        internal GeocodeAddress[] GeoCodeFromLatLon(string address)
        {
            GeocodeAddress[] addresses = null;

            string[] parts;

            // In cultures whose decimal separator is a comma, commas belong to the numbers, so the
            // pair must be separated by spaces.
            if (System.Globalization.CultureInfo.CurrentCulture.NumberFormat.NumberDecimalSeparator
                == ",")
            {
                // m_split splits on each character of the separator, so ", " splits at every comma
                // and every space.
                parts = m_split(address, " ");
            }
            else
            {
                parts = m_split(address, ", ");
            }

            double lat = 0, lon = 0;

            bool k = false;

            if (parts.Length == 2)
            {
                k = double.TryParse(parts[0], System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.CurrentCulture.NumberFormat, out lat) &&
                    double.TryParse(parts[1], System.Globalization.NumberStyles.Float,
                    System.Globalization.CultureInfo.CurrentCulture.NumberFormat, out lon);
            }

            // Fallback for comma-decimal cultures: "51.5,-0.12" stays a single piece when split on
            // spaces, so it is split again on commas and parsed with invariant formatting.
            if (parts.Length == 1)
            {
                parts = m_split(address, ", ");

                if (parts.Length == 2)
                {
                    k = double.TryParse(parts[0], System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out lat) &&
                        double.TryParse(parts[1], System.Globalization.NumberStyles.Float,
                        System.Globalization.CultureInfo.InvariantCulture.NumberFormat, out lon);
                }
            }

            // Coordinates outside ±90 latitude or ±180 longitude are rejected and the method
            // returns null, so such text is searched as an address.
            if (k && lat >= -90.0 && lat <= 90.0 && lon >= -180.0 && lon <= 180.0)
            {
                Address address2 = GBMarshalHelper.ReverseGeocode(lat, lon);

                addresses = new GeocodeAddress[1];

                // Valid coordinates always produce one result: an address with empty fields,
                // number -1 and unknown country when nothing lies nearby.
                if (address2 == null)
                {
                    addresses[0] = new UnknownGeocodeAddress(string.Empty, string.Empty, string.Empty,
                        string.Empty, string.Empty);

                    addresses[0].Number = -1;
                    addresses[0].Location = new LatLon(lat, lon);
                    addresses[0].Country = Country.Unknown;
                }
                else
                {
                    // Only the first name and first sub-region of the reverse-geocoded address are
                    // kept; the location stays the exact parsed coordinates.
                    addresses[0] = new UnknownGeocodeAddress(address2.Names.Length == 0 ? string.Empty : address2.Names[0],
                        ArrayUtils.FirstOrNull<string>(address2.SubRegions) ?? string.Empty, address2.City,
                        address2.Region, address2.PostalCode);

                    addresses[0].Number = address2.Number;
                    addresses[0].Location = new LatLon(lat, lon);
                    addresses[0].Country = address2.Country;
                }
            }

            return addresses;
        }

        /// <summary>
        /// Splits an address at any of the given characters, dropping empty parts
        /// </summary>
        static string[] m_split(string address, string c)
        {
            // Example: "51.5, -0.12" split with ", " gives "51.5" and "-0.12"; the empty piece
            // between the comma and the space is dropped.
            return address.Split(c.ToCharArray(), StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// Uses no region, so every forward-geocoding database for the country is a candidate.
        /// </summary>
        void m_getGeocoderParam(Country country, out int[] geocoderIndexes, out IGeoCoder geocoder)
        {
            m_getGeocoderParam(country, string.Empty, out geocoderIndexes, out geocoder);
        }

        /// <summary>
        /// Picks the database ids for the country and region, and the country's address parser,
        /// which may be null.
        /// </summary>
        void m_getGeocoderParam(Country country, string regiondata, out int[] geocoderIndexes, out IGeoCoder geocoder)
        {
            geocoderIndexes = GetDatabaseIds(country, regiondata);

            // The current repository must be a LocalRepository; any other kind fails the cast.
            LocalRepository lrepo = (LocalRepository)Repository.CurrentThreadRepository;

            geocoder = lrepo.GetGeoCoder(country);
        }

        /// <summary>
        /// Builds a request that prepares the address through the desktop geocoder without a
        /// parser; only the USA is handled this way.
        /// </summary>
        private AddressSearchCallback CreateDatabaseRequest(string address, int[] databaseIds, Country country)
        {
            AddressSearchCallback request = null;

            // The check happens when the request is built, so other countries throw before any
            // search is attempted.
            if (country == Country.USA)
            {
                request = delegate(out gb_geocode_addr[] geocodeAddrs, out StreetAddressMatch[] matches,
                    out IGeoCoder geoCoder, out int[] ids, out Country outCountry)
                {
                    geoCoder = null;
                    outCountry = country;
                    ids = databaseIds;
                    geocodeAddrs = m_geocoder.Prepare(address, out matches, country, false, databaseIds);

                    for (int i = 0; i < geocodeAddrs.Length; i++)
                    {
                        // Each prepared struct's file number is set to -1 before postcodes and
                        // state names are applied.
                        geocodeAddrs[i].file_no = -1;
                    }

                    SetPostcodes(matches, geocodeAddrs);
                    ApplyStateNames(ids, geocodeAddrs, matches);
                };
            }
            else
            {
                throw new NoGeoCoderException(string.Format("Cannot geocode an address with country {0} - no address parser", country));
            }

            return request;
        }

        /// <summary>
        /// Builds a request that parses the address with the country's parser, including
        /// intersection and missing-city variants, and then applies postcodes and state names.
        /// </summary>
        private AddressSearchCallback CreateParserRequest(string address, IGeoCoder geocoder, int[] databaseIds, Country country)
        {
            return delegate(out gb_geocode_addr[] geocodeAddrs, out StreetAddressMatch[] matches,
                out IGeoCoder outGeoCoder, out int[] ids, out Country outCountry)
            {
                outGeoCoder = geocoder;
                ids = databaseIds;
                outCountry = country;
                geocodeAddrs = null;
                matches = null;
                // Both arrays start null and are filled by parsing; SetPostcodes and
                // ApplyStateNames then read them in parallel.
                ParseWithCrossStreets(address, country, geocoder, ref geocodeAddrs, ref matches);
                SetPostcodes(matches, geocodeAddrs);
                ApplyStateNames(ids, geocodeAddrs, matches);
            };
        }

        /// <summary>
        /// Runs the parser and replaces null match slots with empty matches, so later steps can
        /// read every slot without null checks.
        /// </summary>
        internal static void ParseAddress(IGeoCoder parser, string address, ref gb_geocode_addr[] geocodeAddrs, ref StreetAddressMatch[] streetAddressMatches)
        {
            // Example: "12 O'Brien St." splits on commas, spaces, dots and apostrophes into 12, O,
            // Brien, St, which is 4 words.
            int words = address.Split(new char[] { ',', ' ', '.', '\'' }, StringSplitOptions.RemoveEmptyEntries).Length;
            if (words > MAX_HAND_SEARCH_WORDS)
            {
                geocodeAddrs = new gb_geocode_addr[0];
                streetAddressMatches = new StreetAddressMatch[0];
                return;
            }

            parser.Parse(address, ref geocodeAddrs, ref streetAddressMatches);

            // The parser may leave slots empty; an empty match keeps the arrays parallel with the
            // native structs.
            for (int i = 0; i < streetAddressMatches.Length; ++i)
            {
                if (streetAddressMatches[i] == null)
                {
                    streetAddressMatches[i] = new StreetAddressMatch();
                }
            }
        }

        /// <summary>
        /// Order matters: the plain parse comes first, the intersection step may replace it with a
        /// parse of the text after the separator, and the missing-city step then adds region
        /// variants to whichever result remains.
        /// </summary>
        private void ParseWithCrossStreets(string address, Country country, IGeoCoder geocoder,
            ref gb_geocode_addr[] geocodeAddrs, ref StreetAddressMatch[] structuredAddresses)
        {
            ParseAddress(geocoder, address, ref geocodeAddrs, ref structuredAddresses);
            HandleIntersection(address, country, geocoder, ref geocodeAddrs, ref structuredAddresses);
            HandleMissingCity(address, ref geocodeAddrs, ref structuredAddresses);
        }

        private void HandleIntersection(string address, Country country, IGeoCoder geocoder,
            ref gb_geocode_addr[] geocodeAddrs, ref StreetAddressMatch[] structuredAddresses)
        {
            // At most two parts are kept, so text after a second separator stays in the address
            // part.
            string[] parts = StringUtil.Normalize(address).Split(AndSeparator, 2, StringSplitOptions.RemoveEmptyEntries);

            if (parts.Length == 2)
            {
                List<StreetAddressMatch> matchList = new List<StreetAddressMatch>();
                List<gb_geocode_addr> addrList = new List<gb_geocode_addr>();
                string crossStreet = parts[0];
                // The text before the separator becomes the cross street and the rest is parsed as
                // the address, replacing the earlier parse results.
                address = parts[1];

                ParseAddress(geocoder, address, ref geocodeAddrs, ref structuredAddresses);
                StreetParseResult crossParse = m_geocoder.SplitStreetName(crossStreet, true, false, country);

                for (int i = 0; i < structuredAddresses.Length; i++)
                {
                    // When the parser put the street name in the city field, the city is moved
                    // into the name in both the match and its native struct.
                    if (string.IsNullOrEmpty(structuredAddresses[i].name) && !string.IsNullOrEmpty(structuredAddresses[i].city))
                    {
                        structuredAddresses[i].name = structuredAddresses[i].city;
                        geocodeAddrs[i].street = StringUtil.ToNativeUtf8(StringUtil.ReadGBString(geocodeAddrs[i].city));
                    }

                    matchList.Add(structuredAddresses[i]);
                    addrList.Add(geocodeAddrs[i]);

                    if (!string.IsNullOrEmpty(structuredAddresses[i].name))
                    {
                        // Only named matches get the cross-street split and backup cross matches,
                        // which are appended to the lists after the match itself.
                        structuredAddresses[i].cross_street = crossParse.StreetAddressMatches;
                        m_geocoder.AddBackupCrossMatches(structuredAddresses[i], country, matchList, addrList);
                    }
                }

                // The rebuilt arrays include the appended backup matches, so they may be longer
                // than the parser's output.
                structuredAddresses = matchList.ToArray();
                geocodeAddrs = addrList.ToArray();
            }
        }

        /// <summary>
        /// Sets the state values for all parsed addresses, ensuring the short form, long form and count are populated for the interoperation needs of everything
        /// that interacts with StreetAddressMatch in the SyraLor Managed library.
        /// </summary>
        internal void ApplyStateNames(int[] geocoderIndexes, gb_geocode_addr[] geocodeAddrs, StreetAddressMatch[] addressMatches)
        {
            // The first database id decides whether full state names are used; GetDatabaseIds
            // always puts a real database id first.
            CountryFileStructure countryfilestructure = NativeMethods.GetFileType(geocoderIndexes[0]);

            for (int i = 0; i < geocodeAddrs.Length; ++i)
            {
                // Entries with no native state string are left as they are; the match array must
                // be at least as long as the native array.
                if (geocodeAddrs[i].state == IntPtr.Zero)
                {
                    continue;
                }

                if (addressMatches[i].region == null)
                {
                    addressMatches[i].region = String.Empty;
                }

                string region = addressMatches[i].region;

                // Shortening that throws leaves the region unchanged.
                try
                {
                    region = GeoCoderInt.ShortenState(addressMatches[i].region, (Country)geocodeAddrs[i].country);
                }
                catch { }

                // A short form is stored only when the result is exactly two characters.
                if (region.Length == 2)
                {
                    geocodeAddrs[i].state_short = NativeMemory.AllocString(region);
                }

                // now we deal with supporting the full form of the regions/states
                if ((countryfilestructure & CountryFileStructure.FullStateNames) != 0 ||
                    (countryfilestructure & CountryFileStructure.HasRegionCount) != 0)
                {
                    string lengthenedRegion = addressMatches[i].region;

                    try
                    {
                        lengthenedRegion = GeoCoderInt.LengthenState(addressMatches[i].region, (Country)geocodeAddrs[i].country);
                    }
                    catch { }

                    // The old native string is freed before a new one is allocated, so the struct
                    // owns exactly one state string, and the managed match is updated to the same
                    // text.
                    NativeMemory.Free(geocodeAddrs[i].state);
                    geocodeAddrs[i].state = NativeMemory.AllocString(lengthenedRegion);
                    addressMatches[i].region = lengthenedRegion;
                }
                else
                {
                    NativeMemory.Free(geocodeAddrs[i].state);
                    geocodeAddrs[i].state = NativeMemory.AllocString(region);
                    addressMatches[i].region = region;
                }
            }
        }

        /// <summary>
        /// Copies each parsed postcode, upper-cased, into native structs that have none, stopping
        /// at the shorter of the two arrays.
        /// </summary>
        void SetPostcodes(StreetAddressMatch[] addressMatches, gb_geocode_addr[] geocodes)
        {
            for (int i = 0; i < geocodes.Length && i < addressMatches.Length; i++)
            {
                // A postcode already in the native struct takes precedence, and empty or null
                // parsed postcodes are skipped.
                if (addressMatches[i].postcode != null &&
                    addressMatches[i].postcode != string.Empty &&
                    geocodes[i].post_code == IntPtr.Zero)
                {
                    geocodes[i].post_code = NativeMemory.AllocString(addressMatches[i].postcode.ToUpper());
                }
            }
        }

        /// <summary>
        /// When the whole input is a single place name that the parser read as a city, adds a
        /// variant that treats it as a region instead.
        /// </summary>
        void HandleMissingCity(string address, ref gb_geocode_addr[] geocode_addr,
            ref StreetAddressMatch[] structuredAddresses)
        {
            List<StreetAddressMatch> structuredAddressesCopy = new List<StreetAddressMatch>();
            List<gb_geocode_addr> geaocodeAddressesCopy = new List<gb_geocode_addr>();
            bool modified = false;
            for (int i = 0; i < structuredAddresses.Length; i++)
            {
                StreetAddressMatch structuredAddress = structuredAddresses[i];
                gb_geocode_addr geoAddress = geocode_addr[i];

                structuredAddressesCopy.Add(structuredAddress);
                geaocodeAddressesCopy.Add(geoAddress);

                //If there is a city but no region, maybe the city is really the region name.
                if (string.IsNullOrEmpty(structuredAddress.region) && !string.IsNullOrEmpty(structuredAddress.city))
                {
                    const char delimiter = ',';
                    const char whiteSpace = ' ';
                    //Trim extra ',' and ' ' at the beginning and end.
                    var upperAddress = address.TrimEnd(new char[] { delimiter, whiteSpace }).TrimStart(new char[] { delimiter, whiteSpace });

                    StringUtil.NormalizeInPlace(ref upperAddress);

                    // Matches only when the city equals the entire trimmed and normalised input,
                    // so "Springfield" alone qualifies but "Main St, Springfield" does not.
                    if (structuredAddress.city == upperAddress)
                    {
                        // The variant is added after the original, so both readings are searched;
                        // it copies the original match with the name moved from city to region.
                        StreetAddressMatch STAM = new StreetAddressMatch(structuredAddress);
                        STAM.region = structuredAddress.city;
                        STAM.city = string.Empty;

                        gb_geocode_addr geo;
                        geo = new gb_geocode_addr();
                        geo.state = StringUtil.ToNativeUtf8(structuredAddress.city);
                        geo.country = geoAddress.country;
                        geo.state_short = IntPtr.Zero;
                        geo.file_no = geoAddress.file_no;
                        structuredAddressesCopy.Add(STAM);
                        geaocodeAddressesCopy.Add(geo);

                        modified = true;
                    }
                }
            }

            // The arrays are replaced only when a variant was added, so unchanged input keeps the
            // parser's arrays.
            if (modified)
            {
                structuredAddresses = structuredAddressesCopy.ToArray();

                geocode_addr = geaocodeAddressesCopy.ToArray();
            }
        }

        /// <summary>
        /// Structured geocode with no cancellation token; GeoCode4 supplies a fresh one.
        /// </summary>
        internal GeocodeAddress[] GeoCode5(StructuredGeoCodeArgs args)
        {
            return GeoCode4(args, null);
        }

        /// <summary>
        /// Entry point for structured geocoding (street, city, region, postal code); the licence is
        /// checked before any search is built.
        /// </summary>
        internal GeocodeAddress[] GeoCode4(StructuredGeoCodeArgs args, GeocodingCancellation.CancelToken options)
        {
            SyraLorLicense.RequireGeocoding();

            if (options == null)
            {
                options = new GeocodingCancellation().CreateToken();
            }

            // The structured search is built here but runs only when FillSearch invokes it.
            AddressWithMessageDelegate search = CreateSearch(args, options);
            AddressResultDelegate externalSearch = delegate(out GeocodeAddress[] addresses)
            {
                addresses = GeocodeExternally(args, options);
            };
            // The raw address keeps the caller's values as passed; the search trims its own copies
            // in the argument object later.
            IAddressData rawAddress = new StreetAddressData(args.Address, args.City, args.PostalCode, args.Region, args.Country);

            return this.FillSearch(rawAddress, search, externalSearch, args, options);
        }

        /// <summary>
        /// Returns the database ids with no region filter.
        /// </summary>
        internal int[] GetDatabaseIds(Country country)
        {
            return GetDatabaseIds(country, string.Empty);
        }

        /// <summary>
        /// Returns the ids of every forward-geocoding database for the country, preferring those
        /// that cover the region, followed by a trailing -1.
        /// </summary>
        internal int[] GetDatabaseIds(Country country, string region)
        {
            // A country with no installed data throws at once, before any database is examined.
            if (!Repository.CurrentThreadRepository.HasCountry(country))
            {
                throw new CountryUnavailableException(String.Format("Data is not installed for {0}", country));
            }

            //First we biuld 2 groups of candidates
            List<int> gCandidates = new List<int>();
            List<int> gFallbackCandidates = new List<int>();
            List<SimpleRepository> repositories = ((LocalRepository)Repository.CurrentThreadRepository).GetRepositoriesForCountry(country);

            foreach (SimpleRepository repository in repositories)
            {
                // Databases that do not support forward geocoding are never candidates, not even
                // as fallbacks.
                if (repository.Supports(FeatureSupport.SupportForwardGeocoding))
                {
                    // no regiondata available, so all fit
                    if (region == String.Empty)
                        gCandidates.Add((int)repository.Id);
                    else
                    {
                        // A database qualifies when it lists no regions or lists the region in its
                        // given or lengthened form.
                        List<string> regions = repository.GetCountryRegions(country);
                        // applicable if has no region data, or has matching region data in either shortened or long versions
                        if (regions.Count == 0 ||
                            regions.Contains(region) ||
                            regions.Contains(GeoCoderInt.LengthenState(region, country)))
                            gCandidates.Add((int)repository.Id);
                        else
                            gFallbackCandidates.Add((int)repository.Id);
                    }
                }
            }

            // check for case where we have candidates, but none of them were suitable for the region, using fallback instead
            if ((gCandidates.Count == 0) && (gFallbackCandidates.Count > 0)) gCandidates = gFallbackCandidates;

            // Reached only when no database supports forward geocoding for the country, because
            // databases that do are always candidates or fallbacks.
            if (gCandidates.Count == 0)
            {
                throw new CountryUnavailableException(String.Format("None of the installed datasets support geocoding for {0}", country));
            }

            // The list always ends with -1 after the real ids.
            gCandidates.Add(-1);

            return gCandidates.ToArray();
        }

        /// <summary>
        /// Public one-line geocode with no cancellation token.
        /// </summary>
        public static GeocodeAddress[] GeoCode(OneLineGeoCodeArgs args)
        {
            return GeoCode2(args, null);
        }

        /// <summary>
        /// Static wrappers all delegate to the shared instance.
        /// </summary>
        internal static GeocodeAddress[] GeoCode2(OneLineGeoCodeArgs args, GeocodingCancellation.CancelToken options)
        {
            return Instance.GeoCode6(args, options);
        }

        /// <summary>
        /// Returns an array of addresses that match the passed address string.
        /// </summary>
        public static GeocodeAddress[] GeoCode(StructuredGeoCodeArgs args)
        {
            return GeoCode2(args, null);
        }

        internal static GeocodeAddress[] GeoCode2(StructuredGeoCodeArgs args, GeocodingCancellation.CancelToken options)
        {
            return Instance.GeoCode4(args, options);
        }

        /// <summary>
        /// Returns an array of addresses that match the passed address parts.
        /// </summary>
        public static GeocodeAddress[] GeoCode(ExtendedStructuredGeoCodeArgs args)
        {
            return GeoCode3(args, null);
        }

        /// <summary>
        /// Extended structured geocode with no backup cross matches.
        /// </summary>
        internal static GeocodeAddress[] GeoCode3(ExtendedStructuredGeoCodeArgs args, GeocodingCancellation.CancelToken options)
        {
            return Instance.GeoCode8(args, null, options);
        }

        /// <summary>
        /// Builds extended arguments from separate fields; the call goes through the shared
        /// instance rather than this one.
        /// </summary>
        internal GeocodeAddress[] GeoCode(int number, string prefix, string streetTypeBefore, string name,
            string streetTypeAfter, string suffix, string city, string region, string postalCode, Country country)
        {
            return Instance.GeoCode(new ExtendedStructuredGeoCodeArgs()
            {
                Number = number,
                Prefix = prefix,
                StreetTypeBefore = streetTypeBefore,
                Name = name,
                StreetTypeAfter = streetTypeAfter,
                Suffix = suffix,
                City = city,
                Region = region,
                PostalCode = postalCode,
                Country = country
            }, null);
        }

        /// <summary>
        /// Extended geocode with caller-supplied cross-street matches and no cancellation token.
        /// </summary>
        internal GeocodeAddress[] GeoCode(ExtendedStructuredGeoCodeArgs args, StreetAddressMatch[] backupCrossMatches)
        {
            return GeoCode8(args, backupCrossMatches, null);
        }

        /// <summary>
        /// Geocodes explicit street components as a single match, with no parsing and no external
        /// fallback.
        /// </summary>
        internal GeocodeAddress[] GeoCode8(ExtendedStructuredGeoCodeArgs args, StreetAddressMatch[] backupCrossMatches, GeocodingCancellation.CancelToken options)
        {
            SyraLorLicense.RequireGeocoding();

            if (options == null)
            {
                options = new GeocodingCancellation().CreateToken();
            }

            // Here we don't loop through the addresses like we would if we were using the geocoder to generate street addresses,
            // because we are specifying the exact cross street and street matches and do not want any variability
            // introduced by a fuzzy matching algorithm.
            AddressSearchCallback request = delegate(out gb_geocode_addr[] sams, out StreetAddressMatch[] structuredAddresses,
                out IGeoCoder geocoder, out int[] geocoderIndexes, out Country country)
            {
                country = args.Country;
                geocoder = null;
                // Database ids are chosen without a region filter, even though a region may be
                // given.
                geocoderIndexes = GetDatabaseIds(args.Country);
                structuredAddresses = null;

                LocalRepository lrepo = (LocalRepository)Repository.CurrentThreadRepository;
                // The parser is fetched only to pass it to the search; the match is built directly
                // from the fields.
                geocoder = lrepo.GetGeoCoder(args.Country);

                structuredAddresses = new StreetAddressMatch[1];
                structuredAddresses[0] = new StreetAddressMatch();
                structuredAddresses[0].number = args.Number;
                structuredAddresses[0].prefix = StringUtil.Normalize(args.Prefix ?? string.Empty);
                structuredAddresses[0].bf_type = StringUtil.Normalize(args.StreetTypeBefore ?? string.Empty);
                structuredAddresses[0].name = StringUtil.Normalize(args.Name ?? string.Empty);
                structuredAddresses[0].af_type = StringUtil.Normalize(args.StreetTypeAfter ?? string.Empty);
                structuredAddresses[0].suffix = StringUtil.Normalize(args.Suffix ?? string.Empty);
                structuredAddresses[0].cross_street = backupCrossMatches;
                structuredAddresses[0].city = StringUtil.Normalize(args.City ?? string.Empty);
                structuredAddresses[0].region = StringUtil.Normalize(args.Region ?? string.Empty);
                structuredAddresses[0].postcode = StringUtil.Normalize(args.PostalCode ?? string.Empty);

                // A single native struct is built from the one match and tagged with the requested
                // country.
                sams = new[] { m_geocoder.SamToGeocode(structuredAddresses[0]) };
                for (int i = 0; i < sams.Length; i++)
                    sams[i].country = (int)args.Country;

                // State names are applied after the struct exists, because it replaces the native
                // state string.
                ApplyStateNames(geocoderIndexes, sams, structuredAddresses);
            };

            AddressWithMessageDelegate search = delegate(out GeocodeAddress[] addresses, out string failedMessage)
            {
                // The search is invoked without a native search callback, then de-duplicated,
                // ranked and capped as usual.
                addresses = m_removeDuplicatesAndApplyMaxResults(m_geocoder.GeoCode(request, options), args.MaxResults);
                failedMessage = CreateFailedMessage(addresses, args.Country, args.Number.ToString(), args.Prefix, args.StreetTypeBefore,
                    args.Name, args.StreetTypeAfter, args.Suffix, args.City, args.Region, args.PostalCode);
            };

            // The components are joined with commas for the raw address, so missing parts leave
            // empty slots such as "12, , , Main, St, ".
            string addressLine = string.Format("{0}, {1}, {2}, {3}, {4}, {5}", args.Number, args.Prefix, args.StreetTypeBefore,
                args.Name, args.StreetTypeAfter, args.Suffix);
            IAddressData rawAddress = new StreetAddressData(addressLine, args.City, args.PostalCode, args.Region, args.Country);

            // A null external search means FillSearch never falls back to an external geocoder for
            // this path.
            return this.FillSearch(rawAddress, search, null, args, options);
        }

        /// <summary>
        /// Builds the deferred one-line search; nothing runs until FillSearch invokes the delegate.
        /// </summary>
        private AddressWithMessageDelegate CreateSearch(NativeGeocodeCallback searchDelegate, OneLineGeoCodeArgs args,
            GeocodingCancellation.CancelToken options)
        {
            AddressWithMessageDelegate search = delegate(out GeocodeAddress[] addresses, out string failedmessage)
            {
                // The licence check lives inside the delegate because GeoCode6 does not check it
                // before building the search.
                SyraLorLicense.RequireGeocoding();
                failedmessage = string.Empty;
                // Coordinate input short-circuits the address search; null means the text was not
                // a coordinate pair.
                addresses = GeoCodeFromLatLon(args.OneLineAddress);

                if (addresses != null)
                {
                    return;
                }

                // The trimmed address is written back into the arguments, so later steps and the
                // failure message use it.
                args.OneLineAddress = args.OneLineAddress == null ? string.Empty : args.OneLineAddress.Trim();

                // Example: trimmed input of 70000 characters exceeds 65535 and throws, which
                // FillSearch records as its error.
                if (args.OneLineAddress.Length > MAX_SEARCH_LENGTH)
                {
                    throw new AddressIsTooLongException();
                }

                int[] geocoderIndexes;
                IGeoCoder geocoder;
                m_getGeocoderParam(args.Country, out geocoderIndexes, out geocoder);

                // Cancellation observed here yields an empty result and no failure message.
                if (!options.IsCancelled)
                {
                    addresses = m_getAddressesByOneLineAddress(args.OneLineAddress, args.Country, args.MaxResults,
                        geocoderIndexes, geocoder, searchDelegate, options);
                    failedmessage = CreateFailedMessage(addresses, args.Country, args.OneLineAddress);
                    return;
                }

                // Reached only when cancelled; an empty array keeps FillSearch's checks simple.
                addresses = new GeocodeAddress[0];
            };

            return search;
        }

        /// <summary>
        /// Builds the deferred structured search: the street text is split into candidate matches,
        /// then combined with the city, region and postcode.
        /// </summary>
        private AddressWithMessageDelegate CreateSearch(StructuredGeoCodeArgs args, GeocodingCancellation.CancelToken options)
        {
            AddressWithMessageDelegate search = delegate(out GeocodeAddress[] addresses, out string failedMessage)
            {
                addresses = null;
                failedMessage = string.Empty;
                // Coordinates typed into the street field short-circuit the search just as in
                // one-line input.
                addresses = GeoCodeFromLatLon(args.Address);

                if (addresses != null)
                {
                    return;
                }

                // Null parts become empty strings and the trimmed values are written back to the
                // caller's argument object.
                args.Address = args.Address == null ? string.Empty : args.Address.Trim();
                args.City = args.City == null ? string.Empty : args.City.Trim();
                args.Region = args.Region == null ? string.Empty : args.Region.Trim();
                args.PostalCode = args.PostalCode == null ? string.Empty : args.PostalCode.Trim();

                if (args.Address.Length > MAX_SEARCH_LENGTH)
                {
                    throw new AddressIsTooLongException();
                }

                try
                {
                    StreetAddressMatch[] crossStreetMatches = new StreetAddressMatch[0];
                    int[] geocoderIndexes;
                    IGeoCoder geocoder;
                    // The region narrows the database choice, with fallback to any
                    // forward-geocoding database.
                    m_getGeocoderParam(args.Country, args.Region, out geocoderIndexes, out geocoder);

                    // Intersection handling needs a parser; it fills the matches only when the
                    // street text contains a separator.
                    if (geocoder != null)
                    {
                        gb_geocode_addr[] parsedAddrs = new gb_geocode_addr[0];
                        HandleIntersection(args.Address, args.Country, geocoder, ref parsedAddrs, ref crossStreetMatches);
                    }

                    // Without an intersection the street text is split directly into candidate
                    // matches.
                    if (crossStreetMatches.Length == 0)
                    {
                        StreetParseResult parse = m_geocoder.SplitStreetName(StringUtil.Normalize(args.Address), false, true, args.Country);
                        crossStreetMatches = parse.StreetAddressMatches;
                    }

                    // The request stamps the structured city, region and postcode onto every
                    // candidate, converts them to native structs and then applies state names.
                    AddressSearchCallback request = delegate(out gb_geocode_addr[] sams, out StreetAddressMatch[] structuredAddresses,
                        out IGeoCoder preparedGeocoder, out int[] preparedIndexes, out Country preparedCountry)
                    {
                        structuredAddresses = Array.ConvertAll<StreetAddressMatch, StreetAddressMatch>(crossStreetMatches,
                            delegate(StreetAddressMatch sam)
                            {
                                sam.city = StringUtil.Normalize(args.City);
                                sam.region = StringUtil.Normalize(args.Region);
                                sam.postcode = StringUtil.Normalize(args.PostalCode);
                                return sam;
                            });
                        sams = Array.ConvertAll<StreetAddressMatch, gb_geocode_addr>(structuredAddresses,
                            delegate(StreetAddressMatch sam)
                            {
                                return GeoCoderIntDesktop.SamToGeocode(sam);
                            });
                        ApplyStateNames(geocoderIndexes, sams, structuredAddresses);
                        preparedGeocoder = geocoder;
                        preparedIndexes = geocoderIndexes;
                        preparedCountry = args.Country;
                    };

                    // The placeholder text has no effect, because GeoCodeFromDatabase does not
                    // read its address argument.
                    addresses = GeoCodeFromDatabase("<set by the query>", args.MaxResults, request,
                        new NativeGeocodeCallback(GeoCoderIntDesktop.SearchDatabase), options);
                    failedMessage = CreateFailedMessage(addresses, args.Country, args.Address, args.City, args.Region, args.PostalCode);
                }
                catch (Exception ex)
                {
                    // Every failure, including a missing country, is rethrown as a general
                    // exception with the input details, wrapping the original.
                    string message = CreateExceptionMessage(args.Address, args.City, args.Region, args.PostalCode, args.Country, args.MaxResults);
                    throw new Exception(message, ex);
                }
            };

            return search;
        }

        /// <summary>
        /// Produces "Failed Geocode: &lt;part&gt; &lt;part&gt; ... country" when nothing was found,
        /// and an empty string otherwise.
        /// </summary>
        string CreateFailedMessage(GeocodeAddress[] addresses, Country country, params string[] args)
        {
            // Example: no results for "1 Main St" gives "Failed Geocode: <1 Main St> " followed by
            // the country text.
            if (ArrayUtils.IsNullOrEmpty(addresses))
            {
                StringBuilder sb = new StringBuilder();
                sb.Append("Failed Geocode: ");

                foreach (string s in args)
                {
                    sb.AppendFormat("<{0}> ", s);
                }

                sb.Append(CountryToString.ToString(country));

                return sb.ToString();
            }

            return string.Empty;
        }

        /// <summary>
        /// Runs the internal search, logs failures, falls back to the external search when nothing
        /// was found, and attaches the raw input to each result.
        /// </summary>
        private GeocodeAddress[] FillSearch(IAddressData rawAddress, AddressWithMessageDelegate search,
            AddressResultDelegate externalSearch, GeoCodeArgs args, GeocodingCancellation.CancelToken options)
        {
            GeocodeAddress[] addresses = new GeocodeAddress[0];
            string failedMessage = string.Empty;
            Exception error = null;

            // A null token is treated as not cancelled.
            if (options == null || !options.IsCancelled)
            {
                // When the internal geocoder is disabled the internal search is skipped and its
                // failure is not logged.
                if (args.UseInternalGeocoder)
                {
                    try
                    {
                        search(out addresses, out failedMessage);
                    }
                    catch (Exception ex)
                    {
                        // The error is held rather than thrown, so the external geocoder still
                        // gets a chance to return results.
                        error = ex;
                        Log.LogException(ex);
                    }
                }
            }

            // Cancellation is checked again, so a search cancelled during the internal step does
            // not start the external one.
            if (options == null || !options.IsCancelled)
            {
                if (ArrayUtils.IsNullOrEmpty(addresses))
                {
                    if (args.UseInternalGeocoder)
                    {
                        // The failure message is logged only when the internal search ran and
                        // found nothing.
                        GeoStreamSettings.FailedGeoCodeLogger.Error(failedMessage, new object[0]);
                    }

                    // The external fallback needs both a delegate and the per-call flag; extended
                    // structured geocoding passes no delegate.
                    if (externalSearch != null && args.UseExternalGeocoder)
                    {
                        externalSearch(out addresses);
                    }
                }
            }

            // The held error is rethrown only when no results arrived from either source.
            if (error != null && ArrayUtils.IsNullOrEmpty(addresses))
            {
                throw error;
            }

            // Every returned address records the original input, whichever search produced it.
            foreach (GeocodeAddress address in addresses)
            {
                address.RawAddress = rawAddress;
            }

            return addresses;
        }
        #endregion
    }
}
