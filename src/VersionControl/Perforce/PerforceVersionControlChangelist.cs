/*
 * Represents one Perforce changelist by its number and description. It exposes per-file add, edit,
 * add-or-edit, revert, delete and rename, along with lock queries, submit and deletion of the
 * changelist, and each file or changelist action returns a VersionControlResult. Private helpers
 * cover running a p4 command with arguments and a path, building an argument string, and reading a
 * file's VersionControlStatus.
 */
using System;
using System.Runtime.CompilerServices;
using Carbon.Core;

namespace Carbon.Core.VersionControl.Perforce
{
	/// <summary>
	/// Wrapper around changelist data we get through perforce
	/// </summary>
	public class PerforceVersionControlChangelist : IVersionControlChangelist
	{
	    private int mNumber;
		private string mDescription;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PerforceVersionControlChangelist(int number, string description)
		{
			mNumber = number;
			mDescription = description;
		}
	    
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
			return GetFileStatus(path).OtherStatus == VersionControlOtherStatus.OtherLocked;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public bool FileIsOpenedOrLockedByOther(string path)
		{
			return GetFileStatus(path).OtherStatus != VersionControlOtherStatus.OtherNone;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult AddOrEditFile(string path)
		{
			return GetFileStatus(path).FileStatus == VersionControlFileStatus.Unversioned ? AddFile(path) : EditFile(path);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult AddFile(string path)
		{
			return ExecuteP4Command(PerforceConstants.kAdd, GetArguments(), path);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult RevertFile(string path)
		{
			return ExecuteP4Command(PerforceConstants.kRevert, GetArguments(), path);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult DeleteFile(string path)
		{
			return ExecuteP4Command(PerforceConstants.kDelete, GetArguments(), path);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult EditFile(string path)
		{
			return ExecuteP4Command(PerforceConstants.kEdit, GetArguments(), path);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult RenameFile(string originalFilePath, string newFilePath)
		{
			// The client renames only a file that is open for edit or add.
			VersionControlResult result = EditFile(originalFilePath);
			if (!result.Success())
				return result;
			return ExecuteP4Command(PerforceConstants.kRename, $"{GetArguments()} \"{originalFilePath}\"", newFilePath);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult Submit()
		{
			return ExecuteP4Command(PerforceConstants.kSubmit, GetArguments(), null);
		}
		
		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult DeleteChangelist()
		{
			return ExecuteP4Command(PerforceConstants.kChange, $"-d {mNumber.ToString()}", null);
		}
		
		[MethodImpl (MethodImplOptions.NoInlining)]
		private VersionControlResult ExecuteP4Command(string command, string arguments, string path)
		{
			string quotedPath = path == null ? string.Empty : $" \"{path}\"";
			int exitCode = PerforceVersionControlProvider.PerforceCommand(PerforceConstants.kP4, $"{command} {arguments}{quotedPath}", out string output, true);
			return PerforceVersionControlProvider.Result(exitCode, output);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private string GetArguments()
		{
			// The default changelist is named "default" on the command line.
			return mNumber == VersionControlConstants.kDefaultChangelist ? "-c default" : $"-c {mNumber.ToString()}";
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		private VersionControlStatus GetFileStatus(string path)
		{
			// fstat prints one "... <field> [value]" line a field; it fails for a file that is neither in the depot nor opened.
			VersionControlFileStatus fileStatus = VersionControlFileStatus.Unversioned;
			VersionControlOtherStatus otherStatus = VersionControlOtherStatus.OtherNone;
			if (PerforceVersionControlProvider.PerforceCommand(PerforceConstants.kP4, $"{PerforceConstants.kFStat} \"{path}\"", out string output) != 0)
				return new VersionControlStatus(path, fileStatus, otherStatus);
			foreach (string line in output.Split('\n', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] words = line.Split(' ');
				string value = words.Length > 2 ? words[2] : null;
				switch (words[1])
				{
					case "headAction": fileStatus = value.EndsWith(PerforceConstants.kDelete) ? fileStatus : VersionControlFileStatus.Tracked; break;
					case "otherOpen": otherStatus = otherStatus == VersionControlOtherStatus.OtherNone ? VersionControlOtherStatus.OtherOpen : otherStatus; break;
					case "otherLock": otherStatus = VersionControlOtherStatus.OtherLocked; break;
					case "action":
						fileStatus = value.EndsWith(PerforceConstants.kAdd) ? VersionControlFileStatus.OpenForAdd
							: value.EndsWith(PerforceConstants.kDelete) ? VersionControlFileStatus.OpenForDelete
							: VersionControlFileStatus.OpenForEdit;
						break;
				}
			}
			return new VersionControlStatus(path, fileStatus, otherStatus);
		}
	}
}
