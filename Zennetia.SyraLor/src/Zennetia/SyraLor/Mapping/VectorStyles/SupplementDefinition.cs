using System.Collections.Generic;
using NativeInterop;

namespace Zennetia.SyraLor.Mapping.VectorStyles
{
	/// <summary>
	/// All loaded versions of one supplement, kept per variant; per variant and spec only the
	/// highest version is kept.
	/// </summary>
	internal class SupplementDefinition
	{
		class VariantVersions : VersionedCache<IStyleSupplement>
		{
		}

		readonly Dictionary<string, VariantVersions> variants = new Dictionary<string, VariantVersions>();

		public void AddVersions(List<IStyleSupplement> supplements)
		{
			foreach (IStyleSupplement supplement in supplements)
			{
				VariantVersions versions;
				if (!variants.TryGetValue(supplement.Variant, out versions))
				{
					versions = new VariantVersions();
					variants.Add(supplement.Variant, versions);
				}
				versions.Add(supplement);
			}
		}

		/// <summary>
		/// Finds the variant's version with the desired spec that is not older than desired.
		/// </summary>
		public bool TryGetVersion(string variant, VectorStyleVersion desiredVersion, out IStyleSupplement supplement)
		{
			VariantVersions versions;
			if (variant == null || !variants.TryGetValue(variant, out versions))
			{
				supplement = null;
				return false;
			}
			return versions.TryGetAtLeast(desiredVersion, out supplement);
		}

		public List<SupplementMetadata> GetMetadata()
		{
			var metadata = new List<SupplementMetadata>();
			foreach (VariantVersions versions in variants.Values)
				foreach (IStyleSupplement supplement in versions.versions.Values)
					metadata.Add(supplement.Metadata);
			return metadata;
		}

		public List<SupplementMetadata> GetMetadata(string variant)
		{
			var metadata = new List<SupplementMetadata>();
			VariantVersions versions;
			if (variants.TryGetValue(variant, out versions))
				foreach (IStyleSupplement supplement in versions.versions.Values)
					metadata.Add(supplement.Metadata);
			return metadata;
		}

		public Dictionary<string, VectorStyleVersion[]> VersionsByVariant
		{
			get
			{
				var result = new Dictionary<string, VectorStyleVersion[]>();
				foreach (KeyValuePair<string, VariantVersions> pair in variants)
					result.Add(pair.Key, pair.Value.Versions);
				return result;
			}
		}
	}
}
