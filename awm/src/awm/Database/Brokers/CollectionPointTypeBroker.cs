/*
 * Maps rows of the collectionpoint_type table to CollectionPointType objects and turns them back
 * into MySQL parameters. FillObject and GetParameters mirror each other: enums and color travel as
 * integers, and external_id is the only column treated as nullable. The constructor makes saves
 * and deletes run inside a transaction.
 */
using System.Collections.Generic;
using System.Data;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using zalnetec.awm.Waste.CollectionPoints;

namespace zalnetec.awm.Database.Brokers
{
	public class CollectionPointTypeBroker : PrisatraBroker<CollectionPointType>
	{
		public CollectionPointTypeBroker(IFacade facade) : base(facade, "collectionpoint_type")
		{
			UseTransactionWhenDeleting = true;
			UseTransactionWhenSaving = true;

			TableColumns = new[] {"name", "category", "icon", "size", "color", "external_id"};
		}

		protected override CollectionPointType FillObject(DataRow row, IDbConnection connection)
		{
			// Casting an integer to an enum does not check that a member with that value exists.
			// An unknown category or icon number therefore yields an unnamed enum value rather
			// than an error.
			var item = new CollectionPointType
			{
				Id = row.GetInt("id"),
				Name = row.GetString("name"),
				Category = (CollectionPointTypeCategory) row.GetInt("category"),
				Icon = (CollectionPointTypeIcon) row.GetInt("icon"),
				Size = row.GetInt("size"),
				Color = System.Drawing.Color.FromArgb(row.GetInt("color"))
			};
			
			if (!row["external_id"].Equals(System.DBNull.Value)) {
				item.ExternalId = row.GetString("external_id");
			}
			
			return item;
		}

		protected override List<IDbDataParameter> GetParameters(CollectionPointType item)
		{
			var parameters = new List<IDbDataParameter>();
			parameters.Add(MySqlQueryHelper.CreateParam("category", MySql.Data.MySqlClient.MySqlDbType.Int32, (int)item.Category));
			parameters.Add(MySqlQueryHelper.CreateParam("icon", MySql.Data.MySqlClient.MySqlDbType.Int32, (int)item.Icon));
			parameters.Add(MySqlQueryHelper.CreateParam("size", MySql.Data.MySqlClient.MySqlDbType.Int32, item.Size));
			parameters.Add(MySqlQueryHelper.CreateParam("name", MySql.Data.MySqlClient.MySqlDbType.VarString, item.Name));
			// Color is stored as its 32-bit ARGB value. Opaque red, 0xFFFF0000, is -65536 as
			// Int32, and FromArgb in FillObject restores the same ARGB value.
			parameters.Add(MySqlQueryHelper.CreateParam("color", MySql.Data.MySqlClient.MySqlDbType.Int32, item.Color.ToArgb()));

			// An empty string is written as NULL, so reading the row back leaves ExternalId
			// unassigned rather than empty.
			if (string.IsNullOrEmpty(item.ExternalId))
			{
				parameters.Add(MySqlQueryHelper.CreateParam("external_id", MySql.Data.MySqlClient.MySqlDbType.Text, System.DBNull.Value));
			}
			else
			{
				parameters.Add(MySqlQueryHelper.CreateParam("external_id", MySql.Data.MySqlClient.MySqlDbType.Text, item.ExternalId));
			}


			return parameters;
		}
	}
}
