// Stand-in of the geocoding web service: the address data, the nodes and ways of one OSM XML file that
// carry addr:street and addr:housenumber (with addr:postcode, addr:city, addr:country). Positions come
// from the OpenStreetMaps parser, a way's at the mean of its nodes; the tags are read from the XML beside
// it, as the Overpass stand-in does. Addresses saved to the service join them (in memory).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using OpenStreetMaps.Services;
using Zennetia.SyraLor;

namespace GeocodingService
{
    public sealed class Address
    {
        /// <summary>ISO 3166 alpha-2 code of addr:country, or null when the tag is missing.</summary>
        public string Country { get; set; }
        public string Postcode { get; set; }
        public string City { get; set; }
        public string Street { get; set; }
        public string Housenumber { get; set; }
        public LatLon Position { get; set; }
    }

    public sealed class AddressBook
    {
        public List<Address> Addresses { get; } = new List<Address>();

        public static AddressBook Load(string path)
        {
            return new AddressBook(File.ReadAllText(path));
        }

        public AddressBook(string osmXml)
        {
            var document = XDocument.Parse(osmXml);
            // The parser fetches missing relation members online; relations carry no address here.
            document.Root.Elements("relation").Remove();
            var root = new OsmParser().Parse(document.ToString(), null);
            var positions = root.Nodes.ToDictionary(node => "node" + node.Id, node => new LatLon(node.Lat, node.Lon));
            foreach (var way in root.Ways.Where(way => way.Nodes.Count > 0))
            {
                positions["way" + way.Id] = new LatLon(way.Nodes.Average(node => node.Lat), way.Nodes.Average(node => node.Lon));
            }

            foreach (var element in document.Root.Elements())
            {
                var tags = new Dictionary<string, string>();
                foreach (var tag in element.Elements("tag"))
                {
                    tags[(string)tag.Attribute("k")] = ((string)tag.Attribute("v") ?? "").Trim();
                }

                if (tags.ContainsKey("addr:street") && tags.ContainsKey("addr:housenumber")
                    && positions.TryGetValue(element.Name.LocalName + (string)element.Attribute("id"), out var position))
                {
                    tags.TryGetValue("addr:country", out var country);
                    tags.TryGetValue("addr:postcode", out var postcode);
                    tags.TryGetValue("addr:city", out var city);
                    Addresses.Add(new Address { Country = country?.ToUpperInvariant(), Postcode = postcode, City = city, Street = tags["addr:street"], Housenumber = tags["addr:housenumber"], Position = position });
                }
            }
        }

        /// <summary>
        /// The address with these parts (compared without case, around blanks); an address without
        /// addr:country lies in any country.
        /// </summary>
        public Address Find(string country, string postcode, string city, string street, string housenumber)
        {
            return Addresses.FirstOrDefault(a => (a.Country == null || Same(a.Country, country)) && Same(a.Postcode, postcode)
                && Same(a.City, city) && Same(a.Street, street) && Same(a.Housenumber, housenumber));
        }

        /// <summary>
        /// The address whose street and house number the search term names, every other word of the term
        /// being a word of its postcode or city (without case; words apart by blanks and commas), e.g.
        /// "Stephansplatz 1, 1010 Wien" or, as the collection point list asks, "Hauptstraße 5, Köln".
        /// </summary>
        public Address Find(string searchTerm)
        {
            var words = Words(searchTerm);
            return Addresses.FirstOrDefault(a => !Words(a.Street + " " + a.Housenumber).Except(words).Any()
                && !words.Except(Words(string.Join(" ", a.Street, a.Housenumber, a.Postcode, a.City))).Any());
        }

        /// <summary>Keeps the address in place of the one with the same parts.</summary>
        public void Save(Address address)
        {
            Addresses.Remove(Find(address.Country, address.Postcode, address.City, address.Street, address.Housenumber));
            Addresses.Insert(0, address);
        }

        /// <summary>The nearest address to the position, or null without addresses.</summary>
        public Address Nearest(LatLon position, out double distanceInMeters)
        {
            var nearest = Addresses.OrderBy(a => a.Position.DistanceTo(position, DistanceUnit.METERS)).FirstOrDefault();
            distanceInMeters = nearest?.Position.DistanceTo(position, DistanceUnit.METERS) ?? double.PositiveInfinity;
            return nearest;
        }

        private static string[] Words(string text)
        {
            return (text ?? "").ToUpperInvariant().Split(new[] { ' ', ',' }, StringSplitOptions.RemoveEmptyEntries);
        }

        private static bool Same(string a, string b)
        {
            return string.Equals((a ?? "").Trim(), (b ?? "").Trim(), StringComparison.OrdinalIgnoreCase);
        }
    }
}
