/*
 * Loads a lexicon XML document from a stream and serves its tokens, letter counts, normalization
 * index and culture to callers such as Lexicon. Each token kind lives under an element named after
 * the lowercased NormToken, with tokens, aliases and letterindex children. The constructor loads
 * the document and checks its version before any reader runs, so a successfully built instance has
 * a ddgc_lexicon root.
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
    /// Used to parse DDGC lexicon files
    /// </summary>
    class XmlLexiconSource : INormalizer
    {
        XmlDocument _document;
        XmlNode _root;

        public XmlLexiconSource(GBFSStream stream)
        {
            _document = new XmlDocument();
            // With no resolver, external DTDs and entities that the file refers to are not fetched
            // while loading.
            _document.XmlResolver = null;
            _document.Load(stream);
            _root = _document.SelectSingleNode("ddgc_lexicon");
            CheckVersion();
        }

        void CheckVersion()
        {
            // The root must carry a version attribute, and only its major part is checked: "2.5"
            // is accepted and "3.0" throws.
            var version = new Version(_root.Attributes["version"].Value);
            if (version.Major != 2)
            {
                throw new Exception("DDGC Lexicon version is not supported in this version of SyraLor.");
            }
        }

        public List<string> Tokenize(NormToken token)
        {
            // For NormToken.TypeBefore the path becomes typebefore/tokens. Tokens keep document
            // order, whereas NodeLexiconSource sorts them.
            var tokenName = token.ToString().ToLower();
            var tokensNode = _root.SelectSingleNode(tokenName + "/tokens");
            var tokens = new List<string>();
            if (tokensNode != null)
            {
                foreach (XmlNode tokenNode in
                    tokensNode.SelectNodes("token"))
                {
                    tokens.Add(tokenNode.InnerText);
                }
            }
            return tokens;
        }

        /// <summary>
        /// Each normalization node needs name and culture attributes, and Normalization.AddAlias
        /// gives its alias children that same culture.
        /// </summary>
        List<Normalization> ReadNormalizations(
            XmlNode node, NormalizationSet set)
        {
            var normalizations = new List<Normalization>();
            foreach (XmlNode normalizationNode in node.SelectNodes("normalization"))
            {
                var normalization = new Normalization(new CultureString(
                     normalizationNode.Attributes["name"].Value, 
                     normalizationNode.Attributes["culture"].Value));
                foreach (var alias in ReadAliases(normalizationNode))
                {
                    normalization.AddAlias(alias);                    
                }
                normalizations.Add(normalization);
            }
            return normalizations;
        }

        List<string> ReadAliases(XmlNode node)
        {
            var aliases = new List<string>();
            foreach (XmlNode aliasNode in node.SelectNodes("alias"))
            {
                aliases.Add(aliasNode.InnerText);
            }
            return aliases;
        }

        public NormalizationIndex BuildIndex(NormToken token)
        {
            var tokenName = token.ToString().ToLower();
            var aliasesNode = _root.SelectSingleNode(tokenName + "/aliases");
            var index = new NormalizationIndex();
            if (aliasesNode != null)
            {
                foreach (XmlNode setNode in aliasesNode.SelectNodes("set"))
                {
                    var set = new NormalizationSet(new CultureString(
                                setNode.Attributes["name"].Value, 
                                setNode.Attributes["culture"].Value));
                    // Normalizations are merged through AddNormalization, where a culture seen for
                    // the first time takes that normalization's name as its default. After that,
                    // the set's own alias children join the set's culture.
                    foreach (var normalization in ReadNormalizations(setNode, set))
                    {
                        set.AddNormalization(normalization);
                    }
                    foreach (var alias in ReadAliases(setNode))
                    {
                        set.AddAlias(alias);
                    }
                    index.Add(set);
                }
            }
            return index;
        }

        public Dictionary<char, int> GetCharCounts(NormToken token)
        {
            var tokenName = token.ToString().ToLower();
            var letterIndexNode = _root.SelectSingleNode(tokenName + "/letterindex");
            var counts = new Dictionary<char, int>();
            if (letterIndexNode != null)
            {
                foreach (XmlNode indexNode in letterIndexNode.SelectNodes("index"))
                {
                    // Letters are handled as in NodeLexiconSource: the first character is the key,
                    // and a repeated letter keeps the last count.
                    counts[indexNode.Attributes["letter"].Value[0]] = int.Parse(indexNode.InnerText);
                }
            }
            return counts;
        }

        public string GetDescription()
        {
            XmlAttribute culture = _root.Attributes["culture"];
            if (culture != null)
            {
                return culture.Value;
            }
            return CultureString.DefaultCulture;
        }
    }
}
