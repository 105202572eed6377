/*
 * Maps every normalized default name and alias of each added NormalizationSet to the set that owns
 * it, so a lookup by any spelling finds the set. Searches normalize their text the same way before
 * the lookup.
 */
#region

using System.Collections.Generic;
using Zennetia.SyraLor.Internal;
using Dictionary = System.Collections.Generic.Dictionary<string, Zennetia.SyraLor.Normalization.NormalizationSet>;

#endregion

namespace Zennetia.SyraLor.Normalization
{
    [Unobfuscated]
    internal class NormalizationIndex
    {
        Dictionary _normalizations;

        public NormalizationIndex()
        {
            _normalizations = new Dictionary();
        }

        public void Add(NormalizationSet normalizationSet)
        {
            foreach (var normalization in normalizationSet.Normalizations)
            {
                SetMapping(normalization.Default.Name, normalizationSet);
                foreach (var alias in normalization.Aliases)
                {
                    SetMapping(alias.Name, normalizationSet);
                }
            }
        }

        void SetMapping(string key, NormalizationSet normalizations)
        {
            // When two different sets claim a key, the set with the longer default name keeps it,
            // and a tie goes to the later set: with "st" held by "street", adding "saint" leaves
            // it, while adding "station" replaces it.
            if (_normalizations.ContainsKey(key) &&
                _normalizations[key] != normalizations &&
                normalizations.Default.Name.Length < _normalizations[key].Default.Name.Length)
            {
                return;
            }
                
            _normalizations[key] = normalizations;
        }

        public bool TryGetValue(string search, out NormalizationSet set)
        {
            return TryGetValue(new CultureString(search), out set);
        }

        public bool TryGetValue(CultureString search, out NormalizationSet set)
        {
            var name = search.Name;
            StringUtil.NormalizeInPlace(ref name);
            // Only the name is used, so the culture of the search makes no difference.
            return _normalizations.TryGetValue(name, out set);
        }

        public IEnumerable<string> Words
        {
            get { return _normalizations.Keys; }
        }
    }
}
