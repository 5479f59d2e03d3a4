/*
 * Reads and writes objects as XML through XmlSerializer; reading uses an XmlReader that prohibits
 * DTDs and resolves no external resources.
 */
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Serialization;

namespace Carbon.Core.IO.Streams
{
    public static class StreamUtils
    {
        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public static void WriteDataToStream( Stream s, object o )
        {
            // The serializer is built from the object's runtime type, so o must not be null.
            XmlSerializer ser = new XmlSerializer( o.GetType() );
            ser.Serialize( s, o );
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public static void ReadDataFromStream( Stream s, ref object o )
        {
            // o must already hold an instance, because its runtime type picks the serializer; the
            // deserialized object then replaces it.
            XmlSerializer ser = new XmlSerializer( o.GetType() );
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            // Disposing the reader leaves s open, since XmlReaderSettings.CloseInput defaults to
            // false.
            using ( var reader = XmlReader.Create( s, settings ) )
            {
                o = ser.Deserialize( reader );
            }
        }

        [ MethodImpl( MethodImplOptions.NoInlining ) ]
        public static void ReadDataFromStream<T>( Stream s, ref T o )
        {
            // typeof(T) picks the serializer, so o may be null on entry.
            XmlSerializer ser = new XmlSerializer( typeof( T ) );
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using ( var reader = XmlReader.Create( s, settings ) )
            {
                o = ( T )ser.Deserialize( reader );
            }
        }
    }
}
