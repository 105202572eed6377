/*
 * Builds a messages bundle from XML held in a string: the text is UTF-8 encoded, parsed from a
 * memory stream and passed to LoadDocument with a fixed SourcePath.
 */
using Zennetia.SyraLor.Exceptions;
using System.Xml;
using System.IO;
using System.Text;
namespace Zennetia.SyraLor.Internationalization
{
    public class StringMessagesBundle : MessagesBundle
    {
        public StringMessagesBundle(string XmlString)
        {
            SourcePath = "<StringMessagesBundle>";
            XmlDocument xDoc = new XmlDocument();
            xDoc.Load(new MemoryStream(Encoding.UTF8.GetBytes(XmlString)));

            LoadDocument(xDoc);
        }
    }
}
