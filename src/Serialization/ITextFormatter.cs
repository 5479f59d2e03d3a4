using System.IO;

namespace Carbon.Core.Serialization
{
	/// <summary>
	/// This adds an abstraction layer between our core serialization, and the internal serializer
	/// We don't want to directly depend on JsonMapper, or Newtonsoft, since we may switch these out, 
	/// and we want to be able to use those serializers in core serialization, which is included in this base repository.
	/// </summary>
	public interface ITextFormatter
	{
		void ReadFrom(TextReader reader);
		void WriteTo(TextWriter writer);

		object Deserialize();
		void Serialize(object obj);
	}
}
