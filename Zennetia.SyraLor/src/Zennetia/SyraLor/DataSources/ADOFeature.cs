using System.Collections.Generic;
using System.Text;
using Zennetia.SyraLor;
using System.Data;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.DataSources
{
    /// <summary>
    /// An IPointFeature backed by a database row, such as one read from an IDataReader.
    /// </summary>
    public class ADOFeature : IPointFeature
    {
        private LatLon location;
        private Dictionary<string, object> data;

        /// <param name="loc">The location of the ADOFeature.</param>
        /// <param name="data">An Database row as a dictionary.</param>
        public ADOFeature(LatLon loc, Dictionary<string, object> data)
        {
            // A null row becomes an empty dictionary, so Data and ToJSON never see null.
            if (data == null)
            {
                data = new Dictionary<string, object>();
            }
            location = loc;
            this.data = data;
        }

        ///<summary>Location of the ADOFeature.</summary>
        public LatLon Location { get { return location; } }
        ///<summary>The Database row.</summary>
        public Dictionary<string, object> Data { get { return data; } }
        /// <summary>
        /// Gets the value of the given column.
        /// </summary>
        public object this[string column]
        {
            get
            {
                // Throws KeyNotFoundException when the column is absent; there is no default
                // value.
                return Data[column];
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("{" + location.ToString() + "}");
            // Sorting by column name keeps the output stable whatever order the reader returned
            // the columns in, e.g. "{loc}{a:1}{b:2}".
            var sortedData = new SortedDictionary<string, object>(data);
            foreach (string key in sortedData.Keys)
            {
                sb.Append("{" + key + ":" + sortedData[key].ToString() + "}");
            }
            return sb.ToString();
        }

        public JSONObject ToJSON()
        {
            JSONObject output = new JSONObject();
            foreach (var pair in Data)
            {
                // Values that JSONObject cannot hold are silently dropped, so the output may have
                // fewer keys than Data.
                if (JSONObject.IsValidJsonValue(pair.Value))
                {
                    output[pair.Key] = pair.Value;
                }
            }
            return output;
        }
    }
}
