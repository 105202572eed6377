/*
 * Persists Fraction objects in the fraction table. GetParameters builds one named parameter for
 * each of the 21 names in TableColumns, writing DBNull for several optional values that are
 * absent. FillObject reads the columns back and leaves a nullable property at its default whenever
 * its column holds DBNull. Color is stored as its 32-bit ARGB integer and Category as its enum
 * number. A parent fraction is stored only as its id and, on load, fetched through the facade on
 * the same connection.
 */
using zalnetec.awm.Waste;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Text;

namespace zalnetec.awm.Database.Brokers
{
    internal class FractionBroker : PrisatraBroker<Fraction>
    {
        public FractionBroker(PrisatraDatabaseFacade facade) : base(facade, "fraction", false, true) 
        {
            // These 21 names are listed in a different order from the parameters in GetParameters,
            // but every name appears once in both.
            TableColumns = new string[] { "name", "density_uncompressed", "density_compressed", "default_trash_per_person", "default_small_vat_loading_time", "default_large_vat_loading_time", "default_small_vat_volume", "default_large_vat_volume", "price_per_ton", "color", "shortname", "code", "description", "product_number", "product_name", "global_trade_item_number", "category", "default_bag_volume", "default_collection_tariff_id", "parent_fraction_id", "external_id" };
        }

        protected override List<IDbDataParameter> GetParameters(Fraction item)
        {
            List<IDbDataParameter> parameters = new List<IDbDataParameter>();

            parameters.Add(MySqlQueryHelper.CreateParam("name", MySqlDbType.String, item.Name));
            parameters.Add(MySqlQueryHelper.CreateParam("density_compressed", MySqlDbType.Double, item.DensityCompressed));
            parameters.Add(MySqlQueryHelper.CreateParam("density_uncompressed", MySqlDbType.Double, item.DensityUncompressed));
            // The property DefaultWeightPerPerson is stored in the column
            // default_trash_per_person; FillObject uses the same pairing when reading.
            parameters.Add(MySqlQueryHelper.CreateParam("default_trash_per_person", MySqlDbType.Double, item.DefaultWeightPerPerson));
            parameters.Add(MySqlQueryHelper.CreateParam("default_small_vat_loading_time", MySqlDbType.Int32, item.DefaultSmallVatLoadingTime));
            parameters.Add(MySqlQueryHelper.CreateParam("default_large_vat_loading_time", MySqlDbType.Int32, item.DefaultLargeVatLoadingTime));
            parameters.Add(MySqlQueryHelper.CreateParam("default_small_vat_volume", MySqlDbType.Int32, item.DefaultSmallVatVolume));
            parameters.Add(MySqlQueryHelper.CreateParam("default_large_vat_volume", MySqlDbType.Int32, item.DefaultLargeVatVolume));
            parameters.Add(MySqlQueryHelper.CreateParam("price_per_ton", MySqlDbType.Double, item.PricePerTon));
            // ToArgb packs alpha, red, green and blue into one int; for example, opaque red
            // becomes 0xFFFF0000, which is negative as an Int32. FillObject reverses this with
            // Color.FromArgb.
            parameters.Add(MySqlQueryHelper.CreateParam("color", MySqlDbType.Int32, item.Color.ToArgb()));
            parameters.Add(MySqlQueryHelper.CreateParam("shortname", MySqlDbType.String, item.Shortname));
            // The enum is stored by its underlying integer, so renumbering FractionCategory
            // members changes what existing rows mean.
            parameters.Add(MySqlQueryHelper.CreateParam("category", MySqlDbType.Int32, (int)item.Category));
            parameters.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.String, item.ExternalId));


            // An unset bag volume is written as DBNull, so the column holds NULL rather than 0.
            if (item.DefaultBagVolume.HasValue) {parameters.Add(MySqlQueryHelper.CreateParam("default_bag_volume", MySqlDbType.Int32, item.DefaultBagVolume));}
            else { parameters.Add(MySqlQueryHelper.CreateParam("default_bag_volume", MySqlDbType.Int32, DBNull.Value)); }

            if (string.IsNullOrEmpty(item.Code)) { parameters.Add(MySqlQueryHelper.CreateParam("code", MySqlDbType.String, item.Code)); }
            else { parameters.Add(MySqlQueryHelper.CreateParam("code", MySqlDbType.String, item.Code)); }

            parameters.Add(MySqlQueryHelper.CreateParam("description", MySqlDbType.VarChar, item.Description));

