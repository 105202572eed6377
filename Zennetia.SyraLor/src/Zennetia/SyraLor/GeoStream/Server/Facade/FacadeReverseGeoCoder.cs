/*
 * Answers facade reverse-geocoding requests. GeoCoder is first asked for a result that must carry
 * a name, and that result is kept if the query point is close enough to its location or its
 * intersection. Otherwise the lookup is repeated using real links only. The chosen result is
 * mapped into a FacadeAddress with a result type, street name, formatted text, region lists with
 * descriptors, shortened state names and a location precision. A null result becomes a ZeroResults
 * response.
 */
namespace Zennetia.SyraLor.GeoStream.Server.Facade {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    public class FacadeReverseGeoCoder {
        /// <summary>
        /// In these countries the last region entry gets a shortened state name.
        /// </summary>
        private static readonly List<Country> ShortenableStateCountries = new List<Country> { Country.Canada, Country.USA, Country.Australia };
        private const string UnnamedRoad = "Unnamed Road";
        
        /// <summary>
        /// Sets args.Mode directly, so the caller's args keeps whichever mode was used last.
        /// </summary>
        public static FacadeGeoCodeResponse ReverseGeoCode(ReverseGeoCodeArgs args) {
            args.Mode = ReverseGeoCodeMode.MustHaveName;
            var result = GeoCoder.ReverseGeoCodeFull(args);

            GeoCodeFull geocode;

            // If we can snap to a named road and we're close to it then we don't need to search further.
            if (result != null && result.Address.Names.Any()) {
                // The nearer of the two distances is used, so being close to either the snapped
                // point or the intersection is enough.
                var locDist = args.Location.DistanceTo(result.Location, DistanceUnit.METERS);
                var intxDist = args.Location.DistanceTo(result.Intersection, DistanceUnit.METERS);
                var minDist = Math.Min(locDist, intxDist);
                if (minDist <= FacadeSettings.NamedLinkDistanceThresholdMetres) {
                    return BuildResponse(result, args.Location);
                }
            }

            // The second lookup's result is returned as it is, with no name or distance check. A
            // null result here yields ZeroResults.
            args.Mode = ReverseGeoCodeMode.RealLinksOnly;
            geocode = GeoCoder.ReverseGeoCodeFull(args);

            return BuildResponse(geocode, args.Location);
        }
        
        private static FacadeGeoCodeResponse BuildResponse(GeoCodeFull geocode, LatLon queryLocation) {
            if (geocode != null) {
                return new FacadeGeoCodeResponse {
                    Status = ReverseGeoCodingStatus.Ok,
                    Address = BuildAddress(geocode, queryLocation)
                };
            }

            return new FacadeGeoCodeResponse {
                Status = ReverseGeoCodingStatus.ZeroResults,
                Address = null
            };
        }

        /// <summary>
        /// The result type is worked out first because it decides whether an address without a
        /// primary name gets a null street or "Unnamed Road". An empty postal code is sent as null.
        /// </summary>
        private static FacadeAddress BuildAddress(GeoCodeFull geocode, LatLon queryLocation) {
            var address = geocode.Address;
            var resultType = GetResultType(address);
            var street = GetStreetName(address, resultType);

            string formattedAddress;
            // Without a primary name, the formatted text would not mention the road, so "Unnamed
            // Road, " is put in front of it.
            if (street == UnnamedRoad) {
                formattedAddress = street + ", " + address.FormattedAddress;
            } else {
                formattedAddress = address.FormattedAddress;
            }

            // An invalid result location falls back to the query point. An invalid intersection is
            // sent as null instead.
            var facadeLocation = new FacadeLatLon(geocode.Location.IsValid ? geocode.Location : queryLocation);
            FacadeLatLon facadeIntersection = geocode.Intersection.IsValid ? new FacadeLatLon(geocode.Intersection) : null;
            return new FacadeAddress {
                                         ResultType = resultType, 
                                         FormattedAddress = formattedAddress, 
                                         StreetNumber = address.StreetNumberFull, 
                                         Street = street, 
                                         Subregions = BuildSubregions(address), 
                                         PostalCode = !string.IsNullOrEmpty(address.PostalCode) ? address.PostalCode : null, 
                                         Regions = BuildRegions(address), 
                                         Country = new IsoCountry(address.Country), 
                                         LocationPrecision = GetLocationPrecision(geocode), 
                                         Location = facadeLocation, 
                                         Intersection = facadeIntersection
                                     };
        }

