/*
 * Declares the data types and contract of a path-string system: element kinds, per-element
 * records, property summaries, path exceptions, canonicalizers, and the IPathSystem interface,
 * whose members split, combine, compare, validate and normalize path strings. A PathElement points
 * into its source string by start index and length rather than holding its own text, and a
 * PathProperty can be built from one element. Both carry a raw component kind, which is the only
 * field PathProperty equality compares.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Carbon.Core
{
  /// <summary>
  /// Tells Canonicalize and Normalize how to treat the target of a path; Default is the default
  /// argument of both.
  /// </summary>
  public enum TargetType
  {
    Default,
    Preserve,
    File,
    Directory
  }

  /// <summary>
  /// Element kinds produced by walking a path; a run of consecutive separators counts as a single
  /// element.
  /// </summary>
  public enum PathElementKind
  {
    None,
    Root,
    SeparatorRun,
    Component,
    CurrentDirectory,
    ParentDirectory
  }

  /// <summary>
  /// Finer kind recorded for each component; named components and invalid names share one value.
  /// </summary>
  public enum RawComponentKind
  {
    None,
    Root,
    Separator,
    CurrentDirectory,
    ParentDirectory,
    NamedOrInvalidName
  }

  /// <summary>One element of a path string: a root, a separator run, a navigation or a named component.</summary>
  public struct PathElement
  {
    public int StartIndex;
    public int Length;
    public PathElementKind Kind;
    public RawComponentKind RawComponentKind;
    /// <summary>
    /// Null when the element does not say whether it names a directory.
    /// </summary>
    public bool? IsDirectory;
    public bool IsValid;
    public bool IsNormal;
    public string Source;

    /// <summary>
    /// The end is exclusive: an element starting at 4 with length 3 covers indices 4 to 6 and ends
    /// at 7.
    /// </summary>
    public int EndIndex { get { return StartIndex + Length; } }
    public bool IsRoot { get { return Kind == PathElementKind.Root; } }
    /// <summary>
    /// Cuts the text out of Source on every call, so Source must be set and the range must lie
    /// within it, or Substring throws.
    /// </summary>
    public string Text { get { return Source.Substring(StartIndex, Length); } }
  }

  /// <summary>What a path, or one of its elements, is made of.</summary>
  public struct PathProperty
  {
    public bool isValid;
    public bool isNormal;
    public bool hasRoot;
    public bool hasLeadingNavigation;
    public bool hasSpecialComponent;
    public bool? isDirectory;
    public RawComponentKind rawComponentKind;

    /// <summary>
    /// One element cannot show leading navigation, so that flag starts false; hasSpecialComponent
    /// is set only for current-directory and parent-directory elements.
    /// </summary>
    public PathProperty(PathElement element)
    {
      isValid = element.IsValid;
      isNormal = element.IsNormal;
      hasRoot = element.Kind == PathElementKind.Root;
      hasLeadingNavigation = false;
      hasSpecialComponent = element.Kind == PathElementKind.CurrentDirectory || element.Kind == PathElementKind.ParentDirectory;
      isDirectory = element.IsDirectory;
      rawComponentKind = element.RawComponentKind;
    }

    // Elements match by their kind only
    public static bool operator ==(PathProperty a, PathProperty b) { return a.rawComponentKind == b.rawComponentKind; }
    /// <summary>
    /// Defined through ==, so inequality also compares only rawComponentKind: two properties that
    /// differ in validity or directory flag but share a raw kind count as equal.
    /// </summary>
    public static bool operator !=(PathProperty a, PathProperty b) { return !(a == b); }
    public override bool Equals(object obj) { return obj is PathProperty other && this == other; }
    /// <summary>
    /// The hash is the raw kind alone, which matches the equality above.
    /// </summary>
    public override int GetHashCode() { return (int)rawComponentKind; }
  }

  /// <summary>
  /// Root of the path exceptions; syntax and navigation errors derive from it, so a caller can
  /// catch either kind or both.
  /// </summary>
  public class PathException : Exception
  {
    public PathException(string message) : base(message) { }
  }

  public class PathSyntaxException : PathException
  {
    public PathSyntaxException(string message) : base(message) { }
  }

  public class PathNavigationException : PathException
  {
    public PathNavigationException(string message) : base(message) { }
  }

  public interface ICanonicalizer
  {
    string Canonicalize(string path, TargetType targetType = TargetType.Default);
    void Reset();
  }

  /// <summary>
  /// Typed overload for Path values; TPathSystem must have a public parameterless constructor.
  /// </summary>
  public interface ICanonicalizer<TPathSystem> : ICanonicalizer where TPathSystem : IPathSystem, new()
  {
    Path<TPathSystem> Canonicalize(Path<TPathSystem> path, TargetType targetType = TargetType.Default);
  }

  public interface IPathSystem
  {
    char DefaultSeparator { get; }
    char Separator { get; }
    string RootElement { get; }
    string CurrentDirectory { get; }
    bool FileSystemCaseSensitveness { get; }
    StringComparer Comparer { get; }

    void ToBuilder(StringBuilder builder, string path);
    bool BytewiseEquals(string pathA, string pathB);
    int BytewiseCompareTo(string pathA, string pathB);
    string Unescape(string path);
    IEnumerable<PathElement> SplitElementsIncludingRootStr(string path);

    string Combine(params string[] paths);
    void Combine(StringBuilder builder, string path, bool processNavigation = true);
    void CombineComponents(StringBuilder builder, string path, int startIndex, int count);
    void CombineForeignComponent(StringBuilder builder, string path, int startIndex, int count, bool? isDirectory = null);

    /// <summary>
    /// strictComponents defaults to true here, whereas Normalize defaults it to false.
    /// </summary>
    PathProperty GetProperties(string path, bool strictComponents = true);

    IEnumerable<string> Split(string path);
    IEnumerable<PathElement> SplitElements(string path);
    void Split(string path, out string directory, out string fileName);
    void Split(string path, out string directory, out string fileNameWithoutExtension, out string extension);
    /// <summary>
    /// This overload reports lengths and start indices into the path instead of returning
    /// substrings.
    /// </summary>
    void Split(string path, out int directoryLength, out int fileNameStartIndex, out int extensionStartIndex, out int fileNameLength);

    bool StartsWith(string path, string rootPath);
    bool IsPathSeparator(char c);
    bool IsExtensionSeparator(char c);
    PathProperty IsValidName(string component);
    PathProperty IsValidName(string component, int startIndex, int count);
    bool IsValid(string path);
    bool IsNormal(string path);
    bool IsAbsolute(string path);
    bool IsDirectory(string path);
    bool HasDirectory(string path);
    bool HasFileName(string path);
    bool HasLeadingNavigation(string path);
    bool HasTrailingSeparator(string path);
    bool Equivalent(string pathA, string pathB);
    /// <summary>
    /// This overload compares a slice of each string, each given as a start index and a count.
    /// </summary>
    bool Equivalent(string pathA, int startIndexA, int countA, string pathB, int startIndexB, int countB);

    string GetDirectory(string path);
    string GetFileName(string path);
    string GetFileNameWithoutExtension(string path);
    string GetExtension(string path);
    string RelativeTo(string path, string rootPath);
    string Normalize(string path, bool allowLeadingNavigation = true, bool strictComponents = false, TargetType targetType = TargetType.Default);
    string ToPathString(string path);
  }
}
