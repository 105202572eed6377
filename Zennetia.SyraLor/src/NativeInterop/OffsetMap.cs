/*
 * Maps source offsets to generated offsets through one static list shared by the whole process.
 * AddEntry records each pair, and MapOffset looks for the last recorded entry whose source offset
 * does not exceed the query, then shifts the query by the same distance from that entry.
 */
namespace NativeInterop
{
	internal class OffsetMap
	{
	    int generatedOffset;
	    private int sourceOffset;
	    public OffsetMap()
	    {
	    }
	    #region Private
	    private static System.Collections.Generic.List<OffsetMap>
	        entries = new System.Collections.Generic.List
	            <OffsetMap>();
	    #endregion
	    internal static void AddEntry(int generatedOffset, int sourceOffset)
	    {
	        entries.Add(new OffsetMap()
	        {
	            sourceOffset=sourceOffset,
	            generatedOffset=generatedOffset
	        });
	    }
	    internal static int MapOffset(int offset)
	    {
	        System.Collections.Generic.List<OffsetMap>.Enumerator enumerator = entries.GetEnumerator();
	        OffsetMap last = enumerator.Current;
	        while (enumerator.MoveNext())
	        {
	            // The scan stops at the first larger source offset, so entries must be added in
	            // ascending source order for the nearest entry to be chosen.
	            if (enumerator.Current.SourceOffset>
	                offset)
	            {
	                break;
	            }
	            last = enumerator.Current;
	        }
	        if (last==null)
	        {
	            return offset;
	        }
	        // For an entry with generated offset 10 and source offset 4, MapOffset(7) gives 10 + 3
	        // = 13.
	        int delta = offset -
	            last.SourceOffset;
	        return last.GeneratedOffset + delta;
	    }
	    public int GeneratedOffset
	    {
	        get
	        {
	            return generatedOffset;
	        }
	    }
	    public int SourceOffset
	    {
	        get
	        {
	            return sourceOffset;
	        }
	    }
	}
}
