// Stand-in for the Perforce command-line client (p4) and its server, for machines that have neither.
// It answers the commands that PerforceVersionControlProvider and PerforceVersionControlChangelist send:
// login [-s], changes, change -i (new)/-d, client -o, streams, add, edit, delete, revert, move/rename, submit,
// fstat and filelog, in the client's documented output forms, computed from a state folder named by the
// P4PORT environment variable. Refusals go to standard error with exit code 1.
// State files, one record a line, fields split by tabs (a missing file is empty):
//   client     the workspace spec: "Client:\t<name>", "Owner:\t<user>", "Root:\t<local root>", "Stream:\t<stream path>"
//   tickets    <user> <login time, UTC ticks>: a session lasts 12 hours
//   streams    <stream path> <type> <parent path or none> <name>
//   changes    <number> <pending|submitted> <user> <client> <yyyy/MM/dd> <description, newlines as \n>
//   opened     <depot file> <change, 0 = default> <action> <user> <client> <locked 0|1> <moved-from depot file or ->
//   revisions  <depot file> <rev> <change> <action> <user> <client> <yyyy/MM/dd>
// The workspace counts as synced to each head revision (there is no sync); local files are not touched.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

static class Program
{
	static string sFolder;
	static Dictionary<string, string> sClient = new Dictionary<string, string>();
	static string sUser;
	static string sClientName;
	static StringBuilder sOut = new StringBuilder();
	static StringBuilder sError = new StringBuilder();

	static int Main(string[] arguments)
	{
		sFolder = Environment.GetEnvironmentVariable("P4PORT");
		if (string.IsNullOrEmpty(sFolder) || !Directory.Exists(sFolder))
		{
			Console.Error.WriteLine("Perforce client error:\n\tConnect to server failed; check $P4PORT.");
			return 1;
		}
		foreach (string line in Lines("client"))
		{
			int colon = line.IndexOf(':');
			if (colon > 0)
				sClient[line.Substring(0, colon)] = line.Substring(colon + 1).Trim();
		}
		sUser = sClient.GetValueOrDefault("Owner", Environment.UserName);
		sClientName = sClient.GetValueOrDefault("Client", Environment.MachineName);

		List<string> args = arguments.ToList();
		string command = args.Count > 0 ? args[0] : "help";
		if (args.Count > 0)
			args.RemoveAt(0);
		bool ok;
		if (command == "login")
			ok = Login(args.Contains("-s"));
		else if (Ticket() == null)
			ok = Fail("Perforce password (P4PASSWD) invalid or unset.");
		else
		{
			switch (command)
			{
				case "changes": ok = Changes(Option(args, "-s"), Option(args, "-u")); break;
				case "change": ok = Change(args); break;
				case "client": ok = ClientSpec(); break;
				case "streams": ok = Streams(args); break;
				case "add": case "edit": case "delete": ok = Open(command, Option(args, "-c"), args); break;
				case "revert": ok = Revert(Option(args, "-c"), args); break;
				case "move": case "rename": ok = Move(Option(args, "-c"), args[0], args[1]); break;
				case "submit": ok = Submit(Option(args, "-c")); break;
				case "fstat": ok = FStat(args[0]); break;
				case "filelog": ok = FileLog(Option(args, "-m"), args[^1]); break;
				default: ok = Fail($"Unknown command.  Try 'p4 help' for info."); break;
			}
		}
		Console.Out.Write(sOut.ToString());
		Console.Error.Write(sError.ToString());
		return ok && sError.Length == 0 ? 0 : 1;
	}

	static bool Login(bool status)
	{
		TimeSpan? left = Ticket();
		if (status)
		{
			if (left == null)
				return Fail("Perforce password (P4PASSWD) invalid or unset.");
			return Say($"User {sUser} ticket expires in {left.Value.Hours} hours {left.Value.Minutes} minutes.");
		}
		List<string[]> tickets = Records("tickets").Where(t => t[0] != sUser).ToList();
		tickets.Add(new[] { sUser, DateTime.UtcNow.Ticks.ToString() });
		WriteRecords("tickets", tickets);
		return Say($"User {sUser} logged in.");
	}

	// The time left on the user's session, or null when there is none.
	static TimeSpan? Ticket()
	{
		string[] ticket = Records("tickets").FirstOrDefault(t => t[0] == sUser);
		TimeSpan left = ticket == null ? TimeSpan.Zero : TimeSpan.FromHours(12) - (DateTime.UtcNow - new DateTime(long.Parse(ticket[1])));
		return left > TimeSpan.Zero ? left : null;
	}

