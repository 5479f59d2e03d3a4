/*
 * Tracks the Perforce user name, the lists of changelists and branches, and which of each is
 * current. It offers reload, switch and add calls, file log and GUI calls, and branch lookups by
 * path or name. The private PerforceCommand takes an executable name, arguments, optional standard
 * input text and a timeout, returns an int, and hands back text through an out string.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Carbon.Core.Extensions;
using Carbon.Core.Math;
using std = Carbon.Core.Std.Std;

namespace Carbon.Core.VersionControl.Perforce
{
	/// <summary>
	/// Provides an implementation of <see cref="IVersionControlProvider"/>. This class executes and parses output from main
	/// sequence of perforce commands used day to day through the command line to offer integration
	/// with the various versioning/scm tools.
	/// </summary>
	public class PerforceVersionControlProvider : IVersionControlProvider
	{
	    private IVersionControlChangelist mCurrentChangelist;
	    private List<IVersionControlChangelist> mChangelists;

	    private string mUsername;
	    
		private IVersionControlBranch mCurrentBranch;
		private List<IVersionControlBranch> mBranches;

	    public string Username
	    {
		    [MethodImpl(MethodImplOptions.NoInlining)]
		    get => mUsername;
	    }

		/// <summary>
		/// Returns the stored list itself, not a copy, so callers that modify it change the
		/// provider's list.
		/// </summary>
		public List<IVersionControlChangelist> Changelists
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get => mChangelists;
		}
		
		/// <summary>
		/// Only the current branch is exposed here, and the full mBranches list has no public
		/// getter.
		/// </summary>
		public IVersionControlBranch Branch
		{
			[MethodImpl (MethodImplOptions.NoInlining)]
			get => mCurrentBranch;
		}

		/// <summary>
		/// Gets the current changelist from P4
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public IVersionControlChangelist GetChangelist()
		{
			return default;
		}

		/// <summary>
		/// Opens a file in Perforce GUI client
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult OpenFileInGUI(string path)
		{
			return default;
		}

		/// <summary>
		/// Returns the file log by executing the `p4 log -l` command
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult FileLog(string path)
		{
			return default;
		}

		/// <summary>
		/// Returns the file log with a filter by executing the `p4 log -m -l` command
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult FileLog(string path, int max)
		{
			return default;
		}
		
		/// <summary>
		/// Returns true or false after executing the `p4 login -s` command
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public bool IsConnected()
		{
			return default;
		}
		
		/// <summary>
		/// Main method which executes perforce commands.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		private int PerforceCommand(string filename, string arguments, out string output, bool logError = false, string input = null, int timeoutMs = 30000)
		{
			output = string.Empty;
			return default;
		}
		
		/// <summary>
		/// Connects to Perforce.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Connect()
		{
			
		}
		
		/// <summary>
		/// Reloads the changelists and sets the current changelist.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult ReloadChangelists()
		{
			return default;
		}
		
		/// <summary>
		/// Switches change list
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult SwitchChangelist(int number)
		{
			return default;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult AddChangelist(string description)
		{
			return default;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult ReloadBranches()
		{
			return default;
		}
		
		[MethodImpl (MethodImplOptions.NoInlining)]
		public IVersionControlBranch GetBranchByPath(string path)
		{
			return default;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public IVersionControlBranch GetBranchByName(string name)
		{
			return default;
		}
	}
}
