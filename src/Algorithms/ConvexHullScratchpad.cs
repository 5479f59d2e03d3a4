using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Validation;

namespace Carbon.Core.Algorithms
{
    /// <summary>
    /// Holds temporary and output data for the convex hull algorithm.
    /// This scratchpad is useful  for avoiding allocations in performance-critical hot paths,
    /// as well as debugging configuration errors in the case that the convex hull
    /// algorithm is called concurrently or recursively.
    /// </summary>
    public sealed class ConvexHullScratchpad
    {
        /// <summary>
        /// The smallest index in the ORIGINAL point set with the highest X-value.
        /// If we found the convex hull of the point set by a dividing and conquering algorithm,
        /// this field stores the highest index of the upper arch.
        /// </summary>
        public int OriginalRightMostIndex;

        /// <summary>
        /// Indices into the original set of points which describe the convex hull.
        /// </summary> 
        public readonly Collection<int> ConvexHullIndices = new Collection<int>();

        /// <summary>
        /// Scratchpad used by the algorithm for nested calls to the support triangle helper algorithm.
        /// Pending vertices are reordered in place so that the left and right convex hull are received
        /// as contiguous subsets of this collection.
        /// </summary>
        public Collection<int> PendingIndices = new Collection<int>();

        /// <summary>
        /// Scratchpad used by the algorithm for nested calls to the support triangle helper algorithm.
        /// Pending vertices are separated so the support triangle vertex can be easily found.
        /// </summary>
        public Collection<int> SubsetIndices = new Collection<int>();

        /// <summary>
        /// Prepare a convex hull scratchpad to recieve input and receive output.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            OriginalRightMostIndex = -1;
            ConvexHullIndices.Clear();
            PendingIndices.Clear();
            SubsetIndices.Clear();
        }

        /// <summary>
        /// Assert this scratchpad is ready to handle calls to the convex hull algorithm.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public void AssertItIsClear()
        {
            Assert.True(ConvexHullIndices.Count == 0 && PendingIndices.Count == 0 && SubsetIndices.Count == 0);
        }
    }
}
