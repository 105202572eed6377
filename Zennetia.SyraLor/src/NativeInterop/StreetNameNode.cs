/*
 * Holds one street-name node in a trie. Each merged record adds its origin tiles to the node's
 * tile set, widens its level range, and is passed down to the child branch.
 */
using System;

namespace NativeInterop {
    
    class StreetNameNode {
    	public TrieBranch childNode;
    	public string name;
    	public OriginPoint[] components;
    	public ushort MinLevel;
    	public ushort MaxLevel;
    	public Zennetia.SyraLor.Internal.StreetNameInformation.NameComponent component;
    	public uint LabelOffset;
    	public uint LabelLength;
    	public const uint MaxComponentCount = 255;

    	public void Merge (StreetNameRecord record, int depth = 0) {
    		components = TrieBranch.MergeTiles(record.Origin, components);
    		MinLevel = System.Math.Min(record.MinLevel, MinLevel);
    		MaxLevel = System.Math.Max(record.MaxLevel, MaxLevel);
    		// childNode must be assigned before Merge is called; the depth is handed on unchanged.
    		childNode.AddEntry(record, depth);
    	}
    }
}
