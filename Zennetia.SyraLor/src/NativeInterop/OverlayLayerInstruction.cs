using System.Collections;

using Zennetia.SyraLor;
using Zennetia.SyraLor.Exceptions;
using Zennetia.SyraLor.Compiler;
using Zennetia.SyraLor.Compiler.Assembler;

namespace NativeInterop
{
	internal class OverlayLayerInstruction : StyleInstruction
	{
		public OverlayLayerInstruction ()
		{
		}
		static OverlayLayerInstruction ()
		{
		}
		public int Operand1;
		public int Operand2;
		public int Operand3;
		public Zennetia.SyraLor.RenderMode Mode;
		public override int Size
		{
			get
			{

				return 5;
			}
		}

		/// <summary>
		/// Static, so order is checked across every overlay instruction serialized into the same
		/// output list; a new output list starts a fresh order check.
		/// </summary>
		private static Zennetia.SyraLor.RenderMode lastMode;
		private static ArrayList lastOutput;
		public override void Write(ArrayList output)
		{

			// Equal modes are allowed; only a decrease is rejected.
			if (output == lastOutput && lastMode > Mode)
			{
				throw new InvalidCamFileException("OVERLAY LAYER statements must appear in RenderMode order");
			}

			lastOutput = output;
			lastMode = Mode;

			output.Add(71);
			output.Add(Operand1);
			output.Add(Operand2);
			output.Add(Operand3);
			output.Add((int)Mode);
		}
		/// <summary>
		/// Any statement following an overlay layer makes this throw.
		/// </summary>
		public override void EnsureAtEnd()
		{

			throw new InvalidCamFileException("OVERLAY LAYER statements must appear at the end of the cam file");
		}
	}
}
