/*
 * Reads lexicon data from an XmlNode whose ddgc_lexicon child holds one container element per
 * token kind, and _elementNames gives each kind's container and item element names. Tokenize,
 * BuildIndex and GetCharCounts each find the same container and read a different child shape from
 * it: plain items, item_info nodes with alias children, or index nodes. A missing ddgc_lexicon
 * child or container yields empty results rather than an error, and GetDescription always reports
 * the default culture.
 */
#region

using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Normalization;
using System.Xml;

#endregion

namespace NativeInterop
{
    /// <summary>
    /// This implementation of <see cref="INormalizer" /> parses the DDGC Lexicon data.
    /// </summary>
    class NodeLexiconSource : INormalizer
    {
        readonly XmlNode _root;
        readonly Dictionary<NormToken, ElementNames> _elementNames;

        public NodeLexiconSource(XmlNode node)
        {
            // May be null when the node has no ddgc_lexicon child, so every reader checks it
            // before use.
            _root = node.SelectSingleNode("ddgc_lexicon");
            _elementNames =
                new Dictionary<NormToken, ElementNames>
                {
                    {NormToken.TypeBefore, new ElementNames() { ContainerElement = "tb_lexicon", ItemElement = "type_bef" }},
                    {NormToken.Prefix, new ElementNames() { ContainerElement = "px_lexicon", ItemElement = "prefix" }},
                    { NormToken.TypeAfter, new ElementNames() { ContainerElement = "ta_lexicon", ItemElement = "type_aft" }},
                    { NormToken.Suffix, new ElementNames() { ContainerElement = "sx_lexicon", ItemElement = "suffix" }},
                };
        }

        public List<string> Tokenize(NormToken token)
        {
            var tokens = new List<string>();
            if (_root != null)
            {
                var container = _root.SelectSingleNode(
                    _elementNames[token].ContainerElement);
                if (container != null)
                {
                    foreach (XmlNode item in container.SelectNodes(_elementNames[token].ItemElement))
                    {
                        tokens.Add(item.InnerText);
                    }
                }
                // Items come back in the order List.Sort gives, not in document order: items c, a,
                // b give a, b, c.
                tokens.Sort();
            }
            return tokens;
        }

        public NormalizationIndex BuildIndex(NormToken token)
        {
            var index = new NormalizationIndex();
            if (_root != null)
            {
                var container = _root.SelectSingleNode(
                    _elementNames[token].ContainerElement);
                if (container != null)
                {
                    // Info elements are named after the item element plus _info, for example
                    // prefix_info inside px_lexicon.
                    foreach (
                        XmlNode infoNode in
                            container.SelectNodes(
                                _elementNames[token].
                                    ItemElement + "_info"))
                    {
                        // Each info node needs a name attribute, and its aliases join the set
                        // under the default culture that CultureString(name) supplies.
                        var name = infoNode.Attributes["name"].Value;
                        var set = new NormalizationSet(new CultureString(
                            name));
                        foreach (XmlNode aliasNode in infoNode.SelectNodes("alias"))
                        {
                            set.AddAlias(aliasNode.InnerText);
                        }
                        index.Add(set);
                    }
                }
            }
            return index;
        }

        public Dictionary<char, int> GetCharCounts(NormToken token)
        {
            var counts = new Dictionary<char, int>();
            if (_root != null)
            {
                var container = _root.SelectSingleNode(
                    _elementNames[token].ContainerElement);
                if (container != null)
                {
                    foreach (XmlNode indexNode in container.SelectNodes("index"))
                    {
                        // The first character of the letter attribute is the key, so a repeated
                        // letter overwrites the earlier count, and text that is not a number makes
                        // int.Parse throw.
                        counts[indexNode.Attributes["letter"].Value[0]] = int.Parse(indexNode.InnerText);
                    }
                }
            }
            return counts;
        }

        public string GetDescription()
        {
            return CultureString.DefaultCulture;
        }

        class ElementNames
        {
            public string ContainerElement;
            public string ItemElement;
        }
    }
}
