/*
 * Collects diagnostics from the assembler's parser: syntax errors arrive as numeric codes that are
 * turned into text, while semantic errors and warnings arrive as ready-made text. Every report is
 * formatted with one shared format string, written straight to a text writer, and also stored as
 * the same formatted string in a list, so callers can watch the output live and still inspect it
 * after parsing ends. Syntax and semantic errors raise a shared counter but warnings do not, so
 * the counter measures errors alone. FatalError is a separate exception type that carries only a
 * message.
 */
using System;
using System.IO;
using System.Collections;

namespace Zennetia.SyraLor.Compiler.Assembler {


/// <summary>
/// All state is in public mutable fields, so a caller can swap the output writer or the format
/// string before parsing starts. Every report goes through the same path, so such a change affects
/// syntax errors, semantic errors and warnings alike.
/// </summary>
public class Errors {
	/// <summary>
	/// SynErr and SemErr raise this count but Warning does not. A caller that tests count &gt; 0 to
	/// decide whether the assembly failed will therefore ignore warnings.
	/// </summary>
	public int count = 0;                                    // number of errors detected
	/// <summary>
	/// Pointing this at another TextWriter, such as a StringWriter, redirects the printed copy
	/// only. ErrorList still receives its own copy of every message no matter where this points.
	/// </summary>
	public System.IO.TextWriter errorStream = Console.Out;  // error messages go to this stream
	public string errMsgFormat = "-- line {0} col {1}: {2}"; // 0=line, 1=column, 2=text
    /// <summary>
    /// Holds the formatted strings of errors and warnings together, in the order they were
    /// reported, so warnings can be told apart only by their text. It is a non-generic ArrayList,
    /// so each element comes back as object and must be cast to string.
    /// </summary>
    public ArrayList ErrorList = new ArrayList();

