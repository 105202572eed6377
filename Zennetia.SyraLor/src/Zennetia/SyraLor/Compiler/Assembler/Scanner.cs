using System.Collections;
using System.IO;
using System.Text;

namespace Zennetia.SyraLor.Compiler.Assembler
{
	/// <summary>
	/// Reads style text line by line for the style compiler and notes the lines that hold
	/// right-to-left script (Hebrew, Arabic), which are reported as warnings.
	/// </summary>
	public class Scanner
	{
		readonly string[] lines;
		int next;

		public Scanner(Stream source)
		{
			using (var reader = new StreamReader(source, Encoding.UTF8))
			{
				lines = reader.ReadToEnd().Replace("\r\n", "\n").Split('\n');
			}
			LinesHavingRTL = new ArrayList();
			for (int i = 0; i < lines.Length; i++)
			{
				if (HasRightToLeft(lines[i]))
				{
					RtlLineCount++;
					LinesHavingRTL.Add(string.Format("Line {0} contains right-to-left text", i + 1));
				}
			}
		}

		static bool HasRightToLeft(string text)
		{
			foreach (char c in text)
			{
				if ((c >= '\u0590' && c <= '\u08FF') || (c >= '\uFB1D' && c <= '\uFDFF') || (c >= '\uFE70' && c <= '\uFEFF'))
					return true;
			}
			return false;
		}

		public int RtlLineCount { get; private set; }

		public ArrayList LinesHavingRTL { get; private set; }

		/// <summary>
		/// The next line that holds a statement, without its comment ("//" to the end of the
		/// line); false at the end of the text.
		/// </summary>
		internal bool NextStatement(out int lineNumber, out string statement)
		{
			while (next < lines.Length)
			{
				string line = lines[next++];
				int comment = line.IndexOf("//");
				if (comment >= 0) line = line.Substring(0, comment);
				line = line.Trim();
				if (line.Length == 0) continue;
				lineNumber = next;
				statement = line;
				return true;
			}
			lineNumber = next;
			statement = null;
			return false;
		}
	}
}
