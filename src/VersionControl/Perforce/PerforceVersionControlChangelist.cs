/*
 * Represents one Perforce changelist by its number and description. It exposes per-file add, edit,
 * add-or-edit, revert, delete and rename, along with lock queries, submit and deletion of the
 * changelist, and each file or changelist action returns a VersionControlResult. Private helpers
 * cover running a p4 command with arguments and a path, building an argument string, and reading a
 * file's VersionControlStatus.
 */
using System.Runtime.CompilerServices;
using Carbon.Core;
using std = Carbon.Core.Std.Std;

namespace Carbon.Core.VersionControl.Perforce
{
	/// <summary>
	/// Wrapper around changelist data we get through perforce
	/// </summary>
	public class PerforceVersionControlChangelist : IVersionControlChangelist
	{
	    private int mNumber;
		private string mDescription;
	    
		public int Number
	    {
		    [MethodImpl(MethodImplOptions.NoInlining)]
		    get => mNumber;
	    }

	    public string DisplayName
	    {
		    // Joins number and description with " - ", so 1234 and Fix shader give "1234 - Fix
		    // shader". A null description leaves "1234 - ".
		    [MethodImpl(MethodImplOptions.NoInlining)]
		    get => $"{mNumber.ToString()} - {Description}";
	    }

		/// <summary>
		/// Description is the only settable value, and since DisplayName is computed on every read,
		/// changing it shows up there at once.
		/// </summary>
		public string Description
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get { return mDescription; }
			[MethodImpl(MethodImplOptions.NoInlining)]
			set { mDescription = value; }
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public bool FileIsLocked(string path)
		{
			return default;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public bool FileIsOpenedOrLockedByOther(string path)
		{
			return default;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult AddOrEditFile(string path)
		{
			return default;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult AddFile(string path)
		{
			return default;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult RevertFile(string path)
		{
			return default;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult DeleteFile(string path)
		{
			return default;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult EditFile(string path)
		{
			return default;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult RenameFile(string originalFilePath, string newFilePath)
		{
			return default;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult Submit()
		{
			return default;
		}
		
		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult DeleteChangelist()
		{
			return default;
		}
		
		[MethodImpl (MethodImplOptions.NoInlining)]
		private VersionControlResult ExecuteP4Command(string command, string arguments, string path)
		{
			return default;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private string GetArguments()
		{
			return default;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private VersionControlStatus GetFileStatus(string path)
		{
			return default;
		}
	}
}
