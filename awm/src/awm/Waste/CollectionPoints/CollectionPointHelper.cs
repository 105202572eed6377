/*
 * Creates a collection point whose existing Address object gets the configured default map
 * country; the nested initializer sets the property rather than replacing Address. Single deletes
 * are wrapped in a one-element list and passed to the shared resource store.
 */
using System.Collections.Generic;

namespace zalnetec.awm.Waste.CollectionPoints
{
	public static class CollectionPointHelper
	{
		public static CollectionPoint Create()
		{
			return new CollectionPoint
			{
				Address =
				{
					Country = Configuration.PrisatraLibraryConfiguration.Instance.Maps.DefaultCountry
				}
			};
		}

		public static void Delete(CollectionPoint collectionPoint)
		{
			Delete(new List<CollectionPoint> { collectionPoint });
		}

		public static void Delete(IReadOnlyCollection<CollectionPoint> collectionPoints)
		{
			Impl.Instance.Resources.Delete(collectionPoints);
		}
	}
}
