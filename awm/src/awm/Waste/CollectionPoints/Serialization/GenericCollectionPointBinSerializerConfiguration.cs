/*
 * Options for importing collection point bins: whether to use a street code table, whether each
 * row holds one bin, what to do when a tariff is missing, whether tariffs are matched by name or
 * external id, and whether chip numbers are hex.
 */
namespace zalnetec.awm.Waste.CollectionPoints.Serialization
{
	public class GenericCollectionPointBinSerializerConfiguration
	{
		public enum MissingObjectAction
		{
			ThrowException,
			Ignore,
			Create
		}

		public enum ObjectReferenceIdentifier
		{
			Name,
			ExternalId
		}

		public bool UseStreetCodeTable { get; set; }
		public bool IsOneRowOneBin { get; set; }
		public MissingObjectAction OnMissingTariff { get; set; }
		public ObjectReferenceIdentifier TariffIdentifier { get; set; } = ObjectReferenceIdentifier.Name;
		public bool ChipnumberIsHex { get; set; } = false;
	}
}
