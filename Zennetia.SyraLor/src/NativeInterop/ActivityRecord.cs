/*
 * Bundles a numeric id, an IPRange value and a timestamp, set once in the constructor and exposed
 * through get-only properties.
 */
using System;


namespace NativeInterop
{
	class ActivityRecord
	{
		private ulong id;
		private IPRange kind;
		private DateTime timestamp;

		/// <summary>
		/// Arguments are stored without any validation.
		/// </summary>
		public ActivityRecord( ulong id,
			IPRange kind, DateTime
			timestamp )
		{
			this.id=id;
			this.timestamp=timestamp;
			this.kind=kind;
		}

		public ulong Id
		{
			get { return id; }
		}

		public IPRange Kind
		{
			get { return kind; }
		}

		public DateTime Timestamp
		{
			get { return timestamp; }
		}
	}
}
