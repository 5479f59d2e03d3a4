/*
 * Builds an undirected graph whose edges are decided by a pluggable comparer, and searches that
 * graph for its largest clique. Graph.AddVertex takes a vertex from a pool, asks the comparer
 * about the new vertex against every existing one, and links matching pairs in both directions.
 * GraphThresholdComparer turns a delegate plus a stored threshold into such a comparer.
 * GraphMaxCliqueFinder walks the vertices in insertion order and, for each one, recursively grows
 * a stack of mutually adjacent vertices, copying it into the caller's collection whenever it beats
 * the best size so far. Its scratch collections are instance fields, so one finder runs one search
 * at a time.
 */
using System;
using Carbon.Core.Collections;
using Carbon.Core.Pooling;
using System.Runtime.CompilerServices;

namespace Carbon.Core.Numerics.Graph
{
    public class Graph<TVertexType> where TVertexType : IEquatable<TVertexType>
    {
        /// <summary>
        /// Insertion order here is the order GraphMaxCliqueFinder walks the vertices in.
        /// </summary>
        public readonly Collection<GraphVertex<TVertexType>>    Vertices = new Collection<GraphVertex<TVertexType>>();
        /// <summary>
        /// Supplies the GraphVertex objects handed out by AddVertex; a reserved vertex may be a
        /// reused one, so AddVertex overwrites its Data.
        /// </summary>
        private readonly StackPool<GraphVertex<TVertexType>>    mVertexPool;
        private readonly IGraphComparer<TVertexType>            mGraphComparer;

	    [MethodImpl(MethodImplOptions.NoInlining)]
	    public Graph() : this(null)
        {
        }

	    [MethodImpl(MethodImplOptions.NoInlining)]
	    public Graph(IGraphComparer<TVertexType> graphComparer)
        {
            mGraphComparer = graphComparer;
            mVertexPool = new StackPool<GraphVertex<TVertexType>>(GraphConfig.kExpectedMaxGraphSize, GraphConfig.kGraphGrowthSize);
        }

	    [MethodImpl(MethodImplOptions.NoInlining)]
	    public void Initialize()
        {
        }

	    [MethodImpl(MethodImplOptions.NoInlining)]
	    public void Shutdown()
        {
            // Release only clears each vertex's neighbour set; the list is emptied afterwards so
            // no vertex keeps links to vertices outside the graph.
            foreach (GraphVertex<TVertexType> vertex in Vertices)
            {
                vertex.Release();
            }
            Vertices.Clear();
        }

	    [MethodImpl(MethodImplOptions.NoInlining)]
	    public void Clear()
        {
            foreach (GraphVertex<TVertexType> vertex in Vertices)
            {
                // Neighbour sets are cleared first because vertices hold references to each other,
                // and clearing only the list would leave those links in place.
                vertex.Neighbours.Clear();
            }
            Vertices.Clear();
        }

	    [MethodImpl(MethodImplOptions.NoInlining)]
	    public void AddVertex(TVertexType vertexData)
        {
            GraphVertex<TVertexType> newVertex = mVertexPool.Reserve();
            newVertex.Data = vertexData;

            // FindEdges runs before the Add below, so the new vertex is never compared with itself
            // and never becomes its own neighbour.
            FindEdges(newVertex);
            Vertices.Add(newVertex);
        }

	    [MethodImpl(MethodImplOptions.NoInlining)]
	    private void FindEdges(GraphVertex<TVertexType> newVertex)
        {
            // Each insertion scans every existing vertex, so building a graph of n vertices makes
            // n(n-1)/2 comparer calls.
            foreach (GraphVertex<TVertexType> existingVertex in Vertices)
            {
                // The existing vertex is passed first and the new one second; whatever the
                // comparer answers, the edge is stored in both neighbour sets, so the graph stays
                // undirected.
                if (mGraphComparer.Compare(existingVertex.Data, newVertex.Data))
                {
                    existingVertex.Neighbours.Add((newVertex));
                    newVertex.Neighbours.Add(existingVertex);
                }
            }
        }
    }

    /// <summary>
    /// Graph comparer which will create connections if two vertices are closer together than a specific threshold. Threshold can use any measure of distance
    /// since a comparison delegate provides the comaprison to threshold
    /// </summary>
    /// <typeparam name="TVertexType"></typeparam>
    /// <typeparam name="TCompareType"></typeparam>
    public class GraphThresholdComparer<TVertexType, TCompareType> : IGraphComparer<TVertexType>
    {
        /// <summary>
        /// Read on every Compare call, so changing it only affects vertices added afterwards; edges
        /// already made are not re-evaluated.
        /// </summary>
        public TCompareType CompareThreshold;

