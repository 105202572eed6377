/*
 * Stores dump location types as a name and an optional icon in dump_location_types, writing icons
 * as PNG bytes and reading them back into a Bitmap.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using zalnetec.awm.Waste;
using Zalnetec.Library.Database;
using Zalnetec.Library.Database.MySql;
using MySql.Data.MySqlClient;
using System.IO;
using System.Drawing;
using System.Drawing.Imaging;
using zalnetec.awm.Waste.DumpLocations;

namespace zalnetec.awm.Database.Brokers
{
    public class DumpLocationTypeBroker : PrisatraBroker<DumpLocationType>
    {

        public DumpLocationTypeBroker(PrisatraDatabaseFacade facade) : base(facade, "dump_location_types", true, false)
        {
            TableColumns = new string[]
            {
                "name",
                "icon"              
            };
        }

        /// <summary>
        /// A NULL icon leaves Icon unset. Otherwise the stored bytes are decoded into a Bitmap
        /// through a memory stream.
        /// </summary>
        protected override DumpLocationType FillObject(DataRow row, IDbConnection connection)
        {
            var type = new DumpLocationType();
            type.Id = (Int32)row["id"];
            type.Name = row.GetString("name");

            if (!DBNull.Value.Equals(row["icon"]))
            {
                var stream = new MemoryStream((Byte[])row["icon"]);
                type.Icon = new Bitmap(stream);
            }

            return type;
        }

        /// <summary>
        /// The name and the icon (as image bytes, or NULL) are passed as parameters.
        /// </summary>
        protected override List<IDbDataParameter> GetParameters(DumpLocationType item)
        {
            return new List<IDbDataParameter>
            {
                MySqlQueryHelper.CreateParam("name", MySqlDbType.VarChar, item.Name),
                MySqlQueryHelper.CreateParam("icon", MySqlDbType.Blob, item.Icon == null ? (object)DBNull.Value : ImageToBytes(item.Icon))
            };
        }

        /// <summary>
        /// Encodes the image as PNG whatever its source format, so every stored icon is PNG data
        /// that FillObject can decode.
        /// </summary>
        private static byte[] ImageToBytes(Image image)
        {
            using (var stream = new MemoryStream())
            {
                image.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }


    }
}
