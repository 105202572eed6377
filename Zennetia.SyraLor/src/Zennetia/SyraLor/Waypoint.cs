/*
 * A route stop drawn as a numbered light-blue circle, which can be moved onto the nearest street
 * and which marks itself in XML so it can be told apart from other stops.
 */
using System;
using System.Xml;
using System.Drawing;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Internal;

namespace Zennetia.SyraLor
{
    [JSONSerializable]
    public class Waypoint : RouteStop
    {
        public Waypoint(LatLon loc)
            : base(loc)
        { }

        public Waypoint(double lat, double lon)
            : base(lat, lon)
        { }

        internal Waypoint(XmlNode node)
            : base(node)
        { }

        protected Waypoint()
            : base()
        { }

        protected override void Draw(Graphics graphics, int x, int y)
        {
            graphics.FillEllipse(Brushes.LightBlue, x - m_size.Width / 2f, y - m_size.Height / 2f, m_size.Width, m_size.Height);
            graphics.DrawEllipse(Pens.Black, x - m_size.Width / 2f, y - m_size.Height / 2f, m_size.Width, m_size.Height);

            graphics.DrawString(StopNumber.ToString(), fnt, Brushes.Black, x, y, sf);
        }

        internal bool Visited { get; set; }

        internal void SnapToStreet()
        {
            // Location is replaced by the point where the reverse geocode meets the street; with
            // no match the stop stays where it was and the exception carries that position.
            GeoCodeFull gcf = ReverseGeoCode();

            if (gcf != null)
            {
                Location = gcf.Intersection;
            }
            else
            {
                throw new RouteStopTooFarAwayException(Location);
            }
        }

        internal override XmlElement GetXml(XmlDocument doc, string name)
        {
            XmlElement root = base.GetXml(doc, name);

            // Adds Waypoint="True" to the element built by the base class.
            XmlAttribute w = doc.CreateAttribute("Waypoint");
            w.Value = System.Boolean.TrueString;

            root.SetAttributeNode(w);

            return root;
        }
    }
}
