/*
 * Version-ranged patches that adjust address normalization settings for a given version. Each
 * patch records an inclusive range of versions, and a derived patch set fills the protected lists
 * below. Callers pass a version and either get every matching profile, exclusion rule or unit-type
 * entry added to collections they own, or get a single matching regex or flag override. When no
 * override matches, the default the caller passed in is returned. Two overrides of the same kind
 * matching one version raise an exception.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Normalization;
using NormalizationProfile = Zennetia.SyraLor.Normalization.NormalizationProfile;
namespace NativeInterop
{
    /// <summary>
    /// Holds the patches in protected lists that only derived types can fill; the methods here read
    /// the lists but never change them.
    /// </summary>
    internal abstract class NormalizationPatchSet
    {
        protected List<ProfilePatch> ProfilePatches = new List<ProfilePatch>();
        protected List<ProfileListPatch> ProfileListPatches = new List<ProfileListPatch>();
        protected List<UnitTypeProfilePatch> UnitTypeProfilePatches = new List<UnitTypeProfilePatch>();
        protected List<CrossStreetRegexPatch> CrossStreetRegexPatches = new List<CrossStreetRegexPatch>();
        protected List<PostCodeRegexPatch> PostCodeRegexPatches = new List<PostCodeRegexPatch>();
        protected List<AddressFormatFlagPatch> AddressFormatFlagPatches = new List<AddressFormatFlagPatch>();

        /// <summary>
        /// Appends each patch whose range contains the version, in list order, to the caller's
        /// list. Nothing is cleared or deduplicated, so calling it twice on the same list adds
        /// every matching profile twice.
        /// </summary>
        internal void CollectProfiles(List<NormalizationProfile.SubstituteSet> profiles, Version version)
        {
            foreach (var patch in ProfilePatches)
            {
                if (patch.AppliesTo(version))
                {
                    profiles.Add(patch.Profile);
                }
            }
        }

        /// <summary>
        /// Works the same way as CollectProfiles, but for exclusion rules.
        /// </summary>
        internal void CollectProfileLists(List<NormalizationProfile.ExclusionPattern> rules, Version version)
        {
            foreach (var patch in ProfileListPatches)
            {
                if (patch.AppliesTo(version))
                {
                    rules.Add(patch.ProfileRule);
                }
            }
        }

        /// <summary>
        /// Merges matching entries into the caller's dictionary under each patch's unit type,
        /// keeping entries already there. With an empty dictionary and two matching patches for the
        /// same unit type, the first patch adds the key with a one-item list and the second appends
        /// to that list.
        /// </summary>
        internal void CollectUnitTypeProfiles(Dictionary<UnitType, List<NormalizationProfile.ProfileEntry>> unitTypeProfiles, Version version)
        {
            foreach (var patch in UnitTypeProfilePatches)
            {
                if (patch.AppliesTo(version))
                {
                    if (unitTypeProfiles.ContainsKey(patch.UnitType))
                    {
                        // A key can be present with a null list; that null is replaced by a new
                        // list rather than dereferenced.
                        if (unitTypeProfiles[patch.UnitType] != null)
                        {
                            unitTypeProfiles[patch.UnitType].Add(patch.Profile);
                        }
                        else
                        {
                            unitTypeProfiles[patch.UnitType] = new List<NormalizationProfile.ProfileEntry> { patch.Profile };
                        }
                    }
                    else
                    {
                        unitTypeProfiles.Add(patch.UnitType, new List<NormalizationProfile.ProfileEntry> { patch.Profile });
                    }
                }
            }
        }

        /// <summary>
        /// An override must be unique for a version. Exactly one match replaces the default, none
        /// keeps it, and more than one throws instead of choosing by list order.
        /// </summary>
        internal Regex GetCrossStreetRegex(Regex defaultRegex, Version version)
        {
            // FindAll takes a one-argument predicate, so the version is stored on a small filter
            // object whose Matches method is passed as that predicate.
            var filter = new CrossStreetVersionFilter();
            filter.Version = version;
            var matches = CrossStreetRegexPatches.FindAll(filter.Matches);
            if (matches.Count == 1)
            {
                return matches[0].Pattern;
            }
            else if (matches.Count > 1)
            {
                throw new InvalidOperationException("Overlapping cross street regex patch versions found.");
            }
            return defaultRegex;
        }

        /// <summary>
        /// Same selection rule as GetCrossStreetRegex, applied to the post code patches.
        /// </summary>
        internal Regex GetPostCodeRegex(Regex defaultRegex, Version version)
        {
            var filter = new PostCodeVersionFilter();
            filter.Version = version;
            var matches = PostCodeRegexPatches.FindAll(filter.Matches);
            if (matches.Count == 1)
            {
                return matches[0].Pattern;
            }
            else if (matches.Count > 1)
            {
                throw new InvalidOperationException("Overlapping post code regex patch versions found.");
            }
            return defaultRegex;
        }

        /// <summary>
        /// Same selection rule as the regex overrides, except that a single matching patch can
        /// either add to the default flags or replace them.
        /// </summary>
        internal AddressFormatFlags GetAddressFormatFlags(AddressFormatFlags defaultFlags, Version version)
        {
            var filter = new AddressFormatVersionFilter();
            filter.Version = version;
            var matches = AddressFormatFlagPatches.FindAll(filter.Matches);
            if (matches.Count == 1)
            {
                var patch = matches[0];
                // With Combine, the patch's bits are ORed onto the defaults, so defaults A|B and a
                // patch of C give A|B|C. Any other mode returns only C and drops A and B.
                if (patch.CombineMode == BinaryChoiceKind.Combine)
                {
                    return patch.Flags | defaultFlags;
                }
                else
                {
                    return patch.Flags;
                }
            }
            else if (matches.Count > 1)
            {
                throw new InvalidOperationException("Overlapping address format flag patch versions found.");
            }
            return defaultFlags;
        }

        /// <summary>
        /// Each filter captures one version so its Matches method can serve as the FindAll
        /// predicate for one patch type.
        /// </summary>
        private sealed class CrossStreetVersionFilter
        {
            public Version Version;
            internal bool Matches(CrossStreetRegexPatch patch)
            {
                return patch.AppliesTo(Version);
            }
        }

        private sealed class PostCodeVersionFilter
        {
            public Version Version;
            internal bool Matches(PostCodeRegexPatch patch)
            {
                return patch.AppliesTo(Version);
            }
        }

        private sealed class AddressFormatVersionFilter
        {
            public Version Version;
            internal bool Matches(AddressFormatFlagPatch patch)
            {
                return patch.AppliesTo(Version);
            }
        }
    }

    /// <summary>
    /// Base type for every patch: an inclusive version range, where a null bound leaves that side
    /// open.
    /// </summary>
    internal abstract class VersionedPatch
    {
        protected readonly Version ApplyFromVersion;
        protected readonly Version ApplyToVersion;

        internal VersionedPatch(Version applyFrom, Version applyTo)
        {
            // A patch with neither bound would match every version, so at least one bound is
            // required.
            if (applyFrom == null && applyTo == null)
            {
                throw new ArgumentException("At least one version must be specified.");
            }

            // An inverted range is rejected. Equal bounds are allowed and limit the patch to
            // exactly that version.
            if (applyFrom != null && applyTo != null && applyFrom > applyTo)
            {
                throw new ArgumentException("Patch item apply from version greater than apply to version.");
            }

            ApplyFromVersion = applyFrom;
            ApplyToVersion = applyTo;
        }

        /// <summary>
        /// A patch given only an upper bound applies to every version up to and including it.
        /// </summary>
        internal VersionedPatch(Version applyTo) : this(null, applyTo)
        {
        }

        /// <summary>
        /// Both bounds are inclusive. With the range 2.0 to 3.0, version 3.0 applies but 3.0.1 does
        /// not, because Version compares components in order and an extra component makes it
        /// greater. The constructor forbids both bounds being null, so at least one branch always
        /// has a bound to compare against.
        /// </summary>
        internal bool AppliesTo(Version version)
        {
            if (ApplyFromVersion == null)
            {
                return version <= ApplyToVersion;
            }
            else if (ApplyToVersion == null)
            {
                return version >= ApplyFromVersion;
            }
            return version >= ApplyFromVersion && version <= ApplyToVersion;
        }
    }

    /// <summary>
    /// Supplies a replacement cross street regex for the versions in its range.
    /// </summary>
    internal class CrossStreetRegexPatch : VersionedPatch
    {
        internal readonly Regex Pattern;

        internal CrossStreetRegexPatch(Version applyFrom, Version applyTo, Regex pattern) : base(applyFrom,applyTo)
        {
            Pattern = pattern;
        }
        internal CrossStreetRegexPatch(Version applyTo, Regex pattern) : base(applyTo)
        {
            Pattern = pattern;
        }
    }

    /// <summary>
    /// Supplies a replacement post code regex for the versions in its range.
    /// </summary>
    internal class PostCodeRegexPatch : VersionedPatch
    {
        internal readonly Regex Pattern;

        internal PostCodeRegexPatch(Version applyFrom, Version applyTo, Regex pattern) : base(applyFrom, applyTo)
        {
            Pattern = pattern;
        }
        internal PostCodeRegexPatch(Version applyTo, Regex pattern) : base(applyTo)
        {
            Pattern = pattern;
        }
    }

    /// <summary>
    /// Supplies address format flags, along with how GetAddressFormatFlags merges them with the
    /// defaults.
    /// </summary>
    internal class AddressFormatFlagPatch : VersionedPatch
    {
        internal readonly AddressFormatFlags Flags;

        /// <summary>
        /// Checked only for Combine in GetAddressFormatFlags; every other value makes Flags replace
        /// the default flags.
        /// </summary>
        internal BinaryChoiceKind CombineMode;

        internal AddressFormatFlagPatch(Version applyFrom, Version applyTo, AddressFormatFlags flags, BinaryChoiceKind combineMode) : base(applyFrom, applyTo)
        {
            Flags = flags;
            CombineMode = combineMode;
        }
        internal AddressFormatFlagPatch(Version applyTo, AddressFormatFlags flags, BinaryChoiceKind combineMode) : base(applyTo)
        {
            Flags = flags;
            CombineMode = combineMode;
        }
    }

    /// <summary>
    /// Adds one substitute set that CollectProfiles includes for the versions in its range.
    /// </summary>
    internal class ProfilePatch : VersionedPatch
    {
        internal readonly NormalizationProfile.SubstituteSet Profile;

        internal ProfilePatch(Version applyFrom, Version applyTo, NormalizationProfile.SubstituteSet profile) : base(applyFrom, applyTo)
        {
            Profile = profile;
        }
        internal ProfilePatch(Version applyTo, NormalizationProfile.SubstituteSet profile) : base(applyTo)
        {
            Profile = profile;
        }
    }

    /// <summary>
    /// Adds one exclusion pattern that CollectProfileLists includes for the versions in its range.
    /// </summary>
    internal class ProfileListPatch : VersionedPatch
    {
        internal readonly NormalizationProfile.ExclusionPattern ProfileRule;

        internal ProfileListPatch(Version applyFrom, Version applyTo, NormalizationProfile.ExclusionPattern profileRule) : base(applyFrom, applyTo)
        {
            ProfileRule = profileRule;
        }
        internal ProfileListPatch(Version applyTo, NormalizationProfile.ExclusionPattern profileRule) : base(applyTo)
        {
            ProfileRule = profileRule;
        }
    }

    /// <summary>
    /// Adds one profile entry, filed by CollectUnitTypeProfiles under this patch's unit type.
    /// </summary>
    internal class UnitTypeProfilePatch : VersionedPatch
    {
        internal readonly NormalizationProfile.ProfileEntry Profile;

        internal readonly UnitType UnitType;

        internal UnitTypeProfilePatch(Version applyFrom, Version applyTo, NormalizationProfile.ProfileEntry profile, UnitType unitType) : base(applyFrom, applyTo)
        {
            Profile = profile;
            UnitType = unitType;
        }
        internal UnitTypeProfilePatch(Version applyTo, NormalizationProfile.ProfileEntry profile, UnitType unitType) : base(applyTo)
        {
            Profile = profile;
            UnitType = unitType;
        }
    }
}
