namespace Carbon.Core.Collections
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;

    using Carbon.Core.Numerics.Q64;

    using Math = Carbon.Core.Numerics.Q64.Math;

    /// <summary>
    /// Spacial partitioning data structure that can be queried to determine if collision exists.
    /// It has a default size where the data is stored with an index.
    /// This is a quad tree because there are always 4 children at each node
    /// Any item inserted into the tree has an AABB.
    /// For fast queries, the tree can be updated every frame without much impact.
    /// This quad tree will create a fixed amount of nodes depending upon the depth size so can only insert items up to
    /// a max size.
    /// Unlike most quad trees, items can be stored at ancester nodes to ensure that the depth storage is propertional to the
    /// size of the item instead of being bounded by a maximum size.
    /// This makes inserts faster, but queries are slower.
    /// It makes sense with applications like collision detection where there are relatively rare queries,
    /// and very frequent updates.
    /// </summary>
    /// <typeparam name="T">Type of item. Type will be stored in a dictionary so it needs to be hashable</typeparam>
    public sealed class LooseQuadTree<T>
    {
        /// <summary>
        /// reserved space
        /// </summary>
        /// <param name="area">Area of tree</param>
        /// <param name="looseness">How much extra space to put around looseness.</param>
        /// <param name="maxDepth">The maximum depth before it is forced to stop (it is not possible to expand past the maximum. Ensures performance</param>
        /// <param name="capacityPerNode">The max content per node. </param>
        public LooseQuadTree(Rect area, Real looseness, int maxDepth, int capacityPerNode)
        {
            mArea = area;
            mCenter = area.Center;
            mMaxDepth = maxDepth;

            var paddingWidth = area.Width * looseness;
            var paddingHeight = area.Height * looseness;

            var width = area.Width + paddingWidth + paddingWidth;
            var height = area.Height + paddingHeight + paddingHeight;

            mLooseArea = new Rect(area.MinCorner - new Vector2(paddingWidth, paddingHeight), width, height);
            mLooseness = looseness;

            var maxL = Math.Max(area.Width, area.Height);
            var halfSize = maxL * Real.Half;
            var padding = maxL + maxL * mLooseness;
            mRoot = new Node(0, 1, mCenter, halfSize, padding);

            mSmallestCellSize = area.Width * Math.Pow(Real.Half, maxDepth);

            var capacity = CalculateCapacity(maxDepth);

            mNodeHasChildren = new bool[capacity];
            mActiveContent = new Dictionary<int, Collection<T>>(capacity);
            mInactiveContent = new Stack<Collection<T>>(capacity);

            mNodeQueue = new Queue<Node>(capacity);
            mNodeStack = new Stack<Node>(capacity);

            for (int i = 0; i < capacity; i++)
            {
                mInactiveContent.Push(new Collection<T>(capacityPerNode));
            }
        }

        /// <summary>
        /// Insert item into the tree
        /// </summary>
        /// <param name="item"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public bool InsertAtRect(T item, Rect rect)
        {
            if (!mArea.OverlapsRect(rect))
                return false;

            var maxL = Math.Max(rect.Width, rect.Height);

            // Using a breath first search look for the first node that fits
            {
                mNodeQueue.Enqueue(mRoot);

                while (mNodeQueue.Count > 0)
                {
                    var node = mNodeQueue.Dequeue();

                    var halfPadding = node.Padding * Real.Half;

                    // if node piece does not fit, check the children
                    // if we are at the max depth, insert here instead
                    if (node.Depth == mMaxDepth || halfPadding < maxL)
                    {
                        GetOrAddContent(node.Index).Add(item);
                        return true;
                    }

                    // Otherwise add the children because we know this can't be the lowest node due to padding
                    mNodeHasChildren[node.Index] = true;
                    EnqueueChildAtPosition(node, rect.Center);
                }

                // should never reach here due to above checks and algorithm
                Debug.Assert(false);
                return false;
            }
        }

        /// <summary>
        /// Insert item into the tree
        /// </summary>
        /// <param name="circle"></param>
        public bool InsertAtCircle(T item, Circle circle)
        {
            return InsertAtRect(item, circle.BoundingRect);
        }

        /// <summary>
        /// Remove item from the tree
        /// </summary>
        /// <param name="item"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public bool RemoveAtRect(T item, Rect rect)
        {
            if (!mArea.OverlapsRect(rect))
                return false;

            var maxL = Math.Max(rect.Width, rect.Height);

            // Using a breath first search look for the first node that fits
            {
                mNodeQueue.Enqueue(mRoot);

                while (mNodeQueue.Count > 0)
                {
                    var node = mNodeQueue.Dequeue();

                    var halfPadding = node.Padding * Real.Half;

                    // if node piece does not fit, check the children
                    // if we are at the max depth, remove here instead
                    if (node.Depth == mMaxDepth || halfPadding < maxL)
                    {
                        return RemoveAtNode(item, node);
                    }

                    // Otherwise add the children because we know this can't be the lowest node due to padding
                    EnqueueChildAtPosition(node, rect.Center);
                }

                // should never reach here due to above checks and algorithm
                Debug.Assert(false);
                return false;
            }
        }

        /// <summary>
        /// Remove item from tree
        /// </summary>
        /// <param name="circle"></param>
        public bool RemoveAtCircle(T item, Circle circle)
        {
            return RemoveAtRect(item, circle.BoundingRect);
        }

        /// <summary>
        /// Clear all of the items from storage
        /// </summary>
        public void Clear()
        {
            Array.Clear(mNodeHasChildren, 0, mNodeHasChildren.Length);

            // move contents to pool
            foreach (var pair in mActiveContent)
            {
                var content = pair.Value;
                content.Clear();
                mInactiveContent.Push(content);
            }

            mActiveContent.Clear();
        }

        /// <summary>
        /// Returns if tree is empty
        /// </summary>
        public bool IsEmpty()
        {
            if (mActiveContent.Count > 0)
                return false;

            for (int i = 0; i < mNodeHasChildren.Length; i++)
            {
                if (mNodeHasChildren[i])
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Grab some items near a position
        /// </summary>
        /// <param name="items"></param>
        /// <param name="rect"></param>
        /// <returns></returns>
        public void GatherItemsNearRect(Collection<T> items, Rect rect)
        {
            if (!mLooseArea.OverlapsRect(rect))
                return;

            rect = LooseQueryRect(rect);

            // Using a breath first search to gather all items
            {
                mNodeQueue.Enqueue(mRoot);

                while (mNodeQueue.Count > 0)
                {
                    var node = mNodeQueue.Dequeue();

                    if (mActiveContent.TryGetValue(node.Index, out Collection<T> content))
                    {
                        items.AddRange(content);
                    }

                    if (mNodeHasChildren[node.Index])
                        EnqueueChildrenOverlappingRect(node, rect);
                }
            }
        }

        /// <summary>
        /// Grab some items near a region
        /// </summary>
        public void GatherItemsNearCircle(Collection<T> items, Circle circle)
        {
            GatherItemsNearRect(items, circle.BoundingRect);
        }

        /// <summary>
        /// Check if item exists near a Rect
        /// </summary>
        public bool HasItemNearRect(T item, Rect rect)
        {
            if (!mLooseArea.OverlapsRect(rect))
                return false;

            rect = LooseQueryRect(rect);

            // Using a breath first search to look for the item
            {
                mNodeQueue.Enqueue(mRoot);

                while (mNodeQueue.Count > 0)
                {
                    var node = mNodeQueue.Dequeue();

                    if (mActiveContent.TryGetValue(node.Index, out Collection<T> content))
                    {
                        if (content.Contains(item))
                        {
                            mNodeQueue.Clear();
                            return true;
                        }
                    }

                    if (mNodeHasChildren[node.Index])
                        EnqueueChildrenOverlappingRect(node, rect);
                }
            }

            return false;
        }

        /// <summary>
        /// Get checksum of current active content
        /// </summary>
        public int GetChecksum()
        {
            return mActiveContent.Count;
        }

        // total number of nodes in a tree of the given depth
        private static int CalculateCapacity(int depth)
        {
            var numChildren = kNumChildren;
            // 1 + 4 + 16 + 64 + 256 + 1024 (+ ...)
            return (Real.IntValue(Math.Pow(Real.FromInt(numChildren), depth)) - 1) / (numChildren - 1);
        }

        // We want to grab items that are inside of our loose region only so we
        // need to adjust our query bounds.
        private Rect LooseQueryRect(Rect rect)
        {
            var maxL = Math.Max(rect.Width, rect.Height);

            if (maxL < mSmallestCellSize)
                maxL = mSmallestCellSize;

            var adjusted = maxL + maxL * mLooseness;
            var adjustedV2 = new Vector2(adjusted, adjusted);
            return new Rect(rect.Center - adjustedV2, rect.Center + adjustedV2);
        }

        private Collection<T> GetOrAddContent(int nodeIndex)
        {
            if (!mActiveContent.TryGetValue(nodeIndex, out Collection<T> content))
            {
                content = mInactiveContent.Pop();
                mActiveContent.Add(nodeIndex, content);
            }

            return content;
        }

        private void EnqueueChildAtPosition(Node parent, Vector2 position)
        {
            var localIndex = 0;

            // get the bounds for child we want
            var center = parent.Center;
            var nextHalfSize = parent.HalfSize * Real.Half;

            // set the position envelope of new child
            if (position.X >= parent.Center.X)
            {
                localIndex += kChildOnRight;
                center.X += nextHalfSize;
            }
            else
            {
                center.X -= nextHalfSize;
            }

            if (position.Y >= parent.Center.Y)
            {
                localIndex += kChildOnTop;
                center.Y += nextHalfSize;
            }
            else
            {
                center.Y -= nextHalfSize;
            }

            var index = GetChildIndex(parent.Index, localIndex);
            var nextPadding = parent.Padding * Real.Half;

            var child = new Node(index, parent.Depth + 1, center, nextHalfSize, nextPadding);

            mNodeQueue.Enqueue(child);
        }

        // insert into more than one node at the SAME level if region overlaps the Rect
        private void EnqueueChildrenOverlappingRect(Node parent, Rect rect)
        {
            // get the bounds for child for region
            var nextDepth = parent.Depth + 1;
            var nextHalfSize = parent.HalfSize * Real.Half;
            var nextPadding = parent.Padding * Real.Half;

            // 0 1
            // 2 3
            //
            if (rect.Min.Y < parent.Center.Y)
            {
                if (rect.Min.X < parent.Center.X)
                {
                    var index = GetChildIndex(parent.Index, 0);
                    var center = new Vector2(parent.Center.X - nextHalfSize, parent.Center.Y - nextHalfSize);
                    var child = new Node(index, nextDepth, center, nextHalfSize, nextPadding);
                    mNodeQueue.Enqueue(child);
                }

                if (rect.Max.X >= parent.Center.X)
                {
                    var index = GetChildIndex(parent.Index, 1);
                    var center = new Vector2(parent.Center.X + nextHalfSize, parent.Center.Y - nextHalfSize);
                    var child = new Node(index, nextDepth, center, nextHalfSize, nextPadding);
                    mNodeQueue.Enqueue(child);
                }
            }

            if (rect.Max.Y >= parent.Center.Y)
            {
                if (rect.Min.X < parent.Center.X)
                {
                    var index = GetChildIndex(parent.Index, 2);
                    var center = new Vector2(parent.Center.X - nextHalfSize, parent.Center.Y + nextHalfSize);
                    var child = new Node(index, nextDepth, center, nextHalfSize, nextPadding);
                    mNodeQueue.Enqueue(child);
                }

                if (rect.Max.X >= parent.Center.X)
                {
                    var index = GetChildIndex(parent.Index, 3);
                    var center = new Vector2(parent.Center.X + nextHalfSize, parent.Center.Y + nextHalfSize);
                    var child = new Node(index, nextDepth, center, nextHalfSize, nextPadding);
                    mNodeQueue.Enqueue(child);
                }
            }
        }

        // Order of the data just needs to be consistent and lead to no duplication
        // Root Node starts at 0
        // Child = (Parent * 4) + Local + 1
        // Which child are we?
        // 0 1
        // 2 3
        private static int GetChildIndex(int parentIndex, int localIndex)
        {
            return parentIndex * kNumChildren + localIndex + 1;
        }

        private bool RemoveAtNode(T item, Node node)
        {
            if (mActiveContent.TryGetValue(node.Index, out Collection<T> content))
            {
                var removed = content.Remove(item);

                if (removed && content.Count == 0)
                {
                    mActiveContent.Remove(node.Index);
                    mInactiveContent.Push(content);
                }

                return removed;
            }

            return false;
        }

        private readonly struct Node
        {
            public readonly int Index;

            public readonly int Depth;

            public readonly Vector2 Center;

            public readonly Real HalfSize;

            public readonly Real Padding;

            public Node(int index, int depth, Vector2 center, Real halfSize, Real padding)
            {
                Index = index;
                Depth = depth;
                Center = center;
                HalfSize = halfSize;
                Padding = padding;
            }
        }

        private const int kNumChildren = 4;
        private const int kChildOnRight = 1;
        private const int kChildOnTop = 2;

        private readonly Rect mArea;
        private readonly Node mRoot;
        private readonly Vector2 mCenter;
        private readonly int mMaxDepth;
        private readonly Real mSmallestCellSize;

        private readonly Rect mLooseArea;
        private readonly Real mLooseness;

        private readonly bool[] mNodeHasChildren;
        private readonly Dictionary<int, Collection<T>> mActiveContent;
        private readonly Stack<Collection<T>> mInactiveContent;
        private readonly Queue<Node> mNodeQueue;
        private readonly Stack<Node> mNodeStack;
    }
}
