namespace Zennetia.SyraLor.InternalAPI.Routing
{
    using System;
    using System.IO;
    using System.Xml;
    using Zennetia.SyraLor.Internal;
    using Zennetia.SyraLor.Navigation;
    using Zennetia.SyraLor.Routing;

    [Unobfuscated]

    /// <summary>
    /// Internal API. Not intended for public use.
    /// </summary>
    class XMLRouteWriter
    {
        /// <summary>
        /// Adds the required datasets to an XmlDocument to properly load a route.
        /// </summary>
        public static void AddDatasetsToXMLDoc(XmlDocument doc,
                                               Directions dirs)
        {
            // Every point of the directions is reverse geocoded, so the cost grows with the number
            // of points.
            AddDatasetsToXMLDoc(doc, GetUsedCountries(dirs));
        }

        /// <summary>
        /// Adds the required datasets to an XmlDocument to properly load a route.
        /// </summary>
        public static void AddDatasetsToXMLDoc(XmlDocument doc,
                                               Route route)
        {
            AddDatasetsToXMLDoc(doc, GetUsedCountries(route));
        }

        /// <summary>
        /// Adds the required datasets to an XmlDocument to properly load a route.
        /// </summary>
        private static void AddDatasetsToXMLDoc(XmlDocument doc,
                                                Set<Country> countries)
        {
            // One dataset element per distinct country, named by the country's raw name.
            foreach (var country in countries)
                AddDatasetsToXMLDoc(doc, CountryToString.GetRawName(country));
        }

        /// <summary>
        /// Adds the required datasets to an XmlDocument to properly load a route.
        /// </summary>
        public static void AddDatasetsToXMLDoc(XmlDocument doc,
                                               params string[] datasets)
        {
            AddStringsToXMLDoc(doc, "dataset", datasets);
        }

        /// <summary>
        /// Adds the required vendors to an XmlDocument to properly load a route.
        /// </summary>
        public static void AddVendorsToXMLDoc(XmlDocument doc,
                                              params string[] vendors)
        {
            AddStringsToXMLDoc(doc, "Vendor", vendors);
        }

        /// <summary>
        /// Adds a node for each of the given values to an XmlDocument.
        /// </summary>
        private static void AddStringsToXMLDoc(XmlDocument doc, string nodeName,
                                               string[] values)
        {
            foreach (var val in values)
                AddStringToXMLDoc(doc, nodeName, val);
        }

        /// <summary>
        /// Adds a node holding the given value to an XmlDocument.
        /// </summary>
        private static void AddStringToXMLDoc(XmlDocument doc, string nodeName,
                                              string value)
        {
            var childDoc = doc.CreateElement(nodeName);
            childDoc.InnerText = value;
            // Requires the document to already have a root element; otherwise DocumentElement is
            // null and this throws.
            doc.DocumentElement.AppendChild(childDoc);
        }

        /// <summary>
        /// Gets a set of the countries used in a route
        /// </summary>
        public static Set<Country> GetUsedCountries(Route route)
        {
            var result = new Set<Country>();
            // Start and End are added separately because they may be null. The set removes
            // duplicate countries.
            for (int i = 0; i < route.StopCount; ++i)
                result.Add(GeoCoder.ReverseGeoCodeFull(route.GetStop(i).Location).
                           Address.Country);

            if (route.Start != null)
                result.Add(GeoCoder.ReverseGeoCodeFull(route.Start.Location).
                           Address.Country);

            if (route.End != null)
                result.Add(GeoCoder.ReverseGeoCodeFull(route.End.Location).
                           Address.Country);

            return result;
        }

        /// <summary>
        /// Gets a set of the countries used in a route
        /// </summary>
        public static Set<Country> GetUsedCountries(Directions dir)
        {
            var result = new Set<Country>();
            foreach (var point in dir.Points)
                result.Add(GeoCoder.ReverseGeoCodeFull(point).Address.Country);

            return result;
        }

        /// <summary>
        /// Struct that holds information to be passed to the
        /// XMLRouteWriter.AddDirectionstoXMLDoc() method. Used as a means
        /// by which to log the failure reasons for the directions
        /// calculation in .kml output.
        /// </summary>
        [Unobfuscated]
        public struct XMLRouteInfo
        {
            [Unobfuscated]
            public string PointsFailureReason;
            [Unobfuscated]
            public string DirectionsFailureReason;
        }

