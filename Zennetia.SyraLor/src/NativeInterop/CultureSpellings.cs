using System;
using System.Collections.Generic;

namespace NativeInterop
{
	/// <summary>
	/// The spellings of one address label name by culture name (e.g. "de-DE"), as read from the
	/// LabelNames of the address format configuration. A culture given twice keeps its last
	/// spelling.
	/// </summary>
	internal class CultureSpellings
	{
		private readonly Dictionary<string, string> spellings = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public void AddSpelling(string cultureName, string spelling)
		{
			spellings[cultureName] = spelling;
		}
	}
}
