/*
 * Keeps a per-part score for one candidate match and judges it against a confidence profile. Each
 * Confidence holds a ConfidenceDetails and wraps its profile in the nested recording decorator,
 * which is handed those details. Scoring calls made through Profile therefore return the profile's
 * (part, value) pairs and also write them into the details. The totals, match checks and ratios
 * then compare those scores with the profile's perfect details, good score and consider threshold.
 * Copies and averages are built from the unwrapped base profile and the country, so each new
 * object gets its own recorder.
 */
using System;
using System.Collections.Generic;

namespace Zennetia.SyraLor.Internal
{
    public class Confidence
    {
        /// <summary>
        /// Per-part scores read by the indexer, the total and the ratios; it is also the details
        /// instance handed to the recorder when this object is built.
        /// </summary>
        private ConfidenceDetails confidence;
        /// <summary>
        /// Recording wrapper over baseProfile, exposed through Profile so that scoring calls made
        /// through it also record into the details it was given.
        /// </summary>
        private IConfidenceProfile profile;
        /// <summary>
        /// The unwrapped profile, kept so that copies build a fresh recorder around it; wrapping
        /// profile instead would put one recorder inside another and record each call twice.
        /// </summary>
        private IConfidenceProfile baseProfile;
        /// <summary>
        /// Not read by any scoring member here; it is only passed on to the objects made by
        /// WithPerfectDetails, WithEmptyDetails and Average.
        /// </summary>
        private Country country;

        /// <summary>
        /// Private constructor which takes a <see cref="IConfidenceProfile"/> as a source for policy
        /// </summary>
        private Confidence(
            IConfidenceProfile scores,
            Country country,
            ConfidenceDetails confidenceParts)
        {
            // This must be set before the recorder is created on the next lines, because the
            // recorder reads this.confidence; swapping the order would hand the recorder the
            // field's default value.
            confidence
                = confidenceParts;

            baseProfile = scores;
            profile
                = new RecordingConfidenceProfile(scores, this.confidence);

            this.country
                = country;
        }

        internal Confidence(
            IConfidenceProfile confidenceProfile,
            Country country)
        {
            // Fresh details for this object, assigned before the recorder below is given them.
            confidence = new ConfidenceDetails();
            baseProfile = confidenceProfile;
            profile = new RecordingConfidenceProfile(confidenceProfile, confidence);
            this.country = country;
        }

        /// <summary>
        /// Get a perfect confidence object based
        /// on the current country.
        /// </summary>
        internal Confidence WithPerfectDetails
        {
            get
            {
                // The constructor makes its own new details and recorder, and the object
                // initializer then replaces the confidence field with this object's profile's
                // perfect details, so the copy's indexer and totals read the perfect scores.
                return new Confidence(
                    baseProfile,
                    country)
                {
                    confidence =
                        profile.PerfectConfidence
                };
            }
        }


        internal Confidence WithEmptyDetails
        {
            get
            {
                // The copy starts with new, empty details but keeps the profile this object wraps
                // and its country.
                return new Confidence(
                    baseProfile,
                    country,
                    new ConfidenceDetails());
            }
        }


        /// <summary>
        /// Builds a new object from a's base profile and country; b contributes only its scores.
        /// Each part is averaged with integer division, which truncates toward zero: 7 and 4 give
        /// 5, and -3 and 0 give -1. Only scores are set on the result, and absence flags are not
        /// copied from either input.
        /// </summary>
        internal static Confidence Average(
            Confidence a,
            Confidence b)
        {
            var result = new Confidence(
                a.baseProfile,
                a.country);

            // Collects the ConfidencePart values to visit, so each of them gets an averaged score
            // on the result.
            IEnumerable<ConfidencePart> enumValues = NativeInterop.EnumParser<Enum>.GetValues<ConfidencePart>();

            ArrayUtils.ForEach(enumValues, which =>
            {
                // Writes through the private indexer setter into result's own details, leaving a
                // and b unchanged.
                result[which]
                    = ((a[which])
                    + (b[which]))/2;
            });

            return result;
        }

        /// <summary>
        /// Returns the profile in use for this confidence object
        /// </summary>
        internal IConfidenceProfile Profile
        {
            // Returns the recording wrapper, not baseProfile, so scoring through this property
            // records as a side effect.
            get
            {
                return profile;
            }
        }

        /// <summary>
        /// Reads and writes one part of this object's details; the setter is private and is used in
        /// this class only by Average.
        /// </summary>
        public int this[ConfidencePart which]
        {
            get
            {
                return confidence[which];
            }

            private set
            {
                confidence[which] = value;
            }
        }

