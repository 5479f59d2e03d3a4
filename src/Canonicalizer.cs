using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;

namespace Carbon.Core
{
    public abstract class Canonicalizer : ICanonicalizer
    {
        private class ComponentNode
        {
            internal Canonicalizer mCanonicalizer = null;
            public ComponentNode Parent = null;
            public string CanonicalComponent = null;
            private System.WeakReference<string> mFullPath = null;
            private ConcurrentDictionary<string, ComponentNode> mComponents = new ConcurrentDictionary<string, ComponentNode>();

            private PathSystemBase PathSystem
            {
                [MethodImpl(MethodImplOptions.NoInlining)] get { return mCanonicalizer.mPathSystem; }
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            public string Canonicalize(string path)
            {
                // SplitStr drops a root led by a separator, so without a root path such a path walks from its own root
                var root = PathSystem.SplitElementsIncludingRootStr(path).FirstOrDefault();
                var start = CanonicalComponent.Length == 0 && root.IsRoot && PathSystem.IsPathSeparator(path[0]) ? GetComponentNode(root.Text) : this;
                using (var e = PathSystem.SplitStr(path.Substring(start == this ? 0 : root.Length)).GetEnumerator())
                {
                    return start.Canonicalize(e);
                }
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private string Canonicalize(IEnumerator<string> componentEnum)
            {
                if (!componentEnum.MoveNext())
                    return GetFullPath();

                var nextComponent = componentEnum.Current;
                var nextComponentNode = GetComponentNode(nextComponent);

                return nextComponentNode.Canonicalize(componentEnum);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private ComponentNode GetComponentNode(string nextComponent)
            {
                return mComponents.GetOrAdd(nextComponent, s => new ComponentNode
                {
                    Parent = this,
                    CanonicalComponent = mCanonicalizer.CanonicalizeComponent(GetFullPath(), s),
                    mCanonicalizer = mCanonicalizer
                });
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private string GetFullPath()
            {
                if (mFullPath != null && mFullPath.TryGetTarget(out var cachedPath))
                    return cachedPath;

                var builder = new StringBuilder();
                BuildFullPath(builder);
                var path = builder.ToString();
                mFullPath = new WeakReference<string>(path);
                return path;
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            private void BuildFullPath(StringBuilder builder)
            {
                // A canonical component is the full path so far; the node before the root holds the root path
                builder.Append(CanonicalComponent);
            }
        }

        private static readonly Func<string, ComponentNode, ComponentNode> kNoUpdateFunc = (_, wr) => wr;
        protected PathSystemBase mPathSystem = null;
        private ComponentNode mBeforeRootNode = null;
        private List<ComponentNode> mPinnedNodes = new List<ComponentNode>();
        private string mBeforeRootPath = null;
        private string mRootPath = null;
        private bool mAllowEscape = false;
        protected abstract string CanonicalizeComponent(string directory, string component);

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Canonicalizer(PathSystemBase pathSystem, string rootPath = null, string beforeRootPath = null, bool allowEscape = false)
        {
            mPathSystem = pathSystem;
            mRootPath = rootPath;
            mBeforeRootPath = beforeRootPath;
            mAllowEscape = allowEscape;
        }

        /// <summary>The root path that canonicalized paths start from.</summary>
        public string OriginPath
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mRootPath; }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string Canonicalize(string path, TargetType targetType = TargetType.Default)
        {
            if (string.IsNullOrEmpty(path))
                return "";

            // To canonicalize, we break the path up into separate components, then for each
            // component, we look for that component within our dictionary of nodes.

            // If the node doesn't exist, we create it by calling the canonicalization function on the
            // entire (canonicalized) path thus far concatenated with the new component.

            // If the node does exist, we simply attach into the tree with that node as our current working node.

            // I.e.  A parent node generates its child by taking its own canonicalized path and calling the canonicalization
            // function with our new child path as the argument.

            // This has the potential to build an incredibly huge tree in memory, but since the memory requirements of a node
            // are miniscule this isn't likely to be a problem in practice.

            if (mBeforeRootNode == null)
            {
                mBeforeRootNode = new ComponentNode { mCanonicalizer = this, CanonicalComponent = mRootPath ?? "" };
                mPinnedNodes.Add(mBeforeRootNode);
            }

            var result = mBeforeRootNode.Canonicalize(path);

            if (targetType != TargetType.Default)
            {
                var hasLeadingNavigation = result.HasLeadingNavigationStr(mPathSystem);
                var hasTrailingSeparator = result.HasTrailingSeparatorStr(mPathSystem);

                if (targetType == TargetType.Directory)
                {
                    if (!hasTrailingSeparator)
                        result += mPathSystem.Separator;
                }
                else if (targetType == TargetType.File)
                {
                    if (hasTrailingSeparator)
                        result = result == mRootPath
                            ? mRootPath + mPathSystem.Separator + "__SINGLE"
                            : result.Substring(0, result.Length - mPathSystem.Separator.ToString().Length);
                }
                else
                {
                    if (!hasTrailingSeparator && !hasLeadingNavigation)
                        result += mPathSystem.Separator;
                }
            }

            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Reset()
        {
            mPinnedNodes = new List<ComponentNode>();
            mBeforeRootNode = null;
        }

    }

    public abstract class Canonicalizer<TPathSystem> : Canonicalizer, ICanonicalizer<TPathSystem> where TPathSystem : IPathSystem, new()
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected Canonicalizer(PathSystemBase pathSystem, string rootPath = null, string beforeRootPath = null, bool allowEscape = false)
            : base(pathSystem, rootPath, beforeRootPath, allowEscape)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Path<TPathSystem> Canonicalize(Path<TPathSystem> path, TargetType targetType = TargetType.Default)
        {
            return Path<TPathSystem>.Raw(Canonicalize(path.Value, targetType));
        }
    }
}
