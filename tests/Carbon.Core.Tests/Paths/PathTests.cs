// Tests of the path system: host path values, decomposition, comparison and the string-level calls.
using System;
using Carbon.Core;
using Xunit;
using HP = Carbon.Core.Path<Carbon.Core.HostPathSystem>;
using WP = Carbon.Core.Path<Carbon.Core.WindowsPathSystem>;

namespace Carbon.Core.Tests.Paths
{
    public class PathTests
    {
        // The host path system writes the host's separator
        private static string N(string windowsPath) => windowsPath.Replace('\\', HostPathSystem.Default.Separator);

        [Fact]
        public void BuildNormalizeAndCombine()
        {
            // MakeNormal turns forward slashes into separators, collapses the doubled one and
            // cancels "Game" against the following "..".
            Assert.Equal(N(@"C:\Data\Saves\a.sav"), HP.MakeNormal("C:/Data//Game/../Saves/a.sav").Value);
            Assert.Equal(N(@"C:\Data\Saves\a.sav"), HP.Raw(@"C:\Data").Combine("Saves", "a.sav").Value);
            Assert.Equal(N(@"C:\a\b\c"), HP.CombineStr(@"C:\a", "b", "c"));
            // The first ".." cancels "foo", and the second cannot climb above "C:" so it is
            // dropped.
            Assert.Equal(N(@"C:\x"), HP.Raw(@"C:\foo").Combine(@"..\..\x").Value);   // the root is kept
            // "." components vanish, and the trailing separator survives normalization.
            Assert.Equal(N(@"a\b\"), HP.Raw("./a/./b/").Normalize().Value);
            // In a relative path, leading ".." components have nothing to cancel and are kept.
            Assert.Equal(N(@"..\..\a"), HP.Raw("../../a").Normalize().Value);
            // The leading double separator is kept as a UNC prefix, while the doubled separator
            // inside is collapsed.
            Assert.Equal(N(@"\\server\share\x"), HP.MakeNormal("//server/share//x").Value);
            Assert.Equal(System.IO.Path.Combine(AppContext.BaseDirectory, "user.ini"), HP.HostPath / "user.ini");   // as Config_INI joins its default file
        }

        [Fact]
        public void ConvertWindowsPathToHost()
        {
            // The string overload and the Path overload must give the same converted value.
            Assert.Equal(N(@"levels\forest\map.lvl"), HP.ConvertFromStr<WindowsPathSystem>(@"levels\forest\map.lvl").Value);
            Assert.Equal(N(@"levels\forest\map.lvl"), HP.ConvertFrom(WP.Raw(@"levels\forest\map.lvl")).Value);
        }

        [Fact]
        public void NormalizeAnAlreadyNormalPathToDirectory()
        {
            // Even a path that is already normal gains a trailing separator when normalized as a
            // directory.
            Assert.Equal(@"game\data\", WP.MakeNormal(@"game\data", targetType: TargetType.Directory).Value);
            Assert.Equal(@"game\data\", WP.Raw(@"game\data").Normalize(TargetType.Directory).Value);
        }

        [Fact]
        public void ValidityAndProperties()
        {
            var p = WP.Raw(@"C:\Data\Saves\");
            // The trailing separator is what marks this path as a directory.
            Assert.True(p.IsValid && p.IsNormal && p.IsAbsolute && p.IsDirectory && p.HasTrailingSeparator);
            // A forward slash, a "." component and a doubled separator each make a path
            // non-normal.
            Assert.False(WP.IsNormalStr("C:/Data") || WP.IsNormalStr(@"a\.\b") || WP.IsNormalStr(@"a\\b"));
            // A leading ".." still counts as normal.
            Assert.True(WP.IsNormalStr(@"..\a"));
            // Both an invalid character ('<') and a reserved device name (CON), even with an
            // extension, make a path invalid.
            Assert.False(WP.IsValidStr(@"C:\a<b") || WP.IsValidStr(@"C:\CON.txt"));
            Assert.True(WP.Raw(@"..\a").HasLeadingNavigation);
            Assert.False(WP.Raw(@"a\b").IsAbsolute || WP.Raw(@"a\b").IsDirectory);
            // The leading separator gives a root, "." is a special component, and ending in "."
            // makes it a directory. isDirectory is compared with true because it may have no
            // value.
            PathProperty properties = WP.GetPropertiesStr(@"\x\.");
            Assert.True(properties.hasRoot && properties.hasSpecialComponent && properties.isDirectory == true);
        }

        [Fact]
        public void Decompose()
        {
            var p = WP.Raw(@"C:\foo\bar.txt");
            // The directory part keeps its trailing separator, and the extension comes back
            // without its dot.
            Assert.Equal(@"C:\foo\", p.GetDirectory().Value);
            Assert.Equal("bar.txt", p.GetFileName());
            Assert.Equal("bar", p.GetFileNameWithoutExtension());
            Assert.Equal("txt", p.GetExtension());
            p.Split(out var directory, out string name);
            Assert.Equal(@"C:\foo\|bar.txt", directory.Value + "|" + name);
            p.Split(out directory, out string stem, out string extension);
            Assert.Equal(@"C:\foo\|bar|txt", directory.Value + "|" + stem + "|" + extension);
            WP.Raw("bar.txt").Split(out directory, out name);
            // A bare file name splits into an empty directory and the name itself.
            Assert.Equal("|bar.txt", directory.Value + "|" + name);
            // A name with no dot has an empty extension, and its stem is the whole name.
            Assert.Equal("|bar", WP.Raw("bar").GetExtension() + "|" + WP.Raw("bar").GetFileNameWithoutExtension());
            // The parameterless Split returns the components with no separators, the drive first.
            Assert.Equal(new[] { "C:", "foo", "bar.txt" }, p.Split());
            Assert.True(p.HasDirectory && p.HasFileName && !WP.Raw("bar.txt").HasDirectory);
        }

        [Fact]
        public void PathSystemStringDecomposition()
        {
            var system = new WindowsPathSystem();
            Assert.Equal(@"C:\foo\", system.GetDirectory(@"C:\foo\bar.txt"));
            Assert.Equal("bar.txt", system.GetFileName("C:/foo/bar.txt"));
            Assert.Null(system.GetFileName(@"foo\bar\") ?? system.GetFileNameWithoutExtension(@"foo\bar\"));   // a directory has no file name
            // Only the last dot separates the extension, so "a.b.c" has stem "a.b".
            Assert.Equal("a.b", system.GetFileNameWithoutExtension("x/a.b.c"));
            Assert.Equal("c", system.GetExtension("x/a.b.c"));
            Assert.False(system.HasDirectory("bar.txt"));
            Assert.True(system.HasDirectory(@"foo\bar.txt"));
        }

        [Fact]
        public void CompareAndRelate()
        {
            var p = WP.Raw(@"C:\Data\Saves\a.sav");
            Assert.True(p.StartsWith(WP.Raw(@"C:\Data")));
            // StartsWith compares whole components: "C:\Dat" is a text prefix of the path but not
            // a component prefix.
            Assert.False(p.StartsWith(WP.Raw(@"C:\Dat")) || p.StartsWith(WP.Raw(@"D:\Data")));
            Assert.Equal(@"Saves\a.sav", p.RelativeTo(WP.Raw(@"C:\Data")).Value);
            // A base that is not an ancestor of the path cannot be expressed relative to it, and
            // it throws.
            Assert.Throws<PathNavigationException>(() => p.RelativeTo(WP.Raw(@"C:\Other")));
            // Equivalent normalizes the other path and ignores case, so "x/.." cancels and
            // "c:/DATA" matches. Removing the "Saves" component still fails.
            Assert.True(p.Equivalent("c:/DATA/saves/x/../a.sav"));
            Assert.False(p.Equivalent(@"C:\Data\a.sav"));
            // The == operator compares exactly, so drive-letter case matters.
            Assert.True(p == WP.Raw(@"C:\Data\Saves\a.sav") && p != WP.Raw(@"c:\Data\Saves\a.sav"));
            // Ordering is by character code, so uppercase "B" sorts before lowercase "a".
            Assert.True(WP.Raw("a") < WP.Raw("b") && WP.Raw("b") > WP.Raw("a") && WP.Raw("B") < WP.Raw("a"));
        }

        [Fact]
        public void PathCompatStringCalls()
        {
            // These string calls produce host separators, so the expected values go through N.
            Assert.Equal(N(@"a\c"), PathCompat.Combine("a", "b", "../c"));
            Assert.Equal(N(@"a\c"), PathCompat.Normalize("a/b/../c"));
            Assert.Equal(N(@"x\"), PathCompat.GetDirectory(N(@"x\y.txt")));
            Assert.Equal("y.txt|y|txt", PathCompat.GetFileName("x/y.txt") + "|" + PathCompat.GetFileNameWithoutExtension("x/y.txt") + "|" + PathCompat.GetExtension("x/y.txt"));
            // The result is relative to the directory "C:\x", leaving just the file name.
            Assert.Equal("y.txt", PathCompat.MakeRelativeTo(N(@"C:\x\y.txt"), N(@"C:\x")));
        }
    }
}
