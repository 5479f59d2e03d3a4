/*
 * The other part of CSVReader: reads an unquoted token.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Serialization
{
	public sealed partial class CSVReader<T>
	{
		/// <summary>
		/// Stores the text from charItr up to the next delimiter in columns[columnItr] and leaves
		/// charItr on the token's last char; the delimiter itself moves on to the next column.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void MarkStringToken(string line, string[] columns, ref int charItr, ref int columnItr)
		{
			var begin = charItr;
			while (charItr < line.Length && line[charItr] != ColumnDelimeter)
			{
				++charItr;
			}

			columns[columnItr] = line.Substring(begin, charItr - begin);
			--charItr;
		}
	}
}
