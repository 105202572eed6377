using System;
using System.Collections.Generic;
using System.Linq;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.DataSources
{
    /// <summary>
    /// Simplest possible class implementing IPointFeature.
    /// </summary>
    public class SimpleFeature : IPointFeature
    {
        /// <summary>Default constructor setting Location and Type.</summary>
        public SimpleFeature(LatLon location, string type)
        {
            Location = location;
            Type = type;
        }

        /// <summary>Construct the object and set Metadata.</summary>
        public SimpleFeature(LatLon location, string type, JSONObject metadata)
        {
            Location = location;
            Type = type;
            Metadata = metadata;
        }

        #region IPointFeature Members

        /// <summary>The location of the point.</summary>
        public LatLon Location { get; set; }
        /// <summary>The type of the point.</summary>
        public string Type { get; set; }

        /// <summary>
        /// Any data associated with the point, such as a street address, telephone number, or description.
        /// </summary>
        public JSONObject Metadata { get; set; }

        #endregion

        /// <summary>
        /// Location is written as its string form; FromJSON parses it back with the LatLon string
        /// constructor.
        /// </summary>
        public JSONObject ToJSON()
        {
            JSONObject output = new JSONObject
                                    {
                                        {"location", Location.ToString()}, {"type", Type}
                                    };
            if (Metadata != null)
            {
                output["metadata"] = Metadata;
            }
            return output;
        }

        public void FromJSON(JSONObject serializedRepresentation)
        {
            Location = new LatLon((string)serializedRepresentation["location"]);
            Type = (string)serializedRepresentation["type"];
            // Metadata is optional; when the key is missing the current Metadata is left
            // unchanged.
            if(serializedRepresentation.ContainsKey("metadata"))
            {
                Metadata = (JSONObject) serializedRepresentation["metadata"];
            }
        }
		/// <summary>
		/// Counts features per Type under "tally", e.g. two "cafe" and one "bank" give {cafe:2,
		/// bank:1}. Other IPointFeatures have no Type and are skipped.
		/// </summary>
		public static JSONObject Summarize(IList<IPointFeature> features)
		{
			var tally = new JSONObject();
			var output = new JSONObject();
		    foreach (SimpleFeature s in features.OfType<SimpleFeature>())
		    {
		        int cur = 0;
		        object count;
		        if (tally.TryGetValue(s.Type, out count))
		        {
		            // Counts are stored as boxed ints, so the cast back to int matches what was
		            // stored.
		            cur = (int)count;
		        }
		        tally[s.Type] = cur + 1;

		    }
		    output["tally"] = tally;
            // The full feature list is included only for fewer than 50 features; larger sets get
            // the tally alone.
            if (features.Count < 50)
		    {
		        JSONArray featureArray = new JSONArray();
                foreach (SimpleFeature s in features.OfType<SimpleFeature>())
                {
                    featureArray.Add(s.ToJSON());

                }
                output["features"] = featureArray;
		    }
		    return output;
		}
    }
}
