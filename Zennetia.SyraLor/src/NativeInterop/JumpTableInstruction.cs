using System;
using System.Collections;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Compiler;
using Zennetia.SyraLor.Compiler.Assembler;

namespace NativeInterop
{
	internal class JumpTableInstruction : StyleInstruction
	{
	    public JumpTableInstruction(Zennetia.SyraLor.Compiler.Assembler.OpCodes opCode, System.Collections.ArrayList table)
		{

			base.OpCode = opCode;
			jumpTable = table;

		}
		private ArrayList jumpTable;
		public override void Write(ArrayList output)
		{

			output.Add((int)OpCode);
			output.Add(jumpTable.Count);

			// Rows may differ in length; only the row count is written, not each row's width.
			foreach (int[] row in jumpTable)
			{
				foreach (int value in row)
				{
					output.Add(value);
				}
			}

		}
		public override int Size
		{
			get
			{

				// Two words for the opcode and the row count, then one per value, matching
				// Write; e.g. two rows of three values give 8.
				int size = 2;
				foreach (int[] row in jumpTable)
				{
					foreach (int value in row)
					{
						size++;
					}
				}
				return size;
			}
		}
	}
}
