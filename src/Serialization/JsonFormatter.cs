using System.IO;
using System.Runtime.CompilerServices;
using LitJson;

namespace Carbon.Core.Serialization
{
	/// <summary>
	///Implementation of the Json format using the LitJson library
	/// </summary>
	public class JsonFormatter : ITextFormatter
	{
		/// <summary>
		/// Json Reader
		/// </summary>
		private JsonReader mJsonReader;

		/// <summary>
		/// Json Writer
		/// </summary>
		private JsonWriter mJsonWriter;

		/// <summary>
		/// Reads the stream of text with LitJson
		/// </summary>
		/// <param name="reader">Reader of the stream</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ReadFrom(TextReader reader)
		{
			mJsonReader = new JsonReader(reader);
		}

		/// <summary>
		/// Write the stram of text with LitJson
		/// </summary>
		/// <param name="writer">Writer of the stream</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void WriteTo(TextWriter writer)
		{
			mJsonWriter = new JsonWriter(writer) {PrettyPrint = true};
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public object Deserialize()
		{
			return JsonMapper.ToObject(mJsonReader);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Serialize(object obj)
		{
			JsonMapper.ToJson(obj, mJsonWriter);
		}
	}
}
