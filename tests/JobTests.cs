/*
 * Runs each add-in command end to end against an XML file that models a version-control server.
 * Every test gets its own temp directory holding that file, and the add-in is installed there.
 * Tests call the host program's Main with command-line switches. Meanwhile Drive polls the open
 * forms on a timer: it records message-box texts and fills in the add-in's own forms. Afterwards
 * the tests read the state file back for branches, pending changes, conflicts and locks, and check
 * the host's console output. Parallel runs are off because tests share process-wide state:
 * ALLUSERSPROFILE, Console.Out and Application.OpenForms.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Xml.Linq;
using ClearTfs;
using EnvDTE;
using Microsoft.TeamFoundation.VersionControl.Client;
using Microsoft.VisualStudio.TeamFoundation.VersionControl;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ClearTfs.Tests
{
    /// <summary>Each job as its user runs it: installed with the InstallUtil stand-in, started by the Visual Studio
    /// stand-in on a Team Foundation state file, its dialogs answered as a user would.</summary>
    public class JobTests : IDisposable
    {
        // Main changed a.txt, b.txt and c.txt after the branch $/Dev/feature; the branch changed b.txt and c.txt
        // and added new.txt. b.txt's changes merge, c.txt's overlap. $/Dev/old is a deleted branch.
        private const string State = @"<server>
  <project name='Main' /><project name='Dev' />
  <changeset id='1' /><changeset id='2' /><changeset id='3' /><changeset id='4' />
  <item path='$/Main' folder='true'><v cs='1' /></item>
  <item path='$/Main/a.txt'><v cs='1'>a</v><v cs='3'>A</v></item>
  <item path='$/Main/b.txt'><v cs='1'>1
2
3</v><v cs='3'>1 main
2
3</v></item>
  <item path='$/Main/c.txt'><v cs='1'>c</v><v cs='3'>c main</v></item>
  <item path='$/Dev' folder='true'><v cs='1' /></item>
  <item path='$/Dev/feature' folder='true' from='$/Main' fromcs='1'><v cs='2' /></item>
  <item path='$/Dev/feature/a.txt' from='$/Main/a.txt' fromcs='1'><v cs='2'>a</v></item>
  <item path='$/Dev/feature/b.txt' from='$/Main/b.txt' fromcs='1'><v cs='2'>1
2
3</v><v cs='4'>1
2
3 dev</v></item>
  <item path='$/Dev/feature/c.txt' from='$/Main/c.txt' fromcs='1'><v cs='2'>c</v><v cs='4'>c dev</v></item>
  <item path='$/Dev/feature/new.txt'><v cs='4'>new</v></item>
  <item path='$/Dev/old' folder='true' from='$/Main' fromcs='1'><v cs='2' /><v cs='4' deleted='true' /></item>
  <label name='BaseLine_1' item='$/Main' cs='1' />
  <label name='Release_1' item='$/Main' cs='3' />
  <workspace name='DevWS' owner='user' computer='pc' comment=''>
    <map server='$/Dev' local='DIR/dev' /><map server='$/Main' local='DIR/main' />
  </workspace>
</server>";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own directory and
        /// Dispose removes it.
        /// </summary>
        private readonly string dir = Path.Combine(Path.GetTempPath(), "cleartfs-" + Guid.NewGuid().ToString("N"));
        private readonly string stateFile;
        /// <summary>
        /// Message-box texts in the order Drive met them; tests compare the whole list, so an extra
        /// or missing box fails.
        /// </summary>
        private readonly List<string> messages = new List<string>();
        /// <summary>
        /// Passed to the installer and expected verbatim in every Assembly element of the
        /// registration file.
        /// </summary>
        private static readonly string AddInPath = typeof(Connect).Assembly.Location;
        /// <summary>
        /// Assertions compare against the add-in's own resource strings rather than literals, so
        /// wording changes there don't break them.
        /// </summary>
        private static readonly ResourceManager Texts = new ResourceManager("ClearTfs.ClearTFS", typeof(Connect).Assembly);

        public JobTests()
        {
            Directory.CreateDirectory(dir);
            stateFile = Path.Combine(dir, "server.xml");
            // Each DIR becomes the temp directory, so DIR/dev maps to a real folder under it such
            // as <dir>/dev.
            File.WriteAllText(stateFile, State.Replace("DIR", dir));
            // AddInFile is located under this profile folder, so the install lands in the temp
            // directory; the variable is process-wide.
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", dir);
            // A nonzero exit code fails every test at setup, before its body runs.
            Assert.Equal(0, InstallUtil.Program.Main(new[] { AddInPath }));
        }

        public void Dispose()
        {
            // Recursive, so the state file, the registration and any workspace folders a test
            // created all go.
            Directory.Delete(dir, true);
        }

        private string AddInFile
        {
            // Where the installer is expected to write the registration; the install test checks
            // its content and its removal.
            get { return Path.Combine(dir, "Application Data", "Microsoft", "MSEnvShared", "Addins", "ClearTFS.AddIn"); }
        }

        /// <summary>Runs the body while a timer answers the dialogs: each message box has its text kept and is
        /// closed, any other form is handed to fill once.</summary>
        private string Drive(Action body, Action<Form> fill)
        {
            // The timer ticks every 50 ms while a form stays open; without this set the same form
            // would be filled or closed again.
            HashSet<Form> seen = new HashSet<Form>();
            // fill runs on the UI thread inside BeginInvoke, so its exception is kept here and
            // rethrown once body returns.
            Exception failure = null;
            StringWriter output = new StringWriter();
            TextWriter stdout = Console.Out;
            // A Windows Forms timer: Tick runs on the UI thread only while a message loop pumps,
            // such as a modal dialog shown inside body.
            Timer timer = new Timer { Interval = 50 };
            timer.Tick += (s, e) =>
            {
                // The last entry in OpenForms, which for a dialog opened over another is the
                // dialog.
                Form form = Application.OpenForms.Cast<Form>().LastOrDefault();
                if (form == null || !seen.Add(form))
                {
                    return;
                }
                // A form whose type has a non-public instance field msgbox_text is treated as a
                // message box; any other form goes to fill.
                FieldInfo text = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                if (text != null)
                {
                    messages.Add((string)text.GetValue(form));
                    // The close is posted, so it happens after this tick handler returns.
                    form.BeginInvoke((Action)form.Close);
                    return;
                }
                // If fill throws, the form is closed so the modal call inside body returns instead
                // of waiting forever.
                form.BeginInvoke((Action)(() =>
                {
                    try { fill(form); }
                    catch (Exception ex) { failure = ex; form.Close(); }
                }));
            };
            // Redirected before the timer starts, so every console line the host writes lands in
            // the returned string.
            Console.SetOut(output);
            timer.Start();
            // The finally restores Console.Out and stops the timer even when body throws, so the
            // next test starts clean.
            try { body(); }
            finally { timer.Dispose(); Console.SetOut(stdout); }
            // Reached only when body returned normally; a fill failure then outweighs the output.
            if (failure != null) throw failure;
            return output.ToString();
        }

        private string Devenv(Action<Form> fill, params string[] args)
        {
            // Main's return value is dropped; results are read from console output, messages and
            // the state file.
            return Drive(() => global::Devenv.Program.Main(args), fill);
        }

        private static T Control<T>(Form form, string name) where T : Control
        {
            // Searches nested containers; Single throws when the name is missing or duplicated,
            // which fails the test through Drive.
            return (T)form.Controls.Find(name, true).Single();
        }

        private static void Choose(Form form, string combo, string item)
        {
            ComboBox box = Control<ComboBox>(form, combo);
            // Selects by display text; an absent item gives IndexOf -1, which clears the selection
            // instead of throwing.
            box.SelectedIndex = box.Items.Cast<object>().Select(i => i.ToString()).ToList().IndexOf(item);
        }

        private static string[] Items(Form form, string combo)
        {
            return Control<ComboBox>(form, combo).Items.Cast<object>().Select(i => i.ToString()).ToArray();
        }

        /// <summary>Chooses the development branch $/Dev/feature in the merge form and starts the merge.</summary>
        private static void StartOnFeature(Form form)
        {
            Choose(form, "cmblDevProject", "$/Dev/feature");
            Control<Button>(form, "btnStart").PerformClick();
        }

        private XElement Workspace(string name)
        {
            // Reloads the file on every call, so it sees what the last run wrote; exactly one
            // workspace may carry the name.
            return XDocument.Load(stateFile).Root.Elements("workspace").Single(w => (string)w.Attribute("name") == name);
        }

        private static XElement Pending(XElement workspace, string kind, string item)
        {
            // Returns null when nothing of that kind exists for the item and throws on two, so
            // tests can assert absence or uniqueness.
            return workspace.Elements(kind).SingleOrDefault(c => (string)c.Attribute("item") == item);
        }

        [Fact]
        public void InstallWritesTheRegistrationAndUninstallRemovesIt()
        {
            // The registration's elements live in this namespace; without it Descendants finds
            // nothing.
            XNamespace ns = "http://schemas.microsoft.com/AutomationExtensibility";
            XElement[] assemblies = XDocument.Load(AddInFile).Descendants(ns + "Assembly").ToArray();
            Assert.NotEmpty(assemblies);
            Assert.All(assemblies, a => Assert.Equal(AddInPath, a.Value));

            // The /u switch must succeed and delete the registration file.
            Assert.Equal(0, InstallUtil.Program.Main(new[] { "/u", AddInPath }));
            Assert.False(File.Exists(AddInFile));
        }

        [Fact]
        public void InstallFailureIsShownAndTheInstallGoesOn()
        {
            string blocked = Path.Combine(dir, "blocked");
            // A plain file used as the profile folder, so no folders can be created under it.
            File.WriteAllText(blocked, "");
            Environment.SetEnvironmentVariable("ALLUSERSPROFILE", blocked);

            // The installer's error box is caught by Drive, and the exit code must still be 0.
            string output = Drive(() => Assert.Equal(0, InstallUtil.Program.Main(new[] { AddInPath })), form => { });

            Assert.Single(messages);
            Assert.Contains("Installed ClearTfs.ClearTFSInstaller", output);
        }

        [Fact]
        public void HostLoadsTheAddInWithItsToolsMenuCommands()
        {
            // One command of the add-in's own and one unknown name.
            string output = Devenv(form => { }, "/tfs", stateFile, "/command", "ClearTfs.Connect.ClearTfs", "/command", "ClearTfs.Connect.Other");

            // Lines start with "Tools menu: ", 12 characters, which are stripped; order matters.
            Assert.Equal(new[] { "ClearTfs", "Join Project", "Rebase", "Deliver" },
                output.Split('\n').Where(l => l.StartsWith("Tools menu: ")).Select(l => l.Substring(12).Trim()));
            Assert.Contains("ClearTfs.Connect.ClearTfs: handled", output);
            Assert.Contains("ClearTfs.Connect.Other: not available", output);

            // The host runs the other three commands in the tests below only when QueryStatus enables them.
            object text = null;
            vsCommandStatus status = vsCommandStatus.vsCommandStatusUnsupported;
            // A name with a prefix other than the add-in's must come back unsupported.
            new Connect().QueryStatus("Other.Connect.Deliver", vsCommandStatusTextWanted.vsCommandStatusTextWantedNone, ref status, ref text);
            Assert.Equal(vsCommandStatus.vsCommandStatusUnsupported, status);
        }

        [Fact]
        public void JoinProjectBranchesTheSourceAtTheBaselineIntoANewWorkspace()
        {
            string[] baselines = null;
            bool nameFree = false;
            string output = Devenv(form =>
            {
                // Switching projects back and forth checks that the baseline list holds only the
                // last choice's labels.
                Choose(form, "ctlProjList", "Main");
                Choose(form, "ctlProjList", "Dev");
                Choose(form, "ctlProjList", "Main");
                baselines = Items(form, "cmbBaseline");
                Choose(form, "cmbBaseline", "BaseLine_1");
                Choose(form, "cmbTarget", "Dev");
                Control<TextBox>(form, "edDevBranchName").Text = "fix1";
                // Typed in the field: the workspace is looked up when the field is left.
                TextBox location = Control<TextBox>(form, "edWorkspaceLoc"), name = Control<TextBox>(form, "edWorkSpaceName");
                // Setting ActiveControl to the name box leaves the location field, which triggers
                // the lookup. The field is first set to dev, DevWS's mapped folder, then to the
                // unmapped join folder.
                foreach (string folder in new[] { "dev", "join" })
                {
                    form.ActiveControl = location;
                    location.Text = Path.Combine(dir, folder);
                    form.ActiveControl = name;
                }
                // After the move to an unmapped folder, the name field must be enabled and empty
                // again.
                nameFree = name.Enabled && name.Text == "";
                name.Text = "JoinWS";
                Control<Button>(form, "btnOK").PerformClick();
            }, "/tfs", stateFile, "/command", "ClearTfs.Connect.JoinProject");

            // Release_1, also a $/Main label, must not be offered.
            Assert.Equal(new[] { "BaseLine_1" }, baselines);
            Assert.True(nameFree);
            XElement root = XDocument.Load(stateFile).Root;
            XElement branched = root.Elements("item").Single(i => (string)i.Attribute("path") == "$/Dev/fix1/a.txt");
            // "a" is a.txt at changeset 1, where BaseLine_1 points, not "A" from changeset 3.
            Assert.Equal("a", branched.Element("v").Value);
            Assert.Equal("Development environment Created", (string)root.Elements("changeset").Last().Attribute("comment"));
            XElement map = Workspace("JoinWS").Element("map");
            Assert.Equal("$/Dev", (string)map.Attribute("server"));
            Assert.Equal(Path.Combine(dir, "join"), (string)map.Attribute("local"));
            Assert.Empty(Workspace("JoinWS").Elements("change"));
            Assert.Equal(new[] { string.Format(Texts.GetString("JOINED_PROJECT"), "fix1", "Dev") }, messages);
            Assert.Contains("ClearTfs.Connect.JoinProject: handled", output);
        }

        [Fact]
        public void JoinProjectRefusesWithoutAConnectionOrABranchName()
        {
            // Without /tfs there is no connection, so the command is not handled.
            Assert.Contains("ClearTfs.Connect.JoinProject: not handled", Devenv(form => { }, "/command", "ClearTfs.Connect.JoinProject"));

            string before = File.ReadAllText(stateFile);
            string workspaceName = null;
            bool nameLocked = false;
            Devenv(form =>
            {
                Choose(form, "ctlProjList", "Main");
                Choose(form, "cmbTarget", "Dev");
                // The dev folder is DevWS's mapping, so the name must show DevWS and be locked.
                Control<TextBox>(form, "edWorkspaceLoc").Text = Path.Combine(dir, "dev");
                workspaceName = Control<TextBox>(form, "edWorkSpaceName").Text;
                nameLocked = !Control<TextBox>(form, "edWorkSpaceName").Enabled;
                // No branch name was typed, so OK shows the error with an empty name; Cancel then
                // closes the form.
                Control<Button>(form, "btnOK").PerformClick();
                Control<Button>(form, "btnCancel").PerformClick();
            }, "/tfs", stateFile, "/command", "ClearTfs.Connect.JoinProject");

            Assert.Equal("DevWS", workspaceName);
            Assert.True(nameLocked);
            Assert.Equal(new[] { string.Format(Texts.GetString("ERROR_FAILED_CREATE_DEV_BRANCH"), "") }, messages);
            // Refusal leaves the state file byte for byte as before.
            Assert.Equal(before, File.ReadAllText(stateFile));
        }

        [Fact]
        public void RebaseMergesTheSourceIntoTheBranchAndResolvesWhatMerges()
        {
            string[] branches = null, baselines = null;
            string output = Devenv(form =>
            {
                branches = Items(form, "cmblDevProject");
                Choose(form, "cmblDevProject", "$/Dev/feature");
                baselines = Items(form, "cmbBaseLine");
                Control<Button>(form, "btnStart").PerformClick();
            }, "/tfs", stateFile, "/workspace", "DevWS", "/command", "ClearTfs.Connect.Rebase");

            // $/Dev/old also branched from $/Main but is deleted at changeset 4, so it is not
            // offered.
            Assert.Equal(new[] { "$/Dev/feature" }, branches);
            Assert.Equal(new[] { "BaseLine_1" }, baselines);
            XElement workspace = Workspace("DevWS");
            // The branch never changed a.txt, so it takes main's "A".
            Assert.Equal("A", Pending(workspace, "change", "$/Dev/feature/a.txt").Value);
            Assert.Equal("1 main\n2\n3 dev", Pending(workspace, "change", "$/Dev/feature/b.txt").Value);
            // Both sides rewrote c.txt's only line, so it becomes a conflict.
            Assert.NotNull(Pending(workspace, "conflict", "$/Dev/feature/c.txt"));
            // new.txt exists only on the branch, so a rebase leaves it alone.
            Assert.Null(Pending(workspace, "change", "$/Dev/feature/new.txt"));
            Assert.Equal(new[] { Texts.GetString("REBASE_COMPLETE") }, messages);
            Assert.Contains("ClearTfs.Connect.Rebase: handled", output);
        }

        [Fact]
        public void RebaseTakesTheSourceUpToTheBaselineAndOnlyWhatIsNotMergedYet()
        {
            string[] rebase = { "/tfs", stateFile, "/workspace", "DevWS", "/command", "ClearTfs.Connect.Rebase" };
            Devenv(form =>
            {
                Choose(form, "cmblDevProject", "$/Dev/feature");
                // BaseLine_1 is changeset 1, the branch point, so nothing is left to merge.
                Choose(form, "cmbBaseLine", "BaseLine_1");
                Control<Button>(form, "btnStart").PerformClick();
            }, rebase);
            Assert.Empty(Workspace("DevWS").Elements("change"));

            // StartOnFeature picks no baseline, so this run yields changes.
            Devenv(StartOnFeature, rebase);
            // The pending merge is checked in through the version-control API on the same state
            // file and workspace.
            Workspace workspace = new VersionControlExt(stateFile, "DevWS").Explorer.Workspace;
            workspace.CheckIn(workspace.GetPendingChanges(), "Rebased");
            // Everything is already merged, so this rebase must pend nothing.
            Devenv(StartOnFeature, rebase);
            Assert.Empty(Workspace("DevWS").Elements("change"));
        }

        [Fact]
        public void MergesRefuseATargetThatIsNotMapped()
        {
            string state = File.ReadAllText(stateFile);
            // $/Main becomes unmapped, and Deliver targets $/Main.
            File.WriteAllText(stateFile, state.Replace("<map server='$/Main'", "<map server='$/Other'"));
            Devenv(StartOnFeature, "/tfs", stateFile, "/workspace", "DevWS", "/command", "ClearTfs.Connect.Deliver");
            // Starting again from the saved state, $/Dev becomes unmapped, and Rebase targets
            // $/Dev/feature.
            File.WriteAllText(stateFile, state.Replace("<map server='$/Dev'", "<map server='$/Other'"));
            Devenv(StartOnFeature, "/tfs", stateFile, "/workspace", "DevWS", "/command", "ClearTfs.Connect.Rebase");

            string notMapped = Texts.GetString("ERROR_PATH_NOTMAPPED");
            Assert.Equal(new[] { string.Format(notMapped, "$/Main"), string.Format(notMapped, "$/Dev/feature") }, messages);
            Assert.Empty(Workspace("DevWS").Elements("change"));
        }

        [Fact]
        public void RebaseRefusesWhileTheWorkspaceHasPendingChanges()
        {
            // A pending edit is inserted into DevWS's workspace element before its first mapping.
            File.WriteAllText(stateFile, File.ReadAllText(stateFile).Replace("<map server='$/Dev'",
                "<change type='edit' item='$/Dev/feature/a.txt' source='$/Dev/feature/a.txt' cs='4' lock='None'>edited</change><map server='$/Dev'"));

            // Any form other than a message box fails the test, so the merge form must never open.
            string output = Devenv(form => { throw new InvalidOperationException("The merge form stayed open."); },
                "/tfs", stateFile, "/workspace", "DevWS", "/command", "ClearTfs.Connect.Rebase");

            Assert.Equal(new[] { Texts.GetString("ERROR_FILES_CHECKEDOUT") }, messages);
            Assert.Contains("ClearTfs.Connect.Rebase: not handled", output);
        }

        [Fact]
        public void DeliverMergesTheBranchBackWithCheckinLocks()
        {
            bool baselineShown = true;
            string title = null;
            string output = Devenv(form =>
            {
                title = form.Text;
                // Deliver merges the branch's head, so the baseline combo must be hidden.
                baselineShown = Control<ComboBox>(form, "cmbBaseLine").Visible;
                Choose(form, "cmblDevProject", "$/Dev/feature");
                Control<Button>(form, "btnStart").PerformClick();
            }, "/tfs", stateFile, "/workspace", "DevWS", "/command", "ClearTfs.Connect.Deliver");

            Assert.False(baselineShown);
            Assert.Equal(Texts.GetString("MERGE_FORM_DELIVER"), title);
            XElement workspace = Workspace("DevWS");
            XElement added = Pending(workspace, "change", "$/Main/new.txt"), merged = Pending(workspace, "change", "$/Main/b.txt");
            Assert.Equal("new", added.Value);
            // b.txt merges the same way as in rebase.
            Assert.Equal("1 main\n2\n3 dev", merged.Value);
            // Delivered changes carry checkin locks.
            Assert.All(new[] { added, merged }, c => Assert.Equal("Checkin", (string)c.Attribute("lock")));
            // a.txt on the branch still equals its branch point, so nothing is delivered for it.
            Assert.Null(Pending(workspace, "change", "$/Main/a.txt"));
            Assert.NotNull(Pending(workspace, "conflict", "$/Main/c.txt"));
            Assert.Equal(new[] { Texts.GetString("DELIVER_COMPLETE") }, messages);
            Assert.Contains("ClearTfs.Connect.Deliver: handled", output);
        }
    }
}
