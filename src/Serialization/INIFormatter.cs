/*
 * Reads and writes INI text through an INIData of named sections. ReadFrom walks the input line by
 * line and opens a section at each bracketed line. Every other line is added to the current
 * section as a key and value split at the first '='. WriteTo emits each section's header followed
 * by its pairs.
 */
using System.IO;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Serialization
{
	/// <summary>
	/// INIFormatter is a utility class that contains methods for serializing and deserializing objects into .INI format.  
	/// For more information on INI format, see https://en.wikipedia.org/wiki/INI_file
	/// </summary>
	public static class INIFormatter
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void ReadFrom(TextReader source, INIData iniData)
		{
			const char kCommentCharacter = ';';

			INISection currSection = null;
			string currLine;

			while ((currLine = source.ReadLine()) != null)
			{
				// Only truly empty lines are skipped; a line of spaces reaches ParseKeyValuePair
				// and throws FormatException because it has no '='.
				if (string.IsNullOrEmpty(currLine))
				{
					continue;
				}
				else if (currLine[0] == kCommentCharacter)
				{
					continue;
				}
				else if (currLine[0] == '[' && currLine[currLine.Length - 1] == ']')
				{
					var name = currLine.Substring(1, currLine.Length - 2);

					if (!iniData.SectionNames.Contains(name))
					{
						currSection = iniData.CreateNewSection(name);
						continue;
					}
					else
					{
						throw new System.ArgumentException(string.Format("Duplicate section '{0}' in file.", name));
					}
				}
				else
				{
					// A key before any [section] goes into the section with the empty name.
					ParseKeyValuePair(currLine, currSection ?? (currSection = iniData.CreateNewSection(string.Empty)));
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static void WriteTo(TextWriter destination, INIData iniData)
		{
			foreach (var section in iniData.Values)
			{
				// The empty-named section is written as "[]", which ReadFrom reads back into the
				// section of that same name.
				destination.WriteLine(string.Format("[{0}]", section.SectionName));

				foreach (var kv in section)
				{
					destination.WriteLine(string.Format("{0}={1}", kv.Key, kv.Value));
				}
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private static void ParseKeyValuePair(string arg, INISection section)
		{
			const char kEquals = '=';

			var equalsPos = arg.IndexOf(kEquals);

			if (equalsPos == -1)
			{
				throw new System.FormatException(string.Format("Could not find a '{0}' character in '{1}'.  Attempted to parse it as a 'key={0}value' pair.", kEquals, arg));
			}

			// Neither side is trimmed and only the first '=' splits, so "a = b=c" gives key "a "
			// and value " b=c".
			section.Insert(arg.Substring(0, equalsPos), arg.Substring(equalsPos + 1));
		}
	}
}
