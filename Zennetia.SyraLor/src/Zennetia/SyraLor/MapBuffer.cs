/*
 * Holds MapBuffer, a struct of per-side integer margins, and SpeedLimit, a serializable class
 * pairing a speed value with the source it came from. Every constructor only stores its arguments,
 * with no validation or unit conversion.
 */
using System;

namespace Zennetia.SyraLor
{
	public struct MapBuffer
	{
		public int Left;
		public int Right;
		public int Top;
		public int Bottom;

		/// <summary>
		/// Applies one size to all four sides, so MapBuffer(10) gives Left, Right, Top and Bottom
		/// all equal to 10.
		/// </summary>
		public MapBuffer(int bufferSize)
			: this(bufferSize, bufferSize, bufferSize, bufferSize)
		{
		}

		public MapBuffer(int leftBuffer, int rightBuffer, int topBuffer, int bottomBuffer)
		{
			Left = leftBuffer;
			Right = rightBuffer;
			Top = topBuffer;
			Bottom = bottomBuffer;
		}
	}

	[Internal.JSONSerializable]
	public class SpeedLimit
	{
		/// <summary>
		/// Speed limit for a given road
		/// </summary>
		[Internal.Serialize]
		public SpeedValue Speed;
		/// <summary>
		/// Type of source the speed limit comes from
		/// </summary>
		[Internal.Serialize]
		public Routing.SpeedLimitSource Source;

		public SpeedLimit(SpeedValue value, Routing.SpeedLimitSource source)
		{
			Speed = value;
			Source = source;
		}

		public SpeedLimit(int speed, SpeedUnit units, Routing.SpeedLimitSource source)
		{
			Speed = new SpeedValue(speed, units);
			Source = source;
		}

		/// <summary>
		/// Source falls back to None here, unlike the parameterless constructor, which uses
		/// Invalid.
		/// </summary>
		public SpeedLimit(int speed, SpeedUnit units)
			: this(speed, units, Routing.SpeedLimitSource.None)
		{
		}

		/// <summary>
		/// Marking Source as Invalid keeps an empty limit distinct from one built with a speed and
		/// no source.
		/// </summary>
		public SpeedLimit()
		{
			Speed = new SpeedValue();
			Source = Routing.SpeedLimitSource.Invalid;
		}
	}
}
