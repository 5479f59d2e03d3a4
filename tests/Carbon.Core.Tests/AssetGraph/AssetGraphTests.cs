// Tests of the asset graph: loading a small project folder written by the test, and validating its references.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Carbon.Core.AssetGraph;
using Xunit;
using Graph = Carbon.Core.AssetGraph.AssetGraph;

namespace Carbon.Core.Tests.AssetGraph
{
    public class AssetGraphTests
    {
        /// <summary>
        /// The GUIDs are 32 hex characters, as in the .meta files. No asset is written with
        /// kUnknownGuid, so a reference to it dangles.
        /// </summary>
        private const string kPrefabGuid = "0123456789abcdef0123456789abcdef";
        private const string kMaterialGuid = "11111111111111111111111111111111";
        private const string kUnknownGuid = "ffffffffffffffffffffffffffffffff";

        /// <summary>
        /// Writes the asset and a .meta file beside it that holds the GUID, then returns the asset
        /// path.
        /// </summary>
        private static string WriteAsset(string dir, string name, string guid, string text)
        {
            string path = Path.Combine(dir, name);
            File.WriteAllText(path, text);
            File.WriteAllText(path + ".meta", "fileFormatVersion: 2\nguid: " + guid + "\n");
            return path;
        }

        // A fake Unity project: a prefab using a material, two materials with the same content,
        // a ScriptableObject with plain properties and one dangling reference, and a texture that is not loaded.
        private static string WriteProject()
        {
            // Each call makes a fresh temporary root, so tests never share files; assets go under
            // Assets/Sub.
            string root = Directory.CreateTempSubdirectory().FullName;
            string assets = Directory.CreateDirectory(Path.Combine(root, "Assets", "Sub")).FullName;
            // One text shared by two material files, so their contents are identical under
            // different GUIDs.
            const string material = "%YAML 1.1\n--- !u!21 &2100000\nMaterial:\n  m_Name: Red\n  m_Shader: {fileID: 46, guid: 0000000000000000f000000000000000, type: 0}\n";
            WriteAsset(assets, "Hero.prefab", kPrefabGuid,
                "--- !u!23 &1\nMeshRenderer:\n  m_Material: {fileID: 2100000, guid: " + kMaterialGuid + ", type: 2}\n  m_Enabled: 1\n");
            WriteAsset(assets, "Red.mat", kMaterialGuid, material);
            WriteAsset(assets, "Red Copy.mat", "22222222222222222222222222222222", material);
            // The "target" key refers to kUnknownGuid; speed and tag are plain values and not
            // references.
            WriteAsset(assets, "Settings.asset", "33333333333333333333333333333333",
                "--- !u!114 &11400000\nMonoBehaviour:\n  m_Name: Settings\n  speed: 1\n  tag: face\n  target: {fileID: 11400000, guid: " + kUnknownGuid + ", type: 2}\n");
            // The PNG is written with a GUID but is missing from the loaded nodes checked below.
            WriteAsset(assets, "Icon.png", "44444444444444444444444444444444", "png");
            return root;
        }

        [Fact]
        public void LoadAssetsFindsTheAssetsAndTheirReferences()
        {
            var graph = new UnityAssetGraphLoader(WriteProject()).LoadAssets();

            var nodes = new List<Graph.Node>();
            graph.GetAllNodes(ref nodes);
            // Sorted by file name so the comparison does not depend on load order.
            Assert.Equal(new[] { "Hero.prefab", "Red Copy.mat", "Red.mat", "Settings.asset" }, nodes.Select(n => Path.GetFileName(n.Path)).OrderBy(n => n));
            // AssetType is the file extension without its dot.
            Assert.Equal("mat", nodes.First(n => n.ID == kMaterialGuid).AssetType);

            var users = new List<Graph.Node>();
            graph.FindNodesTo(kMaterialGuid, users);
            // Only the prefab refers to Red.mat; the identical copy is not a user of it.
            Assert.Equal(kPrefabGuid, Assert.Single(users).ID);
        }

        [Fact]
        public void ValidateReportsTheDanglingReferenceAndTheDuplicateContentOnly()
        {
            string root = WriteProject();
            var graph = new UnityAssetGraphLoader(root).LoadAssets();
            File.Delete(Path.Combine(root, "Assets", "Sub", "Hero.prefab"));   // the loader's filter drops missing assets

            // The two errors are the dangling "target" reference and the duplicate material
            // content.
            Assert.Equal(2, graph.Validate());
            var missing = Assert.IsType<Graph.MissingReferenceError>(graph.Errors.Single(e => e is Graph.MissingReferenceError));
            Assert.Equal(kUnknownGuid, missing.Target);
            // The context is the referring asset's path, then a colon, then the YAML key.
            Assert.EndsWith("Settings.asset:target", missing.Context);
            var duplicate = Assert.IsType<Graph.DuplicateFileContentError>(graph.Errors.Single(e => e is Graph.DuplicateFileContentError));
            Assert.Equal("mat", duplicate.ErrorNode.AssetType);
        }

        [Fact]
        public void ValidateReportsDuplicatePathsGuidsMissingFilesAndSkipsAudioContent()
        {
            string dir = Directory.CreateTempSubdirectory().FullName;
            // Both files contain "same", but as .wav files they raise no duplicate-content error.
            string a = WriteAsset(dir, "a.wav", "a", "same");
            string b = WriteAsset(dir, "b.wav", "b", "same");
            var graph = new Graph();
            graph.Add(new Graph.Node("a", a, true));
            graph.Add(new Graph.Node("b", b, true));
            // Node "c" reuses a's path, giving DuplicateFilenameError.
            graph.Add(new Graph.Node("c", a, true));
            // A second "a" gives DuplicateGuidError; d.mat does not exist either, but, added with
            // false, raises no missing-asset error.
            graph.Add(new Graph.Node("a", Path.Combine(dir, "d.mat"), false));
            // gone.mat does not exist and is added with true, giving MissingAssetError.
            graph.Add(new Graph.Node("e", Path.Combine(dir, "gone.mat"), true));

            Assert.Equal(3, graph.Validate());
            Assert.Equal(new[] { "DuplicateFilenameError", "DuplicateGuidError", "MissingAssetError" }, graph.Errors.Select(e => e.ErrorType()));

            graph.ErrorFilter = error => !(error is Graph.DuplicateGuidError);
            // The filter drops the GUID error, so only two of the three are counted.
            Assert.Equal(2, graph.Validate());

            var unnamedGraph = new Graph();
            var unnamed = new Graph.Node(null, Path.Combine(dir, "x.mat"), false);
            unnamedGraph.Add(unnamed);
            unnamedGraph.AddEdge(unnamed, "gone", "ctx");
            // A node with a null ID and one edge to an unknown GUID yields a single error.
            Assert.Equal(1, unnamedGraph.Validate());
        }
    }
}
