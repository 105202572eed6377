/*
 * Defines the tables for address confidence. ConfidencePart names the address components.
 * IConfidenceProfile maps each match, absence or mismatch condition to an array of part and
 * integer pairs, and adds a perfect baseline, a consider threshold and a good-score cut-off.
 * IConfidenceProfileProvider supplies one profile, so callers ask the provider and never pick an
 * implementation themselves.
 */
namespace Zennetia.SyraLor.Internal
{
    public enum ConfidencePart
    {
        /// <summary>
        /// Values run from num = 0 to subregion = 9; these ten parts are what the returned pairs
        /// refer to.
        /// </summary>
        num,
        TypeBefore,
        pref,
        name,
        suff,
        TypeAfter,
        city,
        region,
        postcode,
        subregion
    }

    public interface IConfidenceProfile
    {
        ConfidenceDetails PerfectConfidence { get; }

        double ConsiderThreshold { get; }
        int GoodScore { get; }

        /// <summary>
        /// The ten Absence methods take no input and map one-to-one onto the ten ConfidencePart
        /// members, with Number for num and TypBef and TypAft for the type parts.
        /// </summary>
        Pair<ConfidencePart, int>[] PrefixAbsenceImplies();
        Pair<ConfidencePart, int>[] TypBefAbsenceImplies();
        Pair<ConfidencePart, int>[] NameAbsenceImplies();
        Pair<ConfidencePart, int>[] TypAftAbsenceImplies();
        Pair<ConfidencePart, int>[] SuffixAbsenceImplies();
        Pair<ConfidencePart, int>[] CityAbsenceImplies();
        Pair<ConfidencePart, int>[] RegionAbsenceImplies();
        Pair<ConfidencePart, int>[] PostcodeAbsenceImplies();
        Pair<ConfidencePart, int>[] NumberAbsenceImplies();
        Pair<ConfidencePart, int>[] SubregionAbsenceImplies();

        /// <summary>
        /// There are eleven Match methods; StateMatch has no ConfidencePart of its own, and
        /// PostcodeEntirelyMatch covers postcode, while PCPrefixOnlyMatch and PostcodePrefixMatches
        /// below handle partial postcode hits.
        /// </summary>
        Pair<ConfidencePart, int>[] PrefixMatch();
        Pair<ConfidencePart, int>[] TypBefMatch();
        Pair<ConfidencePart, int>[] NameMatch();
        Pair<ConfidencePart, int>[] TypAftMatch();
        Pair<ConfidencePart, int>[] SuffixMatch();
        Pair<ConfidencePart, int>[] CityMatch();
        Pair<ConfidencePart, int>[] RegionMatch();
        Pair<ConfidencePart, int>[] PostcodeEntirelyMatch();
        Pair<ConfidencePart, int>[] NumberMatch();
        Pair<ConfidencePart, int>[] SubregionMatch();
        Pair<ConfidencePart, int>[] StateMatch();

        /// <summary>
        /// Only five methods take input (edit distances, a distance in kilometres, or a name
        /// length), so a profile can return different pairs depending on how large a mismatch is.
        /// </summary>
        Pair<ConfidencePart, int>[] SuburbEditDistances(int[] dists);
        Pair<ConfidencePart, int>[] SuburbMisparsedAsCity();
        Pair<ConfidencePart, int>[] SearchedNumIsNotInRange();
        Pair<ConfidencePart, int>[] SearchedNumButNoRange();
        Pair<ConfidencePart, int>[] SearchedNumButStripped();
        Pair<ConfidencePart, int>[] TypeBefAndAftAreSwapped();
        Pair<ConfidencePart, int>[] CityEditDistance(int dist);
        Pair<ConfidencePart, int>[] CityGeoDistance(double kms);
        Pair<ConfidencePart, int>[] PCPrefixOnlyMatch();
        Pair<ConfidencePart, int>[] CitySoundexMatches();
        Pair<ConfidencePart, int>[] CityFirstTwoLettersMatch();
        Pair<ConfidencePart, int>[] CityFirstLetterMatches();
        Pair<ConfidencePart, int>[] HighwayNumberMatches();
        Pair<ConfidencePart, int>[] HighwayFeatureNotKnown();
        Pair<ConfidencePart, int>[] HighwayFeatureIsKnownAndPrefixIsCorrect();
        Pair<ConfidencePart, int>[] HighwayFeatureIsKnownAndNameIsCorrect();
        Pair<ConfidencePart, int>[] HighwayFeatureIsCompletelyMatching();
        Pair<ConfidencePart, int>[] HighwayTypeMatches();
        Pair<ConfidencePart, int>[] NameIsNumberAndMatches();
        /// <summary>
        /// nameLength lets the same edit distance count differently for short and long names, for
        /// example 2 edits on a 4-letter name against a 20-letter one.
        /// </summary>
        Pair<ConfidencePart, int>[] NameEditDistance(int dist, int nameLength);
        Pair<ConfidencePart, int>[] NameContainsTypAft();
        Pair<ConfidencePart, int>[] NameContainsTypAftAndTypAftNotCorrect();
        Pair<ConfidencePart, int>[] PartOfNameSplitIntoTypAft();
        Pair<ConfidencePart, int>[] NameIsSubstringOfStreet();
        Pair<ConfidencePart, int>[] NameDeSpacedDistance(int dist, int nameLength);
        Pair<ConfidencePart, int>[] PostcodePrefixMatches();
        Pair<ConfidencePart, int>[] PostcodeFirstThreeLettersMatch();
        Pair<ConfidencePart, int>[] CityAndNameIsCorrectButPrefixNoMatch();
        Pair<ConfidencePart, int>[] CityFails();
        Pair<ConfidencePart, int>[] SuffixAbsentButAbsenceImplies();
        Pair<ConfidencePart, int>[] ReconstructedAddressIsTheSameAsInput();
    }

    public interface IConfidenceProfileProvider
    {
        IConfidenceProfile ConfidenceProfile { get; }
    }
}
