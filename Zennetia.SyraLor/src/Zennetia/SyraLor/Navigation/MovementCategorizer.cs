namespace Zennetia.SyraLor.Navigation
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Collections.Generic;
	using Zennetia.SyraLor.Repositories;
	using Zennetia.SyraLor.Routing;
	using Zennetia.SyraLor.Util;

	/// <summary>Provides images for <see cref="Movement" />s of a <see cref="Route" /> or
	/// <see cref="RouteInstruction" />.</summary>
	/// <example>
	/// <code title="Movement categorization">Console.WriteLine("The next turn is a: {0}", mc.GetMovementDescription(routeEvent.Dir));</code>
	/// <code title="Movement categorization">Console.WriteLine("The next turn is a: {0}", mc.GetMovementDescription(routeInstruction.Dir));</code>
	/// <code title="Get turn picture file name">string filename = mc.GetFilename(routeInstruction.Dir);
	///Console.WriteLine("The next turn is a: {0}", filename);</code>
	/// <code title="Get turn picture file name">string filename = mc.GetFilename(gpsEvent.Dir);
	///Console.WriteLine("The next turn is a: {0}", filename);</code>
	/// <code title="Get turn picture">Image image = mc.GetImage(routeInstruction.Dir);
	///// type Image belongs to System.Drawing namespace.
	///// It can be painted as: graphics.DrawImage(image, 0, 0);</code>
	/// <code title="Get turn picture">Image image = mc.GetImage(gpsEvent.Dir);
	///// type Image belongs to System.Drawing namespace.
	///// It can be painted as: graphics.DrawImage(image, 0, 0);</code>
	/// </example>
	public class MovementCategorizer
	{
		private readonly string imagesPath;
		private readonly string[] progressImageNames;
		/// <summary>
		/// Starting country and driving side; the driving side is looked up again only when an
		/// event's country differs from this one.
		/// </summary>
		private Country currentCountry = Country.USA;
		private DrivingSide drivingSide = DrivingSide.Right;

		/// <summary>
		/// Cache of loaded images keyed by image name; every image is loaded from disk once and the
		/// same instance is returned afterwards.
		/// </summary>
		private Dictionary<string, Image>
			images = new Dictionary<string, Image>();

		public MovementCategorizer()
		{
			imagesPath = Settings.GetTurnIconsPath();

			// Must run before GetProgressImageNames, which lists files in the folder and would
			// fail on a missing directory.
			CheckImagesPath();
			progressImageNames = GetProgressImageNames();
		}

		public MovementCategorizer(string imagesPath)
		{
			this.imagesPath = imagesPath;

			CheckImagesPath();
			progressImageNames = GetProgressImageNames();
		}

		/// <summary>
		/// Fails early in the constructor so a bad folder is reported at creation rather than on
		/// the first image request.
		/// </summary>
		private void CheckImagesPath()
		{
			if (!Directory.Exists(imagesPath))
				throw new DirectoryNotFoundException("Could not find the specified turn icons folder.");
		}

		/// <summary>
		/// Resolves a base name to a file, preferring .png over .bmp when both exist; throws if
		/// neither exists.
		/// </summary>
		private string GetImagePath(string name)
		{
			string filename = Path.Combine(imagesPath, name);

			if (File.Exists(filename + ".png"))
				return filename + ".png";

			if (File.Exists(filename + ".bmp"))
				return filename + ".bmp";

			string msg =
				string.Format("Could not find an image with name \"{0}\" in any of the supported formats.", name);

			throw new FileNotFoundException(msg);
		}
		#region Global getters
		/// <summary>Describes concrete turn description for next event (from routeEvent).</summary>
		/// <param name="dir">A route movement.</param>
		/// <returns>Movement description object.</returns>
		/// <example><code>Console.WriteLine("The next turn is a: {0}", mc.GetMovementDescription(routeEvent.Dir));</code></example>
		public MovementDescription GetMovementDescription(Movement dir)
		{
			return DescribeEvent(new NavigationEvent(dir, null));
		}

		internal MovementDescription DescribeEvent(NavigationEvent ev)
		{
			return InternalGetMovementDescription(ev);
		}

		/// <summary>
		/// Departure is checked before the direction type, so a departure movement never maps
		/// through the switch.
		/// </summary>
		private MovementDescription InternalGetMovementDescription(NavigationEvent ev)
		{
			if (ev.Dir.IsDeparture)
				return MovementDescription.Departure;

			switch (ev.DirectionType)
			{
				case DirectionType.RbExit:
					// Assumes every RbExit event carries a RoundAboutMovement; any other type
					// makes this cast throw.
					var roundabout = (RoundAboutMovement)ev.Dir;
					switch (roundabout.TurnDirection)
					{
						case RoundAboutTurnDirection.Left:
							return MovementDescription.RoundAboutLeft;
						case RoundAboutTurnDirection.Right:
							return MovementDescription.RoundAboutRight;
						case RoundAboutTurnDirection.None:
							return MovementDescription.RoundAboutStraight;
						case RoundAboutTurnDirection.UTurn:
							return MovementDescription.RoundAboutUTurn;
						default:
							return MovementDescription.Unknown;
					}
				case DirectionType.Bear:
					// For bear, turn, sharp and lane changes any direction other than Straight or
					// Left is treated as right.
					switch (ev.TurnDirection)
					{
						case TurnDirection.Straight:
							return MovementDescription.Straight;
						case TurnDirection.Left:
							return MovementDescription.BearLeft;
						default:
							return MovementDescription.BearRight;
					}
				case DirectionType.Turn:
					switch (ev.TurnDirection)
					{
						case TurnDirection.Straight:
							return MovementDescription.Straight;
						case TurnDirection.Left:
							return MovementDescription.TurnLeft;
						default:
							return MovementDescription.TurnRight;
					}
				case DirectionType.Sharp:
					switch (ev.TurnDirection)
					{
						case TurnDirection.Straight:
							return MovementDescription.Straight;
						case TurnDirection.Left:
							return MovementDescription.SharpLeft;
						default:
							return MovementDescription.SharpRight;
					}
				case DirectionType.GetInLane:
					switch (ev.TurnDirection)
					{
						case TurnDirection.Straight:
							return MovementDescription.Straight;
						case TurnDirection.Left:
							return MovementDescription.ChangeLaneLeft;
						default:
							return MovementDescription.ChangeLaneRight;
					}
				case DirectionType.UTurn:
					return MovementDescription.UTurn;
				case DirectionType.Destination:
					return MovementDescription.Arrival;
				case DirectionType.FwEnter:
					return MovementDescription.EnterFreeway;
				case DirectionType.FwChange:
					return MovementDescription.ChangeFreeway;
				case DirectionType.FwExit:
					return MovementDescription.ExitFreeway;
				case DirectionType.TakeFerry:
				// Ferry steps have no description of their own and fall back to Unknown, like
				// unlisted types.
				case DirectionType.DisembarkFerry:
					return MovementDescription.Unknown;
				default:
					return MovementDescription.Unknown;
			}
		}

		/// <summary>
		/// Maps a description to an image base name without extension; Unknown and Departure both
		/// map to "container".
		/// </summary>
		internal string GetImageKey(NavigationEvent ev)
		{
			switch (InternalGetMovementDescription(ev))
			{
				case MovementDescription.Arrival:
					return "destination";
				case MovementDescription.BearLeft:
					return "left_bear";
				case MovementDescription.BearRight:
					return "right_bear";
				case MovementDescription.ChangeFreeway:
					return ChangeFreewayHandle(ev, "fwy_change");
				case MovementDescription.ChangeLaneLeft:
					return "left_lane";
				case MovementDescription.ChangeLaneRight:
					return "right_lane";
				case MovementDescription.Departure:
					return "container";
				case MovementDescription.EnterFreeway:
					return EnterFreewayHandle(ev, "fwy_enter");
				case MovementDescription.ExitFreeway:
					return ChangeFreewayHandle(ev, "fwy_exit");
				case MovementDescription.RoundAboutLeft:
					// Roundabout and U-turn icons depend on driving side, so "left_round" becomes
					// "left_round_lhd" or "left_round_rhd".
					return "left_round" + DrivingSidePostfix(ev);
				case MovementDescription.RoundAboutRight:
					return "right_round" + DrivingSidePostfix(ev);
				case MovementDescription.RoundAboutStraight:
					return "straight_round" + DrivingSidePostfix(ev);
				case MovementDescription.RoundAboutUTurn:
					return "around_round" + DrivingSidePostfix(ev);
				case MovementDescription.SharpLeft:
					return "left_sharp";
				case MovementDescription.SharpRight:
					return "right_sharp";
				case MovementDescription.Straight:
					return "straight";
				case MovementDescription.TurnLeft:
					return "left";
				case MovementDescription.TurnRight:
					return "right";
				case MovementDescription.UTurn:
					return "uturn" + DrivingSidePostfix(ev);
				default:
					return "container";
			}
		}

		/// <summary>
		/// Caches the driving side per country so the repository is queried only when the country
		/// changes between events.
		/// </summary>
		private void CheckIfCountryChanged(NavigationEvent ev)
		{
			var country = ev.Dir.Country;
			if (country != currentCountry)
			{
				currentCountry = country;
				var side = Repository.CurrentThreadRepository.GetDrivingSide(country);
				drivingSide = side;
			}
		}

		private string DrivingSidePostfix(NavigationEvent ev)
		{
			CheckIfCountryChanged(ev);

			switch (drivingSide)
			{
				case DrivingSide.Left:
					return "_lhd";
				default:
					return "_rhd";
			}
		}

		/// <summary>
		/// A straight freeway change or exit reuses the plain "straight" icon instead of a freeway
		/// icon.
		/// </summary>
		private string ChangeFreewayHandle(NavigationEvent ev, string filename)
		{
			switch (ev.TurnDirection)
			{
				case TurnDirection.Straight:
					return "straight";
				case TurnDirection.Left:
					return filename + "_l";
				default:
					return filename + "_r";
			}
		}

		/// <summary>
		/// The side comes from the sign of the ramp angle: negative gives "_l", positive "_r", zero
		/// or no direction gives "straight".
		/// </summary>
		private string EnterFreewayHandle(NavigationEvent ev, string filename)
		{
			var dirOnRoute = ev.Dir.Dir;
			if ((dirOnRoute == null) || (dirOnRoute.RampExitTurnAngle == 0d))
				return "straight";

			if (dirOnRoute.RampExitTurnAngle < 0d)
				return filename + "_l";
			else
				return filename + "_r";
		}
		#endregion
		#region Image getters
		/// <summary>Get turn image file for the direction.</summary>
		/// <param name="dir">A route movement.</param>
		/// <returns>Full path of the image file.</returns>
		/// <example><code>string filename = mc.GetFilename(routeInstruction.Dir);
		///</code></example>
		public string GetFilename(Movement dir)
		{
			return GetFilenameForEvent(new NavigationEvent(dir, null));
		}

		internal string GetFilenameForEvent(NavigationEvent ev)
		{
			return GetImagePath(GetImageKey(ev));
		}

		/// <summary>
		/// Collects the base names of all "progress_*" files in the folder, with directory and
		/// extension removed.
		/// </summary>
		private string[] GetProgressImageNames()
		{
			string[] progressImageNames =
				Directory.GetFiles(imagesPath, "progress_*");

			string[] progressImageNamesConverted =
				ArrayUtils.ConvertAll(progressImageNames,
				(string x) =>
					{
						// Handles both backslash and forward slash separators; cutting at the
						// first dot means "progress_1.a.png" yields "progress_1".
						int i = x.LastIndexOf('\\');
						if (i == -1) i = x.LastIndexOf('/');
						if (i != -1) x = x.Substring(i + 1);
						i = x.IndexOf('.');
						if (i != -1) x = x.Substring(0, i);
						return x;
					});
			return progressImageNamesConverted;
		}

		/// <summary>Get turn image for the direction.</summary>
		/// <param name="dir">A route movement.</param>
		/// <returns>Image for preview.</returns>
		/// <example><code>Image image = mc.GetImage(routeEvent.Dir);
		///// type Image belongs to System.Drawing namespace.
		///// It can be painted as: graphics.DrawImage(image, 0, 0);</code></example>
		public Image GetImage(Movement dir)
		{
			return GetImage(GetImageKey(new NavigationEvent(dir, null)));
		}

		internal Image GetImageForEvent(NavigationEvent ev)
		{
			return GetImage(GetImageKey(ev));
		}

		/// <summary>Gets a description of the image used for progress along a route.</summary>
		/// <param name="progress">Progress. A value from 0 to 1.</param>
		/// <returns></returns>
		public string GetProgressImageName(double progress)
		{
			// With no progress images in the folder there is nothing to return, so callers get
			// null.
			if (progressImageNames.Length == 0)
				return null;

			// Scales progress onto the list and clamps it, so values outside 0..1 still give a
			// valid index; with 4 images, 0.6 gives index 2 and 1.0 gives index 3.
			int index =
				Math.Max(0, Math.Min(progressImageNames.Length - 1, (int)(progress * progressImageNames.Length)));

			return progressImageNames[index];
		}

		/// <summary>Gets image used for progress along a route.</summary>
		/// <param name="progress">Progress. A value from 0 to 1.</param>
		/// <returns></returns>
		public Image GetProgressImage(double progress)
		{
			string name = GetProgressImageName(progress);
			if (name != null)
			{
				return GetImage(name);
			}

			return null;
		}

		private Image GetImage(string name)
		{
			Image image;
			if (!images.TryGetValue(name, out image))
			{
				string imagePath = GetImagePath(name);
				image = Image.FromFile(imagePath);

				// Bitmaps have no alpha channel of their own, so MakeTransparent makes the
				// bitmap's default transparent colour see-through; PNG files keep their own
				// transparency.
				if (imagePath.EndsWith(".bmp"))
					((Bitmap)image).MakeTransparent();

				// Cached images are shared between callers, so a caller must not dispose or alter
				// a returned image.
				images[name] = image;
			}

			return image;
		}

		/// <summary>A default departure icon.</summary>
		internal Image ContainerImage
		{
			get { return GetImage("container"); }
		}
		#endregion
	}
}
