// The binary stream part of Orientation2, moved here from Orientation2.cs. It joins the build once
// BinaryStreamWriter and BinaryStreamReader (IO/Streams, serialization area) compile.
using System.Runtime.CompilerServices;

using Carbon.Core.IO.Streams;

namespace Carbon.Core.Numerics.Q64
{
    public partial struct Orientation2 : IBinaryStreamSerializable
    {
        #region Binary Serialization

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Write(BinaryStreamWriter writer)
        {
            writer.WriteVector2r(mVector);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Read(BinaryStreamReader reader)
        {
            mVector = reader.ReadVector2r();
        }

        #endregion
    }
}
