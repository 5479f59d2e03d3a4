/*
 * Resolves each path component against the host disk, so canonical paths come back spelled as
 * stored there, whatever case the caller used. The base canonicalizer calls CanonicalizeComponent
 * once per new tree node, passing the parent's canonical path. An empty parent marks a first
 * component, which is matched against the ready drives' names or made absolute; later components
 * are looked up among subdirectories first, then files, and are appended as given when nothing
 * matches.
 */
using SystemIO = System.IO;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public class HostFileSystemCanonicalizer : Canonicalizer<HostPathSystem>
    {
        /// <summary>
        /// Lowercased names of the drives that were ready at first use, filled once per instance.
        /// </summary>
        private string[] mDriveNames = null;

        /// <summary>Looks up names whatever their case, so the disk's own spelling comes back on any host.</summary>
        private static readonly SystemIO.EnumerationOptions kFindAnyCase = new SystemIO.EnumerationOptions { MatchCasing = SystemIO.MatchCasing.CaseInsensitive, AttributesToSkip = 0 };

        /// <param name="result">Only <c>null</c> is passed; not used.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public HostFileSystemCanonicalizer(HostPathSystem pathSystem, object result = null, string origin = null, string beforeRoot = null, bool stopAtRoot = true)
            : base(pathSystem, origin, beforeRoot, !stopAtRoot)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string CanonicalizeComponent(string directory, string component)
        {
            var separator = mPathSystem.Separator;

            // determine the logical file system root, i.e. for case insensitive systems, this won't be the same path
            if (mDriveNames == null)
                mDriveNames = SystemIO.DriveInfo.GetDrives().Where(di => di.IsReady).Select(GetLowerDriveName).ToArray();

            if (directory.Length == 0)
            {
                if (component.Length == 2 && component[1] == ':')
                {
                    // For "C:" the lookup key is "c:" plus the directory separator, and on a match
                    // the stored drive name is returned.
                    var driveIndex = Array.IndexOf(mDriveNames, component.ToLowerInvariant() + SystemIO.Path.DirectorySeparatorChar);
                    if (driveIndex >= 0)
                        return mDriveNames[driveIndex];
                }

                // Other first components, and drives not in the list, are made absolute against
                // the process's current directory.
                return SystemIO.Path.GetFullPath(component);
            }
            else
            {
                // The case-insensitive search returns names spelled as on disk, and the first
                // match is taken.
                var directories = SystemIO.Directory.Exists(directory) ? SystemIO.Directory.GetDirectories(directory, component, kFindAnyCase) : Array.Empty<string>();
                if (directories.Length != 0)
                    return SystemIO.Path.GetFullPath(directories[0]);

                // Files are searched only when no directory matched, so a directory wins over a
                // file of the same name.
                var files = SystemIO.Directory.Exists(directory) ? SystemIO.Directory.GetFiles(directory, component, kFindAnyCase) : Array.Empty<string>();
                // With no match the component is kept, and a separator is inserted only when the
                // parent lacks a trailing one.
                if (files.Length == 0)
                    return directory.EndsWith(separator.ToString())
                        ? directory + component
                        : directory + separator + component;
                return SystemIO.Path.GetFullPath(files[0]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetLowerDriveName(SystemIO.DriveInfo di) { return di.Name.ToLowerInvariant(); }
    }
}
