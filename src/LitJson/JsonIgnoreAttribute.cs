/*
 * Marks a field or property that the project's JSON leaves out; the JsonIgnore flags say for
 * which direction. ExportUtility keeps members marked Serializing out of the JSON it writes.
 */
using System;

namespace LitJson
{
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class JsonIgnoreAttribute : Attribute
	{
		public JsonIgnore Usage { get; private set; }

		public JsonIgnoreAttribute(JsonIgnore usage)
		{
			Usage = usage;
		}
	}
}
