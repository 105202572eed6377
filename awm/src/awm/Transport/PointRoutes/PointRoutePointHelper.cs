using zalnetec.awm.Waste.CollectionPoints;
using System.Collections.Generic;
using System.Linq;

namespace zalnetec.awm.Transport.PointRoutes
{
	/// <summary>
	/// Helferklasse für Punktroutenpunkte.
	/// </summary>
	public static class PointRoutePointHelper
	{
		/// <summary>
		/// Ruft den BasePointType des Punktes anhand einer Liste von Sammelstellen und einer ArcType ab.
		/// </summary>
		/// <param name="cps">Die Sammelstellen.</param>
		/// <param name="arcType">Kantentyp an den Sammelstellen.</param>
		/// <param name="cpTypesToInclude">
		/// Sammelstellentypen, die berücksichtigt werden, oder null.
		/// </param>
		/// <returns>
		/// Der für den Punkt geeignete Typ.
		/// </returns>
		public static PointBaseType GetPointBaseType(IReadOnlyCollection<CollectionPoint> cps, Transport.RoadNetworks.ArcType arcType, List<CollectionPointType> cpTypesToInclude)
		{
			// Only the first collection point whose type passes the filter decides the result; a
			// null filter accepts every type.
			if (cps.Count > 0)
			{
				foreach (var cp in cps)
				{
					if (cpTypesToInclude == null || cpTypesToInclude.Contains(cp.Type))
					{
						if (arcType == Transport.RoadNetworks.ArcType.BothSides)
							return PointBaseType.BEIDSEITIG;
						else
							return PointBaseType.RECHTSSEITIG;
					}

				}
			}
			// Reached for an empty list or when no type matches, so the point is treated as an
			// ordinary waypoint.
			return PointBaseType.WEGPUNKT;
		}
	}
}
