/*
 * Turns a DepartureMovementEvent into the departure instruction. It finds the origin label and
 * decides whether the target street adds anything beyond the departure street. It also records
 * whether the route stays on an off-street access connector, which selects the instruction
 * template id. The private constructor is used for JSON deserialization.
 */
#region Namespace Imports

using System;
using System.Text.RegularExpressions;

using NativeInterop;

using Zennetia.SyraLor.Internal;



#endregion

namespace Zennetia.SyraLor.Routing
{
	[IncludeAllMembers(AllMembers = true)]
	[Unobfuscated]
	[Serializable]
	[JSONSerializable]
	internal class DepartureMovement : Movement
	{
		/// <summary>
		/// True if this movement remains off street on the ap connector.
		/// False if it immediately turns onto another segment. 
		/// </summary>
		[OptionalMember]
		[Serialize(StartAtVersion = "4.8.0.0")]
		private bool _movementWillRemainOffStreet;

		internal DepartureMovement(DepartureMovementEvent movement) : base(movement)
		{
			TargetStreet = movement.TargetStreet;
			string departureStreet;
			
			DrivingEvent begin = movement.prev;
			// The prev chain must contain an arrive-or-depart event before it ends, because the
			// loop has no other exit.
			while (!(begin is ArriveOrDepartEvent)) // when offroute that may not be an arrive event
				begin = begin.prev;

			var OriginStop = ((ArriveOrDepartEvent)begin).RouteStop;

			if(OriginStop != null && !String.IsNullOrEmpty(OriginStop.Description))
			{
				departureStreet = OriginStop.Description;
				OriginStreet = OriginStop.Description;
				Number = null;
			}
			else
			{
				Address originAddress = movement.InterDesc.Intersection.DirectionsGenerationAddress ?? 
					GeoCoder.ReverseGeoCode(movement.InterDesc.last.loc);

				if(originAddress == null)
				{
					departureStreet = String.Empty;
					OriginStreet = String.Empty;
					Number = null;
				}
				else
				{
					// For example, number 12 and name "Main St" give "12 Main St", while a number
					// of -1 leaves only the name.
					departureStreet = (originAddress.Number > -1 ? originAddress.Number + " " : String.Empty) +
						originAddress.Names[0];

					OriginStreet = originAddress.Names[0];
					Number = originAddress.StreetNumberFull;
				}
			}

			// && binds tighter than ||. Extra detail is therefore given when a heading exists, or
			// when a named target street does not appear within the departure street.
			if(movement.heading > -1 || !String.IsNullOrEmpty(TargetStreet) &&
				!Regex.IsMatch(departureStreet, @"([0-9]+ )?" + Regex.Escape(TargetStreet)))
			{
				ExtraDetail = true;
				// Even with extra detail on, the target street is dropped when it is empty or
				// already appears in the departure street.
				if(String.IsNullOrEmpty(TargetStreet) || Regex.IsMatch(departureStreet, @"[0-9]* ?" + Regex.Escape(TargetStreet)))
					TargetStreet = null;
			}
			else
			{
				ExtraDetail = null;
				TargetStreet = null;
			}

			_movementWillRemainOffStreet = movement.LastLink != null ? movement.LastLink.JustOffStreetAP : false;
		}

		// only available for json deserialization
		private DepartureMovement() {}

		[Serialize]
		public string Number 
		{ get; private set; }

		[Serialize]
		public string OriginStreet
		{ get; private set; }

		[Serialize] 
		public string TargetStreet
		{ 
			get; private set; 
		}

        [Serialize]
        public Boolean? ExtraDetail
        {
            get; private set;
        }

		protected internal override string XmlDirectionId
		{
			get
			{
				if(_movementWillRemainOffStreet)
					return "gb_departure_instruction_OffStreetAP";
				return "gb_departure_instruction"; 
			}
		}

	}
}
