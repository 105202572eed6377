using System;
using System.Drawing;
using Zennetia.SyraLor;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// A pushpin which can have an arbitrary direction attached to it
	/// </summary>
	[Serializable]
	public class DirectionalPushPin : PushPin
	{
		private float _heading;

		/// <summary>
		/// Instantiates a new Directional pushpin
		/// </summary>
		/// <param name="location">Location of the pushpin</param>
		/// <param name="heading">Heading in degrees</param>
		/// <param name="icon">The icon used to represent the pushpin</param>
		public DirectionalPushPin(LatLon location, Single heading, int icon) : base(location)
		{
			Heading = heading;
			Icon = icon;
		}

		internal DirectionalPushPin()
		{
		}

		/// <summary>
		/// Instantiates a new Directional pushpin
		/// </summary>
		/// <param name="location">Location of the pushpin</param>
		public DirectionalPushPin(LatLon location) : base(location)
		{
			_heading = 0;
		}

		/// <summary>
		/// The direction of the pushpin in degrees.
		/// </summary>
		public Single Heading { get { return _heading; } set { _heading = value%360.0f; } }


	 

		/// <summary>
		/// Renders this pushpin into particular graphics using rendercontext
		/// </summary>
		public override void Render(Graphics graphics, RenderContext rc)
		{
			// A zero heading falls back to the plain unrotated pin.
			if (_heading == 0)
			{
				base.Render(graphics, rc);
				return;
			}

			if (rc.Mode == RenderMode.PreLabelling && rc.Map.Contains(Location))
			{
				rc.Map.LatLontoXY(out px, out py, Location);
				// The reserved rectangle is rotated by 90 minus the heading; a heading of 30 gives
				// 60.
				rc.Place(Zennetia.SyraLor.ImageUtils.IconCache.Rectangle(Icon, px, py), 0, 90-_heading);
			}

			// As in the base class, px and py come from the pre-labelling pass.
			if (rc.Mode == this.RenderMode && rc.Map.Contains(Location))
			{
				Zennetia.SyraLor.ImageUtils.IconCache.DrawIcon(graphics, px, py, Icon, _heading, false);
			}
		}
	}
}
