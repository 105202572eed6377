/*
 * Base class for map features that keeps attribute values in a hashtable keyed by column name,
 * alongside an ordered array of column names. The native constructor walks a column descriptor
 * table in step with a packed values buffer. For each column it reads a type code, picks a
 * stateless accessor from a static table, reads the value, and advances by that accessor's size.
 * Subclasses supply the feature type, geometry text, distance and native conversion. The indexer's
 * getter retries a lowercased key, and its setter registers new column names.
 */
namespace Zennetia.SyraLor {
	using System;
	using System.Collections;
	using System.Collections.Generic;
	using System.Runtime.InteropServices;

	using Zennetia.SyraLor.Geometry;
	using Zennetia.SyraLor.Internal;
	using Zennetia.SyraLor.Measurement;
	
	
	[JSONSerializable]
	public abstract partial class GISObject : IMapFeature {
		
		[Unobfuscated, Serialize]
		internal Hashtable m_values;
		
		[Serialize,Unobfuscated]
		internal string[] m_columns;
		
		/// <summary>
		/// Each column descriptor is a 4-byte type code followed by a fixed 32-byte name slot, so
		/// descriptors sit 36 bytes apart.
		/// </summary>
		const int COLUMN_NAME_SIZE = 32;
		const int COLUMN_SIZE = 4 + COLUMN_NAME_SIZE;
		
/////////////////////////////////////////////////////////////////////////////////////////////////

		public abstract FeatureType FeatureType { get; }

		internal abstract unsafe GBMarshalHelper.NativeFeature* ToNative (IntPtr alloc);
		public abstract string WKT { get; }

		public abstract double DistanceTo (LatLon location, DistanceUnit units);

/////////////////////////////////////////////////////////////////////////////////////////////////

		internal GISObject () {
			m_values = new Hashtable();
			m_columns = new string[0];
		}

/////////////////////////////////////////////////////////////////////////////////////////////////

		internal unsafe GISObject (GBMarshalHelper.NativeFeature *feature) {
			// The file offset is handed to every accessor as its segment; among the shown readers
			// only string lookups use it.
			uint offset = feature->offset.file;
			byte* columns = (byte*)(void*)feature->columnData.columns;
			int colCount = feature->columnData.numColumns;

			m_values = new Hashtable ();
			m_columns = new string[colCount];

			byte *dataPointer = (byte*)feature->columnData.values;

			// Example with an Int column then a Double column: both descriptor reads advance 36
			// bytes, and the second value is read 4 bytes into the values buffer.
			for (int i = 0; i < colCount; i++) {

				FieldDataType dataType = (FieldDataType)(*(int*)columns);
				columns += 4;

				// The name is read from the start of its slot, and the pointer then skips the full
				// 32 bytes whatever the name's length.
				m_columns[i] = NativeInterop.NativeMemory.PtrToStringAnsi(new IntPtr(columns));
				columns += COLUMN_NAME_SIZE;

				IFieldAccessor field = GetField(dataType);
				
				// A repeated column name overwrites the earlier value in the hashtable, while the
				// column array keeps both entries.
				m_values[m_columns[i]] = field.ReadValue(offset, dataPointer);
				dataPointer += field.GetSize();
			}
		}
/////////////////////////////////////////////////////////////////////////////////////////////

		#region GetField

		interface IFieldAccessor {
			/// <summary>
			/// The loader relies on GetSize to step from one packed value to the next, so it must
			/// match the bytes that ReadValue consumes.
			/// </summary>
			int GetSize ();
			unsafe object ReadValue (uint segment, byte* value);
			unsafe void WriteValue (IntPtr alloc, object value, byte* data);
		}

		class IntField : IFieldAccessor {
			public int GetSize () {
				return 4;
			}

			public unsafe object ReadValue (uint segment, byte *value) {
				return *((int *)value);
			}

			public unsafe void WriteValue (IntPtr alloc, object value, byte *data) {
				*(int*)data = (int)value;
			}
		}

		class LongField : IFieldAccessor {
			public int GetSize () {
				return 8;
			}

			public unsafe object ReadValue (uint segment, byte *value) {
				return *((long *)value);
			}

			public unsafe void WriteValue (IntPtr alloc, object value, byte *data) {
				*(long*)data = (long)value;
			}
		}

		/// <summary>
		/// The 4-byte slot holds an unsigned string id, which ReadValue resolves together with the
		/// segment; writing throws NotSupportedException.
		/// </summary>
		class StringLookupField : IFieldAccessor {
			public int GetSize () {
				return 4;
			}

			public unsafe object ReadValue (uint segment, byte *data) {
				GBMarshalHelper.gb_string str;

