// Tests of canonicalizing paths against the disk and as text, and of the host helpers beside the path system.
using System;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using Carbon.Core;
using Xunit;

namespace Carbon.Core.Tests.Paths
{
    public class CanonicalizerTests
    {
        [Fact]
        public void CanonicalizeAgainstTheDisk()
        {
            // Each test makes its own temporary tree, and the finally block deletes it
            // recursively.
            string root = Directory.CreateTempSubdirectory().FullName;
            try
            {
                Directory.CreateDirectory(System.IO.Path.Combine(root, "Sub"));
                File.WriteAllText(System.IO.Path.Combine(root, "Sub", "File.txt"), "x");
                var canonicalizer = HostPathSystem.Default.GetCanonicalizer(rootPath: root);
                // The lookup ignores case and returns the casing found on disk, including the
                // root's own casing.
                Assert.Equal(System.IO.Path.Combine(root, "Sub", "File.txt"), canonicalizer.Canonicalize("sub/file.TXT"));
                Assert.Equal(System.IO.Path.Combine(root, "Sub", "File.txt"), canonicalizer.Canonicalize("SUB/File.txt"));   // cached node
                char separator = HostPathSystem.Default.Separator;
                // "New" does not exist, so it keeps the casing given. The Directory target adds a
                // trailing separator, while the existing "Sub" is matched to its disk casing.
                Assert.Equal(System.IO.Path.Combine(root, "Sub", "New") + separator, canonicalizer.Canonicalize("sub/New", TargetType.Directory));
                // Reset clears the cached nodes. The call after it must rebuild them from disk.
                canonicalizer.Reset();
                // An existing directory resolved without a target type comes back with no trailing
                // separator.
                Assert.Equal(System.IO.Path.Combine(root, "Sub"), canonicalizer.Canonicalize(Path<HostPathSystem>.Raw("sub")).Value);
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void CanonicalizeAnAbsolutePathWithoutRootPath()
        {
            string root = Directory.CreateTempSubdirectory().FullName;
            try
            {
                Directory.CreateDirectory(System.IO.Path.Combine(root, "Assets", "Models"));
                File.WriteAllText(System.IO.Path.Combine(root, "Assets", "Models", "Tree.OBJ"), "x");
                string path = System.IO.Path.Combine(root, "assets", "models", "tree.OBJ");
                // With no root path, the default canonicalizer walks an absolute path from its
                // start. Every component is fixed to its on-disk casing, while the extension's
                // case already matches.
                Assert.Equal(System.IO.Path.Combine(root, "Assets", "Models", "Tree.OBJ"), HostPathSystem.Default.DefaultCanonicalizer.Canonicalize(path));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }

        [Fact]
        public void CanonicalizeAsText()
        {
            // This canonicalizer works on text alone: it resolves "..", collapses doubled
            // separators and writes Windows separators without touching the disk.
            var canonicalizer = new NormalizeCanonicalizer<WindowsPathSystem>();
            Assert.Equal(@"a\c", canonicalizer.Canonicalize("a/b/../c"));
            Assert.Equal(@"a\c\", canonicalizer.Canonicalize("a//c", TargetType.Directory));
            Assert.Equal(@"x\y", canonicalizer.Canonicalize(Path<WindowsPathSystem>.Raw(@"x\.\y")).Value);
        }

        [Fact]
        public void AddressExtensions()
        {
            var address = IPAddress.Parse("192.168.1.77");
            var mask = IPAddress.Parse("255.255.255.0");
            Assert.Equal(IPAddress.Parse("192.168.1.255"), address.GetBroadcastAddress(mask));
            Assert.Equal(IPAddress.Parse("192.168.1.0"), address.GetNetworkAddress(mask));
            // Two addresses are in the same range when their network parts under the mask match:
            // 192.168.1 versus 192.168.2 differ.
            Assert.True(address.IsSameSubnetRange(IPAddress.Parse("192.168.1.0"), mask));
            Assert.False(address.IsSameSubnetRange(IPAddress.Parse("192.168.2.0"), mask));
            Assert.Equal(IPAddressClass.ClassA, IPAddress.Parse("10.1.2.3").GetNetworkClass(IPAddress.Parse("255.0.0.0")));
            Assert.Equal(IPAddressClass.ClassB, IPAddress.Parse("172.16.2.3").GetNetworkClass(IPAddress.Parse("255.255.0.0")));
            Assert.Equal(IPAddressClass.ClassC, address.GetNetworkClass(mask));
            // Each dash-separated hex pair becomes one byte.
            Assert.Equal(new byte[] { 0, 17, 34, 51, 68, 85 }, PhysicalAddress.Parse("00-11-22-33-44-55").GetCachedAddressBytes());
        }

        [Fact]
        public void ExploreFolderStartsTheFileBrowser()
        {
            string log = System.IO.Path.GetTempFileName();
            string folder = Directory.CreateTempSubdirectory().FullName;
            // The executable path is a static field shared process-wide, so it is saved here and
            // restored in finally.
            string browser = ExplorerHelper.kExplorerExecutable;
            try
            {
                // The executable named below is expected to append each folder it is given, as a
                // line, to the file this variable names.
                Environment.SetEnvironmentVariable("EXPLORER_STAND_IN_LOG", log);
                ExplorerHelper.kExplorerExecutable = System.IO.Path.GetFullPath(System.IO.Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/explorer/explorer.exe"));
                ExplorerHelper.ExploreFolder(folder, makeRoot: true);
                // Passing a file path is expected to open its containing folder. Both calls
                // therefore log the same folder.
                ExplorerHelper.ExploreFolder(System.IO.Path.Combine(folder, "file.txt"));
                // The browser runs as a separate process, so the test polls the log for up to 100
                // × 50 ms, about five seconds, until both lines appear.
                for (int wait = 0; wait < 100 && File.ReadAllLines(log).Length < 2; wait++)
                    System.Threading.Thread.Sleep(50);
                Assert.Equal(new[] { folder, folder }, File.ReadAllLines(log));
            }
            finally
            {
                ExplorerHelper.kExplorerExecutable = browser;
                Environment.SetEnvironmentVariable("EXPLORER_STAND_IN_LOG", null);
                // A non-recursive delete is enough because nothing is created inside the folder.
                Directory.Delete(folder);
                File.Delete(log);
            }
        }
    }
}
