using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

using Carbon.Core.Extensions;

namespace Carbon.Core.AssetGraph
{
    /// <summary>
    /// A graph of assets defining their properties and
    /// the relationships between them. Used for asset validation,
    /// dependency enumeration, and build generation.
    /// The links between nodes are relational, not physical, 
    /// making it trivial to serialize and move around.
    /// </summary>
    public partial class AssetGraph
    {
        /// <summary>
        /// Potential asset graph validation issues. Can be excluded via <see cref="Carbon.Core.AssetGraph.AssetGraph.ErrorFilter"/> if necessary.
        /// </summary>
        public abstract partial class Error
        {
            public readonly Node ErrorNode;

            [MethodImpl(MethodImplOptions.NoInlining)]
            protected Error(Node errorNode) => this.ErrorNode = errorNode;

            /// <returns>The common term/brand for the error.</returns>
            public abstract string ErrorType();

            /// <returns>A description of the error.</returns>
            public abstract string ErrorMessage();

            /// <returns>A complete description of the error.</returns>
            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ToString() => $"{ErrorType()} - {ErrorMessage()}";
        }

        /// <summary>
        /// Two (or more) assets have the same unique identifier.
        /// </summary>
        public partial class DuplicateGuidError : Error
        {
            public readonly Node Original;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public DuplicateGuidError(Node errorNode, Node original) : base(errorNode) => this.Original = original;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ErrorType() => nameof(DuplicateGuidError);

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ErrorMessage() => $"Assets '{Original.Path}' and '{ErrorNode.Path}' have the same guid.";
        }

        /// <summary>
        /// Two (or more) assets have the same full path (including file extension).
        /// </summary>
        public partial class DuplicateFilenameError : Error
        {
            public readonly Node Original;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public DuplicateFilenameError(Node errorNode, Node original) : base(errorNode) => this.Original = original;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ErrorType() => nameof(DuplicateFilenameError);

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ErrorMessage() => $"Assets '{Original.Path}' and '{ErrorNode.Path}' have the same path.";
        }

        /// <summary>
        /// Two (or more) assets of the same type have identical file contents.
        /// </summary>
        public partial class DuplicateFileContentError : Error
        {
            public readonly Node Original;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public DuplicateFileContentError(Node errorNode, Node original) : base(errorNode) => this.Original = original;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ErrorType() => nameof(DuplicateFileContentError);

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ErrorMessage() => $"Assets '{Original.Path}' and '{ErrorNode.Path}' have identical contents.";
        }

        /// <summary>
        /// An asset file could not be loaded, or the asset's unique ID was missing in the file.
        /// </summary>
        public partial class MissingAssetError : Error
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            public MissingAssetError(Node errorNode) : base(errorNode) { }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ErrorType() => nameof(MissingAssetError);

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ErrorMessage() => $"Asset '{ErrorNode.Path}' could not be found or is missing a GUID.";
        }

        /// <summary>
        /// A reference from one asset to another is missing.
        /// </summary>
        public partial class MissingReferenceError : Error
        {
            public readonly string Target;
            public readonly string Context;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public MissingReferenceError(Node errorNode, string target, string context) : base(errorNode)
            {
                this.Target = target;
                this.Context = context;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ErrorType() => nameof(MissingReferenceError);

            [MethodImpl(MethodImplOptions.NoInlining)]
            public override string ErrorMessage() => $"Asset '{ErrorNode.Path}' references non-existent asset '{Target}' in '{Context}'.";
        }

        public delegate bool ErrorFilterCallback(Error error);

        /// <summary>
        /// Optional callback to turn certain validation errors on or off.
        /// </summary>
        public ErrorFilterCallback ErrorFilter;
        
        private readonly struct GraphEdge
        {
            public readonly string From;
            public readonly string To;
            public readonly string Context;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public GraphEdge(string from, string to, string context)
            {
                this.From = from;
                this.To = to;
                this.Context = context;
            }
        }

        private readonly List<Node> mNodes;
        private readonly Dictionary<string, Node> mNodeDictionary;
        private readonly HashSet<GraphEdge> mEdges;

        private readonly List<Error> mErrors;
        private int mProcessedElements;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public AssetGraph()
        {
            this.mNodes = new List<Node>();
            this.mNodeDictionary = new Dictionary<string, Node>();
            this.mEdges = new HashSet<GraphEdge>();
            this.mErrors = new List<Error>();
        }

        public float Progress { [MethodImpl(MethodImplOptions.NoInlining)] get => (float) (this.mProcessedElements) / (float) (this.TotalProcessingElements); }

        public List<Error> Errors { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mErrors; }

