/*
 * Converts a VehicleSpec to and from XML. ToXml appends a VehicleSpec element that carries a Type
 * attribute, a LoadInfo child of Load elements and one child element for each int field above
 * zero, named without its _cm or _kg suffix. FromXml takes the type from one node and hands a
 * second node, the same one in the one-argument overload, to ReadFieldsFromXml. That method sets
 * each int field whose element exists, then lets ReadLoadInfoFromXml fill load slots in document
 * order.
 */
namespace NativeInterop
{
    using System;
    using System.Reflection;
    using System.Xml;
    using Zennetia.SyraLor.Routing;
    internal static class VehicleSpecXml
    {
        internal static string RootElementName = "VehicleSpec";
        internal static string TypeAttributeName = "Type";
        internal static string LoadInfoElementName = "LoadInfo";
        internal static string LoadElementName = "Load";
        internal static string LoadTypeAttributeName = "Type";
        internal static string AmountAttributeName = "Amount";
        internal static string CentimetreSuffix = "_cm";
        internal static string KilogramSuffix = "_kg";
        internal static VehicleSpec FromXml(XmlNode node)
        {
            return FromXml(node, node);
        }
        internal static VehicleSpec FromXml(XmlNode node, XmlNode fieldsNode)
        {
            VehicleSpec spec;
            spec = new VehicleSpec();
            // The XPath union finds the attribute as type or Type, and "car" in any case becomes
            // Auto before the case-insensitive parse.
            string value = node.SelectSingleNode("@" + TypeAttributeName.ToLower() + "|@" + TypeAttributeName).Value;
            if (value.ToLower() == "car")
            {
                value = "Auto";
            }
            spec.VehicleType = (VehicleType)Enum.Parse(typeof(VehicleType), value, true);
            ReadFieldsFromXml(ref spec, fieldsNode);
            return spec;
        }
        internal static void ReadFieldsFromXml(ref VehicleSpec spec, XmlNode fieldsNode)
        {
            // Boxes the spec so FieldInfo.SetValue writes into one copy. If VehicleSpec is a
            // struct, setting values on an unboxed copy would be lost, and the line that assigns
            // boxedSpec back to spec carries the changes out.
            object boxedSpec = spec;
            FieldInfo[] fields = typeof(VehicleSpec).GetFields();

            XmlNode loadInfoNode;
            foreach (FieldInfo info in fields)
            {
                if ((info.FieldType == typeof(int)) && !info.IsLiteral)
                {
                    // The stripped name is used as a child path, so Height_cm is read from a
                    // Height element. A field with no element keeps its value from new
                    // VehicleSpec(), and text that is not an integer makes int.Parse throw.
                    XmlElement elem = (XmlElement)fieldsNode.SelectSingleNode(info.Name.Replace(CentimetreSuffix, string.Empty).Replace(KilogramSuffix, string.Empty));
                    if (elem != null)
                    {
                        info.SetValue(boxedSpec, int.Parse(elem.InnerText));
                    }
                }
            }
            spec = (VehicleSpec)boxedSpec;
            // Loads are read only after spec is reassigned from boxedSpec, so the fields and the
            // loads end up in the same spec.
            loadInfoNode = fieldsNode.SelectSingleNode(LoadInfoElementName);
            if (loadInfoNode != null)
            {
                ReadLoadInfoFromXml(ref spec, loadInfoNode);
            }
        }
        internal static void ReadLoadInfoFromXml(ref VehicleSpec spec, XmlNode node)
        {
            XmlNodeList list = node.SelectNodes(LoadElementName);
            // Slots are filled from 0 in document order, and Type and Amount are found in
            // capitalised or lower-case form.
            int loadSlot = 0;
            foreach (XmlNode loadNode in list)
            {
                XmlElement element = loadNode as XmlElement;
                LoadType type = (LoadType)Enum.Parse(typeof(LoadType), element.SelectSingleNode("@" + LoadTypeAttributeName + "|@" + LoadTypeAttributeName.ToLower()).Value, true);
                uint amount = uint.Parse(element.SelectSingleNode("@" + AmountAttributeName + "|@" + AmountAttributeName.ToLower()).Value);
                spec.SetLoadInfo(loadSlot, type, amount);
                loadSlot++;
            }
        }
        /// <summary>
        /// Adds one Load element per slot whose type is not None, so empty slots are dropped and
        /// slot positions are not kept.
        /// </summary>
        internal static XmlNode LoadInfoToXml(VehicleSpec spec, XmlDocument doc)
        {
            XmlElement element = doc.CreateElement(LoadInfoElementName);

            LoadType type;
            uint amount;
            for (int i = 0; i < spec.LoadCount; i++)
            {
                spec.GetLoadInfo(i, out type, out amount);
                if (type != LoadType.None)
                {
                    XmlElement loadElement = doc.CreateElement(LoadElementName);
                    loadElement.SetAttribute(LoadTypeAttributeName, type.ToString());
                    loadElement.SetAttribute(AmountAttributeName, amount.ToString());
                    element.AppendChild(loadElement);
                }
            }
            return element;
        }
        internal static void ToXml(VehicleSpec spec, XmlNode parent)
        {
            // parent must lie inside a document, because its OwnerDocument creates every element
            // here.
            XmlDocument doc = parent.OwnerDocument;
            XmlElement element = doc.CreateElement(RootElementName);
            element.SetAttribute(TypeAttributeName, spec.VehicleType.ToString());
            element.AppendChild(LoadInfoToXml(spec, doc));
            // The element is attached before its field children are added. The reader finds
            // children by name, so their order does not matter.
            parent.AppendChild(element);
            FieldInfo[] fields = typeof(VehicleSpec).GetFields();
            foreach (FieldInfo info in fields)
            {
                if ((info.FieldType == typeof(int)) && !info.IsLiteral)
                {
                    int amount = (int)info.GetValue(spec);
                    // Zero or negative fields are not written; on reading they keep their default.
                    if (amount > 0)
                    {
                        XmlElement newChild = doc.CreateElement(info.Name.Replace(CentimetreSuffix, string.Empty).Replace(KilogramSuffix, string.Empty));
                        newChild.InnerText = amount.ToString();
                        element.AppendChild(newChild);
                    }
                }
            }
        }
    }

}
