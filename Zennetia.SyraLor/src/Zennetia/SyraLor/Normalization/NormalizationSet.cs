/*
 * Groups the spellings of one term across cultures, keeping one Normalization per culture code,
 * and the set's own culture always has one. AddAlias routes each alias by culture: the first name
 * seen for a culture becomes that culture's default, and later ones become its aliases.
 * NormalizationIndex reads Normalizations to map every spelling to the set, and GetDefault picks
 * the name to show for a culture.
 */
#region

using System.Collections.Generic;
using Zennetia.SyraLor.Internal;

#endregion

namespace Zennetia.SyraLor.Normalization
{
    [Unobfuscated]
    internal class NormalizationSet
    {
        readonly CultureString _default;
        readonly Dictionary<string, Normalization> _normalizations;

        public NormalizationSet(string defaultName)
            : this(new CultureString(defaultName))
        {
        }

        public NormalizationSet(CultureString defaultName)
            : this(defaultName, null)
        {
        }

        public NormalizationSet(string defaultName, IEnumerable<string> aliases)
            : this(new CultureString(defaultName), aliases)
        {
        }

        public NormalizationSet(CultureString defaultName, IEnumerable<string> aliases)
        {
            var name = defaultName.Name;
            StringUtil.NormalizeInPlace(ref name);
            _default = new CultureString(name, defaultName.Culture);
            _normalizations = new Dictionary<string, Normalization>();
            // Seeds the entry for the set's own culture with its default, so AddAlias(string),
            // which uses that culture, always finds an existing Normalization.
            AddNormalization(new Normalization(_default));
            if (aliases != null)
            {
                foreach (var alias in aliases)
                {
                    AddAlias(alias);
                }
            }
        }

        public CultureString Default
        {
            get { return _default; }
        }

        public IEnumerable<Normalization> Normalizations
        {
            get { return _normalizations.Values; }
        }

        /// <summary>
        /// Falls back to the set default when the culture has no entry: with only ENG present,
        /// asking for any other code returns the ENG default.
        /// </summary>
        public CultureString GetDefault(string culture)
        {
            Normalization normalization;
            if (_normalizations.TryGetValue(culture, out normalization))
            {
                return normalization.Default;
            }
            return _default;
        }

        public Set<CultureString> Aliases
        {
            get
            {
                // Built fresh on each read from every culture's default and aliases, leaving out
                // the set default, so changes to the result do not affect the set.
                var aliases = new Set<CultureString>();
                foreach (var normalization in _normalizations.Values)
                {
                    if (_default != normalization.Default)
                        aliases.Add(normalization.Default);
                    foreach (var alias in normalization.Aliases)
                    {
                        if (_default != alias)
                            aliases.Add(alias);
                    }
                }
                return aliases;
            }
        }

        public void AddAlias(string alias)
        {
            AddAlias(new CultureString(alias, _default.Culture));
        }

        public void AddAlias(CultureString alias)
        {
            Normalization normalization;
            if (!_normalizations.TryGetValue(alias.Culture, out normalization))
            {
                // The Normalization constructor normalizes the name, so a new culture's default is
                // stored in normalized form.
                _normalizations[alias.Culture] = new Normalization(alias);
            }
            else
            {
                normalization.AddAlias(alias.Name);
            }
        }

        public void AddNormalization(Normalization normalization)
        {
            AddAlias(normalization.Default);
            foreach (var alias in normalization.Aliases)
            {
                AddAlias(alias);
            }
        }

        public bool ContainsCulture(string key)
        {
            return _normalizations.ContainsKey(key);
        }

        public bool TryGetNormalization(CultureString key, out Normalization result)
        {
            // True only if the culture has an entry and its default matches the key in both name
            // and culture, so an alias of that culture gives false.
            return _normalizations.TryGetValue(key.Culture, out result) && result.Default == key;
        }

        public override string ToString()
        {
            return _default.ToString();
        }
    }
}
