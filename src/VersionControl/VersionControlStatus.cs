/*
 * Immutable record that pairs a file path with its file status and its other status. All three
 * fields are readonly and are set only by the constructor.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.VersionControl
{
	public struct VersionControlStatus
	{
		public readonly string Path;
		public readonly VersionControlFileStatus FileStatus;
		public readonly VersionControlOtherStatus OtherStatus;

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlStatus(string path, VersionControlFileStatus fileStatus, VersionControlOtherStatus otherStatus)
		{
			Path = path;
			FileStatus = fileStatus;
			OtherStatus = otherStatus;
		}
	}
}
