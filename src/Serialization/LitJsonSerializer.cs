/*
 * Turns objects into JSON strings and back with LitJson's JsonMapper. The static constructor
 * registers the engine's custom importers and exporters, and it runs before the first instance is
 * built.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Serialization
{
	public class LitJsonSerializer : SerializerBase
	{
		// JsonMapper knows the engine types only through these converters.
		[MethodImpl(MethodImplOptions.NoInlining)]
		static LitJsonSerializer()
		{
			SerializationHelpers.RegisterImportersAndExporters();
			SerializationHelpers.RegisterFixedPointImportersAndExporters();
			SerializationHelpers.RegisterChecksumImportersAndExporters();
		}

		/// <summary>
		/// Defaults to type hints on and compact output.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public LitJsonSerializer()
			: this(true, false)
		{
			mKnownTypes.Add(typeof(KeyValuePair<string,object>));
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public LitJsonSerializer(bool typeHint, bool prettyPrint)
		{
			mKnownTypes.Add(typeof(KeyValuePair<string,object>));
			mTypeHint = typeHint;
			mPrettyPrint = prettyPrint;
		}

		private bool mTypeHint;
		private bool mPrettyPrint;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override object Serialize(object originalObject)
		{
			var writer = new LitJson.JsonWriter { PrettyPrint = mPrettyPrint };
			LitJson.JsonMapper.ToJson(originalObject, writer);
			// Returns the JSON as a string, which is what Deserialize expects back; passing it any
			// other object throws InvalidCastException.
			return writer.ToString();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override T Deserialize<T>(object serializedObject)
		{
			return LitJson.JsonMapper.ToObject<T>((string)serializedObject);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public object SerializeKeyValuePair(string key, object originalObject)
		{
			// Uses JsonMapper's own writer, so the pretty-print setting does not apply here.
			return LitJson.JsonMapper.ToJson(new KeyValuePair<string, object>(key, originalObject));
		}
	}
}
