/*
 * Fetches OSM data over HTTP. DownloadOSMXmlFile requests the map of a bounding box, copies the
 * response into a temporary file and loads that file into an XmlDocument, printing how long each
 * stage took. GetRegionFromRelation downloads a full relation into a file, hands the file to
 * OSMRelationImporter and names the regions it returns.
 */
using zalnetec.awm.Geographic.Regions;
using zalnetec.awm.Gis.OpenStreetMaps;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;
namespace zalnetec.awm.Transport.RoadNetworks.Creation.OpenStreetMaps
{
    public class OSMRequester
    {
        /// <summary>
        /// The box is sent as left, bottom, right, top; e.g. left 11.5, bottom 48.1, right 11.6,
        /// top 48.2 gives bbox=11.5,48.1,11.6,48.2.
        /// </summary>
        public XmlDocument DownloadOSMXmlFile(double topLatitude, double bottomLatitude, double leftLongitude, double rightLongitude)
        {
            string url = "http://www.informationfreeway.org/api/0.6/map?bbox=" +
                            leftLongitude.ToString(CultureInfo.InvariantCulture) +
                            "," + bottomLatitude.ToString(CultureInfo.InvariantCulture) +
                            "," + rightLongitude.ToString(CultureInfo.InvariantCulture) +
                            "," + topLatitude.ToString(CultureInfo.InvariantCulture);

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);

            Stopwatch stopwatch = new Stopwatch();
            stopwatch.Start();

            // Blocks until the server answers; HttpWebRequest throws WebException on an error
            // status.
            HttpWebResponse response = (HttpWebResponse)request.GetResponse();

            stopwatch.Stop();
            Console.WriteLine("response took: " + stopwatch.ElapsedMilliseconds.ToString());

            Stream receiveStream = response.GetResponseStream();

            stopwatch = new Stopwatch();
            stopwatch.Start();

            // The response text is decoded as ASCII before it is written to the file.
            StreamReader readStream = new StreamReader(receiveStream, Encoding.ASCII);

            // GetTempFileName creates an empty file, and FileMode.Create overwrites it with the
            // response.
            string tempFileName = Path.GetTempFileName();
            FileStream fileStreamIn = new FileStream(tempFileName, FileMode.Create, FileAccess.Write);

            StreamWriter fileStreamWrite = new StreamWriter(fileStreamIn);
            fileStreamWrite.Write(readStream.ReadToEnd());
            fileStreamWrite.Flush();
            fileStreamWrite.Close();
            response.Close();

            // The file is opened again for reading so that XmlDocument.Load can parse it.
            fileStreamIn = new FileStream(tempFileName, FileMode.Open, FileAccess.Read);

            stopwatch.Stop();
            Console.WriteLine("stream reading took: " + stopwatch.ElapsedMilliseconds.ToString());

            stopwatch = new Stopwatch();
            stopwatch.Start();

            XmlDocument resultDocument = new XmlDocument();
            resultDocument.Load(fileStreamIn);

            stopwatch.Stop();
            Console.WriteLine("xml document loading took: " + stopwatch.ElapsedMilliseconds.ToString());

            readStream.Close();

            return resultDocument;
        }

        /// <summary>
        /// Gets the Region with the specified Id
        /// </summary>
        public IReadOnlyCollection<GeographicRegion> GetRegionFromRelation(long relationId, string basename)
        {
            // The relation ID is put into the request path; the download and parsing below run
            // synchronously.
            var url = string.Format("http://www.openstreetmap.org/api/0.6/relation/{0}/full", relationId.ToString());
            // The file name depends only on the relation ID, so a second call for the same
            // relation overwrites it.
            var tempPath = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), 
                string.Format("relation_{0}.xml", relationId.ToString()));

            using (var webClient = new System.Net.WebClient())
            {
                var relationXml = webClient.DownloadString(url);
                System.IO.File.WriteAllText(tempPath, relationXml);
            }

            var importer = new OSMRelationImporter();
            var regions = importer.ReadArea(tempPath);

            for (int i = 0; i < regions.Count; i++)
            {
                // Names get an index only when there are several regions, e.g. basename "Region"
                // with three regions gives "Region(0)", "Region(1)", "Region(2)"; a single region
                // keeps "Region".
                var name = regions.Count > 1
                    ? string.Format("{0}({1})", basename, i)
                    : basename;

                regions[i].Name = name;
            }

            // Deleting the file is best effort; a failed delete is ignored and the regions are
            // still returned.
            if (File.Exists(tempPath))
            {
                try
                {
                    File.Delete(tempPath);
                }
                catch { }
            }

            return regions;
        }
    }
}
