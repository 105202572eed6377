/*
 * Builds a layered word trie for place names, where each name fills a fixed number of prefix and
 * suffix word slots and each slot has its own level list of nodes. AddNames walks one path through
 * these levels and reuses a node with the same text, either among the current node's children or
 * elsewhere in the same level, so one node can have several parents. Paths end at one shared end
 * node holding the country name, and a given id is recorded on every node along the path and on
 * that end node.
 */
using System;
using System.Collections.Generic;
using Zennetia.SyraLor;
using Zennetia.SyraLor.Geocoding;

namespace NativeInterop
{
    internal class NameTrieBuilder
    {
        int _prefix;
        int _suffix;
        int _levelOffset;

        internal class NameTrieNode
        {
            public string Text;
            public string NormalizedText;
            public int Level;
            public List<NameTrieBuilder.NameTrieNode> Children;
            public Zennetia.SyraLor.Set<uint> Ids;
        }

        public List<NameTrieNode> RootNodes { get { return _levels[0]; } }
        NameTrieNode _endNode; //end

        /// <summary>
        /// One node list per word slot plus a final list for the end node, so _levels[0] doubles as
        /// the root list.
        /// </summary>
        List<List<NameTrieNode>> _levels = new List<List<NameTrieNode>>();

        public NameTrieBuilder(int prefix, int suffix, Country country, int levelOffset = 0)
        {
            _prefix = prefix;
            _suffix = suffix;
            _levelOffset = levelOffset;

            // The extra level holds the end node; for example, prefix 2 and suffix 1 give lists 0
            // to 2 for words and list 3 for the end node.
            int levelCount = prefix + suffix + 1;

            for (int i = 0; i < levelCount; i++)
            {
                _levels.Add(new List<NameTrieNode>());
            }

            var countryName = CountryToString.GetLowerCaseName(country);

            // Level is one past the last word slot's level: with prefix 2 and suffix 1 the word
            // slots get levels -2, -1 and 0 (offset 0), and the end node gets 1.
            _endNode = new NameTrieNode()
            {
                Text = countryName,
                Level = suffix + levelOffset,
                Children = new List<NameTrieBuilder.NameTrieNode>(),
                Ids = new Set<uint>()
            };

            _levels[levelCount - 1].Add(_endNode);
        }

        public int Prefix
        {
            get { return _prefix; }
        }

        public int Suffix
        {
            get { return _suffix; }
        }

        /// <summary>
        /// Nodes added after this call keep a null NormalizedText, so this belongs after all
        /// AddNames calls.
        /// </summary>
        public void NormalizeNames()
        {
            var levelCount = _prefix + _suffix + 1;
            for (int i = 0; i < levelCount; i++)
            {
                foreach (var node in _levels[i])
                {
                    node.NormalizedText = AutocompleteGeocoder.NormalizeQueryString(node.Text, AutocompleteGeocoder.NormalizationLevel.ACGCLocationTrie);
                }
            }
        }

        /// <summary>
        /// uint.MaxValue means no id: the path is built, but no id is recorded anywhere.
        /// </summary>
        public void AddNames(String[] prefixWords, String[] suffixWords)
        {
            AddNames(prefixWords, suffixWords, uint.MaxValue);
        }

        public void AddNames(String[] prefixWords, String[] suffixWords, uint id)
        {
            var words = CombineWords(prefixWords, suffixWords);

            var currentChildren = RootNodes;

            for (int i = 0; i < words.Length; i++)
            {
                if (_levels.Count <= i)
                {
                    _levels.Add(new List<NameTrieNode>());
                }

                var levelNodes = _levels[i];
                var node = currentChildren.Find(child => child.Text == words[i]);

                if (node != null)
                {
                    currentChildren = node.Children;
                }
                else if (i > 0 && levelNodes.Count > currentChildren.Count)
                {
                    // If this level holds nodes that can't be reached from the current parent, a
                    // node with the same text is linked in as an extra child, and its subtree is
                    // shared.
                    node = levelNodes.Find(levelNode => levelNode.Text == words[i]);

                    if (node != null)
                    {
                        currentChildren.Add(node);
                        currentChildren = node.Children;
                    }
                }

                if (node == null)
                {
                    node = new NameTrieNode()
                    {
                        Text = words[i],
                        Level = i - _prefix + _levelOffset,
                        Children = new List<NameTrieBuilder.NameTrieNode>(),
                        Ids = new Set<uint>()
                    };

                    // At slot 0 the level list is RootNodes itself, so the node is added only once
                    // below.
                    if (i > 0) currentChildren.Add(node);

                    levelNodes.Add(node);

                    currentChildren = node.Children;

                    // Every combined array has the same length, so a node in the last slot was
                    // created there and already links the end node; only new ones need linking.
                    if (i == words.Length - 1)
                    {
                        currentChildren.Add(_endNode);
                    }
                }

                if (id != uint.MaxValue)
                {
                    node.Ids.Add(id);
                }
            }

            if (id != uint.MaxValue)
            {
                _endNode.Ids.Add(id);
            }
        }

        private String[] CombineWords(String[] prefixWords, String[] suffixWords)
        {
            var words = new String[_prefix + _suffix];
            // Prefix words are right-aligned into the first _prefix slots, and suffix words
            // follow; unfilled slots stay null. For example, prefix 2, suffix 2, ["a"] and ["b"]
            // give [null, "a", "b", null].
            var start = _prefix - prefixWords.Length;

            for (int i = 0; i < prefixWords.Length; i++)
            {
                words[i + start] = prefixWords[i];
            }

            start += prefixWords.Length;

            for (int i = 0; i < suffixWords.Length; i++)
            {
                words[i + start] = suffixWords[i];
            }

            return words;
        }
    }
}