        /// <summary>
        /// Adds the required sections of a route to an XmlDocument node to describe
        /// a route.
        /// </summary>
        [Unobfuscated]
        public static XmlElement AddDirectionsToXMLDoc(XmlDocument doc,
                                                       Directions dirs,
                                                       UnitSystem unitSystem,
                                                       XMLRouteFlags flags,
                                                       XMLRouteInfo optionalInfo)
        {
            // Child elements are added in a fixed order: Version, Movements,
            // DirectionsFailureReason, Violations, Points, PointsFailureReason, Length,
            // Repositories.
            var directionsNode = doc.CreateElement("Directions");
            var versionNode = doc.CreateElement("Version");
            versionNode.InnerText = "2";
            directionsNode.AppendChild(versionNode);

            var movementCount = 0;
            if ((flags & XMLRouteFlags.Movements) != 0)
            {
                AddMovementsXML(directionsNode, dirs, unitSystem);
                movementCount++;
            }

            if ((flags & XMLRouteFlags.DirectionsFailureMessage) != 0)
            {
                AddFailureXML(directionsNode,
                              XMLRouteFlags.DirectionsFailureMessage,
                              optionalInfo.DirectionsFailureReason);
                movementCount++;
            }

            // An empty Violations element is never written; it is skipped when there are no
            // violations.
            if ((flags & XMLRouteFlags.Violations) != 0 &&
                dirs.Violations.Length > 0)
                AddViolationsXML(directionsNode, dirs);

            //HERE IS WHERE POINTS ARE ADDED
            var pointCount = 0;
            if ((flags & XMLRouteFlags.Points) != 0)
            {
                AddPointsXML(directionsNode, dirs);
                pointCount++;
            }
            if ((flags & XMLRouteFlags.PointsFailureMessage) != 0)
            {
                AddFailureXML(directionsNode, XMLRouteFlags.PointsFailureMessage,
                              optionalInfo.PointsFailureReason);
                pointCount++;
            }

            if ((flags & XMLRouteFlags.Length) != 0)
                AddTimeDistanceXML(directionsNode, dirs);

            // Relies on the repository list's string form being a bracketed, comma-separated list,
            // e.g. "[a, b]" gives "a" and " b", which is trimmed below.
            var repositories = Repositories.Repository.CurrentThreadRepository.ToString()
                                   .Trim('[', ']').Split(',');
            var repositoryNode = doc.CreateElement("Repositories");
            var countries = GetUsedCountries(dirs);

            foreach (var country in countries)
            {
                foreach (var repo in repositories)
                {
                    // A case-insensitive substring match, so one repository can match several
                    // countries and be listed more than once.
                    if (repo.ToLower().IndexOf(CountryToString.GetRawName(country).ToLower()) !=
                        -1)
                    {
                        var childNode = doc.CreateElement("Repository");
                        childNode.InnerText = repo.Trim();
                        repositoryNode.AppendChild(childNode);
                    }
                }
            }

            directionsNode.AppendChild(repositoryNode);

            // Dont give the poor docs a headache.
            if (doc.DocumentElement == null)
                doc.AppendChild(directionsNode);
            else if (doc.DocumentElement != directionsNode)
                doc.DocumentElement.AppendChild(directionsNode);

            return directionsNode;
        }

        /// <summary>
        /// Adds information about failure to an XmlDocument.
        /// </summary>
        public static void AddFailureXML(XmlElement directionsNode,
                                         XMLRouteFlags nodeType,
                                         string failMessage)
        {
            var doc = directionsNode.OwnerDocument;
            string failCode = null;
            // For any other flag failCode stays null and CreateElement throws.
            if (nodeType == XMLRouteFlags.PointsFailureMessage)
                failCode = "PointsFailueReason";
            else if (nodeType == XMLRouteFlags.DirectionsFailureMessage)
                failCode = "DirectionsFailureReason";
       
            var failReason = doc.CreateElement(failCode);
            // A CDATA section keeps the message text free of XML escaping.
            var data = doc.CreateCDataSection(failMessage);
            failReason.AppendChild(data);
            directionsNode.AppendChild(failReason);

            // Dont give the poor docs a headache.
            if (doc.DocumentElement == null)
                doc.AppendChild(directionsNode);
            else if (doc.DocumentElement != directionsNode)
                doc.DocumentElement.AppendChild(directionsNode);
        }


        /// <summary>
        /// Take an array of Zennetia LatLon points and convert it into XML
        /// to be used with OXML apps
        /// </summary>
        public static void AddPointsXML(XmlElement directionsNode,
                                        Directions dirs)
        {
            AddPointsXML(directionsNode, dirs.Points);
        }

        /// <summary>
        /// Take an array of Zennetia LatLon points and convert it into XML
        /// to be used with OXML apps
        /// </summary>
        public static void AddPointsXML(XmlElement directionsNode,
                                        LatLon[] points)
        {
            var doc = directionsNode.OwnerDocument;
            var pointsNode = doc.CreateElement("Points");
            foreach (var p in points)
            {
                var pNode = doc.CreateElement("Point");
                pNode.SetAttribute("Location", p.ToStringWithZ());
                pointsNode.AppendChild(pNode);
            }

            directionsNode.AppendChild(pointsNode);
        }

        /// <summary>
        /// Gets XML describing the exceptions for a route.
        /// </summary>
        static void AddViolationsXML(XmlElement directionsNode,
                                     Directions dirs)
        {
            var doc = directionsNode.OwnerDocument;
            var violationsNode = doc.CreateElement("Violations");
            foreach (var route in dirs.Violations)
            {
                var violationNode = doc.CreateElement("Violation");
                violationNode.SetAttribute("Speed",
                                           String.Format("{0}mph",
                                                         route.milesPerHour));

                var startNode = doc.CreateElement("Start");
                startNode.InnerText = route.startLocation.ToStringWithZ();
                violationNode.AppendChild(startNode);

                foreach (var block in route.conditions)
                {
                    var blockNode = doc.CreateElement("Reason");
                    if (block.blockType == ConstraintBlockType.VehicleType)
                        blockNode.InnerText = String.Format("{0}={1}",
                                                            block.blockType,
                                                            (VehicleType)(
                                                                block.blockValue));
                    else
                        blockNode.InnerText = block.blockType.
                            ToString();

                    violationNode.AppendChild(blockNode);
                }

                violationsNode.AppendChild(violationNode);
            }

            directionsNode.AppendChild(violationsNode);
        }