        /// <summary>
        /// Whatever total ConfidenceDetails computes; the match checks and the ToFloat ratio all
        /// start from it.
        /// </summary>
        public int TotalScore
        {
            get
            {
                return confidence.TotalScore;
            }
        }

        public bool IsGoodMatch
        {
            get
            {
                // Inclusive test: a total equal to GoodScore counts as a good match.
                return TotalScore >= profile.GoodScore;
            }
        }

        public bool IsPerfectMatch
        {
            get
            {
                // Also inclusive, so reaching the perfect total, or going above it, counts as
                // perfect.
                return TotalScore >= profile.PerfectConfidence.TotalScore;
            }
        }

        public bool MeetsThreshold
        {
            get
            {
                // Strict test against a double threshold: with ConsiderThreshold 50, a total of 50
                // fails and 51 passes; the int total is widened to double for the comparison.
                return TotalScore > profile.ConsiderThreshold;
            }
        }

        public float ToFloat()
        {
            // The float cast forces real division: 45 out of a perfect 60 gives 0.75 instead of
            // integer 0. A perfect total of zero does not throw, because float division yields
            // infinity or NaN.
            return TotalScore / (float)profile.PerfectConfidence.TotalScore;
        }

        /// <summary>
        /// Like ToFloat, but limited to parts not flagged absent, so absent parts add to neither
        /// sum. For example, present name 20 of 30 and city 10 of 20 give 30 / 50 = 0.6. If every
        /// part is absent, both sums stay 0 and the double division gives NaN rather than throwing.
        /// </summary>
        internal double PresentScoreRatio
        {
            get
            {
                // These two sums collect this object's score and the perfect
                // score for each part that is present.
                var presentScore = 0;
                var presentPerfectScore = 0;

                // ForEachPart invokes this callback, and the callback adds into the two captured
                // locals declared above.
                ConfidenceDetails.ForEachPart(which =>
                {
                    if (!confidence.IsPartAbsent(which))
                    {
                        presentScore += confidence[which];
                        presentPerfectScore += profile.PerfectConfidence[which];
                    }
                });

                return presentScore / (double)presentPerfectScore;
            }
        }


        /// <summary>
        /// Gives one ratio per part, each being the part's score over the profile's perfect score
        /// for that part, with float casts for real division; a score of 8 against a perfect 10
        /// gives 0.8. Ten parts are mapped, absence flags are ignored here, and a part whose
        /// perfect score is zero gives infinity or NaN instead of an exception.
        /// </summary>
        public ConfidenceScores GetConfidenceScores()
        {
            return new ConfidenceScores()
            {
                Number = confidence[ConfidencePart.num] / (float)profile.PerfectConfidence[ConfidencePart.num],
                TypeBefore = confidence[ConfidencePart.TypeBefore] / (float)profile.PerfectConfidence[ConfidencePart.TypeBefore],
                Prefix = confidence[ConfidencePart.pref] / (float)profile.PerfectConfidence[ConfidencePart.pref],
                Name = confidence[ConfidencePart.name] / (float)profile.PerfectConfidence[ConfidencePart.name],
                Suffix = confidence[ConfidencePart.suff] / (float)profile.PerfectConfidence[ConfidencePart.suff],
                TypeAfter = confidence[ConfidencePart.TypeAfter] / (float)profile.PerfectConfidence[ConfidencePart.TypeAfter],
                City = confidence[ConfidencePart.city] / (float)profile.PerfectConfidence[ConfidencePart.city],
                Region = confidence[ConfidencePart.region] / (float)profile.PerfectConfidence[ConfidencePart.region],
                Postcode = confidence[ConfidencePart.postcode] / (float)profile.PerfectConfidence[ConfidencePart.postcode],
                Subregion = confidence[ConfidencePart.subregion] / (float)profile.PerfectConfidence[ConfidencePart.subregion],
            };
        }

        /// <summary>
        /// Decorator over another profile. Each scoring method forwards to the wrapped profile,
        /// writes the returned pairs into myConf, and hands the same array back, so the caller sees
        /// exactly what was recorded. The perfect details and thresholds pass straight through
        /// without recording.
        /// </summary>
        internal class RecordingConfidenceProfile : IConfidenceProfile
        {
            private readonly IConfidenceProfile profile;
            /// <summary>
            /// The details instance passed in by the owning Confidence; every recording method
            /// writes into it.
            /// </summary>
            private readonly ConfidenceDetails myConf;

            public RecordingConfidenceProfile(IConfidenceProfile scores, ConfidenceDetails myConf)
            {
                profile
                    = scores;
                
                this.myConf
                    = myConf;
            }

