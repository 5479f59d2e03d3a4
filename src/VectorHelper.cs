/*
 * Converts between 2D and 3D vectors by treating the 2D plane as the 3D x/z ground plane with y as
 * height. A Vector2 becomes a Vector3 with a chosen height, and flattening drops or zeroes y.
 */
using Carbon.Core.Numerics.Q64;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public static class VectorHelper
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 SimVector2ToSimVector3(Vector2 simVector2)
        {
            return SimVector2ToSimVector3(simVector2, Real.Zero);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 SimVector2ToSimVector3(Vector2 simVector2, Real height)
        {
            // For example, (2, 5) with height 1 becomes (2, 1, 5); the Vector2's y lands in z.
            return new Vector3(simVector2.x, height, simVector2.y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 Flatten(Vector3 simVector3)
        {
            return new Vector2(simVector3.x, simVector3.z);
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector3 Flatten3(Vector3 simVector3)
        {
            // Returns the vector with only y set to zero, so (3, 4, 5) becomes (3, 0, 5).
            simVector3.y = Real.Zero;
            return simVector3;
        }

        /**
        // ApproachVectorAtRate:
        // @param vector: current vector
        // @param targetVector: vector that we need to approach to
        // @param rate: value that controls the convergence
        // @param t: elapsed time(usually deltaSimTime)
        // @returns approached vector
         */
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Vector2 ApproachVectorAtRate(Vector2 vector, Vector2 targetVector, Real rate, Real t)
        {
            // The interpolation fraction is rate * t. For example, rate 2 and t 0.25 give a
            // fraction of 0.5.
            return Vector2.Lerp(vector, targetVector, rate * t);
        }
    }
}
