using System.Collections.Generic;
using System.IO;
using System.Text;
using NativeInterop;
using Xunit;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Geocoding;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Normalization;

namespace Zennetia.SyraLor.Tests
{
    public class GeocodingTests
    {
        [Fact]
        public void ReverseGeocodingIsRefusedByTheLicence()
        {
            // awm's SyralorHelper.GetStreetName.
            Assert.Throws<InvalidLicenseException>(() => GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(new LatLon(48.2085, 16.3731)) { Heading = 90 }));
        }

        /// <summary>An external geocoder as the registry holds them.</summary>
        class ListGeocoder : IExternalGeocoder
        {
            internal GeocodeAddress[] Results = new GeocodeAddress[0];
            public Dictionary<string, string> Arguments { get { return new Dictionary<string, string>(); } }
            public GeocodeAddress[] Geocode(string address, Country cntry) { return Results; }
            public GeocodeAddress[] Geocode(string address, string city, string region, string postalCode, Country country) { return Results; }
        }

        [Fact]
        public void RefusedInternalSearchFallsBackToTheExternalGeocoderElseRethrows()
        {
            var external = new ListGeocoder();
            GeocoderRegistry.Instance.RegisterGeocoderFor(external, Country.Liechtenstein);
            try
            {
                var args = new OneLineGeoCodeArgs { OneLineAddress = "Städtle 1, Vaduz", Country = Country.Liechtenstein };
                Assert.Throws<InvalidLicenseException>(() => GeoCoder.GeoCode(args));

                external.Results = new GeocodeAddress[]
                {
                    new HMMGeocodeAddress("Städtle 1", "Vaduz", "", "9490", Country.Liechtenstein, new LatLon(47.139, 9.522)),
                    new HMMGeocodeAddress("Städtle 3", "Vaduz", "", "9490", Country.Liechtenstein, new LatLon(47.140, 9.522)),
                };
                args = new OneLineGeoCodeArgs { OneLineAddress = "Städtle 1, Vaduz", Country = Country.Liechtenstein, MaxResults = 1 };
                GeocodeAddress[] found = GeoCoder.GeoCode(args);

                Assert.Single(found);
                Assert.Equal("Städtle 1", found[0].Street);
                Assert.NotNull(found[0].RawAddress);
            }
            finally
            {
                GeocoderRegistry.Instance.ClearGeocoders();
            }
        }

        [Fact]
        public void SwappedTypesAreScoredByTheirOwnRule()
        {
            var table = "TypBefAbsenceImplies,-1,5\nTypeBefAndAftAreSwapped,-1,-1,7\n";
            var profile = new TableBasedConfidenceProfile(new MemoryStream(Encoding.ASCII.GetBytes(table)));

            var rule = Assert.Single(profile.TypeBefAndAftAreSwapped());
            Assert.Equal(ConfidencePart.pref, rule.first);
            Assert.Equal(7, rule.second);
        }

        [Theory]
        [InlineData("California", Country.USA, "CA")]
        [InlineData("ca", Country.USA, "CA")]
        [InlineData("Tirol", Country.Austria, "Tirol")]
        public void StatesAreShortenedWithoutARepository(string state, Country country, string expected)
        {
            Assert.Equal(expected, GeoCoder.ShortenState(state, country));
        }

        [Theory]
        [InlineData("  Stephans-Platz  1, 1010 WIEN ", (int)AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie, "stephans platz 1,1010 wien")]
        [InlineData("Łódź, Piotrkowska 'Ulica'", (int)AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie, "lodz,piotrkowska ulica")]
        [InlineData("Straße 1 , , 1010 Wien", (int)AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrieWithQueryTreeSafeIndexing, "strasse 1, 1010 wien")]
        [InlineData(" Straße 1 ", (int)AutocompleteGeocoder.NormalizationLevel.Trim, "Straße 1")]
        [InlineData("서울 종로구", (int)AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie, "서울 종로구")]
        public void AddressQueriesAreNormalisedByLevel(string query, int level, string expected)
        {
            Assert.Equal(expected, AutocompleteGeocoder.NormalizeQueryString(query, (AutocompleteGeocoder.NormalizationLevel)level));
        }

        [Fact]
        public void AddressIsParsedIntoStreetNumberStreetAndRegions()
        {
            // The query parts the location trie search starts from (Austrian order: number last).
            var query = new FreeTextAddressQuery("Stephansplatz 12, 1010 Wien", AutocompleteGeocoder.ExcludedResults.None, AddressFormatFlags.StreetNumLast);

            Assert.Equal("stephansplatz 12", query.PrimaryQuery.Value);
            var region = Assert.Single(query.RegionQueries);
            Assert.Equal("1010 wien", region.Value);
            Assert.Equal(18, region.Index);
            var number = Assert.Single(query.PossibleStreetNumbers);
            Assert.Equal("12", number.StreetNumber.StreetNumber);
            Assert.Equal(14, number.Start);
        }