	static bool Changes(string status, string user)
	{
		foreach (string[] change in Records("changes").OrderByDescending(c => int.Parse(c[0])))
		{
			if ((status != null && change[1] != status) || (user != null && change[2] != user))
				continue;
			string description = Unescape(change[5]).Replace('\n', ' ');
			if (description.Length > 31)
				description = description.Substring(0, 31);
			string pending = change[1] == "pending" ? "*pending* " : "";
			Say($"Change {change[0]} on {change[4]} by {change[2]}@{change[3]} {pending}'{description}'");
		}
		return true;
	}

	static bool Change(List<string> args)
	{
		List<string[]> changes = Records("changes");
		string delete = Option(args, "-d");
		if (delete != null)
		{
			string[] change = changes.FirstOrDefault(c => c[0] == delete);
			if (change == null)
				return Fail($"Change {delete} unknown.");
			if (change[1] == "submitted")
				return Fail($"Change {delete} has been submitted and can't be deleted.");
			int open = Records("opened").Count(o => o[1] == delete);
			if (open > 0)
				return Fail($"Change {delete} has {open} open file(s) associated with it and can't be deleted.");
			changes.Remove(change);
			WriteRecords("changes", changes);
			return Say($"Change {delete} deleted.");
		}
		if (!args.Contains("-i"))
			return Fail("Usage: change -i | -d changelist#");

		// A spec read from standard input: "Field:\tvalue" lines; the description follows on tab-indented lines.
		Dictionary<string, string> spec = new Dictionary<string, string>();
		string field = null;
		foreach (string line in Console.In.ReadToEnd().Replace("\r", "").Split('\n'))
		{
			if (line.StartsWith('\t') && field != null)
				spec[field] = (spec[field].Length > 0 ? spec[field] + "\n" : "") + line.Substring(1);
			else if (line.Length > 0 && !line.StartsWith('#') && line.Contains(':'))
			{
				field = line.Substring(0, line.IndexOf(':'));
				spec[field] = line.Substring(field.Length + 1).Trim();
			}
		}
		if (string.IsNullOrWhiteSpace(spec.GetValueOrDefault("Description")))
			return Fail("Error in change specification.\nMissing required field 'Description'.");
		if (spec.GetValueOrDefault("Change") != "new")
			return Fail("Only new changes are taken.");
		int next = changes.Select(c => int.Parse(c[0])).Append(0).Max() + 1;
		string client = string.IsNullOrEmpty(spec.GetValueOrDefault("Client")) ? sClientName : spec["Client"];
		string user = string.IsNullOrEmpty(spec.GetValueOrDefault("User")) ? sUser : spec["User"];
		changes.Add(new[] { next.ToString(), "pending", user, client, Today(), Escape(spec["Description"]) });
		WriteRecords("changes", changes);
		return Say($"Change {next} created.");
	}

	static bool ClientSpec()
	{
		Say("# A Perforce Client Specification.\n");
		Say($"Client:\t{sClientName}\n");
		Say($"Owner:\t{sUser}\n");
		Say($"Root:\t{sClient.GetValueOrDefault("Root", "")}\n");
		if (sClient.ContainsKey("Stream"))
			Say($"Stream:\t{sClient["Stream"]}\n");
		return true;
	}

	static bool Streams(List<string> args)
	{
		// -U lists only task streams unloaded with p4 unload; this server unloads none.
		if (args.Remove("-U"))
			return true;
		List<string> patterns = args.Count > 0 ? args : new List<string> { "//..." };
		foreach (string[] stream in Records("streams"))
		{
			if (patterns.Any(p => Matches(p, stream[0])))
				Say($"Stream {stream[0]} {stream[1]} {stream[2]} '{stream[3]}'");
		}
		return true;
	}

	static bool Open(string action, string changeOption, List<string> files)
	{
		string change = ChangeNumber(changeOption);
		if (change == null)
			return false;
		List<string[]> opened = Records("opened");
		foreach (string file in files)
		{
			string depotFile = DepotFile(file);
			if (depotFile == null)
				continue;
			string[] ours = Ours(opened, depotFile);
			string[] head = Head(depotFile);
			bool exists = head != null && !head[3].EndsWith("delete");
			if (ours != null)
				Say($"{depotFile}#{Revision(head)} - currently opened for {ours[2]}");
			else if (action == "add" && exists)
				Fail($"{depotFile} - can't add existing file");
			else if (action != "add" && !exists)
				Fail($"{file} - file(s) not on client.");
			else
			{
				opened.Add(new[] { depotFile, change, action, sUser, sClientName, "0", "-" });
				int revision = action == "add" ? (head == null ? 1 : int.Parse(head[1]) + 1) : int.Parse(head[1]);
				Say($"{depotFile}#{revision} - opened for {action}");
			}
		}
		WriteRecords("opened", opened);
		return true;
	}

