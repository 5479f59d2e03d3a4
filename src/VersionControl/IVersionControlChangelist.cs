/*
 * A numbered changelist with an editable description. It checks whether a file is locked or held
 * by another user, adds, edits, deletes, reverts or renames files, and can be submitted or
 * deleted, with each operation returning a VersionControlResult.
 */
namespace Carbon.Core.VersionControl
{
    public interface IVersionControlChangelist
    {
        int Number { get; }
        string DisplayName { get; }
        string Description { get; set; }

        bool FileIsLocked(string path);
        bool FileIsOpenedOrLockedByOther(string path);

        VersionControlResult AddOrEditFile(string path);
        VersionControlResult AddFile(string path);
        VersionControlResult EditFile(string path);
        VersionControlResult DeleteFile(string path);
        VersionControlResult RevertFile(string path);
        VersionControlResult RenameFile(string originalFilePath, string newFilePath);

        VersionControlResult Submit();
        VersionControlResult DeleteChangelist();
    }
}
