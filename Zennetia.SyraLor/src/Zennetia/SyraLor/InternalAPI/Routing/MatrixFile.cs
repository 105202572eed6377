using System;
using System.Collections.Generic;
using System.IO;
using Zennetia.SyraLor.Internal.Routing.ContractionHierarchy;
using Zennetia.SyraLor.Routing;

namespace Zennetia.SyraLor.InternalAPI.Routing
{
    /// <summary>
    /// A route matrix stored in a file, in the layout <see cref="FileMatrixLookup"/> reads
    /// (version 5): the version (+65500) and size as ushorts; per location its lat and lon
    /// (doubles) and row (ushort); the settings as a length-prefixed string; a table of one ulong
    /// per row giving the row's offset counted from the end of the table; then per row the
    /// boundaries of its runs of filled and empty cells (ushorts, starting with a filled run and
    /// ending with the size) followed by the filled cells as a uint distance (metres) and a float
    /// time (minutes).
    /// A matrix being built gets its rows with <see cref="WriteRow"/>; the file is written once
    /// every row is there (or when its path is read).
    /// </summary>
    internal class MatrixFile
    {
        private const int VersionOffset = 65500;

        private readonly string filePath;
        private readonly ushort size;
        private readonly int version;
        private readonly LatLon[] locations;
        private readonly byte[][] rows;
        private FastRouteMatrixSettings settings = new FastRouteMatrixSettings();
        private int rowsWritten;
        private bool dirty;

        // reading: offset of the row table in the file
        private long rowTableStart = -1;

        private MatrixFile(string filePath, ushort size, int version)
        {
            this.filePath = filePath;
            this.size = size;
            this.version = version;
            locations = new LatLon[size];
            rows = new byte[size][];
        }

        /// <summary>Starts a new matrix file of <paramref name="size"/> rows.</summary>
        internal static MatrixFile Create(string fileName, int size, int version)
        {
            if (version != 5)
                throw new NotSupportedException("Only version 5 matrix files are written");
            return new MatrixFile(fileName, checked((ushort)size), version);
        }

        /// <summary>
        /// Opens a matrix file for reading: the number of locations, their rows and a stop for
        /// each row. Null when there is no such file or it is not of a version that is read.
        /// </summary>
        internal static MatrixFile Open(string path, out int locationsCount, ref Dictionary<LatLon, int> locations, ref RouteStop[] stops)
        {
            locationsCount = 0;
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
                return null;
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                int version = reader.ReadUInt16() - VersionOffset;
                if (version != 5)
                    return null;
                ushort size = reader.ReadUInt16();
                var file = new MatrixFile(path, size, version);
                locations = new Dictionary<LatLon, int>();
                for (int i = 0; i < size; i++)
                {
                    var location = new LatLon(reader.ReadDouble(), reader.ReadDouble());
                    ushort row = reader.ReadUInt16();
                    file.locations[row] = location;
                    locations[location] = row;
                }
                ushort settingsLength = reader.ReadUInt16();
                file.settings = FastRouteMatrixSettings.Deserialize(new string(reader.ReadChars(settingsLength)));
                file.rowTableStart = reader.BaseStream.Position;

                stops = new RouteStop[size];
                for (int i = 0; i < size; i++)
                    stops[i] = new RouteStop(file.locations[i]);
                locationsCount = size;
                return file;
            }
        }

        /// <summary>Path of the file; the file is written first when rows changed.</summary>
        internal string FilePath
        {
            get
            {
                if (dirty)
                    Flush();
                return filePath;
            }
        }

        /// <summary>Stores the vehicle in the file's settings.</summary>
        internal void SetVehicleSpec(VehicleSpec vehicleSpec)
        {
            settings.HasAvoidResidentialStreets = vehicleSpec.VehicleType == VehicleType.StraightTruck;
            dirty = true;
        }

        /// <summary>
        /// Stores a row: distances (metres) and times (seconds) to every column; cells holding the
        /// empty values of <see cref="FastRouteMatrix"/> are left empty.
        /// </summary>
        internal void WriteRow(LatLon location, ushort slot, double[] distances, double[] times)
        {
            lock (rows)
            {
                if (rows[slot] == null)
                    rowsWritten++;
                locations[slot] = location;
                rows[slot] = EncodeRow(distances, times);
                dirty = true;
                if (rowsWritten == size)
                    Flush();
            }
        }

        /// <summary>Writes every row of a calculated matrix and the file.</summary>
        internal void AddFromRouteMatrix(FastRouteMatrix matrix)
        {
            settings = matrix.ExtraSettings;
            RouteStop[] stops = matrix.Stops;
            for (int row = 0; row < stops.Length && row < size; row++)
                WriteRow(stops[row].Location, (ushort)row, matrix.Distances(row), matrix.Times(row));
            Flush();
        }

