/*
 * Serializes a location trie into one binary stream: an 8-byte header, a deduplicated UTF-8 string
 * table for edge labels, the trie's branch nodes, then the region leaves with their location
 * trees. Writing runs in two phases. The Calculate methods walk the structure in write order and
 * store each record's absolute FileOffset. The Write methods then emit the same structure and
 * abort wherever the stream position differs from that recorded offset. Records link to each other
 * through these precomputed offsets, so each size method and its write method must agree byte for
 * byte, and whether the data counts as small (under 2^30 bytes) changes which fields are written
 * and which flag bits are used.
 */
namespace NativeInterop {

	internal class LocationTrieFileWriter {
		/// <summary>
		/// Label bytes built by BuildStringTable. Its length fixes NodesOffset, so it must be
		/// filled before any size calculation or header write.
		/// </summary>
		private byte[] stringTable;
		private const byte HeaderMarker = 0x00;
		private const byte FormatVersion = 0x01;
		/// <summary>
		/// Size of the 16-bit header word that starts every branch node.
		/// </summary>
		internal const int ChildCountSize = 2;
		/// <summary>
		/// Byte size of what WriteHeader emits (1 + 1 + 4 + 2). It is also added to every
		/// string-table position to turn it into an absolute file offset.
		/// </summary>
		private const uint HeaderSize = 8u;

		public LocationTrieFileWriter() {
		}

		/// <summary>
		/// Order matters here. Node offsets start after the string table, so the table must exist
		/// before sizing. Sizing must run before any write, because headers, edges and terminals
		/// embed offsets of records that come later in the file.
		/// </summary>
		public void WriteTrie(Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie trie, System.IO.Stream stream) {
			System.IO.BinaryWriter writer = new System.IO.BinaryWriter(stream);
			System.Console.WriteLine("Populating region tries...");
			trie.FinalizeForWriting();
			System.Console.WriteLine("Preparing LocationTrie for writing...");
			// The same leaf list, in the same order, is used for sizing and for writing, so the
			// assigned FileOffsets match the write sequence.
			System.Collections.Generic.List<RegionNode> leaves = trie.AllLeaves;
			BuildStringTable(trie.RootNode);
			// This pass sizes leaves against the DataLength value held before it, and that value
			// decides whether BranchOffset words and terminator words are counted.
			trie.DataLength = CalculateDataLength(trie.RootNode, leaves, trie);
			bool dataIsSmall = LocationTrieFileWriter.LeafWriter.IsDataSmall(trie.DataLength);
			// At 2^30 bytes or more the large layout applies: collecting leaves always get a
			// BranchOffset word, and location-tree lists end with terminator words instead of
			// marker bits. Sizing is repeated so the FileOffsets reflect that layout.
			if (!dataIsSmall) {
				System.Console.WriteLine("Recalculating offsets due to large data size...");
				trie.DataLength = CalculateDataLength(trie.RootNode, leaves, trie);
			}
			WriteHeader(writer, trie);
			// These position snapshots only feed the progress output, which prints sizes in KB as
			// bytes / 1024.
			long start = writer.BaseStream.Position;
			System.Console.WriteLine("Writing strings...");
			WriteStrings(writer);
			System.Console.WriteLine(string.Concat("Finished writing strings. Size: ", (writer.BaseStream.Position - start) / 1024d, " KB"));
			start = writer.BaseStream.Position;
			System.Console.WriteLine("Writing trie nodes...");
			// Nodes are written depth-first from the root. Each WriteNode checks the stream
			// position against the FileOffset set while sizing.
			LocationTrieFileWriter.NodeWriter.WriteNode(writer, trie.RootNode, dataIsSmall);
			System.Console.WriteLine(string.Concat("Finished writing trie nodes. Size: ", (writer.BaseStream.Position - start) / 1024d, " KB"));
			start = writer.BaseStream.Position;
			System.Console.WriteLine("Writing trie leaves...");
			WriteLeaves(writer, trie, leaves);
			System.Console.WriteLine(string.Concat("Finished writing trie leaves. Size: ", (writer.BaseStream.Position - start) / 1024d, " KB"));
			// The writer is not disposed here, so this method does not close the stream.
			writer.Flush();
		}

