/*
 * Converts waypoint type names from an older format into PointBaseType names, returned as strings.
 * Several old names share one type: both crossing kinds become KREUZUNG, and "NONE" and
 * "END_OF_TRACKING" become WEGPUNKT. The one-side collection names, both spellings included,
 * become RECHTSSEITIG, as do big and commercial containers and bulky waste. Any name not listed,
 * including an empty string or null, throws a SerializationException that contains the unknown
 * name.
 */
using System;
using System.Runtime.Serialization;

namespace zalnetec.awm.Transport.Trackings.Serialization
{
    public static class NodeTypeConverter
    {
        public static string Convert(string oldNodeType)
        {
            string type = "";

            switch (oldNodeType)
            {
                case "NONE":
                    type = PointBaseType.WEGPUNKT.ToString();
                    break;
                case "ONEWAY":
                    type = PointBaseType.EINBAHN.ToString();
                    break;
                case "DUMP":
                    type = PointBaseType.ENTLADESTELLE.ToString();
                    break;
                case "CROSSING":
                    type = PointBaseType.KREUZUNG.ToString();
                    break;
                case "RULED_CROSSING":
                    type = PointBaseType.KREUZUNG.ToString();
                    break;
                case "COLLECTION_ONESIDE":
                    type = PointBaseType.RECHTSSEITIG.ToString();
                    break;
                case "COLLECIONT_ONESIDE":
                    type = PointBaseType.RECHTSSEITIG.ToString();
                    break;
                case "COLLECTION_TWOSIDE":
                    type = PointBaseType.BEIDSEITIG.ToString();
                    break;
                case "BIG_CONTAINER":
                    type = PointBaseType.RECHTSSEITIG.ToString();
                    break;
                case "COMMERCIAL_CONTAINER":
                    type = PointBaseType.RECHTSSEITIG.ToString();
                    break;
                case "BACKWARDS":
                    type = PointBaseType.RÜCKWÄRTS.ToString();
                    break;
                case "BULKY_WASTE":
                    type = PointBaseType.RECHTSSEITIG.ToString();
                    break;
                case "END_OF_TRACKING":
                    type = PointBaseType.WEGPUNKT.ToString();
                    break;
                default:
                    throw new SerializationException("Ein unbekannter Wegpunkttyp " + oldNodeType + " konnte nicht verarbeitet werden");
            }

            return type;
        }
    }
}
