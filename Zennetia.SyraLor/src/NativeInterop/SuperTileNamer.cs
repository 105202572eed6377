/*
 * Builds output file names for super tiles and checks names against a case-insensitive exclusion
 * list.
 */
using System.Collections.Generic;
using Zennetia.SyraLor.GeoStream.Server;

namespace NativeInterop{
	internal class SuperTileNamer {
		private readonly List<string> excludedNames;
		private readonly string fileName;

		public SuperTileNamer(string fileName, List<string> excludedNames){
			this.fileName = fileName;
			this.excludedNames = excludedNames.ConvertAll(
				name => name.ToLower());
		}

		public string GetFileName(SuperTileParams superTileParams, int superTileCount) {
			// When one super tile spans the whole scaled world, the base name is kept; otherwise
			// every ".png" gets a count and position suffix, so map.png with count 4 at 1,2
			// becomes map_4_1_2.png.
			return superTileParams.MapSize == superTileParams.WorldSizePixels * superTileParams.DisplayScale / superTileCount
				       ? fileName
				       : fileName.Replace(
					       ".png",
					       string.Concat(
						       "_", superTileCount, "_", superTileParams.SuperX, "_",
						       superTileParams.SuperY, ".png"));
		}

		/// <summary>
		/// Null or empty names always pass; other names are lower-cased to match the list lowered
		/// in the constructor.
		/// </summary>
		public bool IsNotExcluded(string name) {
			return string.IsNullOrEmpty(name) || !excludedNames.Contains(name.ToLower());
		}
	}
}
