/*
 * Builds a tree of nodes. Each node holds a value, a link to its parent, and a SortedDictionary of
 * children keyed by K, so any walk over children follows ascending key order. Structural edits
 * work on the parent's child map and the node's parent link together, and the tree stays
 * consistent only while both agree. Depth-first and breadth-first walks use an explicit Stack or
 * Queue instead of recursion, and the search and visit helpers reuse the same pre-order. Comparing
 * two nodes looks only at their values, never at keys or position.
 */
using Carbon.Core.Diagnostics;
using Carbon.Core.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Collections
{
    public partial class OrderedDictionaryTreeNode<K, V> : IComparable<OrderedDictionaryTreeNode<K, V>>, IEnumerable<OrderedDictionaryTreeNode<K, V>> where K : IComparable<K>
    {
        /// <summary>
        /// The "value" that this Node is associated with.
        /// </summary>
        public readonly V NodeObject;
        /// <summary>
        /// Used to keep track of what this Node's children are, and how to retrieve or create
        /// new children as needed.
        /// </summary>
        private readonly SortedDictionary<K, OrderedDictionaryTreeNode<K, V>> mChildren;

        /// <summary>
        /// Wrapped backing property for ParentNode
        /// </summary>
        private OrderedDictionaryTreeNode<K, V> mParent;
        /// <summary>
        /// Wrapped backing property for Key
        /// </summary>
        private K mKey;

        /// <summary>
        /// Creates a node holding nodeObject under key; a root node has a null parent.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OrderedDictionaryTreeNode(K key, V nodeObject, OrderedDictionaryTreeNode<K, V> parent)
        {
            mKey = key;
            NodeObject = nodeObject;
            mParent = parent;
            // The constructor does not add this node to the parent's map. Callers such as
            // AddObjectAsNewChild must register it there themselves.
            mChildren = new SortedDictionary<K, OrderedDictionaryTreeNode<K, V>>();
        }

        public K Key
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mKey; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set
            {
                // Only a real change assigns a new key and runs the check. The assertion tests the
                // new key against the parent's map, which is still filed under the old key,
                // because this setter does not re-key that map.
                if (!Equals(mKey, value))
                {
                    mKey = value;
                    Assert.IsTrue(Parent == null || (!Parent.mChildren.ContainsKey(mKey)),string.Format("Key {0} already exists", mKey));
                }
            }
        }

        /// <summary>
        /// The number of direct children associated with this node.
        /// </summary>
        public int ChildCount
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mChildren.Count; }
        }

        /// <summary>
        /// Indicates if this node has any children.
        /// </summary>
        public bool HasChildren
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mChildren.Count > 0; }
        }

        /// <summary>
        /// The parent node of this instance.
        /// </summary>
        public OrderedDictionaryTreeNode<K, V> Parent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mParent; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            private set { mParent = value; }
        }

        /// <summary>
        /// Returns if the node is a leaf (has no children).
        /// </summary>
        public bool IsLeafNode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return mChildren.Count == 0; }
        }

        /// <summary>
        /// Nodes compare by their values only when the value implements IComparable&lt;V&gt;. A
        /// null other, a null value or a value that is not comparable gives 0, which treats the
        /// nodes as equal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(OrderedDictionaryTreeNode<K, V> other)
        {
            if (other != null && NodeObject is IComparable<V>)
            {
                return (NodeObject as IComparable<V>).CompareTo(other.NodeObject);
            }

            return 0;
        }

        /// <summary>
        /// Pre-order walk that starts with this node. Children are pushed in ascending key order,
        /// so the stack pops the highest key first. With children a, b, c the order is: this node,
        /// then c and its whole subtree, then b's subtree, then a's.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<OrderedDictionaryTreeNode<K, V>> DepthFirstNodeEnumerator()
        {
            var stack = new Stack<OrderedDictionaryTreeNode<K, V>>();

            stack.Push(this);
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                yield return current;

                foreach (OrderedDictionaryTreeNode<K, V> child in current.mChildren.Values)
                {
                    stack.Push(child);
                }
            }
        }

        /// <summary>
        /// Level-order walk that starts with this node. Within each parent, the queue keeps the
        /// SortedDictionary's ascending key order, so siblings come out lowest key first.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<OrderedDictionaryTreeNode<K, V>> BreadthFirstNodeEnumerator()
        {
            var queue = new Queue<OrderedDictionaryTreeNode<K, V>>();

            queue.Enqueue(this);
            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                yield return current;

                foreach (OrderedDictionaryTreeNode<K, V> child in current.mChildren.Values)
                {
                    queue.Enqueue(child);
                }
            }
        }

        /// <summary>
        /// A foreach over a node yields only its direct children, in key order. It does not yield
        /// the node itself or deeper descendants; the two walk methods above cover those.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerator<OrderedDictionaryTreeNode<K, V>> GetEnumerator()
        {
            return mChildren.Values.GetEnumerator();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Creates a new child node associated with childObject.
        /// </summary>
        /// <param name="childObject">The object to be associated with the new node</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OrderedDictionaryTreeNode<K, V> AddObjectAsNewChild(K key, V childObject)
        {
            var result = new OrderedDictionaryTreeNode<K, V>(key, childObject, this);
            // SortedDictionary.Add throws ArgumentException on a duplicate key. That happens after
            // the new node is built, and the discarded node never joins the tree.
            mChildren.Add(key, result);
            return result;
        }

        /// <summary>
        /// Detaches this node from its parent, and its subtree stays linked below it. A root has a
        /// null Parent, so the first statement throws NullReferenceException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void RemoveNodeFromTree()
        {
            this.Parent.mChildren.Remove(this.Key);
            this.Parent = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ClearChildren()
        {
            // Only this node's map is emptied. The removed children keep their Parent link to this
            // node.
            this.mChildren.Clear();
        }

        /// <summary>
        /// Links an existing node under this one and throws ArgumentException if the key is already
        /// taken. It sets only this map and the child's Parent. The child stays in any previous
        /// parent's map, so a node must be detached before it is moved; ReParentNode does that
        /// removal itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddNodeAsChild(OrderedDictionaryTreeNode<K, V> childNode)
        {
            if (this.mChildren.ContainsKey(childNode.mKey))
            {
                throw new ArgumentException(
                    string.Format("Directory {0} already exists in this path.", childNode.mKey));
            }

            this.mChildren[childNode.mKey] = childNode;
            childNode.Parent = this;
        }


        /// <summary>
        /// Both checks run before anything changes, so a failed rename leaves the tree as it was.
        /// Renaming to the current key throws too, because that key is already in the parent's map.
        /// SortedDictionary keys cannot change in place, so the entry is removed, mKey is updated,
        /// and the node is filed again under the new key.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Rename(K newKey)
        {
            if (this.mParent == null)
            {
                throw new InvalidOperationException("Cannot rename the root node of a data tree.");
            }

            if (this.mParent.mChildren.ContainsKey(newKey))
            {
                throw new ArgumentException(
                    string.Format("Directory {0} already exists in this path.", newKey));
            }

            this.mParent.mChildren.Remove(mKey);
            this.mKey = newKey;
            this.mParent.mChildren[mKey] = this;
        }

        /// <summary>
        /// Moves this node and its subtree under newParent and keeps its key. When newParent is the
        /// current parent, the duplicate check is skipped and the node is removed and reinserted
        /// under the same key. Callers must keep newParent outside this node's subtree;
        /// IsAncestorOf(newParent) tells whether it lies inside.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReParentNode(OrderedDictionaryTreeNode<K, V> newParent)
        {
            if (this.mParent == null)
            {
                throw new InvalidOperationException("Cannot reparent the root node of a data tree.");
            }

            if (newParent == null)
            {
                throw new ArgumentException("Properly select a tree node to reparent to");
            }

            if (newParent != this.mParent && newParent.mChildren.ContainsKey(Key))
            {
                throw new ArgumentException(
                    string.Format("Directory {0} already exists in this path.", Key));
            }

            // This final check can still throw before mParent changes, so every failure path
            // leaves the links untouched.
            if (!this.mParent.mChildren.Remove(Key))
            {
                throw new ArgumentException("Unable to find node " + Key.ToString() + " in myself!");
            }

            this.mParent = newParent;

            this.mParent.mChildren[Key] = this;
        }

        /// <summary>
        /// Climbs parent links from otherNode, so the cost is otherNode's depth. The test is
        /// inclusive: a.IsAncestorOf(a) returns true.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsAncestorOf(OrderedDictionaryTreeNode<K, V> otherNode)
        {
            if (otherNode == null)
            {
                return false;
            }
            while (otherNode != null)
            {
                if (otherNode == this)
                {
                    return true;
                }
                otherNode = otherNode.mParent;
            }
            return false;
        }

        /// <summary>
        /// The mirror of IsAncestorOf with the same inclusive rule, so a node counts as its own
        /// descendant.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsDescendantOf(OrderedDictionaryTreeNode<K, V> otherNode)
        {
            if (otherNode == null)
            {
                return false;
            }
            return otherNode.IsAncestorOf(this);
        }

        /// <summary>
        /// Follows Parent links until one is null. A root returns itself.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public OrderedDictionaryTreeNode<K, V> GetRoot()
        {
            var node = this;

            while (node.Parent != null)
            {
                node = node.Parent;
            }

            return node;
        }

        /// <summary>
        /// Does this node have a child node at the given key?
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool HasChildAt(K key)
        {
            return mChildren.ContainsKey(key);
        }

        /// <summary>
        /// Looks only at direct children. When the key is missing, result is left as null by
        /// TryGetValue.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryGetChild(K key, out OrderedDictionaryTreeNode<K, V> result)
        {
            if (mChildren.TryGetValue(key, out result))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Returns the first direct child, in ascending key order, whose value is not null and
        /// meets the condition. Null values are skipped without calling the predicate.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindChildWhere(Predicate<V> condition, out OrderedDictionaryTreeNode<K, V> result)
        {
            foreach (OrderedDictionaryTreeNode<K, V> child in mChildren.Values)
            {
                if (child.NodeObject != null && condition(child.NodeObject))
                {
                    result = child;
                    return true;
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// Searches every node below this one in the same pre-order as DepthFirstNodeEnumerator,
        /// taking the highest key first among siblings. The match returned is the first in that
        /// order, not the shallowest. Null values are skipped.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindDescendantWhere(Predicate<V> condition, out OrderedDictionaryTreeNode<K, V> result)
        {
            var stack = new Stack<OrderedDictionaryTreeNode<K, V>>();

            stack.Push(this);
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                // This node is pushed only to start the walk. It is recognised by reference and
                // never tested against the condition.
                if (current != this)
                {
                    if (current.NodeObject != null && condition(current.NodeObject))
                    {
                        result = current;
                        return true;
                    }
                }

                foreach (OrderedDictionaryTreeNode<K, V> node in current.mChildren.Values)
                {
                    stack.Push(node);
                }
            }

            result = null;
            return false;
        }

        /// <summary>
        /// The action must not add or remove children of this node. Doing so changes the
        /// SortedDictionary during enumeration, and its enumerator then throws
        /// InvalidOperationException.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ForEachChild(Action<OrderedDictionaryTreeNode<K, V>> action)
        {
            foreach (OrderedDictionaryTreeNode<K, V> child in mChildren.Values)
            {
                action(child);
            }
        }

        /// <summary>
        /// Visits every node below this one, but not this node, in stack pre-order. A node's
        /// children are read after the action runs on it, so children the action adds to the
        /// visited node are visited too.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ForEachDescendant(Action<OrderedDictionaryTreeNode<K, V>> action)
        {
            var stack = new Stack<OrderedDictionaryTreeNode<K, V>>();

            stack.Push(this);
            while (stack.Count > 0)
            {
                var current = stack.Pop();
                if (current != this)
                {
                    action(current);
                }

                foreach (OrderedDictionaryTreeNode<K, V> node in current.mChildren.Values)
                {
                    stack.Push(node);
                }
            }
        }
    }
}
