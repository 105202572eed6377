/*
 * Resolves a location name to the Location with that name from a given collection, and writes a
 * Location back as its name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalnetec.Library.Serialization.ValueConverters;
using zalnetec.awm.Geographic.Locations;


namespace zalnetec.awm.Data.Serialization
{
    public class LocationConverter : SerializationValueConverter
    {
        private IEnumerable<Location> locations;

        public LocationConverter(IEnumerable<Location> locations)
        {
            this.locations = locations;
        }

        public override object DefaultValue
        {
            get { return null; }
        }

        /// <summary>
        /// If names repeat, the first exact match wins. Text matching no location name throws a
        /// plain Exception instead of returning DefaultValue.
        /// </summary>
        protected override object ConversionImplementation(string text)
        {
            var location = locations.Where(l => l.Name.Equals(text)).FirstOrDefault();
            if (location == null)
            {
                throw new Exception("Es konnte kein Standort mit dem Namen '" + text + "' gefunden werden!");
            }

            return location;
        }

        protected override string ToStringImplementation(object obj)
        {
            // Only the name is written, so reading it back gives the same Location only when names
            // are unique in the collection.
            return ((Location)obj).Name;
        }
    }
}