        /// <summary>
        /// Converts the movements from a Directions instance to an XML element.
        /// </summary>
        static void AddMovementsXML(XmlElement directionsNode,
                                    Directions dirs,
                                    UnitSystem unitSystem)
        {
            // The UnitSystem attribute is written only when there is at least one Movement, so a
            // failed or empty query has no unit attribute.
            var firstMovement = true;
            var movementsNode =
                directionsNode.OwnerDocument.CreateElement("Movements");
            foreach (var dir in dirs)
            {
                if (dir is Movement)
                {
                    if (firstMovement)
                    {
                        // We only set this unitSystem on the document when we know for sure there is a movement (i.e not a vauge/failed query)
                        firstMovement = false;
                        movementsNode.SetAttribute("UnitSystem",
                                                    unitSystem.ToString());
                    }

                    var movementNode =
                        directionsNode.OwnerDocument.CreateElement(
                            "Movement");
                    var location = dir.Location;
                    var polyLine = dir.Points;
                    var start = location;
                    var end = location;
                    // A movement with no polyline points uses its own location for both start and
                    // end.
                    if (polyLine.Length > 0)
                    {
                        start = dir.Points[0];
                        end = dir.Points[dir.Points.Length - 1];
                    }
                    movementNode.SetAttribute("start", start.ToStringWithZ());
                    movementNode.SetAttribute("location", location.ToStringWithZ());
                    movementNode.SetAttribute("end", end.ToStringWithZ());
                    movementNode.InnerText = dir.Instructions;
                    movementsNode.AppendChild(movementNode);
                }
            }

            directionsNode.AppendChild(movementsNode);
        }

        /// <summary>
        /// Adds the total time and distance to the XML document.
        /// </summary>
        static void AddTimeDistanceXML(XmlNode directionsNode,
                                       Directions dir)
        {
            var timeNode = directionsNode.OwnerDocument.CreateElement("Minutes");
            // Uses current-culture formatting, so the decimal separator depends on the thread
            // culture.
            timeNode.InnerText = dir.GetTotalTime().TotalMinutes.ToString();
            var distNode = directionsNode.OwnerDocument.CreateElement("Meters");
            distNode.InnerText =
                dir.GetTotalDistance(DistanceUnit.METERS).ToString();

            var lengthNode = directionsNode.OwnerDocument.CreateElement("Length");
            lengthNode.AppendChild(timeNode);
            lengthNode.AppendChild(distNode);
            directionsNode.AppendChild(lengthNode);
        }

        /// <summary>
        /// Saves a string array of announcements to file.
        /// </summary>
        [Unobfuscated]
        public static void DumpAnnouncementsToFile(string[] announcements, string fileName)
        {
            if (!fileName.EndsWith(".announcements"))
                fileName = String.Format("{0}.announcements", fileName);

            // Truncates the file first so that the appends below build a fresh file.
            File.WriteAllText(fileName, String.Empty, System.Text.Encoding.Unicode);

            foreach (var announcement in announcements)
            {
                // Each announcement is written CSV-style: embedded quotes are doubled, e.g. say
                // "hi" becomes "say ""hi""",.
                File.AppendAllText(fileName,
                                   "\"" +
                                   announcement.Replace("\"", "\"\"") +
                                   "\",\n",
                                   System.Text.Encoding.Unicode);
            }
        }

        [Unobfuscated]
        public static void DumpRouteToFile(Route route, string fileName)
        {
            var doc = new XmlDocument();
            // The route XML is written first, so the Directions element is added under the root it
            // creates.
            route.ToXmlString(doc);
            var dirs = route.GetDirections();
            var options = XMLRouteFlags.Everything;
            var optionalInfo = new XMLRouteInfo
            {
                DirectionsFailureReason = String.Empty,
                PointsFailureReason = String.Empty
            };
            AddDirectionsToXMLDoc(doc, dirs, dirs.UnitsEffectiveValue, options,
                                  optionalInfo);
            if (!fileName.EndsWith(".rte"))
                fileName = String.Format("{0}.rte", fileName);

            // Path.GetDirectoryName returns an empty string for a bare file name, and no directory
            // is created then.
            var dirString = Path.GetDirectoryName(fileName);

            //If there is a directory to create, create it
            if (dirString.Trim() != "") Directory.CreateDirectory(dirString);

            // The writer is not closed if Save throws.
            var xtr = new XmlTextWriter(fileName, System.Text.Encoding.UTF8);
            xtr.Formatting = Formatting.Indented;
            doc.Save(xtr);
            xtr.Close();
        }
    }
}
