/*
 * Reads rows of the collectionpoint_collection_tariff table into objects that link a collection
 * point id to a collection tariff over an optional validity period. FillObject looks up the tariff
 * through the facade on the same connection, so each row costs one further lookup. GetParameters
 * and both Save and Delete overloads throw NotSupportedException, so this broker only reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.CollectionPoints;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Database.Brokers
{
	/// <inheritdoc />
	public class CollectionPointCollectionTariffBroker : PrisatraBroker<CollectionPointCollectionTariff>
	{
		public CollectionPointCollectionTariffBroker(IFacade facade) : base(facade, "collectionpoint_collection_tariff")
		{
			TableColumns = new[] { "collectionpoint_id", "collection_tariff_id", "valid_from", "valid_until" };
		}

		/// <inheritdoc />
		protected override CollectionPointCollectionTariff FillObject(DataRow row, IDbConnection connection)
		{
			var item = new CollectionPointCollectionTariff
			{
				Id = row.GetInt("id"),
				CollectionPointId = row.GetInt("collectionpoint_id")
			};

			// NULL dates are skipped here and below, which leaves ValidFrom or ValidUntil as the
			// new object holds them. Only non-NULL values reach GetValidDateOrMinValue.
			if (!DBNull.Value.Equals(row["valid_from"]))
			{
				item.ValidFrom = row.GetValidDateOrMinValue("valid_from");
			}

			if (!DBNull.Value.Equals(row["valid_until"]))
			{
				item.ValidUntil = row.GetValidDateOrMinValue("valid_until");
			}

			if (!row["collection_tariff_id"].Equals(DBNull.Value))
			{
				// The unboxing cast needs collection_tariff_id to arrive as a boxed int, and any
				// other integer type throws InvalidCastException.
				item.CollectionTariff = facade.Get<CollectionTariff>(connection, (int) row["collection_tariff_id"]);
			}

			return item;
		}

		/// <inheritdoc />
		protected override List<IDbDataParameter> GetParameters(CollectionPointCollectionTariff item)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc />
		public override void Save(IDbConnection connection, IReadOnlyCollection<CollectionPointCollectionTariff> items)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc />
		public override void Save(CollectionPointCollectionTariff item)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc />
		public override void Delete(IDbConnection connection, IReadOnlyCollection<int> itemIds)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc />
		public override void Delete(IDbConnection connection, int itemId)
		{
			throw new NotSupportedException();
		}
	}
}
