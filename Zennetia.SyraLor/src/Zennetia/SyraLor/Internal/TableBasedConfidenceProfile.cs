/*
 * Builds a confidence-scoring table from text lines of the form name,value,value,..., where the
 * value at position i is the score for ConfidencePart i and -1 marks a part the rule does not
 * touch. The public constructor reads an embedded resource into lines and parses each line into a
 * name and an integer row. For each name it stores only the kept (part, score) pairs, and the same
 * pass records the highest score any row gives each part as the perfect confidence. Lookups return
 * these pairs by rule name; a few methods first scale them by edit distance or map distance.
 * toIntArray and fromIntArray flatten the table to one integer array and rebuild it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zennetia.SyraLor.Util;
using System.Reflection;

namespace Zennetia.SyraLor.Internal
{
    public class TableBasedConfidenceProfile : IConfidenceProfile
    {
        /// <summary>
        /// Loads the default table from the executing assembly's manifest resources; the
        /// constructors chain from stream to lines to parsed rows, and only the last one has a
        /// body.
        /// </summary>
        public TableBasedConfidenceProfile() :
            this(Assembly.GetExecutingAssembly().GetManifestResourceStream("Zennetia.SyraLor.USA.defaultConfidenceProfile.txt"))
        { }

        internal TableBasedConfidenceProfile(Stream defaultProfileStream) :
            this(loadConfidenceProfileStreamToStrings(defaultProfileStream))
        { }

        private TableBasedConfidenceProfile(string[] strings) :
            this(strings.ConvertAll(s =>
                                        {
                                            // Lines are split on commas with no trimming or
                                            // quoting, so int.Parse throws FormatException on any
                                            // value cell that is not an integer.
                                            var all = s.Split(',');
                                            var profileName = all[0];
                                            var profile =
                                                all.Tail().ConvertAll(c => int.Parse(
                                                                               c));
                                            return new Pair<string, int[]>(profileName, profile);
                                        }))

        {
        }

        /// <summary>
        /// Maps each rule name to its kept (part, score) pairs in column order; a later line with
        /// an already-seen name replaces the earlier entry.
        /// </summary>
        private readonly Dictionary<string, Pair<ConfidencePart, int>[]> profiles = new Dictionary<string, Pair<ConfidencePart, int>[]>();
        /// <summary>
        /// Per-part maximum over all rows, filled during construction; a part that no row scores
        /// stays at the indexer's default of 0.
        /// </summary>
        private ConfidenceDetails perfect = new ConfidenceDetails();

        /// <summary>
        /// Exposes the live dictionary, so changes made through it alter every later lookup.
        /// </summary>
        internal Dictionary<string, Pair<ConfidencePart, int>[]> Rules
        {
            get { return profiles; }
        }

        private TableBasedConfidenceProfile(Pair<string, int[]>[] profiles)
        {
            foreach (var nameAndPenalties in profiles)
            {
                var penalties_array = new List<Pair<ConfidencePart, int>>();
                for (int i = 0; i < nameAndPenalties.second.Length; i++)
                {
                    // Negative cells are skipped, so -1 leaves the part out of this rule and out
                    // of the perfect maximum.
                    if (nameAndPenalties.second[i] > -1)
                    {
                        // Keeps the largest score seen for this part across rows: if one row gives
                        // name 30 and another gives 20, perfect name becomes 30.
                        if (perfect[(ConfidencePart) i] < nameAndPenalties.second[i])
                        {
                            perfect[(ConfidencePart) i] = nameAndPenalties.second[i];
                        }
                        penalties_array.Add(
                            new Pair<ConfidencePart, int>((ConfidencePart) i,
                                                          nameAndPenalties.second[i]));
                    }
                }
                this.profiles[nameAndPenalties.first] = penalties_array.ToArray();
            }
        }

        /// <summary>
        /// Lays the table out as one block of parts.Length cells per rule, in the order the
        /// dictionary enumerates its values. With 3 parts, a rule at position 1 that scores part 2
        /// as 15 writes arr[1*3+2] = arr[5] = 15.
        /// </summary>
        public static int[] toIntArray(TableBasedConfidenceProfile tbcp)
        {
            var parts = NativeInterop.EnumParser<System.Enum>.AllVals<ConfidencePart>().ToArray();
            int[] arr = new int[tbcp.profiles.Count*parts.Length];
            // Pre-filling with -1 makes omitted parts read back as skipped when a block is parsed
            // again.
            arr.SetAllTo(-1);
            var conf = tbcp.profiles.Values.ToArray();
            for (int i = 0; i < conf.Length; i++)
            {
                foreach (var pair in conf[i])
                {
                    arr[i*parts.Length + ((int) pair.first)] = pair.second;
                }
            }
            return arr;
        }

        /// <summary>
        /// Reverses toIntArray: rule names come from a freshly loaded default profile, taken in its
        /// dictionary order, and block i of the array is paired with the default profile's i-th
        /// name. The array must therefore follow that same name order.
        /// </summary>
        public static TableBasedConfidenceProfile fromIntArray(int[] array)
        {
            var profile = new TableBasedConfidenceProfile();
            var parts = NativeInterop.EnumParser<System.Enum>.AllVals<ConfidencePart>().ToArray();
            var nameToConf = profile.profiles.ToArray();
            var list = new List<string>();
            for (int i = 0; i < nameToConf.Length; i++)
            {
                var nameToConfItem = nameToConf[i];
                int[] dest = array.SubArray(i*parts.Length, parts.Length);
                // Each block is turned back into a text line so that the parsing constructor
                // rebuilds the rules and recomputes the perfect maximum from the new values.
                list.Add(nameToConfItem.Key + "," + string.Join(",", dest.ConvertAll(Convert.ToString)));
            }
            return new TableBasedConfidenceProfile(list.ToArray());
        }


        private static string[] loadConfidenceProfileStreamToStrings(
            Stream defaultProfileStream)
        {
            // Disposing the reader also disposes the stream it wraps, so the caller cannot reuse
            // that stream afterwards.
            using (StreamReader sr = new StreamReader(defaultProfileStream))
            {
                List<string> strings = new List<string>();
                while (!sr.EndOfStream)
                {
                    strings.Add(sr.ReadLine());
                }
                return strings.ToArray();
            }
        }

        /// <summary>
        /// Each lookup returns the stored array itself, not a copy, and throws KeyNotFoundException
        /// if the table has no row with exactly that name.
        /// </summary>
        public Pair<ConfidencePart, int>[] PrefixAbsenceImplies()
        {
            return profiles["PrefixAbsenceImplies"];
        }

        public Pair<ConfidencePart, int>[] TypBefAbsenceImplies()
        {
            return profiles["TypBefAbsenceImplies"];
        }

        public Pair<ConfidencePart, int>[] NameAbsenceImplies()
        {
            return profiles["NameAbsenceImplies"];
        }

        public Pair<ConfidencePart, int>[] TypAftAbsenceImplies()
        {
            return profiles["TypAftAbsenceImplies"];
        }

        public Pair<ConfidencePart, int>[] SuffixAbsenceImplies()
        {
            return profiles["SuffixAbsenceImplies"];
        }

        public Pair<ConfidencePart, int>[] CityAbsenceImplies()
        {
            return profiles["CityAbsenceImplies"];
        }

        public Pair<ConfidencePart, int>[] RegionAbsenceImplies()
        {
            return profiles["RegionAbsenceImplies"];
        }

        public Pair<ConfidencePart, int>[] PostcodeAbsenceImplies()
        {
            return profiles["PostcodeAbsenceImplies"];
        }

        public Pair<ConfidencePart, int>[] NumberAbsenceImplies()
        {
            return profiles["NumberAbsenceImplies"];
        }

        public Pair<ConfidencePart, int>[] SubregionAbsenceImplies()
        {
            return profiles["SubregionAbsenceImplies"];
        }

        /// <summary>
        /// Returns the shared instance, so writing through its indexer changes GoodScore and the
        /// suburb distance scaling.
        /// </summary>
        public ConfidenceDetails PerfectConfidence
        {
            get { return perfect; }
        }

        /// <summary>
        /// A fixed ratio that is not read from the table.
        /// </summary>
        public double ConsiderThreshold
        {
            get { return 0.65; }
        }

        /// <summary>
        /// Integer arithmetic gives 94% of the perfect total, rounded down: a total of 205 gives
        /// 9635/50 = 192.
        /// </summary>
        public int GoodScore
        {
            get { return (47*perfect.TotalScore)/50; }
        }

        public Pair<ConfidencePart, int>[] PrefixMatch()
        {
            return profiles["PrefixMatch"];
        }
        public Pair<ConfidencePart, int>[] TypBefMatch()
        {
            return profiles["TypBefMatch"];
        }
        public Pair<ConfidencePart, int>[] NameMatch()
        {
            return profiles["NameMatch"];
        }
        public Pair<ConfidencePart, int>[] TypAftMatch()
        {
            return profiles["TypAftMatch"];
        }
        public Pair<ConfidencePart, int>[] SuffixMatch()
        {
            return profiles["SuffixMatch"];
        }
        public Pair<ConfidencePart, int>[] CityMatch()
        {
            return profiles["CityMatch"];
        }
        public Pair<ConfidencePart, int>[] RegionMatch()
        {
            return profiles["RegionMatch"];
        }
        public Pair<ConfidencePart, int>[] PostcodeEntirelyMatch()
        {
            return profiles["PostcodeEntirelyMatch"];
        }
        public Pair<ConfidencePart, int>[] NumberMatch()
        {
            return profiles["NumberMatch"];
        }
        public Pair<ConfidencePart, int>[] SubregionMatch()
        {
            return profiles["SubregionMatch"];
        }
        public Pair<ConfidencePart, int>[] StateMatch()
        {
            return profiles["StateMatch"];
        }

        /// <summary>
        /// Scales the SuburbEditDistances rule by how close the distances come on average, measured
        /// against the perfect subregion score.
        /// </summary>
        public Pair<ConfidencePart, int>[] SuburbEditDistances(int[] dists)
        {
            List<int> absoluteDifferences = new List<int>();
            foreach (int dist in dists)
            {
                // A distance larger than the perfect subregion score counts as zero closeness
                // rather than a negative value.
                if (dist > perfect[ConfidencePart.subregion])
                {
                    absoluteDifferences.Add(0);                    
                }
                else
                {
                    absoluteDifferences.Add(
                        perfect[ConfidencePart.subregion] - dist);
                }
            }

            int total = 0;
            absoluteDifferences.ForEach(v => total += v);

            // Integer division floors the average, and an empty dists array makes this division
            // throw DivideByZeroException.
            int average = total / absoluteDifferences.Count;
            
            // With a perfect subregion of 8 and dists {2, 12}, closeness is 6 and 0, the average
            // is 3 and the multiplier is 0.375, so a rule score of 16 becomes 6.
            double penaltyMultiplier =
                ((double) average) / perfect[ConfidencePart.subregion];
            // The cast to int truncates each scaled score toward zero.
            return profiles["SuburbEditDistances"].ConvertAll(
                c => new Pair<ConfidencePart, int>(
                         c.first,
                         (int) (c.second * penaltyMultiplier)));
        }

        public Pair<ConfidencePart, int>[] SuburbMisparsedAsCity()
        {
            return profiles["SuburbMisparsedAsCity"];
        }

        public Pair<ConfidencePart, int>[] SearchedNumIsNotInRange()
        {
            return profiles["SearchedNumIsNotInRange"];
        }

        public Pair<ConfidencePart, int>[] SearchedNumButNoRange()
        {
            return profiles["SearchedNumButNoRange"];
        }

        public Pair<ConfidencePart, int>[] SearchedNumButStripped()
        {
            return profiles["SearchedNumButStripped"];
        }

        public Pair<ConfidencePart, int>[] TypeBefAndAftAreSwapped()
        {
            return profiles["TypeBefAndAftAreSwapped"];
        }

        /// <summary>
        /// For a distance of at most three edits, each rule score is reduced by the distance
        /// itself, so city 12 with dist 2 gives 10. A negative distance also passes this test and
        /// raises the scores.
        /// </summary>
        public Pair<ConfidencePart, int>[] CityEditDistance(int dist)
        {
            int localDist = dist;
            if (localDist <= 3)
            {
                return profiles["CityEditDistance"].ConvertAll(
                    c =>
                    {
                        return new Pair<ConfidencePart, int>(
                            c.first, c.second - localDist);
                    });
            }
            else
            {
                // Beyond three edits, the rule's pairs are replaced by a single zero city score.
                return new[]
                           {
                               new Pair<ConfidencePart, int>(
                                   ConfidencePart.city, 0)
                           };
            }
        }

        /// <summary>
        /// Picks one of five distance bands by upper bound, so 25 km selects CityGeoDistance30.
        /// Distances of 300 km or more, and NaN (which fails every comparison), give a single zero
        /// city score.
        /// </summary>
        public Pair<ConfidencePart, int>[] CityGeoDistance(double kms)
        {
            if (kms < 1)
            {
                return profiles["CityGeoDistance"];
            }
            else if (kms < 10)
            {
                return profiles["CityGeoDistance10"];
            }
            else if (kms < 30)
            {
                return profiles["CityGeoDistance30"];
            }
            else if (kms < 100)
            {
                return profiles["CityGeoDistance100"];
            }
            else if (kms < 300)
            {
                return profiles["CityGeoDistance300"];
            }
            else
            {
                return new[]
                           {
                               new Pair<ConfidencePart, int>(
                                   ConfidencePart.city, 0)
                           };
            }
        }

        public Pair<ConfidencePart, int>[] PCPrefixOnlyMatch()
        {
            return profiles["PCPrefixOnlyMatch"];
        }

        public Pair<ConfidencePart, int>[] PCSuffixOnlyMatch()
        {
            return profiles["PCSuffixOnlyMatch"];
        }

        public Pair<ConfidencePart, int>[] CitySoundexMatches()
        {
            return profiles["CitySoundexMatches"];
        }

        public Pair<ConfidencePart, int>[] CityFirstTwoLettersMatch()
        {
            return profiles["CityFirstTwoLettersMatch"];
        }

        public Pair<ConfidencePart, int>[] CityFirstLetterMatches()
        {
            return profiles["CityFirstLetterMatches"];
        }

        public Pair<ConfidencePart, int>[] HighwayNumberMatches()
        {
            return profiles["HighwayNumberMatches"];
        }

        public Pair<ConfidencePart, int>[] HighwayFeatureNotKnown()
        {
            return profiles["HighwayFeatureNotKnown"];
        }

        public Pair<ConfidencePart, int>[]
            HighwayFeatureIsKnownAndPrefixIsCorrect()
        {
            return profiles["HighwayFeatureIsKnownAndPrefixIsCorrect"];
        }

        public Pair<ConfidencePart, int>[]
            HighwayFeatureIsKnownAndNameIsCorrect()
        {
            return profiles["HighwayFeatureIsKnownAndNameIsCorrect"];
        }

        public Pair<ConfidencePart, int>[] HighwayFeatureIsCompletelyMatching()
        {
            return profiles["HighwayFeatureIsCompletelyMatching"];
        }

        public Pair<ConfidencePart, int>[] HighwayTypeMatches()
        {
            return profiles["HighwayTypeMatches"];
        }

        public Pair<ConfidencePart, int>[] NameIsNumberAndMatches()
        {
            return profiles["NameIsNumberAndMatches"];
        }

        /// <summary>
        /// Accepted only while the distance is under 49% of the name length.
        /// </summary>
        public Pair<ConfidencePart, int>[] NameEditDistance(int dist, int nameLength)
        {
            return nameEditDistanceMain(dist, nameLength, "NameEditDistance", 0.49);
        }

        /// <summary>
        /// Scales each rule score by the share of the name left unchanged: dist 1 on a 4-letter
        /// name gives ratio 0.25, so a score of 20 becomes (int)(20*0.75) = 15. A negative
        /// distance, a ratio at or above the cutoff, or a name length of 0 all give a single zero
        /// name score, because 0 length makes the double ratio NaN or infinity and the comparison
        /// fails.
        /// </summary>
        private Pair<ConfidencePart, int>[] nameEditDistanceMain(int dist, int nameLength, string profileName, double multiIfMoreThan)
        {
			int localDist = dist;
			int localNameLength = nameLength;
            if (localDist >= 0 &&
                (((double) localDist)/localNameLength) < multiIfMoreThan)
            {
                return profiles[profileName].ConvertAll(
                    c =>
                    {
                        return new Pair<ConfidencePart, int>(
                            c.first, (int) (c.second*
                                            (1 - (((double) localDist)
                                                  /localNameLength))));
                    });
            }
            else
            {
                return new[]
                           {
                               new Pair<ConfidencePart, int>(
                                   ConfidencePart.name, 0)
                           };
            }
        }


        public Pair<ConfidencePart, int>[] NameContainsTypAft()
        {
            return profiles["NameContainsTypAft"];
        }

        public Pair<ConfidencePart, int>[]
            NameContainsTypAftAndTypAftNotCorrect()
        {
            return profiles["NameContainsTypAftAndTypAftNotCorrect"];
        }

        public Pair<ConfidencePart, int>[] PartOfNameSplitIntoTypAft()
        {
            return profiles["PartOfNameSplitIntoTypAft"];
        }

        public Pair<ConfidencePart, int>[] NameIsSubstringOfStreet()
        {
            return profiles["NameIsSubstringOfStreet"];
        }

        public Pair<ConfidencePart, int>[] NameDeSpacedDistance(int dist, int nameLength)
        {
            // The cutoff is stricter here: a ratio of exactly 0.20 already falls to the zero name
            // score.
            return nameEditDistanceMain(dist, nameLength, "NameDeSpacedDistance", 0.20);
        }

        public Pair<ConfidencePart, int>[] PostcodePrefixMatches()
        {
            return profiles["PostcodePrefixMatches"];
        }

        public Pair<ConfidencePart, int>[] PostcodeFirstThreeLettersMatch()
        {
            return profiles["PostcodeFirstThreeLettersMatch"];
        }

        /// <summary>
        /// As with the other fixed lookups, the name must match a table row exactly, including
        /// case.
        /// </summary>
        public Pair<ConfidencePart, int>[] CityAndNameIsCorrectButPrefixNoMatch
            ()
        {
            return profiles["CityAndNameIsCorrectButPrefixNoMatch"];
        }

        public Pair<ConfidencePart, int>[] CityFails()
        {
            return profiles["CityFails"];
        }

        public Pair<ConfidencePart, int>[] SuffixAbsentButAbsenceImplies()
        {
            return profiles["SuffixAbsentButAbsenceImplies"];
        }

        public Pair<ConfidencePart, int>[] ReconstructedAddressIsTheSameAsInput()
        {
            return profiles["ReconstructedAddressIsTheSameAsInput"];
        }
    }
}
