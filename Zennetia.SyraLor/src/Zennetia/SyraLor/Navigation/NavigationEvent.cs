using System;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;
using Zennetia.SyraLor.Routing;
using Zennetia.SyraLor.Internationalization;
using System.Text;
using System.Collections.Generic;

namespace Zennetia.SyraLor.Navigation
{
	/// <summary>
	/// Represents a direction of where to go next.
	/// It isn't usually necessary to construct these yourself because they all come form <see cref="Zennetia.SyraLor.Routing.TurnList"/>.
	/// </summary>
	public class NavigationEvent : EventArgs
	{
		internal double distance, timeSeconds;
		private readonly Movement Movement;
		private bool m_Announced;
		[Unobfuscated]
		internal int m_Number;
		internal MessagesBundle messages;
        internal DisplayNameDelegate DisplayNameFunc { get; set; }
        internal GpsQuality gpsQuality;


		internal NavigationEvent(Movement movement, MessagesBundle m)
		{
			m_Announced = false;
			this.Movement = movement;
			distance = movement.Dir.distance;
			timeSeconds = movement.Dir.Time;
            messages = m;
           
			// Number carries the turn count for turns, the exit number for roundabouts and zero
			// for anything else; it is fixed at construction.
			if (this.Movement.Dir is TurnMovementEvent)
				m_Number = ((TurnMovementEvent)Movement.Dir).GetTurnNum();
			else if (this.Movement.Dir is RoundAboutMovementEvent)
				m_Number = ((RoundAboutMovementEvent)Movement.Dir).ExitNumber;
			else
				m_Number = 0;
		}

        internal double Distance
		{
            get { return distance; } 
            set { distance = value; }
        }

		/// <summary>
		/// Returns the distance in the specified unit instead of radians.
		/// </summary>
		public double GetDistance(DistanceUnit units)
		{
			// Distance is kept internally in radians and converted on each call.
			return distance.DistToUnits(units);
		}

		/// <summary>
		/// Represents the time that this event is anticipated to occur.
		/// </summary>
		public TimeSpan Time
		{
			get { return TimeSpan.FromSeconds(timeSeconds); }
		}

		/// <summary>
		/// Gets the <see cref="Movement"/> that created this <see cref="NavigationEvent"/>.
		/// </summary>
		public Movement Dir
		{
			get { return Movement; }
		}

		/// <summary>
		/// Returns true if this direction has already been reached and announced.
		/// </summary>
		public bool IsAnnounced
		{
			get { return m_Announced; }
			internal set { m_Announced = value; }
		}

		/// <summary>
		/// Gets the <see cref="TurnDirection"/> of this event.
		/// </summary>
		public TurnDirection TurnDirection
		{
			get
			{
				if (FlagExists(MovementType.Right)) return TurnDirection.Right;
				if (FlagExists(MovementType.Left)) return TurnDirection.Left;
				return TurnDirection.None;
			}
		}

        bool FlagExists(MovementType flag)
        {
            return (Movement.MovementType & flag) != 0;
        }

		/// <summary>
		/// Converts <see cref="NavigationEvent"/> to a human-readable string
		/// that can be displayed to a end-user.
		/// </summary>
		public override string ToString()
		{
			switch (DirectionType)
			{
				case DirectionType.Departure: return messages.GetString("Strings", Dir.JustOffStreetAP ? "gb_departing_AP" : "gb_departing",
                        new NavigationEventStringFacade(this));
                
            case DirectionType.Turn:
                case DirectionType.Bear:
                case DirectionType.Sharp:
                    // Off-street departures pick a continue or turn phrase by whether a side was
                    // found; every other case uses the plain turn phrase.
                    return messages.GetString("Strings", Dir.JustOffStreetAP? TurnDirection == TurnDirection.None ? "gb_continue_AP" : "gb_turn_AP" : "gb_turn",
                        new NavigationEventStringFacade(this));

				case DirectionType.RbExit: return messages.GetString("Strings", "gb_roundabout_exit",
                        new NavigationEventStringFacade(this));

                case DirectionType.FwExit:
                case DirectionType.FwChange: return messages.GetString("Strings", "gb_exit",
                        new NavigationEventStringFacade(this));

                case DirectionType.FwEnter: return messages.GetString("Strings", "gb_take_road",
                        new NavigationEventStringFacade(this));

                case DirectionType.GetInLane: return messages.GetString("Strings", "gb_get_lane_dir",
                        new NavigationEventStringFacade(this));

				case DirectionType.UTurn: return messages.GetString("Strings", "gb_u_turn",
                        new NavigationEventStringFacade(this));

				case DirectionType.Destination: 
					if (!Dir.Dir.As<ArrivalMovementEvent>().DestinationName.IsNullOrEmpty())
						return messages.GetString("Strings", "gb_destination_dir",
                            new NavigationEventStringFacade(this));

					return messages.GetString("Strings", "gb_your_destination_dir",
                        new NavigationEventStringFacade(this));

                // The ferry phrase takes no arguments, so its template cannot refer to the street
                // or number.
                case DirectionType.TakeFerry: return messages.GetString("Strings", "gb_take_ferry", null);

                // DisembarkFerry has no case here and yields an empty string.
                default: return String.Empty;
			}
		}

