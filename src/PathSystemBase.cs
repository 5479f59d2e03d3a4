/*
 * Shared path logic for an IPathSystem. Derived types decide which characters are separators, how
 * a string splits into elements (root, separator runs, '.', '..', names) and how roots and names
 * are written, and this class builds combining, normalising, splitting, prefix tests and relative
 * paths on top of that. Much of the work reads one element at a time with TryGetNextElement over a
 * (startIndex, count) window and advances by the element's Length. NormalizeRemainder is the core
 * rewriter used by Combine, CombineComponents and Normalize: it collapses separator runs, drops
 * '.', and folds '..' against the last written component. GetProperties walks the same elements to
 * derive the flags that the Is* queries read, while the name and extension queries scan characters
 * directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Text;

namespace Carbon.Core
{
	public abstract class PathSystemBase
		: IPathSystem
	{
		/// <summary>
		/// Defaults shared by every derived system: ordinal comparison, backslash as the separator
		/// written out, both slash forms listed, '.' for extensions and the current directory, and
		/// '..' for the parent.
		/// </summary>
		protected PathSystemBase() : base()
		{
			this.Comparer = StringComparer.Ordinal;
			this.DefaultSeparator = '\\';
			this.AllSeparators = new[] { '\\', '/' };
			this.mExtensionSeparator = '.';
			this.mThisDirectory = ".";
			this.mParentDirectory = "..";
		}

		/// <summary>
		/// Only the separator that gets written changes; AllSeparators keeps both slash forms, and
		/// which characters count as separators is still decided by IsPathSeparator.
		/// </summary>
		protected PathSystemBase(char defaultSeparator) : this()
		{
			this.DefaultSeparator = defaultSeparator;
		}
		#region Properties

		/// <summary>
		/// Ordinal as set in the constructor and only settable here; StartsWith compares component
		/// characters through it.
		/// </summary>
		public StringComparer Comparer { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		public char DefaultSeparator { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		public char[] AllSeparators { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] private set; }
		/// <summary>
		/// Separator and RootElement both follow DefaultSeparator, so a derived constructor passing
		/// another separator changes them too; RootElement is that one character as a string.
		/// </summary>
		public char Separator { [MethodImpl(MethodImplOptions.NoInlining)] get { return DefaultSeparator; } }
		public string RootElement { [MethodImpl(MethodImplOptions.NoInlining)] get { return DefaultSeparator.ToString(); } }
		/// <summary>
		/// The same '.' text that NormalizeNonNormal writes when a path reduces to nothing.
		/// </summary>
		public string CurrentDirectory { [MethodImpl(MethodImplOptions.NoInlining)] get { return mThisDirectory; } }

		#endregion
		#region Private Fields

		/// <summary>
		/// Compared by GetExtension, Split and GetFileNameWithoutExtension while scanning backwards
		/// through the last segment.
		/// </summary>
		private readonly char mExtensionSeparator;
		private readonly string mThisDirectory;
		/// <summary>
		/// NormalizeRemainder compares the last written component with this to tell a kept '..'
		/// from a name it may remove.
		/// </summary>
		private readonly string mParentDirectory;

		#endregion

		#region Public Methods

		#region Combine

		/// <summary>
		/// The whole call is rejected before anything is joined if the array is empty or any
		/// element is null or empty. Elements are then folded left to right through the two-path
		/// overload, so {"a","b","c"} becomes Combine(Combine("a","b"),"c") with navigation
		/// processing on.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string Combine(params string[] paths)
		{
			if (paths == null)
				throw new ArgumentNullException("paths");
			if (paths.Length == 0)
				throw new ArgumentException("paths.Length == 0");

			IEnumerator<string> enumerator = ((IEnumerable<string>)paths).GetEnumerator();
			while (enumerator.MoveNext())
				if (string.IsNullOrEmpty(enumerator.Current))
					throw new ArgumentException("path element is null or empty");
			string assembled = paths[0];
			for (int i = 1; i < paths.Length; i++)
				assembled = Combine(assembled, paths[i]);
			return assembled;
		}

		/// <summary>
		/// path1 is copied into the builder as it stands; only path2 is read element by element and
		/// normalised onto it by the StringBuilder overload.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string Combine(string path1, string path2, bool processNavigation = true)
		{
			if (path1 == null)
				throw new ArgumentNullException("path1");
			if (path2 == null)
				throw new ArgumentNullException("path2");
			if (path1.Length == 0)
				throw new ArgumentException("path1.Length == 0", "path1");
			if (path2.Length == 0)
				throw new ArgumentException("path2.Length == 0", "path2");
			StringBuilder builder = new StringBuilder(path1);
			this.Combine(builder, path2, processNavigation);
			return builder.ToString();
		}

		/// <summary>
		/// Each later path is appended in turn to one shared builder, so a leading '..' in path3
		/// can fold out a component that came from path2.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string Combine(string path1, string path2, string path3, bool processNavigation = true)
		{
			if (path1 == null)
				throw new ArgumentNullException("path1");
			if (path2 == null)
				throw new ArgumentNullException("path2");
			if (path3 == null)
				throw new ArgumentNullException("path3");
			if (path1.Length == 0)
				throw new ArgumentException("path1.Length == 0", "path1");
			if (path2.Length == 0)
				throw new ArgumentException("path2.Length == 0", "path2");
			if (path3.Length == 0)
				throw new ArgumentException("path3.Length == 0", "path3");
			StringBuilder builder = new StringBuilder(path1);
			this.Combine(builder, path2, processNavigation);
			this.Combine(builder, path3, processNavigation);
			return builder.ToString();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string Combine(string path1, string path2, string path3, string path4, bool processNavigation = true)
		{
			if (path1 == null)
				throw new ArgumentNullException("path1");
			if (path2 == null)
				throw new ArgumentNullException("path2");
			if (path3 == null)
				throw new ArgumentNullException("path3");
			if (path4 == null)
				throw new ArgumentNullException("path4");
			if (path1.Length == 0)
				throw new ArgumentException("path1.Length == 0", "path1");
			if (path2.Length == 0)
				throw new ArgumentException("path2.Length == 0", "path2");
			if (path3.Length == 0)
				throw new ArgumentException("path3.Length == 0", "path3");
			if (path4.Length == 0)
				throw new ArgumentException("path4.Length == 0", "path4");
			StringBuilder builder = new StringBuilder(path1);
			this.Combine(builder, path2, processNavigation);
			this.Combine(builder, path3, processNavigation);
			this.Combine(builder, path4, processNavigation);
			return builder.ToString();
		}

		/// <summary>
		/// Only the first element of path is treated specially; the rest goes to NormalizeRemainder
		/// in strict mode, which collapses separators, drops '.' and folds '..' whatever
		/// processNavigation says. With navigation on, a leading separator run or '.' is consumed
		/// and replaced by a single separator on the builder, a leading '..' is left for
		/// NormalizeRemainder to fold, and a leading root throws. With it off, the first element is
		/// copied as text.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Combine(StringBuilder builder, string path, bool processNavigation = true)
		{
			if (builder == null)
				throw new ArgumentNullException("builder");
			if (path == null)
				throw new ArgumentNullException("path");
			if (path.Length == 0)
				throw new ArgumentException("path.Length == 0", "path");

			int startIndex = 0;
			int length = path.Length;
			PathElement element;
			// Strict reading: a path whose first element cannot be read is rejected here, not
			// copied through as NormalizeRemainder would do with an unreadable tail.
			if (!TryGetNextElement(path, startIndex, length, out element, true))
				throw new ArgumentException(string.Format("Failed to read path '{0}'", path), "path");
			switch (element.Kind)
			{
				case PathElementKind.SeparatorRun:
					if (processNavigation)
					{
						// AssertPathValid is Conditional, so this call and its builder.ToString()
						// argument exist only when FEATURE_EXPENSIVE_PATH_CHECKS is defined; in
						// such builds the builder must be non-empty and normal, while for a
						// leading '..' normality is not required.
						AssertPathValid("builder", builder.ToString(), true, true, true);
						EnsureTrailingSeparator(builder);
						startIndex += element.Length;
						break;
					}
					// Without navigation the separator run is appended verbatim, so a builder
					// ending in 'a\' joined with '\b' yields 'a\\b'.
					builder.Append(path, startIndex, element.Length);
					startIndex += element.Length;
					break;
				case PathElementKind.CurrentDirectory:
					if (processNavigation)
					{
						// Skip.
						AssertPathValid("builder", builder.ToString(), true, true, true);
						EnsureTrailingSeparator(builder);
						startIndex += element.Length;
						break;
					}
					goto default;
				// startIndex is not advanced, so the '..' is the first element NormalizeRemainder
				// sees and it removes the builder's last component: builder 'a\b' with elements
				// '..', a separator run and 'c' gives 'a\' followed by 'c' as NormalizeComponent
				// writes it.
				case PathElementKind.ParentDirectory:
					if (processNavigation)
					{
						AssertPathValid("builder", builder.ToString(), true, false, true);
						// Folded out against the builder together with the remainder.
						break;
					}
					goto default;
				// A rooted second path cannot be joined with navigation on; without navigation its
				// root text is appended after a separator like any name.
				case PathElementKind.Root:
					if (processNavigation)
					{
						throw new PathNavigationException("Cannot process navigation in the root path");
					}
					goto default;
				// Named elements, and with navigation off also '.', '..' and a root, are appended
				// verbatim after making sure the builder ends in a separator.
				default:
					EnsureTrailingSeparator(builder);
					builder.Append(path, startIndex, element.Length);
					startIndex += element.Length;
					break;
			}
			bool? isDirectory = null;
			// firstComponent is false here, so an unreadable or separator-first remainder does not
			// throw; an unreadable tail is copied as text instead.
			NormalizeRemainder(builder, false, path, startIndex, length - startIndex, true, out element, ref isDirectory);

			// Adds one DefaultSeparator unless the builder is empty or already ends in a
			// separator, so no doubled separator comes from this step.
			void EnsureTrailingSeparator(StringBuilder target)
			{
				if (target.Length != 0 && !IsPathSeparator(target[target.Length - 1]))
					target.Append(DefaultSeparator);
			}
		}

		/// <summary>
		/// Appends a slice of path through NormalizeRemainder as a first component in strict mode,
		/// so a slice starting with a separator onto an empty builder, or whose first element
		/// cannot be read, throws PathSyntaxException. A zero count leaves the builder untouched.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CombineComponents(StringBuilder builder, string path, int startIndex, int count)
		{
			if (builder == null)
				throw new ArgumentNullException("builder");
			if (path == null)
				throw new ArgumentNullException("path");
			if (startIndex < 0)
				throw new ArgumentOutOfRangeException("startIndex < 0");
			if (startIndex > path.Length)
				throw new ArgumentOutOfRangeException("startIndex > path.Length");
			if (count < 0)
				throw new ArgumentOutOfRangeException("count < 0");
			if (startIndex + count > path.Length)
				throw new ArgumentOutOfRangeException("startIndex + count > path.Length");

			if (count > 0)
			{
				PathElement nextElement;
				bool? isDirectory = null;
				NormalizeRemainder(builder, true, path, startIndex, count, true, out nextElement, ref isDirectory);
			}
		}

		/// <summary>
		/// Appends exactly one named component: the slice must read as a single element covering
		/// all of count and must not be '.', '..', a root or a separator run. The caller's
		/// isDirectory replaces whatever the reader decided, and no separator is inserted here
		/// before NormalizeComponent writes it.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CombineForeignComponent(StringBuilder builder, string path, int startIndex, int count, bool? isDirectory = null)
		{
			if (builder == null)
				throw new ArgumentNullException("builder");
			if (path == null)
				throw new ArgumentNullException("path");
			if (startIndex < 0)
				throw new ArgumentOutOfRangeException("startIndex < 0");
			if (startIndex > path.Length)
				throw new ArgumentOutOfRangeException("startIndex > path.Length");
			if (count > path.Length)
				throw new ArgumentOutOfRangeException("count > path.Length");
			if (startIndex + count > path.Length)
				throw new ArgumentOutOfRangeException("startIndex + count > path.Length");

			if (count > 0)
			{
				AssertPathValid("builder", builder.ToString(), true, true, true);
				PathElement element;
				if (!TryGetNextElement(path, startIndex, count, out element, true))
					throw new PathSyntaxException("path element is invalid");
				switch (element.Kind)
				{
					case PathElementKind.ParentDirectory:
					case PathElementKind.CurrentDirectory:
						throw new PathNavigationException("path component cannot navigate");
					case PathElementKind.Root:
						throw new PathNavigationException("path component cannot be root");
					case PathElementKind.SeparatorRun:
						throw new PathSyntaxException("path component cannot be separator");
				}
				// A slice holding more than one element reads shorter than count and is rejected
				// here.
				if (element.Length != count)
					throw new PathSyntaxException("path component was invalid");
				element.IsDirectory = isDirectory;
				NormalizeComponent(builder, path, element);
			}
		}

		/// <summary>Appends the path as it stands, with one separator between it and what the builder holds.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ToBuilder(StringBuilder builder, string path)
		{
			if (builder.Length != 0 && path.Length != 0 && !IsPathSeparator(builder[builder.Length - 1]))
				builder.Append(DefaultSeparator);
			builder.Append(path);
		}

		/// <summary>
		/// Plain ordinal comparisons of the UTF-16 text with no normalisation, so 'a\b' and 'a/b'
		/// differ even where both characters count as separators.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool BytewiseEquals(string pathA, string pathB)
		{
			return string.Equals(pathA, pathB, StringComparison.Ordinal);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public int BytewiseCompareTo(string pathA, string pathB)
		{
			return string.CompareOrdinal(pathA, pathB);
		}

		/// <summary>
		/// Paths are returned as given; this base has no escaping to undo.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string Unescape(string path)
		{
			return path;
		}

		#endregion
		#region Equivalent

		/// <summary>
		/// Any empty argument yields false, even two empty strings; the comparison itself belongs
		/// to the abstract range overload.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool Equivalent(string pathA, string pathB)
		{
			if (pathA == null)
				throw new ArgumentNullException("pathA");
			if (pathB == null)
				throw new ArgumentNullException("pathB");
			if (pathA.Length == 0 || pathB.Length == 0)
				return false;
			return Equivalent(pathA, 0, pathA.Length, pathB, 0, pathB.Length);
		}

		#endregion
		#region GetDirectory

		/// <summary>
		/// Returns the text before the last element including its trailing separator: when
		/// IndexOfLastElement points into 'b.txt', 'a\b.txt' gives 'a\' and a bare 'b.txt' gives an
		/// empty string. null means no element was found or the reported index sits on a separator.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetDirectory(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			int index = IndexOfLastElement(path, 0, path.Length);
			bool isSeparator = (index == -1) || (IsPathSeparator(path[index]));
			if (isSeparator)
				return null;
			// Walks back from wherever in the element the index points to the character after the
			// previous separator, or to 0.
			while (index > 0 && !IsPathSeparator(path[index - 1]))
				--index;
			return path.Substring(0, index);
		}

		#endregion
		#region GetExtension

		/// <summary>
		/// Scans backwards through the last segment only; the first separator met ends the search.
		/// 'a.tar.gz' gives 'gz', 'file.' gives an empty string, '.profile' gives 'profile', and
		/// 'a.b' followed by a separator and 'c' gives null.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetExtension(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			int index = -1;
			for (int i = path.Length; --i >= 0; )
			{
				char c = path[i];
				if (IsPathSeparator(c))
					break;
				if (c == mExtensionSeparator)
				{
					index = i;
					break;
				}
			}
			if (index == -1)
				return null;
			return path.Substring(index + 1);
		}

		#endregion
		#region GetFileName

		/// <summary>
		/// The name runs from just after the previous separator up to and including the index
		/// IndexOfLastElement returns; null when there is no element or the index lands on a
		/// separator.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetFileName(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			int index = IndexOfLastElement(path, 0, path.Length);
			if (index == -1 || IsPathSeparator(path[index]))
				return null;
			int end = index;
			while (true)
			{
				if (--index == -1)
					break;
				if (IsPathSeparator(path[index]))
					break;
			}
			// index is now the separator position or -1, so index + 1 is the name's first
			// character and end - index its length; with a separator at 1 and end 6 this takes 5
			// characters from 2.
			return path.Substring(index + 1, end - index);
		}

		#endregion
		#region GetFileNameWithoutExtension

		/// <summary>
		/// Finds the name as GetFileName does, then cuts at the last '.' that is not the name's
		/// first character, so 'b.txt' gives 'b', 'a.tar.gz' gives 'a.tar' and '.profile' stays
		/// '.profile'.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string GetFileNameWithoutExtension(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			int fileNameStartIndex;
			int fileNameEndIndex;
			int fileNameLength;
			int extensionStartIndex;
			int index = IndexOfLastElement(path, 0, path.Length);
			if (index == -1 || IsPathSeparator(path[index]))
				return null;
			fileNameEndIndex = index;
			while (true)
			{
				if (--index == -1)
					break;
				if (IsPathSeparator(path[index]))
					break;
			}
			fileNameStartIndex = index;
			// Positions from fileNameEndIndex down to fileNameStartIndex + 2 are checked;
			// fileNameStartIndex + 1 is the name's first character, so a leading dot is never
			// taken as the extension dot.
			for (index = fileNameEndIndex + 1; --index > fileNameStartIndex + 1; )
			{
				char c = path[index];
				if (c == mExtensionSeparator)
				{
					extensionStartIndex = index;
					// Characters strictly between the separator and the dot: with the separator at
					// 1 and the dot at 3 this is 1.
					fileNameLength = extensionStartIndex - fileNameStartIndex - 1;
					return path.Substring(fileNameStartIndex + 1, fileNameLength);
				}
			}
			fileNameLength = fileNameEndIndex - fileNameStartIndex;
			return path.Substring(fileNameStartIndex + 1, fileNameLength);
		}

		#endregion
		#region GetProperties

		/// <summary>
		/// Starts from valid and normal and lets each element only lower those flags, while
		/// isDirectory and rawComponentKind end as those of the last element read. The root is read
		/// separately first and an unreadable root throws; a later element that cannot be read just
		/// ends the walk with the flags as they stand.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public PathProperty GetProperties(string path, bool strictComponents = true)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			PathProperty property = default;
			property.isValid = true;
			property.isNormal = true;
			int index = 0;
			{
				PathElement element;
				if (!TryGetRootElement(path, index, path.Length, out element, strictComponents))
					throw new ArgumentException(string.Format("Failed to read path '{0}'", path), "path");
				property.hasRoot = element.Kind == PathElementKind.Root;
				if (property.hasRoot)
				{
					index += element.Length;
					property.isDirectory = element.IsDirectory;
					property.isValid = element.IsValid;
					property.isNormal = element.IsNormal;
					property.rawComponentKind = element.RawComponentKind;
				}
			}
			{
				PathElement element;
				// leadingNavigation stays true while only separators, '.' and '..' have been seen
				// in a relative path; a rooted path starts with it false, so any navigation in it
				// marks the path not normal. '..\a' keeps isNormal, while 'a\..' loses it.
				bool leadingNavigation = !property.hasRoot;
				bool leadingElement = true;
				while (index < path.Length && TryGetNextElement(path, index, path.Length - index, out element, strictComponents))
				{
					bool isNavigation = element.Kind == PathElementKind.CurrentDirectory || element.Kind == PathElementKind.ParentDirectory;
					// Only the very first element of a relative path decides hasLeadingNavigation,
					// so a path opening with a separator run reports false even if '..' follows.
					if (leadingElement && !property.hasRoot)
						property.hasLeadingNavigation = isNavigation;
					if (isNavigation)
					{
						property.hasSpecialComponent = true;
						// Navigation after a named component can still be folded out
						if (!leadingNavigation)
							property.isNormal = false;
					}
					else if (element.Kind != PathElementKind.SeparatorRun)
						leadingNavigation = false;
					property.isDirectory = element.IsDirectory;
					property.isValid = property.isValid && element.IsValid;
					property.isNormal = property.isNormal && element.IsNormal;
					property.rawComponentKind = element.RawComponentKind;
					leadingElement = false;
					index += element.Length;
				}
			}
			return property;
		}

		#endregion
		#region RelativeTo

		/// <summary>
		/// Turns the Try form's failure reason into a PathNavigationException.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string RelativeTo(string path, string rootPath)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (rootPath == null)
				throw new ArgumentNullException("rootPath");
			if (path.Length == 0)
				throw new ArgumentException("Value cannot be an empty string.", "path");
			if (rootPath.Length == 0)
				throw new ArgumentException("Value cannot be an empty string.", "rootPath");
			if (!TryMakeRelativeTo(path, rootPath, out string result, out string reason))
				throw new PathNavigationException(reason);
			return result;
		}

		/// <summary>
		/// Only the first element of each path is read, to see which is rooted. A rooted path
		/// against a relative rootPath puts rootPath under Environment.CurrentDirectory; a relative
		/// path against a rooted rootPath is made absolute the same way only when it starts with a
		/// one-character '.' element. After the component-wise StartsWith, the answer is the text
		/// of path past rootPath's length plus one separator: 'a\b\c' against 'a\b' or 'a\b\' gives
		/// 'c'.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool TryMakeRelativeTo(string path, string rootPath, out string relativePath, out string reason)
		{
			relativePath = default;
			reason = default;
			if (path == null)
				throw new ArgumentNullException("path");
			if (rootPath == null)
				throw new ArgumentNullException("rootPath");
			if (path.Length == 0)
				throw new ArgumentException("Value cannot be an empty string.", "path");
			if (rootPath.Length == 0)
				throw new ArgumentException("Value cannot be an empty string.", "rootPath");
			PathElement pathElement;
			bool pathGotElements = TryGetNextElement(path, 0, path.Length, out pathElement, false);
			PathElement rootPathElement;
			TryGetNextElement(rootPath, 0, rootPath.Length, out rootPathElement, false);
			bool pathIsRooted = pathElement.Kind == PathElementKind.Root;
			bool rootPathIsRooted = rootPathElement.Kind == PathElementKind.Root;
			if (pathIsRooted && !rootPathIsRooted)
			{
				// path is rooted, rootPath is not
				rootPath = Combine(Environment.CurrentDirectory, rootPath);
			}
			else
			if (!pathIsRooted && rootPathIsRooted)
			{
				// path is not rooted, rootPath is
				if (pathGotElements && pathElement.Kind == PathElementKind.CurrentDirectory && pathElement.Length == 1)
					path = Combine(Environment.CurrentDirectory, path);
			}
			if (!StartsWith(path, rootPath))
			{
				reason = "Path and RootPath do not start with the same component";
				return false;
			}
			// Equal length after a successful prefix test leaves nothing of path past the prefix,
			// so the result is empty.
			if (path.Length == rootPath.Length)
			{
				relativePath = string.Empty;
				return true;
			}
			int offset = rootPath.Length;
			if (!HasTrailingSeparator(rootPath))
				offset += 1;
			relativePath = path.Substring(offset);
			return true;
		}

		#endregion

		#region IsExtensionSeparator

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsExtensionSeparator(char c)
		{
			return c == mExtensionSeparator;
		}

		#endregion
		#region IsAbsolute

		/// <summary>
		/// Empty is reported as not absolute rather than rejected; otherwise only the root flag
		/// from GetProperties decides.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsAbsolute(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (path.Length == 0)
				return false;
			IPathSystem system = this;
			PathProperty property = system.GetProperties(path);
			return property.hasRoot;
		}

		#endregion
		#region IsNormal

		/// <summary>
		/// Empty counts as not normal; otherwise the isNormal flag that GetProperties accumulates
		/// over all elements decides.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsNormal(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (path.Length == 0)
				return false;
			IPathSystem system = this;
			PathProperty property = system.GetProperties(path);
			return property.isNormal;
		}

		#endregion
		#region IsValid

		/// <summary>
		/// Empty counts as invalid; one invalid element in GetProperties is enough to make the
		/// whole path invalid.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsValid(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (path.Length == 0)
				return false;
			IPathSystem system = this;
			PathProperty property = system.GetProperties(path);
			return property.isValid;
		}

		#endregion
		#region IsValidName

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PathProperty IsValidName(string name)
		{
			if (name == null)
				throw new ArgumentNullException("name");
			return IsValidName(name, 0, name.Length);
		}

		#endregion

		#region IsDirectory

		/// <summary>
		/// isDirectory is a nullable flag, so an unknown answer counts as not a directory.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool IsDirectory(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (path.Length == 0)
				return false;
			IPathSystem system = this;
			PathProperty property = system.GetProperties(path);
			return property.isDirectory == true;
		}

		#endregion
		#region HasDirectory

		/// <summary>
		/// True exactly when the path contains a separator, because Split measures the directory
		/// part up to and including the last one: 'a' gives false, 'a\b' and 'a\' give true.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool HasDirectory(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			Split(path, out int directoryLength, out _, out _, out _);
			return directoryLength > 0;
		}

		#endregion
		#region HasFileName

		/// <summary>
		/// Paths with no element, or whose last element index lands on a separator, report no file
		/// name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool HasFileName(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			int index = IndexOfLastElement(path, 0, path.Length);
			if (index == -1)
				return false;
			bool isSeparator = IsPathSeparator(path[index]);
			return !isSeparator;
		}

		#endregion
		#region HasLeadingNavigation

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool HasLeadingNavigation(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (path.Length == 0)
				return false;
			IPathSystem system = this;
			PathProperty property = system.GetProperties(path);
			return property.hasLeadingNavigation;
		}

		#endregion
		#region HasTrailingSeparator

		/// <summary>
		/// Looks only at the last character with IsPathSeparator; an empty path has none.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool HasTrailingSeparator(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (path.Length == 0)
				return false;
			char lastChar = path[path.Length-1];
			bool isTrailingSeparator = IsPathSeparator(lastChar);
			return isTrailingSeparator;
		}

		#endregion
		#region StartsWith

		/// <summary>
		/// Component-wise prefix test. One trailing separator of rootPath is ignored, then elements
		/// are read in step from both strings until rootPath has none left, which means everything
		/// matched. Elements must have equal PathProperty values; names and special components must
		/// also match in length and characters under Comparer, while separator runs match on their
		/// properties alone, so their lengths may differ. 'a\b\c' starts with 'a\b\' but not with
		/// 'a\bc'.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool StartsWith(string fullPath, string rootPath)
		{
			if (fullPath == null)
				throw new ArgumentNullException("fullPath");
			if (rootPath == null)
				throw new ArgumentNullException("rootPath");
			if (rootPath.Length == 0)
				throw new ArgumentException("Value cannot be an empty string.", "rootPath");

			// This length check runs before the trailing separator is trimmed, so 'a\b\' is not
			// reported as a prefix of 'a\b'.
			if (rootPath.Length > fullPath.Length)
				return false;

			int fullPathLength = fullPath.Length;
			int currentRootIndex = 0;

			// Skip if rootPath ends with a '\'
			int rootPathLength;
			rootPathLength = rootPath.Length;
			if (rootPathLength > 0 && IsPathSeparator(rootPath[rootPathLength-1]))
				--rootPathLength;

			int currentFullIndex = 0;

			// Everything matched up until now.
			for (;;)
			{
				int fullOffset;
				PathProperty fromProp;
				int fullLength;
				{
					PathElement element;
					TryGetNextElement(fullPath, currentFullIndex, fullPathLength - currentFullIndex, out element, false);
					fromProp = new PathProperty(element);
					fullLength = element.Length;
					fullOffset = element.StartIndex;
				}

				int rootOffset;
				PathProperty toProp;
				int rootLength;
				bool rootGotElements;
				{
					PathElement element;
					// Only rootPath's read result ends the loop, and it reads within the trimmed
					// length.
					rootGotElements = TryGetNextElement(rootPath, currentRootIndex, rootPathLength - currentRootIndex, out element, false);
					toProp = new PathProperty(element);
					rootLength = element.Length;
					rootOffset = element.StartIndex;
				}

				// Case 6#: Fall-through
				if (!rootGotElements)
					break;

				if (fromProp != toProp)
					return false;

				if (fromProp.rawComponentKind != RawComponentKind.Separator)
				{
					if (fromProp.rawComponentKind == RawComponentKind.NamedOrInvalidName)
					{
						if (rootLength != fullLength)
							return false;
						int length = rootLength;
						while (length > 0)
						{
							char fromElement = fullPath[fullOffset++];
							char toElement = rootPath[rootOffset++];
							length -= 1;
							// Comparer is ordinal from the constructor, so characters must match
							// exactly, case included.
							if (this.Comparer.Compare(fromElement, toElement) != default)
								return false;
						}
					}
					else
					{
						// Case 4#: (special components) must be equal over the component length
						if (rootLength != fullLength)
							return false;
						for (int i = 0; i < fullLength; i += 1)
							if (this.Comparer.Compare(fullPath[fullOffset + i], rootPath[rootOffset + i]) != default)
								return false;
					}
				}

				// Each cursor advances by its own element length, which keeps the two aligned per
				// element even when separator runs differ in length.
				currentRootIndex += rootLength;
				currentFullIndex += fullLength;
			}

			return true;
		}

		#endregion

		#region EnsurePathValid

		/// <summary>
		/// Public argument check that throws ArgumentException naming argumentName. An empty path
		/// passes unless nonEmpty is set, in which case ArgumentNullException with that name is
		/// thrown. A non-empty path must be valid, must be normal when normal is set, and with
		/// normal off but nonEmpty on is still refused when it is not normal and starts with
		/// navigation; relative rejects rooted paths.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void EnsurePathValid(string argumentName, string path, bool strictComponents = false, bool normal = true, bool nonEmpty = false, bool relative = false)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (path.Length == 0)
			{
				if (nonEmpty)
					throw new ArgumentNullException(argumentName);
				return;
			}

			try
			{
				if (!(IsValid(path)))
					throw new ArgumentException("Path was invalid", argumentName);
				if (normal && !(IsNormal(path)))
					throw new ArgumentException("Path was not normalised", argumentName);
				if (nonEmpty)
				{
					if (!(IsNormal(path)))
					{
						if (HasLeadingNavigation(path))
							throw new ArgumentException("Path had leading navigation", argumentName);
					}
				}
				if (relative && IsAbsolute(path))
					throw new ArgumentException("Path was not relative", argumentName);
			}
			catch (PathException reason)
			{
				throw new ArgumentException(reason.Message, argumentName, reason);
			}
		}

		/// <summary>
		/// Because of the Conditional attribute every call, with its argument expressions, is
		/// dropped unless FEATURE_EXPENSIVE_PATH_CHECKS is defined where the call is compiled. It
		/// reads GetProperties directly with the given strictness and, unlike EnsurePathValid,
		/// never checks leading navigation.
		/// </summary>
		[Conditional("FEATURE_EXPENSIVE_PATH_CHECKS")]
		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void AssertPathValid(string name, string path, bool strictComponents = false, bool normal = true, bool nonEmpty = false, bool relative = false)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (path.Length == 0)
			{
				if (!nonEmpty)
					return;
				throw new ArgumentNullException(name);
			}
			PathProperty property = GetProperties(path, strictComponents);
			if (!property.isValid)
				throw new ArgumentException("Path was not valid", name);
			if (normal && !property.isNormal)
				throw new ArgumentException("Path was not normalised", name);
			if (relative && property.hasRoot)
				throw new ArgumentException("Path was not relative", name);
		}

		#endregion
		#region Normalize

		/// <summary>
		/// Returns the input itself when GetProperties already calls it normal, leading navigation
		/// is allowed and no target type is requested; otherwise the path is rebuilt. Empty input
		/// gives an empty string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public string Normalize(string path, bool allowLeadingNavigation = true, bool strictComponents = false, TargetType targetType = TargetType.Default)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (path.Length == 0)
				return string.Empty;
			IPathSystem system = this;
			PathProperty property = system.GetProperties(path, strictComponents);
			if (property.isNormal && allowLeadingNavigation && targetType == TargetType.Default)
				return path;
			return NormalizeNonNormal(path, allowLeadingNavigation, strictComponents, targetType);
		}

		/// <summary>
		/// Rebuilds the path through NormalizeRemainder, then fixes the ends: an empty result
		/// becomes '.', a valid result may gain a trailing separator by target type, and without
		/// leading navigation a leading '.' is stripped. 'a\..' reduces to nothing, becomes '.',
		/// and since the last element '..' marks a directory it gains a separator, giving '.\';
		/// with allowLeadingNavigation false that shrinks to an empty string.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private string NormalizeNonNormal(string path, bool allowLeadingNavigation, bool strictComponents, TargetType targetType)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			if (path.Length == 0)
				return string.Empty;

			StringBuilder builder = new StringBuilder(path.Length);
			PathElement nextElement;
			bool? isDirectory = null;
			bool valid = NormalizeRemainder(builder, true, path, 0, path.Length, strictComponents, out nextElement, ref isDirectory);

			// Handle special edge-case #1: path that is empty (invalid) is resolved to "./"
			if (builder.Length == 0)
				builder.Append(mThisDirectory);

			// Handle missing trailing separators for valid paths based on type of target
			if (valid)
			{
				// Target handling runs only for valid results, so an unknown TargetType throws
				// only then.
				switch (targetType)
				{
					default:
						throw new InvalidOperationException();

					case TargetType.Default:
						ResolveTargetDefault(builder, nextElement ,isDirectory);
						break;

					case TargetType.File:
						ResolveTargetFile(builder, nextElement, isDirectory);
						break;

					case TargetType.Directory:
						ResolveTargetDirectory(builder, nextElement, isDirectory);
						break;
				}
			}

			// Handle special case #2: without leading navigation a lone current directory is dropped
			if (!allowLeadingNavigation && builder[0] == mThisDirectory[0])
			{
				if (builder.Length == 1)
				{
					// Strict mode refuses a path that reduces to nothing once leading navigation
					// is disallowed; otherwise the result is an empty string.
					if (strictComponents)
						throw new PathSyntaxException("path was invalid with strict components");
					builder.Clear();
				}
				else
				if (IsPathSeparator(builder[1]))
				{
					builder.Remove(0, 2);
				}
			}

			return builder.ToString();

			void ResolveTargetDefault(StringBuilder currentBuilder, PathElement currentElement, bool? currentIsDirectory)
			{
				const bool addSeparator = false;
				TryAddTrailingSeparator(addSeparator, currentBuilder, currentElement, currentIsDirectory);
			}

			void ResolveTargetFile(StringBuilder currentBuilder, PathElement currentElement, bool? currentIsDirectory)
			{
				const bool addSeparator = false;
				TryAddTrailingSeparator(addSeparator, currentBuilder, currentElement, currentIsDirectory);
			}

			void ResolveTargetDirectory(StringBuilder currentBuilder, PathElement currentElement, bool? currentIsDirectory)
			{
				const bool addSeparator = true;
				TryAddTrailingSeparator(addSeparator, currentBuilder, currentElement, currentIsDirectory);
			}

			// Never doubles an existing trailing separator. Default and File targets add one only
			// when the last element was known to be a directory; Directory adds one unless it was
			// known not to be, so an unknown state gets a separator only for Directory.
			bool TryAddTrailingSeparator(bool addSeparator, StringBuilder currentBuilder, PathElement currentElement, bool? currentIsDirectory)
			{
				if (HasTrailingSeparator())
					return false;
				if (currentIsDirectory != false && (addSeparator || currentIsDirectory == true))
				{
					currentBuilder.Append(DefaultSeparator);
					return true;
				}
				return false;
			}

			bool HasTrailingSeparator()
			{
				char c = builder[builder.Length - 1];
				bool isTrailingSeparator = IsPathSeparator(c);
				return isTrailingSeparator;
			}
		}

		/// <summary>
		/// Appends count characters of path from startIndex to sb one element at a time and returns
		/// whether every element read was valid. nextElement and isDirectory report the last
		/// element handled, which NormalizeNonNormal uses for the trailing separator. With
		/// firstComponent and strictComponents, an unreadable first element or a leading separator
		/// on an empty builder throws.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool NormalizeRemainder(StringBuilder sb, bool firstComponent, string path, int startIndex, int count, bool strictComponents, out PathElement nextElement, ref bool? isDirectory)
		{
			bool valid = true;
			nextElement = default;

			// Navigation cannot fold out the root the builder already holds
			int rootLength = 0;
			// When the builder already holds text its own root is measured, so '..' from this call
			// can never remove it; rootLength stays 0 for a relative builder.
			if (sb.Length != 0)
			{
				string current = sb.ToString();
				PathElement rootElement;
				if (TryGetRootElement(current, 0, current.Length, out rootElement, false) && rootElement.Kind == PathElementKind.Root)
					rootLength = rootElement.Length;
			}

			while (count > 0)
			{
				PathElement element;
				bool gotElements = TryGetNextElement(path, startIndex, count, out element, strictComponents);
				// A failed or zero-length read would otherwise never advance, so the rest of the
				// slice is copied unchanged and the result marked invalid; nextElement and
				// isDirectory keep the values of the last good element.
				if (!gotElements || element.Length <= 0)
				{
					if (firstComponent && strictComponents)
						throw new PathSyntaxException("path had leading invalid element with strict components");
					// Keep what cannot be read as it stands
					sb.Append(path, startIndex, count);
					startIndex += count;
					count = 0;
					valid = false;
					break;
				}

				switch (element.Kind)
				{
					case PathElementKind.Root:
						// A root is accepted only as the first thing written; afterwards
						// rootLength marks the part '..' may not remove, and the position counts
						// as a directory.
						if (sb.Length != 0)
							throw new PathNavigationException("path root can only lead the path");
						NormalizeRoot(sb, path, element);
						rootLength = sb.Length;
						isDirectory = true;
						break;

					case PathElementKind.SeparatorRun:
						// Any run collapses to at most one DefaultSeparator, and a run at the
						// start of an empty builder is dropped in non-strict mode.
						if (sb.Length == 0)
						{
							// Do not allow the normalised segment to start with a separator
							if (firstComponent && strictComponents)
								throw new PathSyntaxException("path had leading separator with strict components");
						}
						else
						if (!IsPathSeparator(sb[sb.Length - 1]))
						{
							sb.Append(DefaultSeparator);
						}
						isDirectory = true;
						break;

					// '.' writes nothing but still marks the path so far as a directory, which
					// later lets a trailing separator be added.
					case PathElementKind.CurrentDirectory:
						// Fold out the current directory `.`
						isDirectory = true;
						break;

					case PathElementKind.ParentDirectory:
						{
							// Fold out the parent directory `..` against the last component written so far
							int end = sb.Length;
							if (end > rootLength && IsPathSeparator(sb[end - 1]))
								--end;
							int start = end;
							while (start > rootLength && !IsPathSeparator(sb[start - 1]))
								--start;
							bool isParent = sb.ToString(start, end - start) == mParentDirectory;
							if (start < end && !isParent)
							{
								sb.Length = start;
							}
							else
							if (rootLength == 0)
							{
								// Leading navigation of a relative path is kept
								if (sb.Length != 0 && !IsPathSeparator(sb[sb.Length - 1]))
									sb.Append(DefaultSeparator);
								// With sb '..\' a second '..' finds '..' as the last component, so
								// it is appended, giving '..\..'.
								sb.Append(mParentDirectory);
							}
							// A rooted path cannot navigate above its root, so it stays there
							isDirectory = true;
						}
						break;

					default:
						// No separator is inserted directly after a root, so the component follows
						// the root text exactly as NormalizeRoot wrote it; elsewhere one separator
						// is ensured before NormalizeComponent writes the name.
						if (sb.Length > rootLength && !IsPathSeparator(sb[sb.Length - 1]))
							sb.Append(DefaultSeparator);
						NormalizeComponent(sb, path, element);
						// Unlike separators and navigation, a name takes its directory flag from
						// the element itself, which may be null.
						isDirectory = element.IsDirectory;
						break;
				}

				// Validity accumulates per element, so one invalid name makes the whole result
				// invalid while its text is still written.
				valid = valid && element.IsValid;
				firstComponent = false;
				nextElement = element;
				startIndex += element.Length;
				count -= element.Length;
			}
			return valid;
		}

		#endregion
		#region Split

		/// <summary>
		/// Returns a struct enumerable over the text between separator runs; the interface overload
		/// and SplitStr return the same thing boxed as IEnumerable&lt;string&gt;.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public SplitEnumerable Split(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			return new SplitEnumerable(this, path);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		IEnumerable<string> IPathSystem.Split(string path)
		{
			return Split(path);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerable<string> SplitStr(string path)
		{
			return Split(path);
		}

		/// <summary>The root and the named and navigation elements, without the separator runs.</summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IEnumerable<PathElement> SplitElementsIncludingRootStr(string path)
		{
			// Being an iterator, this method runs the null check in SplitElements only when
			// enumeration starts, not at the call.
			foreach (PathElement element in SplitElements(path))
				if (element.Kind != PathElementKind.SeparatorRun)
					yield return element;
		}

		/// <summary>
		/// Enumerates the elements as the reader splits them in non-strict mode, separator runs and
		/// the root included.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public SplitElementsEnumerable SplitElements(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			return new SplitElementsEnumerable(this, path);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		IEnumerable<PathElement> IPathSystem.SplitElements(string path)
		{
			return SplitElements(path);
		}

		/// <summary>
		/// Directory keeps its trailing separator and the file name is everything after it:
		/// 'a\b.txt' gives 'a\' and 'b.txt', 'b.txt' gives an empty directory and 'b.txt', 'a\'
		/// gives 'a\' and an empty name.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Split(string path, out string directory, out string fileName)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			int directoryLength;
			int fileNameStartIndex;
			int extensionStartIndex;
			int fileNameLength;
			Split(path, out directoryLength, out fileNameStartIndex, out extensionStartIndex, out fileNameLength);
			directory = path.Substring(0, directoryLength);
			fileName = path.Substring(fileNameStartIndex, fileNameLength);
		}

		/// <summary>
		/// The extension dot must come after the name's first character: 'a.tar.gz' gives 'a.tar'
		/// and 'gz', '.profile' gives '.profile' and null, 'a.' gives 'a' and an empty extension.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Split(string path, out string directory, out string fileNameWithoutExtension, out string extension)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			int directoryLength;
			int fileNameStartIndex;
			int extensionStartIndex;
			int fileNameLength;
			Split(path, out directoryLength, out fileNameStartIndex, out extensionStartIndex, out fileNameLength);
			directory = path.Substring(0, directoryLength);
			if (extensionStartIndex == -1)
			{
				fileNameWithoutExtension = path.Substring(fileNameStartIndex, fileNameLength);
				extension = null;
			}
			else
			{
				fileNameWithoutExtension = path.Substring(fileNameStartIndex, extensionStartIndex - fileNameStartIndex);
				extension = path.Substring(extensionStartIndex + 1);
			}
		}

		/// <summary>
		/// Character scan only, no element reader: directoryLength and fileNameStartIndex are both
		/// the index just after the last separator, or 0 if there is none, fileNameLength runs to
		/// the end, and extensionStartIndex is the last '.' after the name's first character, or
		/// -1.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public void Split(string path, out int directoryLength, out int fileNameStartIndex, out int extensionStartIndex, out int fileNameLength)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			int index = path.Length;
			while (index > 0 && !IsPathSeparator(path[index - 1]))
				--index;
			directoryLength = index;
			fileNameStartIndex = index;
			fileNameLength = path.Length - index;
			extensionStartIndex = -1;
			// Stops before fileNameStartIndex, so for 'a\.b' the dot at 2 equals
			// fileNameStartIndex and is not taken.
			for (int i = path.Length; --i > fileNameStartIndex; )
			{
				if (path[i] == mExtensionSeparator)
				{
					extensionStartIndex = i;
					break;
				}
			}
		}

		/// <summary>
		/// Holds only the system and path; each GetEnumerator starts a fresh enumerator, so one
		/// enumerable can be walked several times.
		/// </summary>
		public struct SplitEnumerable : IEnumerable<string>
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal SplitEnumerable(PathSystemBase pathSystem, string path)
			{
				this.mPathSystem = pathSystem;
				mPath = path;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public SplitEnumerator GetEnumerator()
			{
				return new SplitEnumerator(mPathSystem, mPath);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			System.Collections.Generic.IEnumerator<string> System.Collections.Generic.IEnumerable<string>.GetEnumerator()
			{
				return new SplitEnumerator(mPathSystem, mPath);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return new SplitEnumerator(mPathSystem, mPath);
			}

			private PathSystemBase mPathSystem;
			private string mPath;
		}

		/// <summary>
		/// Being a struct, each copy carries its own position; mIndex marks where the previous
		/// segment ended.
		/// </summary>
		public struct SplitEnumerator : IEnumerator<string>
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal SplitEnumerator(PathSystemBase pathSystem, string path)
			{
				mPathSystem = pathSystem;
				mPath = path;
				mCurrent = default;
				mIndex = 0;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Dispose()
			{
			}

			/// <summary>
			/// Skips the separator run at mIndex, then takes characters up to the next separator or
			/// the end; separators alone yield nothing, so '\a\\b\' produces 'a' then 'b'. Only
			/// IsPathSeparator decides, so a root is split like any other text.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MoveNext()
			{
				int index = mIndex;
				while (index < mPath.Length && mPathSystem.IsPathSeparator(mPath[index]))
				{
					index += 1;
				}
				if (index < mPath.Length)
				{
					int endIndex;
					int i = index;
					while (true)
					{
						if (i == mPath.Length)
						{
							endIndex = mPath.Length;
							break;
						}
						char c = mPath[i];
						if (mPathSystem.IsPathSeparator(c))
						{
							endIndex = i;
							break;
						}
						i += 1;
					}
					mCurrent = mPath.Substring(index, endIndex - index);
					mIndex = endIndex;
					return true;
				}
				// Current becomes null once the path is exhausted.
				mCurrent = null;
				return false;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Reset()
			{
				mCurrent = null;
				mIndex = 0;
			}

			PathSystemBase mPathSystem;
			string mPath;
			string mCurrent;
			int mIndex;

			public string Current { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCurrent; } }
			object IEnumerator.Current { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCurrent; } }
		}

		public struct SplitElementsEnumerable : IEnumerable<PathElement>
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			internal SplitElementsEnumerable(PathSystemBase pathSystem, string path)
			{
				this.mPathSystem = pathSystem;
				mPath = path;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public SplitElementsEnumerator GetEnumerator()
			{
				return new SplitElementsEnumerator(mPathSystem, mPath);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			IEnumerator<PathElement> System.Collections.Generic.IEnumerable<PathElement>.GetEnumerator()
			{
				return new SplitElementsEnumerator(mPathSystem, mPath);
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
			{
				return new SplitElementsEnumerator(mPathSystem, mPath);
			}

			private PathSystemBase mPathSystem;
			private string mPath;
		}

		/// <summary>
		/// The position lives only in mCurrent: each MoveNext reads on from its EndIndex, and
		/// Dispose and Reset both return it to the default element, so a disposed enumerator starts
		/// over if used again.
		/// </summary>
		public struct SplitElementsEnumerator : IEnumerator<PathElement>
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Dispose()
			{
				mCurrent = default;
				mCurrentString = null;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			internal SplitElementsEnumerator(PathSystemBase pathSystem, string path)
			{
				mPathSystem = pathSystem;
				mPath = path;
				mCurrent = default;
				mCurrentString = null;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public bool MoveNext()
			{
				if (!mPathSystem.TryGetNextElement(mPath, mCurrent.EndIndex, mPath.Length - mCurrent.EndIndex, out mCurrent, false))
					return false;
				// CurrentString is cut from the same span the element covers, so it always matches
				// Current.
				mCurrentString = mPath.Substring(mCurrent.StartIndex, mCurrent.Length);
				return true;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public void Reset()
			{
				mCurrent = default;
				mCurrentString = null;
			}

			private PathSystemBase mPathSystem;
			private string mPath;
			private PathElement mCurrent;
			private string mCurrentString;

			public PathElement Current { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCurrent; } }
			object IEnumerator.Current { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCurrent; } }
			public string CurrentString { [MethodImpl(MethodImplOptions.NoInlining)] get { return mCurrentString; } }
		}

		#endregion

		#endregion

		#region Protected Methods

		#region Implementation

		/// <summary>
		/// Reached from Equivalent after its empty-string checks, with whole-string ranges.
		/// </summary>
		public abstract bool Equivalent(string pathA, int startIndexA, int countA, string pathB, int startIndexB, int countB);

		/// <summary>
		/// Every separator test in this class goes through here, including the character scans in
		/// Split, GetExtension and the string enumerator.
		/// </summary>
		public abstract bool IsPathSeparator(char c);
		public abstract bool FileSystemCaseSensitveness { get; }
		/// <summary>
		/// Reached through the public IsValidName(string) with the whole string as the range.
		/// </summary>
		public abstract PathProperty IsValidName(string name, int startIndex, int count);

		public abstract string ToPathString(string path);

		#endregion
		#region Helpers

		/// <summary>
		/// Called by NormalizeRemainder to write a root into an empty builder; the builder's length
		/// afterwards becomes the part '..' may not remove.
		/// </summary>
		protected abstract void NormalizeRoot(StringBuilder builder, string path, PathElement rootElement);

		/// <summary>
		/// Writes one named element's text; callers place any separator before it, except directly
		/// after a root and in CombineForeignComponent.
		/// </summary>
		protected abstract void NormalizeComponent(StringBuilder builder, string path, PathElement componentElement);

		#endregion
		#region Index Queries

		/// <summary>
		/// Callers treat -1 as no element and inspect the character at the returned index: on a
		/// separator they report no file name, otherwise GetFileName ends the name at that index.
		/// </summary>
		protected abstract int IndexOfLastElement(string path, int startIndex, int count);

		protected abstract int IndexOfLastExtension(string path, int startIndex, int count);

		#endregion
		#region Splitting Elements

		/// <summary>
		/// GetProperties throws when this returns false; NormalizeRemainder only checks whether the
		/// element read is a Root to protect it from '..'.
		/// </summary>
		protected abstract bool TryGetRootElement(string path, int startIndex, int count, out PathElement element, bool strictComponents);

		/// <summary>
		/// Reads one element from the window of count characters at startIndex. Callers advance by
		/// element.Length and use StartIndex, Kind, IsValid, IsNormal, IsDirectory and
		/// RawComponentKind; NormalizeRemainder treats a zero or negative length as unreadable.
		/// </summary>
		protected abstract bool TryGetNextElement(string path, int startIndex, int count, out PathElement element, bool strictComponents);

		#endregion
		#region Properties

		protected abstract PathElementKind IdentifySpecialComponents(string path, int startIndex, int count);

		#endregion

		#endregion
	}
}
