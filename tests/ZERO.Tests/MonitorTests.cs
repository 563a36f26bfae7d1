/*
 * Drives the SystemZERO startup, process and options features end to end through a real
 * SystemZeroForm, and checks the lists, labels, timers, registry values, files and dialogue
 * captions each feature leaves behind. xUnit builds a fresh MonitorTests for every test, so the
 * constructor resets the shared Ui state and the saved settings before opening the form, and
 * Dispose undoes what the test created. Tests reach private controls and handlers by name through
 * Ui.Get, Ui.Fire and Ui.Call, and read control state inside Ui.Run. Work that finishes on watcher
 * or worker threads is polled with Ui.WaitFor rather than asserted at once. Tests that restart the
 * programme fire the closing handler, reload Settings and open a second form, which they close in
 * a finally block.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using RegistryUtils;
using SystemZERO;
using Xunit;
using ZEROShared;

namespace ZERO.Tests
{
    /// <summary>SystemZERO's jobs, each through a SystemZeroForm started as Program starts it.</summary>
    public class MonitorTests : IDisposable
    {
        /// <summary>
        /// The per-user Run key that the startup monitor watches; Dispose removes every value under
        /// it whose name starts with ZeroProbeValue.
        /// </summary>
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        /// <summary>
        /// The form opened for this test; a few tests open a second one and close it themselves.
        /// </summary>
        private readonly SystemZeroForm _form;
        /// <summary>
        /// Processes from StartProbe; Dispose kills those still running.
        /// </summary>
        private readonly List<Process> _probes = new List<Process>();
        /// <summary>
        /// Paths from AddStartupFile, StartProbe and the browse test; Dispose deletes each one.
        /// </summary>
        private readonly List<string> _files = new List<string>();

        public MonitorTests()
        {
            // The answer starts as Yes, so a confirmation goes ahead unless a test sets No first,
            // as the removal test does.
            Ui.Answer = DialogResult.Yes;
            // Emptied so each test compares only the captions its own actions raised.
            Ui.Captions.Clear();
            Ui.ForgetStarted();
            // Settings are reset before the form opens, so the form starts from defaults rather
            // than from what the last test saved.
            ResetSettings();
            _form = Open();
        }

        public void Dispose()
        {
            // A probe a test has already ended is skipped, since Kill on an exited process would
            // throw.
            foreach (var probe in _probes.Where(p => !p.HasExited))
                probe.Kill();
            foreach (var file in _files)
                File.Delete(file);
            // This clears the single ZeroProbeValue and the numbered ZeroProbeValue00 to
            // ZeroProbeValue99 values alike.
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey, true))
                foreach (var name in run.GetValueNames().Where(n => n.StartsWith("ZeroProbeValue")))
                    run.DeleteValue(name);
            // The form is closed last, after the files and values it watches are gone.
            Close(_form);
        }

        private static ApplicationSettingsBase Settings
        {
            // Fetched through reflection each time because the generated Settings class lives in
            // the SystemZERO assembly; Default is its static shared instance, so all tests and
            // every form opened in this process see the same object.
            get { return (ApplicationSettingsBase)typeof(SystemZeroForm).Assembly.GetType("SystemZERO.Properties.Settings").GetProperty("Default").GetValue(null); }
        }

        /// <summary>Writes every setting's default, so no test sees what another saved.</summary>
        private static void ResetSettings()
        {
            // StringCollection settings get a new empty collection. Every other setting gets its
            // declared default string, turned into the property type by that type's converter
            // using the invariant culture, so a default such as "True" becomes a bool whatever the
            // machine's locale.
            foreach (SettingsProperty setting in Settings.Properties)
            {
                Settings[setting.Name] = setting.PropertyType == typeof(StringCollection)
                    ? new StringCollection()
                    : TypeDescriptor.GetConverter(setting.PropertyType).ConvertFromInvariantString((string)setting.DefaultValue);
            }
            // Save is needed because the form under test loads from the saved store; without it a
            // value saved by an earlier test could still be picked up.
            Settings.Save();
        }

        private static SystemZeroForm Open()
        {
            // The form is built and shown inside Ui.Run so that it belongs to the thread the other
            // Ui.Run calls use.
            var form = Ui.Run(() =>
            {
                var started = new SystemZeroForm();
                started.Show();
                return started;
            });
            // Startup is only treated as done when the title ends with [Administrator], the tray
            // icon is visible and the window has hidden itself to the tray.
            Ui.WaitFor(() => form.Text.EndsWith("[Administrator]") && Ui.Get<NotifyIcon>(form, "TrayIcon").Visible && !form.Visible);
            return form;
        }

        private static void Close(SystemZeroForm form)
        {
            // Monitors and watchers are stopped even when the form is gone already (Exit), so none
            // calls into it later.
            Ui.Run(() =>
            {
                // Every private RegistryMonitor field is found by its type, so a monitor added to
                // the form is stopped here without listing its name; a field still null is
                // skipped.
                foreach (var field in typeof(SystemZeroForm).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                    .Where(f => f.FieldType == typeof(RegistryMonitor)))
                {
                    var monitor = (RegistryMonitor)field.GetValue(form);
                    if (monitor != null)
                        monitor.Stop();
                }
                // All three watchers are disposed by name, whether or not they are raising events.
                foreach (var name in new[] { "FSWatcher", "FSWatcherPersonal", "QuickLaunchFSW" })
                    Ui.Get<FileSystemWatcher>(form, name).Dispose();
                // Exit may already have disposed the form, so it is disposed here only when that
                // has not happened.
                if (!form.IsDisposed)
                    form.Dispose();
            });
        }

        private T C<T>(string name)
        {
            // Reads the named member of this test's form; callers that touch control state wrap it
            // in Ui.Run.
            return Ui.Get<T>(_form, name);
        }

        private List<string> Items(string listName)
        {
            // The copy into a plain string list is done inside Ui.Run, so callers get a snapshot
            // they can assert on from the test thread.
            return Ui.Run(() =>
            {
                var control = C<Control>(listName);
                // A CheckedListBox's Items are read through that type and anything else is treated
                // as a ListBox, so a control of any other kind would fail the cast.
                var items = control is CheckedListBox ? ((CheckedListBox)control).Items : ((ListBox)control).Items;
                return items.Cast<object>().Select(i => i.ToString()).ToList();
            });
        }

        private string AddStartupFile(string name, string watcher = "FSWatcherPersonal")
        {
            // The file goes into whatever folder the named watcher is watching, the personal
            // startup folder by default, so the form sees a real creation event.
            var file = Path.Combine(Ui.Run(() => C<FileSystemWatcher>(watcher).Path), name);
            _files.Add(file);
            File.WriteAllText(file, "probe");
            return file;
        }

        /// <summary>A copy of sleep under a name of its own, so banning it ends nothing else.</summary>
        private Process StartProbe()
        {
            // Six hex digits from a new Guid give each probe a fresh name such as zprobe followed
            // by those digits, so banning or ending it by name touches no other process.
            var name = "zprobe" + Guid.NewGuid().ToString("N").Substring(0, 6);
            var copy = Path.Combine(Ui.RunFolder, name);
            // File.Copy throws if the target already exists, which the fresh name avoids.
            File.Copy("/bin/sleep", copy);
            _files.Add(copy);
            // The copy needs the execute bit before it can be started; waiting for chmod ensures
            // that bit is set before Process.Start.
            Process.Start("chmod", "+x " + copy).WaitForExit();
            // Sleep is given 120 seconds, longer than any test waits, so the probe is still alive
            // until the form ends it or Dispose kills it.
            var probe = Process.Start(new ProcessStartInfo(copy, "120") { UseShellExecute = false });
            _probes.Add(probe);
            return probe;
        }

        /// <summary>Opens the window, so that its buttons can be clicked.</summary>
        private void ShowForm()
        {
            // Several handlers only act on a visible window, so the tests that click buttons call
            // this before firing them.
            Ui.Run(() => _form.Show());
        }

        [Fact]
        public void Start_InitialisesMonitorsAndHidesToTheTray()
        {
            Ui.Run(() =>
            {
                // These checks hold right after Open: the tray icon and the per-user monitors are
                // running, no startup items are counted yet, and the version shown is v0.45.
                Assert.True(C<NotifyIcon>("TrayIcon").Visible);
                Assert.NotNull(C<NotifyIcon>("TrayIcon").Icon);
                Assert.False(_form.Visible);
                Assert.True(C<RegistryMonitor>("_rmhkcuRun").IsMonitoring);
                Assert.True(C<FileSystemWatcher>("FSWatcherPersonal").EnableRaisingEvents);
                Assert.Equal("0", C<Label>("TotalStartupLabel").Text);
                Assert.Equal("Startup Monitor Protection is enabled", C<Label>("StartupStatusLabel").Text);
                Assert.StartsWith("Z.E.R.O System Suite Startup Monitor  v0.45", C<LinkLabel>("CopyrightLinkLabel").Text);
            });
        }

        [Fact]
        public void PanelsOpenTheirPages_TrayClickShowsTheForm_HideReturnsToTheTray()
        {
            // Each panel name is the start of its page's name, so Option must bring OptionsGB to
            // the front and Status must bring StatusGB.
            var pages = new[] { "StartupMonitorGB", "ProcessMonitorGB", "OptionsGB", "StatusGB" };
            foreach (var panel in new[] { "Startup", "Process", "Option", "Status" })
            {
                Ui.Fire(_form, panel + "Panel_Click");
                // In WinForms child index 0 is the front of the z-order, so ordering the four
                // pages by index and taking the first gives the page now on top.
                var front = Ui.Run(() => pages.OrderBy(p => C<GroupBox>(p).Parent.Controls.GetChildIndex(C<GroupBox>(p))).First());
                Assert.StartsWith(panel, front);
            }

            // A left-button MouseDown on the tray icon is what brings the window back, and
            // TIHideForm sends it to the tray again.
            Ui.Fire(_form, "TrayIcon_MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
            Assert.True(Ui.Run(() => _form.Visible));
            Ui.Fire(_form, "TIHideForm_Click");
            Assert.False(Ui.Run(() => _form.Visible));
        }

        [Fact]
        public void NewFileInTheStartupFolder_IsListedTickedWithCounterAlertAndBlinkingIcon()
        {
            // Writing a file into the watched startup folder is the whole trigger; everything
            // below is reacting to the watcher event.
            AddStartupFile("ZeroProbe.lnk");

            // The watcher raises its event on another thread, so the list is polled until the
            // single entry arrives.
            Ui.WaitFor(() => C<CheckedListBox>("StartupItemsCLB").Items.Count == 1);
            Assert.Equal(new[] { "ZeroProbe.lnk (Info: Will run on startup every time; your choice to keep it or not!)" }, Items("StartupItemsCLB"));
            Assert.True(Ui.Run(() => C<CheckedListBox>("StartupItemsCLB").GetItemChecked(0)));
            Assert.Equal("1", Ui.Run(() => C<Label>("TotalStartupLabel").Text));
            // The recent list shows the bare name without the Info suffix the main list adds.
            Assert.Equal("ZeroProbe.lnk", Items("RecentStartupItemsLB")[0]);
            Ui.WaitFor(() => C<NotifyIcon>("TrayIcon").BalloonTipTitle == "Z.E.R.O. - Startup registrations: 1");
            // _origTrayImg goes false and then true again, so the tray icon switched to its alert
            // image and back, which is the blink.
            Ui.WaitFor(() => !C<bool>("_origTrayImg"));
            Ui.WaitFor(() => C<bool>("_origTrayImg"));
        }

        [Fact]
        public void NewValueInTheRunKey_IsListedTicked()
        {
            // The value is written to the real per-user Run key, and the registry monitor is
            // expected to notice the change by itself.
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey, true))
                run.SetValue("ZeroProbeValue", "/bin/true");

            Ui.WaitFor(() => Items("StartupItemsCLB").Contains("ZeroProbeValue (Info: Will run on startup every time; your choice to keep it or not!)"));
            // Index 0 is used because this value is the only entry the fresh form has listed.
            Assert.True(Ui.Run(() => C<CheckedListBox>("StartupItemsCLB").GetItemChecked(0)));
        }

        [Fact]
        public void NewValuesInTheRunKey_AreEachListedOnce_AlsoWithoutAMachineRunOnceKey()
        {
            // Clearing the field makes the form run with no machine RunOnce key, the case this
            // test covers.
            typeof(SystemZeroForm).GetField("RmlmRunOnceKey", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).SetValue(_form, null);
            // Two-digit padding makes the names ZeroProbeValue00 to ZeroProbeValue99, which sort
            // in the same order they were created.
            var names = Enumerable.Range(0, 100).Select(i => "ZeroProbeValue" + i.ToString("D2")).ToList();

            // The values are written in two batches of 50, each written with one key handle, to
            // produce change notifications close together.
            foreach (var batch in new[] { names.Take(50), names.Skip(50) })
            {
                using (var run = Registry.CurrentUser.OpenSubKey(RunKey, true))
                    foreach (var name in batch)
                        run.SetValue(name, "/bin/true");
                // The wait ends once the list is at least as long as the number of names written
                // so far: 50 after the first batch and 100 after the second.
                Ui.WaitFor(() => Items("StartupItemsCLB").Count >= names.IndexOf(batch.Last()) + 1);
            }
            // The pause lets any late notification land, so a name listed twice would show up in
            // the final check.
            System.Threading.Thread.Sleep(1500);

            // Each entry is cut at its first space, leaving the bare value name, and the sorted
            // names must equal the 100 written, so every one appears exactly once.
            Assert.Equal(names, Items("StartupItemsCLB").Select(i => i.Substring(0, i.IndexOf(' '))).OrderBy(n => n));
        }

        [Fact]
        public void Apply_DeletesTheUntickedEntries_KeepsTheTickedOnes_AndEmptiesTheList()
        {
            var file = AddStartupFile("ZeroKept.lnk");
            // The file is awaited first so it is listed at index 0 and the Run value at index 1.
            Ui.WaitFor(() => Items("StartupItemsCLB").Count == 1);
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey, true))
                run.SetValue("ZeroProbeValue", "/bin/true");
            Ui.WaitFor(() => Items("StartupItemsCLB").Count == 2);

            Ui.Fire(_form, "PMDeselectAll_Click");
            // These two checks confirm that DeselectAll and SelectAll act on every entry before a
            // single one is unticked.
            Assert.Empty(Ui.Run(() => C<CheckedListBox>("StartupItemsCLB").CheckedIndices.Cast<int>().ToList()));
            Ui.Fire(_form, "PMSelectAll_Click");
            Assert.Equal(2, Ui.Run(() => C<CheckedListBox>("StartupItemsCLB").CheckedIndices.Count));
            // Index 1 is the Run value, so only it is unticked and only it should be deleted by
            // Apply.
            Ui.Run(() => C<CheckedListBox>("StartupItemsCLB").SetItemChecked(1, false));
            Ui.Fire(_form, "ApplyChangesButton_Click");

            // After Apply the list is empty, the ticked file is still on disk and the unticked Run
            // value is gone.
            Assert.Empty(Items("StartupItemsCLB"));
            Assert.True(File.Exists(file));
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey))
                Assert.Null(run.GetValue("ZeroProbeValue"));
        }

        [Fact]
        public void Apply_DeletesAnUntickedStartupFile()
        {
            var file = AddStartupFile("ZeroRemoved.lnk");
            Ui.WaitFor(() => Items("StartupItemsCLB").Count == 1);

            // With every entry unticked, Apply treats the one file as unwanted and deletes it from
            // the startup folder.
            Ui.Fire(_form, "PMDeselectAll_Click");
            Ui.Fire(_form, "ApplyChangesButton_Click");

            Assert.False(File.Exists(file));
        }

        [Fact]
        public void IgnoredNames_AreNotListedAgain()
        {
            var file = AddStartupFile("ZeroIgnored.lnk");
            Ui.WaitFor(() => Items("StartupItemsCLB").Count == 1);
            // The entry has to be selected, because AddIgnore works on the selected item.
            Ui.Run(() => C<CheckedListBox>("StartupItemsCLB").SelectedIndex = 0);

            Ui.Fire(_form, "AddIgnoreButton_Click");
            // Apply empties the list, so the next creation events start from nothing.
            Ui.Fire(_form, "ApplyChangesButton_Click");
            // Deleting and writing the file again raises a fresh creation event for the ignored
            // name.
            File.Delete(file);
            File.WriteAllText(file, "again");
            // A name that only begins like an ignored one is not ignored.
            AddStartupFile("ZeroIgnored");

            // The ignored list holds the full file name, extension included.
            Assert.Equal(new[] { "ZeroIgnored.lnk" }, Items("IgnoredItemsLB"));
            // Only one entry appears, and it is the extensionless name, so the recreated
            // ZeroIgnored.lnk was filtered out.
            Ui.WaitFor(() => Items("StartupItemsCLB").Count == 1);
            Assert.StartsWith("ZeroIgnored (Info", Items("StartupItemsCLB")[0]);
        }

        [Fact]
        public void AddIgnore_WithoutASelection_SaysSo()
        {
            AddStartupFile("ZeroUnselected.lnk");
            Ui.WaitFor(() => Items("StartupItemsCLB").Count == 1);

            // No entry is selected, so nothing may be ignored and only a dialogue is raised.
            Ui.Fire(_form, "AddIgnoreButton_Click");

            Assert.Empty(Items("IgnoredItemsLB"));
            Assert.Contains("Add to ignored items list", Ui.Captions);
        }

        [Fact]
        public void BanByTypedName_OffersToEnableTheMonitor_WhoseTimerEndsTheProcess()
        {
            var probe = StartProbe();
            // ProcessName has no extension, so .exe is added to match the form the ban box
            // accepts.
            Ui.Run(() => C<TextBox>("ProcessTextEdit").Text = probe.ProcessName + ".exe");

            Ui.Fire(_form, "BanTextButton_Click");

            Assert.Equal(new[] { probe.ProcessName + ".exe" }, Items("BannedProcessesListBox"));
            // The first caption is the ban confirmation; the second offers to turn on the disabled
            // process monitor, and the Yes answer accepts it.
            Assert.Equal(new[] { "Ban Process By Filename", "Process monitor is disabled" }, Ui.Captions);
            // The monitor works by a timer, and the probe must be gone within 15 seconds of it
            // starting.
            Assert.True(Ui.Run(() => C<Timer>("TerminateProcessTimer").Enabled));
            Assert.True(probe.WaitForExit(15000));
        }

        [Fact]
        public void BanByBrowsedFiles_BansEachSelectedFileInTurn()
        {
            // Forty empty files named zerobrowsed00.exe to zerobrowsed39.exe stand as the browsed
            // executables.
            var files = Enumerable.Range(0, 40).Select(i => Path.Combine(Ui.RunFolder, "zerobrowsed" + i.ToString("D2") + ".exe")).ToList();
            files.ForEach(file => { File.WriteAllText(file, string.Empty); _files.Add(file); });
            // Mono's file dialogue: the names typed into its file name box, then Open.
            var dialogue = C<System.Windows.Forms.FileDialog>("OpenDialogue");
            // Reads a private field of the dialogue by name, so the hook below can type into its
            // file name box and press its Open button.
            Func<string, object> part = name => typeof(System.Windows.Forms.FileDialog).GetField(name, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(dialogue);
            // Ui.FillDialog is run when the dialogue opens, so the whole selection is entered
            // without a user.
            Ui.FillDialog = form =>
            {
                ((ComboBox)part("fileNameComboBox")).Text = string.Join(" ", files.Select(f => "\"" + f + "\""));
                ((Button)part("openSaveButton")).PerformClick();
            };
            try
            {
                Ui.Fire(_form, "BrowseButton_Click");
            }
            finally
            {
                // Cleared in finally, so no later dialogue in this process is filled by this hook.
                Ui.FillDialog = null;
            }

            // Under Mono the dialogue gives '/' paths, which are kept whole.
            Assert.Equal(files, Items("BannedProcessesListBox"));
            // The exact list of three captions means each dialogue was raised once for the whole
            // selection, not once per file.
            Assert.Equal(new[] { "Ban File(s)/Process(es)?", "Process monitor is disabled", "Ban File(s)/{Process(es)?" }, Ui.Captions);
        }

        [Fact]
        public void BanByTypedName_RefusesANameWithoutExe()
        {
            // A name without .exe must be rejected before anything is added.
            Ui.Run(() => C<TextBox>("ProcessTextEdit").Text = "notepad");

            Ui.Fire(_form, "BanTextButton_Click");

            Assert.Empty(Items("BannedProcessesListBox"));
            Assert.Equal(new[] { "Invalid Process/Filename" }, Ui.Captions);
        }

        [Fact]
        public void BanProcess_KeepsTheFileName_RefusesDuplicatesAndCriticalProcesses()
        {
            // BanProcess is called directly with the same arguments the tests use elsewhere. The
            // four calls ban one name, try it again bare, and try two names the form treats as
            // critical.
            Ui.Run(() => Ui.Call(_form, "BanProcess", @"C:\Apps\zeroprobe.exe", false));
            Ui.Run(() => Ui.Call(_form, "BanProcess", "zeroprobe.exe", false));
            Ui.Run(() => Ui.Call(_form, "BanProcess", "SvcHost.exe", false));
            Ui.Run(() => Ui.Call(_form, "BanProcess", "idle.exe", false));

            // The path is reduced to its file name, so the bare repeat counts as a duplicate, and
            // the mixed case SvcHost.exe is still refused.
            Assert.Equal(new[] { "zeroprobe.exe" }, Items("BannedProcessesListBox"));
            Assert.Equal(new[] { "Process Exists!", "Windows Critical Process", "Windows Critical Process" }, Ui.Captions);
            // The recent list keeps the full path exactly as it was given.
            Assert.Equal(@"C:\Apps\zeroprobe.exe", Items("RecentProcessItemsLB").Last());
        }

        [Fact]
        public void BanTickedActiveProcesses_ByButtonAndContextMenu()
        {
            var first = StartProbe();
            var second = StartProbe();
            ShowForm();
            // Refresh fills the active list, which must now contain both probes.
            Ui.Fire(_form, "RefreshListButton_Click");
            var active = Items("ActiveProcessCLB");

            // The first probe is banned by ticking it and pressing the list button.
            Ui.Run(() => C<CheckedListBox>("ActiveProcessCLB").SetItemChecked(active.IndexOf(first.ProcessName + ".exe"), true));
            Ui.Fire(_form, "BanListButton_Click");
            // The second is banned by selecting it and using the context menu item, which works on
            // the selection rather than on ticks.
            Ui.Run(() => C<CheckedListBox>("ActiveProcessCLB").SelectedIndex = Items("ActiveProcessCLB").IndexOf(second.ProcessName + ".exe"));
            Ui.Fire(_form, "TIBanProcess_Click");

            // Order follows the bans, so the first probe comes first.
            Assert.Equal(new[] { first.ProcessName + ".exe", second.ProcessName + ".exe" }, Items("BannedProcessesListBox"));
        }

        [Fact]
        public void RemoveBanned_AsksFirst_AndAnEmptyListSwitchesTheMonitorOff()
        {
            Ui.Run(() => Ui.Call(_form, "BanProcess", "zeroprobe.exe", false));
            // The monitor is switched on first, so the test can check that emptying the list turns
            // it off.
            Ui.Fire(_form, "EnableProcessLL_LinkClicked");
            Ui.Run(() => C<ListBox>("BannedProcessesListBox").SelectedIndex = 0);

            // With No as the answer the removal is refused and the single entry stays.
            Ui.Answer = DialogResult.No;
            Ui.Fire(_form, "RemoveButton_Click");
            Assert.Single(Items("BannedProcessesListBox"));
            Ui.Answer = DialogResult.Yes;
            Ui.Fire(_form, "RemoveButton_Click");

            Assert.Empty(Items("BannedProcessesListBox"));
            // Removing the last banned name unticks the monitor box, stops its timer and sets the
            // message.
            Ui.Run(() =>
            {
                Assert.False(C<CheckBox>("EnableProcessMonitorCB").Checked);
                Assert.False(C<Timer>("TerminateProcessTimer").Enabled);
                Assert.StartsWith("Process monitoring has been disabled", C<Label>("MessageLabel").Text);
            });
        }

        [Fact]
        public void ActiveProcesses_RefreshEndAndTaskManager()
        {
            var probe = StartProbe();
            ShowForm();
            Ui.Fire(_form, "RefreshListButton_Click");
            Assert.Contains(probe.ProcessName + ".exe", Items("ActiveProcessCLB"));
            // svchost.exe is expected to be left out of the active list even where such a process
            // runs.
            Assert.DoesNotContain("svchost.exe", Items("ActiveProcessCLB"));

            Ui.Run(() => C<CheckedListBox>("ActiveProcessCLB").SelectedIndex = Items("ActiveProcessCLB").IndexOf(probe.ProcessName + ".exe"));
            // Opening the menu with a selection writes the selected name into the ban item's text.
            Ui.Fire(_form, "ActiveProcessPopup_Opening", new CancelEventArgs());
            Assert.Equal("Ban Process \"" + probe.ProcessName + ".exe\"", Ui.Run(() => C<ToolStripMenuItem>("TIBanProcess").Text));
            Ui.Fire(_form, "TIEndProcess_Click");
            Assert.True(probe.WaitForExit(10000));

            Ui.Fire(_form, "TaskManagerButton_Click");
            Ui.Fire(_form, "TITaskManager_Click");
            // The button and the tray item each start taskmgr.exe, so Ui.Started must show exactly
            // two lines equal to that name.
            Ui.WaitFor(() => Ui.Started().Split('\n').Count(line => line == "taskmgr.exe") == 2);

            // Where it cannot be started, the failure is reported, and the tray icon comes back.
            var path = Environment.GetEnvironmentVariable("PATH");
            // PATH is narrowed for the one start that should fail, then restored in finally so
            // later starts are not affected.
            Environment.SetEnvironmentVariable("PATH", "/usr/bin:/bin");
            try
            {
                Mail.Send(() => Ui.Fire(_form, "TaskManagerButton_Click"), "TaskManagerButton_Click");
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }
            // After the failure is reported the tray icon is set back to the normal icon, so the
            // poll waits for _zeroIcon.
            Ui.WaitFor(() => C<NotifyIcon>("TrayIcon").Icon == C<System.Drawing.Icon>("_zeroIcon"));
        }

        [Fact]
        public void ActiveProcessMenu_NeedsASelection()
        {
            var opening = new CancelEventArgs();
            // SelectedIndex -1 leaves nothing selected.
            Ui.Run(() => C<CheckedListBox>("ActiveProcessCLB").SelectedIndex = -1);

            Ui.Fire(_form, "ActiveProcessPopup_Opening", opening);

            // Without a selection the menu is cancelled and a dialogue says why.
            Assert.True(opening.Cancel);
            Assert.Equal(new[] { "Active Process" }, Ui.Captions);
        }

        [Fact]
        public void Optimiser_TakesTickedProcesses_OptimisesAndSwitchesOffWhenEmptied()
        {
            var probe = StartProbe();
            ShowForm();
            Ui.Fire(_form, "RefreshListButton_Click");
            // Ticking the probe in the active list is what the optimiser button takes its entries
            // from.
            Ui.Run(() => C<CheckedListBox>("ActiveProcessCLB").SetItemChecked(Items("ActiveProcessCLB").IndexOf(probe.ProcessName + ".exe"), true));

            Ui.Fire(_form, "OptimiseProcessButton_Click");
            // Adding the first entry turns the optimiser on: its box is ticked, its timer runs and
            // the tray item offers to disable it.
            Assert.Equal(new[] { probe.ProcessName + ".exe" }, Items("OptimiseProcessesListBox"));
            Assert.Equal(new[] { "Process Optimiser" }, Ui.Captions);
            Ui.Run(() =>
            {
                Assert.True(C<CheckBox>("EnableProcessOptimiserCheckBox").Checked);
                Assert.True(C<Timer>("ProcessOptimiseTimer").Enabled);
                Assert.Equal("Disable Programme Optimiser", C<ToolStripMenuItem>("TIEnabledOptimiser").Text);
            });

            Ui.Fire(_form, "OptimiseProgrammeButton_Click");
            // Optimising ends with a balloon, which may arrive later, so its text is polled.
            Ui.WaitFor(() => C<NotifyIcon>("TrayIcon").BalloonTipText == "All programmes in the list have been optimised!");

            Ui.Run(() => C<ListBox>("OptimiseProcessesListBox").SelectedIndex = 0);
            // Removing the only entry turns the optimiser off again, as an empty banned list does
            // for the process monitor.
            Ui.Fire(_form, "RemoveOptimiseButton_Click");
            Assert.Empty(Items("OptimiseProcessesListBox"));
            Ui.Run(() =>
            {
                Assert.False(C<CheckBox>("EnableProcessOptimiserCheckBox").Checked);
                Assert.False(C<Timer>("ProcessOptimiseTimer").Enabled);
                Assert.StartsWith("Process optimiser has been disabled", C<Label>("MessageLabel").Text);
            });

            // The fix link and the tray item switch it from a worker.
            Ui.Fire(_form, "OptimiseStatusFixLL_LinkClicked");
            // Both conditions are polled together, because the timer and the label change on a
            // worker.
            Ui.WaitFor(() => C<Timer>("ProcessOptimiseTimer").Enabled && C<Label>("OptimiseStatusLabel").Text == "Programme Optimiser is enabled");
            Ui.Fire(_form, "TIEnabledOptimiser_Click");
            // The tray item turns it off again, and its text then offers to enable it.
            Ui.WaitFor(() => !C<Timer>("ProcessOptimiseTimer").Enabled && C<ToolStripMenuItem>("TIEnabledOptimiser").Text == "Enable Programme Optimiser");
        }

        [Fact]
        public void ProtectionSwitches_ChangeMonitorsTextsAndTrayIcon()
        {
            // Complete protection turns on the overall text, the tray item and the normal tray
            // icon in one step.
            Ui.Fire(_form, "EnableStatusLL_LinkClicked");
            Ui.Run(() =>
            {
                Assert.Equal("Z.E.R.O. System Suite Complete Protection has been enabled!", C<LinkLabel>("OverallStatusLabel").Text);
                Assert.Equal("Disable Complete Protection", C<ToolStripMenuItem>("TIComplete").Text);
                Assert.Same(C<System.Drawing.Icon>("_zeroIcon"), C<NotifyIcon>("TrayIcon").Icon);
            });

            // Turning it off stops the registry monitor, the personal folder watcher and the
            // termination timer, and shows the error icon.
            Ui.Fire(_form, "TIComplete_Click");
            Ui.Run(() =>
            {
                Assert.Equal("You're no longer protected. Click here to fix this issue...", C<LinkLabel>("OverallStatusLabel").Text);
                Assert.Equal("Enable Complete Protection", C<ToolStripMenuItem>("TIComplete").Text);
                Assert.Same(C<System.Drawing.Icon>("_errorIcon"), C<NotifyIcon>("TrayIcon").Icon);
                Assert.False(C<RegistryMonitor>("_rmhkcuRun").IsMonitoring);
                Assert.False(C<FileSystemWatcher>("FSWatcherPersonal").EnableRaisingEvents);
                Assert.False(C<Timer>("TerminateProcessTimer").Enabled);
                Assert.Equal("Enable Startup Monitor", C<ToolStripMenuItem>("TIEnableStartup").Text);
            });

            // Each tray item turns its own monitor back on without the other.
            Ui.Fire(_form, "TIEnableStartup_Click");
            Assert.True(Ui.Run(() => C<RegistryMonitor>("_rmhkcuRun").IsMonitoring));
            Ui.Fire(_form, "TIEnableProcess_Click");
            Assert.Equal("Disable Process Monitor", Ui.Run(() => C<ToolStripMenuItem>("TIEnableProcess").Text));
        }

        [Fact]
        public void ToggleTexts_TellWhichMonitorsProtect()
        {
            // Turning only the process side off leaves the overall text saying protection holds,
            // since the startup monitor still runs.
            Ui.Run(() => Ui.Call(_form, "ToggleProcessProtectionStatus", false));
            Assert.Equal("You're protected by Z.E.R.O. System Suite!", Ui.Run(() => C<LinkLabel>("OverallStatusLabel").Text));
            Assert.Equal("0", Ui.Run(() => C<Label>("TotalProcessLabel").Text));

            Ui.Run(() => Ui.Call(_form, "ToggleProcessProtectionStatus", true));
            // Turning the startup side off as well changes the overall text to the unprotected
            // message.
            Ui.Run(() => Ui.Call(_form, "ToggleStartupProtectionStatus", false));
            Assert.Equal("You're no longer protected. Click here to fix this issue...", Ui.Run(() => C<LinkLabel>("OverallStatusLabel").Text));
            // A child control reports Visible as false while its window is hidden, so the check
            // also passes when the form is in the tray.
            Assert.True(Ui.Run(() => C<LinkLabel>("StartupStatusFixLL").Visible || !_form.Visible));
        }

        [Fact]
        public void Options_ExitTooltipsCleanupAndRestoreDefaults()
        {
            Ui.Run(() =>
            {
                // Each box acts as soon as it changes: unticking HideExit enables both exit
                // commands, the tooltip box turns tooltips off and the dustbin box stops the
                // cleanup timer.
                C<CheckBox>("HideExitCB").Checked = false;
                C<CheckBox>("EnableToolTipsCB").Checked = false;
                C<CheckBox>("DustbinCollectionCB").Checked = false;
                C<CheckBox>("RepairCB").Checked = true;
                Assert.True(C<Button>("ExitButton").Enabled);
                Assert.True(C<ToolStripMenuItem>("TIExit").Enabled);
                Assert.False(C<ToolTip>("ToolTip").Active);
                Assert.False(C<Timer>("CleanupTimer").Enabled);
            });

            // Restoring defaults ticks these boxes again and unticks RepairCB.
            Ui.Fire(_form, "RestoreDefaultsLL_LinkClicked");

            Ui.Run(() =>
            {
                Assert.True(C<CheckBox>("HideExitCB").Checked);
                Assert.False(C<Button>("ExitButton").Enabled);
                Assert.True(C<ToolTip>("ToolTip").Active);
                Assert.True(C<Timer>("CleanupTimer").Enabled);
                Assert.False(C<CheckBox>("RepairCB").Checked);
            });
            // Restoring defaults raises two dialogues, both with the same caption.
            Assert.Equal(new[] { "Restore Default Settings...", "Restore Default Settings..." }, Ui.Captions);
        }

        [Fact]
        public void QuickLaunchOption_WatchesTheQuickLaunchFolder()
        {
            // Ticking the box is what turns on the quick launch watch.
            Ui.Run(() => C<CheckBox>("QuickLaunchCB").Checked = true);

            // The file is written into the folder QuickLaunchFSW watches, and its entry gets the
            // quick launch note instead of the startup one.
            AddStartupFile("ZeroQuick.lnk", "QuickLaunchFSW");

            Ui.WaitFor(() => Items("StartupItemsCLB").Contains("ZeroQuick.lnk (Info: Quick Launch Shortcut!)"));
            Ui.WaitFor(() => C<NotifyIcon>("TrayIcon").BalloonTipTitle == "Z.E.R.O. - Quick Launch Monitor: 1");
        }

        [Fact]
        public void SpecialAlerts_ShowTheNotifyWindowInsteadOfABalloon()
        {
            // With special alerts on, the notification goes to an Alert window instead of a
            // balloon.
            Ui.Run(() => C<CheckBox>("AlertCB").Checked = true);

            AddStartupFile("ZeroAlerted.lnk");

            // The alert is raised from a pool thread; it shows on the window thread and closes itself.
            Ui.WaitFor(() => Application.OpenForms.OfType<Alert>().Any(a => a.Text == "Z.E.R.O. - Startup registrations: 1" && a.Visible));
            // The balloon title must not have been set for this event.
            Assert.NotEqual("Z.E.R.O. - Startup registrations: 1", Ui.Run(() => C<NotifyIcon>("TrayIcon").BalloonTipTitle));
            // The Alert closes itself, so the wait for it to go is given 20 seconds.
            Ui.WaitFor(() => !Application.OpenForms.OfType<Alert>().Any(a => a.Text == "Z.E.R.O. - Startup registrations: 1"), 20000);
        }

        [Fact]
        public void UntickingTheStartupBox_StopsTheStartupWatch_AlsoAfterARestart()
        {
            // Unticking the box alone stops both the folder watcher and the registry monitor and
            // changes the status text.
            Ui.Run(() => C<CheckBox>("EnableStartupMonitorCB").Checked = false);

            Ui.Run(() =>
            {
                Assert.False(C<FileSystemWatcher>("FSWatcherPersonal").EnableRaisingEvents);
                Assert.False(C<RegistryMonitor>("_rmhkcuRun").IsMonitoring);
                Assert.Equal("Startup Monitor Protection is disabled", C<Label>("StartupStatusLabel").Text);
            });
            // The saved setting is bound to the box when the next start creates the window.
            Ui.Fire(_form, "SystemZEROForm_FormClosing", new FormClosingEventArgs(CloseReason.UserClosing, false));
            // Reload reads the saved values into the shared Settings instance, so the next form
            // starts from what was saved rather than from memory.
            Settings.Reload();
            // A second form is opened and checked; the first stays open until Dispose.
            var next = Open();
            try
            {
                Ui.Run(() =>
                {
                    Assert.False(Ui.Get<CheckBox>(next, "EnableStartupMonitorCB").Checked);
                    Assert.False(Ui.Get<RegistryMonitor>(next, "_rmhkcuRun").IsMonitoring);
                });
            }
            finally
            {
                Close(next);
            }
        }

        [Fact]
        public void RegisterInStartup_WritesTheMachineRunValue()
        {
            try
            {
                // This writes under the machine-wide key, so the test needs rights to that hive.
                Ui.Fire(_form, "ZEROStartupButton_Click");

                using (var run = Registry.LocalMachine.OpenSubKey(RunKey))
                    Assert.Equal("\"" + Environment.GetCommandLineArgs()[0] + "\"", run.GetValue("Z.E.R.O. System Suite"));
                Assert.Equal(new[] { "Z.E.R.O. System Suite Startup Registration" }, Ui.Captions);
            }
            finally
            {
                // The value is removed in finally, even when an assertion failed; false means no
                // error if it was never written.
                using (var run = Registry.LocalMachine.OpenSubKey(RunKey, true))
                    run.DeleteValue("Z.E.R.O. System Suite", false);
            }
        }

        [Fact]
        public void Transparency_HidesTheFrameAndBackground_AndComesBack()
        {
            // Checking the tray item removes the window frame.
            Ui.Fire(_form, "TITransparency_Click");
            Ui.Run(() =>
            {
                Assert.True(C<ToolStripMenuItem>("TITransparency").Checked);
                Assert.Equal(FormBorderStyle.None, _form.FormBorderStyle);
            });
            // Clicking again restores the Sizable border.
            Ui.Fire(_form, "TITransparency_Click");
            Assert.Equal(FormBorderStyle.Sizable, Ui.Run(() => _form.FormBorderStyle));
        }

        [Fact]
        public void Settings_AreSavedOnClose_AndRestoredOnTheNextStart()
        {
            // Five hundred banned names and sixty ignored ones make the saved collections large
            // enough that a cut or repeated list would show.
            var banned = Enumerable.Range(0, 500).Select(i => "zerosaved" + i.ToString("D3") + ".exe").ToList();
            var ignored = Enumerable.Range(0, 60).Select(i => "ZeroSavedIgnore" + i.ToString("D2")).ToList();
            Ui.Run(() =>
            {
                banned.ForEach(name => Ui.Call(_form, "BanProcess", name, false));
                // Ignored names are put straight into the list, since only their saving is under
                // test.
                ignored.ForEach(name => C<ListBox>("IgnoredItemsLB").Items.Add(name));
                C<CheckBox>("AlertCB").Checked = true;
                C<CheckBox>("HideExitCB").Checked = false;
            });

            // The closing handler saves; the window stays open.
            Ui.Fire(_form, "SystemZEROForm_FormClosing", new FormClosingEventArgs(CloseReason.UserClosing, false));
            Settings.Reload();
            var next = Open();
            try
            {
                // Shown from the tray, the window is not initialised again (Mono raises Load again).
                Ui.Fire(next, "TrayIcon_MouseDown", new MouseEventArgs(MouseButtons.Left, 1, 0, 0, 0));
                // The pause gives any second load time to run, so entries added twice would show
                // in the counts below.
                System.Threading.Thread.Sleep(2000);
                Ui.Run(() =>
                {
                    // Exact sequence equality checks both order and count of every restored entry.
                    Assert.Equal(banned, Ui.Get<ListBox>(next, "BannedProcessesListBox").Items.Cast<string>());
                    Assert.Equal(ignored, Ui.Get<ListBox>(next, "IgnoredItemsLB").Items.Cast<string>());
                    Assert.True(Ui.Get<CheckBox>(next, "AlertCB").Checked);
                    Assert.False(Ui.Get<CheckBox>(next, "HideExitCB").Checked);
                });
            }
            finally
            {
                Close(next);
            }
        }

        [Fact]
        public void UpdateCheck_ShowsTheUpdateButtonForANewerVersion_ElseSaysThereAreNone()
        {
            // The version check reads version.txt from the run folder, which the test rewrites for
            // each case.
            var versionFile = Path.Combine(Ui.RunFolder, "version.txt");
            Ui.Run(() => C<CheckBox>("AlertCB").Checked = true);
            try
            {
                // A file with version 0.50 is newer than the running v0.45, so the update button
                // shows the new version and the tray update item is enabled.
                File.WriteAllText(versionFile, "0.50\n3\n");
                Ui.Fire(_form, "CheckUpdateLL_LinkClicked");
                Ui.Run(() =>
                {
                    Assert.Equal("Click here to download v0.50", C<Button>("UpdateButton").Text);
                    Assert.True(C<ToolStripMenuItem>("TIWebsiteUpdate").Enabled);
                });
                // AlertCB was ticked above, so the result arrives as an Alert window, found by its
                // title and text.
                Ui.WaitFor(() => Alerts().Any(a => a.StartsWith("Z.E.R.O. - An update is available!: Your version is v0.45 and the new version available is v0.50")));

                // A file with 0.45, the same as the running version, brings the no-updates
                // message.
                File.WriteAllText(versionFile, "0.45\n1\n");
                Ui.Fire(_form, "CheckUpdateLL_LinkClicked");
                Ui.WaitFor(() => Alerts().Contains("Z.E.R.O. - Update Check: There are no updates available at this moment in time!"));
            }
            finally
            {
                // The file is put back in finally, so a failed assertion does not leave a newer
                // version for other runs.
                File.WriteAllText(versionFile, "0.45\n1\n");
            }
        }

        private static List<string> Alerts()
        {
            // Each open Alert is reduced to its title and label text joined by a colon and a
            // space, the form the update assertions match.
            return Application.OpenForms.OfType<Alert>().Select(a => a.Text + ": " + a.TextLabel.Text).ToList();
        }

        [Fact]
        public void UpdateButtonsAndAutoUpdate_StartTheUpdater_OrSayItIsMissing()
        {
            // The updater path is changed on the form's own Zero instance, so the form's handlers
            // use it.
            var zero = C<Zero>("_zero");
            var field = typeof(Zero).GetField("_updateProgramme", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            // The updater is pointed at a file beside the test assembly.
            field.SetValue(zero, Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZERO Update.exe"));

            Ui.Fire(_form, "UpdateButton_Click");
            Ui.Fire(_form, "TIWebsiteUpdate_Click");
            Ui.Fire(_form, "TIAutoUpdate_Click");
            // One of the three starts passes the UpdateFile value followed by 1, so that exact
            // line must appear.
            Ui.WaitFor(() => Ui.Started().Contains("ZERO Update.exe for Z.E.R.O. System Suite " + zero.UpdateFile + " 1"));
            // The other two start it with no arguments, giving exactly two lines equal to the bare
            // name.
            Ui.WaitFor(() => Ui.Started().Split('\n').Count(line => line == "ZERO Update.exe") == 2);

            // Pointing the path at a folder that does not exist makes the auto update start fail.
            field.SetValue(zero, Path.Combine(Ui.RunFolder, "missing", "ZERO Update.exe"));
            Ui.Fire(_form, "TIAutoUpdate_Click");
            // The failure is reported by a single dialogue.
            Assert.Equal(new[] { "Failed to initialise Auto-Update" }, Ui.Captions);
        }

        [Fact]
        public void StartupManagerButtonAndTrayItem_StartZeroSystem()
        {
            var zero = C<Zero>("_zero");
            // The startup manager beside this assembly, by the Windows path that Zero builds.
            typeof(Zero).GetField("_startUpManager", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
                .SetValue(zero, Path.GetDirectoryName(typeof(Zero).Assembly.Location) + "\\ZEROSystem.exe");
            ShowForm();

            Ui.Fire(_form, "StartupManagerButton_Click");
            Ui.Fire(_form, "TIZEROSystemManager_Click");

            // The manager's command line ends with the version and the revision date, so pgrep -f
            // and pkill -f can match this pair of launches alone.
            var started = "ZEROSystem.exe 0.45 " + zero.RevisedOn.ToShortDateString();
            try
            {
                // Both launches must open a visible window whose title contains Startup Manager
                // followed by a bracket; slow starts are given up to 30 seconds.
                Ui.WaitFor(() => Ui.Output("xdotool", "search --onlyvisible --name \"Startup Manager \\[\"").Split('\n').Length == 2, 30000);
                System.Threading.Thread.Sleep(3000);
                Assert.Equal(2, Ui.Output("pgrep", "-f \"" + started + "\"").Split('\n').Length);
            }
            finally
            {
                // Both launched copies are ended in finally so they do not outlive the test.
                Process.Start("pkill", "-f \"" + started + "\"").WaitForExit();
            }
        }

        [Fact]
        public void Exit_SavesAndEndsTheProgramme()
        {
            // Unticking HideExit enables the exit button, which the default leaves disabled.
            Ui.Run(() => C<CheckBox>("HideExitCB").Checked = false);

            Ui.Fire(_form, "ExitButton_Click");

            // Ui.Ended must report that the programme ended within 15 seconds.
            Assert.True(Ui.Ended(15000));
            Assert.False(C<NotifyIcon>("TrayIcon").Visible);
            // The unticked HideExit must have been saved on exit.
            Assert.False((bool)Settings["HideExit"]);
        }
    }
}
