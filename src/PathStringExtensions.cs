// PathStringExtensions: path queries on plain strings, used by the canonicalizers and HostPathSystem.
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public static class PathStringExtensions
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasLeadingNavigationStr(this string path, PathSystemBase pathSystem)
        {
            return pathSystem.HasLeadingNavigation(path);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool HasTrailingSeparatorStr(this string path, PathSystemBase pathSystem)
        {
            return pathSystem.HasTrailingSeparator(path);
        }

        /// <summary>Whether the path is the root path itself or lies below it.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsSameStringOrDescendant(this string path, string rootPath)
        {
            if (path == null || string.IsNullOrEmpty(rootPath) || !path.StartsWith(rootPath, StringComparison.Ordinal))
                return false;
            return path.Length == rootPath.Length || rootPath[rootPath.Length - 1] is '\\' or '/' || path[rootPath.Length] is '\\' or '/';
        }
    }
}
