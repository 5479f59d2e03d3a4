// Tests of the Perforce provider and changelist, run against the p4 and p4v stand-ins in stubs/.
using System;
using System.IO;
using Carbon.Core.VersionControl;
using Carbon.Core.VersionControl.Perforce;
using Xunit;

namespace Carbon.Core.Tests.VersionControl
{
    // Runs the provider against the p4 and p4v stand-ins (stubs/), whose server state is a temporary folder named by P4PORT.
    public class PerforceTests : IDisposable
    {
        /// <summary>
        /// Each test gets its own temporary state folder, because xUnit builds a new instance per
        /// test and calls Dispose after it.
        /// </summary>
        private readonly string mState = Directory.CreateTempSubdirectory().FullName;
        private readonly string mRoot;

        public PerforceTests()
        {
            // The workspace root sits inside the state folder and is written into the client
            // record, so InWorkspace paths map to depot paths under //game/main.
            mRoot = Directory.CreateDirectory(Path.Combine(mState, "ws")).FullName;
            Write("client", $"Client:\tws\nOwner:\tbob\nRoot:\t{mRoot}\nStream:\t//game/main\n");
            // dev is a development stream whose parent is the mainline //game/main.
            Write("streams", "//game/main\tmainline\tnone\tmain\n//game/dev\tdevelopment\t//game/main\tdev\n");
            Write("changes", "1\tsubmitted\tbob\tws\t2026/01/01\tInitial import\n2\tsubmitted\tbob\tws\t2026/01/02\tTune the shader\n");
            // a.txt has head revision 2 and d.txt revision 1; the description of change 2 is the
            // text the file log test looks for.
            Write("revisions", "//game/main/a.txt\t1\t1\tadd\tbob\tws\t2026/01/01\n//game/main/a.txt\t2\t2\tedit\tbob\tws\t2026/01/02\n"
                + "//game/main/d.txt\t1\t1\tadd\tbob\tws\t2026/01/01\n");
            // P4PORT is process-wide, so Dispose clears it again.
            Environment.SetEnvironmentVariable("P4PORT", mState);
            string extension = OperatingSystem.IsWindows() ? ".exe" : "";
            // These static paths point the provider at executables beside the test assembly, and
            // they stay set for later tests.
            PerforceConstants.kP4 = Path.Combine(AppContext.BaseDirectory, "p4" + extension);
            PerforceConstants.kP4V = Path.Combine(AppContext.BaseDirectory, "p4v" + extension);
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("P4PORT", null);
            // Deletes the whole state tree, workspace included.
            Directory.Delete(mState, true);
        }

