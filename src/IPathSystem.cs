using System;
using System.Collections.Generic;
using System.Text;

namespace Carbon.Core
{
  public enum TargetType
  {
    Default,
    Preserve,
    FileName,
    Directory
  }

  [Flags]
  public enum PathElementKind
  {
    None = 0,
    Root = 0x1,
    RootUnambiguous = 0x3,
    Separator = 0x4,
    ComponentMask = 0xFF00,
    Component = 0x100,
    ComponentDirectory = 0x300,
    ComponentFileName = 0x500,
    ComponentThisDirectory = 0xB00,
    ComponentParentDirectory = 0x1300
  }

  [Flags]
  public enum PathProperty
  {
    None = 0,
    Absolute = 0x1,
    Relative = 0x2,
    HasDirectory = 0x10,
    HasFileName = 0x20,
    HasExtension = 0x40,
    HasTrailingSeparator = 0x100,
    RequiresTrailingSeparator = 0x200,
    HasLeadingNavigation = 0x400,
    HasIncompatibleCharacters = 0x800,
    InvalidMask = 0xFF0000,
    InvalidCharacters = 0x10000,
    InvalidReservedComponent = 0x20000,
    InvalidEmptyExtension = 0x40000,
    InvalidFormat = 0x80000,
    NonNormMask = 0x7FFF0000,
    NonNormAlternativeSeparators = 0x1000000,
    NonNormSeparators = 0x2000000,
    NonNormEmpty = 0x8000000,
    NonNormNavigation = 0x10000000,
    NonNormPartialAbsolute = 0x20000000
  }

  public interface ICanonicalizer
  {
    string Canonicalize(string path, TargetType targetType = TargetType.Default);
    void Reset();
  }

  public interface ICanonicalizer<TPathSystem> : ICanonicalizer where TPathSystem : IPathSystem, new()
  {
    Path<TPathSystem> Canonicalize(Path<TPathSystem> path, TargetType targetType = TargetType.Default);
  }

  public interface IPathSystem
  {
    char DefaultSeparator { get; }
    StringComparer Comparer { get; }

    string Combine(params string[] paths);
    void Combine(StringBuilder builder, string path, bool processNavigation = true);
    void CombineComponents(StringBuilder builder, string path, int startIndex, int count);
    void CombineForeignComponent(StringBuilder builder, string path, int startIndex, int count, bool? isDirectory = null);

    PathProperty GetProperties(string path, bool strictComponents = true);

    IEnumerable<string> Split(string path);
    IEnumerable<PathElement> SplitElements(string path);
    void Split(string path, out string directory, out string fileName);
    void Split(string path, out string directory, out string fileNameWithoutExtension, out string extension);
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