		/// <summary>
		/// Assigns FileOffsets to the whole node tree, then to every leaf, starting at NodesOffset.
		/// Because it starts from an absolute offset, the returned end offset is the total file
		/// length.
		/// </summary>
		private uint CalculateDataLength(TrieBranch root, System.Collections.Generic.List<RegionNode> leaves, Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie trie) {
			uint offset = LocationTrieFileWriter.NodeWriter.CalculateNodeSize(NodesOffset, root);
			foreach (RegionNode leaf in leaves) {
				offset = LocationTrieFileWriter.LeafWriter.CalculateLeafSize(offset, leaf, trie);
			}
			return offset;
		}

		/// <summary>
		/// Writes the marker byte, version byte, 4-byte NodesOffset and 2-byte flags, matching
		/// HeaderSize. Flag bits: 0x1 region tries, 0x4 number ranges in location-tree entries, 0x8
		/// underlying data under 2^30, 0x10 trie data at or over 2^30, 0x20 name component
		/// information.
		/// </summary>
		private void WriteHeader(System.IO.BinaryWriter writer, Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie trie) {
			writer.Write(HeaderMarker);
			writer.Write(FormatVersion);
			writer.Write(NodesOffset);
			ushort flags = 0;
			if (trie.IncludesRegionTries) {
				flags |= 0x0001;
			}
			if (trie.IncludeNumberRangeInLocationTreeNodes) {
				flags |= 0x0004;
			}
			if (LocationTrieFileWriter.LeafWriter.IsUnderlyingDataSmall(trie.UnderlyingDataLength)) {
				flags |= 0x0008;
			}
			if (!LocationTrieFileWriter.LeafWriter.IsDataSmall(trie.DataLength)) {
				flags |= 0x0010;
			}
			if (trie.HasNameComponentInformation) {
				flags |= 0x0020;
			}
			writer.Write(flags);
		}

		/// <summary>
		/// Absolute offset of the root node: the header plus the padded string table. For example,
		/// a 1001-byte table is padded to 1002 bytes, giving 1010.
		/// </summary>
		private uint NodesOffset {
			get {
				return (uint)stringTable.Length + HeaderSize;
			}
		}

		private void WriteStrings(System.IO.BinaryWriter writer) {
			writer.Write(stringTable);
		}

		private void WriteLeaves(System.IO.BinaryWriter writer, Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie trie, System.Collections.Generic.List<RegionNode> leaves) {
			foreach (RegionNode leaf in leaves) {
				LocationTrieFileWriter.LeafWriter.WriteLeaf(writer, leaf, trie);
			}
		}

		/// <summary>
		/// Builds the table in a memory buffer. One name-to-offset map is shared across the whole
		/// recursion, so each repeated name is stored once.
		/// </summary>
		private void BuildStringTable(TrieBranch root) {
			System.Collections.Generic.Dictionary<string, uint> offsets = new System.Collections.Generic.Dictionary<string, uint>();
			using (System.IO.MemoryStream buffer = new System.IO.MemoryStream()) {
				BuildStringTable(root, buffer, offsets);
				// Pads to an even length. With the 8-byte header, this keeps NodesOffset even.
				if (buffer.Length % 0x02 == 1) {
					buffer.WriteByte((byte)0x00);
				}
				stringTable = buffer.ToArray();
			}
		}

