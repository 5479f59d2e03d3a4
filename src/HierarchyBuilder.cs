using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    /// <summary>
    /// Records a tree of named sections as a flat, depth-first array. Begin appends a section after
    /// the last one, one level below the current section, and makes it current. End moves back to
    /// the current section's parent, so Begin and End nest like brackets. Each section owns a
    /// reusable record from a parallel array, exposed as Current. Clear resets the used records and
    /// recreates the root at index 0, and enumeration walks the array in order, giving each node
    /// its depth, parent and subtree size.
    /// </summary>
    public class HierarchyBuilder<TRecord> : IHierarchyBuilder<TRecord>, IEnumerable<HierarchyNode<TRecord>> where TRecord : IResettable, new()
    {
        #region Local Types

        private struct SectionData
        {
            public string   Name;
            public int      Depth;
            public int      Parent;
        }

        #endregion

        #region Construction

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HierarchyBuilder()
        {
            // Each array starts with one slot; the Clear call below grows both when it pushes the
            // root.
            mRecords    = new TRecord[] { new TRecord() };
            mSections   = new SectionData[1];
            Clear();
        }

        #endregion

        #region Public Interface

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Begin(string sectionName)
        {
            PushSection(sectionName);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void End(string sectionName)
        {
            PopSection(sectionName);
        }

        #endregion

        #region Properties

        public TRecord Current
        { [MethodImpl(MethodImplOptions.NoInlining)] get
        {
            return mRecords[mCurrent];
        }}

        #endregion

        #region Event Stubs

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPushSection(int entering, int parent)
        {

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected virtual void OnPopSection(int leaving, int parent)
        {

        }

        #endregion

        #region Member Interface

        protected TRecord[] Records                     { [MethodImpl(MethodImplOptions.NoInlining)] get { return mRecords;} }
        protected int       CurrentRecord               { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCurrent; } }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            // Records are reset and kept rather than reallocated, so later Begin calls reuse them.
            for(int i = 0, n = mTail; i < n; ++i) {
                ((IResettable)mRecords[i]).Reset();
            }
            mTail       = 0;
            mCurrent    = kRoot;

            ClearSections();
            // The root is pushed from cleared slot 0, whose depth is -1. It therefore gets depth 0
            // and parent 0, and mTail becomes 1.
            PushSection("Root");
        }

        #endregion

        #region Member Functions

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PushSection(string sectionName)
        {
            int current     = mCurrent;
            var section     = mSections[current];
            int depth       = section.Depth;
            int offset      = mTail;

            // The arrays grow by 32 once their length is no longer greater than offset + 2. For
            // example, pushing the root from the constructor's single slot resizes both arrays to
            // 33.
            int adding      = offset + 2;
            int required    = (mSections.Length > adding) ? mSections.Length : mSections.Length + 32;

            if (required > mSections.Length)
            {
                int previous = mRecords.Length;

                Array.Resize(ref mSections, required);
                Array.Resize(ref mRecords, required);

                for (int i = previous; i < required; ++i) 
                {
                    mRecords[i] = new TRecord();
                }
            }

            // New sections always go at mTail, after every earlier section, which keeps each
            // subtree contiguous.
            SetSection(offset, sectionName, depth + 1, current);

            mCurrent    = offset;
            mTail       = offset + 1;

            OnPushSection(offset, current);

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PopSection(string sectionName)
        {
            int     current     = mCurrent;
            var     section     = mSections[current];
            int     offset      = section.Parent;

            // Called while mCurrent still names the section being left.
            OnPopSection(offset, current);

            // Ending at the root stays at the root, whose parent is itself.
            mCurrent =  offset;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void SetSection(int index, string name, int depth, int parent)
        {
            mSections[index].Name       = name;
            mSections[index].Depth      = depth;
            mSections[index].Parent     = parent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ClearSections()
        {
            for (int i = 0, n = mSections.Length; i < n; ++i) {
                // A depth of -1 places a cleared slot one level above the root.
                mSections[i] = new SectionData() { Name = null, Depth = -1, Parent = -1 };
            };
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private int NextIndex(int index)
        {
            int sectionDepth = mSections[index].Depth;
            // Counts the entries that follow this section and are deeper than it, which is its
            // subtree. With root(0), A(1), B(2) under A, and C(3) as A's sibling, mTail is 4.
            // Index 1 stops at C and returns (3 - 1) - 1 = 1, while index 0 runs to the end and
            // returns 3.
            for (int i = index + 1, n = mTail; i < n; ++i)
            {
                if (mSections[i].Depth <= sectionDepth) {
                    return (i - 1) - index;
                }
            }
            return (mTail - 1) - index;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<HierarchyNode<TRecord>> GetEnumerator()
        {
            // Starting at kRoot includes the root itself in the enumeration.
            for(int i = kRoot; i < mTail; ++i)
            {
                var section = mSections[i];
                yield return new HierarchyNode<TRecord>(
                    section.Name, i - kRoot, NextIndex(i), 
                        section.Parent - kRoot, section.Depth, mRecords[i]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        #endregion

        #region Member Data

        private TRecord[]           mRecords;
        private SectionData[]       mSections;

        private const int           kInvalidIndex   = -1;
        private const int           kRoot           = 0;    // treat the root at 0, since we don't consider it in the public interface
        private int                 mCurrent        = kRoot;
        private int                 mTail           = 0;

        #endregion
    }
}
