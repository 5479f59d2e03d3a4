using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
    public static class ExplorerHelper
    {
        #region Globals

        /// <summary>The file browser that is started; a host without one can point this at its own.</summary>
        public static string kExplorerExecutable = "explorer.exe";

        #endregion

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void ExploreFolder(string path, bool makeRoot = false)
        {
            var psi                 = new ProcessStartInfo();
            psi.FileName            = kExplorerExecutable;

            path = makeRoot ? Path.GetFullPath(path) : Path.GetDirectoryName(path);
            path = path?.Replace("\"", string.Empty);

            psi.Arguments           = $"\"{path}\"";
            psi.UseShellExecute     = true;
            psi.CreateNoWindow      = true;

            using (var process = Process.Start(psi))
            {
                // when the process has finished, clean up anyway.
                // while an exception is never thrown, occasionally
                // scripts running in editor will wait for the
                // process to respond.
                // (the browser is given a moment to hand the folder on and exit before it is killed)
                if (process != null && !process.WaitForExit(1000)) {
                    process.Kill();
                }
            }
        }
    }
}
