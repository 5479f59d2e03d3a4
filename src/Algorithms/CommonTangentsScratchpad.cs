using System.Diagnostics;
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Validation;

namespace Carbon.Core.Algorithms
{
    /// <summary>
    /// Holds output data for a common tangents algorithm.
    /// This scratchpad is useful for avoiding allocations in performance-critical hot paths,
    /// as well as debugging configuration errors in the case that a common tangents algorithm
    /// is called concurrently or recursively.
    /// </summary>
    public sealed class CommonTangentsScratchpad
    {
        /// <summary>
        /// Indices into the first polygon's vertex set where tangents both intersect.
        /// Indices at corresponding index with <see cref="TangentIndices2"/> specify a full tangent.
        /// </summary>
        public readonly Collection<int> TangentIndices1 = new Collection<int>();

        /// <summary>
        /// Indices into the second polygon's vertex set where tangents both intersect.
        /// Indices at corresponding index with <see cref="TangentIndices1"/> specify a full tangent.
        /// </summary>
        public readonly Collection<int> TangentIndices2 = new Collection<int>();

        /// <summary>
        /// The number of found tangents
        /// </summary>
        public int NumberOfTangents
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return TangentIndices1.Count;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddUniqueIndicesPair(int index1, int index2)
        {
            if (!ContainsIndicesPair(index1, index2))
            {
                TangentIndices1.Add(index1);
                TangentIndices2.Add(index2);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool ContainsIndicesPair(int index1, int index2)
        {
            for (int i = 0; i < TangentIndices1.Count; ++i)
            {
                if (TangentIndices1[i] == index1 && TangentIndices2[i] == index2)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns true if there are tangents and this instance is cleared for receiving data.
        /// </summary>
        public bool IsClear
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return TangentIndices1.Count == 0 && TangentIndices2.Count == 0; }
        }

        /// <summary>
        /// Prepare a scratchpad instance to be used to compute tangents between polygons.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            TangentIndices1.Clear();
            TangentIndices2.Clear();
        }

        /// <summary>
        /// Assert the scratchpad is ready to receive tangent-finding output.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [Conditional("DEBUG")]
        public void AssertItIsClear()
        {
            Assert.True(IsClear);
        }
    }
}
