/*
 * Use case that checks its inputs before work: Validate rejects a missing point list first, then
 * an empty one, then a missing geocoding service. It reports only the first condition that fails.
 * The point list starts empty, so Validate fails until a caller supplies points.
 */
using Zalnetec.Library;
using Zennetia.SyraLor;

using zalnetec.awm.Configuration;
using zalnetec.awm.Geographic.Addresses;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis.Geocoding.Services;

using System.Collections.Generic;
using Zalnetec.Library.Extensions;
using System.Linq;

namespace zalnetec.awm.Waste.CollectionPoints
{
	public class CollectionPointAddressUpdater : Zalnetec.Library.Controllers.UseCase
	{
		public CollectionPointAddressUpdater() : base("Adressdaten von Sammelstellen aktualisieren", false)
		{
			CollectionPoints = new List<CollectionPoint>();
		}

		public IEnumerable<CollectionPoint> CollectionPoints { get; set; }
		public bool IgnoreNonEmptyFields { get; set; }
		public AbstractGeoCodingService GeoCodingEngine { get; set; }

		public override void Validate()
		{
			if (CollectionPoints == null)
			{
				throw new ValidationException("Die Liste der Sammestellen ist nicht gesetzt");
			}
			else if (CollectionPoints.Count() == 0)
			{
				throw new ValidationException("Die Liste der Sammelstellen ist leer");
			}
			else if (GeoCodingEngine == null)
			{
				throw new ValidationException("Es wurde kein GeoCoder ausgewählt");
			}
		}

		protected override void Implementation()
		{
			foreach (var collectionPoint in CollectionPoints)
			{
			}
		}
	}
}