            /// <summary>
            /// Writes each pair into the given details and flags those parts as present; it takes
            /// the same path as the match methods but can target any details object.
            /// </summary>
            public void ApplyPairs(
                Pair<ConfidencePart, int>[] amt,
                ConfidenceDetails details)
            {
                ApplyPairs(amt, details, false);
            }

            /// <summary>
            /// Pairs are applied in array order, so if a part appears twice the later value wins.
            /// Each pair first writes the score, then sets the part's absence flag to
            /// absenceChange. A null array makes the foreach throw NullReferenceException.
            /// </summary>
            private void ApplyPairs(
                Pair<ConfidencePart, int>[] modificationAmounts,
                ConfidenceDetails details,
                bool absenceChange)
            {
                foreach (var mod in modificationAmounts)
                {
                    details[mod.first] = mod.second;
                    details.SetPartIsAbsent(mod.first, absenceChange);
                }
            }

            /// <summary>
            /// Absence methods record with absenceChange true, so the returned parts are flagged
            /// absent and drop out of PresentScoreRatio; a later match call on the same part clears
            /// the flag again.
            /// </summary>
            public Pair<ConfidencePart, int>[] PrefixAbsenceImplies()
            {
                var amts = profile.PrefixAbsenceImplies();
                ApplyPairs(amts, myConf, true);
                return amts;
            }

            #region Derive
            public Pair<ConfidencePart, int>[] TypBefAbsenceImplies()
            {
                var amts = profile.TypBefAbsenceImplies();
                ApplyPairs(amts, myConf, true);
                return amts;
            }

            public Pair<ConfidencePart, int>[] NameAbsenceImplies()
            {
                var amts = profile.NameAbsenceImplies();
                ApplyPairs(amts, myConf, true);
                return amts;
            }

            public Pair<ConfidencePart, int>[] TypAftAbsenceImplies()
            {
                var amts = profile.TypAftAbsenceImplies();
                ApplyPairs(amts, myConf, true);
                return amts;
            }

            public Pair<ConfidencePart, int>[] SuffixAbsenceImplies()
            {
                var amts = profile.SuffixAbsenceImplies();
                ApplyPairs(amts, myConf, true);
                return amts;
            }

            public Pair<ConfidencePart, int>[] CityAbsenceImplies()
            {
                var amts = profile.CityAbsenceImplies();
                ApplyPairs(amts, myConf, true);
                return amts;
            }

            public Pair<ConfidencePart, int>[] RegionAbsenceImplies()
            {
                var amts = profile.RegionAbsenceImplies();
                ApplyPairs(amts, myConf, true);
                return amts;
            }

            public Pair<ConfidencePart, int>[] PostcodeAbsenceImplies()
            {
                var amts = profile.PostcodeAbsenceImplies();
                ApplyPairs(amts, myConf, true);
                return amts;
            }

            public Pair<ConfidencePart, int>[] NumberAbsenceImplies()
            {
                var amts = profile.NumberAbsenceImplies();
                ApplyPairs(amts, myConf, true);
                return amts;
            }

            public Pair<ConfidencePart, int>[] SubregionAbsenceImplies()
            {
                var amts = profile.SubregionAbsenceImplies();
                ApplyPairs(amts, myConf, true);
                return amts;
            }

            /// <summary>
            /// Pass-through members: reading the perfect details or the thresholds records nothing.
            /// </summary>
            public ConfidenceDetails PerfectConfidence
            {
                get { return profile.PerfectConfidence; }
            }

            public double ConsiderThreshold
            {
                get { return profile.ConsiderThreshold; }
            }

            public int GoodScore
            {
                get { return profile.GoodScore; }
            }

