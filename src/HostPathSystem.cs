using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Carbon.Core.Grid;

namespace Carbon.Core
{
    /// <summary>Provides methods for interfacing with the host OS file system, including services that can make
    /// a host path safe for use with FileSystemUtils.</summary>
    /// <remarks>Given that the host may use different path systems then a SRBP's FIsOS, it is not safe to use
    /// FIsOS path methods to manipulate host paths until they have been normalized via
    /// FPathSystemOS.NormalizeHostPath().  FPathSystemOS provides methods to safely manipulate host paths,
    /// such as concatenating paths.</remarks>
    public class HostPathSystem : WindowsPathSystem
    {
        public static readonly HostPathSystem Default = new HostPathSystem();

        private HostFileSystemCanonicalizer mDefaultCanonicalizer;

        /// <summary>Returns the default canonicalizer for this path system.</summary>
        public HostFileSystemCanonicalizer DefaultCanonicalizer
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get => mDefaultCanonicalizer;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HostPathSystem() : base(System.IO.Path.DirectorySeparatorChar)
        {
            mDefaultCanonicalizer = new HostFileSystemCanonicalizer(this);
        }

        // starts a canonicalization path , or reuses existing for this path
        /// <summary>Returns a canonicalizer that can be used on host paths for canonicalization.</summary>
        /// <param name="beforeRootPath">This parameter provides an arbitrary amount of isolation from writing to
        /// the root path's root, which is used instead when canonicalizing any paths between
        /// <paramref name="beforeRootPath"/> and <paramref name="rootPath"/>.  <c>null</c> is the same as passing
        /// <paramref name="rootPath"/>.</param>
        /// <param name="rootPath">The starting directory from which all canonicalizations will use.  Canonicalizations
        /// of other paths will involve going up this directory tree, causing an error for those paths.
        /// Provide <c>null</c> to use the canonicalizer's default path, which starts with user path.</param>
        /// <param name="allowEscape">Providing <c>true</c> will allow canonicalized paths to go up past or out of the
        /// root tree defined by <paramref name="rootPath"/>, not including any roots that must be writable.  If
        /// allowed, write protection will only be applied to the root of <paramref name="rootPath"/>,
        /// while <paramref name="beforeRootPath"/> is ignored.  Providing <c>false</c> will enforce writable
        /// permissions/mounts for all parent paths starting at <paramref name="rootPath"/>.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HostFileSystemCanonicalizer GetCanonicalizer(string beforeRootPath = null, string rootPath = null,
            bool allowEscape = false)
        {
            var couldTidyRootPath =
                string.IsNullOrWhiteSpace(rootPath) || TidyHostPathForCanonicalization(rootPath, out rootPath);
            if (!couldTidyRootPath)
                return null;

            var couldTidyBeforeRootPath =
                string.IsNullOrWhiteSpace(beforeRootPath) ||
                TidyHostPathForCanonicalization(beforeRootPath, out beforeRootPath);
            if (!couldTidyBeforeRootPath)
                return null;

            if (string.IsNullOrWhiteSpace(rootPath) ||
                rootPath.IsSameStringOrDescendant(mDefaultCanonicalizer.OriginPath))
                ///<remarks>No need to create another canonicalizer unless the root path is non-standard</remarks>
                return mDefaultCanonicalizer;
                
            var osCanon = new HostFileSystemCanonicalizer(this, result: null, origin: rootPath,
                beforeRoot: beforeRootPath, stopAtRoot: !allowEscape /* Do not ignore the root */);

            return osCanon;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToPathString(string path) => path;
    }
}
