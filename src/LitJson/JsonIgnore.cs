/*
 * Flags: Never is 0, and Serializing combined with Deserializing is 3.
 */
using System;

namespace LitJson
{
	[Flags]
	public enum JsonIgnore
	{
		Never = 0,
		Serializing = 1,
		Deserializing = 2
	}
}
