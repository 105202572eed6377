using System;
using System.Collections;
using Zennetia.SyraLor.Compiler.Assembler;

namespace NativeInterop
{
	/// <summary>
	/// One instruction of compiled style code. Offset is its position in words, set by the
	/// assembler; Size is the number of words Write emits.
	/// </summary>
	internal abstract class StyleInstruction
	{
		public OpCodes OpCode;
		public int Offset;

		public abstract int Size { get; }

		public abstract void Write(ArrayList output);

		/// <summary>
		/// Fixes up anything that depends on the final offsets; returns true when the instruction
		/// changed so that the layout must be computed again.
		/// </summary>
		public virtual bool TryResolve()
		{
			return false;
		}

		/// <summary>
		/// Called by the chain tracker when this instruction ends a chain of instructions that must
		/// come last, or is followed by another instruction.
		/// </summary>
		public virtual void MarkBoundary()
		{
			EnsureAtEnd();
		}

		/// <summary>
		/// Instructions that must stand at the end of the code throw here.
		/// </summary>
		public virtual void EnsureAtEnd()
		{
		}
	}

	/// <summary>
	/// An opcode followed by its operands, one word each.
	/// </summary>
	internal class OpInstruction : StyleInstruction
	{
		readonly object[] operands;

		public OpInstruction(OpCodes opCode, params int[] operands)
		{
			OpCode = opCode;
			this.operands = new object[operands.Length];
			for (int i = 0; i < operands.Length; i++) this.operands[i] = operands[i];
		}

		public OpInstruction(OpCodes opCode, params object[] operands)
		{
			OpCode = opCode;
			this.operands = operands;
		}

		public override int Size
		{
			get { return 1 + operands.Length; }
		}

		public override void Write(ArrayList output)
		{
			output.Add((int)OpCode);
			foreach (object operand in operands)
			{
				if (operand is float) output.Add(StyleElement.FloatBits((float)operand));
				else if (operand is double) output.Add(StyleElement.FloatBits((float)(double)operand));
				else output.Add(Convert.ToInt32(operand));
			}
		}
	}

	/// <summary>
	/// A jump target; it takes no space in the code.
	/// </summary>
	internal class LabelInstruction : StyleInstruction
	{
		public readonly string Name;

		public LabelInstruction(string name)
		{
			Name = name;
		}

		public override int Size
		{
			get { return 0; }
		}

		public override void Write(ArrayList output)
		{
		}
	}

	/// <summary>
	/// Strings placed inline in the code: the character count, then the UTF-16 characters two to
	/// a word.
	/// </summary>
	internal static class InstructionBuffer
	{
		public static int SizeOf(string text)
		{
			return 1 + (text.Length + 1) / 2;
		}

		public static void Write(ArrayList output, string text)
		{
			output.Add(text.Length);
			for (int i = 0; i < text.Length; i += 2)
			{
				int low = text[i];
				int high = i + 1 < text.Length ? text[i + 1] : 0;
				output.Add(low | (high << 16));
			}
		}
	}
}
