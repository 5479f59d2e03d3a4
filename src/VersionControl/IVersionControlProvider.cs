/*
 * Workspace access for a version control client: user name, current branch, the changelists and a
 * current one, and connection checks. It also opens a file in a GUI, reloads changelists and
 * branches, and switches to or adds a changelist, returning a VersionControlResult where an
 * operation can fail.
 */
using System.Collections.Generic;

namespace Carbon.Core.VersionControl
{
	/* Unity VersionControl IVersionControlProvider
	 * https://docs.unity3d.com/ScriptReference/VersionControl.IVersionControl.html
	 */

    public interface IVersionControlProvider
	{
        //Workspace API (mostly perforce)
        string Username { get; }
        List<IVersionControlChangelist> Changelists { get; }
        IVersionControlBranch Branch { get; }
        IVersionControlChangelist GetChangelist();//changelist from clientOperationsManager or workspace after switchWorkspace

        VersionControlResult OpenFileInGUI(string path);
        bool IsConnected();
        void Connect();

        VersionControlResult ReloadChangelists();
        VersionControlResult ReloadBranches();
        /// <summary>
        /// Selects a changelist by the value its Number property reports.
        /// </summary>
        VersionControlResult SwitchChangelist(int number);
        VersionControlResult AddChangelist(string descrption);
	}
}
