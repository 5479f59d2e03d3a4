/*
 * Passes objects through unchanged; Deserialize only casts, so a mismatched type throws
 * InvalidCastException.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.Serialization
{
	public class NoSerializer : SerializerBase
	{
	    [MethodImpl(MethodImplOptions.NoInlining)]
		public NoSerializer()
		{

		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override object Serialize(object originalObject)
		{
			return originalObject;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override T Deserialize<T>(object serializedObject)
		{
			return (T)serializedObject;
		}
	}
}
