/*
 * Moves a rough coordinate onto the street named in an address and rates how well the match holds.
 * Either constructor first parses its input into a positive integer street number and a normalized
 * street name. It then finds named streets in a box around the point and reverse-geocodes the
 * country. Each street's names are scored by edit distance against country-specific spellings, and
 * ties are broken by distance to the point. Native routines compute the corrected location, the
 * intersection and a link id used for the confidence rating. A failed step stores text in
 * FailureReason and leaves the points empty.
 */
using System;
using System.Text.RegularExpressions;
using NativeInterop;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Repositories;
using Zennetia.SyraLor.Util;
using Zennetia.SyraLor.Concurrency;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// Result object whose four serialized properties are filled once, by one of the internal
    /// constructors.
    /// </summary>
    [JSONSerializable]
    public class CorrectedLocation
    {
        /// <summary>
        /// Search margin in meters, converted to degrees before it inflates the box around the
        /// tentative location.
        /// </summary>
        private const double CandidateSearchAreaInMeters = 200D;

        /// <summary>
        /// Absolute caps on the best name's edit distance for near and vague matches; each cap is
        /// combined with a length-relative cap below.
        /// </summary>
        private const int MaxEditDistanceForNearMatch = 3;
        private const int MaxEditDistanceForVagueMatch = 5;

        /// <summary>
        /// Fractions of the parsed street name's length: a near match must also stay within 20% of
        /// it, a vague match within half of it rounded up.
        /// </summary>
        private const double MaxEditDistancePercentageForNearMatch = 0.2D;
        private const double MaxEditDistancePercentageForVagueMatch = 0.5D;

        /// <summary>
        /// Edit distance reported for identical names; reaching it also ends the possibility search
        /// early.
        /// </summary>
        private const int ExactNameMatch = 0;

        /// <summary>
        /// Failure messages stored in FailureReason, each naming the step that stopped the
        /// correction.
        /// </summary>
        private const string NullAddress = "Parameter \"address\" must not be null.";
        private const string EmptyAddress = "Parameter \"address\" must not be empty.";
        private const string NoValidStreetNumberInAddress = "Parameter \"address\" did not contain a valid street number.";
        private const string NoValidStreetNameInAddress = "Parameter \"address\" did not contain a valid street name.";
        private const string InvalidLocation = "Parameter \"location\" was not a valid LatLon.";
        private const string NullStreetNumber = "Parameter \"streetNumber\" must not be null.";
        private const string EmptyStreetNumber = "Parameter \"streetNumber\" must not be empty.";
        private const string StreetNumberNotAnInteger = "Provided street number is not an integer.";
        private const string StreetNumberNotGreaterThanZero = "Provided street number is not greater than zero.";
        private const string NullStreetName = "Parameter \"street\" must not be null.";
        private const string EmptyStreetName = "Parameter \"street\" must not be empty.";

        private const string NoStreetDataFound = "No street data found for specified location.";
        private const string NoMatchingStreetFound = "Failed to find a matching street for this location + address combination.";
        private const string SideOfStreetDataUnavailable = "Target street number was not found on the street matching the provided address.";

        private const string NoConfidenceInResult = "No confidence in the corrected location.";

        /// <summary>
        /// Best candidate so far while scanning; the max-value defaults let any candidate with a
        /// finite name distance replace the empty start.
        /// </summary>
        private class StreetMatch
        {
            public Street Street = null;
            public int EditDistance = int.MaxValue;
            public ulong ClosestLinkId = 0;
            public long DistanceToCandidate = long.MaxValue;
        }

        /// <summary>
        /// Points and confidence passed from the candidate step to SetCorrectedLocation; its
        /// defaults are the empty result returned when a step fails.
        /// </summary>
        private class CorrectedResult
        {
            public LatLon Location
            {
                get; set;
            }

            public LatLon Intersection
            {
                get; set;
            }

            public ConfidenceLevel ConfidenceLevel
            {
                get; set;
            }

            public CorrectedResult()
            {
                Location = LatLon.Empty;
                Intersection = LatLon.Empty;
                ConfidenceLevel = ConfidenceLevel.None;
            }
        }

        /// <summary>
        /// Captures a leading run of digits with optional letters, which must be followed by
        /// whitespace. For "42 Oak Road, Town" the group is "42", while "42" alone or "Oak Road 42"
        /// yields no group. Letters are captured too, so "12a Elm St" yields "12a", which the
        /// integer parse later rejects.
        /// </summary>
        private static readonly Regex __streetNumberRegex = new Regex(@"^\s*(?:(?<streetNumber>\s*[0-9]+[a-z]*)\s)", RegexOptions.IgnoreCase | RegexOptions.Compiled);
        /// <summary>
        /// Takes everything before the first comma, so "Oak Road, Town" gives "Oak Road"; a string
        /// without commas is taken whole.
        /// </summary>
        private static readonly Regex __streetNameRegex = new Regex(@"^\s*(?<streetName>[^,]*)", RegexOptions.Compiled);

        /// <summary>
        /// Both internal constructors chain here, so an instance that fails early still reports
        /// empty points and no confidence.
        /// </summary>
        private CorrectedLocation()
        {
            Intersection = LatLon.Empty;
            Location = LatLon.Empty;
            ConfidenceLevel = ConfidenceLevel.None;
            FailureReason = null;
        }

		/// <summary>
		/// Parses a one-line address and corrects only if parsing succeeded, then stores the last
		/// failure text produced; null means no step reported a failure.
		/// </summary>
		internal CorrectedLocation(LatLon tentativeLocation, string address)
            : this()
        {
            int streetNumberInt = 0;   
            string streetName = null;
			string failureReason = null;
            if (TryParseAddress(tentativeLocation, address, out streetNumberInt, out streetName, out failureReason))
            {
			    SetCorrectedLocation(tentativeLocation, streetNumberInt, streetName, out failureReason);
            }

            FailureReason = failureReason;
        }

        /// <summary>
        /// Same flow as the address constructor, but the number and street arrive already split, so
        /// only the shared validation runs.
        /// </summary>
        internal CorrectedLocation(LatLon tentativeLocation, string streetNumber, string street)
            : this()
        {
            int streetNumberInt = 0;   
            string streetName = null;
			string failureReason = null;
            if (TryParseStreetAndNumber(tentativeLocation, streetNumber, street, out streetNumberInt, out streetName, out failureReason))
            {
		        SetCorrectedLocation(tentativeLocation, streetNumberInt, streetName, out failureReason);
			}

            FailureReason = failureReason;
		}

        /// <summary>
        /// Second point from the native correction; it is set together with Location and stays
        /// Empty unless both points are valid.
        /// </summary>
        [Serialize]
	    public LatLon Intersection
	    {
		    get; set;
		}

        [Serialize]
	    public LatLon Location
	    {
		    get; set;
		}

        [Serialize]
        public ConfidenceLevel ConfidenceLevel
	    {
		    get; set;
		}

        /// <summary>
        /// Holds one of the message constants above when a step failed.
        /// </summary>
        [Serialize]
	    public string FailureReason
	    {
		    get; set;
		}

        /// <summary>
        /// This method tries to extract the components that we need from the provided address.
        /// </summary>
        /// <param name="tentativeLocation">The location to test.</param>
        /// <param name="address">The provided address.</param>
        /// <param name="streetNumberInt">The parsed street number.</param>
        /// <param name="streetName">The parsed street name.</param>
        /// <param name="failureReason">If the corrected location is unsuccessful this will contain a reason.</param>
		private bool TryParseAddress(LatLon tentativeLocation, string address, out int streetNumberInt, out string streetName, out string failureReason)
        {
            // Out values are reset first so that every early return leaves them defined.
            streetNumberInt = 0;   
            streetName = string.Empty;
			failureReason = null;
            
			if (address == null)
            {
                failureReason = NullAddress;
                return false;
            }

            if (address == string.Empty)
            {
                failureReason = EmptyAddress;
                return false;
            }

            // Determine street number.
            Match streetNumberMatch = __streetNumberRegex.Match(address);
            // An unmatched group has an empty Value, so this check also covers a failed match.
            string streetNumber = streetNumberMatch.Groups["streetNumber"].Value;
            if (streetNumber == string.Empty)
            {
                failureReason = NoValidStreetNumberInAddress;
                return false;
            }

            // Strip street number from the address.
            string street = address.Remove(streetNumberMatch.Groups["streetNumber"].Index, streetNumber.Length).Trim();
            if (street == string.Empty)
            {
                failureReason = NoValidStreetNameInAddress;
                return false;
            }

			// Reuses the shared validation, which parses the number and cuts the street name at
			// the first comma.
			return TryParseStreetAndNumber(tentativeLocation, streetNumber, street, out streetNumberInt, out streetName, out failureReason);
        }

		private bool TryParseStreetAndNumber(LatLon tentativeLocation, string streetNumber, string street, out int streetNumberInt, out string streetName, out string failureReason)
        {
            streetNumberInt = 0;   
            streetName = string.Empty;
			failureReason = null;
            
			// Location is checked before the address parts, so an invalid location is reported
			// ahead of any address problem.
			if (!tentativeLocation.IsValid)
            {
                failureReason = InvalidLocation;
				return false;
            }

            // Check street number.
            if (streetNumber == null)
            {
                failureReason = NullStreetNumber;
                return false;
            }
            if (streetNumber == string.Empty)
            {
                failureReason = EmptyStreetNumber;
                return false;
            }
            // int.TryParse rejects suffixes such as "12a" and decimals; a signed value that parses
            // is caught by the positivity check, which the uint cast in GetConfidenceLevel relies
            // on.
            if (!int.TryParse(streetNumber, out streetNumberInt))
            {
                failureReason = StreetNumberNotAnInteger;
                return false;
            }
            if (streetNumberInt <= 0)
            {
                failureReason = StreetNumberNotGreaterThanZero;
                return false;
            }

            // Check street data.
            if (street == null)
            {
                failureReason = NullStreetName;
                return false;
            }

            // Matching later compares this normalized form against normalized candidate names; a
            // name that normalizes to empty is rejected.
            Match streetNameMatch = __streetNameRegex.Match(street);
            streetName = StringUtil.Normalize(streetNameMatch.Groups["streetName"].Value);
            if (streetName == string.Empty)
            {
                failureReason = EmptyStreetName;
                return false;
            }

			return true;
		}

        /// <summary>
        /// Updates the Location and Intersection properties of the CorrectedLocation.
        /// </summary>
        /// <param name="tentativeLocation">The provided tentative location.</param>
        /// <param name="streetNumberInt">The parsed street number.</param>
        /// <param name="streetName">The parsed street name.</param>
        /// <param name="failureReason">If the corrected location is unsuccessful this will contain a reason.</param>
		private void SetCorrectedLocation(LatLon tentativeLocation, int streetNumberInt, string streetName, out string failureReason)
		{
            // Properties are overwritten unconditionally, so a failed candidate step leaves the
            // CorrectedResult defaults in them.
            CorrectedResult candidatePoints = GetCorrectedLocationCandidate(tentativeLocation, streetNumberInt, streetName, out failureReason);

            Location = candidatePoints.Location;
            Intersection = candidatePoints.Intersection;
            ConfidenceLevel = candidatePoints.ConfidenceLevel;
		}

        /// <summary>
        /// Runs name matching, then the native point calculation, then the confidence rating; each
        /// stage runs only if the previous one left failureReason null.
        /// </summary>
        private CorrectedResult GetCorrectedLocationCandidate(LatLon tentativeLocation, int streetNumberInt, string streetName, out string failureReason)
        {
            CorrectedResult candidatePoints = new CorrectedResult();

            StreetMatch matchingCandidate = GetMatchingCandidate(tentativeLocation, streetNumberInt, streetName, out failureReason);
            // A null failure reason is the signal that matchingCandidate is set, since
            // GetMatchingCandidate returns null whenever it sets a reason.
            if (failureReason == null)
            {
                LatLon location, intersection; 
                CalculateCorrectedLocationCandidatePoints(tentativeLocation, streetNumberInt, matchingCandidate.Street.FeatureInfo, out location, out intersection, out failureReason);

                // Both points must be valid. If the native call succeeded but a point is invalid,
                // the result stays empty and no failure reason is set.
                if (location.IsValid && intersection.IsValid && failureReason == null)
                {
                    candidatePoints.Location = location;
                    candidatePoints.Intersection = intersection;
                    candidatePoints.ConfidenceLevel = GetConfidenceLevel(tentativeLocation, streetNumberInt, streetName, matchingCandidate);

                    // If no confidence exists this corrected location is bogus and we should return an empty result with failure reason.
                    if (candidatePoints.ConfidenceLevel == ConfidenceLevel.None)
                    {
                        candidatePoints.Location = LatLon.Empty;
                        candidatePoints.Intersection = LatLon.Empty;
                        failureReason = NoConfidenceInResult;
                    }
                }
            }

            return candidatePoints;
        }

        /// <summary>
        /// Three gates in order: streets nearby, a reverse-geocoded country and a name match. A
        /// missing country reports the same text as having no nearby streets.
        /// </summary>
        private StreetMatch GetMatchingCandidate(LatLon tentativeLocation, int streetNumberInt, string streetName, out string failureReason)
        {
            StreetMatch matchingCandidate;

            Street[] candidates;
            Country searchCountry;            
            if (StreetCandidatesExist(tentativeLocation, out candidates))
            {
                if (TryGetCountry(tentativeLocation, out searchCountry))
                {
                    if (MatchingCandidateExists(candidates, tentativeLocation, streetNumberInt, streetName, searchCountry, out matchingCandidate))
                    {
                        failureReason = null;
                        return matchingCandidate;
                    }
                    else
                    {
                        failureReason = NoMatchingStreetFound;
                    }
                }
                else
                {
                    failureReason = NoStreetDataFound;
                }
            }
            else
            {
                failureReason = NoStreetDataFound;
            }

            return null;
        }

        private bool StreetCandidatesExist(LatLon tentativeLocation, out Street[] candidates)
        {
            // Starts from a degenerate box at the single point, then grows it by the search
            // margin.
            BoundingBox boundingBox = new BoundingBox(new LatLon[] { tentativeLocation });
            boundingBox.Inflate(MathUtil.ConvertUnits(CandidateSearchAreaInMeters, DistanceUnit.METERS, DistanceUnit.DEGREES));

			candidates = SyraLorQueryHelper.QueryStreetsInRectangle(boundingBox.Rectangle, StreetType.ALL, new CancellationToken());
            
            // Candidates span all street types; an empty array ends matching with
            // NoStreetDataFound.
            return candidates.Length != 0;
        }

        private bool TryGetCountry(LatLon tentativeLocation, out Country searchCountry)
        {
            searchCountry = Country.Unknown;
            // Reverse geocoding is used only for the country, which selects the repositories; a
            // null address means no country.
            Address searchCountryAddress = GeoCoder.ReverseGeoCode(tentativeLocation);
            if (searchCountryAddress != null)
            {
                searchCountry = searchCountryAddress.Country;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Keeps the candidate with the lowest name edit distance, and among equal distances the
        /// one nearer the tentative location. Equal distance and equal range keep the earlier
        /// candidate. Example: distance 2 at 40 and distance 2 at 15 pick the second, and distance
        /// 1 at 90 beats both.
        /// </summary>
        private bool MatchingCandidateExists(Street[] candidates, LatLon tentativeLocation, int streetNumberInt, string streetName, Country searchCountry, out StreetMatch matchingCandidate)
        {
            matchingCandidate = new StreetMatch();

            foreach (Street candidate in candidates)
            {
                // Unnamed streets cannot be matched by name and are skipped.
                if (candidate.Names.Length != 0)
                {
                    // Candidate names are normalized the same way as the parsed name so both sides
                    // compare alike.
                    string[] candidateNames = ArrayUtils.ConvertAll<string, string>(candidate.Names, (name) => { return StringUtil.Normalize(name); });
                    int streetNameEditDistance = GetMinEditDistanceForCandidate(streetName, searchCountry, candidateNames);

                    // int.MaxValue marks a street none of whose names passed matching; range to
                    // the street is computed only for streets that did.
                    if (streetNameEditDistance < int.MaxValue)
                    {
                        long distanceToCandidate; ulong closestLinkId;
                        // Also yields the link closest to the tentative location, which
                        // GetConfidenceLevel later compares with the link carrying the street
                        // number.
                        NativeMethods2.ReverseGeoCoderUtilsGetDistanceToStreet(candidate.FeatureInfo, tentativeLocation, out distanceToCandidate, out closestLinkId);

                        if (streetNameEditDistance < matchingCandidate.EditDistance ||
                            (streetNameEditDistance == matchingCandidate.EditDistance && distanceToCandidate < matchingCandidate.DistanceToCandidate))
                        {
                            matchingCandidate.Street = candidate;
                            matchingCandidate.EditDistance = streetNameEditDistance;
                            matchingCandidate.ClosestLinkId = closestLinkId;
                            matchingCandidate.DistanceToCandidate = distanceToCandidate;
                        }
                    }
                }
            }

            return matchingCandidate.Street != null;
        }

        private int GetMinEditDistanceForCandidate(string streetName, Country streetSearchCountry, string[] candidateNames)
        {
            // Smallest distance over all names of one street, or int.MaxValue if none matched.
            return ArrayUtils.Min<string, int>(candidateNames, c => GetEditDistanceForCandidate(streetName, streetSearchCountry, c));
        }

        /// <summary>
        /// Exact text equality returns zero at once. Otherwise each country repository in turn
        /// expands the name into possibilities, and the first repository whose closest possibility
        /// passes the token check decides the result.
        /// </summary>
        private int GetEditDistanceForCandidate(string streetName, Country streetSearchCountry, string candidateName)
        {
            if (streetName == candidateName)
            {
                return ExactNameMatch;
            }

            LocalRepository localRepository = Repository.CurrentThreadRepository as LocalRepository;
            var countrySpecificRepositories = localRepository.GetRepositoriesForCountry(streetSearchCountry);
            foreach (SimpleRepository repo in countrySpecificRepositories)
            {
                string[] candidateNamePossibilities = GetCandidateNamePossibilities(repo, streetSearchCountry, candidateName);

                string closestCandidateName = null;
                int closestPossibilityEditDistance = int.MaxValue;
                foreach (string p in candidateNamePossibilities)
                {
                    // Strict less-than keeps the first possibility at a given distance, and a zero
                    // distance returns immediately.
                    int editDistance = MathUtil.EditDistance(streetName, p);
                    if (editDistance < closestPossibilityEditDistance)
                    {
                        if (editDistance == ExactNameMatch)
                        {
                            return ExactNameMatch;
                        }

                        closestPossibilityEditDistance = editDistance;
                        closestCandidateName = p;
                    }
                }

                // If this repository's best possibility fails the token check, the next repository
                // is tried instead of accepting the weaker match.
                if (StreetTokensMatchCandidateTokens(streetName, closestCandidateName, closestPossibilityEditDistance))
                {
                    return closestPossibilityEditDistance;
                }
            }

            // int.MaxValue tells callers this name did not match at all.
            return int.MaxValue;
        }

        private string[] GetCandidateNamePossibilities(SimpleRepository repo, Country country, string candidateName)
        {
            // One repository supplies both the root expansion and the alternate spellings for the
            // same country.
            NameIndex root = repo.GetCountryLookup(country);
            NameLookup alternateSpellings = repo.GetCountryReader(country);

            // Abbreviated roots in the name are expanded, possibly into several roots, and each
            // root is then looked up for spellings.
            Set<string> roots = root.ExpandAbbreviatedStreetRootsInSearchText(candidateName);

            // Possibilities means we take the candidate name and all alternate spellings for said candidate name.
            Set<NameLookup.NamePossibility> candidatePossibilities = new Set<NameLookup.NamePossibility>();
            foreach (string s in roots)
            {
                candidatePossibilities.AddRange(alternateSpellings.GetAlternateSpellingsForStreetRoot(s, true));
            }

            // Only the names of the possibilities are returned, for edit-distance comparison.
            return ArrayUtils.ConvertAll<NameLookup.NamePossibility, string>(candidatePossibilities, (possibility) => { return possibility.Name; });
        }

        /// <summary>
        /// Distances of 3 or less pass outright. Larger distances need equal token counts (split on
        /// single spaces) and each token pair within its own limit: no edits for candidate tokens
        /// of 3 characters or fewer, otherwise length divided by 4, truncated. For example, "oak"
        /// must match exactly, while "boulevard" (9 characters) allows 9 / 4 = 2 edits.
        /// </summary>
        private bool StreetTokensMatchCandidateTokens(string streetName, string closestCandidateName, int closestPossibilityEditDistance)
        {
            const int NamesHaveTooManyEditsBetween = 3;
            const int AllNameTokensDivideBy = 4;

            string[] streetTokens = streetName.Split(' ');
            string[] candidateTokens = closestCandidateName.Split(' ');
            int streetTokenCount = streetTokens.Length;
            int candidateTokenCount = candidateTokens.Length;

            if (closestPossibilityEditDistance > NamesHaveTooManyEditsBetween)
            {
                // The names must have the same number of tokens.
                if (streetTokenCount != candidateTokenCount)
                {
                    return false;
                }

                int maxTokenEdits;

                for (int i = 0; i < streetTokenCount; i++)
                {
                    // If the candidate token is short we allow zero edits between the streetName and candidateName.
                    if (candidateTokens[i].Length <= NamesHaveTooManyEditsBetween)
                    {
                        maxTokenEdits = 0;
                    }
                    else
                    {
                        maxTokenEdits = (candidateTokens[i].Length / AllNameTokensDivideBy);
                    }

                    // Now compare the current tokens with respect to the maximum allowable number of edits between them.
                    if (MathUtil.EditDistance(streetTokens[i], candidateTokens[i]) > maxTokenEdits)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Asks the native routine which link carries the street number and compares it with the
        /// closest link found during matching. An exact name on the same link gives High, and a
        /// near match on the same link gives Medium. Any other near or vague match gives Low, so an
        /// exact name on a different link also rates only Low.
        /// </summary>
        private ConfidenceLevel GetConfidenceLevel(LatLon tentativeLocation, int streetNumber, string streetName, StreetMatch matchingCandidate)
        {
            long dist; ulong linkId;
            NativeMethods2.SyraLorGetDistanceToLinkWithNumber(matchingCandidate.Street.FeatureInfo, tentativeLocation, (uint)streetNumber, out dist, out linkId);

            bool exactMatch = matchingCandidate.EditDistance == ExactNameMatch;
            // For a 10-character name, near allows up to 2 edits (10 × 0.2) and vague up to 5. For
            // a 7-character name, near allows 1 edit (7 × 0.2 = 1.4), and vague allows 4, the
            // ceiling of 3.5.
            bool nearMatch = matchingCandidate.EditDistance <= MaxEditDistanceForNearMatch &&
                matchingCandidate.EditDistance <= (streetName.Length * MaxEditDistancePercentageForNearMatch);
            bool vagueMatch = matchingCandidate.EditDistance <= MaxEditDistanceForVagueMatch &&
                matchingCandidate.EditDistance <= Math.Ceiling(streetName.Length * MaxEditDistancePercentageForVagueMatch);
            // True when both native lookups return the same link id.
            bool iwatGarminClose = matchingCandidate.ClosestLinkId == linkId;

            if (exactMatch && iwatGarminClose)
            {
                return ConfidenceLevel.High;
            }
            else if (nearMatch && iwatGarminClose)
            {
                return ConfidenceLevel.Medium;
            }
            else if (nearMatch || vagueMatch)
            {
                return ConfidenceLevel.Low;
            }
            return ConfidenceLevel.None;
        }

        /// <summary>
        /// Out values start Empty and failureReason starts null. Any nonzero native return code is
        /// reported as missing side-of-street data, and the caller still checks both points for
        /// validity.
        /// </summary>
        private void CalculateCorrectedLocationCandidatePoints(LatLon tentativeLocation, int streetNumberInt, FeatureInfo featureInfo, out LatLon location, out LatLon intersection, out string failureReason)
        {   
            location = LatLon.Empty;
            intersection = LatLon.Empty;
            failureReason = null;

            int ret = NativeMethods2.SyraLorGetCorrectedLocationPoints(featureInfo, tentativeLocation, streetNumberInt, out location, out intersection);
            if (ret != 0)
            {
                failureReason = SideOfStreetDataUnavailable;
            }
        }
    }
}
