namespace Carbon.Core.IO.Streams
{
  /// <summary>
  /// This interface proves a wrapping interface that will allow serialization of the underlying data, but
  /// allow generic configuration of the data from that.
  /// 
  /// In practice, we duplicate attached component types and instantiate them by reflection, then attach
  /// that instance - serializing it "raw" like this before reattaching it allows us to directly serialize
  /// and deserialize that data in a generic way.
  /// </summary>
  public interface IAttributeSerializationHack
  {
    /// <summary>
    /// Defines a unique string type name for the serialized wrapping type - used to serialize/deserialize
    /// the wrapping, and hence the underlying data.
    /// </summary>
    string UniqueTypeName { get; }

    /// <summary>
    /// Write the serialization data from the attached member.
    /// </summary>
    /// <param name="writer"></param>
    void Write(BinaryStreamWriter writer);

    /// <summary>
    /// Read the serialization data into the attached member.
    /// </summary>
    /// <param name="reader"></param>
    void Read(BinaryStreamReader reader);
  }
}
