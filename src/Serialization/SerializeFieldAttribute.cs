/*
 * Marks a field that CSVReader may fill from a column of the same name.
 */
using System;

namespace Carbon.Core.Serialization
{
	[AttributeUsage(AttributeTargets.Field)]
	public sealed class SerializeFieldAttribute : Attribute
	{
	}
}
