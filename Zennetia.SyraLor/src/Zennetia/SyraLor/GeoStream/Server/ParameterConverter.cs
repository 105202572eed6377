using System;
using System.Globalization;

namespace Zennetia.SyraLor.GeoStream.Server
{
	/// <summary>
	/// Matches decoded JSON values to the parameters of a JSON-RPC method: JSON numbers fit any
	/// numeric or enum parameter, and strings fit enum and Guid parameters as well as strings.
	/// </summary>
	internal static class ParameterConverter
	{
		static bool IsNumber(object value)
		{
			return value is double || value is float || value is decimal || value is long || value is int
				|| value is short || value is byte || value is ulong || value is uint || value is ushort || value is sbyte;
		}

		static bool IsNumericType(Type type)
		{
			type = Nullable.GetUnderlyingType(type) ?? type;
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.Byte:
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return !type.IsEnum;
				default:
					return false;
			}
		}

		internal static bool IsInstanceOfType(Type type, object value)
		{
			if (type.IsInstanceOfType(value)) return true;
			if (IsNumber(value)) return IsNumericType(type) || type.IsEnum;
			if (value is string) return type.IsEnum || type == typeof(Guid);
			return false;
		}

		internal static bool IsTypeConvertable(Type type)
		{
			return IsNumericType(type) || type.IsEnum || type == typeof(Guid);
		}

		internal static object ConvertType(Type type, object value)
		{
			if (type.IsInstanceOfType(value)) return value;
			if (type.IsEnum)
			{
				var text = value as string;
				return text != null ? Enum.Parse(type, text, true) : Enum.ToObject(type, Convert.ToInt64(value, CultureInfo.InvariantCulture));
			}
			if (type == typeof(Guid)) return new Guid((string)value);
			return Convert.ChangeType(value, Nullable.GetUnderlyingType(type) ?? type, CultureInfo.InvariantCulture);
		}
	}
}
