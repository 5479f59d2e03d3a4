/*
 * A visibility-graph node: a convex corner, the obstacle that generated it and its connected
 * component, filled by Setup. Equality holds for the same instance, or for nodes with the same
 * obstacle and corner; the component plays no part. Ordering compares the corner's cone and then
 * its position, leaving out both the obstacle and the component. So two nodes of different
 * obstacles at the same corner compare as 0 while not being equal.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Pathfinding
{
    public sealed class VGNode : IEquatable<VGNode>, IComparable<VGNode>
    {
        public ushort GeneratingObstacle;

        public ConvexCorner Corner;

        public ushort ConnectedComponent;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Setup(ConvexCorner corner, UInt16 connectedComponent, UInt16 generatingObstacle)
        {
            Corner = corner;
            ConnectedComponent = connectedComponent;
            GeneratingObstacle = generatingObstacle;
        }

        #region Equality

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(VGNode other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return GeneratingObstacle == other.GeneratingObstacle && Corner.Equals(other.Corner);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(VGNode other)
        {
            if (ReferenceEquals(this, other))
            {
                return 0;
            }

            // A null node sorts before every node.
            if (other is null)
            {
                return 1;
            }

            int cornerResult = CornerCompare(this.Corner, other.Corner);
            if (cornerResult != 0)
            {
                return cornerResult;
            }
            else
            {
                return VectorCompare(this.Corner.Position, other.Corner.Position);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int CornerCompare(ConvexCorner oneCorner, ConvexCorner otherCorner)
        {
            // Cones decide first; positions only break a tie between equal cones.
            int result = InfiniteCone2.Cone2Compare(oneCorner.CornerCone, otherCorner.CornerCone);

            if (result == 0)
            {
                result = VectorCompare(oneCorner.Position, otherCorner.Position);
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int VectorCompare(Vector2 oneVector, Vector2 otherVector)
        {
            // Lexicographic on the raw fixed-point values, x first: (1, 5) against (1, 3) ties on
            // x and returns positive from y.
            int result = (oneVector.x.m_value.CompareTo(otherVector.x.m_value));
            if (result != 0)
                return result;

            result = oneVector.y.m_value.CompareTo(otherVector.y.m_value);
            return result;
        }

        #endregion
    }
}
