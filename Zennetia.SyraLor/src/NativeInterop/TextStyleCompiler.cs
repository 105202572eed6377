using System;
using System.Collections;
using System.Globalization;
using System.IO;
using Zennetia.SyraLor.Compiler.Assembler;

namespace NativeInterop
{
	/// <summary>
	/// Compiles map style text. It reads the style's settings itself: "property NAME = VALUE",
	/// "parameter NAME = NUMBER" (a value clients may set, known as "%NAME") and
	/// "declare TYPE NAME" (a variable). The drawing statements are for the native map engine,
	/// which draws from them; they are checked for balanced "begin"/"end" blocks and their line
	/// numbers are kept in the code.
	/// "LINE n" lines, written by the template engine, give the source line of what follows.
	/// </summary>
	internal class TextStyleCompiler : StyleCompiler
	{
		public readonly Scanner tokenizer;
		public readonly Errors errors = new Errors();
		public bool DEBUG;
		public readonly Hashtable paramNames = new Hashtable();
		public readonly Hashtable properties = new Hashtable();
		int parameterCount;

		public TextStyleCompiler(Scanner scanner)
		{
			tokenizer = scanner;
		}

		public SymbolTable symbols
		{
			get { return StringTable; }
		}

		public int ParameterCount
		{
			get { return parameterCount; }
		}

		public override void ReportError(string format, params object[] args)
		{
			errors.SemErr(CurrentLine, 0, string.Format(format, args));
		}

		public override void ReportWarning(string format, params object[] args)
		{
			errors.Warning(CurrentLine, 0, string.Format(format, args));
		}

		public void compile()
		{
			EmitLineNumbers = DEBUG;
			ResetBuffer();
			int depth = 0;
			int lineNumber;
			int lineOffset = 0;
			string statement;
			while (tokenizer.NextStatement(out lineNumber, out statement))
			{
				string[] words = statement.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				int sourceLine;
				// "LINE n" markers from the template engine give the source line of what follows.
				if (words.Length == 2 && words[0] == "LINE" && int.TryParse(words[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out sourceLine))
				{
					lineOffset = sourceLine - (lineNumber + 1);
					continue;
				}
				lineNumber += lineOffset;
				CurrentLine = lineNumber;
				switch (words[0].ToLowerInvariant())
				{
					case "property":
						ReadProperty(statement, lineNumber);
						break;
					case "parameter":
						ReadParameter(statement, lineNumber);
						break;
					case "declare":
						if (words.Length < 3) errors.SynErr(lineNumber, 1, words.Length < 2 ? 4 : 2);
						else CheckVariableType(StringTable.Intern(words[2]), words[1]);
						break;
					case "begin":
						depth++;
						EmitLineNumber(lineNumber);
						break;
					case "end":
						if (depth == 0) errors.SynErr(lineNumber, 1, 11);
						else depth--;
						EmitLineNumber(lineNumber);
						break;
					default:
						EmitLineNumber(lineNumber);
						break;
				}
			}
			if (depth > 0) errors.SynErr(CurrentLine, 1, 13);
		}

		/// <summary>
		/// Splits "keyword NAME = VALUE"; reports a missing name or "=".
		/// </summary>
		bool SplitAssignment(string statement, int lineNumber, out string name, out string value)
		{
			name = value = null;
			int equals = statement.IndexOf('=');
			string head = (equals < 0 ? statement : statement.Substring(0, equals)).Trim();
			string[] words = head.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			if (words.Length < 2)
			{
				errors.SynErr(lineNumber, head.Length + 1, 2);
				return false;
			}
			if (equals < 0)
			{
				errors.SynErr(lineNumber, statement.Length + 1, 16);
				return false;
			}
			name = words[1];
			value = statement.Substring(equals + 1).Trim().Trim('"');
			return true;
		}

		void ReadProperty(string statement, int lineNumber)
		{
			string name, value;
			if (SplitAssignment(statement, lineNumber, out name, out value))
				properties[name] = value;
		}

		void ReadParameter(string statement, int lineNumber)
		{
			string name, value;
			if (!SplitAssignment(statement, lineNumber, out name, out value)) return;
			float number;
			if (!float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
			{
				errors.SynErr(lineNumber, statement.IndexOf('=') + 2, 6);
				return;
			}
			// Parameters are known as "%NAME", the form MapStyle looks them up by.
			name = (name.StartsWith("%") ? name : "%" + name).ToUpperInvariant();
			if (paramNames.ContainsKey(name))
			{
				ReportError("Parameter '{0}' is declared twice", name);
				return;
			}
			int index = StringTable.Intern(name);
			paramNames[name] = index;
			parameterCount++;
			AddInstruction(OpCodes.initP, index, FloatToBits(number));
		}

		public void produceExecutableCode(Stream output)
		{
			WriteBinary(output);
		}
	}
}
