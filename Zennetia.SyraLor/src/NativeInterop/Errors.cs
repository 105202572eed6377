/*
 * Collects parser diagnostics. Each syntax or semantic error is written to Writer and counted in
 * errorCount, while warnings are only written. Messages with a position go through ErrorFormat,
 * and the overloads that take only a string write it unformatted.
 */
namespace NativeInterop {
using System;
using System.IO;

//-----------------------------------------------------------------------------------
// Errors
//-----------------------------------------------------------------------------------
class ErrorReporter {
	public int errorCount = 0;                                    // number of errors detected
	public TextWriter Writer = System.Console.Out;      // error messages go to this stream
	public string ErrorFormat = "-- line {0} col {1}: {2}"; // 0=line, 1=column, 2=text

	/// <summary>
	/// Turns code n into text. Codes 0 to 11 name the token kind the parser expected, 13 and 14
	/// report a failed object or point, and any other code prints as "error n".
	/// </summary>
	public virtual void SyntaxError (int line, int col, int n) {
		string s;
		switch (n) {
			case 0: s = "EOF expected"; break;
			case 1: s = "float expected"; break;
			case 2: s = "\"point\" expected"; break;
			case 3: s = "\"z\" expected"; break;
			case 4: s = "\"(\" expected"; break;
			case 5: s = "\")\" expected"; break;
			case 6: s = "\"pointz\" expected"; break;
			case 7: s = "\"linestring\" expected"; break;
			case 8: s = "\"linestringz\" expected"; break;
			case 9: s = "\"polygon\" expected"; break;
			case 10: s = "\"polygonz\" expected"; break;
			case 11: s = "\",\" expected"; break;
			case 12: s = "??? expected"; break;
			case 13: s = "invalid WktObject"; break;
			case 14: s = "invalid Point"; break;

			default: s = "error " + n; break;
		}
		Writer.WriteLine(ErrorFormat, line, col, s);
		errorCount++;
	}

	public virtual void SemanticError (int line, int col, string s) {
		Writer.WriteLine(ErrorFormat, line, col, s);
		errorCount++;
	}

	public virtual void SemanticError (string s) {
		Writer.WriteLine(s);
		errorCount++;
	}
	
	/// <summary>
	/// Warnings leave errorCount unchanged, so only errors add to the count.
	/// </summary>
	public virtual void Warning (int line, int col, string s) {
		Writer.WriteLine(ErrorFormat, line, col, s);
	}
	
	public virtual void Warning(string s) {
		Writer.WriteLine(s);
	}
} // Errors

class WktParseException: Exception {
	public WktParseException(string s): base(s) {}
}
}