	static bool Revert(string changeOption, List<string> files)
	{
		string change = ChangeNumber(changeOption);
		if (change == null)
			return false;
		List<string[]> opened = Records("opened");
		foreach (string file in files)
		{
			string depotFile = DepotFile(file);
			if (depotFile == null)
				continue;
			string[] ours = Ours(opened, depotFile);
			if (ours == null || ours[1] != change)
			{
				Fail($"{file} - file(s) not opened on this client.");
				continue;
			}
			opened.Remove(ours);
			string[] movedFrom = Ours(opened, ours[6]);
			if (movedFrom != null)
			{
				opened.Remove(movedFrom);
				Say($"{movedFrom[0]}#{Revision(Head(movedFrom[0]))} - was {movedFrom[2]}, reverted");
			}
			if (ours[2].EndsWith("add"))
				Say($"{depotFile}#none - was {ours[2]}, abandoned");
			else
				Say($"{depotFile}#{Revision(Head(depotFile))} - was {ours[2]}, reverted");
		}
		WriteRecords("opened", opened);
		return true;
	}

	static bool Move(string changeOption, string from, string to)
	{
		string change = ChangeNumber(changeOption);
		string fromFile = DepotFile(from);
		string toFile = DepotFile(to);
		if (change == null || fromFile == null || toFile == null)
			return false;
		List<string[]> opened = Records("opened");
		string[] source = Ours(opened, fromFile);
		if (source == null || (source[2] != "edit" && source[2] != "add"))
			return Fail($"{from} - not opened for edit.");
		string[] head = Head(toFile);
		if ((head != null && !head[3].EndsWith("delete")) || opened.Any(o => o[0] == toFile))
			return Fail($"{toFile} - can't move to an existing file");
		if (source[2] == "add")
		{
			opened.Remove(source);
			opened.Add(new[] { toFile, change, "add", sUser, sClientName, "0", "-" });
		}
		else
		{
			source[1] = change;
			source[2] = "move/delete";
			opened.Add(new[] { toFile, change, "move/add", sUser, sClientName, "0", fromFile });
		}
		WriteRecords("opened", opened);
		return Say($"{toFile}#1 - moved from {fromFile}#{Revision(Head(fromFile))}");
	}

	static bool Submit(string changeOption)
	{
		string change = ChangeNumber(changeOption);
		if (change == null)
			return false;
		List<string[]> changes = Records("changes");
		string[] record = changes.FirstOrDefault(c => c[0] == change);
		if (record == null)
			return Fail($"Change {changeOption} unknown.");
		List<string[]> opened = Records("opened");
		List<string[]> files = opened.Where(o => o[1] == change && o[4] == sClientName).ToList();
		if (files.Count == 0)
			return Fail("No files to submit.");
		foreach (string[] file in files)
		{
			string[] lockedByOther = opened.FirstOrDefault(o => o[0] == file[0] && o[4] != sClientName && o[5] == "1");
			if (lockedByOther != null)
				Fail($"{file[0]} - already locked by {lockedByOther[3]}@{lockedByOther[4]}");
		}
		if (sError.Length > 0)
			return Fail($"Submit failed -- fix problems above then use 'p4 submit -c {change}'.");

		Say($"Submitting change {change}.");
		Say($"Locking {files.Count} files ...");
		List<string[]> revisions = Records("revisions");
		foreach (string[] file in files)
		{
			int revision = Revision(Head(file[0])) is int head ? head + 1 : 1;
			revisions.Add(new[] { file[0], revision.ToString(), change, file[2], sUser, sClientName, Today() });
			opened.Remove(file);
			Say($"{file[2]} {file[0]}#{revision}");
		}
		record[1] = "submitted";
		record[4] = Today();
		WriteRecords("revisions", revisions);
		WriteRecords("opened", opened);
		WriteRecords("changes", changes);
		return Say($"Change {change} submitted.");
	}

