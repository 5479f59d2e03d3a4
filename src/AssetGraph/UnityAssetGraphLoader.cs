using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;

namespace Carbon.Core.AssetGraph
{
    /// <summary>
    /// Crawls files in unity project directory and constructs an asset graph from them.
    /// Usage example:
    ///     var loader = new UnityAssetGraphLoader(unityProjectRootFolder);
    ///     var assetGraph = loader.LoadAssets();
    /// </summary>
    public class UnityAssetGraphLoader
    {
        readonly AssetGraph mAssetGraph;
        readonly string mUnityProjectRootFolder;

        int mTotalProgress;
        int mProgressSoFar;

        public float LoadProgress { [MethodImpl(MethodImplOptions.NoInlining)] get => (float) this.mProgressSoFar / (float) this.mTotalProgress; }

        public AssetGraph AssetGraph { [MethodImpl(MethodImplOptions.NoInlining)] get => this.mAssetGraph; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public UnityAssetGraphLoader(string unityProjectRootFolder)
        {
            this.mUnityProjectRootFolder = unityProjectRootFolder;
            this.mAssetGraph = new AssetGraph();
            this.mAssetGraph.ErrorFilter = this.FilterErrors;
        }
        
        private const string kMetaFilePattern = "*.meta";
        private const string kMetaFileExtension = ".meta";
        private const string kSceneFileExtension = ".unity";
        private const string kPrefabFileExtension = ".prefab";
        private const string kMaterialFileExtension = ".mat";
        private const string kScriptableObjectFileExtension = ".asset";
        private const string kPlayableFileExtension = ".playable";

        private const string kFileTypeBuiltIn = "0";

        /// <summary>
        /// String which we use to identify globally unique ID when scanning .meta file.
        /// </summary>
        private const string kGuidDelimiter = "guid: ";

        private const string kYamlObjectDelimiter = "---";
        private const string kYamlPropertyPattern = @"^  (?<name>\w+):\s*(?<value>.*)$";
        private const string kYamlAssetReferencePattern =
            @"^\s*(?<property>\w+): \{fileID: (?<fileID>[0-9]+), guid: (?<guid>[0-9a-f]+), type: (?<type>[0-9]+)\}";

        /// <summary>
        /// Crawls a Unity project directory and returns the asset graph of all recognized asset files.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public AssetGraph LoadAssets()
        {
            var metaFilePaths = Directory.GetFiles(this.mUnityProjectRootFolder, kMetaFilePattern, SearchOption.AllDirectories);
            mTotalProgress = 0;

            foreach (var metaFilePath in metaFilePaths)
            {
                var assetPath = metaFilePath.Substring(0, metaFilePath.Length - kMetaFileExtension.Length);
                if (!CanLoad(Path.GetExtension(assetPath)))
                {
                    continue;
                }

                var guid = ScanForGuid(metaFilePath);

                if (string.IsNullOrEmpty(guid))
                {
                    continue;
                }

                mTotalProgress += (int)new FileInfo(assetPath).Length;
            }

            this.mProgressSoFar = 0;
            foreach (var metaFilePath in metaFilePaths)
            {
                var assetPath = metaFilePath.Substring(0, metaFilePath.Length - kMetaFileExtension.Length);
                if (!CanLoad(Path.GetExtension(assetPath)))
                {
                    continue;
                }

                var guid = ScanForGuid(metaFilePath);

                if (string.IsNullOrEmpty(guid))
                {
                    continue;
                }

                var node = new AssetGraph.Node(guid, assetPath, true);
                LoadAsset(node, assetPath, this.mAssetGraph);

                this.mAssetGraph.Add(node);

                this.mProgressSoFar += (int)new FileInfo(assetPath).Length;
            }
            
            return this.mAssetGraph;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool FilterErrors(AssetGraph.Error error) => !(error is AssetGraph.MissingAssetError);
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static bool CanLoad(string fileExtension)
        {
            if (string.IsNullOrEmpty(fileExtension))
            {
                return false;
            }

            var ext = fileExtension.ToLowerInvariant();

            return ext == kPrefabFileExtension
                || ext == kSceneFileExtension
                || ext == kMaterialFileExtension
                || ext == kScriptableObjectFileExtension
                || ext == kPlayableFileExtension;
        }
        
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void LoadAsset(AssetGraph.Node assetNode, string assetPath, AssetGraph graph)
        {
            var objectComponentRegex = new Regex(kYamlPropertyPattern);
            var assetReferenceRegex = new Regex(kYamlAssetReferencePattern);

            // The only thing we want to keep track of in the asset file is
            // what other assets does it depend on.
            foreach (var line in ScanLines(assetPath))
            {
                var componentMatch = objectComponentRegex.Match(line);

                if (componentMatch.Success)
                {
                    var value = componentMatch.Groups["value"].Value;
                    if (value != "{fileID: 0}")
                    {
                        var componentName = componentMatch.Groups["name"].Value;
                        var referenceMatch = assetReferenceRegex.Match(line);

                        if (referenceMatch.Success)
                        {
                            // Asset references take the form "{fileID: 204242, guid; 32alafa433f, type: 2}".
                            // The file ID is an sub-ID in the asset file, so we don't really care for those,
                            // other than to see whether it is a reference to an asset element inside a
                            // built-in Unity file type (meaning from another project or the Unity engine)
                            // or if it is an element from within the same file.
                            var fileType = referenceMatch.Groups["type"].Value;
                            var referencedGuid = referenceMatch.Groups["guid"].Value;
                            if (fileType != kFileTypeBuiltIn)
                            {
                                graph.AddEdge(assetNode, referencedGuid, $"{assetNode.Path}:{componentName}");
                            }
                        }
                        else
                        {
                            // Handle references to an asset sitting inside a file
                            if (assetPath.EndsWith(kScriptableObjectFileExtension)) 
                            {
                                Debugging.Debug.NotImplemented("Behaviour if scriptableObject references another Asset inside itself");

                                const string pattern = @"^(?<id>[a-f0-9]{32})$";
                                var rx = new Regex(pattern);
                                var match = rx.Match(value);
                                if (match.Success)
                                {
                                    var referencedGuid = match.Groups["id"].Value;
                                    graph.AddEdge(assetNode, referencedGuid, $"{assetPath}:{componentName}");
                                }
                            }
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string ScanForGuid(string metaFilePath)
        {
            // Meta files are basically YAML files and the format is pretty standard.
            // We could do something sophisticated to properly parse the YAML, but searching
            // for the known marker also is super fast and efficient and works just as well.
            var metaLines = ScanLines(metaFilePath);
            foreach (var line in metaLines)
            {
                var guidIndex = line.IndexOf(kGuidDelimiter);
                if (guidIndex == -1)
                {
                    continue;
                }

                return line.Substring(guidIndex + kGuidDelimiter.Length);
            }

            return null;
        }

        /// <summary>
        /// Iterates the lines in a file. Note that it returns an IEnumerator so the file can be longer
        /// than will really fit in RAM if for example we only need to read the first lines. 
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static IEnumerable<string> ScanLines(string path)
        {
            using (var reader = new StreamReader(path))
            {
                string line = null;
                while ((line = reader.ReadLine()) != null)
                {
                    yield return line;
                }
            }
        }
    }
}
