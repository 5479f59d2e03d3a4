// Left out of the build: LongEnough of Vector2 and Vector3, moved here verbatim. Nothing calls it, and the
// DebugPlus.AssertCentimeters that it rests on belongs to another version of the fixed-point API.
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Q64
{
    public partial struct Vector2
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool LongEnough()
        {
            try
            {
                DebugPlus.AssertCentimeters(X);
                DebugPlus.AssertCentimeters(Y);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }

    public partial struct Vector3
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool LongEnough()
        {
            try
            {
                DebugPlus.AssertCentimeters(X);
                DebugPlus.AssertCentimeters(Y);
                DebugPlus.AssertCentimeters(Z);
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
