/*
 * Writes intersections to a semicolon-separated text file with one line each: longitude, latitude
 * and type, numbers in invariant culture. Reading parses each line on its own and skips lines that
 * do not split into exactly three fields. The type field is not used when parsing. Any failure in
 * either direction is rethrown as a SerializationException that wraps the cause.
 */
using Zalnetec.Library.Data;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using Zennetia.SyraLor;

namespace zalnetec.awm.Transport.Intersections
{
    public class IntersectionSerializer
    {
        /// <summary>
        /// Enthaelt die Trennzeichen um eine Zeile in die einzelnen Bestandteile aufzutrennen
        /// </summary>
        static char[] delimiters = { ';' };

        public void Write(string filename, IEnumerable<Intersection> objs)
        {
            StreamWriter sw = null;


            try
            {
                // false overwrites an existing file instead of appending.
                sw = new StreamWriter(filename, false);

                foreach (Intersection obj in objs)
                {
                    // Example: longitude 13.4 and latitude 52.5 give "13.4;52.5;", then the type
                    // name and a closing ";".
                    sw.WriteLine(string.Format("{0};{1};{2};",
                        obj.Position.Lon.ToString(System.Globalization.CultureInfo.InvariantCulture), 
                        obj.Position.Lat.ToString(System.Globalization.CultureInfo.InvariantCulture),
                        obj.Type.ToString()));
                }

                sw.Close();
            }
            catch (Exception ex)
            {
                throw new SerializationException("Fehler beim Exportieren der Kreuzungen", ex);
            }
            finally
            {
                if (sw != null) sw.Close();
            }
        }


        public IList<Intersection> Read(string filename)
        {
            StreamReader sr = null;
            IList<Intersection> intersections = new List<Intersection>();

            try
            {
                sr = new StreamReader(filename);
                

                string line = null;
                Intersection intersection = null;

		        // A malformed number throws inside the loop, so one bad line aborts the whole
		        // read.
		        while ((line = sr.ReadLine()) != null) 
		        {
                    intersection = Parse(line);

                    if (intersection != null)
                    {
                        intersections.Add(intersection);
                    }
                }

                return intersections;
            }
            catch (Exception ex)
            {
                throw new SerializationException("Fehler beim Lesen von Kreuzungen", ex);
            }
            finally
            {
                if (sr != null) sr.Close();
            } 
        }

        public Intersection Parse(string line)
        {
            // Zerlegen
            string[] values = line.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);


            if (values.Length == 3)
            {

                // values[1], written as latitude, is passed to LatLon first and values[0], written
                // as longitude, second.
                return new Intersection
                {
                    Position = new LatLon(double.Parse(values[1], System.Globalization.CultureInfo.InvariantCulture), double.Parse(values[0], System.Globalization.CultureInfo.InvariantCulture)),
                };

            }
            else
            {
                return null;   
            }
            
        }

    }
}