		/// <summary>
		/// Gets the <see cref="DirectionType"/> of this event.
		/// </summary>
		public DirectionType DirectionType
		{
			get
			{
				// UTurn and Depart flags are checked before Turn, so a movement carrying both is
				// never classified by its angle.
				if (FlagExists(MovementType.UTurn)) return DirectionType.UTurn;
				if (FlagExists(MovementType.Depart)) return DirectionType.Departure;

				if (FlagExists(MovementType.Turn))
				{
					// The angle is truncated toward zero before banding, so 34.9 degrees becomes
					// 34 and reads as Bear; bands are Bear under 35, Turn under 125, Sharp under
					// 170, otherwise UTurn.
					var angle = (Int32)Math.Abs(Dir.MovementDegrees);
					if (angle < 35) return DirectionType.Bear;
					if (angle < 125) return DirectionType.Turn;
					if (angle < 170) return DirectionType.Sharp;
					return DirectionType.UTurn;
				}

				if (FlagExists(MovementType.Roundabout)) return DirectionType.RbExit;
				if (FlagExists(MovementType.LeaveFreeway)) return DirectionType.FwExit;
				if (FlagExists(MovementType.JoinFreeway)) return DirectionType.FwEnter;
                if (FlagExists(MovementType.ChangeFreeways))return DirectionType.FwChange;
				// The combined mask matches when either Split or SkipBypass is set, not only when
				// both are.
				if (FlagExists(MovementType.Split | MovementType.SkipBypass)) return DirectionType.GetInLane;

                if (FlagExists(MovementType.EmbarkFerry))  return DirectionType.TakeFerry;
                if (FlagExists(MovementType.DisembarkFerry)) return DirectionType.DisembarkFerry;

				if (FlagExists(MovementType.Arrive)) return DirectionType.Destination;
				// A movement with none of the recognised flags falls back to Turn, so ToString
				// still produces a turn sentence for it.
				return DirectionType.Turn;
			}
		}
		
		/// <summary>
		/// Gets the the street name of the next street being navigated to.
		/// If the next street is unnamed, it will return the name of the intersection.
		/// </summary>
		public String TargetStreet
		{
			get
			{
                // When either end of the movement is off-street, only a departure supplies a name;
                // any other off-street movement gives an empty string.
                if(Dir.Dir.FirstLink != null && Dir.Dir.LastLink != null)
                    if (Dir.Dir.FirstLink.OffStreet || Dir.Dir.LastLink.OffStreet)
                    {
                        var departure = Dir.Dir.As<DepartureMovementEvent>();
                        if (departure == null)
                            return String.Empty;
                        return departure.InterDesc.ExitStreetName;
                    }
                var mode = DisplayNameMode.FullName;
                if (this.DisplayNameFunc != null)
                    mode = this.DisplayNameFunc();
                // Candidates are added in priority order; the primary name is tried only when the
                // display mode asks for it.
                var names = new List<string>();
                if (mode == DisplayNameMode.PrimaryName)
                    names.Add(Dir.PrimaryExitStreetName);
				if (Dir.Dir.inter != null)
                    names.Add(Dir.Dir.inter.ExitStreetName);
                names.Add(Dir.Dir.TargetStreet);
				return ChooseActualName(names);
			}
		}

		/// <summary>
		/// Returns the first non-empty candidate, skipping entries equal to "ramp" in any case; a
		/// ramp seen earlier wraps the chosen name in the localized ramp phrase, falling back to
		/// the bare name if that phrase is empty.
		/// </summary>
		private string ChooseActualName(ICollection<string> names)
		{
			bool goingOntoRamp = false;

			foreach (var name in names)
			{
				if (name.IsNotNullOrEmpty())
				{
					if (name.ToLower() == "ramp")
						goingOntoRamp = true;
					else
					{
						var resultName = name;
						if (goingOntoRamp)
						{
							var valueHolder = new ValueHolder(name);
							var tmp = messages.GetString("Strings", "gb_ramp_to", valueHolder);
							if (tmp.IsNotNullOrEmpty())
								resultName = tmp;
						}
						return resultName;
					}
				}
			}

			// If every non-empty candidate was "ramp", the result is the literal "Ramp"; with no
			// usable candidate it is empty.
			return goingOntoRamp ? "Ramp" : String.Empty;
		}