	static bool FStat(string file)
	{
		string depotFile = DepotFile(file);
		if (depotFile == null)
			return false;
		List<string[]> opened = Records("opened");
		string[] ours = Ours(opened, depotFile);
		string[] head = Head(depotFile);
		if (head == null && ours == null)
			return Fail($"{file} - no such file(s).");
		Say($"... depotFile {depotFile}");
		if (head != null)
		{
			Say($"... headAction {head[3]}");
			Say($"... headRev {head[1]}");
			Say($"... headChange {head[2]}");
			if (!head[3].EndsWith("delete"))
				Say($"... haveRev {head[1]}");
		}
		if (ours != null)
		{
			Say($"... action {ours[2]}");
			Say($"... change {(ours[1] == "0" ? "default" : ours[1])}");
			Say($"... actionOwner {ours[3]}");
		}
		List<string[]> others = opened.Where(o => o[0] == depotFile && o[4] != sClientName).ToList();
		if (others.Count > 0)
			Say($"... otherOpen {others.Count}");
		if (others.Any(o => o[5] == "1"))
			Say("... otherLock");
		return true;
	}

	static bool FileLog(string max, string file)
	{
		string depotFile = DepotFile(file);
		if (depotFile == null)
			return false;
		List<string[]> revisions = Records("revisions").Where(r => r[0] == depotFile)
			.OrderByDescending(r => int.Parse(r[1])).Take(max == null ? int.MaxValue : int.Parse(max)).ToList();
		if (revisions.Count == 0)
			return Fail($"{file} - no such file(s).");
		List<string[]> changes = Records("changes");
		Say(depotFile);
		foreach (string[] revision in revisions)
		{
			string description = Unescape(changes.FirstOrDefault(c => c[0] == revision[2])?[5] ?? "");
			// the long form (-l, which the provider always asks for): the full description on tab-indented lines
			Say($"... #{revision[1]} change {revision[2]} {revision[3]} on {revision[6]} by {revision[4]}@{revision[5]} (text)\n\n\t{description.Replace("\n", "\n\t")}\n");
		}
		return true;
	}

	// "-c <number>" or "-c default" (0); null after a refusal when the number is no pending change of this client.
	static string ChangeNumber(string option)
	{
		if (option == null || option == "default")
			return "0";
		string[] change = Records("changes").FirstOrDefault(c => c[0] == option && c[1] == "pending");
		if (change == null)
		{
			Fail($"Change {option} unknown.");
			return null;
		}
		if (change[3] != sClientName)
		{
			Fail($"Change {option} belongs to client {change[3]}.");
			return null;
		}
		return option;
	}

	// Maps a local path under the client root (or a depot path) to the depot path in the client's stream.
	static string DepotFile(string file)
	{
		if (file.StartsWith("//"))
			return file;
		string root = Path.GetFullPath(sClient.GetValueOrDefault("Root", "/")).TrimEnd('/') + "/";
		string full = Path.GetFullPath(file);
		if (!full.StartsWith(root))
		{
			Fail($"Path '{full}' is not under client's root '{root.TrimEnd('/')}'.");
			return null;
		}
		return sClient.GetValueOrDefault("Stream", "//depot") + "/" + full.Substring(root.Length);
	}

	static string[] Ours(List<string[]> opened, string depotFile)
	{
		return opened.FirstOrDefault(o => o[0] == depotFile && o[4] == sClientName);
	}

	static string[] Head(string depotFile)
	{
		return Records("revisions").Where(r => r[0] == depotFile).OrderByDescending(r => int.Parse(r[1])).FirstOrDefault();
	}

	static int? Revision(string[] head)
	{
		return head == null ? null : int.Parse(head[1]);
	}

	static bool Matches(string pattern, string path)
	{
		return pattern.EndsWith("...") ? path.StartsWith(pattern.Substring(0, pattern.Length - 3)) : path == pattern;
	}

	static string Option(List<string> args, string flag)
	{
		int index = args.IndexOf(flag);
		if (index < 0 || index + 1 >= args.Count)
			return null;
		string value = args[index + 1];
		args.RemoveRange(index, 2);
		return value;
	}

	static List<string> Lines(string name)
	{
		string path = Path.Combine(sFolder, name);
		return File.Exists(path) ? File.ReadAllLines(path).Where(l => l.Length > 0).ToList() : new List<string>();
	}

	static List<string[]> Records(string name)
	{
		return Lines(name).Select(l => l.Split('\t')).ToList();
	}

	static void WriteRecords(string name, IEnumerable<string[]> records)
	{
		File.WriteAllLines(Path.Combine(sFolder, name), records.Select(r => string.Join('\t', r)));
	}

	static string Escape(string text) => text.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\t", " ");

	static string Unescape(string text) => text.Replace("\\n", "\n").Replace("\\\\", "\\");

	static string Today() => DateTime.Now.ToString("yyyy/MM/dd");

	static bool Say(string line)
	{
		sOut.Append(line).Append('\n');
		return true;
	}

	static bool Fail(string line)
	{
		sError.Append(line).Append('\n');
		return false;
	}
}
