/*
 * Holds one default name and its aliases for a single culture, passing every string through
 * StringUtil.NormalizeInPlace before storing it. Every alias takes the default's culture, and
 * NormalizationSet keeps one instance per culture code.
 */
#region

using System.Collections.Generic;
using Zennetia.SyraLor.Internal;

#endregion

namespace Zennetia.SyraLor.Normalization
{
    [Unobfuscated]
    internal class Normalization
    {
        readonly CultureString _default;
        readonly Set<CultureString> _aliases;

        public Normalization(string name)
            : this(new CultureString(name), null)
        {
        }

        public Normalization(CultureString defaultName)
            : this(defaultName, null)
        {
        }

        public Normalization(string name, IEnumerable<string> aliases)
            : this(new CultureString(name), aliases)
        {
        }

        public Normalization(CultureString culturedName, IEnumerable<string> aliases)
        {
            // The name is normalized before it becomes the default. NormalizationIndex normalizes
            // its search text the same way, so both sides compare in the same form.
            var name = culturedName.Name;
            StringUtil.NormalizeInPlace(ref name);
            _default = new CultureString(name, culturedName.Culture);
            _aliases = new Set<CultureString>();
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

        public void AddAlias(string alias)
        {
            StringUtil.NormalizeInPlace(ref alias);
            // An alias that normalizes to the default name is dropped, so the default never
            // appears among its own aliases.
            if (_default.Name != alias)
            {
                _aliases.Add(new CultureString(alias, _default.Culture));
            }
        }

        public Set<CultureString> Aliases
        {
            get { return _aliases; }
        }

        public override string ToString()
        {
            return string.Format("{0} - {1} - {2}", _default.Name, _default.Culture, _aliases.Count);
        }
    }
}
