/*
 * Runs the main monitor window's actions: it keeps a list of banned executable names, a list of
 * running processes and a list of startup entries the user can remove. Banning always goes through
 * BanProcess, which is fed from a typed filename, from checked rows of the running-process list,
 * or from files picked in the open dialog. ApplyChangesButton_Click pairs each unchecked startup
 * row with the same index in _keyArray, deletes the registry value or file that entry names, and
 * then retakes snapshots of the watched startup keys. Most tray menu items forward to form buttons
 * through PerformClick, so the button handlers hold the logic. On closing, control states and list
 * contents are copied into application settings, which are saved even if copying fails, and the
 * open registry keys are closed.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using System.Diagnostics;
using System.IO;
using RegistryUtils;
using ZEROShared;
using Process = System.Diagnostics.Process;

namespace SystemZERO
{
    public partial class SystemZeroForm : Form
    {

        /// <summary>
        /// Removes the highlighted banned name after a Yes answer. If the box was checked and the
        /// banned list is empty afterwards, unchecking EnableProcessMonitorCB raises its
        /// CheckedChanged handler, which turns process protection off.
        /// </summary>
        private void RemoveButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (BannedProcessesListBox.SelectedItem != null)
                {
                    DialogResult confirm = MessageBox.Show("Are you sure want to remove the suspended process \"" +
                                                           BannedProcessesListBox.SelectedItem + "\"?",
                        @"Remove Suspended Process", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (confirm == DialogResult.Yes)
                    {
                        // Removing by SelectedIndex deletes exactly the highlighted row.
                        BannedProcessesListBox.Items.RemoveAt(BannedProcessesListBox.SelectedIndex);
                    }
                }
                else
                {
                    MessageBox.Show(@"Select an entry first before clicking remove suspended process",
                        @"Remove Suspended Process",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
            }
            catch (Exception ex)
            {
                // ErrorReport runs through Task.Run, off the UI thread, so the window keeps
                // responding while the report is made. The user still gets the warning box below.
                Task.Run(() =>
                {
                    ErrorReport(@"ZERO SYSTEM MONITOR remove suspended process report", ex);
                });
                MessageBox.Show(@"Select an entry first before clicking remove suspended process",
                    @"Remove Suspended Process",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
            // This check sits outside the try, so it runs in every case: after a removal, after a
            // No answer, after no selection and after a failure.
            if (BannedProcessesListBox.Items.Count < 1)
            {
                EnableProcessMonitorCB.Checked = false;
                MessageLabel.Text =
                    @"Process monitoring has been disabled because the suspended process list has no banned processes!";
            }
        }

        /// <summary>
        /// The ".exe" test uses String.EndsWith with a string argument, which is case-sensitive, so
        /// "APP.EXE" is refused. Passing true lets BanProcess offer to turn the process monitor on.
        /// </summary>
        private void BanTextButton_Click(object sender, EventArgs e)
        {
            if (ProcessTextEdit.Text.EndsWith(".exe"))
            {
                DialogResult answer = MessageBox.Show(@"Are you sure you want to ban this process?",
                    @"Ban Process By Filename",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);
                if (answer == DialogResult.Yes)
                {
                    BanProcess(ProcessTextEdit.Text, true);
                    // The box is cleared only after a Yes answer, so a declined entry stays for
                    // editing. It is also cleared when BanProcess refused the name as a duplicate
                    // or a critical process.
                    ProcessTextEdit.ResetText();
                }
            }
            else
            {
                MessageBox.Show(@"The process or filename is invalid!",
                    @"Invalid Process/Filename",
                    MessageBoxButtons.OK,
                    MessageBoxIcon.Warning);
            }
        }

        /// <summary>
        /// Bans every checked row of the running-process list, unchecks each one as it goes, and
        /// then rebuilds the list.
        /// </summary>
        private void BanListButton_Click(object sender, EventArgs e)
        {
            int bannedCount = 0;
            for (int i = 0; i <= (ActiveProcessCLB.Items.Count - 1); i++)
            {
                if (ActiveProcessCLB.GetItemCheckState(i) == CheckState.Checked)
                {
                    bannedCount++;
                    // askToEnable is true only for the last checked item, because each item is
                    // unchecked after it is banned and CheckedIndices shrinks. With 3 checked
                    // items: bannedCount 1 vs 3, then 2 vs 2, then 3 vs 1. So only the third ban
                    // offers to enable the process monitor, and the user gets at most one prompt
                    // per batch.
                    BanProcess(ActiveProcessCLB.Items[i].ToString(), (bannedCount > ActiveProcessCLB.CheckedIndices.Count));
                    // Unchecking before the next row is read keeps the CheckedIndices count in
                    // step with the comparison above.
                    ActiveProcessCLB.SetItemChecked(i, false);
                }
            }
            // The rebuilt list comes from the live process table, so names of processes that have
            // exited drop out.
            RefreshListButton.PerformClick();
        }

        /// <summary>
        /// Any change of the box goes through here, including changes made in code by
        /// RemoveButton_Click and BanProcess, because setting Checked raises CheckedChanged when
        /// the value changes.
        /// </summary>
        private void EnableProcessMonitorCB_CheckedChanged(object sender, EventArgs e)
        {
            ToggleProcessProtectionStatus(EnableProcessMonitorCB.Checked);
        }

        /// <summary>
        /// Any change of the startup monitor box, whether made by the user or in code, toggles
        /// startup protection to match.
        /// </summary>
        private void EnableStartupMonitorCB_CheckedChanged(object sender, EventArgs e)
        {
            ToggleStartupProtectionStatus(EnableStartupMonitorCB.Checked);
        }

        /// <summary>
        /// Rebuilds the running-process list from Process.GetProcesses. ".exe" is appended so that
        /// the rows match the form of the names in the banned list. One row is added per process,
        /// so several instances of a program give several identical rows.
        /// </summary>
        private void RefreshListButton_Click(object sender, EventArgs e)
        {
            // Clearing first also drops every check mark, so a refresh never carries old
            // selections over to new rows.
            ActiveProcessCLB.Items.Clear();
            Process[] processlist = Process.GetProcesses();
            Array.ForEach(processlist, item =>
            {
                string name;
                // A process that ends while the list is read has no name left; it is left out.
                try { name = item.ProcessName + ".exe"; }
                catch (InvalidOperationException) { return; }
                // These are the same two names that BanProcess refuses. The comparison ignores
                // case, so "SVCHOST.exe" is left out too.
                if (!name.Equals("svchost.exe", StringComparison.CurrentCultureIgnoreCase) &&
                    !name.Equals("Idle.exe", StringComparison.CurrentCultureIgnoreCase))
                {
                    ActiveProcessCLB.Items.Add(name, false);
                }
            });
        }

        /// <summary>
        /// Asks once for the whole selection and then bans each chosen file. Each file is banned
        /// with askToEnable true, so while the monitor stays off a No answer to the enable prompt
        /// is asked again for the next file.
        /// </summary>
        private void BrowseButton_Click(object sender, EventArgs e)
        {
            if (OpenDialogue.ShowDialog() != DialogResult.Cancel)
            {
                DialogResult answer = MessageBox.Show(@"Are you sure want to ban all the selected files?",
                    @"Ban File(s)/Process(es)?",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question);
                if (answer == DialogResult.Yes)
                {
                    // FileNames holds full paths. BanProcess reduces each one to the part after
                    // its last backslash.
                    OpenDialogue.FileNames.Cast<string>().ToList().ForEach(filename =>
                    {
                        if (filename.Length > 0)
                        {
                            BanProcess(filename, true);
                        }
                    });
                    // The success box is shown after the loop even if some files were refused as
                    // duplicates or critical names.
                    MessageBox.Show(@"The files/processes have been banned from running!",
                        @"Ban File(s)/{Process(es)?",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }
        }

        /// <summary>
        /// Reduces a path to the text after its last backslash and adds that name to the banned
        /// list unless it is svchost or idle or is already listed. It then offers to enable the
        /// monitor if asked to. For example, "C:\Tools\app.exe" gives "app.exe", and "app.exe" is
        /// used as it is. Any exception is reported off the UI thread.
        /// </summary>
        private void BanProcess(string processName, bool askToEnable)
        {
            try
            {
                string bannedName = processName.Contains(@"\")
                    ? processName.Substring(processName.LastIndexOf(@"\", StringComparison.Ordinal) + 1)
                    : processName;
                // Items.IndexOf matches items by their own equality, which is ordinal and
                // case-sensitive for strings, so "App.exe" and "app.exe" count as different names.
                int index = BannedProcessesListBox.Items.IndexOf(bannedName);
                // A full path to a critical process is refused as well, since the folder is
                // stripped before this test and the test ignores case.
                if ((!bannedName.Equals("svchost.exe", StringComparison.CurrentCultureIgnoreCase)) &&
                    (!bannedName.Equals("idle.exe", StringComparison.CurrentCultureIgnoreCase)))
                {
                    if (index < 0)
                    {
                        BannedProcessesListBox.Items.Add(bannedName);
                    }
                    else
                    {
                        MessageBox.Show(@"This process already exists in the banned process list!",
                            @"Process Exists!",
                            MessageBoxButtons.OK, 
                            MessageBoxIcon.Information);
                    }
                }
                else
                {
                    MessageBox.Show(@"Windows critical processes can not be suspended!", 
                        @"Windows Critical Process",
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Warning);
                }
                // This runs even when the name was refused, so a non-empty list with the monitor
                // off still leads to the prompt. The single & evaluates both sides, which here
                // only read state.
                if (BannedProcessesListBox.Items.Count > 0 & (!EnableProcessMonitorCB.Checked))
                {
                    if (askToEnable)
                    {
                        DialogResult answer =
                            MessageBox.Show(@"Would you like to enable process monitor?",
                                @"Process monitor is disabled",
                                MessageBoxButtons.YesNo,
                                MessageBoxIcon.Question);
                        if (answer == DialogResult.Yes)
                        {
                            // Setting Checked raises EnableProcessMonitorCB_CheckedChanged, which
                            // calls ToggleProcessProtectionStatus(true).
                            EnableProcessMonitorCB.Checked = true;
                        }
                    }
                }
                // The count label must stay a plain integer, because SystemZEROForm_FormClosing
                // parses it with Convert.ToInt32 into the ProcessBlocked setting. Invariant
                // formatting gives digits only.
                TotalProcessLabel.Text = BannedProcessesListBox.Items.Count.ToString(CultureInfo.InvariantCulture);
                // The recent list gets the name exactly as passed, full path included, newest
                // first. It is added even when the ban was refused.
                RecentProcessItemsLB.Items.Insert(0, processName);
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    ErrorReport("BanProcess Method crash report", ex);
                });
            }
        }

        /// <summary>
        /// The tray menu item reuses the browse handler, so the dialog, the confirmation and the
        /// bans behave the same.
        /// </summary>
        private void TIBanProcesses_Click(object sender, EventArgs e)
        {
            BrowseButton_Click(sender, e);
        }

        /// <summary>
        /// Brings the window back from the tray. It refreshes the message, restores the taskbar
        /// entry, shows the window in normal size and brings it to the front. When startup entries
        /// are pending it stores 1 in _selectedPanel, which the panel hover handlers also pass to
        /// ToggleColours, and calls ToggleGb with it.
        /// </summary>
        private void TIShowForm_Click(object sender, EventArgs e)
        {
            SetMessageLabel();
            if (!ShowInTaskbar)
            {
                ShowInTaskbar = true;
            }
            Show();
            WindowState = FormWindowState.Normal;
            BringToFront();
            if (StartupItemsCLB.Items.Count > 0)
            {
                _selectedPanel = 1;
                ToggleGb(_selectedPanel);
            }
        }

        private void TIHideForm_Click(object sender, EventArgs e)
        {
            // Hiding goes through MinimiseButton so that the tray item does the same clean-up as
            // the button: it clears the process list and trims the working set.
            MinimiseButton.PerformClick();
        }

        private void TrayIcon_MouseDown(object sender, MouseEventArgs e)
        {
            // Only a left press while the window is hidden reopens it. Other buttons, and any
            // press while the window is visible, do nothing here.
            if (e.Button == MouseButtons.Left)
            {
                if (!Visible)
                {
                    TIShowForm.PerformClick();
                }
            }
        }

        /// <summary>
        /// Picks the status text: for an administrator it depends on whether StartupItemsCLB has
        /// entries; otherwise a fixed notice says the startup monitor is unavailable.
        /// </summary>
        private void SetMessageLabel()
        {
            if (_zero.IsAdmin())
            {
                MessageLabel.Text =
                    (StartupItemsCLB.Items.Count > 0
                        ? @"Z.E.R.O. System Suite Startup Monitor has detected a change in your Windows startup! Please untick all items that you wish not to startup with Windows."
                        : @"Z.E.R.O. System Suite Startup Monitor hasn't detected any changes to your Windows startup configuration!");
            }
            else
            {
                MessageLabel.Text =
                    @"You do not have Administrator Privileges on your user account and therefore the startup monitor " + 
                    @"feature of Z.E.R.O. System Suite has been disabled. For elevation in privileges, contact your " + 
                    @"on-site administrator for furhter information and/or assistance.";
            }
        }

        private void TrayIcon_BalloonTipClicked(object sender, EventArgs e)
        {
            // Clicking the balloon opens the window the same way as the tray Show item.
            TIShowForm.PerformClick();
        }

        private void TIEnableProcess_Click(object sender, EventArgs e)
        {
            // Flips protection from the current state of the box. The box itself is not changed
            // here, so after this call the box and the protection state can differ.
            ToggleProcessProtectionStatus(!EnableProcessMonitorCB.Checked);
        }

        /// <summary>
        /// Applies the user's choices in the startup list. Each unchecked row i stands for
        /// _keyArray[i], so the array must stay aligned with the row order. Entries starting with
        /// "HKEY" are full registry value paths; any other entry is treated as a file path followed
        /// by one more backslash segment. Afterwards the snapshots of the watched keys are retaken,
        /// so the values still present become the new baseline.
        /// </summary>
        private void ApplyChangesButton_Click(object sender, EventArgs e)
        {
            // Stopping ThreatCheck halts the blinking tray icon, and the icons are set to the
            // plain state straight away.
            ThreatCheck.Enabled = false;
            ZEROSystemImage.Image = _shieldOk;
            TrayIcon.Icon = _zeroIcon;
            Icon = TrayIcon.Icon;
            for (int i = 0; i < StartupItemsCLB.Items.Count; i++)
            {
                if (!StartupItemsCLB.GetItemChecked(i))
                {
                    // The row index doubles as the array index. Rows are not removed inside this
                    // loop, so the indexes stay valid until the list is cleared below.
                    string keyname = _keyArray.GetValue(i).ToString();
                    try
                    {
                        if (_keyArray.GetValue(i).ToString().StartsWith("HKEY"))
                        {
                            // Only a HKEY_LOCAL_MACHINE prefix selects LocalMachine; any other
                            // root falls back to CurrentUser.
                            RegistryKey rkey = keyname.StartsWith("HKEY_LOCAL_MACHINE")
                                ? Registry.LocalMachine
                                : Registry.CurrentUser;
                            // Worked example: "HKEY_CURRENT_USER\Software\X\Run\MyApp" becomes
                            // "\Software\X\Run\MyApp" here, then "Software\X\Run\MyApp" after the
                            // next line.
                            keyname = keyname.Substring(keyname.IndexOf(@"\", StringComparison.Ordinal));
                            keyname = keyname.Remove(0, 1);
                            // Continuing the example: the value name becomes "\MyApp", then
                            // "MyApp", and the key path is cut back to "Software\X\Run".
                            string valuename = keyname.Substring(keyname.LastIndexOf(@"\", StringComparison.Ordinal));
                            valuename = valuename.Remove(0, 1);
                            keyname = keyname.Remove(keyname.LastIndexOf(@"\", StringComparison.Ordinal));
                            // The key is opened writable, because DeleteValue needs write access.
                            // A null result means the key does not exist, and the entry is then
                            // skipped silently.
                            rkey = rkey.OpenSubKey(keyname, true);
                            if (rkey != null)
                            {
                                // Passing false means a value that is already gone does not throw.
                                rkey.DeleteValue(valuename, false);
                                rkey.Close();
                            }
                        }
                        else
                        {
                            // Everything from the last backslash on is dropped, so "A\B\C" becomes
                            // "A\B", and the remainder is deleted as a file if it exists.
                            keyname = keyname.Remove(keyname.LastIndexOf(@"\", StringComparison.Ordinal));
                            if (File.Exists(keyname))
                            {
                                File.Delete(keyname);
                            }
                        }
                        // Clearing the slot marks the entry as done. When deletion throws, the
                        // slot keeps its text and the error is reported off the UI thread.
                        _keyArray.SetValue(null, i);
                    }
                    catch (Exception ex)
                    {
                        Task.Run(() =>
                        {
                            ErrorReport(@"System Z.E.R.O. Crash Report", ex);
                        });
                    }
                }
            }
            try
            {
                // Five keys get their snapshot directly as arrays of value names. Each of the
                // others is passed with its snapshot field to RegistryAddition. Keys that were
                // never opened are null and skipped.
                if (RmlmRunKey != null)
                {
                    _hklmRunSnapShot = RmlmRunKey.GetValueNames();
                }
                if (RmlmRunOnceKey != null)
                {
                    _hklmRunOnceSnapShot = RmlmRunOnceKey.GetValueNames();
                }
                if (RmhkcuRunKey != null)
                {
                    _hkcuRunSnapShot = RmhkcuRunKey.GetValueNames();
                }
                if (RmhkcuRunOnceKey != null)
                {
                    _hkcuRunOnceSnapShot = RmhkcuRunOnceKey.GetValueNames();
                }
                if (RmhklmRunOnceExKey != null)
                {
                    _hklmRunOnceExSnapShot = RmhklmRunOnceExKey.GetValueNames();
                }
                if (RmhkcuRunServicesKey != null)
                {
                    RegistryAddition(RmhkcuRunServicesKey, _rmhkcuRunServicesSnapShot);
                }
                if (RmhkcuRunServicesOnceKey != null)
                {
                    RegistryAddition(RmhkcuRunServicesOnceKey, _rmhkcuRunServicesOnceSnapShot);
                }
                if (RmhkcuPoliciesRunKey != null)
                {
                    RegistryAddition(RmhkcuPoliciesRunKey, _rmhkcuPoliciesRunSnapShot);
                }
                if (RmhklmRunServicesKey != null)
                {
                    RegistryAddition(RmhklmRunServicesKey, _rmhklmRunServicesSnapShot);
                }
                if (RmhklmRunServicesOnceKey != null)
                {
                    RegistryAddition(RmhklmRunServicesOnceKey, _rmhklmRunServicesOnceSnapShot);
                }
                if (RmhklmRunServiceKey != null)
                {
                    RegistryAddition(RmhklmRunServiceKey, _rmhklmRunServiceSnapShot);
                }
                if (RmhklmRunServiceOnceKey != null)
                {
                    RegistryAddition(RmhklmRunServiceOnceKey, _rmhklmRunServiceOnceSnapShot);
                }
                if (RmhklmPoliciesRunKey != null)
                {
                    RegistryAddition(RmhklmPoliciesRunKey, _rmhklmPoliciesRunSnapShot);
                }
                if (RmhklmUserInitKey != null)
                {
                    RegistryAddition(RmhklmUserInitKey, _rmhklmUserInitSnapShot);
                }
                if (RmhkcuWindowsKey != null)
                {
                    RegistryAddition(RmhkcuWindowsKey, _rmhkcuWindowsKeySnapShot);
                }
                if (RmhklmWow6432NodeRunKey != null)
                {
                    RegistryAddition(RmhklmWow6432NodeRunKey, _rmhklmWow6432NodeRunKeySnapShot);
                }
                if (RmhklmWow6432NodeRunOnceKey != null)
                {
                    RegistryAddition(RmhklmWow6432NodeRunOnceKey, _rmhklmWow6432NodeRunOnceKeySnapShot);
                }
                // The startup list is cleared only if every snapshot step finished. After a
                // failure the rows stay, with the handled slots already null in _keyArray.
                StartupItemsCLB.Items.Clear();
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    ErrorReport(@"System Z.E.R.O. Crash Report", ex);
                });
            }
        }

        private void TIZEROSystemManager_Click(object sender, EventArgs e)
        {
            // The tray item opens the manager through the button, so both share one handler.
            StartupManagerButton.PerformClick();
        }

        /// <summary>
        /// The order is minimise, clear the process list (it is rebuilt on refresh), hide, then
        /// call the clean-up tick directly so the working set is trimmed at once instead of at the
        /// next timer tick.
        /// </summary>
        private void MinimiseButton_Click(object sender, EventArgs e)
        {
            WindowState = FormWindowState.Minimized;
            ActiveProcessCLB.Items.Clear();
            Hide();
            CleanupTimer_Tick(sender, e);
        }

        /// <summary>
        /// Reflects pending startup entries on every tick. The picture is the ok shield for 0
        /// entries, the info shield for 1 and the cancel shield for 2 or more. While entries exist,
        /// _origTrayImg swaps the tray icon between _shieldIcon and _zeroIcon on each tick, so the
        /// icon blinks at the timer's interval; the window icon follows the tray icon.
        /// </summary>
        private void ThreatCheck_Tick(object sender, EventArgs e)
        {
            try
            {
                switch (StartupItemsCLB.Items.Count)
                {
                    case 0:
                        ZEROSystemImage.Image = _shieldOk;
                        break;
                    case 1:
                        ZEROSystemImage.Image = _shieldInfo;
                        break;
                    default:
                        ZEROSystemImage.Image = _shieldCancel;
                        break;
                }
                if (StartupItemsCLB.Items.Count > 0)
                {
                    if (_origTrayImg)
                    {
                        TrayIcon.Icon = _shieldIcon;
                        _origTrayImg = false;
                    }
                    else
                    {
                        TrayIcon.Icon = _zeroIcon;
                        _origTrayImg = true;
                    }
                    Icon = TrayIcon.Icon;
                }
                else
                {
                    TrayIcon.Icon = _zeroIcon;
                    Icon = TrayIcon.Icon;
                }
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    ErrorReport(@"Crash Report from ZERO System Monitor: ThreatCheck", ex);
                });
            }
        }

        
        /// <summary>
        /// The work is queued on a pool thread, but UpdateRoutine marshals itself back to the UI
        /// thread before starting anything.
        /// </summary>
        private void TIWebsiteUpdate_Click(object sender, EventArgs e)
        {
            Task.Run(() =>
            {
                UpdateRoutine();
            });
        }
        
        /// <summary>
        /// Starts the programme named by _zero.UpdateProgramme. Called from a worker thread, it
        /// reposts itself with BeginInvoke and returns, so Process.Start always runs on the UI
        /// thread. A failure to start is reported, not shown to the user.
        /// </summary>
        private void UpdateRoutine()
        {
            if (InvokeRequired)
            {
                BeginInvoke(new UpdateRoutineDelegate(UpdateRoutine));
                return;
            }
            Process update = new Process();
            try
            {
                update.StartInfo.FileName = _zero.UpdateProgramme;
                update.Start();
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    ErrorReport(@"Crash report for zero.UpdateProgramme", ex);
                });
            }
            finally
            {
                // Dispose releases only this Process object; the started programme keeps running.
                update.Dispose();
            }
        }

        /// <summary>
        /// Starts the updater only if its file exists. It passes three quoted arguments: a fixed
        /// label, _zero.UpdateFile and _zero.UpdateTotal. When the file is missing, the user is
        /// told to use the other update route instead.
        /// </summary>
        private void TIAutoUpdate_Click(object sender, EventArgs e)
        {
            Process getUpdater = new Process();
            try
            {
                if (File.Exists(_zero.UpdateProgramme))
                {
                    getUpdater.StartInfo.FileName = _zero.UpdateProgramme;
                    // Each argument is wrapped in double quotes so that values containing spaces
                    // arrive as single arguments.
                    getUpdater.StartInfo.Arguments = $@" ""for Z.E.R.O. System Suite"" ""{_zero.UpdateFile}"" ""{_zero.UpdateTotal}""";
                    getUpdater.Start();
                }
                else
                {
                    MessageBox.Show(
                        @"The Auto-Update module could not be found please use the alternate update method instead.",
                        @"Failed to initialise Auto-Update", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    ErrorReport(@"Crash report for update via Auto-Update", ex);
                });
            }
            finally
            {
                getUpdater.Close();
                getUpdater.Dispose();
            }
        }

        /// <summary>
        /// Ends every process that has the highlighted row's name. GetProcessesByName expects no
        /// extension, so "notepad.exe" is cut to "notepad" by removing its last four characters.
        /// All matches are killed in parallel; if any Kill throws, Parallel.ForEach rethrows as an
        /// AggregateException, the catch reports it and the refresh is skipped.
        /// </summary>
        private void TIEndProcess_Click(object sender, EventArgs e)
        {
            try
            {
                ActiveProcessCLB.SetItemChecked(ActiveProcessCLB.SelectedIndex, true);
                string procname = ActiveProcessCLB.SelectedItem.ToString().EndsWith(".exe") ? ActiveProcessCLB.SelectedItem.ToString().Remove((ActiveProcessCLB.SelectedItem.ToString().Length - 4)) : ActiveProcessCLB.SelectedItem.ToString();
                Process[] processes = Process.GetProcessesByName(procname);
                Parallel.ForEach(processes.ToList(), p => p.Kill());
                RefreshListButton.PerformClick();
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    ErrorReport("Error report for TIEndProcess_Click() of Z.E.R.O. System Suite Startup Monitor", ex);
                });
            }
        }

        /// <summary>
        /// Checks the highlighted row and reuses BanListButton, so any rows that were already
        /// checked are banned in the same batch.
        /// </summary>
        private void TIBanProcess_Click(object sender, EventArgs e)
        {
            try
            {
                ActiveProcessCLB.SetItemChecked(ActiveProcessCLB.SelectedIndex, true);
                BanListButton.PerformClick();
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    ErrorReport("Error report for TIBanProcess_Click() of Z.E.R.O. System Suite Startup Monitor", ex);
                });
            }
        }

        /// <summary>
        /// Before the context menu opens, its two item captions are set to name the highlighted
        /// process. Without a selection the menu is cancelled and a hint is shown, which is what
        /// lets TIEndProcess_Click and TIBanProcess_Click rely on SelectedIndex.
        /// </summary>
        private void ActiveProcessPopup_Opening(object sender, CancelEventArgs e)
        {
            try
            {
                if (ActiveProcessCLB.SelectedIndex > - 1)
                {
                    TIEndProcess.Text = @"End Process """ + ActiveProcessCLB.SelectedItem + @"""";
                    TIEndProcess.ToolTipText = TIEndProcess.Text;
                    TIBanProcess.Text = @"Ban Process """ + ActiveProcessCLB.SelectedItem + @"""";
                    TIBanProcess.ToolTipText = TIBanProcess.Text;
                }
                else
                {
                    e.Cancel = true;
                    MessageBox.Show(
                        @"You must first highlight an entry and then right-click for further options!",
                        @"Active Process",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Information);
                }
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    ErrorReport("Error report for ActiveProcessPopup_Opening() of Z.E.R.O. System Suite Startup Monitor", ex);
                });
            }
        }

        private void TITaskManager_Click(object sender, EventArgs e)
        {
            // taskmgr.exe is started by file name alone, so it is found through the normal
            // executable search. Close and Dispose in finally release only this Process object.
            Process taskManager = new Process();
            try
            {
                taskManager.StartInfo.FileName = @"taskmgr.exe";
                taskManager.Start();
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    ErrorReport("Error report for ActiveProcessPopup_Opening() of Z.E.R.O. System Suite Startup Monitor", ex);
                });
            }
            finally
            {
                taskManager.Close();
                taskManager.Dispose();
            }
        }

        private void CopyrightLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The link label starts the same update routine as the tray item, through a pool
            // thread.
            Task.Run(new Action(UpdateRoutine));
        }

        private void SystemZEROForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The tray icon is hidden first so that it does not stay in the notification area
            // after the process ends.
            TrayIcon.Visible = false;
            // This try has no catch: if a step throws, for example a count label that is not a
            // number, the values copied before it are still saved by the finally block.
            try
            {
                SystemZERO.Properties.Settings.Default.ProcessMonitor = EnableProcessMonitorCB.Checked;
                SystemZERO.Properties.Settings.Default.StartupMonitor = EnableStartupMonitorCB.Checked;
                SystemZERO.Properties.Settings.Default.ProcessOptimiser = EnableProcessOptimiserCheckBox.Checked;
                SystemZERO.Properties.Settings.Default.ProcessOptimiser = ProcessOptimiseTimer.Enabled;
                SystemZERO.Properties.Settings.Default.Transparency = TITransparency.Checked;
                // Each list setting is cleared and refilled so that it mirrors its list box
                // exactly. Cast<string> requires every item to be a string.
                SystemZERO.Properties.Settings.Default.Ignored.Clear();
                IgnoredItemsLB.Items.Cast<string>().ToList().ForEach(
                                    item =>
                                    {
                                        SystemZERO.Properties.Settings.Default.Ignored.Add(item);
                                    });
                SystemZERO.Properties.Settings.Default.Banned.Clear();
                BannedProcessesListBox.Items.Cast<string>().ToList().ForEach(
                                    item =>
                                    {
                                        SystemZERO.Properties.Settings.Default.Banned.Add(item);
                                    });
                SystemZERO.Properties.Settings.Default.Optimise.Clear();
                OptimiseProcessesListBox.Items.Cast<string>().ToList().ForEach(
                                    item =>
                                    {
                                        SystemZERO.Properties.Settings.Default.Optimise.Add(item);
                                    });
                // Both counts are parsed from label text, so the labels must hold plain integers
                // when the form closes.
                SystemZERO.Properties.Settings.Default.StartupBlocked
                            = Convert.ToInt32(TotalStartupLabel.Text);
                SystemZERO.Properties.Settings.Default.ProcessBlocked
                            = Convert.ToInt32(TotalProcessLabel.Text);
                SystemZERO.Properties.Settings.Default.GlassAlert = AlertCB.Checked;
                SystemZERO.Properties.Settings.Default.Repair = RepairCB.Checked;
                SystemZERO.Properties.Settings.Default.QuickLaunch = QuickLaunchCB.Checked;
                SystemZERO.Properties.Settings.Default.HideExit = HideExitCB.Checked;
                SystemZERO.Properties.Settings.Default.ToolTip = EnableToolTipsCB.Checked;
            }
            finally
            {
                SystemZERO.Properties.Settings.Default.Save();
            }
            try
            {
                // Each opened watch key is closed if present. If one Close throws, the keys after
                // it are skipped and the error is reported.
                if (RmlmRunKey != null)
                {
                    RmlmRunKey.Close();
                }
                if (RmlmRunOnceKey != null)
                {
                    RmlmRunOnceKey.Close();
                }
                if (RmhkcuRunKey != null)
                {
                    RmhkcuRunKey.Close();
                }
                if (RmhkcuRunOnceKey != null)
                {
                    RmhkcuRunOnceKey.Close();
                }
                if (RmhklmRunOnceExKey != null)
                {
                    RmhklmRunOnceExKey.Close();
                }
                if (RmhkcuRunServicesKey != null)
                {
                    RmhkcuRunServicesKey.Close();
                }
                if (RmhkcuRunServicesOnceKey != null)
                {
                    RmhkcuRunServicesOnceKey.Close();
                }
                if (RmhkcuPoliciesRunKey != null)
                {
                    RmhkcuPoliciesRunKey.Close();
                }
                if (RmhklmRunServicesKey != null)
                {
                    RmhklmRunServicesKey.Close();
                }
                if (RmhklmRunServicesOnceKey != null)
                {
                    RmhklmRunServicesOnceKey.Close();
                }
                if (RmhklmRunServiceKey != null)
                {
                    RmhklmRunServiceKey.Close();
                }
                if (RmhklmRunServiceOnceKey != null)
                {
                    RmhklmRunServiceOnceKey.Close();
                }
                if (RmhklmPoliciesRunKey != null)
                {
                    RmhklmPoliciesRunKey.Close();
                }
                if (RmhklmUserInitKey != null)
                {
                    RmhklmUserInitKey.Close();
                }
                if (RmhkcuWindowsKey != null)
                {
                    RmhkcuWindowsKey.Close();
                }
                if (RmhklmWow6432NodeRunKey != null)
                {
                    RmhklmWow6432NodeRunKey.Close();
                }
                if (RmhklmWow6432NodeRunOnceKey != null)
                {
                    RmhklmWow6432NodeRunOnceKey.Close();
                }
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    ErrorReport("Error report of Z.E.R.O. System Suite Startup Monitor", ex);
                });
            }
        }

        private void SystemZEROForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing this form ends the whole application message loop.
            Application.Exit();
        }

        /// <summary>
        /// Adds the highlighted startup row to the ignored list. The row text is cut at its last "
        /// (Info", ignoring case, and the part before it is trimmed. For example, "Updater
        /// (Info...)" becomes "Updater". Any failure is reported directly on the UI thread and then
        /// shown to the user.
        /// </summary>
        private void AddIgnoreButton_Click(object sender, EventArgs e)
        {
            if (StartupItemsCLB.Items.Count > 0 && StartupItemsCLB.SelectedIndex > -1)
            {
                try
                {
                    string selName = StartupItemsCLB.SelectedItem.ToString().Trim();
                    if (selName.Length > 0)
                    {
                        int toTrim = selName.LastIndexOf(@" (Info", StringComparison.CurrentCultureIgnoreCase);
                        selName = selName.Remove(toTrim);
                        IgnoredItemsLB.Items.Add(selName.Trim());
                    }
                }
                catch (Exception ex)
                {
                    ErrorReport("AddIgnoreButton_click has thrown an exception", ex);
                    MessageBox.Show(@"An error has occurred whilst trying to add an item!", 
                                    @"Add to ignored items list", 
                                    MessageBoxButtons.OK, 
                                    MessageBoxIcon.Error);
                }
            }
            else
            {
                // Picks the warning that matches why nothing was added: an empty list, or no
                // selection.
                if (StartupItemsCLB.Items.Count < 1)
                {
                    MessageBox.Show(
                        @"There are no items in the startup item monitor list to be added to the ignored items list!", 
                        @"Add to ignored items list",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else if (StartupItemsCLB.SelectedIndex < 0)
                {
                    MessageBox.Show(
                        @"An item was not selected from the startup items list and therefore was not added to the " + 
                        @"ignored items list!", @"Add to ignored items list",
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
                }
                else
                {
                    MessageBox.Show(
                        @"No startup items were found or an item was not selected from the startup items list to " + 
                        @"add to the ignored items list!", 
                        @"Add to ignored items list",
                        MessageBoxButtons.OK, 
                        MessageBoxIcon.Warning);
                }
            }
        }

        /// <summary>
        /// Toggles the check mark in code and swaps the look. When transparency is on,
        /// TransparencyKey is set to SystemColors.Control, so areas painted in that colour become
        /// see-through, the border is removed and the picture, background and message are hidden.
        /// When it is off, the key becomes Color.Chocolate and those parts return. The state is
        /// saved as the Transparency setting on close.
        /// </summary>
        private void TITransparency_Click(object sender, EventArgs e)
        {
            if (TITransparency.Checked)
            {
                TITransparency.Checked = false;
                TransparencyKey = Color.Chocolate;
                CopyrightLinkLabel.BackColor = SystemColors.Control;
                CopyrightLinkLabel.Visible = true;
                FormBorderStyle = FormBorderStyle.Sizable;
                ZEROSystemImage.Visible = true;
                BGImage.Visible = true;
                MessageLabel.Visible = true;
            }
            else
            {
                TITransparency.Checked = true;
                TransparencyKey = SystemColors.Control;
                CopyrightLinkLabel.BackColor = SystemColors.HighlightText;
                CopyrightLinkLabel.Visible = false;
                FormBorderStyle = FormBorderStyle.None;
                ZEROSystemImage.Visible = false;
                BGImage.Visible = false;
                MessageLabel.Visible = false;
            }
        }

        /// <summary>
        /// Writes the running executable's path, in quotes, as the value "Z.E.R.O. System Suite"
        /// under the LocalMachine key that RmlmRunKey points at. RegistryKey.ToString gives the
        /// full name with its root, for example "HKEY_LOCAL_MACHINE\A\Run"; the root and its
        /// backslash are cut off, leaving "A\Run" to open under LocalMachine. Any failure,
        /// including a null RmlmRunKey, is reported.
        /// </summary>
        private void RegisterZero()
        {
            try
            {
                string[] args = Environment.GetCommandLineArgs();
                string valuedata = args[0];
                string keyName = RmlmRunKey.ToString();
                RegistryKey rKey = Registry.LocalMachine;
                string subKeyName = keyName;
                subKeyName = subKeyName.Substring(subKeyName.IndexOf(@"\", StringComparison.Ordinal));
                subKeyName = subKeyName.Remove(0, 1);
                rKey = rKey.OpenSubKey(subKeyName, true);
                if (rKey != null)
                {
                    // The quotes keep a path that contains spaces together as one command.
                    rKey.SetValue("Z.E.R.O. System Suite", "\"" + valuedata + "\"");
                    rKey.Close();
                }
            }
            catch (Exception ex)
            {
                Task.Run(() =>
                {
                    ErrorReport(@"Failed to add ZERO to startup", ex);
                });
            }
        }

        /// <summary>
        /// Setting MaxWorkingSet to the current MinWorkingSet asks Windows to trim this process's
        /// working set. If that throws, the timer and its option box are disabled so it is not
        /// tried again.
        /// </summary>
        private void CleanupTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                Process.GetCurrentProcess().MaxWorkingSet = Process.GetCurrentProcess().MinWorkingSet;
            }
            catch
            {
                CleanupTimer.Enabled = false;
                DustbinCollectionCB.Checked = false;
                DustbinCollectionCB.Enabled = false;
            }
        }
        
        /// <summary>
        /// Each hover handler first calls ToggleColours with the sender and _selectedPanel, then
        /// paints the entered panel in SystemColors.Info, so the highlight is the last colour
        /// applied.
        /// </summary>
        private void StatusPanel_MouseEnter(object sender, EventArgs e)
        {
            ToggleColours(sender, _selectedPanel);
            StatusPanel.BackColor = SystemColors.Info;
        }

        /// <summary>
        /// Leaving a panel only calls ToggleColours, with no highlight set afterwards.
        /// </summary>
        private void StatusPanel_MouseLeave(object sender, EventArgs e)
        {
            ToggleColours(sender, _selectedPanel);
        }

        private void StartupPanel_MouseEnter(object sender, EventArgs e)
        {
            // The same pattern as the status panel: ToggleColours first, then the Info highlight
            // on the startup panel.
            ToggleColours(sender, _selectedPanel);
            StartupPanel.BackColor = SystemColors.Info;
        }

        private void StartupPanel_MouseLeave(object sender, EventArgs e)
        {
            ToggleColours(sender, _selectedPanel);
        }

        private void ProcessPanel_MouseEnter(object sender, EventArgs e)
        {
            // The same pattern: ToggleColours first, then the Info highlight on the process panel.
            ToggleColours(sender, _selectedPanel);
            ProcessPanel.BackColor = SystemColors.Info;
        }

        private void ProcessPanel_MouseLeave(object sender, EventArgs e)
        {
            ToggleColours(sender, _selectedPanel);
        }

        private void OptionPanel_MouseEnter(object sender, EventArgs e)
        {
            // The same pattern: ToggleColours first, then the Info highlight on the options panel.
            ToggleColours(sender, _selectedPanel);
            OptionPanel.BackColor = SystemColors.Info;
        }

        private void OptionPanel_MouseLeave(object sender, EventArgs e)
        {
            ToggleColours(sender, _selectedPanel);
        }
    }
}