		/// <summary>
		/// Walks each edge's label, then its child branch, then the branches under each terminal
		/// leaf. A null branch (a leaf without one) ends that path.
		/// </summary>
		private void BuildStringTable(TrieBranch branch, System.IO.MemoryStream buffer, System.Collections.Generic.Dictionary<string, uint> offsets) {
			if (branch == null) {
				return;
			}
			uint offset;
			foreach (StreetNameNode edge in branch.Edges) {
				byte[] bytes = System.Text.Encoding.UTF8.GetBytes(edge.name);
				// Names shorter than 2 bytes keep LabelOffset 0 and are written inline in the edge's
				// 2-byte label slot instead of in the table.
				if (bytes.Length >= 2) {
					// The exact name has already been placed, so its offset is reused.
					if (offsets.TryGetValue(edge.name, out offset)) {
						edge.LabelOffset = offset;
					} else if (TryFindString(buffer, bytes, out offset)) {
						edge.LabelOffset = offset;
						offsets[edge.name] = edge.LabelOffset;
					} else {
						// String offsets are absolute file positions. The string table starts
						// right after the 8-byte header: marker byte, version byte, the 4-byte
						// NodesOffset and 2-byte flags. Because of that, a shared name never gets
						// offset 0, and LabelOffset 0 is free to mean "inline label".
						edge.LabelOffset = (uint)buffer.Position + HeaderSize;
						offsets[edge.name] = edge.LabelOffset;
						buffer.Write(bytes, 0, bytes.Length);
					}
					// LabelLength is set for every name of two or more bytes, whichever branch
					// supplied the offset. WriteLabel packs it into the top byte of the label
					// word.
					edge.LabelLength = (uint)bytes.Length;
				}
				BuildStringTable(edge.childNode, buffer, offsets);
			}
			foreach (Zennetia.SyraLor.Pair<RegionNode, bool> terminal in branch.Terminals) {
				BuildStringTable(terminal.first.Branch, buffer, offsets);
			}
		}

