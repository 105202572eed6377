/*
 * Reads and writes locations as semicolon-separated text lines of the form lon;lat;0;name. Write
 * emits one line per location with invariant-culture numbers. Both read methods share
 * ReadLocations, which passes each line to a parse delegate, keeps the non-null results and casts
 * them to the concrete type. Lines that don't split into exactly four non-empty fields are
 * skipped, while I/O and number-format errors surface as SerializationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Vehicles;
using System.Globalization;
using Zennetia.SyraLor;
using zalnetec.awm.Waste.DumpLocations;

using Zalnetec.Library.Extensions;
namespace zalnetec.awm.Geographic.Locations
{
    public class LocationSerializer
    {
        public void Write(String filename, IEnumerable<Location> objs)
        {
            StreamWriter stream = null;
            try
            {
                stream = new StreamWriter(filename, false);
                foreach (var obj in objs)
                {
                    // Example: Lon 13.4, Lat 52.5 and Name "Depot" give "13.4;52.5;0;Depot". The
                    // third field is always "0". A name containing ';' produces more than four
                    // fields, so that line is skipped when read back.
                    var line = string.Format("{0};{1};{2};{3}", obj.Position.Lon.ToString(CultureInfo.InvariantCulture),
                                                                 obj.Position.Lat.ToString(CultureInfo.InvariantCulture),
                                                                 "0",
                                                                 obj.Name);
                    
                    stream.WriteLine(line);
                }
                stream.Close();
            }
            catch (Exception ex)
            {
                // Any failure, including one thrown while enumerating objs or reading a Position,
                // is wrapped in this exception.
                throw new SerializationException("Fehler beim Exportieren der Orte", ex);
            }
            finally
            {
                if (stream != null)
                {
                    stream.Close();
                    stream = null;
                }
            }
        }

        /// <summary>
        /// Shared by both parse methods. Only ';' separates fields.
        /// </summary>
        static char[] delimiters = new char[] { ';' };

        public IList<VehicleLocation> ReadVehicleLocations(String filename)
        {
            // The cast succeeds because ParseVehicleLocation only ever returns a VehicleLocation
            // or null, and null results are filtered out before the cast.
            return ReadLocations(filename, ParseVehicleLocation).Cast<VehicleLocation>().ToList();
        }

        public IList<DumpLocation> ReadDumpLocations(String filename)
        {
            return ReadLocations(filename, ParseDumpLocation).Cast<DumpLocation>().ToList();
        }

        private IList<Location> ReadLocations(String filename, Func<String, Location> parseFunction)
        {
            StreamReader stream = null;
            var locations = new List<Location>();
            try
            {
                stream = new StreamReader(filename);
                String line = null;

                while ((line = stream.ReadLine()) != null)
                {
                    // A null result marks a line that didn't have four fields; it is dropped
                    // without an error.
                    Location location = parseFunction(line);
                    if (location != null)
                        locations.Add(location);
                }

                return locations;
            }
            catch (Exception ex)
            {
                // A FormatException from double.Parse also ends up here, so one bad number aborts
                // the whole read and none of the locations parsed so far are returned.
                throw new SerializationException("Fehler beim Lesen von Orten", ex);
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }
        }


        /// <summary>
        /// Read in a .csv-Line to a <see cref="VehicleLocation"/>
        /// </summary>
        /// <param name="line">.csv-Line</param>
        /// <returns>The parsed <see cref="VehicleLocation"/></returns>
        public VehicleLocation ParseVehicleLocation(String line)
        {
            // RemoveEmptyEntries collapses empty fields. For example "13.4;;0;Depot" yields three
            // values and is skipped, while a leading or trailing ';' doesn't change the count.
            var values = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            VehicleLocation location = null;

            if (values.Length == 4)
            {
                location = new VehicleLocation();
                // The second field is passed as Lat and the first as Lon, matching the lon-first
                // order that Write produces.
                location.Position = new LatLon(double.Parse(values[1], CultureInfo.InvariantCulture),
                                               double.Parse(values[0], CultureInfo.InvariantCulture));
                // The third field is read past and never used.
                location.Name = values[3];
            }

            return location;
        }

        public DumpLocation ParseDumpLocation(String line)
        {
            // Same rules as ParseVehicleLocation: exactly four non-empty fields, the first is
            // longitude, the second latitude and the fourth the name.
            var values = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            DumpLocation location = null;

            if (values.Length == 4)
            {
                location = new DumpLocation();
                location.Position = new LatLon(double.Parse(values[1], CultureInfo.InvariantCulture),
                                               double.Parse(values[0], CultureInfo.InvariantCulture));
                location.Name = values[3];
            }

            return location;
        }
    }
}
