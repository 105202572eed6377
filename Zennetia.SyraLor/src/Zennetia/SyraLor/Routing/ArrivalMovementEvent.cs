/*
 * Holds the state behind an arrival instruction and builds the ArrivalMovement from it. Assigning
 * interDesc fills the target street, heading and first and last links. The destination names are
 * computed on first read and cached, unless deserialization has already set them. next is also
 * held in a field, and the getter prefers that field over the base value.
 */
#region Namespace Imports

using System;

using NativeInterop;

using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Internal;


#endregion

namespace Zennetia.SyraLor.Routing
{
	[IncludeAllMembers(AllMembers = true)]
	[Serializable]
	[JSONSerializable]
	internal class ArrivalMovementEvent : MovementEvent
	{
		private DrivingEvent _strongRefNext;

		// json compat
		protected ArrivalMovementEvent() {}
		public ArrivalMovementEvent(IntersectionDescription intr, Directions directions)
			: base(intr, directions) {}
		
		public override DrivingEvent next { get{ return _strongRefNext ?? base.next; } 
			set
			{
				base.next = value;
				_strongRefNext = value;
			}
		}

		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		public IntersectionDescription PrevLeft;
		
		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		public IntersectionDescription PrevRight;
		
		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		private IntersectionDescription idesc;
		public IntersectionDescription interDesc
		{
			get{ return idesc; }
			set
			{
				idesc = value;
				// An empty entered-street name falls back to the first name of the
				// reverse-geocoded address at the description's last location. It stays empty when
				// that address has no names.
				TargetStreet = idesc.EnterStreetName;
				
				if(String.IsNullOrEmpty(TargetStreet))
				{
					var enterAddress = GeoCoder.ReverseGeoCode(idesc.last.loc);
					TargetStreet = enterAddress.Names.Length > 0 ? enterAddress.Names[0]: TargetStreet;
				}

				heading = idesc.ExitHeading;
				FirstLink = value.inbound;
				LastLink = value.outbound;
			}
		}

		[Serialize(OnlyIf = GeoStreamMode.Navigation)]
		[OptionalMember]
		internal string DestinationName
		{
			// The result is cached here, but a null from GetDestinationName is not kept, so the
			// lookup runs again on the next read.
			get{ return m_DestinationName??(m_DestinationName=GetDestinationName()); }
			private set { m_DestinationName = value; }
		}
		private string m_DestinationName;

		[Serialize(OnlyIf=GeoStreamMode.Navigation)]
		[OptionalMember]
		internal string DestinationPrimaryName
		{
			get
			{
				if(m_DestinationPrimaryName != null)
					return m_DestinationPrimaryName;

				IntersectionDescription destinationIntersection = (idesc.next != null ? idesc.next : idesc);
				Address destinationLocation = GeoCoder.ReverseGeoCode(destinationIntersection.loc);

				// Caching an empty string instead of null stops a failed geocode from being
				// retried on every read.
				m_DestinationPrimaryName = destinationLocation == null ? String.Empty : destinationLocation.PrimaryName;
				return m_DestinationPrimaryName;
			}
			private set { m_DestinationPrimaryName = value; }
		}
		private string m_DestinationPrimaryName;

		private string GetDestinationName()
		{
			// next must be an ArriveEvent, or this cast throws.
			var destinationStop = ((ArriveEvent)next).RouteStop;
			string ret = null;
			if(destinationStop != null && !String.IsNullOrEmpty(destinationStop.Description))
			{
				ret = destinationStop.Description;
			}
			else
			{
				IntersectionDescription destinationIntersection = (idesc.next != null ? idesc.next : idesc);
				Address destinationLocation = GeoCoder.ReverseGeoCode(destinationIntersection.loc);
				if(destinationLocation != null)
				{
					ret = AddressFormatter.Default.GetShortLineForm(destinationLocation.GetStructuredAddress(), String.Empty);
				}
			}
			return ret;
		}

		/// <summary>
		/// Arrival direction along the previous link
		/// </summary>
		internal override MovementType GetMovementType()
		{
			MovementType type = MovementType.Arrive;
			// For example, -90 degrees yields Arrive|Left, 90 yields Arrive|Right, and 30 yields
			// plain Arrive.
			if(idesc.MovementDegrees < -45) type |= MovementType.Left;
			else if(idesc.MovementDegrees > 45) type |= MovementType.Right;

			return type;
		}
		
		public override Movement CreateMovement()
		{
			return (Movement)(m_Direction = new ArrivalMovement(this));
		}
	
	}
}