        private void Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(mState, name), text);
        }

        private string InWorkspace(string name)
        {
            return Path.Combine(mRoot, name);
        }

        private static PerforceVersionControlProvider Connected()
        {
            PerforceVersionControlProvider provider = new PerforceVersionControlProvider();
            provider.Connect();
            return provider;
        }

        private static IVersionControlChangelist NewChangelist(PerforceVersionControlProvider provider)
        {
            Assert.True(provider.AddChangelist("Move the props").Success());
            // Switches to the last listed changelist, which must be the one just added.
            Assert.True(provider.SwitchChangelist(provider.Changelists[^1].Number).Success());
            return provider.GetChangelist();
        }

        [Fact]
        public void ConnectLogsInAndReadsTheUser()
        {
            PerforceVersionControlProvider provider = new PerforceVersionControlProvider();
            Assert.False(provider.IsConnected());

            provider.Connect();

            Assert.True(provider.IsConnected());
            Assert.Equal("bob", provider.Username);
            // With no changelist switched to, the current one is the default changelist.
            Assert.Equal(VersionControlConstants.kDefaultChangelist, provider.GetChangelist().Number);
        }

        [Fact]
        public void AddedChangelistCanBeSwitchedToAndSurvivesAReload()
        {
            PerforceVersionControlProvider provider = Connected();

            IVersionControlChangelist changelist = NewChangelist(provider);
            Assert.True(provider.ReloadChangelists().Success());

            // The reload must keep both the count and the current selection, including the
            // description in DisplayName.
            Assert.Equal(2, provider.Changelists.Count);
            Assert.Equal(changelist.Number, provider.GetChangelist().Number);
            Assert.Equal($"{changelist.Number} - Move the props", provider.GetChangelist().DisplayName);
            // Switching to a number that is not in the list fails.
            Assert.False(provider.SwitchChangelist(99).Success());
        }

        [Fact]
        public void StreamsBecomeLinkedBranchesAndTheClientStreamIsCurrent()
        {
            PerforceVersionControlProvider provider = Connected();

            IVersionControlBranch dev = provider.GetBranchByName("dev");
            Assert.Equal("development", dev.Type);
            // Assert.Same requires the dev branch's parent to be the very object that path lookup
            // returns and that was made current from the client's stream.
            Assert.Same(provider.GetBranchByPath("//game/main"), dev.Parent);
            Assert.Same(dev.Parent, provider.Branch);
        }

        [Fact]
        public void AddOrEditOpensNewAndExistingFilesAndSubmitRecordsTheirRevisions()
        {
            PerforceVersionControlProvider provider = Connected();
            IVersionControlChangelist changelist = NewChangelist(provider);

            // b.txt has no depot revision, so it opens for add as #1; a.txt opens for edit at head
            // revision 2.
            Assert.Contains("b.txt#1 - opened for add", changelist.AddOrEditFile(InWorkspace("b.txt")).GetOutputMessage());
            Assert.Contains("a.txt#2 - opened for edit", changelist.AddOrEditFile(InWorkspace("a.txt")).GetOutputMessage());
            Assert.Contains($"Change {changelist.Number} submitted.", changelist.Submit().GetOutputMessage());

            // After submit, the log of a.txt shows revision 3 in the new changelist.
            Assert.Contains($"#3 change {changelist.Number} edit", provider.FileLog(InWorkspace("a.txt")).GetOutputMessage());
        }

        [Fact]
        public void RenameDeleteAndRevertAndAChangelistWithOpenFilesIsKept()
        {
            PerforceVersionControlProvider provider = Connected();
            IVersionControlChangelist changelist = NewChangelist(provider);

            // Renaming a.txt reports the move from its head revision.
            Assert.Contains("c.txt#1 - moved from //game/main/a.txt#2", changelist.RenameFile(InWorkspace("a.txt"), InWorkspace("c.txt")).GetOutputMessage());
            Assert.True(changelist.DeleteFile(InWorkspace("d.txt")).Success());

            Assert.Contains("d.txt#1 - was delete, reverted", changelist.RevertFile(InWorkspace("d.txt")).GetOutputMessage());
            // Reverting the target c.txt undoes the whole move and is reported under the source
            // a.txt.
            Assert.Contains("a.txt#2 - was move/delete, reverted", changelist.RevertFile(InWorkspace("c.txt")).GetOutputMessage());
            Assert.True(changelist.DeleteChangelist().Success());
            Assert.True(provider.ReloadChangelists().Success());
            // With both files reverted, deleting the changelist leaves a single one after the
            // reload.
            Assert.Single(provider.Changelists);
        }

        [Fact]
        public void ARefusedCallFailsWithTheClientMessage()
        {
            IVersionControlChangelist changelist = NewChangelist(Connected());

            // The refusal arrives through GetErrorMessage rather than the output.
            Assert.Contains("can't add existing file", changelist.AddFile(InWorkspace("a.txt")).GetErrorMessage());
        }

        [Fact]
        public void FilesOpenedOrLockedByAnotherClientAreReported()
        {
            // Records files opened in change 7 by another client; the sixth column is 0 for a.txt
            // and 1 for d.txt, which the assertions below read as unlocked and locked.
            Write("opened", "//game/main/a.txt\t7\tedit\talice\tws2\t0\t-\n//game/main/d.txt\t7\tdelete\talice\tws2\t1\t-\n");
            IVersionControlChangelist changelist = NewChangelist(Connected());

            Assert.True(changelist.FileIsOpenedOrLockedByOther(InWorkspace("a.txt")));
            Assert.False(changelist.FileIsLocked(InWorkspace("a.txt")));
            Assert.True(changelist.FileIsLocked(InWorkspace("d.txt")));
            // A file absent from the opened records counts as free.
            Assert.False(changelist.FileIsOpenedOrLockedByOther(InWorkspace("new.txt")));
        }

        [Fact]
        public void FileLogListsTheRevisionsUpToTheLimit()
        {
            PerforceVersionControlProvider provider = Connected();

            string all = provider.FileLog(InWorkspace("a.txt")).GetOutputMessage();
            // A limit of 1 keeps only the newest revision.
            string latest = provider.FileLog(InWorkspace("a.txt"), 1).GetOutputMessage();

            Assert.Contains("#1 change 1 add", all);
            // In the full log, the change description follows a tab.
            Assert.Contains("\tTune the shader", all);
            Assert.Contains("#2 change 2 edit", latest);
            Assert.DoesNotContain("#1 change 1", latest);
        }

        [Fact]
        public void OpenFileInGuiStartsTheGuiClientOnTheWorkspace()
        {
            PerforceVersionControlProvider provider = Connected();

            Assert.True(provider.OpenFileInGUI("a.txt").Success());

            string record = Path.Combine(mState, "p4v");
            // The GUI starts in the background, so this polls every 50 ms, up to 400 times or
            // about 20 seconds, until the record exists and ends in a newline.
            for (int i = 0; i < 400 && !(File.Exists(record) && File.ReadAllText(record).EndsWith("\n")); i++)
                System.Threading.Thread.Sleep(50);
            Assert.Contains("-c ws -d merlin merlin://a.txt", File.ReadAllText(record));
        }
    }
}
