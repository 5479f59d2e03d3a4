// Stand-in for the Perforce GUI client (P4V): it opens nothing and appends its arguments, one call a line,
// to the file "p4v" in the stand-in server's state folder (the P4PORT environment variable, see stubs/p4).
using System;
using System.IO;

string folder = Environment.GetEnvironmentVariable("P4PORT");
if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
{
	Console.Error.WriteLine("Connect to server failed; check $P4PORT.");
	return 1;
}
File.AppendAllText(Path.Combine(folder, "p4v"), string.Join(" ", args) + "\n");
return 0;
