/*
 * Draws a bold red X at the end of the incoming arc when the connection from it to the outgoing
 * arc costs int.MaxValue.
 */
using System.Drawing;
using zalnetec.awm.Transport.RoadNetworks;
using Zennetia.SyraLor;

namespace zalnetec.awm.Maps.Rendering
{
	public class ArcConnectionRenderer
	{
		#region Members

		private Font font = new Font("Arial", 20, FontStyle.Bold);

		#endregion

		#region Methods

		public void Render(Graphics graphics, RenderContext rc, Arc incoming, Arc outgoing)
		{
			// Nothing is drawn when either arc is null or the two arcs have no connection
			// attributes.
			if (incoming != null && outgoing != null)
			{
				ArcConnectionAttribute connectionAttributes = incoming.GetConnectionAttributes(outgoing);
				if (connectionAttributes != null)
				{
					int x;
					int y = 0;
					rc.Map.LatLontoXY(out x, out y, incoming.End.Position);
					// Only the maximum cost produces a mark; any other cost draws nothing.
					if (connectionAttributes.Costs == int.MaxValue)
					{
						graphics.DrawString("X", font, Brushes.Red, x, y);
					}
				}
			}
		}

		#endregion
	}
}
