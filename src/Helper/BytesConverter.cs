using System;

namespace APDiagnostic.Helper
{
	/// <summary>
	/// Helpers for converting hex text.
	/// </summary>
	public static class BytesConverter
	{
		/// <summary>
		/// This function converts Hex to ASCII characters and returns as string
		/// </summary>
		/// <param name="hex"></param>
		/// <returns></returns>
		public static string HexToASCII(string hex)
		{
			string ascii = "";
			// Iterating statring bytes 0, 2, 4 ..... hexslength-2
			for (int i = 0; i < hex.Length; i += 2)
			{
				// Each byte becomes the char with that code, so values above 0x7F are not ASCII.
				char ch = (char)Convert.ToInt32(hex.Substring(i, 2), 16);
				ascii += ch.ToString();
			}

			return ascii;
		}
	}
}
