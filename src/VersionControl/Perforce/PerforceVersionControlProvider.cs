/*
 * Tracks the Perforce user name, the lists of changelists and branches, and which of each is
 * current. It offers reload, switch and add calls, file log and GUI calls, and branch lookups by
 * path or name. PerforceCommand (shared with the changelists) takes an executable name, arguments,
 * optional standard input text and a timeout, returns the exit code, and hands back the client's
 * output and error text through an out string.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Carbon.Core.Utility.Logging;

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
	    private string mClientName;
	    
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
			return mCurrentChangelist;
		}

		/// <summary>
		/// Opens a file in Perforce GUI client
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult OpenFileInGUI(string path)
		{
			Process.Start(PerforceConstants.kP4V, string.Format(PerforceConstants.kOpenGuiFormat, mClientName, path))?.Dispose();
			return new VersionControlResult(true, null);
		}

		/// <summary>
		/// Returns the file log by executing the `p4 filelog -l` command
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult FileLog(string path)
		{
			return Result(PerforceCommand(PerforceConstants.kP4, string.Format(PerforceConstants.kFileLogFormat, path), out string output), output);
		}

		/// <summary>
		/// Returns the file log with a filter by executing the `p4 filelog -m -l` command
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult FileLog(string path, int max)
		{
			return Result(PerforceCommand(PerforceConstants.kP4, string.Format(PerforceConstants.kFileLogMaxFormat, max, path), out string output), output);
		}
		
		/// <summary>
		/// Returns true or false after executing the `p4 login -s` command
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public bool IsConnected()
		{
			// "User <name> ticket expires in ..."
			if (PerforceCommand(PerforceConstants.kP4, PerforceConstants.kLoginStatus, out string output) != 0)
				return false;
			mUsername = output.Split(' ')[1];
			return true;
		}
		
		/// <summary>
		/// Main method which executes perforce commands.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		internal static int PerforceCommand(string filename, string arguments, out string output, bool logError = false, string input = null, int timeoutMs = 30000)
		{
			ProcessStartInfo startInfo = new ProcessStartInfo(filename, arguments)
			{
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardInput = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
			};
			using (Process process = Process.Start(startInfo))
			{
				Task<string> standardOutput = process.StandardOutput.ReadToEndAsync();
				Task<string> standardError = process.StandardError.ReadToEndAsync();
				if (input != null)
					process.StandardInput.Write(input);
				process.StandardInput.Close();
				if (!process.WaitForExit(timeoutMs))
				{
					process.Kill(true);
					output = $"{filename} {arguments} timed out after {timeoutMs} ms";
					if (logError)
						Log.Error(output);
					return -1;
				}
				output = standardOutput.Result + standardError.Result;
				if (logError && process.ExitCode != 0)
					Log.Error($"{filename} {arguments}: {output}");
				return process.ExitCode;
			}
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		internal static VersionControlResult Result(int exitCode, string output)
		{
			return exitCode == 0 ? new VersionControlResult(true, null, output) : new VersionControlResult(false, output);
		}
		
		/// <summary>
		/// Connects to Perforce.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public void Connect()
		{
			PerforceCommand(PerforceConstants.kP4, PerforceConstants.kLogin, out string output, true);
			if (IsConnected())
			{
				ReloadChangelists();
				ReloadBranches();
			}
		}
		
		/// <summary>
		/// Reloads the changelists and sets the current changelist.
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult ReloadChangelists()
		{
			// "Change <n> on <date> by <user>@<client> *pending* '<description>'"
			int exitCode = PerforceCommand(PerforceConstants.kP4, string.Format(PerforceConstants.kPendingChangelistFormat, mUsername), out string output, true);
			if (exitCode != 0)
				return Result(exitCode, output);
			int current = mCurrentChangelist?.Number ?? VersionControlConstants.kDefaultChangelist;
			mChangelists = new List<IVersionControlChangelist> { new PerforceVersionControlChangelist(VersionControlConstants.kDefaultChangelist, "default") };
			foreach (string line in output.Split('\n', StringSplitOptions.RemoveEmptyEntries))
			{
				int quote = line.IndexOf('\'');
				mChangelists.Add(new PerforceVersionControlChangelist(int.Parse(line.Split(' ')[1]), line.Substring(quote + 1, line.LastIndexOf('\'') - quote - 1)));
			}
			mCurrentChangelist = mChangelists.Find(changelist => changelist.Number == current) ?? mChangelists[0];
			return Result(exitCode, output);
		}
		
		/// <summary>
		/// Switches change list
		/// </summary>
		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult SwitchChangelist(int number)
		{
			IVersionControlChangelist changelist = mChangelists?.Find(candidate => candidate.Number == number);
			if (changelist == null)
				return new VersionControlResult(false, $"Change {number} unknown.");
			mCurrentChangelist = changelist;
			return new VersionControlResult(true, null);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult AddChangelist(string description)
		{
			// "Change <n> created."
			string input = string.Format(PerforceConstants.kChangeInput, "new", mClientName, mUsername, description);
			int exitCode = PerforceCommand(PerforceConstants.kP4, $"{PerforceConstants.kChange} -i", out string output, true, input);
			if (exitCode == 0)
				mChangelists?.Add(new PerforceVersionControlChangelist(int.Parse(output.Split(' ')[1]), description));
			return Result(exitCode, output);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult ReloadBranches()
		{
			// "Stream <path> <type> <parent path or none> '<name>'"
			int exitCode = PerforceCommand(PerforceConstants.kP4, PerforceConstants.kStreamsFormat, out string output, true);
			if (exitCode != 0)
				return Result(exitCode, output);
			mBranches = new List<IVersionControlBranch>();
			foreach (string line in output.Split('\n', StringSplitOptions.RemoveEmptyEntries))
			{
				string[] words = line.Split(' ');
				int quote = line.IndexOf('\'');
				mBranches.Add(new PerforceVersionControlBranch(line.Substring(quote + 1, line.LastIndexOf('\'') - quote - 1), words[1], words[2], words[3]));
			}
			foreach (PerforceVersionControlBranch branch in mBranches)
				branch.Parent = GetBranchByPath(branch.ParentPath);

			// The client spec names the workspace ("Client:\t<name>") and its current stream ("Stream:\t<path>").
			exitCode = PerforceCommand(PerforceConstants.kP4, PerforceConstants.kClientSpec, out string spec, true);
			foreach (string line in spec.Split('\n'))
			{
				if (line.StartsWith("Client:"))
					mClientName = line.Substring("Client:".Length).Trim();
				else if (line.StartsWith("Stream:"))
					mCurrentBranch = GetBranchByPath(line.Substring("Stream:".Length).Trim());
			}
			return Result(exitCode, exitCode == 0 ? output : spec);
		}
		
		[MethodImpl (MethodImplOptions.NoInlining)]
		public IVersionControlBranch GetBranchByPath(string path)
		{
			return mBranches?.Find(branch => branch.Path == path);
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public IVersionControlBranch GetBranchByName(string name)
		{
			return mBranches?.Find(branch => branch.Name == name);
		}
	}
}
