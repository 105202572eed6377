/*
 * Simulates a GPS receiver that moves a location along a polyline path at a road speed looked up
 * from location and heading, publishing a new Position and raising Update after each step. A
 * background thread runs only while the tick rate is positive, the receiver is powered up and the
 * mode has the TickAutomatically flag; it calls Step at tickRate times per second, and callers may
 * also call Step directly. Mutable state is guarded by lock(this), and Update is raised outside
 * the lock. MoveToNextLocation consumes path segments, while DoTurnRadiusCalculation smooths the
 * reported heading near corners, and a Pause holds the location still with speed reported as zero
 * until it is used up.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Zennetia.SyraLor.Repositories;

namespace Zennetia.SyraLor.Navigation
{
	public class SimulatedGps : ISimulatedGps, IGps, IDisposable
	{
		private const double DefaultTickRate = 1;

		private readonly AutoResetEvent tickThreadControl;
		private int tick;
		private DateTime time;
		private LatLon location;
		/// <summary>
		/// Heading that is reported in Position; near corners it is a blend between segment
		/// headings.
		/// </summary>
		private double g_heading;
		/// <summary>
		/// Heading of the most recently completed segment, or the one set explicitly; it is the
		/// starting point of the blend at the next corner.
		/// </summary>
		private double heading;
		private double roadSpeed;
		/// <summary>
		/// Fraction of the segment from path[0] to path[1] already covered, from 0 up to but not
		/// including 1 between steps.
		/// </summary>
		private double furthestT;
		private double tickRate;
		private double turningRadius;
		private List<LatLon> path;
		private TimeSpan pause;
		private SimulationMode mode;
		private Thread tickThread;
		private Position position;
		private readonly SpeedLookup speedAt;
		/// <summary>
		/// Only takes effect at the next UpdateRoadSpeed: at a vertex, at the end of a pause, or on
		/// SetLocation or SetPath.
		/// </summary>
		private double speedMultiplier = 1;
		/// <summary>
		/// Scales simulated seconds per background tick only; direct Step calls use their own
		/// duration.
		/// </summary>
		private double timeMultiplier = 1;
		private bool poweredUp = true;

		/// <summary>
		/// Fallback of 15 mph, in meters per second, for when reverse geocoding finds no street.
		/// </summary>
		private static readonly double _defaultSpeed = MathUtil.ConvertUnits(15, SpeedUnit.MilesPerHour, SpeedUnit.MetersPerSecond);

		/// <summary>
		/// Reverse-geocodes the point with the heading and converts the street's implied speed
		/// limit to meters per second.
		/// </summary>
		private static double DefaultRoadSpeed(LatLon loc, double heading)
		{
			double speed;
			var reverseRes = GeoCoder.ReverseGeoCodeFull(new ReverseGeoCodeArgs(loc) { Heading = heading });
			if (reverseRes != null && reverseRes.StreetLink != null) {
				var f = reverseRes.StreetLink.Flags;
				speed = MathUtil.ConvertUnits(f.ImpliedSpeedLimit, f.SPEED_UNITS, SpeedUnit.MetersPerSecond);
			} else {
				speed = _defaultSpeed;
			}
			return speed;
		}

        public SimulatedGps(LatLon startLocation)
			: this(SimulationMode.Automatic, startLocation, null) { }

		internal SimulatedGps(LatLon startLocation, SpeedLookup speed)
			: this(SimulationMode.Automatic, startLocation, speed) { }

		/// <summary>
		/// An empty array throws IndexOutOfRangeException on path[0].
		/// </summary>
		public SimulatedGps(LatLon[] path)
			:this(SimulationMode.Automatic, path[0], null, path) { }

		public SimulatedGps(LatLon startLocation, LatLon[] path)
			: this(SimulationMode.Automatic, startLocation, null, path) { }

		/// <summary>
		/// The base call builds in Manual mode, and the rate is set before the mode switches to
		/// Automatic, so the Mode setter's TickThreadControl sees the requested rate.
		/// </summary>
		public SimulatedGps(double tickRate, LatLon[] path)
			: this(SimulationMode.Manual, path[0], null, path)
		{
            TickRate = tickRate;
			Mode = SimulationMode.Automatic;
		}

        public SimulatedGps(SimulationMode mode, LatLon startLocation)
			: this(mode, startLocation, null, new LatLon[0]) { }

        public SimulatedGps(SimulationMode mode, params LatLon[] path)
			: this(mode, path[0], null, path) { }

        /// <summary>
        /// Order matters: speedAt must exist before UpdateRoadSpeed, and position must exist before
        /// Step, because UpdatePosition reads position.TickCount. The initial position has no fix,
        /// and the zero step then replaces it with a 3D fix.
        /// </summary>
        private SimulatedGps(SimulationMode mode, LatLon startLocation, SpeedLookup speed, params LatLon[] path)
		{
			location = startLocation;
			time = DateTime.Now;
			this.path = new List<LatLon>(path);
			tickThreadControl = new AutoResetEvent(false);
			tickRate = DefaultTickRate;
			this.mode = mode;
			this.speedAt = speed ?? new SpeedLookup(DefaultRoadSpeed);

			UpdateRoadSpeed();

			this.position = new Position {
				TickCount = Environment.TickCount,
				time = time,
				quality = new GpsQuality {
					indicators = GpsQualityIndicators.NumSats | GpsQualityIndicators.Mode,
					NumSats = 0,
					Mode = GpsFixType.FixNone,
				},
				units = SpeedUnit.MilesPerHour
			};

			// Generate first tick.
			Step(TimeSpan.Zero);

            TickThreadControl();
		}

        ~SimulatedGps()
		{
			Dispose(false);
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

        /// <summary>
        /// Detaching tickThread and signalling makes TickLoop see it is no longer the current
        /// thread and exit. The Join happens outside the lock because the loop needs the lock to
        /// exit. The finalizer path does nothing.
        /// </summary>
        protected void Dispose(bool disposing)
		{
			Thread oldThread = null;
			lock (this)
			{
				if (disposing && tickThread != null)
				{
					oldThread = tickThread;
					tickThread = null;
					tickThreadControl.Set();
				}
			}
			if (oldThread != null)
				oldThread.Join();
		}

		/// <summary>
		/// The getter returns a copy, so callers cannot change the list that stepping consumes.
		/// </summary>
		public IList<LatLon> Path
		{
			get
			{
				lock (this)
					return new List<LatLon>(path);
			}
			set
			{
				lock (this)
					SetPath(value);
			}
		}

		public bool HasPath
		{
            get
			{
				lock (this)
                    return path.Count > 0;
			}
		}

        public TimeSpan Pause
		{
			get
			{
				lock (this)
					return pause;
			}
			set
			{
				lock (this)
					pause = value;
			}
		}

		public SimulationMode Mode
		{
			get
			{
				lock (this)
					return mode;
			}
			set
			{
				lock (this)
					mode = value;
                TickThreadControl();
            }
		}

		public void SetLocation(LatLon location)
		{
			SetLocation(location, Position.heading);
		}
		
		/// <summary>
		/// Clearing the path keeps the simulator at this point; the zero-length step publishes it
		/// at once.
		/// </summary>
		public void SetLocation(LatLon location, double heading)
		{
			lock (this)
			{
				ClearPath();
				this.location = location;
				this.g_heading = this.heading = heading;
				UpdateRoadSpeed();
				Step(TimeSpan.Zero);
			}
		}

        public void ClearPath()
		{
			lock (this)
				path = new List<LatLon>();
		}

		/// <summary>
		/// Resets segment progress and aims both headings at the first point that differs from
		/// path[0]. If every point is equal, the heading is unchanged.
		/// </summary>
		public void SetPath(IEnumerable<LatLon> path)
		{
			lock (this)
			{
                this.path = new List<LatLon>(path);
				furthestT = 0;
				if (this.path.Count > 0)
				{
                    location = this.path[0];
					UpdateRoadSpeed();
                    foreach (var p in this.path)
                    {
						if (p != location)
						{
							this.g_heading = this.heading = MathUtil.GetHeading(location, p);
							break;
						}
                    }
                }

			    Step(TimeSpan.Zero);
            }
		}

        /// <summary>
        /// Navigation is followed only when the mode has the FollowNavigation flag.
        /// </summary>
        public void BeginNavigation(IEnumerable<LatLon> path)
		{
			if ((mode & SimulationMode.FollowNavigation) != 0)
				SetPath(path);
		}

        public void EndNavigation()
		{
			if ((mode & SimulationMode.FollowNavigation) != 0)
				ClearPath();
		}

        public DateTime Time
		{
			get
			{
				lock (this)
					return time;
			}
            set
			{
				lock (this)
					time = value;
			}
		}

		public double SpeedMultiplier
		{
			get
			{
				lock (this)
					return speedMultiplier;
			}
			set
			{
				lock (this)
					speedMultiplier = value;
			}
		}

		public double TimeMultiplier
		{
			get
			{
				lock (this)
					return timeMultiplier;
			}
			set
			{
				lock (this)
					timeMultiplier = value;
			}
		}

		public double TickRate
		{
			get
			{
				lock (this)
					return tickRate;
			}
			set
			{
                lock (this)
                {
                    if (tickRate == value)
                        return;
					tickRate = value;
                }

                TickThreadControl();
			}
		}

		/// <summary>
		/// Starts or detaches the tick thread to match the current settings. Set wakes a waiting
		/// thread so it rereads the rate or exits. Join runs outside the lock, since the exiting
		/// thread takes the lock.
		/// </summary>
		private void TickThreadControl()
		{
			Thread oldTickThread = null;
			lock (this)
			{
                var wantTicking = tickRate > 0 && poweredUp && (mode & SimulationMode.TickAutomatically) != 0;
				var hasTickThread = tickThread != null;

				if (hasTickThread)
				{
					if (!wantTicking)
					{
						oldTickThread = tickThread;
						tickThread = null;
					}
				}
				else if (wantTicking)
				{
					tickThread = GBThread.CreateThread(TickLoop, Repository.CurrentThreadRepository, "SimulatedGps Thread",
													   ThreadPriority.Normal);
					tickThread.Start();
				}

				tickThreadControl.Set();
			}
			if (oldTickThread != null)
				oldTickThread.Join();
		}

		/// <summary>
		/// With tickRate 2 and timeMultiplier 3, each wait is 500 ms and advances 1.5 simulated
		/// seconds. A signal cuts the wait short without stepping, so the next pass rereads the
		/// settings.
		/// </summary>
		private void TickLoop()
		{
			while (true)
			{
				int waitTime;
				double stepSeconds;
				lock (this)
				{
					// There is no reason to keep this thread going if it has been shut down,
					// which is signified by this.tickThread no longer being the current thread.
					if (!ReferenceEquals(tickThread, Thread.CurrentThread))
						break;
					
					if (tickRate > 0)
					{
						waitTime = (int)(1000 / tickRate);
						stepSeconds = timeMultiplier / tickRate;
					}
					else
					{
                        waitTime = Timeout.Infinite;
						stepSeconds = 0;
					}
                }

				bool signalled = tickThreadControl.WaitOne(waitTime, false);

				if (!signalled && stepSeconds > 0)
				{
					lock (this)
					{
						// Rechecks ownership after the wait, since the thread may have been
						// detached while it waited.
						if (!ReferenceEquals(tickThread, Thread.CurrentThread))
							break;
					}

					Step(TimeSpan.FromSeconds(stepSeconds));
				}
			}
		}

		/// <summary>
		/// Does nothing when powered down. A pause consumes the duration first, and only the
		/// leftover moves the location. The handler is copied under the lock and invoked after it
		/// is released.
		/// </summary>
		public void Step(TimeSpan duration)
		{
			EventHandler u;
			lock (this)
			{
                if (!poweredUp)
					return;
				
				duration = UpdatePauseDelay(duration);

				if (path.Count > 0 && pause <= TimeSpan.Zero)
					MoveToNextLocation(duration);
				else
					roadSpeed = 0;

				UpdatePosition(duration);

				u = Update;
			}

			if (u != null)
                u(this, null);
		}

		/// <summary>
		/// TickCount advances by simulated milliseconds, not real time; speed is converted from
		/// meters per second to mph.
		/// </summary>
		private void UpdatePosition(TimeSpan duration)
		{
			time += duration;
			position = new Position(++tick)
			{
				heading = g_heading,
				location = location,
				speed = MathUtil.ConvertUnits(roadSpeed, SpeedUnit.MetersPerSecond, SpeedUnit.MilesPerHour),
				units = SpeedUnit.MilesPerHour,
				TickCount = position.TickCount + (int)duration.TotalMilliseconds,
				time = time,
				quality = new GpsQuality
				{
					indicators = GpsQualityIndicators.NumSats | GpsQualityIndicators.Mode,
					NumSats = 10,
					Mode = GpsFixType.FixType3d
				}
			};
		}

		/// <summary>
		/// With a pause of 2 s and a duration of 3 s, pause becomes -1 s, so 1 s of movement is
		/// returned and speed is recomputed. With a pause of 5 s, 3 s is returned, but Step sees 2
		/// s still pending and does not move.
		/// </summary>
		private TimeSpan UpdatePauseDelay(TimeSpan duration)
		{
			if (pause > TimeSpan.Zero)
			{
				pause -= duration;
				if (pause <= TimeSpan.Zero)
				{
					duration = TimeSpan.Zero - pause;
					pause = TimeSpan.Zero;
					UpdateRoadSpeed();
				}
			}

			return duration;
		}

		public void SetTurningRadius(double value, DistanceUnit units)
		{
			turningRadius = MathUtil.ConvertUnits(value, units, DistanceUnit.METERS);
		}

		public double GetTurningRadius(DistanceUnit units)
		{
			return MathUtil.ConvertUnits(turningRadius, DistanceUnit.METERS, units);
		}

		/// <summary>
		/// Within turningRadius r after path[0], g_heading moves from heading toward the segment
		/// heading by (d+r)/(2r), which is 0.5 at the corner and 1 at r. Within r before path[1],
		/// it moves toward the next segment by (r-d)/(2r), which is 0 at r and 0.5 at the corner,
		/// so both sides meet at the midpoint. Example: r = 20 m, 10 m past the corner gives 0.75.
		/// With r = 0 the heading is the segment heading. Requires at least two points.
		/// </summary>
		private void DoTurnRadiusCalculation()
		{
			var locatToNextPoint = location.DistanceTo(this.path[1], DistanceUnit.METERS);
			var locatToFirstPoint = location.DistanceTo(this.path[0], DistanceUnit.METERS);
			var pathHeading = MathUtil.GetHeading (path[0], path[1]);

			if(locatToFirstPoint < turningRadius)
			{
				var headingTurnAmount = MathUtil.HeadingDiff (heading, pathHeading);

				g_heading = heading +
					(headingTurnAmount ) *
					((locatToFirstPoint+turningRadius) / (2*turningRadius));
				return;
			}

			if (locatToNextPoint < turningRadius && path.Count > 2)
			{
				var nextPathHeading = MathUtil.GetHeading (path[1], path[2]);
				var tangentHeadingChange = MathUtil.HeadingDiff (pathHeading, nextPathHeading);

				g_heading = pathHeading +
					tangentHeadingChange * ((turningRadius -locatToNextPoint) / (2*turningRadius));
				return;
			}

			g_heading = pathHeading;
		}

		/// <summary>
		/// The lookup uses g_heading, and the result is treated as meters per second.
		/// </summary>
		private void UpdateRoadSpeed()
		{
			roadSpeed = speedAt.Invoke(location, g_heading) * speedMultiplier;
		}

		/// <summary>
		/// Example: a 100 m segment with furthestT 0.9 and 30 m to travel gives 1.2. The 20 m
		/// overflow carries into the next segment, path[0] is dropped and the location snaps to the
		/// new first point. Zero-length segments are discarded. A single remaining point clears the
		/// path, so movement stops at the last vertex.
		/// </summary>
		private void MoveToNextLocation(TimeSpan duration)
		{
			double meters = duration.TotalSeconds * roadSpeed;

			do
			{
				if (path.Count < 2)
				{
					path.Clear();
					break;
				}

				double linestringDist = path[0].DistanceTo(path[1], DistanceUnit.METERS);
				if (linestringDist <= 0)
					path.RemoveAt(0);
				else
				{
					furthestT += meters / linestringDist;

					if (furthestT < 1)
					{
						location = MathUtil.Interpolate(path[0], path[1], furthestT);
						DoTurnRadiusCalculation();
						break;
					}

					UpdateRoadSpeed();

					meters = linestringDist * (furthestT - 1);
					furthestT = 0;

					heading = MathUtil.GetHeading(path[0], path[1]);

					path.RemoveAt(0);
					location = path[0];

					if (path.Count == 1)
						path.Clear();
				}
			} while (path.Count > 0);
		}

		public void PowerUp()
		{
			lock (this)
				poweredUp = true;
			TickThreadControl();
		}

		public void PowerDown()
		{
			lock (this)
				poweredUp = false;
			TickThreadControl();
		}

        public bool PoweredUp
        {
            get
			{
				return poweredUp;
            }
        }

		public Position Position
		{
			get
			{
				lock (this)
					return position;
			}
		}

		public event EventHandler Update;
		/// <summary>
		/// Adding or removing a handler has no effect.
		/// </summary>
		public event Action<Exception> GPSException { add { } remove { } }

		internal delegate double SpeedLookup(LatLon loc, double heading);
	}
}