            // An empty product name is stored as NULL rather than as an empty string; the product
            // number below follows the same rule.
            if (string.IsNullOrEmpty(item.ProductName)) { parameters.Add(MySqlQueryHelper.CreateParam("product_name", MySqlDbType.VarChar, DBNull.Value)); }
            else { parameters.Add(MySqlQueryHelper.CreateParam("product_name", MySqlDbType.VarChar, item.ProductName)); }

            if (string.IsNullOrEmpty(item.ProductNumber)) { parameters.Add(MySqlQueryHelper.CreateParam("product_number", MySqlDbType.VarChar, DBNull.Value)); }
            else { parameters.Add(MySqlQueryHelper.CreateParam("product_number", MySqlDbType.VarChar, item.ProductNumber)); }

            // The GTIN is written as a 64-bit integer, so any leading zeros of a code are not
            // kept.
            if (item.GTIN.HasValue) { parameters.Add(MySqlQueryHelper.CreateParam("global_trade_item_number", MySqlDbType.Int64, item.GTIN.Value)); }
            else { parameters.Add(MySqlQueryHelper.CreateParam("global_trade_item_number", MySqlDbType.Int64, DBNull.Value)); }

            // A missing default tariff id becomes NULL.
            if (item.DefaultCollectionTariffId.HasValue) { parameters.Add(MySqlQueryHelper.CreateParam("default_collection_tariff_id", MySqlDbType.Int32, item.DefaultCollectionTariffId.Value)); }
            else { parameters.Add(MySqlQueryHelper.CreateParam("default_collection_tariff_id", MySqlDbType.Int32, DBNull.Value)); }

            // Only the parent's Id is written; the parent fraction itself is not saved here.
            if (item.ParentFraction != null) { parameters.Add(MySqlQueryHelper.CreateParam("parent_fraction_id", MySqlDbType.Int32, item.ParentFraction.Id)); }
            else { parameters.Add(MySqlQueryHelper.CreateParam("parent_fraction_id", MySqlDbType.Int32, DBNull.Value)); }

            return parameters;
        }

        protected override Fraction FillObject(DataRow row, IDbConnection connection)
        {
            Fraction fraction = new Fraction();
            // The id is unboxed straight to int, so the column must come back as an Int32 or the
            // cast throws InvalidCastException.
            fraction.Id = (int)row["id"];
            fraction.Name = row.GetString("name");
            fraction.DensityCompressed = row.GetDouble("density_compressed");
            fraction.DensityUncompressed = row.GetDouble("density_uncompressed");
            fraction.DefaultWeightPerPerson = row.GetDouble("default_trash_per_person");
            fraction.DefaultSmallVatLoadingTime = row.GetInt("default_small_vat_loading_time");
            fraction.DefaultLargeVatLoadingTime = row.GetInt("default_large_vat_loading_time");
            fraction.DefaultSmallVatVolume = row.GetInt("default_small_vat_volume");
            fraction.DefaultLargeVatVolume = row.GetInt("default_large_vat_volume");
            fraction.PricePerTon = row.GetDouble("price_per_ton");
            // FromArgb(int) restores alpha as well as the colour channels, matching ToArgb on
            // save.
            fraction.Color = Color.FromArgb(row.GetInt("color"));
            fraction.Shortname = row.GetString("shortname");
            fraction.Category = (FractionCategory)row.GetInt("category");
            fraction.ExternalId = row.GetString("external_id");
            
            // Nullable columns are compared with DBNull before reading, so a NULL code leaves Code
            // at its default.
            if (!row["code"].Equals(DBNull.Value))
            {
                fraction.Code = row.GetString("code");
            }

            fraction.Description = row.GetString("description");


            if (!row["product_name"].Equals(DBNull.Value))
            {
                fraction.ProductName = row.GetString("product_name");
            }

            if (!row["product_number"].Equals(DBNull.Value))
            {
                fraction.ProductNumber = row.GetString("product_number");
            }

            // The GTIN is read as a long, matching the Int64 written in GetParameters.
            if (!row["global_trade_item_number"].Equals(DBNull.Value))
            {
                fraction.GTIN = row.GetLong("global_trade_item_number");
            }

            if (!row["default_bag_volume"].Equals(DBNull.Value))
            {
                fraction.DefaultBagVolume = row.GetInt("default_bag_volume");
            }

            if (!row["default_collection_tariff_id"].Equals(DBNull.Value))
            {
                fraction.DefaultCollectionTariffId = row.GetInt("default_collection_tariff_id");
            }

            if (!row["parent_fraction_id"].Equals(DBNull.Value))
            {
                // Each fraction that has a parent causes a separate fetch by id through the
                // facade, using the caller's connection.
                fraction.ParentFraction = facade.Get<Fraction>(connection, (int)row["parent_fraction_id"]);
            }
            return fraction;
        }
    }
}