            /// <summary>
            /// Match methods record with absenceChange false, so every part they score is flagged
            /// present even if an absence method flagged it earlier.
            /// </summary>
            public Pair<ConfidencePart, int>[] PrefixMatch()
            {
                var amts = profile.PrefixMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] TypBefMatch()
            {
                var amts = profile.TypBefMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] NameMatch()
            {
                var amts = profile.NameMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] TypAftMatch()
            {
                var amts = profile.TypAftMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] SuffixMatch()
            {
                var amts = profile.SuffixMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] CityMatch()
            {
                var amts = profile.CityMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] RegionMatch()
            {
                var amts = profile.RegionMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] PostcodeEntirelyMatch()
            {
                var amts = profile.PostcodeEntirelyMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] NumberMatch()
            {
                var amts = profile.NumberMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] SubregionMatch()
            {
                var amts = profile.SubregionMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] StateMatch()
            {
                var amts = profile.StateMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            /// <summary>
            /// The distances array goes to the wrapped profile unchanged; only the returned pairs
            /// are recorded.
            /// </summary>
            public Pair<ConfidencePart, int>[] SuburbEditDistances(int[] dists)
            {
                var amts = profile.SuburbEditDistances(dists);
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] SuburbMisparsedAsCity()
            {
                var amts = profile.SuburbMisparsedAsCity();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] SearchedNumIsNotInRange()
            {
                var amts = profile.SearchedNumIsNotInRange();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] SearchedNumButNoRange()
            {
                var amts = profile.SearchedNumButNoRange();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] SearchedNumButStripped()
            {
                var amts = profile.SearchedNumButStripped();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] TypeBefAndAftAreSwapped()
            {
                var amts = profile.TypeBefAndAftAreSwapped();
                ApplyPairs(amts, myConf);
                return amts;
            }

            /// <summary>
            /// The raw edit distance is passed through as is, and how it maps to a score is left to
            /// the wrapped profile.
            /// </summary>
            public Pair<ConfidencePart, int>[] CityEditDistance(int dist)
            {
                var amts = profile.CityEditDistance(dist);
                ApplyPairs(amts, myConf);
                return amts;
            }

            /// <summary>
            /// The distance in kilometres is forwarded unchanged; the wrapper records whatever
            /// pairs come back.
            /// </summary>
            public Pair<ConfidencePart, int>[] CityGeoDistance(double kms)
            {
                var amts = profile.CityGeoDistance(kms);
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] PCPrefixOnlyMatch()
            {
                var amts = profile.PCPrefixOnlyMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] CitySoundexMatches()
            {
                var amts = profile.CitySoundexMatches();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] CityFirstTwoLettersMatch()
            {
                var amts = profile.CityFirstTwoLettersMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] CityFirstLetterMatches()
            {
                var amts = profile.CityFirstLetterMatches();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] HighwayNumberMatches()
            {
                var amts = profile.HighwayNumberMatches();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] HighwayFeatureNotKnown()
            {
                var amts = profile.HighwayFeatureNotKnown();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] HighwayFeatureIsKnownAndPrefixIsCorrect()
            {
                var amts = profile.HighwayFeatureIsKnownAndPrefixIsCorrect();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] HighwayFeatureIsKnownAndNameIsCorrect()
            {
                var amts = profile.HighwayFeatureIsKnownAndNameIsCorrect();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] HighwayFeatureIsCompletelyMatching()
            {
                var amts = profile.HighwayFeatureIsCompletelyMatching();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] HighwayTypeMatches()
            {
                var amts = profile.HighwayTypeMatches();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] NameIsNumberAndMatches()
            {
                var amts = profile.NameIsNumberAndMatches();
                ApplyPairs(amts, myConf);
                return amts;
            }

            /// <summary>
            /// Both the distance and the name length go to the wrapped profile; this wrapper does
            /// no scaling of its own.
            /// </summary>
            public Pair<ConfidencePart, int>[] NameEditDistance(int dist, int nameLength)
            {
                var amts = profile.NameEditDistance(dist, nameLength);
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] NameContainsTypAft()
            {
                var amts = profile.NameContainsTypAft();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] NameContainsTypAftAndTypAftNotCorrect()
            {
                var amts = profile.NameContainsTypAftAndTypAftNotCorrect();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] PartOfNameSplitIntoTypAft()
            {
                var amts = profile.PartOfNameSplitIntoTypAft();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] NameIsSubstringOfStreet()
            {
                var amts = profile.NameIsSubstringOfStreet();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] NameDeSpacedDistance(int dist, int nameLength)
            {
                var amts = profile.NameDeSpacedDistance(dist, nameLength);
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] PostcodePrefixMatches()
            {
                var amts = profile.PostcodePrefixMatches();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] PostcodeFirstThreeLettersMatch()
            {
                var amts = profile.PostcodeFirstThreeLettersMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] CityAndNameIsCorrectButPrefixNoMatch()
            {
                var amts = profile.CityAndNameIsCorrectButPrefixNoMatch();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] CityFails()
            {
                var amts = profile.CityFails();
                ApplyPairs(amts, myConf);
                return amts;
            }

            public Pair<ConfidencePart, int>[] SuffixAbsentButAbsenceImplies()
            {
                var amts = profile.SuffixAbsentButAbsenceImplies();
                ApplyPairs(amts, myConf);
                return amts;
            }

            /// <summary>
            /// Recorded like the other match methods; the returned array is the same instance the
            /// wrapped profile produced.
            /// </summary>
            public Pair<ConfidencePart, int>[] ReconstructedAddressIsTheSameAsInput()
            {
                var amts = profile.ReconstructedAddressIsTheSameAsInput();
                ApplyPairs(amts, myConf);
                return amts;
            }

            #endregion
        }
    }
}
