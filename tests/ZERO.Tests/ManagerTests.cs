using System;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using Xunit;
using ZEROSystem;

namespace ZERO.Tests
{
    /// <summary>ZEROSystem's jobs, each through a ZeroSystemForm started as Program starts it.</summary>
    public class ManagerTests : IDisposable
    {
        private const string RunKey = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        private readonly ZeroSystemForm _form;

        public ManagerTests()
        {
            Ui.Answer = DialogResult.Yes;
            Ui.Captions.Clear();
            Ui.ForgetStarted();
            Ui.FillDialog = null;
            // The probe is written before the form starts, so the first listing of HKCU Run
            // already holds it.
            SetProbe();
            ReopenKeys();
            _form = Ui.Run(() =>
            {
                var started = new ZeroSystemForm();
                started.Show();
                return started;
            });
            // The title suffix, such as "[Administrator]", and the probe row appear only after the
            // form is shown, so the test waits for both.
            Ui.WaitFor(() => _form.Text.EndsWith("]") && Names("HKCURunGrid").Contains("ZeroManagerProbe"));
            Select("ZeroManagerProbe");
        }

        public void Dispose()
        {
            Ui.FillDialog = null;
            Ui.Run(() => _form.Dispose());
            // Only values starting with "Zero" and the unnamed default written by a test are
            // removed; the other Run entries stay.
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey, true))
                foreach (var name in run.GetValueNames().Where(n => n.StartsWith("Zero") || n.Length == 0))
                    run.DeleteValue(name);
        }

        /// <summary>
        /// The form keeps its keys in static fields, opened once a process; each test opens them
        /// anew, as the programme does when it starts.
        /// </summary>
        private static void ReopenKeys()
        {
            foreach (var field in typeof(ZeroSystemForm).GetFields(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)
                .Where(f => f.FieldType == typeof(RegistryKey)))
            {
                var key = (RegistryKey)field.GetValue(null);
                if (key == null)
                    continue;
                // Only HKLM is told apart; every other key is reopened under HKCU.
                // "HKEY_CURRENT_USER\SOFTWARE\X" gives the subkey path "SOFTWARE\X", and
                // OpenSubKey with one argument opens it read-only.
                var hive = key.Name.StartsWith("HKEY_LOCAL_MACHINE") ? Registry.LocalMachine : Registry.CurrentUser;
                field.SetValue(null, hive.OpenSubKey(key.Name.Substring(key.Name.IndexOf('\\') + 1)));
            }
        }

        internal static void SetProbe()
        {
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey, true))
                run.SetValue("ZeroManagerProbe", "/bin/true");
        }

        private T C<T>(string name)
        {
            return Ui.Get<T>(_form, name);
        }

        private string[] Names(string grid)
        {
            // The new-row placeholder and rows without cells are skipped; cell 0 holds the name
            // and cell 1 the path.
            return Ui.Run(() => C<DataGridView>(grid).Rows.Cast<DataGridViewRow>()
                .Where(r => !r.IsNewRow && r.Cells.Count > 0).Select(r => r.Cells[0].Value as string).ToArray());
        }

        /// <summary>
        /// Opens the HKCU Run tab and selects the row of the named value, found and selected in one
        /// step on the window thread, since the grid may be filled anew in between.
        /// </summary>
        private void Select(string name)
        {
            Ui.Run(() => C<TabControl>("TabControl").SelectedTab = C<TabPage>("HKCURunTab"));
            // Setting SelectedTab in code is not a click, so the tab's click handler is fired here
            // as a user's click would fire it.
            Ui.Fire(_form, "TabControl_Click");
            Ui.WaitFor(() =>
            {
                var grid = C<DataGridView>("HKCURunGrid");
                var row = grid.Rows.Cast<DataGridViewRow>().FirstOrDefault(r => r.Cells.Count > 0 && (r.Cells[0].Value as string) == name);
                if (row != null)
                    grid.CurrentCell = row.Cells[0];
                return row != null;
            });
        }

        private static object Value(string name)
        {
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey))
                return run.GetValue(name);
        }

        [Fact]
        public void Start_ShowsATabPerExistingKeyWithNameAndPathRows()
        {
            Ui.Run(() =>
            {
                var tabs = C<TabControl>("TabControl").TabPages;
                Assert.Contains(C<TabPage>("HKCURunTab"), tabs.Cast<TabPage>());
                Assert.Contains(C<TabPage>("HKLMRunTab"), tabs.Cast<TabPage>());
                Assert.DoesNotContain(C<TabPage>("HKLMRunServicesTab"), tabs.Cast<TabPage>());
                Assert.DoesNotContain(C<TabPage>("ProcessesTab"), tabs.Cast<TabPage>());
                var grid = C<DataGridView>("HKCURunGrid");
                Assert.Equal(new[] { "Name", "Path" }, grid.Columns.Cast<DataGridViewColumn>().Select(c => c.HeaderText));
                Assert.Equal("/bin/true", grid.Rows.Cast<DataGridViewRow>().First(r => (r.Cells[0].Value as string) == "ZeroManagerProbe").Cells[1].Value);
                Assert.EndsWith("Startup Manager [Administrator]", _form.Text);
                Assert.Equal(0, C<ZEROShared.VistaApi.Margins>("_margins").Top);
            });
        }

        [Fact]
        public void RegToGrid_SkipsTheUnnamedDefaultValue()
        {
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey, true))
                run.SetValue(string.Empty, "/bin/default");

            // RegToGrid is called directly with the key the form holds, so the listing is read as
            // the form reads it.
            var view = (DataView)Ui.Call(_form, "RegToGrid", "Probe", C<RegistryKey>("HkcuRunKey"), C<TabPage>("HKCURunTab"));

            var names = view.Cast<DataRowView>().Select(r => (string)r["Name"]).ToList();
            Assert.Contains("ZeroManagerProbe", names);
            Assert.DoesNotContain(string.Empty, names);
        }

        [Fact]
        public void Add_WritesTheSubFormEntryToTheKeyInView()
        {
            Ui.FillDialog = dialog =>
            {
                ((SubForm)dialog).NameEdit.Text = "ZeroAdded";
                ((SubForm)dialog).FileButtonEdit.Text = "/bin/echo added";
            };

            Ui.Fire(_form, "RPAdd_Click");

            Assert.Equal("/bin/echo added", Value("ZeroAdded"));
            // Mono may leave the form's key unusable after a write through another handle, so the
            // grid is read through keys opened anew, as at the next start.
            ReopenKeys();
            Select("ZeroAdded");
        }

        [Fact]
        public void Edit_RenamesAndRepointsTheSelectedEntry()
        {
            string shownName = null, shownPath = null;
            Ui.FillDialog = dialog =>
            {
                var sub = (SubForm)dialog;
                shownName = sub.NameEdit.Text;
                shownPath = sub.FileButtonEdit.Text;
                sub.NameEdit.Text = "ZeroEdited";
                sub.FileButtonEdit.Text = "/bin/echo edited";
            };

            Ui.Fire(_form, "RPEdit_Click");

            Assert.Equal("ZeroManagerProbe", shownName);
            Assert.Equal("/bin/true", shownPath);
            // Renaming removes the old value rather than leaving both.
            Assert.Null(Value("ZeroManagerProbe"));
            Assert.Equal("/bin/echo edited", Value("ZeroEdited"));
            ReopenKeys();
            Select("ZeroEdited");
        }

        [Fact]
        public void Delete_RemovesTheSelectedEntryOnlyAfterConfirmation()
        {
            // With the answer No the value must stay; only Yes deletes it.
            Ui.Answer = DialogResult.No;
            Ui.Fire(_form, "RPDelete_Click");
            Assert.Equal("/bin/true", Value("ZeroManagerProbe"));

            Ui.Answer = DialogResult.Yes;
            Ui.Fire(_form, "RPDelete_Click");

            Assert.Null(Value("ZeroManagerProbe"));
            Ui.WaitFor(() => !Names("HKCURunGrid").Contains("ZeroManagerProbe"));
        }

        [Fact]
        public void Delete_OfAValueAlreadyGone_IsReportedNotThrown()
        {
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey, true))
                run.DeleteValue("ZeroManagerProbe");

            // The value is already gone, so the delete fails. The test passes only if that failure
            // ends in a report with this subject, not in an exception out of the handler.
            var report = Mail.Send(() => Ui.Fire(_form, "RPDelete_Click"), "RPDelete_Click");

            Assert.Contains("Subject: Z.E.R.O. System Suite Start up Manager v0.45", report);
        }

        [Fact]
        public void Check_TellsShortcutEntriesFromRegistryEntries()
        {
            Ui.Run(() => C<TabControl>("TabControl").SelectedTab = C<TabPage>("StartupCommonTab"));
            Assert.Equal("shortcut", Ui.Run(() => Ui.Call(_form, "Check", true)));
            Ui.Run(() => C<TabControl>("TabControl").SelectedTab = C<TabPage>("HKCURunTab"));
            Assert.Equal("registry", Ui.Run(() => Ui.Call(_form, "Check", true)));

            Ui.Run(() => C<TabControl>("TabControl").SelectedTab = C<TabPage>("WindowsServiceTab"));
            Ui.Fire(_form, "TabControl_Click");
            // A tab that is neither a shortcut nor a registry tab gives null and the single
            // caption "Invalid Choice".
            Assert.Null(Ui.Run(() => Ui.Call(_form, "Check", false)));
            Assert.Equal(new[] { "Invalid Choice" }, Ui.Captions);
        }

        [Fact]
        public void RowMenu_OnAnEmptyGrid_DisablesEveryRowAction()
        {
            Ui.Fire(_form, "Grid_Click");
            Assert.True(Ui.Run(() => C<ToolStripMenuItem>("RPBingName").Enabled));

            // This assumes HKCU RunOnce is empty, which leaves no row to act on.
            Ui.Run(() => C<TabControl>("TabControl").SelectedTab = C<TabPage>("HKCURunOnceTab"));
            Ui.Fire(_form, "TabControl_Click");
            Ui.Fire(_form, "Grid_Click");

            Ui.Run(() =>
            {
                foreach (var item in new[] { "RPDelete", "RPEdit", "RPRun", "RPBingName", "RPBingPath" })
                    Assert.False(C<ToolStripMenuItem>(item).Enabled, item);
                Assert.Equal("Bing the selected item by path: Current selection is empty!", C<ToolStripMenuItem>("RPBingPath").Text);
            });
        }

        [Fact]
        public void Execute_RunsTheSelectedPath()
        {
            var marker = Path.Combine(Ui.RunFolder, "executed");
            var script = Path.Combine(Ui.RunFolder, "zexec.sh");
            File.Delete(marker);
            File.WriteAllText(script, "#!/bin/sh\ntouch '" + marker + "'\n");
            // The script is run directly by its path, so it needs the execute bit and its shebang
            // line.
            Process.Start("chmod", "+x " + script).WaitForExit();
            using (var run = Registry.CurrentUser.OpenSubKey(RunKey, true))
                run.SetValue("ZeroExecute", script);
            Select("ZeroExecute");

            Ui.Fire(_form, "RPRun_Click");

            Ui.WaitFor(() => File.Exists(marker));
        }

        [Fact]
        public void SearchItemsAndCopyrightLink_OpenTheBrowser()
        {

            Ui.Fire(_form, "RPBingName_Click");
            Ui.Fire(_form, "RPBingPath_Click");
            Ui.Fire(_form, "CopyrightLinkLabel_LinkClicked");

            // The path query is expected URL-encoded: "/bin/true" becomes "%2Fbin%2Ftrue".
            Ui.WaitFor(() => Ui.Started().Contains("xdg-open http://www.bing.com/search?q=ZeroManagerProbe")
                && Ui.Started().Contains("xdg-open http://www.bing.com/search?q=%2Fbin%2Ftrue")
                && Ui.Started().Contains("xdg-open http://www.suite-home.example/"));
        }

        [Fact]
        public void Services_ConsoleStarts_AndAFailedListingIsReported()
        {
            Ui.Fire(_form, "WinServButton_Click");
            // The output is split on newlines, so a whole line must equal "services.msc" rather
            // than merely contain it.
            Ui.WaitFor(() => Ui.Started().Split('\n').Contains("services.msc"));

            Mail.Send(() => Ui.Fire(_form, "GetServicesButton_Click"), "DisplayServices");

            Assert.True(Ui.Run(() => C<ContextMenuStrip>("ServicePopup").Enabled));
            // With no service listed, Start and Stop have nothing to act on.
            Ui.Fire(_form, "StartButton_Click");
            Ui.Fire(_form, "StopButton_Click");
        }

        [Fact]
        public void Exit_ClosesTheStartedProgramme()
        {
            using (var manager = Process.Start(new ProcessStartInfo(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ZEROSystem.exe")) { UseShellExecute = false }))
            {
                var window = Ui.Output("xdotool", "search --sync --onlyvisible --name \"Startup Manager\"").Split('\n')[0];
                // The button's place is read from the test's own form, relying on the started
                // programme laying out alike.
                var exit = Ui.Run(() => C<Button>("ExitButton").Bounds);
                System.Threading.Thread.Sleep(2000);

                // Coordinates are relative to the window: a button at (10, 20) of size 80×24 is
                // clicked at its centre, (50, 32).
                Ui.Output("xdotool", "mousemove --window " + window + " " + (exit.X + exit.Width / 2) + " " + (exit.Y + exit.Height / 2) + " click 1");

                Assert.True(manager.WaitForExit(20000));
            }
        }
    }
}
