/*
 * A region quadtree over one fixed square, mArea, which has centre mCenter and half-size
 * mHalfSize, and stores items of type T. Nodes are not stored as objects. Each node is an index:
 * the root is 0 and a child is 4 × parent + quadrant + 1. Walks rebuild Node structs with centre
 * and size as they descend. mNodeHasChildren records which indices have been subdivided, and
 * mActiveContent maps a node index to its item list. Prune sends emptied lists to
 * mInactiveContent, and GetOrAddContent reuses them. Every tree walk first clears the shared
 * scratch queue or stack, so calls must not overlap.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Diagnostics;
using Carbon.Core.Numerics.Q64;

namespace Carbon.Core.Collections
{

    public sealed class QuadTree<T>
    {
        private const int kNumChildren = 4;
        // Right and left children have opposite flags in lower order bit
        private const int kChildOnRight = 1;
        /// <summary>
        /// A quadrant index is the top bit (2) OR the right bit (1): 0 is bottom-left, 1
        /// bottom-right, 2 top-left, 3 top-right.
        /// </summary>
        private const int kChildOnTop = 2;

        /// <summary>
        /// The whole extent of the tree. Inserts, removals and queries that miss it return false or
        /// add nothing.
        /// </summary>
        private readonly Rect mArea;
        private readonly Vector2 mCenter;
        private readonly Real mHalfSize;
        /// <summary>
        /// The leaf depth. Points always land at this depth, and no walk enqueues children below
        /// it.
        /// </summary>
        private readonly int mMaxDepth;

        /// <summary>
        /// Indexed by node index and set while insertion descends. No method here resets it, not
        /// even Clear or Prune, so emptied branches are still walked.
        /// </summary>
        private readonly bool[] mNodeHasChildren;
        /// <summary>
        /// Node index → items stored at that node. A key can hold an empty list after removals
        /// until Prune runs.
        /// </summary>
        private readonly Dictionary<int, Collection<T>> mActiveContent;
        /// <summary>
        /// Pool of emptied lists that GetOrAddContent reuses. Clear drops lists without returning
        /// them here.
        /// </summary>
        private readonly Stack<Collection<T>> mInactiveContent;

        private readonly Queue<Node> mNodeQueue;
        private readonly Stack<Node> mNodeStack;

        /// <summary>
        /// Builds a fresh struct on every access: index 0, depth 0, covering the whole area.
        /// </summary>
        private Node Root
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return new Node(0, 0, mCenter, mHalfSize); }
        }

        /// <summary>
        /// Descends one quadrant per level from the root to mMaxDepth and appends the item at that
        /// leaf. Duplicates are not detected, so inserting the same item twice stores it twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InsertAtPosition(T item, Vector2 position)
        {
            bool wasInserted = false;

            if (mArea.Contains(position))
            {
                mNodeQueue.Clear();
                Node root = Root;
                Node node = root;
                while (node.Depth < mMaxDepth)
                {
                    // This must be set before EnqueueChildAtPosition runs. That method enqueues
                    // nothing for an unmarked node, and Dequeue would then throw on the empty
                    // queue.
                    mNodeHasChildren[node.Index] = true;
                    EnqueueChildAtPosition(node, position);
                    node = mNodeQueue.Dequeue();
                }
                GetOrAddContent(node.Index).Add(item);
                wasInserted = true;
            }

            return wasInserted;
        }

        /// <summary>
        /// The gate tests overlap, not containment, so a rect partly outside mArea is still
        /// accepted. The result is true whenever the rect overlaps the area.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InsertAtRect(T item, Rect rect)
        {
            if (rect.Overlaps(mArea))
            {
                mNodeQueue.Clear();
                Node root = Root;
                AddToDeepestNodeContaining(item, root, rect);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stores the item by the circle's bounding box, after the circle itself passes the overlap
        /// test.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool InsertAtCircle(T item, Circle circle)
        {
            if (circle.Overlaps(mArea))
            {
                mNodeQueue.Clear();
                Node root = Root;
                AddToDeepestNodeContaining(item, root, circle.BoundingBox());
                return true;
            }
            return false;
        }

        /// <summary>
        /// The circle only decides whether the search runs. RemoveAtNode then searches from the
        /// root without using the circle, so any circle that overlaps the area gives the same
        /// result.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveAtCircle(T item, Circle circle)
        {
            if (circle.Overlaps(mArea))
            {
                mNodeQueue.Clear();
                Node root = Root;
                mNodeQueue.Enqueue(root);
                return RemoveAtNode(item, root);
            }

            return false;
        }

        /// <summary>
        /// Like RemoveAtCircle, the position only gates the search; removal looks through the whole
        /// subdivided tree.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveAtPosition(T item, Vector2 position)
        {
            if (mArea.Contains(position))
            {
                mNodeQueue.Clear();
                Node root = Root;
                mNodeQueue.Enqueue(root);
                return RemoveAtNode(item, root);
            }

            return false;
        }

        /// <summary>
        /// The rect only gates the search; RemoveAtNode ignores it after that.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool RemoveAtRect(T item, Rect rect)
        {
            if (rect.Overlaps(mArea))
            {
                mNodeQueue.Clear();
                Node root = Root;
                mNodeQueue.Enqueue(root);
                return RemoveAtNode(item, root);
            }

            return false;
        }

        /// <summary>
        /// Sends empty lists back to the pool and deletes their keys. Keys are gathered first
        /// because removing from a Dictionary while enumerating it throws
        /// InvalidOperationException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Prune()
        {
            // Find all active content that no longer has content, and delete that content.
            var keysToDelete = new Stack<int>();
            foreach (var item in mActiveContent)
            {
                if (item.Value.Count == 0)
                {
                    mInactiveContent.Push(item.Value);
                    keysToDelete.Push(item.Key);
                }
            }
            while (keysToDelete.Count > 0)
            {
                mActiveContent.Remove(keysToDelete.Pop());
            }
        }

        /// <summary>
        /// Forgets every stored list, so IsEmpty becomes true. The lists are not pooled, and the
        /// subdivision flags stay set.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Clear()
        {
            mActiveContent.Clear();
        }

        /// <summary>
        /// Counts stored lists, not items. A list emptied by a removal still counts until Prune
        /// runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEmpty()
        {
            return mActiveContent.Count == 0;
        }

        /// <summary>
        /// Appends to items without clearing it first. It adds the root's list, then the list of
        /// each node on the single quadrant path that holds position, stopping where subdivision
        /// ends.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherItemsNearPosition(Collection<T> items, Vector2 position)
        {
            if (mArea.Contains(position))
            {
                // Find all nodes where content rect contains.
                mNodeQueue.Clear();

                Collection<T> rootContent;
                // The root is read here because the loop below starts from the root's children.
                if (mActiveContent.TryGetValue(0, out rootContent))
                {
                    items.AddRange(rootContent);
                }

                Node root = Root;
                EnqueueChildAtPosition(root, position);
                // EnqueueChildAtPosition adds at most one node, so the queue never holds more than
                // one entry and the loop follows a single path.
                while (mNodeQueue.Count > 0)
                {
                    Node node = mNodeQueue.Dequeue();

                    bool isInserted = mActiveContent.TryGetValue(node.Index, out Collection<T> content);
                    if (isInserted)
                    {
                        items.AddRange(content);
                    }

                    EnqueueChildAtPosition(node, position);
                }
            }
        }

        /// <summary>
        /// Breadth-first walk over every subdivided node whose quadrant overlaps rect, appending
        /// each node's stored list. The root's list is always included once rect overlaps mArea.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherItemsNearRect(Collection<T> items, Rect rect)
        {
            if (rect.Overlaps(mArea))
            {
                mNodeQueue.Clear();

                Collection<T> rootContent;
                if (mActiveContent.TryGetValue(0, out rootContent))
                {
                    items.AddRange(rootContent);
                }

                // Find all nodes that contain items and add them to the triggered set.
                Node root = Root;
                EnqueueChildrenOverlappingRect(root, rect);
                while (mNodeQueue.Count > 0)
                {
                    Node node = mNodeQueue.Dequeue();

                    bool isInserted = mActiveContent.TryGetValue(node.Index, out Collection<T> content);
                    if (isInserted)
                    {
                        items.AddRange(content);
                    }

                    EnqueueChildrenOverlappingRect(node, rect);
                }
            }
        }

        /// <summary>
        /// Works the same way as the rect query, using the circle's bounding box. Nodes that touch
        /// only the corners of the box outside the circle are included as well. The box is computed
        /// again at each step.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GatherItemsNearCircle(Collection<T> items, Circle circle)
        {
            if (circle.Overlaps(mArea))
            {
                mNodeQueue.Clear();

                Collection<T> rootContent;
                if (mActiveContent.TryGetValue(0, out rootContent))
                {
                    items.AddRange(rootContent);
                }

                // Find all nodes that contain items and add them to the triggered set.
                Node root = Root;
                EnqueueChildrenOverlappingRect(root, circle.BoundingBox());
                while (mNodeQueue.Count > 0)
                {
                    Node node = mNodeQueue.Dequeue();

                    bool isInserted = mActiveContent.TryGetValue(node.Index, out Collection<T> content);
                    if (isInserted)
                    {
                        items.AddRange(content);
                    }

                    EnqueueChildrenOverlappingRect(node, circle.BoundingBox());
                }
            }
        }

        /// <summary>
        /// Follows the same single path as GatherItemsNearPosition but stops at the first list that
        /// contains item. The root is pushed onto the stack, so its list is also looked up again on
        /// the first pop.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasItemNearPosition(T item, Vector2 position)
        {
            if (mArea.Contains(position))
            {
                mNodeStack.Clear();
                mNodeQueue.Clear();
                Node root = Root;
                mNodeStack.Push(root);

                if (mActiveContent.TryGetValue(0, out Collection<T> rootContent))
                {
                    if (rootContent.Contains(item))
                    {
                        return true;
                    }
                }

                while (mNodeStack.Count > 0)
                {
                    Node node = mNodeStack.Pop();

                    bool isInserted = mActiveContent.TryGetValue(node.Index, out Collection<T> content);
                    if (isInserted && content?.Contains(item) == true)
                    {
                        return true;
                    }
                    EnqueueChildAtPosition(node, position);
                    // The Enqueue helpers write only to mNodeQueue, so their output is moved onto
                    // the stack here to continue depth-first.
                    while (mNodeQueue.Count > 0)
                    {
                        mNodeStack.Push(mNodeQueue.Dequeue());
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// A stack-based form of GatherItemsNearRect that returns true at the first overlapping
        /// node whose list contains item.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasItemNearRect(T item, Rect rect)
        {
            if (rect.Overlaps(mArea))
            {
                mNodeStack.Clear();
                mNodeQueue.Clear();
                mNodeStack.Push(Root);

                if (mActiveContent.TryGetValue(0, out Collection<T> rootContent))
                {
                    if (rootContent.Contains(item))
                    {
                        return true;
                    }
                }

                // Find all nodes that contain items and add them to the triggered set.
                while (mNodeStack.Count > 0)
                {
                    Node node = mNodeStack.Pop();

                    bool isInserted = mActiveContent.TryGetValue(node.Index, out Collection<T> content);
                    if (isInserted && content?.Contains(item) == true)
                    {
                        return true;
                    }
                    EnqueueChildrenOverlappingRect(node, rect);
                    while (mNodeQueue.Count > 0)
                    {
                        mNodeStack.Push(mNodeQueue.Dequeue());
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Folds each stored list's node index and item count, not the items themselves, using the
        /// FNV multiply-then-XOR step. unchecked lets the products wrap. The result depends on the
        /// dictionary's enumeration order as well as its contents, and lists that are empty but not
        /// yet pruned still contribute.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetChecksum()
        {
            // start fnv hash
            int checksum = unchecked((int) 2166136261);
            unchecked
            {
                foreach (var activeContent in mActiveContent)
                {
                    checksum = (checksum * 16777619) ^ activeContent.Key;
                    checksum = (checksum * 16777619) ^ activeContent.Value.Count;
                }
            }

            return checksum;
        }

        #region Private Methods

        /// <summary>
        /// Counts the nodes at depths 0 to depth−1: depth 3 gives 1 + 4 + 16 = 21, and depth 0
        /// gives 0. This matches GetChildIndex's layout, where the indices below
        /// CalculateCapacity(d) are exactly the nodes shallower than d.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int CalculateCapacity(int depth)
        {
            int nodeCount = 0;
            int nodesAtThisDepth = 1;

            for (int d = 0; d < depth; d++)
            {
                nodeCount += nodesAtThisDepth;
                nodesAtThisDepth *= kNumChildren;
            }

            return nodeCount;
        }

        /// <summary>
        /// Returns the existing list for the node, otherwise a pooled one, otherwise a new list
        /// pre-grown with Grow(50). Pooled lists are empty because Prune pools only lists with
        /// Count 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Collection<T> GetOrAddContent(int nodeIndex)
        {
            Collection<T> content;
            if (!mActiveContent.TryGetValue(nodeIndex, out content))
            {
                if (mInactiveContent.Count > 0)
                {
                    content = mInactiveContent.Pop();
                }
                else
                {
                    content = new Collection<T>();
                    content.Grow(50);
                }
                mActiveContent[nodeIndex] = content;
            }

            return content;
        }

        /// <summary>
        /// Enqueues the one child quadrant that holds position. It adds nothing at max depth or for
        /// a node that is not subdivided. The comparisons are strict, so a point exactly on a
        /// centre line goes to the bottom or left child. Example: parent index 0, centre (0,0),
        /// half-size 8, position (3,−5) gives quadrant 1, child index 2, centre (4,−4), half-size
        /// 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnqueueChildAtPosition(Node parent, Vector2 position)
        {
            if (parent.Depth >= mMaxDepth)
            {
                return;
            }

            // If node has no children, abort, as there is nothing to enqueue.
            int nodeIndex = parent.Index;
            if (!mNodeHasChildren[nodeIndex])
            {
                return;
            }

            // Otherwise, find the correct child to enqueue and return.

            // Calculate child index.
            int childIndex = 0;

            bool isAboveCenter = position.Y >  parent.Center.Y;
            if (isAboveCenter)
            {
                childIndex |= kChildOnTop;
            }

            bool isRightOfCenter = position.X > parent.Center.X;
            if (isRightOfCenter)
            {
                childIndex |= kChildOnRight;
            }

            // Get the child index for the current depth and local index, and enqueue it.
            int child = GetChildIndex(nodeIndex, childIndex);

            // Calculate new center and half size.
            Real halfSize = parent.HalfSize * Real.OneOverTwo;
            Vector2 center;
            center.X = isRightOfCenter ? parent.Center.X + halfSize : parent.Center.X - halfSize;
            center.Y = isAboveCenter ? parent.Center.Y + halfSize : parent.Center.Y - halfSize;

            Node node = new Node(child, parent.Depth + 1, center, halfSize);
            mNodeQueue.Enqueue(node);
        }

        /// <summary>
        /// Enqueues every child quadrant of a subdivided node that overlaps rect, so several
        /// branches can be followed at once.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnqueueChildrenOverlappingRect(Node parent, Rect rect)
        {
            if (parent.Depth >= mMaxDepth)
            {
                return;
            }

            // If node has no children, abort, as there is nothing to enqueue.
            int nodeIndex = parent.Index;
            if (!mNodeHasChildren[nodeIndex])
            {
                return;
            }

            // Otherwise, find the correct children to enqueue and return.
            Real halfSize = parent.HalfSize * Real.OneOverTwo;
            Assert.IsTrue(halfSize == Real.One * 0.5f * parent.HalfSize);

            // Check each child to see if it overlaps.
            for (int corner = 0; corner < 4; ++corner)
            {
                // corner / 2 gives the top bit and corner % 2 the right bit, so each corner value
                // equals its quadrant index.
                bool cornerIsAboveCenter = corner / 2 == 1;
                bool cornerIsRightOfCenter = corner % 2 == 1;

                int childIndex = 0;
                if (cornerIsAboveCenter)
                {
                    childIndex |= kChildOnTop;
                }
                if (cornerIsRightOfCenter)
                {
                    childIndex |= kChildOnRight;
                }

                Vector2 center;
                center.X = cornerIsRightOfCenter ? parent.Center.X + halfSize : parent.Center.X - halfSize;
                center.Y = cornerIsAboveCenter ? parent.Center.Y + halfSize : parent.Center.Y - halfSize;

                Rect childRect = new Rect(center, halfSize);
                if (childRect.Overlaps(rect))
                {
                    // Get the child index for the current depth and local index, and enqueue it.
                    int child = GetChildIndex(nodeIndex, childIndex);
                    // This holds by construction. A child square's edges lie exactly on the
                    // parent's centre lines, and IsStraddling uses strict comparisons.
                    Assert.IsTrue(!IsStraddling(childRect, parent),
                        "Store per child not node ");

                    Node node = new Node(child, parent.Depth + 1, center, halfSize);
                    mNodeQueue.Enqueue(node);
                }
            }
        }

        /// <summary>
        /// Descends toward the rect's centre (X, Y), marking each node it passes as subdivided. It
        /// stops at max depth or at the first node whose centre lines the rect crosses, and stores
        /// the item there. Example: root centre (0,0), half-size 8, rect at (4,4) with half-size 1
        /// goes to child 4, centred at (4,4), which the rect straddles, so it is stored at index 4.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddToDeepestNodeContaining(T item, Node root, Rect rect)
        {
            Vector2 rectCenter;
            rectCenter.X = rect.X;
            rectCenter.Y = rect.Y;

            Node node = root;
            while (node.Depth < mMaxDepth && !IsStraddling(rect, node))
            {
                mNodeHasChildren[node.Index] = true;
                // Clearing on every step ensures that Dequeue returns the child that was just
                // enqueued.
                mNodeQueue.Clear();
                EnqueueChildAtPosition(node, rectCenter);
                node = mNodeQueue.Dequeue();
            }

            GetOrAddContent(node.Index).Add(item);
        }

        /// <summary>
        /// Children of node p take indices 4p+1 to 4p+4, so every node index is unique without
        /// storing any links: root 0 → 1..4, node 1 → 5..8.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static int GetChildIndex(int parentIndex, int localIndex)
        {
            return (kNumChildren * parentIndex) + localIndex + 1;
        }

        /// <summary>
        /// True when the rect crosses the node's vertical centre line or its horizontal one,
        /// because &amp;&amp; binds tighter than ||. Touching a line exactly does not count, and
        /// the node's outer bounds are not checked.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool IsStraddling(Rect rect, Node node)
        {
            return (rect.X + rect.HalfSize > node.Center.X) &&
                   (rect.X - rect.HalfSize < node.Center.X) ||
                   (rect.Y + rect.HalfSize > node.Center.Y) &&
                   (rect.Y - rect.HalfSize < node.Center.Y);
        }

        /// <summary>
        /// The caller must enqueue the start node; the node parameter is replaced by the first
        /// dequeued entry. When the item is found at a node, it is removed there and that node's
        /// children are not searched. The list can end up empty and stays active until Prune runs.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool RemoveAtNode(T item, Node node)
        {
            bool wasDeleted = false;

            while (mNodeQueue.Count > 0)
            {
                node = mNodeQueue.Dequeue();
                int nodeIndex = node.Index;
                bool isInserted = mActiveContent.TryGetValue(node.Index, out Collection<T> content);

                if (isInserted && content?.Contains(item) == true)
                {
                    //if storage stratergy is per rect
                    content.RemoveSwapOut(item);
                    wasDeleted = true;

                }
                else
                {
                    // Each child square lies inside the node's own square, so this enqueues every
                    // child of a subdivided node and the search covers the whole subdivided tree.
                    EnqueueChildrenOverlappingRect(node, new Rect(node.Center, node.HalfSize));
                }
            }

            return wasDeleted;
        }

        #endregion

        /// <summary>
        /// A value handle rebuilt during each walk. Index is the key into mNodeHasChildren and
        /// mActiveContent, and Center with HalfSize gives the node's square.
        /// </summary>
        private struct Node
        {
            public readonly int Index;
            public readonly int Depth;
            public readonly Vector2 Center;
            public readonly Real HalfSize;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Node(int index, int depth, Vector2 center, Real halfSize)
            {
                Index = index;
                Depth = depth;
                Center = center;
                HalfSize = halfSize;
            }
        }
    }
}
