/*
 * Command names and format strings for the p4 command line and the P4V client. Format strings take
 * their values through numbered placeholders such as {0}. All fields are public static and not
 * readonly, so any code can change them.
 */
using System.Runtime.CompilerServices;

namespace Carbon.Core.VersionControl.Perforce
{
	public static class PerforceConstants
	{
		public static string kP4 = "P4";
		public static string kP4V = "P4V";
		public static string kAdd = "add";
		public static string kRevert = "revert";
		public static string kDelete = "delete";
		public static string kEdit = "edit";
		public static string kRename = "rename";
		public static string kMove = "move";
		public static string kSubmit = "submit";
		public static string kChange = "change";
		public static string kFStat = "fstat";
		public static string kFileLogFormat = "filelog -l \"{0}\"";
		/// <summary>
		/// {0} is the entry limit and {1} is placed inside quotes, so 5 and x.txt give filelog -m 5 -l
		/// "x.txt".
		/// </summary>
		public static string kFileLogMaxFormat = "filelog -m {0} -l \"{1}\"";
		public static string kLoginStatus = "login -s";
		public static string kLogin = "login";
		public static string kOpenGuiFormat = "-Lprint:2 -p \"perforce.example:1666\" -c {0} -d merlin \"merlin://{1}\"";
		/// <summary>
		/// {0} is the user whose pending changelists are listed.
		/// </summary>
		public static string kPendingChangelistFormat = "changes -s pending -u {0}";
		public static string kClientFormat = "Owner: {0}\nChangelist: {1}";
		public static string kChangeOutput = "Change: {0}\n\nStatus:\t{1}";
		/// <summary>
		/// Change spec text, where {0} is the number, {1} the client, {2} the user and {3} the
		/// description, with the status always written as pending.
		/// </summary>
		public static string kChangeInput = "Change: {0}\nClient:\t{1}\n\nUser:\t{2}\n\nStatus:\tpending\n\nDescription:\n\t{3}";
		public static string kStreamsFormat = "streams //...";
		public static string kCurrentStreamName = "currentStream";
		public static string kClientSpec = "client -o";

	}
}
