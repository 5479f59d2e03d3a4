using IO = System.IO;
using System;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public class HostFileSystemCanonicalizer : Canonicalizer<HostPathSystem>
    {
        private string[] mDriveNames = null;
        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override string CanonicalizeComponent(string directory, string component)
        {
            var separator = mPathSystem.Separator;

            // determine the logical file system root, i.e. for case insensitive systems, this won't be the same path
            if (mDriveNames == null)
                mDriveNames = IO.DriveInfo.GetDrives().Where(di => di.IsReady).Select(GetLowerDriveName).ToArray();

            if (directory.Length == 0)
            {
                if (component.Length == 2 && component[1] == ':')
                {
                    var driveIndex = Array.IndexOf(mDriveNames, component.ToLowerInvariant() + IO.Path.DirectorySeparatorChar);
                    if (driveIndex >= 0)
                        return mDriveNames[driveIndex];
                }

                return IO.Path.GetFullPath(component);
            }
            else
            {
                var path = IO.Path.Combine(directory, component);

                if (!IO.Directory.Exists(path) && !IO.File.Exists(path))
                    return directory.EndsWith(separator.ToString())
                        ? directory + component
                        : directory + separator + component;

                var dir = IO.Directory.GetDirectories(directory, component);
                if (dir.Length != 0)
                    return IO.Path.GetFullPath(dir[0]);

                var files = IO.Directory.GetFiles(directory, component);
                return IO.Path.GetFullPath(files[0]);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private string GetLowerDriveName(IO.DriveInfo di) { return di.Name.ToLowerInvariant(); }
    }
}
