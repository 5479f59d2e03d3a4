/*
 * Where the crash reporter finds the application: its folder, the name of the environment file
 * beside it (empty for none) and the executable's name that a report names.
 */
namespace Carbon.Core
{
	public static class ApplicationReporting
	{
		public static string ExecutablePath = System.AppContext.BaseDirectory;
		public static string PlatformEnv = "";
		public static string PlatformExeurtableName = System.AppDomain.CurrentDomain.FriendlyName;
	}
}
