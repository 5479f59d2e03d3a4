namespace Carbon.Core.IO.Streams
{
  /// <summary>
  /// An interface for binary streaming serialization. Implement this, then register the object
  /// in a GatewayCache to use BinaryGateway's UnitySerializaion methods to transfer to/from streams.
  /// 
  /// If a inheriting class can't receive the definition of TInherit as constraint, store the constraint as
  /// object and cast as needed. When read/written, the object's type members will be the ones streamed.
  /// </summary>
  public interface IBinaryStreamSerializable
  {
    /// <summary>
    /// Writes a definition to a stream.
    /// </summary>
    void Write(BinaryStreamWriter writer);

    /// <summary>
    /// Reads a definition from a stream.
    /// </summary>
    void Read(BinaryStreamReader reader);
  }
}
