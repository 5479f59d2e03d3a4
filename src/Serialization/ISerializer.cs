/*
 * Converts an object to a serialized form and back to T.
 */
namespace Carbon.Core.Serialization
{
	public interface ISerializer
	{
		object Serialize(object originalObject);
		T Deserialize<T>(object serializedObject);
	}
}
