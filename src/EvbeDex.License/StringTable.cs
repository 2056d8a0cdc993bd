using System.Collections.Generic;
using System.Linq;

internal static class StringTable
{
	private static readonly Dictionary<int, string> Entries = new Dictionary<int, string>
	{
		{ 57582, "RSA" },
		{ 58700, "PlainText" },
		{ 62774, "SHA256" },
		{ 57865, "SHA1" },
		{ 61977, "TRIAL" },
		{ 60642, "HIDDEN" }
	};

	/// <summary>
	/// Returns the table entry of the id where the text is empty, else the text decoded from its ROT13 form
	/// </summary>
	internal static string a(string text, int id)
	{
		// Null or empty text looks the id up in Entries. An id not in the table throws
		// KeyNotFoundException.
		if (string.IsNullOrEmpty(text)) return Entries[id];
		return new string(text.Select(Rotate).ToArray());
	}

	private static char Rotate(char c)
	{
		// Shifts ASCII letters by 13 within their case, so 'a' becomes 'n' and applying it twice
		// gives the input back. Digits and other characters are unchanged.
		if (c >= 'a' && c <= 'z') return (char)('a' + (c - 'a' + 13) % 26);
		if (c >= 'A' && c <= 'Z') return (char)('A' + (c - 'A' + 13) % 26);
		return c;
	}
}