        public delegate bool ThresholdDelegate(TVertexType fromVertex, TVertexType toVertex, TCompareType measure);
        private readonly ThresholdDelegate mDelegate;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public GraphThresholdComparer(ThresholdDelegate thresholdDelegate, TCompareType compareThreshold)
        {
            mDelegate = thresholdDelegate;
            CompareThreshold = compareThreshold;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Compare(TVertexType fromVertex, TVertexType toVertex)
        {
            // The delegate decides how the threshold is used, for example distance(from, to) <
            // measure.
            return mDelegate(fromVertex, toVertex, CompareThreshold);
        }
    }

    /// <summary>
    /// Tool to find the largest subgraph (by number of vertices) and return all the vertices as a new Collection
    /// </summary>
    /// <typeparam name="TVertexType"></typeparam>
    public class GraphMaxCliqueFinder<TVertexType> where TVertexType : IEquatable<TVertexType>
    {
        /// <summary>
        /// The clique being grown; the top is the most recently added vertex, and the bottom is the
        /// root vertex chosen by GetMaximumCliqueForGraph.
        /// </summary>
        private readonly System.Collections.Generic.Stack<TVertexType>                          mCurrentCliqueScratchPad = new System.Collections.Generic.Stack<TVertexType>();
        /// <summary>
        /// Records, for each candidate visited, the clique size reached once it is pushed; it is
        /// cleared at the start of every FindMaximumClique call, including recursive ones.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<GraphVertex<TVertexType>, int>   mCliqueMap = new System.Collections.Generic.Dictionary<GraphVertex<TVertexType>, int>();
        /// <summary>
        /// Both scratch collections are emptied right after each use, so they carry nothing between
        /// loop iterations.
        /// </summary>
        private readonly Collection< GraphVertex<TVertexType> >                                 mVertexScratchPad = new Collection< GraphVertex<TVertexType> >();
        private readonly Collection< GraphVertex<TVertexType> >                                 mNeighboursScratchPad = new Collection< GraphVertex<TVertexType> >();
        /// <summary>
        /// Hands out one neighbour collection per recursion level plus two for the top-level call;
        /// each is returned before its owner exits.
        /// </summary>
        private readonly StackPool<Collection<GraphVertex<TVertexType>>>                        mVertexCollectionPool =
            new StackPool<Collection<GraphVertex<TVertexType>>>(GraphConfig.kGraphGrowthSize, GraphConfig.kGraphGrowthSize);

