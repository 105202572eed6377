using System;
using System.Drawing;

namespace Zennetia.SyraLor
{
	/// <summary>
	/// A simple pushpin which is rendered into a map.
	/// </summary>
	[Serializable]
	public class PushPin : IMapRenderer
    {
		public object Tag;
		#region Constructor
        private LatLon _location;
		protected int px;
		protected int py;
		private int _icon;
		protected bool _alwaysOnTop;

		internal PushPin()
		{
		}

		/// <summary>
		/// Instantiates a Pushpin with a lat/lon
		/// </summary>
		public PushPin(LatLon location)
		{
			// The location is copied, so later changes to the caller's LatLon do not move the pin.
			Location = new LatLon(location); 
		}

        /// <summary>
        /// Instantiates a Pushpin with a lat/lon and icon
        /// </summary>
        public PushPin(LatLon location, Int32 icon)
        {
            Location = new LatLon(location);
            _icon = icon;
        }

		#endregion  constructor
        #region properties

        /// <summary>
        /// Get or Set the pushpin's Location in world coordinates
        /// </summary>
        public LatLon Location { get { return _location; } set { _location = value; } }
        
        /// <summary>
        /// Gets or Sets the pushpin's Icon
        /// </summary>
        public Int32 Icon { get { return _icon; } set { _icon = value; } }


		/// <summary>
		/// If true, ensures that this pushpin appears on top of all roads and other routes
		/// </summary>
		public bool AlwaysOnTop
		{
			get
			{
				return _alwaysOnTop; 
			}set
			{
				_alwaysOnTop = value;
			}

		}

        #endregion

		#region IMapRenderer Members


		
		/// <summary>
		/// Represents the raw rendermodes that this Pushpin class will operate in
		/// </summary>
		public virtual RenderMode RequiredRendermodes
		{
			// Both passes are required: pre-labelling reserves space and sets the position, and
			// the chosen pass draws.
			get { return RenderMode.PreLabelling | RenderMode.PostLabelling;  }
		}


		/// <summary>
		/// Renders this pushpin into particular graphics using rendercontext.
		/// </summary>
		public virtual void Render(Graphics graphics, RenderContext rc)
		{
			// The map position is computed only in the pre-labelling pass and cached in px/py; the
			// drawing pass reuses it, so a pin whose mode is post-labelling depends on the earlier
			// pass having run.
			if (rc.Mode == RenderMode.PreLabelling && rc.Map.Contains(Location))
			{
				rc.Map.LatLontoXY(out px, out py, _location);
				rc.Place(ImageUtils.IconCache.Rectangle(Icon, px, py), 0, 0);
			}

			// RenderMode picks which pass actually draws the icon, so a pin is drawn once even
			// though it takes part in both passes.
			if (rc.Mode == RenderMode && rc.Map.Contains(Location))
			{
				ImageUtils.IconCache.DrawIcon(graphics, px, py, this.Icon, false);
			}    
		}

		internal virtual RenderMode RenderMode
		{
			get
			{
				// Pins stay below labels unless AlwaysOnTop is set or the current thread's
				// repository is a GeoStreamRepository, in which case they draw after labelling.
				if (AlwaysOnTop == false &&
					(Repositories.Repository.CurrentThreadRepository is Repositories.GeoStreamRepository) == false ) 
				{
					return RenderMode.PreLabelling;
				}

				return RenderMode.PostLabelling;
			}

		}

		#endregion
	}
}
