/*
 * Serialize turns the implementing object into an XmlDocument.
 */
using System.Xml;

namespace zalnetec.awm.Protocols.Iop
{
    public interface IOptimusSerialization
    {
        XmlDocument Serialize();
    }
}
