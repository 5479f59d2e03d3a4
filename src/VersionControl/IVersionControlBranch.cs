/*
 * A branch by name, path and type, with its parent given both as a path and as an object.
 */
namespace Carbon.Core.VersionControl
{
    public interface IVersionControlBranch
    {
        string Name { get; }
        string Path { get; }
        string Type { get; }

        string ParentPath { get; }
        IVersionControlBranch Parent { get; }
    }
}