	    [MethodImpl(MethodImplOptions.NoInlining)]
	    public void Initialize()
        {
       
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Shutdown()
        {
            mCurrentCliqueScratchPad.Clear();
            mCliqueMap.Clear();
            mVertexScratchPad.Clear();
            mNeighboursScratchPad.Clear();
        }

        /// <summary>
        /// Does a recursive traversal of the graph, finding the Maximum Clique (largest subgraph).
        /// Stay away from this function if maximum clique is not required
        /// Also be weary of this function if cliqueLimit parameter is set high!
        /// </summary>
	    [MethodImpl(MethodImplOptions.NoInlining)]
	    public void GetMaximumCliqueForGraph(Graph<TVertexType> graph, Collection<TVertexType> maxClique, int cliqueLimit)
        {
            // A snapshot of the graph's vertices is taken so the loop works on a fixed list.
            Collection<GraphVertex<TVertexType>> totalSubgraph = mVertexCollectionPool.Reserve();
            Collection< GraphVertex<TVertexType> > currentSubgraph = mVertexCollectionPool.Reserve();
            currentSubgraph.AddRange(graph.Vertices);
            maxClique.Clear();

            Graph<TVertexType> filteredGraph = new Graph<TVertexType>();
            // totalSubgraph grows to hold vertices 0..i, so each pass only considers the current
            // vertex and the ones inserted before it.
            for (int i = 0, count = currentSubgraph.Count; i < count; i++)
            {
                GraphVertex<TVertexType> currentVertex = currentSubgraph[i];
                totalSubgraph.Add(currentVertex);

                mVertexScratchPad.AddRange(totalSubgraph);
                // Limits the candidates to the current vertex's neighbours among earlier vertices;
                // every clique is therefore searched once, rooted at its member that was inserted
                // last. Example: for a triangle A, B, C inserted in that order, only the pass for
                // C sees both other members.
                GetNeighboursOfVertexFromCollection( currentVertex, mVertexScratchPad, mNeighboursScratchPad );
                mVertexScratchPad.Clear();

                // filteredGraph serves only as a vertex list; AddVertex is never called on it, so
                // its comparer is never consulted.
                filteredGraph.Vertices.AddRange(mNeighboursScratchPad);
                mNeighboursScratchPad.Clear();

                mCurrentCliqueScratchPad.Clear();
                mCurrentCliqueScratchPad.Push(currentVertex.Data);

                // The returned flag is not needed here, because maxClique itself already holds the
                // best result so far.
                FindMaximumClique(filteredGraph.Vertices, mCurrentCliqueScratchPad, maxClique);

                filteredGraph.Vertices.Clear();
            }
            mCurrentCliqueScratchPad.Clear();
            totalSubgraph.Clear();
            currentSubgraph.Clear();
            mVertexCollectionPool.Release(totalSubgraph);
            mVertexCollectionPool.Release(currentSubgraph);
        }

	    /// <summary>
	    /// Every vertex in vertices must be adjacent to every member of currentClique. Pushing a
	    /// vertex and recursing into its neighbours within vertices keeps that rule, because the
	    /// next candidates are adjacent to the whole stack. Only a strictly larger stack replaces
	    /// maxClique, so among equal sizes the first one found is kept. The same clique is reached
	    /// once for each order of its members, so the cost grows exponentially with clique size.
	    /// </summary>
	    [MethodImpl(MethodImplOptions.NoInlining)]
	    private bool FindMaximumClique(Collection<GraphVertex<TVertexType>> vertices, System.Collections.Generic.Stack<TVertexType> currentClique, Collection<TVertexType> maxClique)
        {
            bool foundLarger = false;
            if (currentClique.Count > maxClique.Count)
            {
                maxClique.Clear();
                // Stack enumeration runs from top to bottom, so maxClique lists the most recently
                // pushed vertex first and the root last.
                foreach (TVertexType value in currentClique)
                {
                    maxClique.Add(value);
                }
                foundLarger = true;
            }

            Collection<GraphVertex<TVertexType>> neighbours = mVertexCollectionPool.Reserve();
            GraphVertex<TVertexType> currentVertex;

            mCliqueMap.Clear();

            for (int i = 0; i < vertices.Count; ++i)
            {
                currentVertex = vertices[i];

                mCliqueMap[currentVertex] = currentClique.Count + 1;
                GetNeighboursOfVertexFromCollection(currentVertex, vertices, neighbours);

                currentClique.Push(currentVertex.Data);
                if (FindMaximumClique(neighbours, currentClique, maxClique))
                {
                    foundLarger = true;
                }
                // Popping restores the stack for the next sibling candidate in this loop.
                currentClique.Pop();

                neighbours.Clear();
            }
            mVertexCollectionPool.Release(neighbours);

            return foundLarger;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void GetNeighboursOfVertexFromCollection(GraphVertex<TVertexType> vertex, Collection<GraphVertex<TVertexType>> vertexSet, Collection< GraphVertex<TVertexType> > neighbours)
        {
            // Cost is the neighbour count times the size of vertexSet; results are appended, so
            // callers must clear the output between uses.
            foreach (GraphVertex<TVertexType> n in vertex.Neighbours)
            {
                for (int j = 0, count = vertexSet.Count; j < count; j++)
                {
                    GraphVertex<TVertexType> t = vertexSet[j];

                    // GraphVertex does not overload ==, so this compares references and
                    // GraphVertex.Equals is not involved.
                    if (t == n)
                    {
                        neighbours.Add(n);
                        break;
                    }
                }
            }
        }
    }

    public class GraphVertex<TVertexType> : IReleasable, IEquatable<GraphVertex<TVertexType>> where TVertexType : IEquatable<TVertexType>
    {
        public          TVertexType                         Data;
        public readonly SELRENEXHashSet<GraphVertex<TVertexType>> Neighbours = new SELRENEXHashSet<GraphVertex<TVertexType>>();

	    [MethodImpl(MethodImplOptions.NoInlining)]
	    public void Release()
        {
            // Data is left as it is; AddVertex overwrites it when the vertex is reserved again.
            Neighbours.Clear();
        }
	    [MethodImpl(MethodImplOptions.NoInlining)]
	    public bool Equals(GraphVertex<TVertexType> obj)
        {
            if(ReferenceEquals(this, obj))  { return true; }
            if(ReferenceEquals(null, obj))  { return false; }

            // Two distinct vertices count as equal when their neighbour counts match and their
            // Data is equal; which vertices the neighbours are is not compared.
            bool differentConnectionCount            = (Neighbours.Count == obj.Neighbours.Count) == false;
            if(differentConnectionCount)    { return false; }

            return Data.Equals(obj.Data);
        }

	    [MethodImpl(MethodImplOptions.NoInlining)]
	    public override bool Equals(object obj)
        {
            return Equals(obj as GraphVertex<TVertexType>);
        }

	    [MethodImpl(MethodImplOptions.NoInlining)]
	    public override int GetHashCode()
        {
            unchecked
            {
                // 397 spreads the data hash before it is combined with the neighbour set's own
                // hash code.
                return (Data.GetHashCode() * 397) ^ Neighbours.GetHashCode();
            }
        }
    }
}
