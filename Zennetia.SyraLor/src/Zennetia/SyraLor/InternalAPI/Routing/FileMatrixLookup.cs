/*
 * Answers time and distance queries between two known points by reading one cell at a time from a
 * route matrix file, rather than keeping the matrix in memory. Create reads a version marker and
 * picks one of three nested readers. The base constructor then reads the rest of the header from
 * the same reader: a location count, the location table, and any settings for that version. Each
 * later lookup reopens the file, checks the version again, skips the header and lets the subclass
 * decode a single cell.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor.Routing;
using System.IO;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Util;
using NativeInterop;

namespace Zennetia.SyraLor.InternalAPI.Routing
{
	public abstract class FileMatrixLookup
	{
		protected string _path;
		protected string _filename;
		/// <summary>
		/// Number of entries read for the location table; also the row and column count of the
		/// matrix.
		/// </summary>
		protected ushort _size;
		/// <summary>
		/// Maps each coordinate to its matrix index, used as both row and column.
		/// </summary>
		protected Dictionary<LatLon, ushort> _locations;
		protected FastRouteMatrixSettings _extraSettings;

		abstract public int Version
		{
			get;
		}
		protected abstract TimeAndDistance? ReadValueFromMatrix(BinaryReader reader, ushort size, ushort fromSlot, ushort toSlot);

		/// <summary>
		/// Expects a reader positioned just after the version marker, because these reads follow
		/// the header order. LoadExtraData runs here, during base construction, before any subclass
		/// constructor body.
		/// </summary>
		protected FileMatrixLookup(string path, string filename, BinaryReader reader)
		{
			_path = path;
			_filename = filename;
			_size = reader.ReadUInt16();
			_locations = ReadLocations(reader);
			_extraSettings = LoadExtraData(reader);
			AvoidResidentialStreets = _extraSettings.HasAvoidResidentialStreets;
		}

		public bool AvoidResidentialStreets { get; protected set; }
		public bool HasFileBacking
		{
			get { return true; }
		}
		public LatLon[] Locations
		{
			get
			{
				// Returns the coordinates ordered by their stored matrix index, not in dictionary
				// order.
				return ArrayUtils.ConvertAll<SortableEntry<KeyValuePair<LatLon, ushort>, ushort>, LatLon>(
					ArrayUtils.SortBy<KeyValuePair<LatLon, ushort>, ushort>(_locations, input => input.Value),
					input => input.Key.Key);
			}
		}

	    public string RouteMatrixPath
	    {
	        get { return Path.Combine(_path, _filename); }
	    }

        public bool CheckVersion(BinaryReader reader)
        {
            return ReadVersion(reader) == Version;
        }

	    /// <summary>
	    /// Returns null when path is null, the file is missing or the version is not 3, 4 or 5. The
	    /// reader is disposed once the header is read, so lookups reopen the file.
	    /// </summary>
	    public static FileMatrixLookup Create(string path, string filename)
		{
			if (path == null)
				return null;

			var filePath = Path.Combine(path, filename);

			if (!File.Exists(filePath))
				return null;

			using (BinaryReader reader = new BinaryReader(File.OpenRead(filePath)))
			{
                switch (ReadVersion(reader))
                {
                    case 3:
                        return new MatrixV3Lookup(path, filename, reader);
                    case 4:
                        return new MatrixV4Lookup(path, filename, reader);
                    case 5:
                        return new MatrixV5Lookup(path, filename, reader);
                    default:
                        return null;
                }
			}
		}

		public TimeAndDistance? GetTimeAndDistance(LatLon from, LatLon to)
		{
			// Both points must be keys in the location table; otherwise null is returned without
			// touching the file.
			if (_locations.ContainsKey(from) && _locations.ContainsKey(to))
			{
				return GetTimeAndDistanceFromBackingFile(_locations[from], _locations[to]);
			}
			return null;
		}

		protected virtual FastRouteMatrixSettings LoadExtraData(BinaryReader reader)
		{
			return new FastRouteMatrixSettings();
		}

		private Dictionary<LatLon, ushort> ReadLocations(BinaryReader reader)
		{
			var locations = new Dictionary<LatLon, ushort>();
			for (int i = 0; i < _size; i++)
			{
				double lat = reader.ReadDouble();
				double lon = reader.ReadDouble();
				ushort row = reader.ReadUInt16();
				// A repeated coordinate overwrites its earlier index, so the table can hold fewer
				// than _size entries.
				locations[new LatLon(lat, lon)] = row;
			}
			return locations;
		}

		private TimeAndDistance? GetTimeAndDistanceFromBackingFile(ushort from, ushort to)
		{
			// A new stream is opened for every query, and a version that no longer matches this
			// reader gives null.
			using (BinaryReader reader = new BinaryReader(File.OpenRead(RouteMatrixPath)))
			{
				if (CheckVersion(reader))
				{
					ushort size = reader.ReadUInt16();
					return GetTimeAndDistanceFromBackingFile(reader, size, from, to);
				}
			}
			return null;
		}

		private TimeAndDistance? GetTimeAndDistanceFromBackingFile(BinaryReader reader, ushort size, ushort from, ushort to)
		{
			ClearLocations(reader, size);
			return ReadValueFromMatrix(reader, size, from, to);
		}

		private static void ClearLocations(BinaryReader reader, ushort size)
		{
			// Each location entry is two doubles and a ushort, 18 bytes, so 100 locations skip
			// 1800 bytes.
			long reserved = size * (sizeof(double) + sizeof(double) + sizeof(ushort));
			reader.BaseStream.Seek(reserved, SeekOrigin.Current);
		}

        private static int ReadVersion(BinaryReader reader)
        { 
            // The marker is stored offset by 65500, so a stored 65503 gives version 3.
            return reader.ReadUInt16() - 65500;
        }

        private class MatrixV3Lookup : FileMatrixLookup
        {

            public MatrixV3Lookup(string path, string filename, BinaryReader reader)
                : base(path, filename, reader)
            { }

            public override int Version
            {
                get
                {
                    return 3;
                }
            }

            protected override TimeAndDistance? ReadValueFromMatrix(BinaryReader reader, ushort size, ushort fromSlot, ushort toSlot)
            {
                // Cells are stored row by row; with size 4, from 1 and to 2, the target is cell 6.
                uint slot = (uint)fromSlot * size + toSlot;
                uint currentSlot = 0;
                while (currentSlot < slot)
                {
                    // A uint with the top bit set is a 4-byte record whose low 31 bits count empty
                    // cells. Otherwise it is a distance followed by a float of minutes, 8 bytes in
                    // all.
                    uint distance = reader.ReadUInt32();
                    if ((distance & (1u << 31)) > 0)
                        currentSlot += distance ^ (1u << 31);
                    else
                    {
                        reader.BaseStream.Seek(sizeof(uint), SeekOrigin.Current);
                        currentSlot += 1;
                    }
                }
                // If an empty run jumped past the target, or starts at it, the cell has no value.
                if (currentSlot == slot)
                {
                    uint distance = reader.ReadUInt32();
                    if ((distance & (1u << 31)) > 0)
                        return null;
                    float minutes = reader.ReadSingle();
                    return new TimeAndDistance(TimeSpan.FromMinutes(minutes), distance);
                }
                else
                    return null;
            }
        }

        private class MatrixV4Lookup : FileMatrixLookup
        {

            public MatrixV4Lookup(string path, string filename, BinaryReader reader)
                : base(path, filename, reader)
            { }

            public override int Version
            {
                get
                {
                    return 4;
                }
            }

            protected override TimeAndDistance? ReadValueFromMatrix(BinaryReader reader, ushort size, ushort fromSlot, ushort toSlot)
            {
                // A table of size ulong offsets comes first. After reading this row's entry, the
                // remaining entries are skipped, so the offset counts from the end of the table.
                reader.BaseStream.Seek(sizeof(ulong) * fromSlot, SeekOrigin.Current);
                long offset = (long)reader.ReadUInt64();
                offset += sizeof(ulong) * (size - fromSlot - 1);
                reader.BaseStream.Seek(offset, SeekOrigin.Current);
                // Starts as the column index and loses the length of each empty segment before it,
                // leaving the position of the cell among the stored values.
                int reserved = toSlot;
                bool hasData = true;
                ushort lastReserved = 0, currentReserved = 0;
                // The row holds ascending ushort boundaries ending with size, splitting columns
                // into alternating stored and empty segments, starting with a stored one. Example
                // with size 10, boundaries 3, 6, 10 and toSlot 7: 3 closes a stored segment, 6
                // closes the empty span 3 to 6 so reserved drops to 4, and 10 ends the list,
                // making stored value 4 column 7. With toSlot 4, boundary 6 exceeds it inside the
                // empty span, so null is returned.
                while (currentReserved != size)
                {
                    lastReserved = currentReserved;
                    currentReserved = reader.ReadUInt16();
                    if (!hasData)
                    {
                        if (currentReserved > toSlot)
                            return null;
                        else
                            reserved -= currentReserved - lastReserved;
                    }
                    // The state flips to empty only when the stored segment ends at or before
                    // toSlot. Once toSlot lies in a stored segment, the loop just reads on to the
                    // size terminator, leaving the stream at the first value.
                    if (!hasData || currentReserved <= toSlot)
                        hasData = !hasData;
                }
                if (reserved >= 0)
                {
                    // Each stored value is a uint distance and a float of minutes, 8 bytes.
                    reader.BaseStream.Seek(reserved * (sizeof(uint) + sizeof(float)), SeekOrigin.Current);
                    uint distance = reader.ReadUInt32();
                    float minutes = reader.ReadSingle();
                    return new TimeAndDistance(TimeSpan.FromMinutes(minutes), distance);
                }
                return null;
            }

        }


        private class MatrixV5Lookup : MatrixV4Lookup
        {
            public MatrixV5Lookup(string path, string filename, BinaryReader reader)
                : base(path, filename, reader)
            { }

            public override int Version
            {
                get
                {
                    return 5;
                }
            }

            protected override FastRouteMatrixSettings LoadExtraData(BinaryReader reader)
            {
                // A ushort count of characters precedes the serialized settings string.
                ushort size = reader.ReadUInt16();
                var str = new string(reader.ReadChars(size));
                return FastRouteMatrixSettings.Deserialize(str);
            }


            protected override TimeAndDistance? ReadValueFromMatrix(BinaryReader reader, ushort size, ushort fromSlot, ushort toSlot)
            {
                // The settings block sits between the location table and the offset table, so it
                // must be skipped before the version 4 decoding.
                AvoidResidentialStreetsTerm(reader);
                return base.ReadValueFromMatrix(reader, size, fromSlot, toSlot);
            }

            private void AvoidResidentialStreetsTerm(BinaryReader reader)
            {
                ushort size = reader.ReadUInt16();
                // The stored length is used here as a byte count.
                reader.BaseStream.Seek(size, SeekOrigin.Current);
            }
        }
	}
}
