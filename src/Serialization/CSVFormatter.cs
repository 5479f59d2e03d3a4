/*
 * Declares a generic ITextFormatter type with no members of its own.
 */
using System.Runtime.CompilerServices;


namespace Carbon.Core.Serialization
{
	public class CSVFormatter<T> : ITextFormatter
	{
	}
}
