/*
 * Maps rows of the collection_service table to CollectionService objects and builds matching MySQL
 * parameters for writes. Both directions use the same four columns besides id.
 */
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using zalnetec.awm.Waste;

namespace zalnetec.awm.Database.Brokers
{
	public class CollectionServiceBroker : PrisatraBroker<CollectionService>
	{
		public CollectionServiceBroker(IFacade facade) : base(facade, "collection_service")
		{
			TableColumns = new[] {"name", "description", "servicetime", "workload_factor"};
		}

		protected override CollectionService FillObject(DataRow row, IDbConnection connection)
		{
			// Field<decimal> throws on a NULL workload_factor, so that column must hold a value
			// for every row read here.
			var item = new CollectionService
			{
				Id = row.GetInt("id"),
				Name = row.GetString("name"),
				Description = row.GetString("description"),
				ServiceTime = row.GetInt("servicetime"),
				WorkloadFactor = row.Field<decimal>("workload_factor")
			};
			return item;
		}

		protected override List<IDbDataParameter> GetParameters(CollectionService item)
		{
			// The Decimal parameter type keeps workload_factor exact, matching the decimal that
			// FillObject reads back.
			var parameters = new List<IDbDataParameter>
			{
				MySqlQueryHelper.CreateParam("name", MySql.Data.MySqlClient.MySqlDbType.VarString, item.Name),
				MySqlQueryHelper.CreateParam("description", MySql.Data.MySqlClient.MySqlDbType.Text, item.Description),
				MySqlQueryHelper.CreateParam("servicetime", MySql.Data.MySqlClient.MySqlDbType.Int32, item.ServiceTime),
				MySqlQueryHelper.CreateParam("workload_factor", MySql.Data.MySqlClient.MySqlDbType.Decimal, item.WorkloadFactor)
			};
			return parameters;
		}
	}
}
