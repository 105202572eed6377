using System;
using Zennetia.SyraLor.Internal;
using System.Xml.Serialization;

namespace Zennetia.SyraLor
{
    /// <summary>
    /// A Point of Interest
    /// </summary>
    [JSONSerializable]
    public class Poi : IMapFeature
    {
        /// <summary>
        /// The location of the POI
        /// </summary>
        [Serialize]
        public LatLon Location;

        /// <summary>
        /// The type of the POI
        /// </summary>
        [Serialize]
        public PoiType Type;

        /// <summary>
        /// The Food type of the POI (if restaurant)
        /// </summary>
        [Serialize]
        public PoiRestaurantType FoodType;

        /// <summary>
        /// The name of the POI
        /// </summary>
        [Serialize]
        public string Name;

        /// <summary>
        /// The phone number of the POI
        /// </summary>
        [Serialize]
        public string Phone;

        /// <summary>
        /// Returns a string representation of this POI
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            // Name or Phone may be null; string.Format prints a null argument as empty text, so a
            // POI with no phone shows as "Name () - location".
            return string.Format("{0} ({1}) - {2}", Name, Phone, Location);
        }
    }
}
