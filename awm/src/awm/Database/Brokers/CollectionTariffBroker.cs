/*
 * Reads rows of the collection_tariff table into CollectionTariff objects. FillObject fetches the
 * referenced Fraction and default BinType through the facade on the same connection, skipping
 * either one when its id column is NULL. It also converts the stored concurrent_usage integer to
 * an enum. GetParameters and both Save and Delete overloads throw NotSupportedException, so the
 * broker only reads.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database;
using zalnetec.awm.Waste;
using zalnetec.awm.Waste.Management;

namespace zalnetec.awm.Database.Brokers
{
	/// <inheritdoc />
	public class CollectionTariffBroker : PrisatraBroker<CollectionTariff>
	{
		public CollectionTariffBroker(IFacade facade) : base(facade, "collection_tariff")
		{
			TableColumns = new[]
			{
				"name", "description", "fraction_id", "default_bin_type_id", "collections_per_year", "code",
				"external_id", "concurrent_usage"
			};
		}

		/// <inheritdoc />
		protected override CollectionTariff FillObject(DataRow row, IDbConnection connection)
		{
			var item = new CollectionTariff
			{
				Id = row.GetInt("id"),
				Name = row.GetString("name"),
				Description = row.GetString("description"),
				CollectionsPerYear = row.GetInt("collections_per_year"),
				Code = row.GetString("code"),
				ExternalId = row.GetString("external_id")
			};

			// The unboxing casts here and below need fraction_id and default_bin_type_id to arrive
			// as boxed int values. Any other numeric type throws InvalidCastException.
			if (!row["fraction_id"].Equals(DBNull.Value))
			{
				item.Fraction = facade.Get<Fraction>(connection, (int) row["fraction_id"]);
			}

			if (!row["default_bin_type_id"].Equals(DBNull.Value))
			{
				item.DefaultBinType = facade.Get<BinType>(connection, (int) row["default_bin_type_id"]);
			}

			// Enum.TryParse accepts any integer string, whether or not it names a defined member,
			// so a stored 7 yields (CollectionTariffConcurrentUsage)7. Only a string that fails to
			// parse keeps the property's current value.
			var isValidType = Enum.TryParse(row.GetInt("concurrent_usage").ToString(), out CollectionTariffConcurrentUsage usage);
			item.ConcurrentUsage = isValidType ? usage : item.ConcurrentUsage;

			return item;
		}

		/// <inheritdoc />
		protected override List<IDbDataParameter> GetParameters(CollectionTariff item)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc />
		public override void Save(IDbConnection connection, IReadOnlyCollection<CollectionTariff> items)
		{
			throw new NotSupportedException();
		}

		/// <inheritdoc />
		public override void Save(CollectionTariff item)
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
