using System.Collections;

namespace Zennetia.SyraLor.Compiler.Assembler
{
	/// <summary>
	/// Names numbered in the order they are first interned. The first indexes given may be kept
	/// free: a table made with firstIndex 1 never hands out 0, which then means "none".
	/// </summary>
	internal class SymbolTable
	{
		public ArrayList Strings = new ArrayList();
		public Hashtable StringLookup = new Hashtable();

		public SymbolTable(int firstIndex)
		{
			for (int i = 0; i < firstIndex; i++)
			{
				Strings.Add(null);
			}
		}

		public int Count
		{
			get { return Strings.Count; }
		}

		/// <summary>
		/// Returns the index of the name, adding it when it is new.
		/// </summary>
		public int Intern(string name)
		{
			object index = StringLookup[name];
			if (index != null)
			{
				return (int)index;
			}
			int newIndex = Strings.Count;
			Strings.Add(name);
			StringLookup[name] = newIndex;
			return newIndex;
		}
	}
}
