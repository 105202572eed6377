/*
 * Attaches to a method the time it is expected to take, stored as a TimeSpan.
 */
using System;

namespace Zennetia.SyraLor.GeoStream.Server
{
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false)]
	public sealed class MaximumExpectedProcessingTimeAttribute : Attribute
	{
		/// <summary>
		/// Equals int.MaxValue milliseconds, about 24.8 days once converted to a TimeSpan.
		/// </summary>
		public const int NoTimeLimit = int.MaxValue;

		public MaximumExpectedProcessingTimeAttribute(int milliseconds)
		{
			Value = TimeSpan.FromMilliseconds(milliseconds);
		}

		public TimeSpan Value { get; private set; }
	}
}
