/*
 * Describes one control point of an access path request: its location, how it may snap to the
 * street network, and the snap distance thresholds. A point can be made in code, by the JSON
 * serializer through the empty constructor, or from XML. GetXml writes the three attributes that
 * the XML constructor requires, but not the intersection threshold, which a point read from XML
 * leaves at 0.
 */
using System;
using System.Xml;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor.InternalAPI.Routing.AccessPath
{
    [JSONSerializable]
    public class RequestPoint
    {
        #region Constructors

        public RequestPoint()
        {
        }

        /// <summary>
        /// The intersection snap threshold is set to 0 here; the four-argument constructor takes it
        /// explicitly.
        /// </summary>
        public RequestPoint(LatLon latlon, Snap snap, float snapThreshold)
        {
            LatLon = latlon;
            SnapBehavior = snap;
            SnapStreetLinkThresholdMeter = snapThreshold;
            SnapStreetLinkToIntersectionThresholdMeter = 0;
        }

        public RequestPoint(LatLon latlon, Snap snap, float snapThreshold, float snapThresholdIntersection)
        {
            LatLon = latlon;
            SnapBehavior = snap;
            SnapStreetLinkThresholdMeter = snapThreshold;
            SnapStreetLinkToIntersectionThresholdMeter = snapThresholdIntersection;
        }

        #endregion

        /// <summary>
        /// Requires the element name and all three attributes, and otherwise throws
        /// ArgumentException. The message tells a wrong element name apart from missing attributes.
        /// SnapBehavior is parsed ignoring case, and the threshold is read as a double and narrowed
        /// to float.
        /// </summary>
        public RequestPoint(XmlElement node)
        {
            if (node.Name == "RequestPoint"
                && node.HasAttribute("LatLon")
                && node.HasAttribute("SnapBehavior")
                && node.HasAttribute("SnapStreetLinkThresholdMeter"))
            {
                LatLon = new LatLon(node.GetAttribute("LatLon"));
                SnapBehavior = (Snap) Enum.Parse(Snap.Allow.GetType(), node.GetAttribute("SnapBehavior"), true);
                SnapStreetLinkThresholdMeter = (float) Convert.ToDouble(node.GetAttribute("SnapStreetLinkThresholdMeter"));
            }
            else
            {
                throw new ArgumentException(node.Name == "RequestPoint"
                                                ? "<RequestPoint> Xml requires LatLon, SnapBehavior and SnapStreetLinkThresholdMeter Attributes."
                                                : String.Format("Xml node passed in with name \"{0}\" not \"RequestPoint\".", node.Name));
            }
        }

        [Serialize]
        public LatLon LatLon { get; set; }

        [Serialize]
        public Snap SnapBehavior { get; set; }

        [Serialize]
        public float SnapStreetLinkThresholdMeter { get; set; }

        [Serialize(StartAtVersion = "4.26.0.0"), OptionalMember]
        public float SnapStreetLinkToIntersectionThresholdMeter { get; set; }

        public readonly Version MinVersion = InternalJSONFormatter.INTERNAL_API_VERSION;

        /// <summary>
        /// Writes the location with ToStringWithZ, the snap behavior by name and the street-link
        /// threshold, which are the exact attributes the XML constructor checks for.
        /// </summary>
        public XmlNode GetXml(XmlDocument doc)
        {
            XmlElement node = doc.CreateElement("RequestPoint");

            XmlAttribute latlon = doc.CreateAttribute("LatLon");
            XmlAttribute snapBehavior = doc.CreateAttribute("SnapBehavior");
            XmlAttribute snapThreshold = doc.CreateAttribute("SnapStreetLinkThresholdMeter");

            latlon.Value = LatLon.ToStringWithZ();
            snapBehavior.Value = SnapBehavior.ToString();
            snapThreshold.Value = SnapStreetLinkThresholdMeter.ToString();

            node.Attributes.Append(latlon);
            node.Attributes.Append(snapBehavior);
            node.Attributes.Append(snapThreshold);

            return node;
        }

        #region Nested type: Snap

        /// <summary>
        /// Values are implicit, from Force = 0 to Insert = 3, and are stored as a byte.
        /// AccessPathRequest.CheckForErrors rejects Insert anywhere but the first control point.
        /// </summary>
        public enum Snap : byte
        {
            Force,
            Allow,
            Prohibit,
            Insert // Only valid for the start of a path
        }

        #endregion
    }
}
