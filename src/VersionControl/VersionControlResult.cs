/*
 * Immutable outcome of a version control call, holding a success flag, an error message and
 * optional command output, all read through the three getters. A default instance reports failure
 * with null messages, and omitting outputMessage leaves it null.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.VersionControl
{
	public struct VersionControlResult
	{
		private readonly bool OK;
		private readonly string ErrorMessage;
		private readonly string OutputMessage;

		[MethodImpl (MethodImplOptions.NoInlining)]
		public VersionControlResult(bool ok, string errorMessage, string outputMessage = null)
		{
			OK = ok;
			ErrorMessage = errorMessage;
			OutputMessage = outputMessage;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public bool Success()
		{
			return OK;
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public string GetErrorMessage()
		{
			return ErrorMessage;	
		}

		[MethodImpl (MethodImplOptions.NoInlining)]
		public string GetOutputMessage()
		{
			return OutputMessage;	
		}
	}
}
