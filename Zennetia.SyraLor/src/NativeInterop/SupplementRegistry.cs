/*
 * Groups style supplements by their Variant string, giving each variant its own
 * SupplementVersionCache that keeps the newest supplement per spec number. Add and AddAll fill the
 * registry, TryGetSupplement looks up a variant and version, and the metadata methods flatten what
 * is stored. Two properties report versions per variant: one rebuilt on every read, one built once
 * and reused until the next Add clears it.
 */
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Mapping.VectorStyles;

namespace NativeInterop
{
    class SupplementRegistry
    {
        /// <summary>
        /// Lazily built snapshot behind CachedVersionsByVariant; null means it must be rebuilt from
        /// _stylesAndSupplements.
        /// </summary>
        private Dictionary<string, VectorStyleVersion[]> _stylesByVariant;
        private readonly Dictionary<string, SupplementVersionCache> _stylesAndSupplements = new Dictionary<string, SupplementVersionCache>();

        /// <summary>
        /// Builds a new dictionary on every read, so it always reflects the current contents and
        /// callers may change it freely.
        /// </summary>
        public Dictionary<string, VectorStyleVersion[]> VersionsByVariant
        {
            get
            {

                var supplementsByVariant = new Dictionary<string, VectorStyleVersion[]>();

                foreach (string variant in _stylesAndSupplements.Keys)
                {
                    VectorStyleVersion[] versions = _stylesAndSupplements[variant].Versions;
                    supplementsByVariant.Add(variant, versions);
                }

                return supplementsByVariant;
            }
        }

        /// <summary>
        /// Returns the same stored dictionary on repeated reads until Add resets it, so changes a
        /// caller makes to it stay visible to later callers.
        /// </summary>
        public Dictionary<string, VectorStyleVersion[]> CachedVersionsByVariant
        {
            get
            {
                {
                    if (_stylesByVariant == null) {
                        _stylesByVariant = new Dictionary<string, VectorStyleVersion[]>();
                        foreach (string variant in _stylesAndSupplements.Keys) {
                            SupplementVersionCache styles = _stylesAndSupplements[variant];
                            _stylesByVariant.Add(variant, styles.Versions);
                        }
                    }
                    return _stylesByVariant;
                }
            }
        }

        internal void Add(IStyleSupplement supplement)
        {
            // Clears the cached snapshot first, so the next CachedVersionsByVariant read includes
            // this supplement.
            _stylesByVariant = null;
            SupplementVersionCache existingStyles;
            // A variant seen for the first time gets a new cache; otherwise the existing cache
            // decides whether the supplement replaces the one already held for its spec.
            if (_stylesAndSupplements.TryGetValue(supplement.Variant, out existingStyles))
            {
                existingStyles.Add(supplement);
            }
            else
            {
                existingStyles = new SupplementVersionCache();
                existingStyles.Add(supplement);
                _stylesAndSupplements.Add(supplement.Variant, existingStyles);
            }
        }
        
        internal void AddAll(List<IStyleSupplement> variantSupplements)
        {
            foreach (var supplement in variantSupplements)
            {
                Add(supplement);
            }
        }

        /// <summary>
        /// Matches only within the requested spec number. With 2.1.0 stored for a variant, asking
        /// for 2.0.5 returns it, while 2.3.0 or 3.0.0 returns false with style set to null.
        /// </summary>
        internal bool TryGetSupplement(string variant, VectorStyleVersion version, out IStyleSupplement style)
        {
            SupplementVersionCache variantStyle;

            if (_stylesAndSupplements.TryGetValue(variant, out variantStyle))
                return variantStyle.TryGetAtLeast(version, out style);

            style = null;
            return false;
        }

        internal List<SupplementMetadata> GetAllMetadata()
        {
            var allAvailableStyles = new List<SupplementMetadata>();

            // Order follows dictionary enumeration of variants, then of spec numbers within each
            // variant.
            foreach (var variantSupplements in _stylesAndSupplements.Values)
            {
                allAvailableStyles.AddRange(GetMetadata(variantSupplements));
            }

            return allAvailableStyles;
        }

        internal List<SupplementMetadata> GetMetadata(string variant)
        {
            SupplementVersionCache styles;

            if (_stylesAndSupplements.TryGetValue(variant, out styles))
                return new List<SupplementMetadata>(GetMetadata(styles));

            return new List<SupplementMetadata>();
        }

        private SupplementMetadata[] GetMetadata(SupplementVersionCache styles)
        {
            // Reads the cache's internal versions dictionary directly, producing one metadata
            // entry per stored spec.
            return ArrayUtils.ConvertAll(styles.versions.Values, item => item.Metadata);
        }

    }
}
