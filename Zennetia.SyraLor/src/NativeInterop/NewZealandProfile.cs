/*
 * Defines the normalization patches for New Zealand: one substitute set and one exclusion pattern,
 * each tagged with the same Version. ProfileRegistry creates this as its default entry for
 * Country.NewZealand and hands its patches to a profile through ApplyProfile.
 */
#region

using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.SyraLor.Normalization;

#endregion

namespace NativeInterop
{
    class NewZealandProfile : NormalizationPatchSet
    {
        public NewZealandProfile()
        {
            // Pairs the two entries as whole-word substitutes for a trailing address component.
            ProfilePatches.Add(new ProfilePatch(new Version(2019, 3), new NormalizationProfile.SubstituteSet()
            {
                ComponentPosition = NormalizationProfile.ComponentPosition.Trailing,
                IsUnidirectional = false,
                RegionLevelMask = 0xffff,
                SubstituteTypes = NormalizationProfile.SubstituteTypes.Option128,
                Values = new List<NormalizationProfile.ProfileEntry>
                {
                    new NormalizationProfile.ProfileEntry("sh", false),
                    new NormalizationProfile.ProfileEntry("state highway", false)
                },
                WordPosition = NormalizationProfile.WordPosition.WholeWord
            }));

            // Matches r and d, each optionally followed by a space, then one or two digits, only
            // after whitespace and before a comma, whitespace or end of text: in "12 main rd 5,
            // town" it matches "rd 5", and "rd 123" does not match.
            ProfileListPatches.Add(new ProfileListPatch(new Version(2019, 3), 
                new NormalizationProfile.ExclusionPattern(new Regex(@"(?<=\s)(r\s?d\s?\d{1,2})(?=[,\s]|$)",RegexOptions.Compiled), NormalizationProfile.ExclusionPattern.ExclusionFlags.Partial)));
        }
    }
}
