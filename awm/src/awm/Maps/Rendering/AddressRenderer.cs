/*
 * Draws each address in Addresses onto the map's graphics surface as a small orange dot with its
 * house number beside it. Positions are converted to screen pixels through the render context's
 * map.
 */
using System.Collections.Generic;
using System.Drawing;
using zalnetec.awm.Geographic.Addresses;
using Zalnetec.Library.Logging;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Rendering
{
	public class AddressRenderer
	{
		#region Methods

		public void Render(Graphics g, RenderContext rc)
		{
			int x = 0;
			int y = 0;
			foreach (AddressLocation location in Addresses)
			{
				try
				{
					rc.Map.LatLontoXY(out x, out y, location.Position);
					// The dot is a 6-pixel circle centred on the projected point, e.g. x=100 spans
					// 97 to 103; the label starts 2 pixels right and below.
					g.FillEllipse(Brushes.Orange, x - 3, y - 3, 6, 6);
					using (Font font = new Font("Arial", 10))
						g.DrawString(location.Address.Housenumber, font, Brushes.Black, x + 2, y + 2);
				}
				catch (System.Exception e)
				{
					// A failure on one address is logged, and the loop continues with the next.
					this.GetLogger().Error(e);
				}
			}
		}

		#endregion

		#region Properties

		public IEnumerable<AddressLocation> Addresses { get; set; } = new List<AddressLocation>();

		#endregion

		#region Events

		public event System.Windows.Forms.MethodInvoker UpdateMapRequested;

		#endregion
	}
}
