/*
 * Interns style elements by their upper-cased text through the base SymbolTable. The first element
 * seen for each key is kept by its index, and its instruction is appended once to the output list
 * given to the constructor.
 */
using System;
using System.Collections;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Compiler;
using Zennetia.SyraLor.Compiler.Assembler;

namespace NativeInterop
{
	internal class StringSymbolTable : Zennetia.SyraLor.Compiler.Assembler.SymbolTable
	{
	    private ArrayList instructions;
		public bool UseStringTable = true;
		private Hashtable elements = new Hashtable();
		public StringSymbolTable(System.Collections.ArrayList output)
			: base(1)
		{
			instructions=output;
		}
		public StyleElement GetEntry
			(int index)
		{
			return (StyleElement)
			    elements[index];
		}
		public int Intern(StyleElement element)
		{
			string key = element.ToString().ToUpper();
			// A key already in the base lookup returns its existing index without adding another
			// instruction, so elements differing only in case share one entry.
			if (StringLookup[key] != null)
			{
				return Intern(key);
			}
			int index  = Intern(key);
			elements[index]=element;
			instructions.Add(element.ToInstruction());
			return index ;
		}
		public string GetText(int index)
		{
			return ((StyleElement)
			    elements[index]).ToString();
		}
	}
}
