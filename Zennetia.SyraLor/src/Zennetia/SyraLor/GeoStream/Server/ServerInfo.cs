using System.Collections.Generic;
using NativeInterop;
using Zennetia.SyraLor.GeoStream.Authentication;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// What a client learns about the server when it connects: the tile size to ask for, the
	/// data sets the user may use with their areas, the default data set, and the hash of each
	/// map style (the default style under the empty name).
	/// </summary>
	[JSONSerializable]
	public class ServerInfo
	{
		[Serialize]
		public int RecommendedTileSize;

		[Serialize]
		public NameBoundingBoxPair[] DataSetsRepositoryData;

		[Serialize]
		public string DefaultDataSetName;

		[Serialize]
		public Dictionary<string, string> MapStyleHashes = new Dictionary<string, string>();

		public ServerInfo()
		{
		}

		internal ServerInfo(AuthenticatedUser user)
		{
			RecommendedTileSize = GeoStreamSettings.PreferredBaseTileSize;
			var dataSets = user == null ? DataSetRegistry.DataSets.ToArray() : user.GetDataSets();
			DataSetsRepositoryData = new NameBoundingBoxPair[dataSets.Length];
			for (int i = 0; i < dataSets.Length; i++)
			{
				DataSetsRepositoryData[i] = new NameBoundingBoxPair
				{
					DataSetName = dataSets[i].Name,
					BoundingBoxData = dataSets[i].Repository.BoundingBoxData
				};
			}
			var defaultDataSet = user == null ? DataSetRegistry.DefaultDataSet : user.GetDefaultDataSet();
			DefaultDataSetName = defaultDataSet == null ? null : defaultDataSet.Name;
			var style = MapStyleCache.LookupStyle(TileBase.DEFAULT_STYLE_FILENAME);
			if (style != null) MapStyleHashes[string.Empty] = style.ContentHash;
		}

		/// <summary>
		/// The hash of the named style, or null when the server did not say.
		/// </summary>
		public string GetMapStyleHash(string styleName)
		{
			string hash;
			return MapStyleHashes.TryGetValue(styleName ?? string.Empty, out hash) ? hash : null;
		}
	}
}
