using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using NativeInterop;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.Database
{
    /// <summary>
    /// A connection to an SQLite database of the engine: a file of a repository
    /// ("repository.gbfs!file.db") or the database of a transactional repository.
    /// </summary>
    [Unobfuscated]
    internal class DBConnection : IDisposable
    {
        private IntPtr handle;
        private readonly bool ownsHandle;

        internal DBConnection(string fileName, DBOpenFlags flags)
        {
            var code = SqliteNative.OpenDatabase(fileName, ref handle, flags, IntPtr.Zero);
            ownsHandle = true;
            if (code != ErrorCode.Ok)
            {
                var message = LastError();
                Close();
                throw new IOException("Could not open database " + fileName + ": " + message);
            }
        }

        /// <summary>
        /// Wraps a database handle the engine owns; closing this connection leaves it open.
        /// </summary>
        internal DBConnection(IntPtr handle)
        {
            this.handle = handle;
            ownsHandle = false;
        }

        internal IntPtr Handle
        {
            get { return handle; }
        }

        internal string LastError()
        {
            var message = SqliteNative.ErrorMessage(handle);
            return message == IntPtr.Zero ? string.Empty : StringUtil.FromNativeUtf8(message);
        }

        internal PreparedStatement Prepare(string sql)
        {
            return new PreparedStatement(this, sql);
        }

        /// <summary>
        /// Runs SQL that returns no rows.
        /// </summary>
        internal void Execute(string sql)
        {
            IntPtr errorText = IntPtr.Zero;
            var code = SqliteNative.Execute(handle, sql, null, IntPtr.Zero, ref errorText);
            if (code != ErrorCode.Ok)
            {
                var message = errorText == IntPtr.Zero ? LastError() : StringUtil.FromNativeUtf8(errorText);
                throw new InvalidOperationException("SQL error (" + (int)code + "): " + message + " in " + sql);
            }
        }

        internal void GetLastInsertRowId(ref long rowId)
        {
            SqliteNative.LastInsertRowId(handle, ref rowId);
        }

        internal int GetTotalChanges()
        {
            return SqliteNative.TotalChanges(handle);
        }

        internal void Close()
        {
            if (handle != IntPtr.Zero && ownsHandle)
                SqliteNative.Close(handle);
            handle = IntPtr.Zero;
        }

        public void Dispose()
        {
            Close();
        }
    }

    /// <summary>
    /// A compiled SQL statement. Parameters are named (@name in the SQL, bound by name without
    /// the @); rows are read with <see cref="Read"/> and the Read... column accessors.
    /// </summary>
    [Unobfuscated]
    internal class PreparedStatement : IDisposable
    {
        private readonly DBConnection connection;
        private IntPtr statement;

        internal PreparedStatement(DBConnection connection, string sql)
        {
            this.connection = connection;
            var code = SqliteNative.Prepare(connection.Handle, sql, -1, ref statement, IntPtr.Zero);
            if (code != ErrorCode.Ok)
                throw new InvalidOperationException("SQL error (" + (int)code + "): " + connection.LastError() + " in " + sql);
        }

        /// <summary>
        /// Moves to the next row; false when there are no more.
        /// </summary>
        internal bool Read()
        {
            var code = SqliteNative.Step(statement);
            if (code == ErrorCode.Row)
                return true;
            if (code == ErrorCode.Done)
            {
                SqliteNative.Reset(statement);
                return false;
            }
            throw new InvalidOperationException("SQL error (" + (int)code + "): " + connection.LastError());
        }

        /// <summary>
        /// Runs a statement that returns no rows, and readies it to run again.
        /// </summary>
        internal void Run()
        {
            var code = SqliteNative.Step(statement);
            SqliteNative.Reset(statement);
            if (code != ErrorCode.Done && code != ErrorCode.Row)
                throw new InvalidOperationException("SQL error (" + (int)code + "): " + connection.LastError());
        }

        private static string ParameterName(string name)
        {
            return "@" + name;
        }

        private static void Check(ErrorCode code, string name)
        {
            if (code != ErrorCode.Ok)
                throw new ArgumentException("Could not bind parameter " + name + " (" + (int)code + ")");
        }

        internal void Bind(string name, string value)
        {
            if (value == null)
            {
                BindNull(name);
                return;
            }
            int length;
            var utf8 = StringUtil.ToNativeUtf8(value, out length);
            try
            {
                // The engine copies the text (length given, not terminated).
                Check(SqliteNative.BindNamedText(statement, ParameterName(name), utf8, length), name);
            }
            finally
            {
                Marshal.FreeHGlobal(utf8);
            }
        }

        internal void Bind(string name, long value)
        {
            Check(SqliteNative.BindNamedInt64(statement, ParameterName(name), value), name);
        }

        internal void Bind(string name, int value)
        {
            Check(SqliteNative.BindNamedInt(statement, ParameterName(name), value), name);
        }

        internal void Bind(string name, double value)
        {
            Check(SqliteNative.BindNamedDouble(statement, ParameterName(name), value), name);
        }

        /// <summary>
        /// Times are stored as ticks.
        /// </summary>
        internal void Bind(string name, DateTime value)
        {
            Bind(name, value.Ticks);
        }

        internal void Bind(string name, byte[] value)
        {
            if (value == null)
            {
                BindNull(name);
                return;
            }
            // A destructor of -1 (SQLITE_TRANSIENT) makes the engine copy the bytes.
            Check(SqliteNative.BindNamedBlob(statement, ParameterName(name), value, value.Length, new IntPtr(-1)), name);
        }

        internal void BindNull(string name)
        {
            Check(SqliteNative.BindNamedNull(statement, ParameterName(name)), name);
        }

        internal long ReadInt64(int column)
        {
            long value = 0;
            SqliteNative.ColumnInt64(statement, column, ref value);
            return value;
        }

        internal int ReadInt(int column)
        {
            return SqliteNative.ColumnInt(statement, column);
        }

        internal double ReadDouble(int column)
        {
            double value = 0;
            SqliteNative.ColumnDouble(statement, column, ref value);
            return value;
        }

        internal string ReadText(int column)
        {
            var text = SqliteNative.ColumnText(statement, column);
            if (text == IntPtr.Zero)
                return null;
            return StringUtil.FromNativeUtf8(text, SqliteNative.ColumnBytes(statement, column));
        }

        internal DateTime ReadDateTime(int column)
        {
            return new DateTime(ReadInt64(column));
        }

        internal byte[] ReadBlob(int column)
        {
            var data = SqliteNative.ColumnBlob(statement, column);
            var length = SqliteNative.ColumnBytes(statement, column);
            if (data == IntPtr.Zero)
                return null;
            var bytes = new byte[length];
            Marshal.Copy(data, bytes, 0, length);
            return bytes;
        }

        internal Geometry.Polygon ReadPolygon(int column)
        {
            var bytes = ReadBlob(column);
            return bytes == null ? null : ReadPolygon(bytes);
        }

        /// <summary>
        /// The blob form of a polygon: the number of rings, then for each ring (outer ring first)
        /// its number of points and each point's raw x and y (4 bytes each, little-endian).
        /// </summary>
        internal byte[] WritePolygon(Geometry.Polygon polygon)
        {
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                var rings = new List<Geometry.Polygon.Ring>();
                rings.Add(polygon.OuterRing);
                rings.AddRange(polygon.InnerRings);
                writer.Write(rings.Count);
                foreach (var ring in rings)
                {
                    var points = ring.Points.Points;
                    writer.Write(points.Length);
                    foreach (var point in points)
                    {
                        writer.Write(point._x);
                        writer.Write(point._y);
                    }
                }
                writer.Flush();
                return stream.ToArray();
            }
        }

        internal static Geometry.Polygon ReadPolygon(byte[] bytes)
        {
            using (var reader = new BinaryReader(new MemoryStream(bytes)))
            {
                int ringCount = reader.ReadInt32();
                var rings = new Geometry.LineString[ringCount];
                for (int r = 0; r < ringCount; r++)
                {
                    var points = new LatLon[reader.ReadInt32()];
                    for (int i = 0; i < points.Length; i++)
                    {
                        uint x = reader.ReadUInt32();
                        uint y = reader.ReadUInt32();
                        points[i] = LatLon.FromXY(x, y);
                    }
                    rings[r] = new Geometry.LineString(points);
                }
                return new Geometry.Polygon(rings);
            }
        }

        public void Dispose()
        {
            if (statement != IntPtr.Zero)
                SqliteNative.Finalize(statement);
            statement = IntPtr.Zero;
        }
    }
}
