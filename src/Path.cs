/*
 * Wraps a path string in a value type tied to a path system type, which does all parsing,
 * normalizing and comparing through the static System instance shared by every path of that type.
 * The Combine overloads append each piece with the path system's ToBuilder, then normalize the
 * joined text once. Split and the Get accessors slice the string at the four offsets System.Split
 * reports, and ConvertFrom rebuilds a path written for another path system element by element.
 * Equality, ordering and the comparison operators are bytewise through the path system, while the
 * hash is built from the split elements plus the directory flag.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;

namespace Carbon.Core
{
    public struct Path<TPathSystem> : IEquatable<Path<TPathSystem>>, IComparable<Path<TPathSystem>>
        where TPathSystem : IPathSystem, new()
    {
        private static IPathSystem sLazySystem = null;
        /// <summary>
        /// Created once per closed generic type with the type's parameterless constructor; the
        /// instance members below forward to it, so path-system behaviour cannot differ between two
        /// paths of the same type.
        /// </summary>
        public static readonly TPathSystem System = new TPathSystem();
        /// <summary>
        /// Holds the empty string rather than null, so HasValue is true for Empty but false for
        /// default(Path), whose value is null.
        /// </summary>
        public static readonly Path<TPathSystem> Empty = new Path<TPathSystem>("");
        public static TPathSystem DefaultSystemInitializer
        {
            // Returns sLazySystem cast to the path system type when it is set, otherwise System;
            // conversion writes the target's root, separator and current-directory elements
            // through this property rather than through System.
            [MethodImpl(MethodImplOptions.NoInlining)] get { return sLazySystem == null ? System : (TPathSystem)sLazySystem; }
        }

        private string mValue;
        /// <summary>
        /// Reads the string directly, so it needs HasValue; on default(Path) the null value makes
        /// this throw NullReferenceException.
        /// </summary>
        public int Length
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mValue.Length; }
        }

        /// <summary> Return the actual string representation of this.</summary>
        public string Value
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mValue; }
        }

        /// <summary> Determine whether we have a valid path string </summary>
        public bool HasValue
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return mValue != null; }
        }

        /// <summary>
        /// A valid path must contain at least one path element and not contain any invalid path elements.
        /// </summary>
        public bool IsValid
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return System.IsValid(mValue); }
        }

        /// <summary>
        /// A normal path is composed of one or more path elements and doesn't contain redundant navigation or
        /// separator elements.  The opposite of normal is normalized.
        /// </summary>
        public bool IsNormal
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return System.IsNormal(mValue); }
        }

        /// <summary>
        /// An absolute path is fully-formed in the given path system and does not require additional path elements to locate a file system object.
        /// </summary>
        public bool IsAbsolute
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return System.IsAbsolute(mValue); }
        }

        /// <summary>
        /// A directory path has a trailing separator.  When trimming or adding additional path elements to this path,
        /// the path system can use this to determine whether trailing separators should be added or removed.
        /// </summary>
        public bool IsDirectory
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return System.IsDirectory(mValue); }
        }

        /// <summary>
        /// Whether this path has a directory component.
        /// </summary>
        public bool HasDirectory
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return System.HasDirectory(mValue); }
        }


        /// <summary>
        /// A file path has a file name</summary>
        public bool HasFileName
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return System.HasFileName(mValue); }
        }

        public bool HasLeadingNavigation
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return System.HasLeadingNavigation(mValue); }
        }

        public bool HasTrailingSeparator
        {
            [MethodImpl(MethodImplOptions.NoInlining)] get { return System.HasTrailingSeparator(mValue); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private Path(string path)
        {
            // Stores the string as given, with no validation; of the static factories, only
            // MakeNormal and Vfs normalize before a value lands here.
            mValue = path;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Path<TPathSystem> Combine(params Path<TPathSystem>[] paths)
        {
            // With no arguments the instance comes back untouched and unnormalized, whereas even
            // one argument makes the whole joined text go through Normalize.
            if (paths.Length == 0)
                return this;

            var sb = new StringBuilder();
            // Pieces are appended in order by ToBuilder, and the concatenation is normalized once
            // at the end with leading navigation allowed, so joins and redundant navigation are
            // resolved there rather than per piece.
            System.ToBuilder(sb, mValue);
            foreach (var p in paths)
            {
                System.ToBuilder(sb, p.Value);
            }

            return Path<TPathSystem>.Raw(sb.ToString()).Normalize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Path<TPathSystem> Combine(params string[] paths)
        {
            if (paths.Length == 0)
                return this;

            var sb = new StringBuilder();
            // Same scheme as the Path overload, reading the strings directly.
            System.ToBuilder(sb, mValue);
            foreach (var p in paths)
            {
                System.ToBuilder(sb, p);
            }

            return Path<TPathSystem>.Raw(sb.ToString()).Normalize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Path<TPathSystem> Combine(Path<TPathSystem> path, bool processNavigation = true)
        {
            var sb = new StringBuilder();
            // The fixed-arity overloads repeat the append-then-normalize scheme without allocating
            // a params array.
            System.ToBuilder(sb, mValue);
            System.ToBuilder(sb, path.mValue);
            return Path<TPathSystem>.Raw(sb.ToString()).Normalize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Path<TPathSystem> Combine(string path, bool processNavigation = true)
        {
            var sb = new StringBuilder();
            System.ToBuilder(sb, mValue);
            System.ToBuilder(sb, path);
            return Path<TPathSystem>.Raw(sb.ToString()).Normalize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Path<TPathSystem> Combine(Path<TPathSystem> path1, Path<TPathSystem> path2, bool processNavigation = true)
        {
            var sb = new StringBuilder();
            System.ToBuilder(sb, mValue);
            System.ToBuilder(sb, path1.mValue);
            System.ToBuilder(sb, path2.mValue);

            return Path<TPathSystem>.Raw(sb.ToString()).Normalize();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Path<TPathSystem> Combine(string path1, string path2, bool processNavigation = true)
        {
            var sb = new StringBuilder();
            System.ToBuilder(sb, mValue);
            System.ToBuilder(sb, path1);
            System.ToBuilder(sb, path2);
            return Path<TPathSystem>.Raw(sb.ToString()).Normalize();
        }

        /// <summary>
        /// Appends this path into the given builder.
        /// This function doesn't do any normalization or any other processing of the resulting path, i.e. no path
        /// element validation is performed.  The caller should Normalize the final result
        /// itself.  Make sure that the given builder doesn't contain anything that it shouldn't before calling; no matter
        /// what it already contains, the concatenation will take place at the end of the builder.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void CombineInto(StringBuilder builder, bool processNavigation = true)
        {
            System.ToBuilder(builder, mValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public PathProperty GetProperties()
        {
            return System.GetProperties(mValue);
        }

        /// <summary>
        /// Split the path up into its elements, discarding its leading root path element.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<string> Split()
        {
            return System.Split(mValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public IEnumerable<PathElement> SplitElements()
        {
            return System.SplitElements(mValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Split(out Path<TPathSystem> directory, out string name)
        {
            var sb = new StringBuilder();
            // System.Split reports the directory as the first directoryLength characters and the
            // name as fileNameLength characters from fileNameStartIndex; extensionStartIndex is -1
            // when there is no extension, and otherwise indexes the character just before the
            // extension text.
            System.Split(mValue, out int directoryLength, out int fileNameStartIndex, out int extensionStartIndex, out int fileNameLength);
            // A zero-length directory returns the shared Empty instead of wrapping a new empty
            // string.
            if (directoryLength == 0)
                directory = Empty;
            else
            {
                sb.Append(mValue.Substring(0, directoryLength));
                directory = Path<TPathSystem>.Raw(sb.ToString());
                sb.Clear();
            }
            // The name is copied from its reported range, so a fileNameLength of 0 yields the
            // empty string.
            sb.Append(mValue, fileNameStartIndex, fileNameLength);
            name = sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Split(out Path<TPathSystem> directory, out string fileNameWithoutExtension, out string extension)
        {
            var sb = new StringBuilder();
            System.Split(mValue, out int directoryLength, out int fileNameStartIndex, out int extensionStartIndex, out int fileNameLength);
            if (directoryLength == 0)
                directory = Empty;
            else
            {
                sb.Append(mValue.Substring(0, directoryLength));
                directory = Path<TPathSystem>.Raw(sb.ToString());
                sb.Clear();
            }
            // The base name runs from fileNameStartIndex to the extension marker or to the end of
            // the string; for a value "a.txt" reported with start 0 and extension index 1, nameEnd
            // is 1, the name is "a" and the extension below is "txt".
            if (fileNameLength != 0)
            {
                var nameEnd = extensionStartIndex == -1 ? mValue.Length : extensionStartIndex;
                sb.Append(mValue.Substring(fileNameStartIndex, nameEnd - fileNameStartIndex));
            }
            fileNameWithoutExtension = sb.ToString();

            sb.Clear();
            // The character at extensionStartIndex is skipped, so the extension comes back without
            // its marker.
            if (extensionStartIndex != -1)
                sb.Append(mValue.Substring(extensionStartIndex + 1));

            extension = sb.ToString();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Split(out int directoryLength, out int fileNameStartIndex, out int extensionStartIndex, out int fileNameLength)
        {
            // Hands out the raw offsets for callers that slice the string themselves, without the
            // intermediate copies the other overloads make.
            System.Split(mValue, out directoryLength, out fileNameStartIndex, out extensionStartIndex, out fileNameLength);
        }

        /// <summary>
        /// Determine if this path starts with the given root path, i.e. shares a common prefix.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool StartsWith(Path<TPathSystem> rootPath)
        {
            return System.StartsWith(mValue, rootPath.mValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equivalent(Path<TPathSystem> path)
        {
            return System.Equivalent(mValue, path.mValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equivalent(string path)
        {
            return System.Equivalent(mValue, path);
        }

        /// <summary>
        /// Return a Path representing the directory of this instance, or <see cref="Empty"/> if this path
        /// is empty or does not have a directory component.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Path<TPathSystem> GetDirectory()
        {
            // Same directory slicing as Split, returning Empty when directoryLength is zero.
            var builder = new StringBuilder();
            System.Split(mValue, out int directoryLength, out int fileNameStartIndex, out int extensionStartIndex, out int fileNameLength);
            if (directoryLength == 0)
                return Empty;
            builder.Append(mValue.Substring(0, directoryLength));
            return Path<TPathSystem>.Raw(builder.ToString());
        }

        /// <summary>
        /// Return a string representing the file name of this instance, or the empty string if this path
        /// is empty or does not have a filename component.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetFileName()
        {
            var builder = new StringBuilder();
            System.Split(mValue, out int directoryLength, out int fileNameStartIndex, out int extensionStartIndex, out int fileNameLength);
            // Slices the name range as reported; a zero fileNameLength gives the empty string.
            builder.Append(mValue.Substring(fileNameStartIndex, fileNameLength));
            return builder.ToString();
        }

        /// <summary>
        /// Return a string representing the filename, without extension, of this instance, or the empty string if this path
        /// is empty or does not have a filename component.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetFileNameWithoutExtension()
        {
            var builder = new StringBuilder();
            System.Split(mValue, out int directoryLength, out int fileNameStartIndex, out int extensionStartIndex, out int fileNameLength);
            // The base name ends at the extension marker, or at the end of the whole string when
            // extensionStartIndex is -1; unlike the three-out Split, fileNameLength is not
            // consulted.
            builder.Append(mValue.Substring(fileNameStartIndex, (extensionStartIndex == -1 ? mValue.Length : extensionStartIndex) - fileNameStartIndex));
            return builder.ToString();
        }

        /// <summary>
        /// Return a string representing the extension of this instance, or the empty string if this path
        /// is empty or doesn't have a filename component, or it doesn't have an extension.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string GetExtension()
        {
            var builder = new StringBuilder();
            System.Split(mValue, out int directoryLength, out int fileNameStartIndex, out int extensionStartIndex, out int fileNameLength);
            if (extensionStartIndex == -1)
                return "";

            builder.Append(mValue.Substring(extensionStartIndex + 1));
            return builder.ToString();
        }

        /// <summary>
        /// Return a relative path to this one given the argument as a start path. An empty path is returned
        /// if the given start path is longer than this one.
        /// </summary>
        /// <param name="rootPath">Path from which to originate.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Path<TPathSystem> RelativeTo(Path<TPathSystem> rootPath)
        {
            // Only the lengths are compared here; whether rootPath really is a prefix, and what
            // comes back when it is not, is decided by System.RelativeTo.
            if (rootPath.mValue.Length > mValue.Length)
                return Path<TPathSystem>.Empty;

            return Path<TPathSystem>.Raw(System.RelativeTo(mValue, rootPath.mValue));
        }

        /// <summary>
        /// Normalize the path according to the given target type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Path<TPathSystem> Normalize(TargetType targetType = TargetType.Default)
        {
            // Leading navigation is allowed and components are not checked strictly, so relative
            // paths that climb above their start still normalize.
            var normalized = System.Normalize(mValue, allowLeadingNavigation: true, strictComponents: false, targetType: targetType);
            // When the path system returns the very same string object, nothing changed and this
            // value is returned without wrapping again.
            if (ReferenceEquals(mValue, normalized))
                return this;
            return Path<TPathSystem>.Raw(normalized);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override bool Equals(object obj)
        {
            // Only boxed Paths of this exact type pass the is test; null and any other type,
            // including a Path over a different path system, are unequal.
            if (!(obj is Path<TPathSystem>))
                return false;

            return Equals((Path<TPathSystem>)obj);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override int GetHashCode()
        {
            // Note that the hash code must be equivalent for paths which are bytewise
            // equivalent.

            int toReturn = 7;
            int multiplier = 31;

            // The directory flag is folded in last, so a file path and a directory path that split
            // into the same elements hash differently.
            bool isDir = System.IsDirectory(mValue);


            // The hash is built from System.Split elements, which discard the leading root, so the
            // root does not enter the hash; bytewise-equal strings split alike and therefore hash
            // alike.
            IEnumerable<string> splits = System.Split(mValue);
            using (var e = splits.GetEnumerator())
            {
                if (e.MoveNext())
                {
                    while (true)
                    {
                        var current = e.Current;

                        var multi = current.Length * multiplier;
                        // Each element gives toReturn = (toReturn × length × 31 + element hash) ×
                        // 31, wrapping on overflow; for one three-character element with string
                        // hash h the result is (7 × 93 + h) × 31, plus 31 for a directory, and
                        // since string hashes differ between processes on .NET, so does this
                        // result.
                        unchecked
                        {
                            toReturn = (toReturn * multi + current.GetHashCode()) * multiplier;
                        }
                        if (!e.MoveNext())
                            return toReturn + (isDir ? multiplier : 0);

                        toReturn *= multiplier;
                    }
                }

                // With no elements the hash is 7, or 38 when the path system reports a directory.
                return toReturn + (isDir ? multiplier : 0);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool Equals(Path<TPathSystem> other)
        {
            // Equality and ordering use the path system's bytewise comparison, not Equivalent, so
            // two spellings of the same location are different keys.
            return System.BytewiseEquals(mValue, other.mValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CompareTo(Path<TPathSystem> other)
        {
            return System.BytewiseCompareTo(mValue, other.mValue);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override string ToString()
        {
            return mValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsValidStr(string path)
        {
            return System.IsValid(path);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsNormalStr(string path)
        {
            return System.IsNormal(path);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static PathProperty GetPropertiesStr(string path)
        {
            return System.GetProperties(path);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CombineStr(string path, string path2)
        {
            var sb = new StringBuilder();
            System.ToBuilder(sb, path);
            System.ToBuilder(sb, path2);
            return Path<TPathSystem>.Raw(sb.ToString()).Normalize().Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CombineStr(string path, string path2, string path3)
        {
            var sb = new StringBuilder();
            System.ToBuilder(sb, path);
            System.ToBuilder(sb, path2);
            System.ToBuilder(sb, path3);
            return Path<TPathSystem>.Raw(sb.ToString()).Normalize().Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string CombineStr(string path, string path2, string path3, string path4)
        {
            var sb = new StringBuilder();
            System.ToBuilder(sb, path);
            System.ToBuilder(sb, path2);
            System.ToBuilder(sb, path3);
            System.ToBuilder(sb, path4);
            return Path<TPathSystem>.Raw(sb.ToString()).Normalize().Value;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool EquivalentStr(string pathA, string pathB)
        {
            return System.Equivalent(pathA, pathB);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Path<TPathSystem> ConvertFrom<TOtherPathSystem>(Path<TOtherPathSystem> otherPath, TargetType targetType = TargetType.Default)
            where TOtherPathSystem : IPathSystem, new()
        {
            // Element text is copied without case changes, so path systems that disagree on case
            // sensitivity are rejected before any work.
            if (System.FileSystemCaseSensitveness != Path<TOtherPathSystem>.System.FileSystemCaseSensitveness)
                throw new NotImplementedException("Source and destination path file system case sensitivity are different; this is currently unsupported.");

            // When the target system is also an instance of the source system type and uses the
            // same separator, a Default conversion returns the text unchanged; any other target
            // type is rebuilt element by element.
            if (System is TOtherPathSystem && System.Separator == Path<TOtherPathSystem>.System.Separator)
            {
                if (targetType == TargetType.Default)
                    return Path<TPathSystem>.Raw(otherPath.Value);
            }

            var result = ConvertToStr<TOtherPathSystem>(otherPath.Value, targetType);
            return Path<TPathSystem>.Raw(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Path<TPathSystem> ConvertFromStr<TOtherPathSystem>(string otherPath, TargetType targetType = TargetType.Default)
            where TOtherPathSystem : IPathSystem, new()
        {
            // Here the source system is a fresh instance, created just to read its case
            // sensitivity and separator, instead of the shared static System of that type.
            var vfs = new TOtherPathSystem();
            if (System.FileSystemCaseSensitveness != vfs.FileSystemCaseSensitveness)
                throw new NotImplementedException("Source and destination path file system case sensitivity are different; this is currently unsupported.");

            if (System is TOtherPathSystem && System.Separator == vfs.Separator)
            {
                if (targetType == TargetType.Default)
                    return Path<TPathSystem>.Raw(otherPath);
            }

            var result = ConvertToStr<TOtherPathSystem>(otherPath, targetType);
            return Path<TPathSystem>.Raw(result);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ConvertToStr<TOtherPathSystem>(string path, TargetType targetType) where TOtherPathSystem : IPathSystem, new()
        {
            var otherInstance = new TOtherPathSystem();
            // Host-style source paths are unescaped first, so the elements split below carry plain
            // text.
            if (otherInstance is HostPathSystem)                                                        // other path uses host path escape
                path = otherInstance.Unescape(path);

            // Elements including the root are enumerated, so a leading root can be mapped to the
            // target's root element.
            return ConvertElementsToStr(otherInstance, path, otherInstance.SplitElementsIncludingRootStr(path).GetEnumerator(), targetType);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ConvertElementsToStr<TElementsEnumerator>(IPathSystem otherSystem, string path, TElementsEnumerator e, TargetType targetType)
            where TElementsEnumerator : IEnumerator<PathElement>
        {
            // A path with no elements is returned unchanged.
            if (e.MoveNext())
            {
                var builder = new StringBuilder();
                var curr = e.Current;
                // The first element maps an empty root to the target's RootElement and keeps any
                // other root text, and maps the source's current-directory element to the
                // target's; all other text is copied as is.
                builder.Append(
                    curr.IsRoot
                        ? (curr.Text.Length == 0 ? DefaultSystemInitializer.RootElement : curr.Text)
                        : (curr.Text != otherSystem.CurrentDirectory
                            ? curr.Text
                            : DefaultSystemInitializer.CurrentDirectory));
                // equals ends up true only when the last element is the source's current-directory
                // element or, for a single element, the source root element; with a Default target
                // the original string is then returned instead of the rebuilt one.
                var equals = curr.Text == otherSystem.CurrentDirectory || curr.Text == otherSystem.RootElement;
                while (e.MoveNext())
                {
                    curr = e.Current;

                    // Every later element is joined with the target system's separator, never the
                    // source's.
                    builder.Append(DefaultSystemInitializer.Separator);

                    builder.Append(curr.Text != otherSystem.CurrentDirectory
                            ? curr.Text
                            : DefaultSystemInitializer.CurrentDirectory);
                    equals = curr.Text == otherSystem.CurrentDirectory;
                }

                var result = Raw(builder.ToString());
                // A Directory target whose rebuilt path is not a directory gets the target's
                // current-directory element combined on, and Combine normalizes the joined text.
                if (targetType == TargetType.Directory && !result.IsDirectory)
                    result = result.Combine(DefaultSystemInitializer.CurrentDirectory);

                return (equals && targetType == TargetType.Default
                    ? path
                    : result.Value);
            }

            return path;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Path<TPathSystem> MakeNormal(string path, bool allowLeadingNavigation = true, bool strictComponents = false, TargetType targetType = TargetType.Default)
        {
            // A Default target on an already normal string keeps the caller's string; anything
            // else goes through Normalize with the given flags, whose defaults allow leading
            // navigation and non-strict components.
            if (targetType == TargetType.Default && System.IsNormal(path))
                return new Path<TPathSystem>(path);
            return new Path<TPathSystem>(System.Normalize(path, allowLeadingNavigation: allowLeadingNavigation, strictComponents: strictComponents, targetType: targetType));
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Path<TPathSystem> Raw(string path)
        {
            return new Path<TPathSystem>(path);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Path<TPathSystem> Vfs(string otherPath, TargetType targetType = TargetType.Default)
        {
            // Unlike MakeNormal, Vfs always normalizes and always allows leading navigation.
            return Raw(otherPath).Normalize(targetType: targetType);
        }

        /// <summary>The host folder the application runs from.</summary>
        public static Path<TPathSystem> HostPath
        {
            // Recomputed on each read by normalizing the application's base directory with this
            // path system.
            [MethodImpl(MethodImplOptions.NoInlining)] get { return MakeNormal(AppContext.BaseDirectory); }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Path<TPathSystem> operator /(Path<TPathSystem> path, string other)
        {
            // The operator is Combine with one string, so p / "x" is normalized like any Combine
            // result.
            return path.Combine(other);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static implicit operator string(Path<TPathSystem> path)
        {
            // Gives the raw string, which is null for default(Path).
            return path.mValue;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator ==(Path<TPathSystem> x, Path<TPathSystem> y)
        {
            // == and != share Equals, so they agree with GetHashCode when paths are used as
            // dictionary keys.
            return x.Equals(y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator !=(Path<TPathSystem> x, Path<TPathSystem> y)
        {
            return !x.Equals(y);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator <(Path<TPathSystem> x, Path<TPathSystem> y)
        {
            return x.CompareTo(y) < 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool operator >(Path<TPathSystem> x, Path<TPathSystem> y)
        {
            return x.CompareTo(y) > 0;
        }
    }
}
