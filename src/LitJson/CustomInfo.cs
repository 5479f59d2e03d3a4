/*
 * Carries the name a member takes when serialized.
 */
namespace LitJson
{
	internal struct CustomInfo
	{
		public string SerializedPropertyName;
	}
}
