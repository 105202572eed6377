/*
 * Turns an ArrivalMovementEvent into the arrival instruction. The constructor picks a destination
 * label, sets a turn side for an off-street final link, and sums the distance back to the street
 * that was left. A route stop's description takes priority over any address. Otherwise the
 * intersection's generation address is used, with reverse geocoding as the fallback.
 */
#region Namespace Imports

using System;

using NativeInterop;

using Zennetia.SyraLor.Addresses;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Navigation;

using self = Zennetia.SyraLor.Routing.ArrivalMovement;

#endregion

namespace Zennetia.SyraLor.Routing
{
	[IncludeAllMembers(AllMembers = true)]
	[Serializable]
	[JSONSerializable]
	public class ArrivalMovement : Movement
	{
		/// <summary>
		/// Metres. A final off-street link of this length or less gets no turn side, although the
		/// previous street is still recorded.
		/// </summary>
		private const int MinDistanceForArrivalTurn = 5;
		private double  m_prevDistanceRadians;

		#region constructors

		internal ArrivalMovement(ArrivalMovementEvent movement) : base(movement)
		{
			IntersectionDescription targets = null;
			
			var destinationStop = ((ArriveEvent)movement.next).RouteStop;
			double prevDistanceMax;
			
			if(destinationStop != null && destinationStop.Description != null && destinationStop.Description != String.Empty)
			{
				Destination = destinationStop.Description;
				Number      = null;
			}
			else
			{
				IntersectionDescription stopDescriptorAddress = (movement.inter.next != null
					? movement.interDesc.next
					: movement.interDesc);
				var base_address = stopDescriptorAddress.Intersection.DirectionsGenerationAddress
				?? GeoCoder.ReverseGeoCode(stopDescriptorAddress.loc);

				// No address, or one without a street name, leaves the destination empty.
				Destination = base_address != null && base_address.Names.Length > 0 ? base_address.Names[0] : String.Empty;
				Number      = base_address != null ? base_address.StreetNumberFull : null;
			}

			Direction = TurnDirection.None;
			PrevStreet = String.Empty;

			if(movement.LastLink.OffStreet)
			{
				double distance = Dir.LastLink.CalculateDistance(DistanceUnit.METERS);
				bool isBigEnough = distance > MinDistanceForArrivalTurn;
				// Beyond 45 degrees either way counts as a turn. For example, -60 gives Left (when
				// the link is longer than 5 m) and sums from PrevLeft. A value of -30 leaves
				// Direction as None and the distance as zero.
				if(movement.interDesc.MovementDegrees < -45)
				{
					if(isBigEnough)
						Direction = TurnDirection.Left;
					if(movement.PrevLeft != null && movement.PrevLeft.LeftStreetNameDetails != null)
						PrevStreet = movement.PrevLeft.LeftStreetNameDetails.ConcatenatedName;
					targets = movement.PrevLeft;
				}
				else if(movement.interDesc.MovementDegrees > 45)
				{
					if(isBigEnough)
						Direction = TurnDirection.Right;
					if(movement.PrevRight != null && movement.PrevRight.RightStreetNameDetails != null)
						PrevStreet = movement.PrevRight.RightStreetNameDetails.ConcatenatedName;
					targets = movement.PrevRight;
				}
			}

			prevDistanceMax = 0;
			// Adds up ExitDistance from the side intersection forward until it reaches interDesc.
			// If the chain hits null first, every description along it is included.
			while(targets != null && targets != movement.interDesc)
			{
				prevDistanceMax += targets.ExitDistance;
				targets = targets.next;
			}
			
			m_prevDistanceRadians = prevDistanceMax;
		}

		// only available for json deserialization
		private ArrivalMovement() {}
		#endregion constructors

		#region properties
		[Serialize]
		public string Destination { get; private set; }

		[Serialize]
		public string Number { get; private set; }

		[Serialize]
		public TurnDirection Direction { get; private set; }

		[Serialize]
		public DistanceValue PrevDistance
		{
			get
			{
				// The stored value is tagged with Dir.Units. The setter converts an incoming value
				// back into that stored form, so a serialized round trip keeps it.
				return new DistanceValue(m_prevDistanceRadians, Dir.Units);
			}
			set
			{
				DistanceUnit unit = DistanceValue.FindPrimaryDistanceUnit(value.Units);
				m_prevDistanceRadians = MathUtil.UnitsToRadians(value.Value, unit);
			}
		}

		[Serialize]
		public string PrevStreet { get; private set; }

		protected internal override string XmlDirectionId
		{
			get {return "gb_arrival_instruction"; }
		}
		#endregion properties
	}
}
