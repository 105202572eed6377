using System;
using System.Collections.Generic;
using System.Linq;

using Zennetia.SyraLor;

using zalnetec.awm.Geographic.Addresses;

using Zalnetec.Library.Extensions;

namespace zalnetec.awm.Geographic.Addresses
{
    /// <summary>
    /// Allows to do operations on groups of AddressInformation.
    /// This may be useful if the operation is not specific to the address but
    /// has a general purpose.
    /// </summary>
    public class AddressHelper
    {
        /// <summary>
        /// Create the most common counties used for the searching.
        /// </summary>
        public Dictionary<Country, int> GetMapOfCountries(IEnumerable<Address> addresses)
        {
            Dictionary<Country, int> resultMap = new Dictionary<Country, int>();
            foreach (Address address in addresses)
            {
                // Every address is counted, so one entry per distinct country is created,
                // including Country.Unknown.
                if (resultMap.ContainsKey(address.Country) == false)
                {
                    resultMap.Add(address.Country, 0);
                }

                resultMap[address.Country]++;
            }

            return resultMap;
        }

        /// <summary>
        /// Create the most common street names with their usage count.
        /// </summary>
        public Dictionary<string, int> GetMapOfStreetNames(IEnumerable<Address> addresses)
        {
            Dictionary<string, int> resultMap = new Dictionary<string, int>();
            foreach (Address address in addresses)
            {
                // Multi-part names are joined with single spaces; addresses whose joined name is
                // empty are not counted.
                string name = string.Join(" ", address.Names);
                if (string.IsNullOrEmpty(name) == false)
                {
                    if (resultMap.ContainsKey(name) == false)
                    {
                        resultMap.Add(name, 0);
                    }

                    resultMap[name]++;
                }
            }

            return resultMap;
        }

        // Create the most used cities
        public Dictionary<string, int> GetMapOfCities(IEnumerable<Address> addresses)
        {
            Dictionary<string, int> resultMap = new Dictionary<string, int>();
            foreach (Address address in addresses)
            {
                // A null City throws here as a dictionary key; empty cities are counted under the
                // empty string.
                if (resultMap.ContainsKey(address.City) == false)
                {
                    resultMap.Add(address.City, 0);
                }

                resultMap[address.City]++;
            }

            return resultMap;
        }

        // Create the most used zipcodes
        public Dictionary<string, int> GetMapOfZipcodes(IEnumerable<Address> addresses)
        {
            Dictionary<string, int> resultMap = new Dictionary<string, int>();
            foreach (Address address in addresses)
            {
                if (string.IsNullOrEmpty(address.PostalCode) == false)
                {
                    if (resultMap.ContainsKey(address.PostalCode) == false)
                    {
                        resultMap.Add(address.PostalCode, 0);
                    }

                    resultMap[address.PostalCode]++;
                }
            }

            return resultMap;
        }

        /// <summary>
        /// Gets the one specific entry of the map whith has been used the most.
        /// </summary>
        public T GetMaximumOccurenceValue<T>(Dictionary<T, int> map)
        {
            // Find the entry with the most usage count
            T candidate = default(T);
            // Starting at int.MinValue lets any count win; an empty map returns default(T).
            int maximum = int.MinValue;

            foreach (KeyValuePair<T, int> entry in map)
            {
                // With ">=" a tie goes to the entry enumerated last, not the first one found.
                if (entry.Value >= maximum)
                {
                    maximum = entry.Value;
                    candidate = entry.Key;
                }
            }

            return candidate;
        }

        /// <summary>
        /// Corrects the street name if it's wrongly spelled.
        /// </summary>
        /// <remarks>
        /// Beispiel: In der Schweiz wird nicht "strasse" oder "straße" geschrieben, sondern sie kennen nur "strasse".
        /// </remarks>
        public void AutoCorrectWritingStyleForCulture(AddressInformation address, string countryCode)
        {
            // Codes are compared case-sensitively, so "ch" or "de" leaves the street unchanged.
            if (countryCode == "CH")
            {
                // Switzerland doesn't know the "ß" character
                address.Street = address.Street.Replace("ß", "ss");
            }
            else if (countryCode == "DE" || countryCode == "AT")
            {
                // In Germany and Austria it's written as "straße" at the end of a street name, so "strasse" is corrected
                address.Street = address.Street.Replace("strasse", "straße").Replace("Strasse", "Straße");
            }
        }

        /// <summary>
        /// Calculates the similarity of the given text compared to all candidates and replies
        /// with a list of these candidates, sorted by the least difference to the given text.
        /// </summary>
        public IReadOnlyCollection<TextSimilarity> GetTextSimilarities(string currentWriting, IReadOnlyCollection<string> candidates)
        {
            List<TextSimilarity> similarities = new List<TextSimilarity>();
            foreach (string candidate in candidates)
            {
                similarities.Add(new TextSimilarity()
                {
                    Similarity = candidate.DamerauLevenshteinSimilarity(currentWriting),
                    Text = candidate
                });
            }

            // Sorted descending by Similarity, so the closest candidate comes first when the
            // value is higher for closer text.
            return similarities.OrderByDescending(x => x.Similarity).ToList();
        }

        /// <summary>
        /// Takes a text including street and housenumber and splits it into both.
        /// </summary>
        /// <param name="mixedText">A text containing a street name followed by a housenumber.</param>
        public string[] SplitIntoStreetAndHousenumber(string mixedText)
        {
            string[] separate = new string[2];
            separate[0] = "";
            separate[1] = "";
            // Everything before the first digit becomes the street, trailing space included;
            // "Hauptstraße 12a" gives "Hauptstraße " and "12a". Text without a digit yields an
            // empty housenumber.
            for (int i = 0; i < mixedText.Length; i++)
            {
                if (Char.IsDigit(mixedText[i]))
                {
                    separate[1] = mixedText.Substring(i);
                    break;
                }
                else
                {
                    separate[0] += mixedText[i].ToString();
                }
            }
            return separate;
        }

        /// <summary>
        /// POD for Address Text Similarity information.
        /// </summary>
        public class TextSimilarity
        {
            public string Text { get; set; }
            public double Similarity { get; set; }
        }
    }
}
