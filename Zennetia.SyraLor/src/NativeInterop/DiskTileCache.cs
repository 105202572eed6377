/*
 * Stores tile images as files under the tile cache directory, each file holding the encoded image,
 * then a JSON metadata block with the expiry, then a 4-byte length of that block. Put builds the
 * whole byte layout in memory through GetOutputStream and hands it to a retried file save. TryGet
 * and Contains load the file through a retried read, find the metadata by reading the trailing
 * length backwards from the end, and treat the entry as missing once its expiry has passed. The
 * image bytes are then cut from the front of the file and turned into a tile by the caller's
 * creation function. Tags, creation dates and the overloads without a creation function are not
 * supported.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using Zennetia.SyraLor.Diagnostics;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.GeoStream;
using Zennetia.SyraLor.GeoStream.Server;
using Zennetia.SyraLor.Serialization;
using Zennetia.SyraLor.Util;

namespace NativeInterop
{
	internal class DiskTileCache : ITileCache<ITileImage>
	{
		// The files are laid out in format <ImageData><Metadata JSON><Metadata length (4 bytes)>,
		// so the last 4 bytes are the length of the metadata JSON at the end

		private const int metadataSizeLength = 4;

		private IImageFormatter imageFormatter = new PngImageFormatter();

		public void Put(string key, DateTime expiry, ITileImage tile)
		{
			// The directory is taken as everything before the last '/' of the combined path, and
			// it is created if absent so the file save has a folder to write into.
			var fileName = GetFullPath(key);
			var index = fileName.LastIndexOf("/");
			var path = fileName.Substring(0, index);
			if (!Directory.Exists(path))
				Directory.CreateDirectory(path);

			DoPut(fileName, GetOutputStream(tile, expiry));
		}

		/// <summary>
		/// Tags are dropped: the file layout has no place for them, which is also why TryGet
		/// reports hasTags as false and GetTag returns null.
		/// </summary>
		public void Put(string key, DateTime expiry, ITileImage tile, System.Collections.Generic.Dictionary<string, string> tags)
		{
			Put(key, expiry, tile);
		}

		private bool TryGetTileFromStream(string key, TileCreationFunc<ITileImage> tileCreationFunc, out ITileImage tile)
		{
			var fileName = GetFullPath(key);

			using (var stream = DoGet(fileName))
			{
				if (stream != null)
				{
					// Reading the metadata first lets expired entries be rejected without copying
					// the image bytes.
					var metadata = GetMetaDataInformation(stream);

					if (!metadata.Expired)
					{
						// The metadata start index is also the image length, because the image
						// occupies the file from byte 0 up to where the metadata begins.
						tile = GetTile(stream, metadata.StartIndex, tileCreationFunc);
						return true;
					}
				}

				tile = null;
				return false;
			}
		}

		/// <summary>
		/// Not supported; use the overload taking a tile creation function.
		/// </summary>
		public bool TryGet(string key, out ITileImage tile)
		{
			throw new NotImplementedException("This overload of TryGet not implemented. Use TryGet with tile creation function instead.");
		}

		public bool TryGet(string key, out ITileImage tile, out bool hasTags)
		{
			throw new NotImplementedException("This overload of TryGet not implemented. Use TryGet with tile creation function instead.");
		}

		public bool TryGet(string key, TileCreationFunc<ITileImage> tileCreationFunc, out ITileImage tile, out bool hasTags)
		{
			hasTags = false;
			return TryGetTileFromStream(key, tileCreationFunc, out tile);
		}

		public bool Contains(string key)
		{
			var fileName = GetFullPath(key);
			using (var stream = DoGet(fileName))
			{
				if (stream != null)
				{
					var metadata = GetMetaDataInformation(stream);
					return !metadata.Expired;
				}
				return false;
			}
		}

		public string GetTag(string key, string tagName)
		{
			return null;
		}

		public void DeleteTag(string key, string tagName)
		{
		}

		/// <summary>
		/// Lists every file in the folder that holds the key's file, not only entries for this key,
		/// with paths as Directory.GetFiles returns them.
		/// </summary>
		public List<string> ListObjects(string key)
		{
			return new List<string>(Directory.GetFiles(Path.GetDirectoryName(GetFullPath(key))));
		}

		/// <summary>
		/// Example: a 1000-byte image with 40 bytes of metadata gives a 1044-byte file; the last 4
		/// bytes decode to 40, the start is 1044 - 4 - 40 = 1000, and the JSON is read from bytes
		/// 1000 to 1039.
		/// </summary>
		private CacheEntryInfo GetMetaDataInformation(Stream stream)
		{
			var metaDataLength = GetMetadataLength(stream);
			var startIndex = GetStartIndexForMetadata(stream, metaDataLength);
			var metadata = GetTileMetadata(stream, startIndex, metaDataLength);

			return new CacheEntryInfo
			       	{
			       		Length = metaDataLength,
			       		StartIndex = startIndex,
			       		Expired = metadata.Expiry <= DateTime.UtcNow
			       	};
		}

		public void PutWithCreationDate(string key, DateTime creationDate, ITileImage tile)
		{
			throw new NotImplementedException("PutWithCreationDate not implemented. Use Put instead.");
		}

		public bool TryGet(string key, DateTime minCreationDate, out ITileImage tile, out DateTime creationDate)
		{
			throw new NotImplementedException("TryGet not implemented. Use TryGet without creation date parameters instead.");
		}

		public bool TryGet(string key, DateTime minCreationDate, out ITileImage tile,
		                   out DateTime creationDate, out bool wasExpired)
		{
			throw new NotImplementedException("TryGet not implemented. Use TryGet without creation date parameters instead.");
		}

		public bool TryGet(string key, DateTime minCreationDate, bool acceptExpired, out ITileImage tile,
		                   out DateTime creationDate, out bool wasExpired)
		{
			throw new NotImplementedException("TryGet not implemented. Use TryGet without creation date parameters instead.");
		}

		public Dictionary<string, object> StreamingParameters
		{
			set
			{
				// The formatter is replaced only when the dictionary has an "ImageFormatter" entry
				// holding an IImageFormatter; a null dictionary, a missing key or a value of
				// another type keeps the current one.
				if (value != null)
				{
					object imageFormatterObject = null;
					value.TryGetValue("ImageFormatter", out imageFormatterObject);
					if (imageFormatterObject is IImageFormatter)
						imageFormatter = (IImageFormatter)imageFormatterObject;
				}
			}
		}

		#region IO

		private void DoPut(string fullPath, Stream stream)
		{
			ILogger logger = GeoStreamSettings.GeoStreamLog;
			// The second callback logs a warning on each failed attempt, and the third logs the
			// exception along with the attempt count once FileRetry stops retrying.
			FileRetry.Retry(() => FileHelper.SaveStreamToFile(fullPath, stream),
				ex => logger.Warn("Failed to cache tile {0}, retrying...", fullPath),
				(ex, attempts) => logger.LogException(ex, "Failed to cache tile {0} after {1} attempts", fullPath, attempts));
		}

		private Stream DoGet(string fullPath)
		{
			ILogger logger = GeoStreamSettings.GeoStreamLog;
			return FileRetry.Retry<Stream>(() => FileHelper.LoadFileToStream(fullPath),
				ex => logger.Warn("Failed to cache tile {0}, retrying...", fullPath),
				(ex, attempts) => logger.LogException(ex, "Failed to load cached tile {0} from disk cache after {1} attempts", fullPath, attempts));
		}

		#endregion

		#region Encoding

		private Stream GetOutputStream(ITileImage tile, DateTime expiry)
		{
			var tileMetaData = new TileMetaData
			                   	{
			                   		Expiry = expiry
			                   	};


			var serializedMetaData = JSONFormatter.Serialize(tileMetaData);

			var data = System.Text.Encoding.UTF8.GetBytes(serializedMetaData);
			// BitConverter turns the int into exactly 4 bytes, which must match metadataSizeLength
			// for the reader to find the metadata again.
			var length = BitConverter.GetBytes(data.Length);

			var stream = new MemoryStream();

			// The write order is image, metadata, then length; GetMetadataLength and
			// GetStartIndexForMetadata depend on this order.
			tile.WriteToStream(stream);
			stream.Write(data, 0, data.Length);
			stream.Write(length, 0, length.Length);

			return stream;
		}

		private int GetMetadataLength(Stream stream)
		{
			return BitConverter.ToInt32(FileHelper.ReadBytesAt(stream, (int)stream.Length - metadataSizeLength, metadataSizeLength), 0);
		}

		private int GetStartIndexForMetadata(Stream stream, int length)
		{
			return (int)stream.Length - metadataSizeLength - length;
		}

		private TileMetaData GetTileMetadata(Stream stream, int start, int length)
		{
			var serializedMetaData = System.Text.Encoding.ASCII.GetString(FileHelper.ReadBytesAt(stream, start, length));
			var tileMetaData = JSONFormatter.Deserialize<TileMetaData>(serializedMetaData);
			return tileMetaData;
		}

		/// <summary>
		/// The length argument is the metadata start index, so the copied range is exactly the
		/// image bytes.
		/// </summary>
		private ITileImage GetTile(Stream stream, int length, TileCreationFunc<ITileImage> tileCreationFunc)
		{
			using (var cachedTileStream = FileHelper.CopyRange(stream, 0, length))
			{
				var tile = tileCreationFunc(cachedTileStream);

				return tile;
			}
		}


		#endregion

		#region Configuration

		private string GetFullPath(string key)
		{
			return Path.Combine(DataSetRegistry.TileCacheDirectory, key);
		}

		/// <summary>
		/// Offsets and lengths are ints, so file positions are handled as 32-bit values.
		/// </summary>
		private class CacheEntryInfo
		{
			public int StartIndex { get; set; }
			public int Length { get; set; }
			public bool Expired { get; set; }
		}
		#endregion
	}
}