				NativeInterop.NativeMethods2.ReadNamedString (segment, *((uint *)data), out str);

				return StringUtil.GBStringToString (str);
			}

			public unsafe void WriteValue (IntPtr alloc, object value, byte *data) {
				throw new NotSupportedException ();
			}
		}

		partial class StringPointerField : IFieldAccessor {
			/// <summary>
			/// The slot is pointer-sized, so it is 4 or 8 bytes depending on the process bitness.
			/// </summary>
			public unsafe int GetSize () {
				return sizeof (byte *);
			}
		}

		class FloatField : IFieldAccessor {
			public int GetSize () {
				return 4;
			}

			public unsafe object ReadValue (uint segment, byte *value) {
				return *((float *)value);
			}

			public unsafe void WriteValue (IntPtr alloc, object value, byte *data) {
				*(float*)data = (float)value;
			}
		}

		class DoubleField : IFieldAccessor {
			public int GetSize () {
				return 8;
			}

			public unsafe object ReadValue (uint segment, byte *value) {
				return *((double *)value);
			}

			public unsafe void WriteValue (IntPtr alloc, object value, byte *data) {
				*(double*)data = (double)value;
			}
		}

		/// <summary>
		/// Booleans occupy 4 bytes: any nonzero value reads as true, and writes store 1 or 0.
		/// </summary>
		class BoolField : IFieldAccessor {
			public int GetSize () {
				return 4;
			}

			public unsafe object ReadValue (uint segment, byte *value) {
				return *((int *)value) != 0;
			}

			public unsafe void WriteValue (IntPtr alloc, object value, byte *data) {
				*(int*)data = (bool)value ? 1 : 0;
			}
		}

		/// <summary>
		/// The 8-byte slot holds a DateTime tick count, so values read back with an unspecified
		/// kind.
		/// </summary>
		class DateTimeField : IFieldAccessor {
			public int GetSize () {
				return 8;
			}

			public unsafe object ReadValue (uint segment, byte *value) {
				return new DateTime (*((long *)value));
			}

			public unsafe void WriteValue (IntPtr alloc, object value, byte *data) {
				*(long*)data = ((DateTime)value).Ticks;
			}
		}

		[Unobfuscated]
		internal enum FieldDataType {
			FdtStringLookup = 0,
			FdtDateTime = 1,
			FdtBool = 2,
			FdtInt = 3,
			FdtFloat = 4,
			FdtDouble  = 5,
			FdtLong = 6,
			FdtStringPointer = 7,
			FdtUnknown = 8,
		}

		static IFieldAccessor[] g_fields = new IFieldAccessor[]  {
			new StringLookupField (),
			new DateTimeField (),
			new BoolField (),
			new IntField (),
			new FloatField (),
			new DoubleField (),
			new LongField (),
			new StringPointerField (),
		};

		IFieldAccessor GetField (FieldDataType type) {
			return g_fields[(int)type];
		}


		/// <summary>
		/// Matching is on the exact boxed type, and any other type throws. Strings map to the
		/// pointer form, not the lookup form.
		/// </summary>
		FieldDataType GetFieldType (object o) {
			if (o is string) {
				return FieldDataType.FdtStringPointer;
			}
			else if (o is DateTime) {
				return FieldDataType.FdtDateTime;
			}
			else if (o is bool) {
				return FieldDataType.FdtBool;
			}
			else if (o is int) {
				return FieldDataType.FdtInt;
			}
			else if (o is float) {
				return FieldDataType.FdtFloat;
			}
			else if (o is double) {
				return FieldDataType.FdtDouble;
			}
			else if (o is long) {
				return FieldDataType.FdtLong;
			}
			else {
				throw new NotSupportedException ();
			}
		}
		#endregion

		public string[] Columns {
			get {
				// Returns a copy, so callers cannot reorder or replace the internal column list.
				string[] cols = new string[m_columns.Length];
				m_columns.CopyTo(cols, 0);
				return cols;
			}
		}


		public object this[string column] {
			get {
				// Lookups use the key as given, matching how the setter and loader store it, then
				// the lowercased key, as transactional tables store their column names lowercased.
				if (m_values.ContainsKey(column)) {
					return m_values[column];
				}
				if (m_values.ContainsKey(column.ToLower())) {
					return m_values[column.ToLower()];
				}
				return null;
			}
			set {
				// Array.IndexOf uses exact string equality, so "Name" and "name" become two
				// separate columns.
				m_values[column] = value;
				if (Array.IndexOf(m_columns, column) < 0) {
					m_columns = ArrayUtils.Append(m_columns, column);
				}
			}
		}
	}
}
