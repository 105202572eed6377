/*
 * Reads an object of type T from an XML file with XmlSerializer and treats unknown content as an
 * error. Handlers collect a message for each unknown element, attribute or node and for each
 * unreferenced object. If any message was collected, the object is discarded and one exception
 * carries all of them.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace Zennetia.SyraLor.GeoStream.Server
{
    public class LayerSerializer
    {
        public LayerSerializer()
        {
        }

        public static T Deserialize<T>(string filePath)
        {
            string issues = string.Empty;
            // Each message gives the kind of item, its name, its line and position, and the file.
            // It ends with a newline so that joined messages stay on separate lines.
            string msgFormat = "Unknown {0} '{1}' at line {2}, position {3} of {4}" + Environment.NewLine;
            // A missing file is not an error: the method returns default(T), which is null for a
            // reference type.
            if(File.Exists(filePath))
            {
                using(XmlReader reader = XmlReader.Create(filePath))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(T));
                    // The handlers only append to issues. Deserialization goes on to the end, so a
                    // single exception lists every problem.
                    xs.UnknownElement += delegate(object sender
                            , XmlElementEventArgs e)
                    {
						issues += string.Format(msgFormat
						                        , "element"
						                        , e.Element
						                        , e.LineNumber
						                        , e.LinePosition
						                        , filePath);
                    };   

                    xs.UnknownAttribute += delegate(object sender
                            , XmlAttributeEventArgs e)
                    {
						issues += string.Format(msgFormat
						                        , "attribute"
						                        , e.Attr
						                        , e.LineNumber
						                        , e.LinePosition
						                        , filePath);
                    };

                    xs.UnknownNode += delegate(object sender
                            , XmlNodeEventArgs e)
                    {
						issues += string.Format(msgFormat
						                        , "node"
						                        , e.Name
						                        , e.LineNumber
						                        , e.LinePosition
						                        , filePath);
                    };

                    xs.UnreferencedObject += delegate(object sender
                            , UnreferencedObjectEventArgs e)
                    {
						issues += string.Format("Unreferenced object '{0}' in {1}"
						                        , e.UnreferencedObject
						                        , filePath);
                    };

                    T o = (T)xs.Deserialize(reader);
                    // An empty issues string means the whole file matched T. Otherwise
                    // InvalidOperationException is thrown with all messages, and the object that
                    // was read is discarded.
                    if(issues != string.Empty)
                        throw new InvalidOperationException(issues);
                    return o;
                }
            }
            return default(T);
        }
    }
}
