/*
 * Keeps at most one item per spec number, the major part of its version, and keeps the highest
 * full version seen for that spec. Lookups either require an exact spec, require an exact spec
 * with at least a given version, or scan downward through a spec range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Mapping.VectorStyles;

namespace NativeInterop
{
    abstract class VersionedCache<T> where T : IStyleInfo
    {
        /// <summary>
        /// Key is Version.Spec, so 2.0.0 and 2.4.1 compete for one slot while 3.0.0 gets its own.
        /// </summary>
        internal readonly Dictionary<int, T> versions = new Dictionary<int, T>();

        protected VersionedCache()
        {
        }

        public int[] Specs
        {
            get { return new List<int>(versions.Keys).ToArray(); }
        }

        public VectorStyleVersion[] Versions
        {
            get { return ArrayUtils.ConvertAll(versions.Values, item => item.Version); }
        }

        public void Add(T style)
        {
            int spec = style.Version.Spec;
            // Replaces only a strictly newer version: with 2.1.0 held, adding 2.3.0 replaces it,
            // but adding another 2.1.0 keeps the first one.
            if (!versions.ContainsKey(spec) || versions[spec].Version < style.Version)
            {
                versions[spec] = style;
            }
        }

        public bool TryGetAtLeast(VectorStyleVersion version, out T styleFile)
        {
            // TryGet runs first, so the version comparison only happens once an item for that spec
            // was found.
            if (!TryGet(version.Spec, out styleFile) || styleFile.Version < version)
            {
                styleFile = default(T);
                return false;
            }

            return true;
        }

        public bool TryGet(int specVersion, out T styleFile)
        {
            return versions.TryGetValue(specVersion, out styleFile);
        }

        public bool TryGetLatestBetween(int minSpecVersion, int specVersion, out T styleFile)
        {
            // Walks from specVersion down to minSpecVersion and returns the first spec present; if
            // minSpecVersion is above specVersion the loop never runs and false is returned.
            for (int i = specVersion; i >= minSpecVersion; i--)
            {
                if (TryGet(i, out styleFile))
                    return true;
            }

            styleFile = default(T);
            return false;
        }

    }
}