        /// <summary>
        /// Reads every row of an opened file and hands it to <paramref name="handler"/>; false when
        /// the file cannot be read.
        /// </summary>
        internal bool TraverseAll(RowCalculatedHandler handler, out FastRouteMatrixSettings fileSettings)
        {
            fileSettings = settings;
            if (rowTableStart < 0)
                return false;
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(filePath)))
                {
                    reader.BaseStream.Seek(rowTableStart, SeekOrigin.Begin);
                    var offsets = new long[size];
                    for (int i = 0; i < size; i++)
                        offsets[i] = (long)reader.ReadUInt64();
                    long rowsStart = reader.BaseStream.Position;

                    for (int row = 0; row < size; row++)
                    {
                        reader.BaseStream.Seek(rowsStart + offsets[row], SeekOrigin.Begin);
                        handler(this, new RowCalculatedEventArgs(row, locations[row], ReadRow(reader)));
                    }
                }
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (InvalidDataException)
            {
                return false;
            }
        }

        private Cost[] ReadRow(BinaryReader reader)
        {
            var filled = new bool[size];
            bool hasData = true;
            ushort last = 0, current = 0;
            while (current != size)
            {
                current = reader.ReadUInt16();
                if (current > size || current < last)
                    throw new InvalidDataException("Bad row in matrix file " + filePath);
                for (int i = last; i < current; i++)
                    filled[i] = hasData;
                hasData = !hasData;
                last = current;
            }

            var costs = new Cost[size];
            for (int i = 0; i < size; i++)
            {
                if (filled[i])
                {
                    uint distance = reader.ReadUInt32();
                    float minutes = reader.ReadSingle();
                    costs[i] = new Cost(new CostType[] { CostType.Distance, CostType.Time }, distance, minutes * 60.0, 0, 0, new NativeInterop.NullPenaltyTranscoder());
                }
                else
                {
                    costs[i] = new Cost(new CostType[] { CostType.Distance, CostType.Time }, FastRouteMatrix.EmptyDistance, FastRouteMatrix.EmptyTime, 0, 0, new NativeInterop.NullPenaltyTranscoder());
                }
            }
            return costs;
        }

        private byte[] EncodeRow(double[] distances, double[] times)
        {
            var filled = new bool[size];
            for (int i = 0; i < size; i++)
                filled[i] = i < distances.Length && i < times.Length && IsValue(distances[i], FastRouteMatrix.EmptyDistance) && IsValue(times[i], FastRouteMatrix.EmptyTime);

            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                // run boundaries, starting in a filled run
                bool state = true;
                for (int i = 0; i < size; i++)
                {
                    if (filled[i] != state)
                    {
                        writer.Write((ushort)i);
                        state = filled[i];
                    }
                }
                writer.Write(size);
                for (int i = 0; i < size; i++)
                {
                    if (!filled[i])
                        continue;
                    writer.Write((uint)Math.Round(distances[i]));
                    writer.Write((float)(times[i] / 60.0));
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        private static bool IsValue(double value, double empty)
        {
            return value != empty && !double.IsNaN(value) && !double.IsInfinity(value) && value >= 0 && value < FastRouteMatrix.EmptyDistance;
        }

        /// <summary>Writes the whole file from the rows stored so far (missing rows empty).</summary>
        private void Flush()
        {
            lock (rows)
            {
                string directory = Path.GetDirectoryName(filePath);
                if (!string.IsNullOrEmpty(directory))
                    Directory.CreateDirectory(directory);
                using (var writer = new BinaryWriter(File.Create(filePath)))
                {
                    writer.Write((ushort)(version + VersionOffset));
                    writer.Write(size);
                    for (int i = 0; i < size; i++)
                    {
                        writer.Write(locations[i].Lat);
                        writer.Write(locations[i].Lon);
                        writer.Write((ushort)i);
                    }
                    char[] settingsText = settings.Serialize().ToCharArray();
                    writer.Write((ushort)settingsText.Length);
                    writer.Write(settingsText);

                    byte[] emptyRow = null;
                    long offset = 0;
                    for (int i = 0; i < size; i++)
                    {
                        writer.Write((ulong)offset);
                        offset += (rows[i] ?? (emptyRow = emptyRow ?? EmptyRow())).Length;
                    }
                    for (int i = 0; i < size; i++)
                        writer.Write(rows[i] ?? (emptyRow = emptyRow ?? EmptyRow()));
                }
                dirty = false;
            }
        }

        /// <summary>A row of empty cells: an empty run from 0 to the end.</summary>
        private byte[] EmptyRow()
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write((ushort)0);
                writer.Write(size);
                writer.Flush();
                return stream.ToArray();
            }
        }
    }
}
