namespace Zennetia.SyraLor {
	using System;
	using System.Runtime.InteropServices;
	using System.Text;

	using Zennetia.SyraLor.Geometry;

	// The conversion of map objects into the native engine's feature struct: column
	// descriptors (type code and 32-byte name), the packed column values, and the geometry.
	public abstract partial class GISObject {

		partial class StringPointerField {
			public unsafe object ReadValue (uint segment, byte *value) {
				IntPtr str = *(IntPtr *)value;
				return str == IntPtr.Zero ? null : StringUtil.FromNativeUtf8 (str);
			}

			public unsafe void WriteValue (IntPtr alloc, object value, byte *data) {
				var bytes = Encoding.UTF8.GetBytes ((string)value ?? string.Empty);
				var str = GBMarshalHelper.Alloc (alloc, bytes.Length + 1);
				Marshal.Copy (bytes, 0, str, bytes.Length);
				Marshal.WriteByte (str, bytes.Length, 0);
				*(IntPtr *)data = str;
			}
		}

		/// <summary>
		/// Builds the native feature: one column per entry of Columns, in order, and the given
		/// native geometry. Everything is allocated through <paramref name="alloc"/>.
		/// </summary>
		internal unsafe GBMarshalHelper.NativeFeature* ToNativeFeature (IntPtr alloc, IntPtr geometry) {
			var feature = (GBMarshalHelper.NativeFeature*)GBMarshalHelper.Alloc (alloc, sizeof (GBMarshalHelper.NativeFeature));
			feature->offset = FeatureInfo.Empty;
			feature->geometry = geometry;
			feature->columnData.numColumns = m_columns.Length;

			byte* columns = (byte*)GBMarshalHelper.Alloc (alloc, Math.Max (1, COLUMN_SIZE * m_columns.Length));
			feature->columnData.columns = new IntPtr (columns);

			int valuesSize = 0;
			foreach (var column in m_columns)
				valuesSize += GetField (GetFieldType (m_values[column])).GetSize ();
			byte* values = (byte*)GBMarshalHelper.Alloc (alloc, Math.Max (1, valuesSize));
			feature->columnData.values = new IntPtr (values);

			foreach (var column in m_columns) {
				object value = m_values[column];
				FieldDataType type = GetFieldType (value);
				*(int*)columns = (int)type;
				var name = Encoding.ASCII.GetBytes (column);
				for (int i = 0; i < COLUMN_NAME_SIZE; i++)
					columns[4 + i] = i < name.Length && i < COLUMN_NAME_SIZE - 1 ? name[i] : (byte)0;
				columns += COLUMN_SIZE;

				IFieldAccessor field = GetField (type);
				field.WriteValue (alloc, value, values);
				values += field.GetSize ();
			}
			return feature;
		}
	}

	public partial class Line {
		internal override unsafe GBMarshalHelper.NativeFeature* ToNative (IntPtr alloc) {
			// Only a single geometry has a native form (see MultiLine).
			if (Geometries.Length != 1)
				throw new NotSupportedException ();
			return ToNativeFeature (alloc, new IntPtr (Geometries[0].ToNative (alloc)));
		}
	}

	public partial class Polygon {
		internal override unsafe GBMarshalHelper.NativeFeature* ToNative (IntPtr alloc) {
			if (Geometries.Length != 1)
				throw new NotSupportedException ();
			return ToNativeFeature (alloc, new IntPtr (Geometries[0].ToNative (alloc)));
		}
	}

	public partial class PointFeature {
		internal override unsafe GBMarshalHelper.NativeFeature* ToNative (IntPtr alloc) {
			return ToNativeFeature (alloc, new IntPtr (new LineString (Geometries).ToNative (alloc)));
		}
	}

	public partial class PointAddress {
		internal override unsafe GBMarshalHelper.NativeFeature* ToNative (IntPtr alloc) {
			return ToNativeFeature (alloc, new IntPtr (new LineString (StreetLocation, DisplayLocation).ToNative (alloc)));
		}
	}
}
