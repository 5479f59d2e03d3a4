/*
 * Checks path arguments for null, throwing ArgumentNullException with the parameter's name, and
 * then passes each call unchanged to the IPathSystem returned by HostPathSystem.Default. Nothing
 * is stored here, so every call looks up the host path system again and uses whatever that
 * property returns at that moment.
 */
using System;
using System.Runtime.CompilerServices;

namespace Carbon.Core
{
	public static class PathCompat
	{
		/// <summary>
		/// Only null is rejected at this level; empty strings and any further checks are left to
		/// the host path system.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string Combine(string path1, string path2)
		{
			if (path1 == null)
				throw new ArgumentNullException("path1");
			if (path2 == null)
				throw new ArgumentNullException("path2");
			// Looked up on every call and never cached, so a change to what HostPathSystem.Default
			// returns takes effect on the next call.
			IPathSystem pathSystem = HostPathSystem.Default;
			return pathSystem.Combine(path1, path2);
		}

		/// <summary>
		/// All three arguments are checked before the host system is asked, so a null path3 throws
		/// even when the first two are fine.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string Combine(string path1, string path2, string path3)
		{
			if (path1 == null)
				throw new ArgumentNullException("path1");
			if (path2 == null)
				throw new ArgumentNullException("path2");
			if (path3 == null)
				throw new ArgumentNullException("path3");
			IPathSystem pathSystem = HostPathSystem.Default;
			return pathSystem.Combine(path1, path2, path3);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetDirectory(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			IPathSystem pathSystem = HostPathSystem.Default;
			return pathSystem.GetDirectory(path);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetFileName(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			IPathSystem pathSystem = HostPathSystem.Default;
			return pathSystem.GetFileName(path);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetFileNameWithoutExtension(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			IPathSystem pathSystem = HostPathSystem.Default;
			return pathSystem.GetFileNameWithoutExtension(path);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string GetExtension(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			IPathSystem pathSystem = HostPathSystem.Default;
			return pathSystem.GetExtension(path);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string MakeRelativeTo(string fullPath, string rootPath)
		{
			if (fullPath == null)
				throw new ArgumentNullException("fullPath");
			if (rootPath == null)
				throw new ArgumentNullException("rootPath");
			IPathSystem pathSystem = HostPathSystem.Default;
			return pathSystem.RelativeTo(fullPath, rootPath);
		}

		/// <summary>
		/// Returns whatever the host system's Normalize gives for a single argument; no options are
		/// passed from here.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static string Normalize(string path)
		{
			if (path == null)
				throw new ArgumentNullException("path");
			IPathSystem pathSystem = HostPathSystem.Default;
			return pathSystem.Normalize(path);
		}
	}
}