        private int TotalProcessingElements { [MethodImpl(MethodImplOptions.NoInlining)] get => (this.mNodes.Count + this.mEdges.Count); }

        public sealed partial class Node
        {
            public string ID { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
            public string Path { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
            public string AssetType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
            public bool ShouldValidate { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public Node(string id, string path, bool shouldValidate)
            {
                this.ID = id;
                this.Path = path;
                this.AssetType = System.IO.Path.GetExtension(path).TrimStart('.').ToLowerInvariant();
                this.ShouldValidate = shouldValidate;
            }
        }

        /// <summary>
        /// Adds a node to the graph.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Add(Node node)
        {
            this.mNodes.Add(node);

            if (node.ID != null)
            {
                this.mNodeDictionary[node.ID] = node;
            }
        }

        /// <summary>
        /// Creates an edge between <paramref name="fromNode"/> and <paramref name="toId"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddEdge(Node fromNode, string toId, string context) => this.mEdges.Add(new GraphEdge(fromNode.ID, toId, context));

        /// <summary>
        /// Finds all the nodes which have an edge pointing to <paramref name="toId"/>.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void FindNodesTo(string toId, List<Node> nodes)
        {
            foreach (var edge in this.mEdges)
            {
                if ((edge.From != null) && (edge.To == toId))
                {
                    nodes.Add(this.mNodeDictionary[edge.From]);
                }
            }
        }

        /// <summary>
        /// Gets all nodes in the asset graph.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void GetAllNodes(ref List<Node> nodes)
        {
            nodes.AddRange(this.mNodes);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void AddError(Error error)
        {
            if ((this.ErrorFilter == null) || this.ErrorFilter(error))
            {
                this.mErrors.Add(error);
            }
        }

        /// <summary>
        /// Validates the internal consistency of the asset graph and reports potential
        /// issues.
        /// </summary>
        /// <returns>Number of validation errors.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int Validate()
        {
            this.mErrors.Clear();
            this.mProcessedElements = 0;

            // Check assets for unique file paths and unique IDs.
            var uniquePaths = new Dictionary<string, Node>(65535);
            var uniqueGuids = new Dictionary<string, Node>(65535);

            Node prevNode;
            for (var i = 0; i < this.mNodes.Count; ++i)
            {
                var node = this.mNodes[i];
                
                if (uniquePaths.TryGetValue(node.Path, out prevNode))
                {
                    this.AddError(new DuplicateFilenameError(node, prevNode));
                }
                else if ((node.ID != null) && uniqueGuids.TryGetValue(node.ID, out prevNode))
                {
                    this.AddError(new DuplicateGuidError(node, prevNode));
                }
                else
                {
                    uniquePaths[node.Path] = node;
                    if (node.ID != null)
                    {
                        uniqueGuids[node.ID] = node;
                    }
                }

                ++this.mProcessedElements;
            }

            // Check edges of the graph for any dangling references and any assets which failed to be loaded
            foreach (var edge in this.mEdges)
            {
                if ((edge.From != null) && !uniqueGuids.ContainsKey(edge.To))
                {
                    this.AddError(new MissingReferenceError(mNodeDictionary[edge.From], edge.To, edge.Context));
                }

                ++this.mProcessedElements;
            }

            var nodesToValidate = new List<Node>();
            foreach (var node in this.mNodes)
            {
                if (string.IsNullOrEmpty(node.ID) || (node.ShouldValidate && !File.Exists(node.Path)))
                {
                    this.AddError(new MissingAssetError(node));
                }
                else
                {
                    nodesToValidate.Add(node);
                }
            }

            // Check assets for identical contents
            for (var i = 0; i < nodesToValidate.Count; ++i)
            {
                for (var j = i + 1; j < nodesToValidate.Count; ++j)
                {
                    var iNode = nodesToValidate[i];
                    var jNode = nodesToValidate[j];

                    if ((!iNode.AssetType.EqualsAnyInvariant("controller", "font", "wav", "ogg", "mp3"))
                        && (iNode.AssetType == jNode.AssetType)
                        && FileContentsEqual(iNode, jNode))
                    {
                        this.AddError(new DuplicateFileContentError(iNode, jNode));
                    }
                }
            }

            return this.mErrors.Count;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FileContentsEqual(Node a, Node b)
        {
            var fileInfoA = new FileInfo(a.Path);
            var fileInfoB = new FileInfo(b.Path);

            var sizeA = fileInfoA.Length;
            var sizeB = fileInfoB.Length;

            if (sizeA != sizeB)
            {
                return false;
            }

            var contentsA = File.ReadAllBytes(a.Path);
            var contentsB = File.ReadAllBytes(b.Path);

            return contentsA.SequenceEqual(contentsB);
        }
    }
}
