/*
 * Turns style elements (colors, color maps, dot symbols, fonts, labels) into StyleInstructions,
 * and each instruction serializes itself as int words appended to an ArrayList. Jump instructions
 * carry a JumpTarget whose Address must be set before TryResolve or Write, because both compute
 * the written offset from it. ComparisonJump picks a conditional jump opcode from a comparison
 * string and a direction. InstructionChainTracker writes instructions in order and marks
 * boundaries where the order of overlayLayer and end opcodes steps backwards.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;

using Zennetia.SyraLor.Compiler;
using Zennetia.SyraLor.Compiler.Assembler;

using Zennetia.SyraLor;

namespace NativeInterop
{
	class ComparisonJump : JumpInstruction		// if / While / etc
	{
		public String sourceLabel, targetLabel;
		public String comparison = "!=";
		private JumpInstruction wrappedJump;
		
		/// <summary>
		/// The jump's own target is the source label; targetName is only stored for the helper
		/// methods that emit a jump or label for it.
		/// </summary>
		public ComparisonJump(String sourceName, String targetName)
		{
			target.LabelName = sourceName;
			sourceLabel = sourceName;
			targetLabel = targetName;
		}
		
		/// <summary>
		/// Reuses the other jump's target label, so both jumps can be paired with the same
		/// destination.
		/// </summary>
		public ComparisonJump(String sourceName, ComparisonJump other)
		{
			target.LabelName = sourceName;
			targetLabel = other.targetLabel;
			sourceLabel = sourceName;
		}

		/// <summary>
		/// Each call replaces wrappedJump, so only the most recently created jump, from this method
		/// or CreateJumpTo, stays referenced.
		/// </summary>
		public StyleInstruction CreateTargetJump()
		{
			wrappedJump = new JumpInstruction();
			wrappedJump.target.LabelName = targetLabel;
			return wrappedJump;
		}	
		
		public StyleInstruction CreateTargetReference()
		{
			return new LabelInstruction(targetLabel);
		}
		
		public StyleInstruction CreateSourceReference()
		{
			return new LabelInstruction(sourceLabel);
		}
		
		public StyleInstruction CreateJumpTo(String labelName)
		{
			wrappedJump = new JumpInstruction();
			wrappedJump.target.LabelName = labelName;
			return wrappedJump;
		}
		
		public bool IsNegated;
		public bool IsForward;

		/// <summary>
		/// When IsForward is true the opcode jumps if the comparison holds; otherwise the opposite
		/// test is chosen, so the jump is taken when the comparison fails. Example: "&lt;" with
		/// IsForward false gives jumpge_f. Only "&lt;=&lt;" uses two values, which makes Size 5
		/// instead of 4.
		/// </summary>
		public void ResolveOpCode()
		{
			int valueCount = 1;
			if(IsForward)
			{
				switch(comparison)
				{
					case ( "<=<" ):
						OpCode = OpCodes.jumpb_f;
						valueCount = 2;
						break;
					case ( ">" ):
						OpCode = OpCodes.jumpg_f;
						break;
					case ( "<" ):
						OpCode = OpCodes.jumpl_f;
						break;
					case ( "<=" ):
						OpCode = OpCodes.jumple_f;
						break;
					case ( ">=" ):
						OpCode = OpCodes.jumpge_f;
						break;
					case ( "==" ):
						OpCode = OpCodes.jumpe_f;
						break;
					case ( "!=" ):
						OpCode = OpCodes.jumpne_f;
						break;
				}
			}
			else
			{
				switch(comparison)
				{
					case ( "<=<" ):
						OpCode = OpCodes.jumpnb_f;
						valueCount = 2;
						break;
					case ( ">" ):
						OpCode = OpCodes.jumple_f;
						break;
					case ( "<" ):
						OpCode = OpCodes.jumpge_f;
						break;
					case ( "<=" ):
						OpCode = OpCodes.jumpg_f;
						break;
					case ( ">=" ):
						OpCode = OpCodes.jumpl_f;
						break;
					case ( "==" ):
						OpCode = OpCodes.jumpne_f;
						break;
					case ( "!=" ):
						OpCode = OpCodes.jumpe_f;
						break;
				}				
			}

			// An unmatched comparison leaves OpCode as it was, and valueCount stays 1.
			SetTarget(OpCode, valueCount);

		}
					
	}
	

// =========================================================================
	
	
	class IntArrayInstruction : StyleInstruction
	{
		public IntArrayInstruction(OpCodes opCode, ArrayList values)
		{
			OpCode = opCode;
			this.values = values;
		}
		
		ArrayList values;
		
		/// <summary>
		/// Layout is opcode, count, then each value, matching Size. Every element of values must be
		/// an int, or the foreach cast throws.
		/// </summary>
		public override void Write(ArrayList output)
		{

			output.Add((int)OpCode);
			output.Add(values.Count);
			foreach(int c in values)
			{
				output.Add(c);
			}
		}
		
		public override int Size
		{
			get {
				return 2 + values.Count;
			}
		}
		
	}
	
	class IconInstruction : StyleInstruction
	{
		public IconInstruction(IconDefinition icon)
		{
			this.icon = icon;
		}
		
		IconDefinition icon;
		
		/// <summary>
		/// The 4 counts the words written after the name: the literal 38, both anchor floats and
		/// the flags.
		/// </summary>
		public override int Size
		{
			get {
				return 4 + InstructionBuffer.SizeOf(icon.Name);
			}
		}
		
		public override void Write(ArrayList output)
		{
			InstructionBuffer.Write(output, icon.Name);
			output.Add(38);
			output.Add(StyleElement.FloatBits(icon.AnchorX));
			output.Add(StyleElement.FloatBits(icon.AnchorY));
			output.Add(icon.Flags);
			
		}
		
	}
	
	/// <summary>
	/// A jump is laid out as opcode and relative offset, followed by float operands when ValueCount
	/// is above zero.
	/// </summary>
	class JumpInstruction : StyleInstruction
	{
		public float FirstValue, SecondValue, ThirdValue;
		
		public int ValueCount;
		private bool isRemoved;
		
		public JumpInstruction()
		{
			OpCode = OpCodes.jump;
		}
		
		public void SetTarget(OpCodes opCode, int valueCount)
		{
			ValueCount = valueCount;
			OpCode = opCode;
		}
		
		/// <summary>
		/// These counts match Write. With ValueCount 1 it writes opcode, offset, FirstValue and
		/// SecondValue, which is 4 = 3 + 1. With 2 it also writes ThirdValue, which is 5. A removed
		/// jump takes no space.
		/// </summary>
		public override int Size
		{
			get {
				if(isRemoved)
					return 0;
				
				if(ValueCount == 0)
				{
					return 2;
				}
				else
				{
					return 3 +  ValueCount;
				}
			}
		}
		
		public int ToBits(float value)
		{
			return BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
		}
		
		public JumpTarget target = new JumpTarget();
		
		/// <summary>
		/// Returns true only on the call that removes the jump. After that, Size is 0, Write emits
		/// nothing, and every later call returns false.
		/// </summary>
		public override bool TryResolve()
		{
			if(isRemoved) return false;
			
			// Offset is measured from the word after the opcode, i.e. relative to Offset + 1; an
			// offset of -1 would point back at the opcode itself.
			int jumpOffset = (target.Address - (Offset + 1));
			
			// A jump whose target is the instruction right after it is dropped: offset + 1 equal
			// to Size means the target lies exactly at Offset + Size. Example: a plain jump at 10
			// of size 2 targeting 12 gives offset 1, so 1 + 1 == 2 and it is removed.
			if(jumpOffset + 1 == Size)
			{
				isRemoved = true;
				return true;
			}
			return false;
		}

		public override void Write(ArrayList output)
		{
			if(isRemoved)
				return;
			
			// Computed again here from the same formula, so the Offset and target Address at write
			// time decide the emitted value.
			int jumpOffset = (target.Address - (Offset + 1));
			
			output.Add((int)OpCode);
			output.Add(jumpOffset);
			
			if(ValueCount > 0)
			{
				output.Add(ToBits(FirstValue));
				output.Add(ToBits(SecondValue));
			}
			if(ValueCount > 1)
			{
				output.Add(ToBits(ThirdValue));
			}
		}
	}
	
	
// =========================================================================
	
	class ColorElement : StyleElement
	{
		public int Red, Blue, Green;
		public int ParamIndex = -1;
		public int Alpha = 255;
		
		
		public override String ToString()
		{
			if(ParamIndex != -1)
			{
				return String.Format("COLOR:{0}", ParamIndex);
			}
			else
			{
				return String.Format("COLOR:{0},{1},{2},{3}", Red, Blue, Green, Alpha);
			}
		}
		
		public override StyleInstruction ToInstruction()
		{			
			// ParamIndex -1 means a literal color; any other value refers to a parameter by index.
			if(ParamIndex == -1)
			{
				int color = 0;
				try
				{
					// Packs the channels as ARGB. Example: Alpha 0, Red 1, Green 2, Blue 3 gives
					// 0x00010203. Alpha of 128 or more sets the sign bit, so the result is
					// negative.
					color = (Alpha << 24) + (Red << 16) + (Green << 8) + Blue;
				}
				catch
				{
				}
				
				return new OpInstruction(OpCodes.createColor, color);
			}
			
			return new OpInstruction(OpCodes.createColorParam, ParamIndex);
		}
	}
	
	
	class ColorMapElement : StyleElement
	{
		private ArrayList entries = new ArrayList();
		
		/// <summary>
		/// Each entry is four ints: a kind tag (0 for a plain key and value, 1 for a range with a
		/// limit), the road class, the key, and the value or limit.
		/// </summary>
		public void AddEntry(RoadClass roadClass, int key, int value)
		{
			entries.Add(new int[] { 0, (int)roadClass, key, value });
		}
		
		public void AddRangeEntry(RoadClass roadClass, int key, int limit)
		{
			entries.Add(new int[] { 1, (int)roadClass, key, limit });
		}
		
		public override string ToString()
		{
			String str = "COLORMAP:";
			foreach(int[] i in entries)
			{
				str += String.Format("[{0},{1},{2},{3}]", i[0], i[1], i[2], i[3]);
			}
			return str;
		}
		
		public override StyleInstruction ToInstruction()
		{
			return new JumpTableInstruction(OpCodes.createColorMap, entries);
		}
	}
	
	class DotSymbolElement : StyleElement
	{
		public float Radius;
		public int Color, Priority;
		public bool Filled;
		
		public override String ToString()
		{
			return String.Format("SYMBOL:DOT:{0},{1},{2},{3}", Radius, Color, Priority, Filled);
		}
		
		public override StyleInstruction ToInstruction()
		{		
			// The radius is passed as its raw float bits and Filled as 1 or 0, so every operand is
			// an int word.
			return new OpInstruction(OpCodes.createSymbolDot, FloatBits(Radius), Color, Priority, Filled ? 1 : 0);
			
		}
	}
	
	class StyleElement
	{
		public bool IsEnabled;
		
		public StyleElement()
		{
		}
		
		public StyleElement(bool enabled)
		{
			IsEnabled = enabled;
		}

		/// <summary>
		/// Returns null unless a subclass overrides it.
		/// </summary>
		public virtual StyleInstruction ToInstruction()
		{
			return null;
		}
		
		/// <summary>
		/// Reinterprets the IEEE 754 single-precision bits without converting the value. For
		/// example, 1.0f becomes 0x3F800000.
		/// </summary>
		public static int FloatBits(float value)
		{
			return  System.BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
		}

	}
	
	class InstructionChainTracker
	{
		private ArrayList output;
		private StyleInstruction previous;
		private int previousIndex = -1;
		
		public InstructionChainTracker(ArrayList output)
		{
			this.output = output;
		}
		
		private static List<OpCodes> chainOpCodes = new List<OpCodes>(new OpCodes[]
			{
				OpCodes.overlayLayer,
				OpCodes.end,
			}
		);
		
		/// <summary>
		/// The first word written is read as the opcode and looked up in chainOpCodes (overlayLayer
		/// 0, end 1, anything else -1). A drop in that index marks a boundary. If the current
		/// instruction is overlayLayer after end, the current one is marked. If a non-chain
		/// instruction follows a chain one, the previous instruction is marked. Instructions that
		/// write nothing are skipped and leave the tracked state unchanged.
		/// </summary>
		public void Track(StyleInstruction instruction)
		{
			int start = output.Count;
			instruction.Write(output);
			
			if(output.Count > start)
			{
				OpCodes opCode = (OpCodes)output[start];
				
				int index = chainOpCodes.IndexOf(opCode);
				// previousIndex starts at -1, so the first instruction can never trigger this.
				// When it is true, previousIndex is at least 0, so previous has already been set.
				if(index < previousIndex)
				{
					if(index >= 0) instruction.MarkBoundary();
					else previous.MarkBoundary();
				}
				
				previousIndex = index;
				
				previous = instruction;
				
			}
		}
	}
	
	class FontElement : StyleElement
	{
		public int FontId;
		public float Size;
		
		public bool IsBold;
		public bool IsItalic;
		public int Charset;
		
		public int Spacing;
		
		public override String ToString()
		{
			return String.Format("FONT:{0},{1},{2},{3},{4},{5}", FontId, IsItalic, IsBold, Size, Charset, Spacing);
		}
		
		public override StyleInstruction ToInstruction()
		{
			// Bold sets bit 1 and italic sets bit 2; Size is passed as raw float bits, like
			// FloatBits.
			int flags = 0;
			if(IsBold) flags |= 1;
			if(IsItalic) flags |= 2;
			
			int size = BitConverter.ToInt32( BitConverter.GetBytes(Size), 0);
			return new OpInstruction(OpCodes.createFont, FontId, flags, size, Charset, Spacing);		
		}
	}
	
	class JumpTarget
	{
		public int Address;
		public float RelativeCount;
		public String LabelName;
	}
	
	class LabelElement : StyleElement
	{
		public int LabelId;
		public float Padding = 5, MaxWidth = 100, MaxHeight = 50;
		public float Angle;
		public bool Flip;
		public bool Mirror;
		public bool Underline;
		public bool Outline;
		public int Priority;
		public Phase Alignment;
		public bool Clip, Shadow;
		public bool Wrap;
		public int OffsetX, OffsetY, Scale = 1;
		public bool Visible = true;
		
		public override String ToString()
		{
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
			builder.Append("LABEL:");
				
			foreach(object c in new Object[] 
			     {
			     	LabelId,
			     	Padding,
			     	MaxWidth,
			     	MaxHeight,
			     	Angle,					// Angle
			     	Flip,
			     	Mirror,
			     	Underline,
			     	Outline,
			     	Priority,
			     	Alignment,
			     	Clip,
			     	Wrap,
			     	Visible,
			     	OffsetX,
			     	OffsetY,
			     	Scale
			     }
			    )
			{
				builder.Append(c);
				builder.Append(",");
			}
					
			return builder.ToString();
		}
		
		public override StyleInstruction ToInstruction()
		{
			int flags = 0;
			// Phase1 adds no alignment bits, Phase2 to Phase4 set 4, 8 or 16, and any other value
			// also adds none. Example: Phase3 with Visible and Wrap set and the rest false gives 8
			// | 2048 | 4096 = 6152.
			switch(Alignment)
			{
				case (Phase.Phase2):
					flags |= 4; 
					break;
					
				case (Phase.Phase3):
					flags |= 8; 
					break;
					
				case (Phase.Phase4):
					flags |= 16; 
					break;
					
				case (Phase.Phase1):
					break;
			}
			
			flags |= Flip ? 32 : 0 ;
			flags |= Mirror ? 64 : 0 ;
			flags |= Clip ? 128 : 0 ;
			flags |= Shadow ? 256 : 0 ;
			flags |= Underline ? 512 : 0 ;
			flags |= Outline ? 1024 : 0 ;
			flags |= Visible ? 2048 : 0 ;
			flags |= Wrap ? 4096 : 0 ;
			
			// Operand order is fixed: id, padding, max width and max height as float bits, flags,
			// priority, angle bits, offsets and scale.
			return new OpInstruction(OpCodes.createLabel, LabelId, FloatBits(Padding),
			                                             FloatBits(MaxWidth), FloatBits(MaxHeight), flags, Priority, FloatBits(Angle), OffsetX, OffsetY, Scale);
			
		}
	}
	
	
	/// <summary>
	/// The fields are readonly, so a new instance is needed to change any stroke setting.
	/// </summary>
	class StrokeOptions		// Compiler state for drawmode
	{		
		public readonly int Width;
		public readonly int Height, Opacity;
		public readonly RenderMode Mode;
		
		public StrokeOptions(int width, int height, int opacity, RenderMode mode)
		{
			Width = width;
			Height = height;
			Opacity = opacity;
			Mode = mode;
		}
	}
	
	
}
