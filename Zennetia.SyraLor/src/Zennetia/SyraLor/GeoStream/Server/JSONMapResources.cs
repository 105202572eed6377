/*
 * Serves vector map styles and their supplements over JSON-RPC, parsing each caller's version
 * string into a VectorStyleVersion before any lookup. A style request resolves the named style
 * from StyleCatalog. When supplement names are given, it loads each one for that style, checks
 * that it can be combined and merges them all into one result. The two-argument GetVectorStyle is
 * the same call with no supplements. Metadata requests read a variant's supplement metadata,
 * either unfiltered or for a list of strings split into name and version by a shared regular
 * expression.
 */
using NativeInterop;
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zennetia.SyraLor.GeoStream.Server.Config;
using Zennetia.SyraLor.Mapping.VectorStyles;

namespace Zennetia.SyraLor.GeoStream.Server
{
	public class JSONMapResources : JSONHandler
	{
		public JSONMapResources()
		{
		}

		[JsonRpcMethod("GetVectorSupplement", true)]
		internal IStyleSupplement GetVectorSupplement(string supplementName, string variant, string version)
		{
			return StyleCatalog.LoadSupplement(supplementName, variant, VectorStyleVersion.Parse(version));
		}

		[JsonRpcMethod("GetVectorStyle", true)]
		internal override IMapStyleSupplement GetVectorStyle(string name, string version)
		{
			return GetVectorStyle(name, version, new string[0], new string[0]);
		}

		[JsonRpcMethod("GetVectorStyle", true)]
		internal IMapStyleSupplement GetVectorStyle(string styleName, string version, string[] supplementNames, string[] supplementVersions)
		{
			var versionObject = VectorStyleVersion.Parse(version);

			if (!StyleCatalog.TryGetStyle(styleName, versionObject, out var style, out var errorMessage))
			{
				throw new StyleNotFoundException(errorMessage);
			}

			// A null or empty name list returns the base style untouched.
			if (supplementNames != null && supplementNames.Length > 0)
			{
				return CombineWithSupplements(style, supplementNames, supplementVersions);
			}

			return style;
		}

		private IMapStyleSupplement CombineWithSupplements(IMapStyleSupplement style, string[] supplementNames, string[] supplementVersions)
		{
			List<IStyleSupplement> list = new List<IStyleSupplement>();

			// supplementVersions is read by the same index, so it must be at least as long as
			// supplementNames, and any extra versions are ignored.
			for (var i = 0; i < supplementNames.Length; i++)
			{
				var version = supplementVersions[i];
				var vectorStyleVersion = VectorStyleVersion.Parse(version);
				// The style's name is passed as the variant, so supplements are loaded for the
				// style being combined.
				var supplement = StyleCatalog.LoadSupplement(supplementNames[i], style.Name, vectorStyleVersion);

				// The first supplement that cannot be combined aborts the whole request, and
				// nothing is merged.
				if (!style.CanCombine(supplement, out var errorMessage))
				{
					throw new SyraLorException(errorMessage);
				}

				list.Add(supplement);
			}

			return style.Combine(list);
		}

		[JsonRpcMethod("GetVectorSupplementsMetadata", true)]
		internal SupplementMetadata[] GetVectorSupplementsMetadata(string variant, string[] supplements)
		{
			// An empty array asks for the variant's metadata with no name filter. The array must
			// not be null.
			if (supplements.Length == 0)
			{
				return VectorSupplementLoader.GetSupplementMetadata(variant).ToArray();
			}

			return VectorSupplementLoader.GetSupplementMetadata(variant, ParseSupplements(supplements)).ToArray();
		}

		private List<KeyValuePair<string, VectorStyleVersion>> ParseSupplements(string[] supplements)
		{
			List<KeyValuePair<string, VectorStyleVersion>> list = new List<KeyValuePair<string, VectorStyleVersion>>();

			foreach (string value in supplements)
			{
				// Each entry must match with the named groups name and version, and order and
				// duplicates are kept as given.
				var match = VectorStylePage.SupplementPattern.Match(value);

				if (!match.Success)
				{
					throw new FormatException($"Could not extract name and version from supplement '{value}'");
				}

				var nameGroup = match.Groups["name"];
				var versionGroup = match.Groups["version"];
				var supplementVersion = VectorStyleVersion.Parse(versionGroup.ToString());

				list.Add(new KeyValuePair<string, VectorStyleVersion>(nameGroup.ToString(), supplementVersion));
			}

			return list;
		}
	}
}
