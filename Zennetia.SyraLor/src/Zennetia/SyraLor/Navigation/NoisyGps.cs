namespace Zennetia.SyraLor.Navigation
{
	using System;
	using System.Linq;
	using Zennetia.SyraLor.Util;

	/// <summary>Generates GPS data with noise</summary>
	/// <remarks>
	/// <para>This class relies on <see cref="System.Random"/> class, if you require the 
	/// ablity to serialise the gps data, you need to provide an instance of 
	/// <see cref="System.Random"/> that is seralizable.</para></remarks>
	public class NoisyGps : IGpsWrapper
	{
		private readonly IGps gps;
		private Position position;

		#region Constants

		private const double MaxHeadingDegrees = 5d;
		private const double MaxSpeedScale = 0.05;
		private const double LocationNoiseMeters = 5d;
		private const double MaxLocationJumpKilometres = 0.01;
		private const double ChanceOfRecoveringFix = 0.1;
		private const double ChanceOfGoodQuality3d = 0.9;

		#endregion

		#region Randomly Generated Quality Values

		/// <summary>
		/// Ranges used to randomise the reported quality for one fix type: satellite count bounds
		/// and the spread of each dilution value.
		/// </summary>
		private struct FixProfile
		{
			public GpsFixType FixType;
			public int MinSats;
			public int MaxSats;
			public double HdopNoise;
			public double PdopNoise;
			public double VdopNoise;
		}

		private FixProfile fixType2d = new FixProfile
			{
				FixType = GpsFixType.FixType2d,
				MinSats = 2,
				MaxSats = 4,
				HdopNoise = 3d,
				PdopNoise = 10d,
				VdopNoise = 10d,
			};

		private FixProfile fixType3d = new FixProfile
			{
				FixType = GpsFixType.FixType3d,
				MinSats = 3,
				MaxSats = 15,
				HdopNoise = 1d,
				PdopNoise = 3d,
				VdopNoise = 3d,
			};

		private readonly FixProfile fixNone = new FixProfile
			{
				FixType = GpsFixType.FixNone,
				MinSats = 0,
				MaxSats = 3,
				HdopNoise = 30d,
				PdopNoise = 30d,
				VdopNoise = 30d,
			};
		#endregion

		private readonly Random rand;

		/// <summary>Initialises a new instance of the <see cref="NoisyGps"/> class.<see cref="NoisyGps"/> is 
		/// the main interface for programs wanting to simulate noisy gps data. <see cref="NoisyGps"/> provides
		/// <see cref="IGps"/> that generates noisy gps data. That is, a position with varying location, heading,
		/// speed, altitude, fix type and other data.
		/// </summary>
		/// <param name="gps">The <see cref="IGps"/> that generates the clean data</param>
		public NoisyGps(IGps gps)
			: this(new Random(), gps)
		{
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="NoisyGps"/> class.
		/// </summary>
		/// <param name="rand">The rand.</param>
		/// <param name="gps">The gps.</param>
		public NoisyGps(Random rand, IGps gps)
		{
			this.gps = gps;
			this.rand = rand;
			// The initial position is read first so the first simulated update has a previous fix
			// to compare with.
			position = this.gps.Position;
			// Runs one update right away so Position already holds noisy data before the inner GPS
			// raises its first event.
			gps_Update(this.gps, null);
			this.gps.Update += gps_Update;
		}

		/// <summary>
		/// Powers up this instance.
		/// </summary>
		public void PowerUp()
		{
			gps.PowerUp();
		}

		/// <summary>
		/// Powers down this instance.
		/// </summary>
		public void PowerDown()
		{
			gps.PowerDown();
		}

		/// <summary>
		/// Gets a value indicating whether this instance is powered up.
		/// </summary>
		/// <value>
		/// 	<c>true</c> if this instance is powered up; otherwise, <c>false</c>.
		/// </value>
		public bool PoweredUp
		{
			get { return gps.PoweredUp; }
		}

		/// <summary>
		/// Gets the position.
		/// </summary>
		/// <value>The position.</value>
		public Position Position
		{
			get { return position; }
		}

		/// <summary>Event that is raised when the gps data is updated.</summary>
		public event EventHandler Update;

		/// <summary>Adds an exception listener</summary>
		public event Action<Exception> GPSException
		{
			add { gps.GPSException += value; }
			remove { gps.GPSException -= value; }
		}

		private void gps_Update(object sender, EventArgs e)
		{
			Position oldPos = position;
			position = gps.Position;

			if (position.quality.Mode != GpsFixType.FixNone)
			{
				position.quality.indicators |= GpsQualityIndicators.NumSats | GpsQualityIndicators.Mode
					| GpsQualityIndicators.hdop | GpsQualityIndicators.pdop | GpsQualityIndicators.vdop;

				double chanceOfGood;

				// A fix that followed a good fix stays good 99% of the time; after a lost fix the
				// chance of recovering is only 10%.
				if (oldPos.quality.Mode != GpsFixType.FixNone) chanceOfGood = 0.99;
				else chanceOfGood = ChanceOfRecoveringFix;

				FixProfile noisyQuality;
				if (rand.NextDouble() < chanceOfGood)
				{
					if (rand.NextDouble() < ChanceOfGoodQuality3d)
					{
						noisyQuality = fixType3d;
					}
					else
					{
						noisyQuality = fixType2d;
					}
				}
				else
				{
					LatLon posBeforeNoFixLocation = position.location;
					// On a simulated fix loss the previous position is kept; if the new true
					// location is under 1 km away it moves a quarter of the way towards it, e.g.
					// 400 m away gives a 100 m step.
					position = oldPos;

					if (posBeforeNoFixLocation.IsValid &&
						posBeforeNoFixLocation.DistanceTo(position.location, DistanceUnit.KILOMETERS)
						< 1)
					{
						position.location =
							MathUtil.Interpolate(position.location, posBeforeNoFixLocation, 0.25);
					}

					noisyQuality = fixNone;
				}

				position.quality.Mode = noisyQuality.FixType;
				// Random.Next excludes the upper bound, hence the +1 so MaxSats itself can occur.
				position.quality.NumSats = rand.Next(noisyQuality.MinSats, noisyQuality.MaxSats + 1);


				position.quality.hdop =
					Math.Max(0, NormalRandom(noisyQuality.HdopNoise, noisyQuality.HdopNoise));
				position.quality.pdop =
					Math.Max(0, NormalRandom(noisyQuality.PdopNoise, noisyQuality.PdopNoise));
				position.quality.vdop =
					Math.Max(0, NormalRandom(noisyQuality.VdopNoise, noisyQuality.VdopNoise));
			}


			// Add location noise.
			double heading = rand.NextDouble() * 360 - 180;
			// Location jitter is drawn in metres with standard deviation LocationNoiseMeters, i.e. about 5
			// m, in a random direction.
			double distance = NormalRandom(0, LocationNoiseMeters);
			position.location =
				MathUtil.MoveAhead(position.location, heading, distance, DistanceUnit.METERS);

			// Speed is scaled by a factor around 1 with 5% spread and never becomes negative.
			position.speed *= Math.Max(0, NormalRandom(1, MaxSpeedScale));
			position.heading =
				MathUtil.HeadingDiff(0, MathUtil.FixHeading(position.heading + NormalRandom(0, MaxHeadingDegrees)));

			if (Update != null)
				Update(this, null);
		}

		#region Box-Muller Transform

		/// <summary>
		/// Obtains a random value with the supplied bias and max deviation.
		/// The random value is pseudo-normally distributed.
		/// </summary>
		/// <param name="bias">The bias.</param>
		/// <param name="deviation">The deviation.</param>
		/// <returns></returns>
		private double NormalRandom(double bias, double deviation)
		{
			// NextDouble can return 0, and Log(0) is negative infinity; the clamp below keeps the
			// result finite in that case.
			double uniform1 = rand.NextDouble();
			double uniform2 = rand.NextDouble();

			// This code implements the Box Muller Transform.
			double normal1 =
				Math.Sqrt(-2 * Math.Log(uniform1)) * Math.Sin(2 * Math.PI * uniform2);

			// clamp between -4.0 and 4.0 sigma/
			normal1 = MathUtil.Clamp(normal1, -4.0, 4.0);

			return bias + deviation * normal1;
		}
		#endregion
		public IGps InnerGps
		{
			get { return gps; }
		}
	}
}
