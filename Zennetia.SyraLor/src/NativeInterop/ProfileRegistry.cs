/*
 * Maps countries to NormalizationPatchSet instances and applies one country's patches to a
 * NormalizationProfile for a given version string. Instance lazily builds one shared registry that
 * holds only the New Zealand entry, and the internal constructor lets callers supply their own
 * map. ApplyProfile parses the version, finds the country's patch set and passes each profile
 * value and collection through it.
 */
#region

using System.Collections.Generic;

#endregion

namespace NativeInterop
{
    internal class ProfileRegistry
    {
        Dictionary<Zennetia.SyraLor.Country, NormalizationPatchSet> _patchSets;

        ProfileRegistry()
        {
            _patchSets = new Dictionary<Zennetia.SyraLor.Country, NormalizationPatchSet>
                {{Zennetia.SyraLor.Country.NewZealand, new NewZealandProfile()}};
        }

        internal ProfileRegistry(Dictionary<Zennetia.SyraLor.Country, NormalizationPatchSet> patchSets)
        {
            _patchSets = patchSets;
        }

        private static readonly object _syncRoot = new object();

        static ProfileRegistry _instance;

        internal static ProfileRegistry Instance
        {
            get
            {
                // The check and the creation both happen under the lock, so concurrent first calls
                // build only one registry.
                lock (
                    _syncRoot
                    )
                {
                    if (_instance == null)
                    {
                        _instance = new ProfileRegistry();
                    }
                }
                return _instance;
            }
        }

        internal bool HasProfile(Zennetia.SyraLor.Country country)
        {
            return _patchSets.ContainsKey(country);
        }

        internal void ApplyProfile(
            Zennetia.SyraLor.Normalization.NormalizationProfile profile,
            string version,
            Zennetia.SyraLor.Country country)
        {
            System.Version parsedVersion;
            
            // System.Version needs at least major and minor parts: "2.1" parses, while "5", an
            // empty string or null throws, and the method then returns with the profile unchanged.
            try
            {
                parsedVersion = new System.Version(version);
            }
            catch (System.Exception)
            {
                return;
            }

            NormalizationPatchSet patchSet;
            if (!_patchSets.TryGetValue(
                country, out patchSet))
            {
                return;
            }
            // Each Get call receives the profile's current value and returns the one to store,
            // while the Collect calls receive the profile's own collections.
            profile.AddressFormatFlags =
                patchSet.GetAddressFormatFlags(
                    profile.AddressFormatFlags, parsedVersion);
            profile.PostcodeRegex =
                patchSet.GetPostCodeRegex(
                    profile.PostcodeRegex, parsedVersion);
            profile.CrossStreetRegex =
                patchSet.GetCrossStreetRegex(
                    profile.CrossStreetRegex, parsedVersion);
            patchSet.CollectProfiles(
                profile.SubstituteSets, parsedVersion);
            patchSet.CollectProfileLists(
                profile.ExclusionRegexes, parsedVersion);
            patchSet.CollectUnitTypeProfiles(
                profile.UnitSubstitutes, parsedVersion);
        }
    }
}
