/*
 * Maps Vehicle objects to and from rows of the vehicle table for the shared PrisatraBroker base.
 * The constructor names the table and its written columns. GetParameters turns a Vehicle into one
 * typed MySQL parameter per column, and FillObject rebuilds a Vehicle from a DataRow.
 * GetValuesArray supplies a separate list of values formatted by the base GetValueString helper.
 * Enums and booleans are stored as integers and a colour as its packed ARGB integer. Unset
 * optional values are stored as SQL NULL, and FillObject skips a NULL column so that property
 * stays as the new Vehicle had it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Zalnetec.Library.Data;
using Zalnetec.Library.Extensions;
using zalnetec.awm.Vehicles;
using Zalnetec.Library.Database;
using System.Linq;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;


using System.Data.Common;
namespace zalnetec.awm.Database.Brokers
{
    public class VehicleBroker : PrisatraBroker<Vehicle>
    {
        /// <summary>
        /// The base receives the table name "vehicle" and two flags, both true here, whereas the
        /// history broker passes false for the first one.
        /// </summary>
        public VehicleBroker(PrisatraDatabaseFacade facade)
            : base(facade, "vehicle", true, true)
        {
            // Bulk queries are switched off for vehicles, while the history broker switches them
            // on.
            SupportsBulkQuery = false;
            // Lists 39 column names and leaves out "id", which FillObject reads but this broker
            // never writes. Each name has exactly one parameter of the same name in GetParameters,
            // in a different order, so a new column has to be added here, in GetParameters and in
            // FillObject.
            TableColumns = new string[] { "name", "description", "consumption",
                "emptyweight", "maxweight", "length", "width", "height", "nr_of_axles", "max_axle_weight", "chamber1", "chamber2", "euroclass",
                "filter", "lifter_type", "has_divided_collector", "costs_vehicle_per_hour", "costs_driver_per_hour", "costs_loader_per_hour", 
                "color", "groupname", "chassis_number", "plate", "released", "category", "net_load", "kind", "is_archived", "consumption_per_hour", "year_of_construction", "first_registration", "valid_from", "valid_until", "max_driving_duration", "lifter_performance_collection_time_factor",
                "waste_contractor_id", "usage_preference", "vehicle_ref", "external_id" };
        }

        /// <summary>
        /// Each property goes through the base GetValueString in a fixed order that starts with Id
        /// and also carries LastChange. BodyType and Kind are cast to int first, so they are
        /// formatted as numbers and not as enum names.
        /// </summary>
        protected override object[] GetValuesArray(Vehicle item)
        {
            return new List<object> {
                GetValueString(item.Id),
                GetValueString(item.Name),
                GetValueString(item.Description),
                GetValueString(item.Consumption),
                GetValueString(item.EmptyWeight),
                GetValueString(item.MaxWeight),
                GetValueString(item.FirstCompartment),
                GetValueString(item.SecondCompartment),
                GetValueString(item.Euroclass),
                GetValueString(item.Filter),
                GetValueString((int)item.BodyType),
                GetValueString(item.Length),
                GetValueString(item.Width),
                GetValueString(item.Height),
                GetValueString(item.NumberOfAxles),
                GetValueString(item.MaxAxleWeight),
                GetValueString(item.CostsVehiclePerHour),
                GetValueString(item.CostsDriverPerHour),
                GetValueString(item.CostsLoaderPerHour),
                GetValueString(item.HasDividedCollector),
                GetValueString(item.LastChange),
                GetValueString(item.Color),
                GetValueString(item.Group),
                GetValueString(item.ChassisNumber),
                GetValueString(item.Plate),
                GetValueString(item.IsReleased),
                GetValueString(item.Category),
                GetValueString(item.NetLoad),
                GetValueString(item.MaxDrivingDuration),
                GetValueString((int)item.Kind),
                GetValueString(item.IsArchived),
                GetValueString(item.ConsumptionPerHour),
                GetValueString(item.YearOfConstruction),
                GetValueString(item.FirstRegistration),
                GetValueString(item.ValidFrom),
                GetValueString(item.ValidUntil),
                GetValueString(item.LifterPerformanceCollectionTimeFactor),
                GetValueString(item.WasteContractorId),
                GetValueString(item.UsagePreference),
                GetValueString(item.VehicleRef),
                GetValueString(item.ExternalId)
            }.ToArray();
        }


        /// <summary>
        /// Builds one parameter per TableColumns name, each with an explicit MySqlDbType. Required
        /// values are added directly. Optional values are checked first, so an unset one is sent as
        /// DBNull.Value and lands in the column as SQL NULL.
        /// </summary>
        protected override List<System.Data.IDbDataParameter> GetParameters(Vehicle item)
        {
            var ret = new List<System.Data.IDbDataParameter>();
            // Names and descriptions use VarChar, the weight, dimension and axle values Int32, and
            // the consumption, chamber and cost values Double.
            ret.Add(MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name));
            ret.Add(MySqlQueryHelper.CreateParam("description", MySqlDbType.VarChar, item.Description));
            ret.Add(MySqlQueryHelper.CreateParam("consumption", MySqlDbType.Double, item.Consumption));
            ret.Add(MySqlQueryHelper.CreateParam("emptyweight", MySqlDbType.Int32, item.EmptyWeight));
            ret.Add(MySqlQueryHelper.CreateParam("maxweight", MySqlDbType.Int32, item.MaxWeight));
            ret.Add(MySqlQueryHelper.CreateParam("width", MySqlDbType.Int32, item.Width));
            ret.Add(MySqlQueryHelper.CreateParam("length", MySqlDbType.Int32, item.Length));
            ret.Add(MySqlQueryHelper.CreateParam("height", MySqlDbType.Int32, item.Height));
            ret.Add(MySqlQueryHelper.CreateParam("nr_of_axles", MySqlDbType.Int32, item.NumberOfAxles));
            ret.Add(MySqlQueryHelper.CreateParam("max_axle_weight", MySqlDbType.Int32, item.MaxAxleWeight));
            ret.Add(MySqlQueryHelper.CreateParam("chamber1", MySqlDbType.Double, item.FirstCompartment));
            ret.Add(MySqlQueryHelper.CreateParam("chamber2", MySqlDbType.Double, item.SecondCompartment));
            // The euroclass Name is sent as an Int32, and FillObject casts the stored integer back
            // to EuroclassName before looking it up with Euroclass.Get.
            ret.Add(MySqlQueryHelper.CreateParam("euroclass", MySqlDbType.Int32, item.Euroclass.Name));
            // BodyType lives in the lifter_type column, and FillObject reads that column back as a
            // CollectorType.
            ret.Add(MySqlQueryHelper.CreateParam("lifter_type", MySqlDbType.Int32, item.BodyType));
            ret.Add(MySqlQueryHelper.CreateParam("costs_vehicle_per_hour", MySqlDbType.Double, item.CostsVehiclePerHour));
            ret.Add(MySqlQueryHelper.CreateParam("costs_driver_per_hour", MySqlDbType.Double, item.CostsDriverPerHour));
            ret.Add(MySqlQueryHelper.CreateParam("costs_loader_per_hour", MySqlDbType.Double, item.CostsLoaderPerHour));
            // Booleans go through ToInt into Int32 columns. On reading, FillObject treats only a
            // stored 1 as true, so any other number, for example 2, comes back as false.
            ret.Add(MySqlQueryHelper.CreateParam("has_divided_collector", MySqlDbType.Int32, item.HasDividedCollector.ToInt()));
            // The colour is stored as its packed 32-bit ARGB value. Opaque red (A 255, R 255, G 0,
            // B 0) is 0xFFFF0000, which is -65536 as a signed int, and FillObject turns it back
            // into a colour with Color.FromArgb.
            ret.Add(MySqlQueryHelper.CreateParam("color", MySqlDbType.Int32, item.Color.ToArgb()));
            ret.Add(MySqlQueryHelper.CreateParam("groupname", MySqlDbType.VarChar, item.Group));
            ret.Add(MySqlQueryHelper.CreateParam("chassis_number", MySqlDbType.VarChar, item.ChassisNumber));
            ret.Add(MySqlQueryHelper.CreateParam("plate", MySqlDbType.VarChar, item.Plate));
            ret.Add(MySqlQueryHelper.CreateParam("released", MySqlDbType.Int32, item.IsReleased.ToInt()));
            ret.Add(MySqlQueryHelper.CreateParam("category", MySqlDbType.Text, item.Category));
            ret.Add(MySqlQueryHelper.CreateParam("net_load", MySqlDbType.Text, item.NetLoad));
            ret.Add(MySqlQueryHelper.CreateParam("kind", MySqlDbType.Int32, item.Kind));
            ret.Add(MySqlQueryHelper.CreateParam("is_archived", MySqlDbType.Int32, item.IsArchived.ToInt()));            
            ret.Add(MySqlQueryHelper.CreateParam("consumption_per_hour", MySqlDbType.Double, item.ConsumptionPerHour));
            ret.Add(MySqlQueryHelper.CreateParam("max_driving_duration", MySqlDbType.Double, item.MaxDrivingDuration));
            ret.Add(MySqlQueryHelper.CreateParam("lifter_performance_collection_time_factor", MySqlDbType.Double, item.LifterPerformanceCollectionTimeFactor));

            // Nullable values are unwrapped with .Value when set and replaced by DBNull.Value when
            // not. The column then holds NULL, and FillObject's DBNull check later leaves the
            // property unset.
            if (item.ValidFrom != null)
                ret.Add(MySqlQueryHelper.CreateParam("valid_from", MySqlDbType.DateTime, item.ValidFrom.Value));
            else
                ret.Add(MySqlQueryHelper.CreateParam("valid_from", MySqlDbType.DateTime, DBNull.Value));

            if (item.ValidUntil != null)
                ret.Add(MySqlQueryHelper.CreateParam("valid_until", MySqlDbType.DateTime, item.ValidUntil.Value));
            else
                ret.Add(MySqlQueryHelper.CreateParam("valid_until", MySqlDbType.DateTime, DBNull.Value));

            if (item.YearOfConstruction != null)
                ret.Add(MySqlQueryHelper.CreateParam("year_of_construction", MySqlDbType.Int32, item.YearOfConstruction));
            else
                ret.Add(MySqlQueryHelper.CreateParam("year_of_construction", MySqlDbType.Int32, DBNull.Value));

            if (item.FirstRegistration != null)
                ret.Add(MySqlQueryHelper.CreateParam("first_registration", MySqlDbType.DateTime, item.FirstRegistration.Value));
            else
                ret.Add(MySqlQueryHelper.CreateParam("first_registration", MySqlDbType.DateTime, DBNull.Value));

            // Only a Filter equal to true writes 1; every other value writes 0. FillObject reads 1
            // back as true and anything else as false.
            if (item.Filter == true)
                ret.Add(MySqlQueryHelper.CreateParam("filter", MySqlDbType.Int32, 1));
            else
                ret.Add(MySqlQueryHelper.CreateParam("filter", MySqlDbType.Int32, 0));

            if (item.WasteContractorId != null)
                ret.Add(MySqlQueryHelper.CreateParam("waste_contractor_id", MySqlDbType.Int32, item.WasteContractorId.Value));
            else
                ret.Add(MySqlQueryHelper.CreateParam("waste_contractor_id", MySqlDbType.Int32, DBNull.Value));

            if (item.UsagePreference != null)
                ret.Add(MySqlQueryHelper.CreateParam("usage_preference", MySqlDbType.Int32, item.UsagePreference.Value));
            else
            {
                ret.Add(MySqlQueryHelper.CreateParam("usage_preference", MySqlDbType.Int32, DBNull.Value));
            }

            // IsNullOrEmpty sends both null and "" as NULL. A vehicle saved with an empty
            // VehicleRef therefore reads back with the property unset, not as an empty string, and
            // ExternalId below follows the same rule.
            if (!string.IsNullOrEmpty(item.VehicleRef))
                ret.Add(MySqlQueryHelper.CreateParam("vehicle_ref", MySqlDbType.VarChar, item.VehicleRef));
            else
            {
                ret.Add(MySqlQueryHelper.CreateParam("vehicle_ref", MySqlDbType.VarChar, DBNull.Value));
            }

            if(!string.IsNullOrEmpty(item.ExternalId))
                ret.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.VarChar, item.ExternalId));
            else
            {
                ret.Add(MySqlQueryHelper.CreateParam("external_id", MySqlDbType.VarChar, DBNull.Value));
            }

            // The list now holds 39 parameters, one for each TableColumns entry.
            return ret;
        }

        /// <summary>
        /// Rebuilds a Vehicle from one row, mostly through the row extension getters. Required
        /// columns are assigned at once. Nullable columns are first compared with DBNull.Value and
        /// assigned only when they hold data, so a NULL keeps the value the new Vehicle started
        /// with.
        /// </summary>
        protected override Vehicle FillObject(DataRow row, IDbConnection connection)
        {
            Vehicle ret = new Vehicle();
            // The id value is unboxed directly rather than read through a row helper, so the
            // column must arrive as a boxed int; any other numeric type makes this cast throw.
            ret.Id = (int)row["id"];
            ret.Name = row.GetString("name");
            ret.Description = row.GetString("description");
            ret.Consumption = row.GetDouble("consumption");
            ret.Color = System.Drawing.Color.FromArgb(row.GetInt("color"));
            ret.FirstCompartment = row.GetDouble("chamber1");
            ret.SecondCompartment= row.GetDouble("chamber2");
            ret.Euroclass = Euroclass.Get((EuroclassName)row.GetInt("euroclass"));
            ret.EmptyWeight = row.GetInt("emptyweight");
            ret.MaxWeight = row.GetInt("maxweight");
            ret.Length = row.GetInt("length");
            ret.Width = row.GetInt("width");
            ret.Height = row.GetInt("height");
            ret.NumberOfAxles = row.GetInt("nr_of_axles");
            ret.MaxAxleWeight = row.GetInt("max_axle_weight");
            ret.CostsVehiclePerHour = row.GetDouble("costs_vehicle_per_hour");
            ret.CostsDriverPerHour = row.GetDouble("costs_driver_per_hour");
            ret.CostsLoaderPerHour = row.GetDouble("costs_loader_per_hour");
            ret.Group = row.GetString("groupname");
            ret.HasDividedCollector= row.GetInt("has_divided_collector") == 1;
            ret.ChassisNumber = row.GetString("chassis_number");
            ret.Plate = row.GetString("plate");
            ret.Category = row.GetString("category");
            ret.NetLoad = row.GetDouble("net_load");
            // The kind column holds the VehicleKind enum as its integer, matching the Int32
            // parameter that GetParameters writes for Kind.
            ret.Kind = (VehicleKind)row.GetInt("kind");
            ret.IsArchived = row.GetInt("is_archived") == 1;
            ret.MaxDrivingDuration = row.GetInt("max_driving_duration");
            ret.LifterPerformanceCollectionTimeFactor = row.GetDouble("lifter_performance_collection_time_factor");

            // The year is checked for NULL before GetInt, so a missing year leaves
            // YearOfConstruction unset instead of going through the int getter.
            if(row["year_of_construction"] != DBNull.Value)
            {
                ret.YearOfConstruction = row.GetInt("year_of_construction");
            }

            if (row["first_registration"] != DBNull.Value)
            {
                // A non-NULL date goes through GetValidDateOrMinValue. A NULL column skips the
                // call entirely, and the same pattern follows for valid_from and valid_until.
                ret.FirstRegistration = row.GetValidDateOrMinValue("first_registration");
            }

            if (row["valid_from"] != DBNull.Value)
            {
                ret.ValidFrom = row.GetValidDateOrMinValue("valid_from");
            }

            if (row["valid_until"] != DBNull.Value)
            {
                ret.ValidUntil = row.GetValidDateOrMinValue("valid_until");
            }

          

            // These reads sit after the date block, but the order does not matter, because each
            // assignment touches only its own property.
            ret.BodyType = (CollectorType)row.GetInt("lifter_type");
            ret.Filter = row.GetInt("filter") == 1;
            ret.IsReleased = row.GetInt("released") == 1;

            // The contractor id and usage preference stay unset when their columns are NULL, which
            // is what GetParameters writes when the properties are null.
            if (row["waste_contractor_id"] != DBNull.Value)
            {
                ret.WasteContractorId = row.GetInt("waste_contractor_id");
            }

            if (row["usage_preference"] != DBNull.Value)
            {
                ret.UsagePreference = row.GetInt("usage_preference");
            }

            if (row["vehicle_ref"] != DBNull.Value)
            {
                ret.VehicleRef = row.GetString("vehicle_ref");
            }

            if(row["external_id"] != DBNull.Value)
            {
                ret.ExternalId = row.GetString("external_id");
            }

            return ret;
        }

    }
}
