/*
 * Holds one branch's name, path, type and parent path, all read-only from outside, plus a link to
 * a parent branch that can be set.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core.VersionControl.Perforce
{
	/// <summary>
	/// A wrapper around a version control branch object we parse from a perforce changelist
	/// </summary>
	public class PerforceVersionControlBranch : IVersionControlBranch
	{
		private string mName;
		private string mPath;
		private string mType;
		private string mParentPath;
		private PerforceVersionControlBranch mParent;

		[MethodImpl(MethodImplOptions.NoInlining)]
		public PerforceVersionControlBranch(string name, string path, string type, string parentPath)
		{
			mName = name;
			mPath = path;
			mType = type;
			mParentPath = parentPath;
		}

	    public string Name
	    {
		    [MethodImpl(MethodImplOptions.NoInlining)]
		    get => mName;
	    }

	    public string Path
	    {
		    [MethodImpl(MethodImplOptions.NoInlining)]
		    get => mPath;
	    }

		public string Type
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => mType;
		}

		public string ParentPath
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => mParentPath;
		}

		public IVersionControlBranch Parent
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get => mParent;
			[MethodImpl(MethodImplOptions.NoInlining)]
			set => mParent = value as PerforceVersionControlBranch;
		}
	}
}
