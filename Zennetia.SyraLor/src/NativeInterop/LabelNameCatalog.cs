/*
 * Loads per-culture spellings of label names from an XML configuration into a dictionary keyed by
 * label name, each entry a CultureSpellings. The constructor does all the parsing, and
 * HasLabelName and the indexer only read the result.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zennetia.SyraLor.Exceptions;

namespace NativeInterop
{
    internal class LabelNameCatalog
    {
        private readonly Dictionary<string, CultureSpellings> labelNames;

        public LabelNameCatalog(XmlDocument doc)
        {
            labelNames = new Dictionary<string, CultureSpellings>();
            // Without an AddressFormats root or a LabelNames child, the catalog stays empty and no
            // error is raised.
            var addressFormats = doc["AddressFormats"];
            if (addressFormats == null)
                return;

            var nodes = addressFormats["LabelNames"];
            if (nodes == null)
                return;

            try
            {
                foreach (XmlNode labelName in nodes.ChildNodes)
                {
                    // A missing name, culture or spelling attribute throws here, and the catch
                    // below reports it as a ConfigurationException.
                    var name = labelName.Attributes["name"].Value;
                    foreach (XmlNode culture in labelName.ChildNodes)
                    {
                        var cultureName = culture.Attributes["culture"].Value;
                        var spelling = culture.Attributes["spelling"].Value;

                        // Repeated name elements add to one shared entry instead of replacing it.
                        if (!labelNames.ContainsKey(name))
                            labelNames[name] = new CultureSpellings();

                        labelNames[name].AddSpelling(cultureName, spelling);
                    }
                }
            }
            catch (Exception)
            {
                throw new ConfigurationException("The Address Formatter configuration is invalid.");
            }
        }

        public bool HasLabelName(string labelName)
        {
            return labelNames.ContainsKey(labelName);
        }

        public CultureSpellings this[string labelName]
        {
            // An unknown name throws KeyNotFoundException, so check HasLabelName first.
            get { return labelNames[labelName]; }
        }
    }
}