    /// <summary>
    /// Turns code n into a message and then reports it the same way SemErr does. Codes 0 to 190
    /// name a token that was expected. Codes from 191 up name a grammar rule for which no
    /// alternative matched. Any code outside the table falls through to a generic message, so an
    /// out-of-range code is still reported and counted rather than rejected.
    /// </summary>
    public virtual void SynErr (int line, int col, int n) {
		string s;
		switch (n) {
			// Code 0 is raised when input remains after the grammar is complete.
			case 0: s = "EOF expected"; break;
			case 1: s = "hexdigit expected"; break;
			case 2: s = "ident expected"; break;
			case 3: s = "quotestr expected"; break;
			case 4: s = "vartype expected"; break;
			case 5: s = "iparam expected"; break;
			case 6: s = "fparam expected"; break;
			case 7: s = "constant expected"; break;
			case 8: s = "digit expected"; break;
			case 9: s = "hexstring expected"; break;
			case 10: s = "filterstreet expected"; break;
			// From here on, keyword and punctuation tokens are wrapped in escaped quotes so that
			// the token appears quoted in the output. For example, case 16 prints `"=" expected`.
			case 11: s = "\"begin\" expected"; break;
			case 12: s = "\"map\" expected"; break;
			case 13: s = "\"end\" expected"; break;
			// The doubled backslash means the message contains a backslash followed by n, not a
			// real line break. The report therefore stays on one line.
			case 14: s = "\"\\n\" expected"; break;
			case 15: s = "\"property\" expected"; break;
			case 16: s = "\"=\" expected"; break;
			case 17: s = "\"line\" expected"; break;
			case 18: s = "\"clear\" expected"; break;
			case 19: s = "\"max\" expected"; break;
			case 20: s = "\"antialias\" expected"; break;
			case 21: s = "\"on\" expected"; break;
			case 22: s = "\"off\" expected"; break;
			case 23: s = "\"perspective\" expected"; break;
			case 24: s = "\"aux\" expected"; break;
			case 25: s = "\"layer\" expected"; break;
			case 26: s = "\"[\" expected"; break;
			case 27: s = "\"streets\" expected"; break;
			case 28: s = "\"]\" expected"; break;
			case 29: s = "\"overlay\" expected"; break;
			case 30: s = "\"prelabelling\" expected"; break;
			case 31: s = "\"source\" expected"; break;
			case 32: s = "\"target\" expected"; break;
			case 33: s = "\"alpha\" expected"; break;
			case 34: s = "\"*=\" expected"; break;
			case 35: s = "\"/=\" expected"; break;
			case 36: s = "\"exit\" expected"; break;
			case 37: s = "\"if\" expected"; break;
			case 38: s = "\"not\" expected"; break;
			case 39: s = "\"(\" expected"; break;
			case 40: s = "\")\" expected"; break;
			case 41: s = "\"<\" expected"; break;
			case 42: s = "\">\" expected"; break;
			case 43: s = "\">=\" expected"; break;
			case 44: s = "\"==\" expected"; break;
			case 45: s = "\"!=\" expected"; break;
			case 46: s = "\"<=\" expected"; break;
			case 47: s = "\"else\" expected"; break;
			case 48: s = "\"zzzzzzzzzzzzzzzz\" expected"; break;
			case 49: s = "\"a\" expected"; break;
			case 50: s = "\"aa\" expected"; break;
			case 51: s = "\"b\" expected"; break;
			case 52: s = "\"c\" expected"; break;
			case 53: s = "\"d\" expected"; break;
			case 54: s = "\"e\" expected"; break;
			case 55: s = "\"f\" expected"; break;
			case 56: s = "\"grid\" expected"; break;
			case 57: s = "\"parameter\" expected"; break;
			case 58: s = "\"declare\" expected"; break;
			case 59: s = "\",\" expected"; break;
			case 60: s = "\"reversed\" expected"; break;
			case 61: s = "\"linkwise\" expected"; break;
			case 62: s = "\"render\" expected"; break;
			case 63: s = "\"country\" expected"; break;
			case 64: s = "\"drawz\" expected"; break;
			case 65: s = "\"index\" expected"; break;
			case 66: s = "\"intersections\" expected"; break;
			case 67: s = "\"trafficsignal\" expected"; break;
			case 68: s = "\":\" expected"; break;
			case 69: s = "\";\" expected"; break;
			case 70: s = "\"super\" expected"; break;
			case 71: s = "\"major\" expected"; break;
			case 72: s = "\"secondary\" expected"; break;
			case 73: s = "\"arterial\" expected"; break;
			case 74: s = "\"surface\" expected"; break;
			case 75: s = "\"pedestrian\" expected"; break;
			case 76: s = "\"restricted\" expected"; break;
			case 77: s = "\"ferry\" expected"; break;
			case 78: s = "\"all\" expected"; break;
			case 79: s = "\"ramp\" expected"; break;
			case 80: s = "\"^ramp\" expected"; break;
			case 81: s = "\"tollway\" expected"; break;
			case 82: s = "\"^tollway\" expected"; break;
			case 83: s = "\"tunnel\" expected"; break;
			case 84: s = "\"^tunnel\" expected"; break;
			case 85: s = "\"polygons\" expected"; break;
			case 86: s = "\"any\" expected"; break;
			case 87: s = "\"countries\" expected"; break;
			case 88: s = "\"states\" expected"; break;
			case 89: s = "\"counties\" expected"; break;
			case 90: s = "\"oceans\" expected"; break;
			case 91: s = "\"islands\" expected"; break;
			case 92: s = "\"airports\" expected"; break;
			case 93: s = "\"runways\" expected"; break;
			case 94: s = "\"cities\" expected"; break;
			case 95: s = "\"parks\" expected"; break;
			case 96: s = "\"native\" expected"; break;
			case 97: s = "\"military\" expected"; break;
			case 98: s = "\"cemeteries\" expected"; break;
			case 99: s = "\"hospitals\" expected"; break;
			case 100: s = "\"industrial\" expected"; break;
			case 101: s = "\"shopping\" expected"; break;
			case 102: s = "\"sports\" expected"; break;
			case 103: s = "\"universities\" expected"; break;
			case 104: s = "\"bays\" expected"; break;
			case 105: s = "\"water\" expected"; break;
			case 106: s = "\"major_parks\" expected"; break;
			case 107: s = "\"buildings\" expected"; break;
			case 108: s = "\"land\" expected"; break;
			case 109: s = "\"state_parks\" expected"; break;
			case 110: s = "\"golf_courses\" expected"; break;
			case 111: s = "\"global_water\" expected"; break;
			case 112: s = "\"lines\" expected"; break;
			case 113: s = "\"railways\" expected"; break;
			case 114: s = "\"rivers\" expected"; break;
			case 115: s = "\"canals\" expected"; break;
			case 116: s = "\"points\" expected"; break;
			case 117: s = "\"always_render\" expected"; break;
			case 118: s = "\"small_villages\" expected"; break;
			case 119: s = "\"villages\" expected"; break;
			case 120: s = "\"large_villages\" expected"; break;
			case 121: s = "\"towns\" expected"; break;
			case 122: s = "\"large_towns\" expected"; break;
			case 123: s = "\"small_cities\" expected"; break;
			case 124: s = "\"major_cities\" expected"; break;
			case 125: s = "\"point_addresses\" expected"; break;
			case 126: s = "\"on_symbol\" expected"; break;
			case 127: s = "\"beside_symbol\" expected"; break;
			case 128: s = "\"custom\" expected"; break;
			case 129: s = "\"&\" expected"; break;
			case 130: s = "\"beside_symbol_centered\" expected"; break;
			case 131: s = "\"+\" expected"; break;
			case 132: s = "\"null\" expected"; break;
			case 133: s = "\"label\" expected"; break;
			case 134: s = "\"expandable\" expected"; break;
			case 135: s = "\"colname\" expected"; break;
			case 136: s = "\"upcase\" expected"; break;
			case 137: s = "\"above_line\" expected"; break;
			case 138: s = "\"on_line\" expected"; break;
			case 139: s = "\"below_line\" expected"; break;
			case 140: s = "\"floating\" expected"; break;
			case 141: s = "\"overflow\" expected"; break;
			case 142: s = "\"always\" expected"; break;
			case 143: s = "\"street_overflow\" expected"; break;
			case 144: s = "\"curve_tolerance\" expected"; break;
			case 145: s = "\"bendy_labels\" expected"; break;
			case 146: s = "\"true\" expected"; break;
			case 147: s = "\"false\" expected"; break;
			case 148: s = "\"center_only\" expected"; break;
			case 149: s = "\"supertile_periodicity\" expected"; break;
			case 150: s = "\"no_abbrev\" expected"; break;
			case 151: s = "\"font\" expected"; break;
			case 152: s = "\"-bold\" expected"; break;
			case 153: s = "\"-italic\" expected"; break;
			case 154: s = "\"arrow\" expected"; break;
			case 155: s = "\"shield\" expected"; break;
			case 156: s = "\"first_num\" expected"; break;
			case 157: s = "\"whole\" expected"; break;
			case 158: s = "\"num_word\" expected"; break;
			case 159: s = "\"num_only\" expected"; break;
			case 160: s = "\"vector_key\" expected"; break;
			case 161: s = "\"shieldmap\" expected"; break;
			case 162: s = "\"starts_with\" expected"; break;
			case 163: s = "\"contains\" expected"; break;
			case 164: s = "\"ends_in\" expected"; break;
			case 165: s = "\"matches\" expected"; break;
			case 166: s = "\"length\" expected"; break;
			case 167: s = "\"func_class\" expected"; break;
			case 168: s = "\"default\" expected"; break;
			case 169: s = "\"colormap\" expected"; break;
			case 170: s = "\"icon\" expected"; break;
			case 171: s = "\"us_interstate\" expected"; break;
			case 172: s = "\"us_hwy\" expected"; break;
			case 173: s = "\"canada_hwy\" expected"; break;
			case 174: s = "\"dot\" expected"; break;
			case 175: s = "\"round\" expected"; break;
			case 176: s = "\"square\" expected"; break;
			case 177: s = "\"box\" expected"; break;
			case 178: s = "\"circle\" expected"; break;
			case 179: s = "\"brush\" expected"; break;
			case 180: s = "\"pen_mapped\" expected"; break;
			case 181: s = "\"pen\" expected"; break;
			case 182: s = "\"solid\" expected"; break;
			case 183: s = "\"dash\" expected"; break;
			case 184: s = "\"dashdot\" expected"; break;
			case 185: s = "\"dashdotdot\" expected"; break;
			case 186: s = "\"railway\" expected"; break;
			case 187: s = "\"monorail\" expected"; break;
			case 188: s = "\"data\" expected"; break;
			case 189: s = "\".\" expected"; break;
			case 190: s = "??? expected"; break;
			// From here on, each message names a grammar rule that had no matching alternative.
			// Some rule names appear under more than one code (203 and 204, 207 and 208, 235 to
			// 238), so the printed text alone cannot always tell which code was raised.
			case 191: s = "invalid HeaderCommand"; break;
			case 192: s = "invalid MathOp"; break;
			case 193: s = "invalid ParameterStmt"; break;
			case 194: s = "invalid Unreachable"; break;
			case 195: s = "invalid MapCommand"; break;
			case 196: s = "invalid Query"; break;
			case 197: s = "invalid Set"; break;
			case 198: s = "invalid Brush"; break;
			case 199: s = "invalid Float"; break;
			case 200: s = "invalid CustomRenderLines"; break;
			case 201: s = "invalid CustomRenderPoints"; break;
			case 202: s = "invalid QueryCustom"; break;
			case 203: s = "invalid StreetCommand"; break;
			case 204: s = "invalid StreetCommand"; break;
			case 205: s = "invalid StreetRender"; break;
			case 206: s = "invalid CountryBlock"; break;
			case 207: s = "invalid StreetCommandCountry"; break;
			case 208: s = "invalid StreetCommandCountry"; break;
			case 209: s = "invalid Symbol"; break;
			case 210: s = "invalid PenOrPen_Mapped"; break;
			case 211: s = "invalid Label"; break;
			case 212: s = "invalid Arrow"; break;
			case 213: s = "invalid Shield"; break;
			case 214: s = "invalid FilterStreetsSpec"; break;
			case 215: s = "invalid FilterStreetsSpec2"; break;
			case 216: s = "invalid PolyCommand"; break;
			case 217: s = "invalid PolyRender"; break;
			case 218: s = "invalid FilterPolys"; break;
			case 219: s = "invalid Pen"; break;
			case 220: s = "invalid FilterPolys2"; break;
			case 221: s = "invalid LineCommand"; break;
			case 222: s = "invalid LineRender"; break;
			case 223: s = "invalid FilterLines"; break;
			case 224: s = "invalid FilterLines2"; break;
			case 225: s = "invalid PointCommand"; break;
			case 226: s = "invalid PointRender"; break;
			case 227: s = "invalid FilterPoints"; break;
			case 228: s = "invalid LabelWithPointOptions"; break;
			case 229: s = "invalid FilterPoints2"; break;
			case 230: s = "invalid PointAddressCommand"; break;
			case 231: s = "invalid PointAddressRender"; break;
			case 232: s = "invalid PointAddressRender"; break;
			case 233: s = "invalid FilterPointAddresses"; break;
			case 234: s = "invalid CustomCommand"; break;
			case 235: s = "invalid FilterCustom"; break;
			case 236: s = "invalid FilterCustom"; break;
			case 237: s = "invalid FilterCustom"; break;
			case 238: s = "invalid FilterCustom"; break;
			case 239: s = "invalid Defined"; break;
			case 240: s = "invalid Font"; break;
			case 241: s = "invalid LabelOption"; break;
			case 242: s = "invalid LabelOption"; break;
			case 243: s = "invalid Font2"; break;
			case 244: s = "invalid Color"; break;
			case 245: s = "invalid Shield2"; break;
			case 246: s = "invalid Shield3"; break;
			case 247: s = "invalid ShieldMapper3"; break;
			case 248: s = "invalid ShieldMapper3"; break;
			case 249: s = "invalid ColorMap"; break;
			case 250: s = "invalid ColorMapInner"; break;
			case 251: s = "invalid ColorMapInner"; break;
			case 252: s = "invalid ColorMapInner"; break;
			case 253: s = "invalid Symbol2"; break;
			case 254: s = "invalid Icon"; break;
			case 255: s = "invalid Icon"; break;
			case 256: s = "invalid Dot"; break;
			case 257: s = "invalid Brush2"; break;
			case 258: s = "invalid PenDashStyle"; break;
			case 259: s = "invalid Color2"; break;

			// Unknown codes print their number, so n = 300 gives "error 300".
			default: s = "error " + n; break;
		}
		// The line is formatted twice, once by WriteLine and once by String.Format, from the same
		// three arguments, so the printed text and the stored text are identical. If errorStream
		// has been set to null, this call throws before the message is stored or counted.
		errorStream.WriteLine(errMsgFormat, line, col, s);
        ErrorList.Add(String.Format(errMsgFormat, line, col, s));
        // The count goes up only after both outputs have been written.
        count++;
	}

	/// <summary>
	/// Reports an error whose text the caller has already composed. The text is passed as argument
	/// {2}, not as the format itself, so any braces in s are printed as they are instead of being
	/// read as placeholders.
	/// </summary>
	public virtual void SemErr (int line, int col, string s) {	
		errorStream.WriteLine(errMsgFormat, line, col, s);
        ErrorList.Add(String.Format(errMsgFormat, line, col, s));
        count++;
	}
	
	/// <summary>
	/// Printed and stored exactly like an error, but count is left alone. A parse that produces
	/// only warnings still ends with count at zero.
	/// </summary>
	public virtual void Warning (int line, int col, string s) {	
		errorStream.WriteLine(errMsgFormat, line, col, s);
        ErrorList.Add(String.Format(errMsgFormat, line, col, s));
	}
} // Errors

/// <summary>
/// An exception carrying only a message and no line or column. Errors never throws it or records
/// anything about it, so code that catches it must report the message itself if it should appear in
/// the output or in ErrorList.
/// </summary>
public class FatalError: Exception {
	public FatalError(string m): base(m) {}
}
}