        private static string GetStreetName(Address address, ResultType resultType) {
            if (!string.IsNullOrEmpty(address.PrimaryName)) {
                return address.PrimaryName;
            }

            if (resultType == ResultType.Region) {
                return null;
            }

            return UnnamedRoad;
        }

        /// <summary>
        /// Empty subregion names are skipped. In the USA every subregion is labelled County,
        /// elsewhere City.
        /// </summary>
        private static RegionInfo[] BuildSubregions(Address address) {
            var list = new List<RegionInfo>();
            foreach (var subregion in address.SubRegions) {
                if (!string.IsNullOrEmpty(subregion)) {
                    list.Add(new RegionInfo {
                                                Name = subregion, 
                                                ShortName = subregion, 
                                                Descriptor = (address.Country == Country.USA) ? RegionDescriptor.County : RegionDescriptor.City
                                            });
                }
            }

            return list.ToArray();
        }

        private static RegionInfo[] BuildRegions(Address address) {
            var list = new List<RegionInfo>();
            var count = address.Regions.Length;
            // In the USA the descriptor comes from position: 0 City, 1 County, 2 State, anything
            // later Unknown. For ["Springfield", "Sangamon", "Illinois"] that gives City, County,
            // State.
            for (var i = 0; i < count; i++) {
                var regionName = address.Regions[i];
                var info = new RegionInfo {
                                              Name = regionName, 
                                              ShortName = regionName, 
                                              Descriptor = (address.Country == Country.USA) ? GetUsRegionDescriptor(i) : RegionDescriptor.City
                                          };
                // Only the last entry is shortened, and only when address.Region is non-null and
                // the country is in the shortenable list. Name keeps the full text, and ShortName
                // gets the shortened form.
                if (address.Region != null && i == (count - 1) && ShortenableStateCountries.Contains(address.Country)) {
                    info.ShortName = GeoCoder.ShortenState(regionName, address.Country);
                }

                list.Add(info);
            }

            return list.ToArray();
        }

        private static RegionDescriptor GetUsRegionDescriptor(int index) {
            switch (index) {
                case 0: {
                    return RegionDescriptor.City;
                }

                case 1: {
                    return RegionDescriptor.County;
                }

                case 2: {
                    return RegionDescriptor.State;
                }
            }

            return RegionDescriptor.Unknown;
        }

        /// <summary>
        /// Checks run in order of detail: a street number, then any name, then any region, country,
        /// subregion or postcode. An address with none of these is Unknown.
        /// </summary>
        private static ResultType GetResultType(Address address) {
            if (!string.IsNullOrEmpty(address.StreetNumberFull)) {
                return ResultType.StreetWithNumber;
            }

            if (address.Names.Any()) {
                return ResultType.StreetWithoutNumber;
            }

            if (address.Regions.Any() || (address.Country != Country.Unknown) || address.SubRegions.Any() || !string.IsNullOrEmpty(address.PostalCode)) {
                return ResultType.Region;
            }

            return ResultType.Unknown;
        }

        /// <summary>
        /// Region and StreetWithoutNumber map directly. StreetWithNumber and Unknown fall through
        /// to the distance test.
        /// </summary>
        private static LocationPrecision GetLocationPrecision(GeoCodeFull geocode) {
            var resultType = GetResultType(geocode.Address);
            if (resultType == ResultType.Region) {
                return LocationPrecision.Region;
            }

            if (resultType == ResultType.StreetWithoutNumber) {
                return LocationPrecision.Street;
            }

            // The distance is measured in degrees from the result location to its intersection.
            // Values from 0.00004 to 0.00006 count as Interpolated, so 0.000045 gives Interpolated
            // and 0 gives Exact.
            var dist = geocode.Location.DistanceTo(geocode.Intersection, DistanceUnit.DEGREES);
            if (Math.Abs(dist - 0.00005) < 0.00001) {
                // That's approximately 5.5m
                return LocationPrecision.Interpolated;
            }

            return LocationPrecision.Exact;
        }
    }
}