        [Fact]
        public void SuggestionsOfOneStreetAtOtherPointsHashAlikeAndAStreetWithoutRegionsFormats()
        {
            // Equals skips the location unless both have a cross street, so the hash must too.
            var a = new AutocompleteGeocoderSuggestion { ResultType = AutocompleteGeocoder.ResultType.Street, Name = "Kärntner Straße", Regions = new[] { "Wien" }, Country = Country.Austria, Location = new LatLon(48.2046, 16.3708) };
            var b = new AutocompleteGeocoderSuggestion { ResultType = AutocompleteGeocoder.ResultType.Street, Name = "Kärntner Straße", Regions = new[] { "Wien" }, Country = Country.Austria, Location = new LatLon(48.2030, 16.3702) };
            Assert.Equal(a, b);
            Assert.Single(new HashSet<AutocompleteGeocoderSuggestion> { a, b });

            // A street result whose optional Regions is not set.
            var street = new AutocompleteGeocoderSuggestion { ResultType = AutocompleteGeocoder.ResultType.Street, Name = "Kärntner Straße", Country = Country.Austria };
            Assert.Contains("Kärntner Straße", street.ToString());
        }

        [Fact]
        public void ArgsForASourceKeepTheQueryFormAndTheSourcesCustomArgs()
        {
            var args = new LocationSearchArgs { Query = "48.2085, 16.3731", QueryForm = LocationSearch.QueryForm.Full };
            args.CustomArgs["ReverseGeocodeRadius"] = 50;
            var source = new CoordinatesSearchSource();

            LocationSearchArgs forSource = args.CloneForSource(source);
            Assert.Equal(LocationSearch.QueryForm.Full, forSource.QueryForm);
            Assert.Equal(50, forSource.CustomArgs["Radius"]);

            // Cloning a per-source clone starts again from the top-level args.
            Assert.Equal(50, forSource.CloneForSource(source).CustomArgs["Radius"]);
        }

        [Fact]
        public void ScoresGivenThroughACopysProfileLeaveTheOriginalAlone()
        {
            // Rule lines as the profile table holds them: name, then one value per part (num,
            // TypeBefore, pref, name, suff, TypeAfter, city).
            var table = "NameMatch,-1,-1,-1,20\nCityMatch,-1,-1,-1,-1,-1,-1,15\n";
            var profile = new TableBasedConfidenceProfile(new MemoryStream(Encoding.ASCII.GetBytes(table)));
            var original = new Confidence(profile, Country.Austria);
            original.Profile.NameMatch();

            var copies = new[] { original.WithEmptyDetails, original.WithPerfectDetails, Confidence.Average(original, original) };
            foreach (var copy in copies)
            {
                copy.Profile.CityMatch();
            }

            Assert.Equal(20, original[ConfidencePart.name]);
            Assert.Equal(0, original[ConfidencePart.city]);
            Assert.Equal(15, copies[0][ConfidencePart.city]);
        }

        [Fact]
        public void FullyMatchedNameLeavesNoPartialWord()
        {
            // AddressMatcher reads LastSpaceIndex when a street name matched to its end.
            var state = EditDistance.ComputeIncremental("stephansplatz", "stephansplatz", MathUtil.EditDistanceOptions.AllowTranspositions, 1);

            Assert.Equal(-1, state.LastSpaceIndex);
        }

        [Fact]
        public void SecondChildUnderAnExtendedNodeLinksBackToItsGroup()
        {
            // AppendChild is reached from Insert, whose candidates need the native engine, so it
            // is called directly.
            var matcher = new AddressMatcher(new List<string> { "stephansplatz" });
            var target = matcher.Nodes[0];
            target.SubstituteType = AddressMatcher.SubstituteKind.Flag7;
            var appendChild = typeof(AddressMatcher).GetMethod("AppendChild", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            var first = new AddressMatcher.QueryNode("1");
            var second = new AddressMatcher.QueryNode("2");

            appendChild.Invoke(matcher, new object[] { target, first });
            appendChild.Invoke(matcher, new object[] { target, second });

            Assert.Equal(new[] { first, second }, target.Group.Children);
            Assert.Same(target.Group, first.ParentNodeInfo);
            Assert.Same(target.Group, second.ParentNodeInfo);
        }
    }
}