		/// <summary>
		/// Exposes the name as Value for the message template, which reads it by member name, so
		/// the member must keep that name.
		/// </summary>
		[Unobfuscated, NativeInterop.IncludeAllMembers(AllMembers = true)]
		private class ValueHolder
		{
			private object _value;

			public ValueHolder(object value)
			{
				_value = value;
			}

			public string Value { get { return _value.ToString(); } }
		}

		/// <summary>
		/// Gets the autoflow-filtered primary street name of the next street being navigated to. 
		/// This is typically what you display to the end-user.
		/// </summary>
		public String PrimaryTargetStreet
		{
			get { return Dir.FullPrimaryTargetStreet; }
		}

		/// <summary>
		/// Return the position at which this event takes place.
		/// </summary>
		public LatLon Location
		{
			get { return Dir.Dir.location; }
		}

		/// <summary>
		/// Gets the country that this event takes place in.
		/// </summary>
		public Country Country
		{
            // ReSharper disable PossiblyMistakenUseOfParamsMethod
			get
			{
				// Each read performs a reverse geocode; the result is not cached.
				var ret = GeoCoder.ReverseGeoCode(Location);

                if (ret == null)
                    return Country.Unknown;

				return ret.Country;
			}
            // ReSharper restore PossiblyMistakenUseOfParamsMethod
		}

		/// <summary>
		/// Gets a additional qualifier specifying specific conditions that might occur
		/// while preforming a turn. For example, if <see cref="DirectionQualifier"/> has
		/// a value of <see cref="DirectionQualifier.EndOfStreet"/> it means that after
		/// performing a turn, you have arrived at the end of the new street.
		/// </summary>
		public DirectionQualifier DirectionQualifier
		{
			get 
			{
				if (Movement.Dir.As<TurnMovementEvent>() != null && Dir.EndOfStreet)
					return DirectionQualifier.EndOfStreet;
				else
					return DirectionQualifier.None;
			}
		}

		/// <summary>
		/// Returns an integer count containing a number associated with this event.
		/// For Exit events, it returns the roundabout exit number.  For turn events,
		/// it returns the number of possible turns at this intersection.
		/// For other events, it returns 0.
		/// </summary>
		public int Number
		{
			get { return m_Number; }
		}

		internal MovementType MovementKind
		{
			get { return Movement.MovementType; }
		}

		/// <summary>
		/// Returns a <see cref="GpsQuality"/> indicating the GPS qulality at the point
		/// of this <see cref="NavigationEvent"/>.
		/// This value can be <see cref="GpsQuality.None"/> when no GPS is attached or configured
		/// to be used.
		/// Use values other than <see cref="GpsQuality.None"/> to check GPS quality
		/// to decide whether this event still recommended.
		/// </summary>
		public GpsQuality GpsQuality
		{
            get { return gpsQuality; }
        }

		/// <summary>
		/// Template arguments are read from this object by property name, so renaming a property
		/// breaks any message that uses it.
		/// </summary>
		[Unobfuscated]
		private class NavigationEventStringFacade
		{
            NavigationEvent Event;

			public NavigationEventStringFacade(NavigationEvent Event)
			{
                this.Event = Event;
			}

			public int Number
			{
				get
				{
					return Event.Number;
				}
			}

			public string TargetStreet
			{
				get
				{
					return Event.TargetStreet;
				}
			}

			public TurnDirection TurnDirection
			{
				get
				{
					return Event.TurnDirection;
				}
			}

			public string DestinationName
			{
				get
				{
					var arrivalEvent = Event.Dir.Dir.As<ArrivalMovementEvent>();
					if (arrivalEvent != null)
                    {
                        var mode = DisplayNameMode.FullName;
                        if (Event.DisplayNameFunc != null)
                            mode = Event.DisplayNameFunc();
						if (mode == DisplayNameMode.PrimaryName)
							return arrivalEvent.DestinationPrimaryName;
						return arrivalEvent.DestinationName;
					}
					else return String.Empty;
				}
			}

			public string LastLinkCatName
			{
				get
				{
                    // Assumes the movement has a last link; a null LastLink throws here.
                    var details = Event.Dir.Dir.LastLink.DetailedStreetName;
                    return details.ConcatenatedName;
				}
			}

			public string LastLinkName
			{
				get
				{
                    var mode = DisplayNameMode.FullName;
                    if (Event.DisplayNameFunc != null)
                        mode = Event.DisplayNameFunc();
                    if (mode == DisplayNameMode.PrimaryName)
                        return Event.Dir.Dir.LastLink.DetailedStreetName.GetPrimaryNameWithNumber(Event.messages.CultureID);
                    
					return Event.Dir.Dir.LastLink.GetShortLineForm(Event.messages.CultureID);
                }
			}
		}

        internal delegate DisplayNameMode DisplayNameDelegate();
	}
}
