/*
 * Holds a single expiry time and converts it to and from JSON as a tick count under the "exp" key.
 */
using System;
using Zennetia.SyraLor.Serialization;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public class TileMetaData : IJSONSerializable
    {
        private const string ExpiryKey = "exp";
        private DateTime _expiry;

        public DateTime Expiry
        {
            get
            {
                return _expiry;
            }
            set
            {
                _expiry = value;
            }
        }

        public string JSONName
        {
            get
            {
                return "__TileMetaData";
            }
        }

        public JSONObject ToJSON()
        {
            return new JSONObject
            {
                { ExpiryKey, (object)Expiry.Ticks }
            };
        }

        public void FromJSON(JSONObject source)
        {
            // Without an "exp" key the expiry becomes DateTime.MaxValue, and the result is always
            // marked UTC whatever kind the stored time had.
            Expiry = new DateTime(source.Get("exp", DateTime.MaxValue.Ticks), DateTimeKind.Utc);
        }
    }
}