		/// <summary>
		/// Searches only the first buffer.Length bytes, because GetBuffer returns the whole
		/// internal array, which can be longer than the written data. A match index becomes
		/// absolute by adding HeaderSize, as for appended strings.
		/// </summary>
		private bool TryFindString(System.IO.MemoryStream buffer, byte[] bytes, out uint offset) {
			offset = 0u;
			byte[] data = buffer.GetBuffer();
			long index = IndexOf(data, (int)buffer.Length, bytes);
			if (index >= 0L) {
				offset = (uint)index + HeaderSize;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Naive substring search. lastStart is the number of possible start positions: for length
		/// 5 and a 2-byte pattern, starts 0 to 3 are tried. A pattern longer than length makes
		/// lastStart zero or negative, and the result is -1. The inner loop stops at the first
		/// mismatch and never reads past length - 1.
		/// </summary>
		private static int IndexOf(byte[] data, int length, byte[] pattern) {
			int lastStart = length - pattern.Length + 0x01;
			int patternLength = pattern.Length;
			for (int start = 0; start < lastStart; start++) {
				for (int position = start, matched = 0; pattern[matched] == data[position]; position++) {
					if (++matched == patternLength) {
						return start;
					}
				}
			}
			return -0x01;
		}

		internal class NodeWriter {
			public NodeWriter() {
			}

			/// <summary>
			/// Node layout: a 16-bit header, every edge record, one 4-byte word per terminal, then
			/// each edge's child node, written recursively in edge order. In the header, the low 14
			/// bits hold the edge count, 0x8000 means no terminals, and 0x4000 means every terminal
			/// has a skip cost.
			/// </summary>
			public static void WriteNode(System.IO.BinaryWriter writer, TrieBranch branch, bool dataIsSmall) {
				if (writer.BaseStream.Position != branch.FileOffset) {
					Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie.Abort("FATAL ERROR: Stream offset mismatch when writing LocationTrieNode. Expected " + branch.FileOffset + ", actual " + writer.BaseStream.Position);
				}
				// The count must fit the header's 14 low bits (at most 16383), leaving bits 14 and
				// 15 for the flags.
				if (branch.Edges.Count > 0x3FFF) {
					Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie.Abort("FATAL ERROR: Number of children for trie node too big. Count must not be over 2^14. Aborting.");
				}
				ushort header = (ushort)branch.Edges.Count;
				// The predicate delegate is created once and cached in a static field on first
				// use.
				bool allHaveSkipCost = Zennetia.SyraLor.ArrayUtils.All(branch.Terminals, LocationTrieFileWriter.NodeWriter.SkipCostFilter.SkipCostPredicate ?? (LocationTrieFileWriter.NodeWriter.SkipCostFilter.SkipCostPredicate = LocationTrieFileWriter.NodeWriter.SkipCostFilter.Instance.HasSkipCost));
				// An empty terminal list is checked first and takes 0x8000, so 0x4000 only appears
				// with at least one terminal.
				if (branch.Terminals.Count == 0) {
					header |= 0x8000;
				} else if (allHaveSkipCost) {
					header |= 0x4000;
				}
				writer.Write(header);
				foreach (StreetNameNode edge in branch.Edges) {
					LocationTrieFileWriter.EdgeWriter.WriteEdge(writer, edge);
				}
				WriteTerminals(writer, branch, dataIsSmall, allHaveSkipCost);
				foreach (StreetNameNode target in branch.Edges) {
					LocationTrieFileWriter.EdgeWriter.WriteEdgeTarget(writer, target, dataIsSmall);
				}
			}

			/// <summary>
			/// Each terminal word is the leaf's FileOffset plus flag bits. At most one terminal may
			/// lack a skip cost, and it must be last; any other order aborts.
			/// </summary>
			private static void WriteTerminals(System.IO.BinaryWriter writer, TrieBranch branch, bool dataIsSmall, bool allHaveSkipCost) {
				if (branch.Terminals.Count > 0) {
					bool previousHadNoSkipCost = false;
					bool hasSkipCost = false;
					for (int i = 0; i < branch.Terminals.Count; i++) {
						uint offset = branch.Terminals[i].first.FileOffset;
						hasSkipCost = branch.Terminals[i].second;
						if ((offset & 0x80000000u) > 0u) {
							Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie.Abort("FATAL ERROR: Leaf offset too big. Offsets must not be over 2^31. Aborting.");
						}
						if (previousHadNoSkipCost) {
							if (!hasSkipCost) {
								Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie.Abort("FATAL ERROR: Multiple leafs with no skip cost. Aborting.");
							} else {
								Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie.Abort("FATAL ERROR: Leaf with skip cost after leaf with no skip cost. Leaf without skip cost must be the last leaf. Aborting.");
							}
						}
						previousHadNoSkipCost = !hasSkipCost;
						// Bit 31 marks a skip-cost terminal, except the last one when all
						// terminals have a skip cost. For example, flags [true, true, false] give
						// bit 31 set, set, clear, and [true, true] gives set, clear.
						if (hasSkipCost) {
							if (!allHaveSkipCost || i < branch.Terminals.Count - 0x01) {
								offset |= 0x80000000u;
							}
						}
						// In large data hasBranch is always true, so bit 30 can only be set when
						// the data is small.
						bool hasBranch = !dataIsSmall || branch.Terminals[i].first.Branch != null;
						if (branch.Terminals[i].first.IsCollecting && !hasBranch) {
							// Bit 30 marks a collecting leaf that has no BranchOffset word. This
							// must agree with the condition in WriteLeaf and CalculateLeafSize
							// that decides whether that word is written.
							offset |= 0x40000000u;
						}
						writer.Write(offset);
					}
				}
			}

			public static uint CalculateNodeSize(uint offset, TrieBranch branch) {
				// FileOffset records this node's absolute file offset. WriteNode aborts if the
				// stream position differs, so this sizing must follow the exact write order:
				// header, edges, terminals, then child nodes depth-first.
				branch.FileOffset = offset;
				// Size is 2 + the edge records + 4 per terminal. The child nodes then follow
				// contiguously, as WriteNode emits them.
				uint end = offset + ChildCountSize;
				foreach (StreetNameNode edge in branch.Edges) {
					end = LocationTrieFileWriter.EdgeWriter.CalculateEdgeSize(end, edge);
				}
				end += (uint)(branch.Terminals.Count * 4);
				foreach (StreetNameNode child in branch.Edges) {
					end = CalculateNodeSize(end, child.childNode);
				}
				return end;
			}

			/// <summary>
			/// Holds the method behind the cached SkipCostPredicate. HasSkipCost reads the pair's
			/// second value, the same flag WriteTerminals checks.
			/// </summary>
			[System.Serializable]
			internal sealed class SkipCostFilter {
				public static System.Predicate<Zennetia.SyraLor.Pair<RegionNode, bool>> SkipCostPredicate;
				public static readonly LocationTrieFileWriter.NodeWriter.SkipCostFilter Instance = new LocationTrieFileWriter.NodeWriter.SkipCostFilter();

				public SkipCostFilter() {
				}

				internal bool HasSkipCost(Zennetia.SyraLor.Pair<RegionNode, bool> terminal) {
					return terminal.second;
				}
			}
		}

		internal static class EdgeWriter {
			/// <summary>
			/// Edge record: 16-bit flags, then a 2-byte inline label or a 4-byte table reference, a
			/// 4-byte child node offset, optional MinLevel and MaxLevel, and one value per location
			/// hash. CalculateEdgeSize must count the same fields.
			/// </summary>
			public static void WriteEdge(System.IO.BinaryWriter writer, StreetNameNode edge) {
				bool hasNumberRange = HasNumberRange(edge);
				bool hasInlineLabel = HasInlineLabel(edge);
				byte[] label = hasInlineLabel ? System.Text.Encoding.UTF8.GetBytes(edge.name) : null;
				// The hash count must be 1 to 4 because it is stored as count - 1 in two flag
				// bits.
				if (edge.components.Length < 1 || edge.components.Length > 4) {
					Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie.Abort("FATAL ERROR: Expected 1 to 4 location hashes, but had " + edge.components.Length);
				}
				// Subtraction binds tighter than the shift, so 3 hashes give (3 - 1) << 6 = 0x80,
				// in bits 6 and 7.
				ushort hashCountBits = (ushort)(edge.components.Length - 0x01 << 0x06);
				WriteFlags(writer, hasNumberRange, hasInlineLabel, (ushort)(hasInlineLabel ? label.Length : 0), hashCountBits, edge.component);
				WriteLabel(writer, edge, hasInlineLabel, label);
				// The child node offset is taken from FileOffset, which CalculateNodeSize must
				// already have assigned.
				writer.Write(edge.childNode.FileOffset);
				if (hasNumberRange) {
					writer.Write(edge.MinLevel);
					writer.Write(edge.MaxLevel);
				}
				for (int i = 0; i < edge.components.Length; i++) {
					writer.Write(edge.components[i].Value);
				}
			}

			/// <summary>
			/// Flag word: bit 0 number range, bit 1 inline label, label length from bit 2, hash
			/// count in bits 6 and 7, name component from bit 8. For example, a 1-byte inline label
			/// with 2 hashes and a suffix gives 0x2 | 0x4 | 0x40 | 0x400 = 0x446.
			/// </summary>
			private static void WriteFlags(System.IO.BinaryWriter writer, bool hasNumberRange, bool hasInlineLabel, ushort labelLength, ushort hashCountBits, Zennetia.SyraLor.Internal.StreetNameInformation.NameComponent component) {
				ushort flags = 0;
				if (hasNumberRange) {
					flags |= 0x1;
				}
				if (hasInlineLabel) {
					flags |= 0x2;
					ushort lengthBits = (ushort)(labelLength << 2);
					flags |= lengthBits;
				}
				flags |= hashCountBits;
				flags |= GetComponentFlags(component);
				writer.Write(flags);
			}

			/// <summary>
			/// Maps the component to the values 1 to 4 in bits 8 to 10. Any other component yields
			/// 0.
			/// </summary>
			private static ushort GetComponentFlags(Zennetia.SyraLor.Internal.StreetNameInformation.NameComponent component) {
				if (component == Zennetia.SyraLor.Internal.StreetNameInformation.NameComponent.Prefix) {
					return (ushort)(0x1 << 0x8);
				}
				if (component == Zennetia.SyraLor.Internal.StreetNameInformation.NameComponent.TypeBefore) {
					return (ushort)(0x2 << 0x8);
				}
				if (component == Zennetia.SyraLor.Internal.StreetNameInformation.NameComponent.TypeAfter) {
					return (ushort)(0x3 << 0x8);
				}
				if (component == Zennetia.SyraLor.Internal.StreetNameInformation.NameComponent.Suffix) {
					return (ushort)(0x4 << 0x8);
				}
				return (ushort)(0x0 << 0x8);
			}

			/// <summary>
			/// Inline labels take exactly two zero-padded bytes, matching the 2 counted by
			/// CalculateEdgeSize. Otherwise one word packs the table offset into the low 24 bits
			/// and LabelLength into the top 8.
			/// </summary>
			private static void WriteLabel(System.IO.BinaryWriter writer, StreetNameNode edge, bool hasInlineLabel, byte[] label) {
				int i;
				if (hasInlineLabel) {
					for (i = 0; i < 0x02; i++) {
						writer.Write(i < label.Length ? label[i] : (byte)0x00);
					}
					return;
				}
				uint offset = edge.LabelOffset;
				if (offset >= 0x01000000u) {
					Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie.Abort("FATAL ERROR: Label offset too big. Offsets must not be over 2^24. Aborting");
				}
				uint length = edge.LabelLength;
				// Lengths of 255 or more abort, so the top byte holds 0 to 254.
				if (length >= 0xFFu) {
					Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie.Abort("FATAL ERROR: Label length too big. Offsets must not be over 2^8. Aborting");
				}
				// For example, offset 0x1234 with length 5 becomes 0x05001234.
				offset |= length << 0x18;
				writer.Write(offset);
			}

			/// <summary>
			/// WriteNode calls this only after all of the parent's edges and terminals are written,
			/// which is the order CalculateNodeSize assigns.
			/// </summary>
			public static void WriteEdgeTarget(System.IO.BinaryWriter writer, StreetNameNode edge, bool dataIsSmall) {
				LocationTrieFileWriter.NodeWriter.WriteNode(writer, edge.childNode, dataIsSmall);
			}

			/// <summary>
			/// Mirrors WriteEdge: 2 for flags, 2 or 4 for the label, 4 for the child offset, 4 if
			/// there is a number range, and 4 per hash. For example, a table label, no range and 2
			/// hashes give 2 + 4 + 4 + 8 = 18 bytes.
			/// </summary>
			public static uint CalculateEdgeSize(uint offset, StreetNameNode edge) {
				uint end = offset + 0x02u;
				end += (uint)((!HasInlineLabel(edge)) ? 4 : 2);
				end += 4u;
				if (HasNumberRange(edge)) {
					end += 4u;
				}
				end += (uint)(edge.components.Length * 4);
				return end;
			}

			public static bool HasInlineLabel(StreetNameNode edge) {
				// Offset 0 means an inline label, because table offsets are at least HeaderSize.
				return edge.LabelOffset == 0u;
			}

			public static bool HasNumberRange(StreetNameNode edge) {
				// A range is written only when either bound is above zero, so 0 and 0 omit those
				// bytes.
				return edge.MinLevel > 0 || edge.MaxLevel > 0;
			}
		}

		internal static class LeafWriter {
			/// <summary>
			/// Leaf layout: an optional 4-byte BranchOffset, the location tree, then, if the leaf
			/// has a branch, that branch node followed by its child leaves written recursively.
			/// Every part must match CalculateLeafSize.
			/// </summary>
			public static void WriteLeaf(System.IO.BinaryWriter writer, RegionNode leaf, Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie trie) {
				if (writer.BaseStream.Position != leaf.FileOffset) {
					Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie.Abort("FATAL ERROR: Stream offset mismatch when writing LocationTrieLeaf. Expected " + leaf.FileOffset + ", actual " + writer.BaseStream.Position);
				}
				bool dataIsSmall = IsDataSmall(trie.DataLength);
				// The BranchOffset word is skipped only for a collecting leaf in small data that
				// has no branch.
				if (leaf.IsCollecting) {
					if (!dataIsSmall || leaf.Branch != null) {
						writer.Write(leaf.BranchOffset);
					}
				}
				bool writeFullTree = trie.ShouldWriteFullLocationTree(leaf.Bounds.OffsetCount);
				// Last-entry markers replace terminator words only when both the trie data and the
				// underlying data are under 2^30.
				bool markLastEntry = IsUnderlyingDataSmall(trie.UnderlyingDataLength) & dataIsSmall;
				LocationTrieFileWriter.LocationTreeWriter.WriteLocationTreeNode(writer, leaf.Bounds, writeFullTree, trie.IncludeNumberRangeInLocationTreeNodes, markLastEntry, trie.MaxLocationTreeQuadrantDepth);
				if (leaf.Branch != null) {
					LocationTrieFileWriter.NodeWriter.WriteNode(writer, leaf.Branch, dataIsSmall);
					foreach (RegionNode child in leaf.LeafNodes) {
						WriteLeaf(writer, child, trie);
					}
				}
			}

			/// <summary>
			/// Assigns FileOffsets to the leaf, its location tree nodes, its branch nodes and its
			/// child leaves, in the order WriteLeaf emits them, and returns the end offset.
			/// </summary>
			public static uint CalculateLeafSize(uint offset, RegionNode leaf, Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie trie) {
				leaf.FileOffset = offset;
				uint end = offset;
				// DataLength here is the value from the previous sizing pass, which is why
				// WriteTrie may size twice.
				bool dataIsSmall = IsDataSmall(trie.DataLength);
				if (leaf.IsCollecting) {
					if (!dataIsSmall || leaf.Branch != null) {
						end += 4u;
					}
				}
				end = LocationTrieFileWriter.LocationTreeWriter.CalculateLocationTreeNodeSize(end, leaf.Bounds, trie.ShouldWriteFullLocationTree(leaf.Bounds.OffsetCount), trie.IncludeNumberRangeInLocationTreeNodes, IsUnderlyingDataSmall(trie.UnderlyingDataLength) & dataIsSmall, trie.MaxLocationTreeQuadrantDepth);
				if (leaf.Branch != null) {
					// BranchOffset holds the offset of the leaf's branch node, which sits right
					// after its location tree.
					leaf.BranchOffset = end;
					end = LocationTrieFileWriter.NodeWriter.CalculateNodeSize(end, leaf.Branch);
					foreach (RegionNode child in leaf.LeafNodes) {
						end = CalculateLeafSize(end, child, trie);
					}
				}
				return end;
			}

			public static bool ReachesFullTreeThreshold(int offsetCount, Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie trie) {
				// A negative threshold disables the full tree. Otherwise, counts at or above the
				// threshold qualify.
				return trie.FullLocationTreeOffsetCountThreshold >= 0 && offsetCount >= trie.FullLocationTreeOffsetCountThreshold;
			}

			public static bool IsUnderlyingDataSmall(long underlyingDataLength) {
				// Below 2^30 (0x40000000), bit 30 of an offset stays free for the last-entry
				// marker.
				return underlyingDataLength < 0x0000000040000000L;
			}

			public static bool IsDataSmall(long dataLength) {
				// Below 2^30, trie offsets leave bit 30 free, which terminal words use for the
				// collecting flag.
				return dataLength < 0x0000000040000000L;
			}
		}

		internal static class LocationTreeWriter {
			/// <summary>
			/// Node layout: the offset words, then, in full mode, one entry per child (hash,
			/// optional MinLevel and MaxLevel, child FileOffset). Unless last-entry marking is
			/// used, a terminator word follows, and then the child nodes are written recursively. A
			/// node deeper than maxDepth is written flat, with all of its subtree's offsets and no
			/// child entries.
			/// </summary>
			public static void WriteLocationTreeNode(System.IO.BinaryWriter writer, LocationTreeNode node, bool writeFullTree, bool includeNumberRange, bool markLastEntry, int maxDepth) {
				if (writer.BaseStream.Position != node.FileOffset) {
					Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie.Abort("FATAL ERROR: Stream offset mismatch when writing LocationTreeNode. Expected " + node.FileOffset + ", actual " + writer.BaseStream.Position);
				}
				// Once a node is past maxDepth it gets no child entries and no recursion, so its
				// whole subtree is covered by the flattened list.
				writeFullTree = (writeFullTree && !(node.Hash.Depth > maxDepth));
				System.Collections.Generic.List<uint> offsets = writeFullTree ? node.Offsets : CollectOffsets(node);
				bool hasChildren = writeFullTree && node.Children != null && node.Children.Count > 0;
				for (int i = 0; i < offsets.Count; i++) {
					uint offset = offsets[i];
					if ((offset & 0x80000000u) > 0u) {
						Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie.Abort("FATAL ERROR: Cannot write object with offset over 2^31. Aborting.");
					}
					// With marking on and no child entries to follow, adding 2^30 to the last
					// offset flags the end of the list.
					if (i == offsets.Count - 0x01 && markLastEntry && !hasChildren) {
						offset += 1073741824u;
					}
					writer.Write(offset);
				}
				if (hasChildren) {
					for (int j = 0; j < node.Children.Count; j++) {
						LocationTreeNode child = node.Children[j];
						uint hash = child.Hash.Value;
						if (j == node.Children.Count - 0x01 && markLastEntry) {
							// The last child's hash keeps its low 30 bits, with bit 31 set to end
							// the child list and bit 30 cleared by the mask.
							hash = (hash & 0x3FFFFFFFu) | 0x80000000u;
						}
						writer.Write(hash);
						if (includeNumberRange) {
							writer.Write(child.MinLevel);
							writer.Write(child.MaxLevel);
						}
						writer.Write(child.FileOffset);
					}
				}
				if (!markLastEntry) {
					// Without marking, a 0xFFFFFFFF word ends the node's lists.
					writer.Write(uint.MaxValue);
				}
				if (writeFullTree && node.Children != null) {
					// A location tree node may have at most four children. This check runs after
					// their entries are written but before the child nodes.
					if (node.Children.Count > 0x04) {
						Zennetia.SyraLor.Geocoding.LocationTrieWriting.LocationTrie.Abort(string.Format("FATAL ERROR: LocationTreeNode has too many children. {0} children found, but should have no more than 4.", node.Children.Count));
					}
					foreach (LocationTreeNode child in node.Children) {
						WriteLocationTreeNode(writer, child, writeFullTree, includeNumberRange, markLastEntry, maxDepth);
					}
				}
			}

			/// <summary>
			/// Assigns FileOffset and returns the end, counting exactly what WriteLocationTreeNode
			/// writes. For example, 3 offsets, 4 children, number ranges and no marking give 12 +
			/// 32 + 16 + 4 = 64 bytes before the children.
			/// </summary>
			public static uint CalculateLocationTreeNodeSize(uint offset, LocationTreeNode node, bool writeFullTree, bool includeNumberRange, bool markLastEntry, int maxDepth) {
				node.FileOffset = offset;
				writeFullTree = (writeFullTree && !(node.Hash.Depth > maxDepth));
				System.Collections.Generic.List<uint> offsets = writeFullTree ? node.Offsets : CollectOffsets(node);
				uint end = offset + (uint)(offsets.Count * 4);
				if (writeFullTree && node.Children != null) {
					end += (uint)(node.Children.Count * 8);
					if (includeNumberRange) {
						end += (uint)(node.Children.Count * 2 * 2);
					}
				}
				if (!markLastEntry) {
					end += 4u;
				}
				if (writeFullTree && node.Children != null) {
					foreach (LocationTreeNode child in node.Children) {
						end = CalculateLocationTreeNodeSize(end, child, writeFullTree, includeNumberRange, markLastEntry, maxDepth);
					}
				}
				return end;
			}

			/// <summary>
			/// Concatenates in preorder the node's own offsets and those of all its descendants. A
			/// childless node's own list is returned directly rather than copied.
			/// </summary>
			private static System.Collections.Generic.List<uint> CollectOffsets(LocationTreeNode node) {
				if (node.Children == null) {
					return node.Offsets;
				}
				System.Collections.Generic.List<uint> offsets = new System.Collections.Generic.List<uint>();
				offsets.AddRange(node.Offsets);
				foreach (LocationTreeNode child in node.Children) {
					offsets.AddRange(CollectOffsets(child));
				}
				return offsets;
			}
		}
	}
}
