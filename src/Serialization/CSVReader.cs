/*
 * Reads rows of delimited text into new instances of T. Open treats the first line as a header and
 * maps each column name to a field of T by reflection. Read, ReadRange(count) and ReadRange() then
 * parse each later line into a reused column buffer and copy the columns into a fresh T. Reaching
 * the end of the stream closes the reader, after which IsOpen is false.
 */
using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Serialization
{
	public sealed partial class CSVReader<T> : IStreamReader<T>, IDisposable where T : new()
	{
		private char mColumnDelimeter;
		private const char kDefaultDelimeter = ',';

		public char ColumnDelimeter
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { mColumnDelimeter = value; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mColumnDelimeter; }
		}
		
		private StreamReader mReader;
		private FieldInfo[] mFields;
		private string[] mColumnBuffer;

		public bool IsOpen
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mReader != null; }
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Open(Stream stream)
		{
			// An unset delimiter, the char default of '\0', falls back to a comma.
			if (ColumnDelimeter == default(char))
				ColumnDelimeter = kDefaultDelimeter;
			mReader = new StreamReader(stream);
			var fieldsRaw = mReader.ReadLine();
			var fields = fieldsRaw.Split(ColumnDelimeter);
			mFields = new FieldInfo[fields.Length];
			mColumnBuffer = new string[fields.Length];
			for (var i = 0; i < fields.Length; i++)
			{
				// Each header column must name a field of T that is marked SerializeField and not
				// NonSerialized, or Open throws ArgumentException.
				mFields[i] = GetSerializableMemberWithName(fields[i]);
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Close()
		{
			mReader.Close();
			mReader = null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public T Read()
		{
			var line = mReader.ReadLine();

			// At the end of the stream Read closes the reader and returns new T(); check IsOpen
			// afterwards to tell the end apart from a real row.
			if (line == null)
			{
				Close();
				return new T();
			}

			ParseLineIntoColumns(line, mColumnBuffer);

			return InstantiateObjectFromColumns(mColumnBuffer);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public T[] ReadRange(int count)
		{
			var result = new T[count];
			for (var i = 0; i < count; i++)
			{
				var line = mReader.ReadLine();

				if (line == null)
				{
					Close();
					// Shrinks the result to the rows actually read, so asking for 5 with 3 left
					// returns 3 and closes the reader.
					Array.Resize(ref result, i);
					break;
				}

				ParseLineIntoColumns(line, mColumnBuffer);

				result[i] = InstantiateObjectFromColumns(mColumnBuffer);
			}

			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public T[] ReadRange()
		{
			var buffer = new T[10];
			var pos = 0;

			while (true)
			{
				var line = mReader.ReadLine();
				if (line == null)
				{
					Close();
					break;
				}

				ParseLineIntoColumns(line, mColumnBuffer);

				if (pos >= buffer.Length)
				{
					// The buffer grows 10, 20, 40 and is trimmed to the row count at the end; if
					// no rows remain, the result is an empty array.
					Array.Resize(ref buffer, buffer.Length * 2);
				}

				buffer[pos] = InstantiateObjectFromColumns(mColumnBuffer);
				++pos;
			}

			Array.Resize(ref buffer, pos);
			return buffer;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private FieldInfo GetSerializableMemberWithName(string fieldName)
		{
			var fieldInfo = typeof(T).GetField(fieldName, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

			if (fieldInfo == null)
			{
				throw new ArgumentException(string.Format("T '{0}' does not contain a field named '{1}'",
					typeof(T).Name, fieldName));
			}
			else if (!fieldInfo.IsDefined(typeof(SerializeFieldAttribute), false))
			{
				throw new ArgumentException(string.Format("T '{0}' does not contain a serializable field named '{1}'",
					typeof(T).Name, fieldName));
			}
			else if (fieldInfo.IsNotSerialized)
			{
				throw new ArgumentException(string.Format("T '{0}' does not contain a serializable field named '{1}'",
					typeof(T).Name, fieldName));
			}

			return fieldInfo;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void ParseLineIntoColumns(string line, string[] columns)
		{
			const char kQuotationSymbol = '"';

			var charItr = 0;
			var columnItr = 0;
			// An empty column reads as empty text, not as the previous line's.
			Array.Fill(columns, string.Empty);

			while (charItr < line.Length)
			{
				switch (line[charItr])
				{
					case var delimiter when delimiter == ColumnDelimeter:
						++columnItr;
						break;

					// if we come across a double-quote, this is an escaped string
					// so parse everything in between the quotes as one string
					// otherwise we can still parse on quoted strings that contain a comma
					case kQuotationSymbol:
					{
						// Skips the opening quote and takes everything up to the next quote as the
						// column, so "x,y" yields x,y; the loop's trailing increment then steps
						// past the closing quote.
						var begin = ++charItr;
						// The length is checked first so that a missing closing quote reaches the
						// FormatException instead of indexing past the string.
						while (charItr >= line.Length || line[charItr] != kQuotationSymbol)
						{
							if (charItr >= line.Length)
							{
								throw new FormatException(
									"Found an unterminated double-quote, check the input file for syntax errors");
							}

							++charItr;
						}

						var end = charItr;

						columns[columnItr] = line.Substring(begin, end - begin);
					}
						break;

					default:
						MarkStringToken(line, columns, ref charItr, ref columnItr);
						break;
				}

				++charItr;
			}
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private T InstantiateObjectFromColumns(string[] columns)
		{
			var result = new T();

			// Fields are set on a boxed copy so that SetValue also works when T is a struct;
			// unboxing afterwards brings the changes back.
			object boxedVersion = result;

			for (var i = 0; i < columns.Length; i++)
			{
				if (!mFields[i].IsDefined(typeof(SerializeFieldAttribute), false))
					continue;

				mFields[i].SetValue(boxedVersion, ImportUtility.ReadValueCustomConverter(columns[i], mFields[i]));
			}

			result = (T)boxedVersion;
			return result;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Dispose()
		{
			// Dispose closes only an open reader, so calling it after the end of the stream, or
			// twice, does nothing.
			if (mReader != null)
				Close();
		}
	}
}
