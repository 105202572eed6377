using System.Collections.Generic;
using Zennetia.SyraLor.Geocoding;

namespace NativeInterop
{
    internal partial class RouteSearcher
    {
        /// <summary>
        /// A state of the address search: a position in the street name trie matched against a
        /// span of the query, with the costs and errors collected on the way there.
        /// </summary>
        internal class AddressMatch
        {
            /// <summary>The query node span the match has reached.</summary>
            public AddressMatcher.NodeSpan Node;
            /// <summary>The span of the query this match covers.</summary>
            public AddressMatcher.NodeSpan Span;
            public AddressMatcher.NodeSpan Segment;
            public AddressMatcher.NodeSpan CurrentSpan;
            public AddressMatcher.NodeSpan StartSpan;
            public AddressMatcher.NodeSpan Candidate;
            public AddressMatcher.NodeSpan InnerSpan;
            /// <summary>The query node the match started at.</summary>
            public AddressMatcher.NodeSpan Origin;
            /// <summary>Which query node and which of its alternatives the match stands at.</summary>
            public MatchLocation Location;

            public EntryKind Kind;
            /// <summary>Where the current run of entries of the same kind started.</summary>
            public int KindStart;
            public int Position;

            /// <summary>The trie offset of the match.</summary>
            public uint Offset;
            public uint TrieOffset;
            public uint StreamOffset;
            public uint ExtraData;
            public uint ExtraBase;
            public uint SubtrieExtraBase;

            /// <summary>Characters of street name consumed so far.</summary>
            public int ConsumedLength;
            public int PreviousLength;
            public int WordIndex;
            public int BaseIndex;
            public int StartIndex;
            public int EndIndex;
            public int KeyPosition;
            public int GroupKey;
            public int Prefix;
            public int EdgeScore;

            public int MatchCost;
            public int QueryCost;
            public int Penalty;
            public int BaseCost;
            public int Cost;
            public int ErrorCount;
            public int MatchFlag;
            public sbyte LocationRank;
            public ushort RegionMask;
            public ushort Priority;

            public AddressMatcher.ErrorBudget Errors;
            public AddressMatcher.ErrorBudget Budget;
            public List<MatchScore> Scores;
            public List<MatchScore> Items;
            public LocationTrieReader.NameComponentKind AllowedComponents;
            public LocationTrieReader.NameComponentKind CurrentComponent;
            public LocationTrieReader.NameComponentKind ComponentMask;
            public LocationTrieReader.NameComponentKind ComponentKind;
            public LocationTrieReader.NameComponentKind SecondaryComponents;

            public string Key;
            public string Text;
            public string MatchedText;
            public StreetAddress Charset;
            public StreetAddress Metadata;
            public AddressMatcher.AddressGroup Mode;
            public AddressMatcher.AddressGroup Group;
            public NodeGroup PendingGroup;
            public AddressMatcher.BindOptions Rules;
            public EditDistance.IncrementalState Window;
            public SearchNode Observer;

            /// <summary>The match this one continues from.</summary>
            public AddressMatch Parent;
            /// <summary>The match to go back to when this one leads nowhere.</summary>
            public AddressMatch FallbackNode;

            public object Context;
            public object Tag;
            public object State;
            public object Filter;
            public object NameState;

            public bool Substituted;
            public bool IsBounded;
            public bool IsContinued;
            public bool IsCopy;
            public bool IsDuplicate;
            public bool IsReversed;
            public bool IsSubtrie;
            public bool IsWeak;
            public bool IsCompleteWord;
            public bool Optional;
            public bool NeedsConfirmation;
            public bool RequireStreetType;
            public bool SkipSide;
            public bool StrictOrder;
            public bool UseLocalityHints;

            /// <summary>
            /// The cost the search orders matches by: matching, query and penalty costs.
            /// </summary>
            public int TotalCost
            {
                get { return MatchCost + QueryCost + Penalty; }
            }

            /// <summary>
            /// The cost of the match as the expansion sees it.
            /// </summary>
            public int ComputeCost(ExpansionContext context, RouteSearcher searcher)
            {
                return TotalCost;
            }

            /// <summary>
            /// The best location rank this match can still reach, and the lowest cost it can
            /// still have.
            /// </summary>
            public sbyte ComputeBound(ExpansionContext context, RouteSearcher searcher, out int lowestCost)
            {
                lowestCost = TotalCost;
                return LocationRank;
            }

            public AddressMatch Clone()
            {
                AddressMatch copy = (AddressMatch)MemberwiseClone();
                copy.IsCopy = true;
                return copy;
            }
        }

        /// <summary>
        /// A query node and which of its alternatives a match stands at.
        /// </summary>
        internal struct MatchLocation
        {
            public int NodeIndex;
            public int SubIndex;
        }
    }
}
