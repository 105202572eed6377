using System.Drawing;
using Zennetia.SyraLor;

namespace NativeInterop
{
	/// <summary>
	/// The map drawn from the basemap of a GeoStream repository: the view in the chosen basemap
	/// layer, drawn like the raster map. PaddingSize is the margin in pixels drawn beyond the view.
	/// </summary>
	internal class BasemapMap : MapBase
	{
		internal BasemapMap(MapViewState resources)
			: base(resources)
		{
		}

		internal BasemapLayer BasemapLayer { get; set; }

		internal uint PaddingSize { get; set; }

		/// <summary>
		/// Draws the basemap for parent's view; with basemapOnly the renderer is left out.
		/// </summary>
		internal Image GetBasemapMap(IMap parent, MapProgress progressDelegate, out bool done, bool basemapOnly)
		{
			var renderer = Renderer;
			try
			{
				if (basemapOnly) Renderer = null;
				var image = GetMap();
				done = true;
				if (progressDelegate != null) progressDelegate(parent, true);
				return image;
			}
			finally
			{
				Renderer = renderer;
			}
		}

		protected override void InitializeHandle(MapViewState resources)
		{
		}

		protected override void FreeMemory()
		{
			ReleaseResources();
		}

		protected override void Suspend()
		{
			ReleaseResources();
		}

		protected override void Detach()
		{
		}

		protected override void OnRelease()
		{
		}
	}
}
