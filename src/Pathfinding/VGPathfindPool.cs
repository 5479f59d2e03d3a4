/*
 * Pre-builds pools of path nodes, path edges, node lists and neighbour-handle lists, so a search
 * can take and return objects instead of allocating. Initialize sizes and fills every pool; Get
 * methods pop, Return methods push, and Shutdown hands whatever the pools currently hold to the
 * disposer. Initialize must run before the first Get, since only it fills the pools.
 */
using System.Runtime.CompilerServices;
using Carbon.Core.Collections;
using Carbon.Core.Pooling;

namespace Carbon.Core.Pathfinding
{
    public sealed class VGPathfindPool
    {
        /// <summary>
        /// Sets three sizes at once: the node-list pool size is capacity / 100, the
        /// neighbour-handle pool size is capacity * 100, and each node list is created with room
        /// for 100.
        /// </summary>
        private const int kExpectedMaxNodesPerObstacle = 100;

        private int mExpectedMaxNeighbours;

        private readonly StackPool<VGPathNode> mNodePool;
        private readonly StackPool<VGPathEdge> mEdgePool;

        private readonly StackPool<Collection<VGPathNode>> mNodeCollectionPool;
        private readonly StackPool<Collection<VGPathNodeNeighbourHandle>> mNodeNeighbourHandlePool;

        /// <summary>
        /// With the workpad's arguments for 1,000 expected nodes (capacity 2,000, ratio 10, growth
        /// 100), this builds 2,000 nodes growing by 100, 20,000 edges growing by 20,000, 20 node
        /// lists and 200,000 neighbour-handle lists.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Initialize(int capacity, int edgeToNodeRatio, int growthAmount, int expectedMaxNeighbours)
        {
            // Stored before the fill loops because CreateNodeNeighbourHandle reads it to size each
            // list.
            mExpectedMaxNeighbours = expectedMaxNeighbours;

            mNodePool.Initialize(capacity, growth: growthAmount);
            mEdgePool.Initialize(capacity * edgeToNodeRatio, growth: capacity * edgeToNodeRatio);

            // Integer division: a capacity under 100 gives a node-list pool of size 0.
            mNodeCollectionPool.Initialize(capacity / kExpectedMaxNodesPerObstacle);
            mNodeNeighbourHandlePool.Initialize(capacity * kExpectedMaxNodesPerObstacle);


            for (int i = 0; i < capacity; i++)
                mNodePool.Add(new VGPathNode());

            for (int i = 0; i < capacity * edgeToNodeRatio; i++)
                mEdgePool.Add(new VGPathEdge());

            // These two loops fill up to each pool's MaxCapacity as set by Initialize above.
            for (int i = 0; i < mNodeCollectionPool.MaxCapacity; i++)
                mNodeCollectionPool.Add(CreateNodeCollection());

            for (int i = 0; i < mNodeNeighbourHandlePool.MaxCapacity; i++)
                mNodeNeighbourHandlePool.Add(CreateNodeNeighbourHandle());
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Shutdown()
        {
            // Each pool is passed with its current Count, so objects handed out and not returned
            // are outside what is disposed.
            QuickCollectionDisposer.DisposeCollection(mNodePool, mNodePool.Count);
            QuickCollectionDisposer.DisposeCollection(mEdgePool, mEdgePool.Count);
            QuickCollectionDisposer.DisposeCollection(mNodeCollectionPool, mNodeCollectionPool.Count);
            QuickCollectionDisposer.DisposeCollection(mNodeNeighbourHandlePool, mNodeNeighbourHandlePool.Count);
        }

        #region Getters & Setters

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VGPathNode GetNode()
        {
            // A popped node keeps whatever state its last user left; the workpad primes nodes
            // before returning them.
            return mNodePool.Pop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReturnNode(VGPathNode node)
        {
            mNodePool.Push(node);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VGPathEdge GetEdge()
        {
            return mEdgePool.Pop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReturnEdge(VGPathEdge edge)
        {
            mEdgePool.Push(edge);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Collection<VGPathNode> GetNodeCollection()
        {
            return mNodeCollectionPool.Pop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ReturnNodeCollection(Collection<VGPathNode> nodeCollection)
        {
            mNodeCollectionPool.Push(nodeCollection);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Collection<VGPathNodeNeighbourHandle> GetNodeNeighbourHandleCollection()
        {
            return mNodeNeighbourHandlePool.Pop();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ReturnNodeNeighbourHandleCollection(Collection<VGPathNodeNeighbourHandle> collection)
        {
            mNodeNeighbourHandlePool.Push(collection);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void PrimeNodeNeighbourCollections(VGPathNode newNode)
        {
            // Two separate lists from the pool, one per side, so right and left neighbours never
            // share storage.
            newNode.NeighboursInRightRegion = GetNodeNeighbourHandleCollection();
            newNode.NeighboursInLeftRegion = GetNodeNeighbourHandleCollection();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Collection<VGPathNode> CreateNodeCollection()
        {
            return new Collection<VGPathNode>(kExpectedMaxNodesPerObstacle);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Collection<VGPathNodeNeighbourHandle> CreateNodeNeighbourHandle()
        {
            // Sized to the expected neighbour count given to Initialize.
            return new Collection<VGPathNodeNeighbourHandle>(mExpectedMaxNeighbours);
        }

        #endregion
    }
}
