/*
 * Compiles map style definitions into a flat binary program. Each StyleElement subclass yields a
 * text form and an opcode instruction whose operands are ints, with floats packed as raw bits. A
 * concrete StyleCompiler subclass supplies error and warning reporting. It collects initialization
 * instructions in mainInstructions, and after ResetBuffer it collects later instructions in a
 * separate list. WriteBinary calls Assemble, which joins both lists, lays out offsets, resolves
 * jump targets and serializes the instructions into a value list. WriteBinary then writes a
 * header, the code values and the string table to the stream.
 */
namespace NativeInterop
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;
    using Zennetia.SyraLor;
    using Zennetia.SyraLor.Compiler.Assembler;

    /// <summary>
    /// Defines a pen from an id, a width and a color, and emits it as a createPen instruction.
    /// </summary>
    internal class PenCommand : StyleElement
    {
        public int PenId;
        public float Width;
        public int Color;

        public PenCommand()
        {
        }

        public override string ToString()
        {
            return string.Format("PEN:{0},{1},{2}", this.PenId, this.Width, this.Color);
        }

        /// <summary>
        /// The width goes through StyleElement.FloatBits so it fits among the int operands, giving
        /// the order id, width bits, color.
        /// </summary>
        public override StyleInstruction ToInstruction()
        {
            return new OpInstruction(OpCodes.createPen, new int[] { this.PenId, StyleElement.FloatBits(this.Width), this.Color });
        }
    }

    /// <summary>
    /// Has the same fields and operand layout as PenCommand, but emits createPenMapped and prints
    /// with a PEN_MAPPED prefix.
    /// </summary>
    internal class MappedPenCommand : StyleElement
    {
        public int PenId;
        public float Width;
        public int Color;

        public MappedPenCommand()
        {
        }

        public override string ToString()
        {
            return string.Format("PEN_MAPPED:{0},{1},{2}", this.PenId, this.Width, this.Color);
        }

        public override StyleInstruction ToInstruction()
        {
            return new OpInstruction(OpCodes.createPenMapped, new int[] { this.PenId, StyleElement.FloatBits(this.Width), this.Color });
        }
    }

    /// <summary>
    /// The base compiler for style programs; subclasses supply ReportError and ReportWarning, which
    /// the parsing helpers use to report bad input while still returning a fallback value.
    /// </summary>
    internal abstract class StyleCompiler
    {
        public bool IsEnabled;
        public bool EmitLineNumbers;
        public float Scale;
        /// <summary>
        /// Points at the list that AddOp and AddInstruction append to: mainInstructions at first,
        /// then a fresh list after ResetBuffer.
        /// </summary>
        public ArrayList Instructions;
        /// <summary>
        /// The largest value ever passed to RaiseMaximum, which includes every line number assigned
        /// through CurrentLine.
        /// </summary>
        internal int Maximum;
        private SymbolTable symbolTable;
        public ParseContext context;
        private int currentLine;
        private StringSymbolTable instructionBuffer;
        private int maxLineNumber;
        private int labelCounter;
        public StyleElement EmptyCommand = new StyleElement();
        public ArrayList mainInstructions = new ArrayList();
        public Hashtable stringIndexes = new Hashtable();
        public Hashtable nameIndexes = new Hashtable();
        public StringTableWriter stringWriter = new StringTableWriter();
        public SymbolTable styleTable = new SymbolTable(1);
        internal List<StrokeOptions> strokes = new List<StrokeOptions>();
        /// <summary>
        /// Maps a variable id to the type name first assigned to it, so that later assignments can
        /// be checked against that type.
        /// </summary>
        private Hashtable variableTypes = new Hashtable();
        private ArrayList lineNumberInstructions = new ArrayList();

        protected StyleCompiler()
        {
            this.Instructions = this.mainInstructions;
            this.context = new ParseContext();
        }

        public abstract void ReportError(string format, params object[] args);
        public abstract void ReportWarning(string format, params object[] args);
        /// <summary>
        /// Reinterprets the IEEE bits of the float as an int, with no numeric conversion; for
        /// example 1.0f becomes 0x3F800000. Both calls use machine byte order, so the bits survive
        /// the round trip.
        /// </summary>
        public static int FloatToBits(float value)
        {
            return BitConverter.ToInt32(BitConverter.GetBytes(value), 0);
        }

        /// <summary>
        /// Does nothing unless EmitLineNumbers is set. Otherwise it emits a lineNo op and raises
        /// maxLineNumber, which WriteBinary stores in the header.
        /// </summary>
        protected void EmitLineNumber(int lineNumber)
        {
            if (this.EmitLineNumbers)
            {
                OpInstruction item = new OpInstruction(OpCodes.lineNo, new int[] { lineNumber });
                this.lineNumberInstructions.Add(item);
                this.Instructions.Add(item);
                this.maxLineNumber = Math.Max(lineNumber, this.maxLineNumber);
            }
        }

        protected void AddOp(OpCodes opCode, params object[] operands)
        {
            this.Instructions.Add(new OpInstruction(opCode, operands));
        }

        /// <summary>
        /// Starts a separate instruction list for the code that follows. Assemble later appends
        /// that list after mainInstructions and an initDone marker. The instruction buffer that
        /// CheckVariableType reads is built over mainInstructions here, so ResetBuffer must run
        /// before InstructionBuffer is used.
        /// </summary>
        protected void ResetBuffer()
        {
            this.Instructions = new ArrayList();
            this.instructionBuffer = new StringSymbolTable(this.mainInstructions);
        }

        /// <summary>
        /// Reads the symbolTable field directly, so the StringTable property must have created it
        /// first. If the same string text is registered twice, the later index replaces the earlier
        /// one.
        /// </summary>
        protected void RegisterString(int index)
        {
            string entry = (string) this.symbolTable.Strings[index];
            this.stringIndexes[entry] = index;
        }

        /// <summary>
        /// Skips every character that is not a hex digit and pairs the digits that remain, high
        /// nibble first. For example "1f 2A" adds 0x1F and 0x2A. A trailing unpaired digit is
        /// dropped, so "abc" adds only 0xAB.
        /// </summary>
        protected void ReadHexBytes(ArrayList bytes, string text)
        {
            int digitsRead = 0;
            int currentByte = 0;
            for (int i = 0; i < text.Length; i++)
            {
                int digit = this.HexDigitValue(text[i]);
                if (digit >= 0)
                {
                    currentByte = currentByte << 4;
                    currentByte |= digit;
                    if (digitsRead == 1)
                    {
                        bytes.Add((byte) currentByte);
                        currentByte = 0;
                        digitsRead = 0;
                    }
                    else
                    {
                        digitsRead++;
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the first two characters, so the text needs at least two; any characters
        /// after them are ignored.
        /// </summary>
        protected byte ParseHexByte(string text)
        {
            int value = (this.HexDigitValue(text[0]) << 4) | this.HexDigitValue(text[1]);
            return (byte) value;
        }

        protected void RaiseMaximum(int value)
        {
            this.Maximum = Math.Max(value, this.Maximum);
        }

        internal int CurrentLine
        {
            get
            {
                return this.currentLine;
            }
            // Assigning a line also raises Maximum, so Maximum tracks the highest line seen.
            set
            {
                this.RaiseMaximum(value);
                this.currentLine = value;
            }
        }

        /// <summary>
        /// The width is truncated to an int, so 2.7 is stored as 2.
        /// </summary>
        protected void AddStroke(int first, int second, float width, RenderMode mode)
        {
            this.strokes.Add(new StrokeOptions(first, second, (int) width, mode));
        }

        protected void AddInstruction(StyleInstruction instruction)
        {
            this.Instructions.Add(instruction);
        }

        protected void AddInstruction(OpCodes opCode, params int[] operands)
        {
            this.Instructions.Add(new OpInstruction(opCode, operands));
        }

        /// <summary>
        /// Returns the digit value for 0-9, a-f or A-F, and -1 for any other character;
        /// ReadHexBytes uses -1 to skip separators.
        /// </summary>
        protected int HexDigitValue(char digit)
        {
            if ((digit >= '0') && (digit <= '9'))
            {
                return (digit - '0');
            }
            if ((digit >= 'a') && (digit <= 'f'))
            {
                return ((digit - 'a') + 10);
            }
            if ((digit >= 'A') && (digit <= 'F'))
            {
                return ((digit - 'A') + 10);
            }
            return -1;
        }

        /// <summary>
        /// A source of 0 is always accepted. A negative source is another variable, whose recorded
        /// type is used. A positive source is an entry in the instruction buffer, whose type is the
        /// text before the first colon; for example "PEN:1,2,3" gives "PEN". A variable with no
        /// recorded type takes the source type. A variable that already has a type fails with an
        /// error when the two types differ.
        /// </summary>
        protected bool CheckVariableType(int variable, int source)
        {
            if (source == 0)
            {
                return true;
            }
            string sourceType;
            if (source < 0)
            {
                sourceType = (string) this.variableTypes[source];
            }
            else
            {
                sourceType = this.InstructionBuffer.GetText(source).Split(new char[] { ':' })[0];
            }
            if (this.variableTypes[variable] != null)
            {
                string variableType = (string) this.variableTypes[variable];
                if (variableType != sourceType)
                {
                    this.ReportError("Can not set from object type '{0}' to '{1}'", new object[] { variableType, sourceType });
                    return false;
                }
            }
            else
            {
                this.variableTypes[variable] = sourceType;
            }
            return true;
        }

        /// <summary>
        /// A variable with no recorded type passes this check, and nothing is recorded for it,
        /// unlike the overload above.
        /// </summary>
        protected bool CheckVariableType(int variable, string typeName)
        {
            string variableType = (string) this.variableTypes[variable];
            if ((typeName != variableType) && (variableType != null))
            {
                this.ReportError("Variable is a '{0}': Expected a '{1}'", new object[] { variableType, typeName });
                return false;
            }
            return true;
        }

        /// <summary>
        /// Expects "TypeName:Member". It searches the loaded assemblies for the first type with
        /// that name, ignoring case, and parses the member case-insensitively as an enum value. Any
        /// exception leaves the search at once, so later assemblies are not tried. A missing colon,
        /// an unknown member or a non-enum type all end in the error and a result of 0.
        /// </summary>
        protected int ParseConstant(string constant)
        {
            try
            {
                string[] parts = constant.Split(new char[] { ':' });
                foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
                {
                    Type type = assembly.GetType(parts[0], false, true);
                    if (type != null)
                    {
                        return (int) Enum.Parse(type, parts[1], true);
                    }
                }
            }
            catch
            {
            }
            this.ReportError("Constant Value '{0}' not found", new object[] { constant });
            return 0;
        }

        /// <summary>
        /// Removes spaces before the case-insensitive enum lookup, so "united kingdom" would be
        /// looked up as "unitedkingdom". An unknown name reports an error and returns 0.
        /// </summary>
        protected int ParseCountry(string country)
        {
            try
            {
                string[] words = country.Split(new char[] { ' ' });
                string name = "";
                foreach (string word in words)
                {
                    name = name + word.Trim();
                }
                return (int) Enum.Parse(typeof(Country), name, true);
            }
            catch
            {
                this.ReportError("Country '{0}' Unknown", new object[] { country });
                return 0;
            }
        }

        /// <summary>
        /// Each call yields a new name from the post-incremented counter: parser_lab_0, then
        /// parser_lab_1, and so on.
        /// </summary>
        protected string NextLabelName()
        {
            return string.Format("parser_lab_{0}", this.labelCounter++);
        }

        /// <summary>
        /// Needs a seekable stream, because the code size is patched in after the code is written.
        /// Each call runs Assemble, which appends instructions again.
        /// </summary>
        public void WriteBinary(Stream stream)
        {
            ArrayList output = new ArrayList();
            this.Assemble(output);
            // The header holds six 4-byte ints: the string count, style count, buffer count, code
            // size, string writer count and highest line number.
            byte[] stringCountBytes = BitConverter.GetBytes(this.StringTable.Count);
            stream.Write(stringCountBytes, 0, 4);
            byte[] styleCountBytes = BitConverter.GetBytes(this.styleTable.Count);
            stream.Write(styleCountBytes, 0, 4);
            byte[] bufferCountBytes = BitConverter.GetBytes(this.InstructionBuffer.Count);
            stream.Write(bufferCountBytes, 0, 4);
            stream.Flush();
            long codeSizePosition = stream.Position;
            // This is a placeholder that assumes 4 bytes per value; it is overwritten below with
            // the actual byte count, because doubles take 8 bytes.
            byte[] codeSizeBytes = BitConverter.GetBytes(output.Count * 4);
            stream.Write(codeSizeBytes, 0, 4);
            byte[] stringWriterCountBytes = BitConverter.GetBytes(this.stringWriter.Count);
            stream.Write(stringWriterCountBytes, 0, 4);
            byte[] maxLineNumberBytes = BitConverter.GetBytes(this.maxLineNumber);
            stream.Write(maxLineNumberBytes, 0, 4);
            stream.Flush();
            long codeStart = stream.Position;
            // Doubles are written as 8 bytes, and ints and floats as 4 bytes each. Any other value
            // type in the output stops the write with an exception.
            for (int i = 0; i < output.Count; i++)
            {
                if (output[i] is double)
                {
                    stream.Write(BitConverter.GetBytes((double) output[i]), 0, 8);
                }
                else if (output[i] is int)
                {
                    stream.Write(BitConverter.GetBytes((int) output[i]), 0, 4);
                }
                else
                {
                    if (!(output[i] is float))
                    {
                        throw new Exception("Cam file parser broken");
                    }
                    stream.Write(BitConverter.GetBytes((float) output[i]), 0, 4);
                }
            }
            stream.Flush();
            long codeLength = stream.Position - codeStart;
            stream.Seek(codeSizePosition, SeekOrigin.Begin);
            // codeLength is a long, but only its first four bytes are written. On a little-endian
            // machine these are the low 32 bits, which fits the 4-byte slot as long as the code is
            // under 2 GB.
            stream.Write(BitConverter.GetBytes(codeLength), 0, 4);
            // Returns to the end so that the string table follows the code.
            stream.Seek(0L, SeekOrigin.End);
            this.stringWriter.WriteBinary(stream);
        }

        /// <summary>
        /// Appends end to the current list, then builds the full program as mainInstructions,
        /// initDone and the buffered instructions. Offsets are counted in output slots, because
        /// each Size equals the number of values its Write adds.
        /// </summary>
        public void Assemble(ArrayList output)
        {
            int offset = 0;
            bool changed;
            this.AddInstruction(OpCodes.end, new int[0]);
            this.mainInstructions.Add(new OpInstruction(OpCodes.initDone, new int[0]));
            this.mainInstructions.AddRange(this.Instructions);
            this.Instructions = this.mainInstructions;
            // Repeats layout and jump resolution while any instruction's TryResolve reports a
            // change, so offsets are recomputed after each change.
            do
            {
                offset = 0;
                int index = 0;
                while (index < this.Instructions.Count)
                {
                    StyleInstruction instruction = this.Instructions[index] as StyleInstruction;
                    instruction.Offset = offset;
                    offset += instruction.Size;
                    index++;
                }
                index = 0;
                while (index < this.Instructions.Count)
                {
                    StyleInstruction instruction = this.Instructions[index] as StyleInstruction;
                    if (instruction is JumpInstruction)
                    {
                        bool found = false;
                        JumpInstruction jumpInstruction = instruction as JumpInstruction;
                        // A positive RelativeCount selects the Nth label after the jump. For
                        // example, a count of 2 with labels at index+3 and index+5 takes the
                        // offset of the label at index+5.
                        if (jumpInstruction.target.RelativeCount > 0f)
                        {
                            float remaining = jumpInstruction.target.RelativeCount;
                            for (int k = index + 1; k < this.Instructions.Count; k++)
                            {
                                StyleInstruction label = this.Instructions[k] as StyleInstruction;
                                if (label is LabelInstruction)
                                {
                                    // A local copy of RelativeCount is decremented, so a later
                                    // pass of the loop resolves the same jump again.
                                    remaining--;
                                    if (remaining == 0f)
                                    {
                                        jumpInstruction.target.Address = label.Offset;
                                        found = true;
                                        break;
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Otherwise the label is matched by name, searching forward from the
                            // jump only, so a label placed before its jump is never found.
                            for (int k = index + 1; k < this.Instructions.Count; k++)
                            {
                                StyleInstruction label = this.Instructions[k] as StyleInstruction;
                                if ((label is LabelInstruction) && (jumpInstruction.target.LabelName == ((LabelInstruction) label).Name))
                                {
                                    jumpInstruction.target.Address = label.Offset;
                                    found = true;
                                    break;
                                }
                            }
                        }
                        // An unresolved jump is reported again on every pass of the loop.
                        if (!found)
                        {
                            this.ReportError("Jumptarget {0} was not found", new object[] { jumpInstruction.target.LabelName });
                        }
                    }
                    index++;
                }
                changed = false;
                index = 0;
                while (index < this.Instructions.Count)
                {
                    StyleInstruction instruction = this.Instructions[index] as StyleInstruction;
                    changed |= instruction.TryResolve();
                    index++;
                }
            }
            while (changed);
            // Serializes every instruction, in program order, into output through the tracker;
            // WriteBinary then writes that output as the code section.
            InstructionChainTracker tracker = new InstructionChainTracker(output);
            foreach (StyleInstruction instruction in this.Instructions)
            {
                tracker.Track(instruction);
            }
        }

        private void InternParameterKey(string key)
        {
            this.symbolTable.Intern(key);
        }

        /// <summary>
        /// Creates the table on first access and interns each entry of MapStyle.ParameterKeys
        /// before returning it.
        /// </summary>
        public SymbolTable StringTable
        {
            get
            {
                if (this.symbolTable == null)
                {
                    this.symbolTable = new SymbolTable(0);
                    MapStyle.ParameterKeys.ForEach(new Action<string>(this.InternParameterKey));
                }
                return this.symbolTable;
            }
        }

        protected StringSymbolTable InstructionBuffer
        {
            get
            {
                return this.instructionBuffer;
            }
        }
    }

    /// <summary>
    /// An instruction that writes four values per entry in Offsets.
    /// </summary>
    internal class JumpTable : StyleInstruction
    {
        public int BlockId;
        public ArrayList Offsets;
        public int Flags;

        public JumpTable()
        {
        }

        /// <summary>
        /// Creates Offsets with a single 0 entry when it is null, so an empty table still takes 4
        /// slots. Assemble reads Size before Write, so Write finds Offsets set. For example, 3
        /// offsets give a size of 12.
        /// </summary>
        public override int Size
        {
            get
            {
                if (this.Offsets == null)
                {
                    this.Offsets = new ArrayList();
                    this.Offsets.Add(0);
                }
                int intsPerOffset = 4;
                return (this.Offsets.Count * intsPerOffset);
            }
        }

        /// <summary>
        /// Each entry writes the values 12, the offset, BlockId and Flags, which matches the four
        /// slots counted in Size.
        /// </summary>
        public override void Write(ArrayList output)
        {
            foreach (int offset in this.Offsets)
            {
                output.Add(12);
                output.Add(offset);
                output.Add(this.BlockId);
                output.Add(this.Flags);
            }
        }
    }

    /// <summary>
    /// Takes two output slots: the value 70 followed by ReferenceId.
    /// </summary>
    internal class StyleReference : StyleInstruction
    {
        public int ReferenceId;

        public StyleReference()
        {
        }

        public override int Size
        {
            get
            {
                return 2;
            }
        }

        public override void Write(ArrayList output)
        {
            output.Add(70);
            output.Add(this.ReferenceId);
        }
    }

    /// <summary>
    /// Defines a box symbol; the width and height are passed as float bits, after the X and Y ints.
    /// </summary>
    internal class BoxSymbolCommand : StyleElement
    {
        public int X;
        public int Y;
        public float BoxWidth;
        public float BoxHeight;

        public BoxSymbolCommand()
        {
        }

        public override string ToString()
        {
            return string.Format("SYMBOL:BOX:{0},{1},{2},{3}", new object[] { this.X, this.Y, this.BoxWidth, this.BoxHeight });
        }

        public override StyleInstruction ToInstruction()
        {
            return new OpInstruction(OpCodes.createShieldBox, new int[] { this.X, this.Y, StyleElement.FloatBits(this.BoxWidth), StyleElement.FloatBits(this.BoxHeight) });
        }
    }

    /// <summary>
    /// Maps road classes to shields, with each entry stored as an int triple of road class, shield
    /// id and value.
    /// </summary>
    internal class ShieldMapCommand : StyleElement
    {
        public ArrayList Entries = new ArrayList();

        public ShieldMapCommand()
        {
        }

        public void AddEntry(RoadClass roadClass, int shieldId, int value)
        {
            this.Entries.Add(new int[] { (int) roadClass, shieldId, value });
        }

        /// <summary>
        /// Appends each triple in brackets; for example, two entries give
        /// "SHIELD:MAP:[1,5,0][2,6,1]".
        /// </summary>
        public override string ToString()
        {
            string text = "SHIELD:MAP:";
            foreach (int[] entry in this.Entries)
            {
                text = text + string.Format("[{0},{1},{2}]", entry[0], entry[1], entry[2]);
            }
            return text;
        }

        /// <summary>
        /// Passes the entry list to a JumpTableInstruction under the createShieldMap opcode.
        /// </summary>
        public override StyleInstruction ToInstruction()
        {
            return new JumpTableInstruction(OpCodes.createShieldMap, this.Entries);
        }
    }

    /// <summary>
    /// Defines a shield by id, kind and size. ToString prints the id, kind and width only, while
    /// the instruction also carries Height.
    /// </summary>
    internal class ShieldCommand : StyleElement
    {
        public int Id;
        public int Width;
        public int Height;
        public ShieldKind Kind;

        public ShieldCommand()
        {
        }

        public override string ToString()
        {
            return string.Format("SHIELD:{0},{1},{2}", (int) this.Id, (int) this.Kind, (int) this.Width);
        }

        public override StyleInstruction ToInstruction()
        {
            return new OpInstruction(OpCodes.createShield, new int[] { this.Id, (int) this.Kind, this.Width, this.Height });
        }

        /// <summary>
        /// Members take the default values 0 to 3, and ToInstruction sends them as the kind operand
        /// after casting to int.
        /// </summary>
        public enum ShieldKind
        {
            First,
            Second,
            Third,
            Fourth
        }
    }
}
