/*
 * Runs the main form's side panels, option check boxes, tray menu items and programme optimiser.
 * The panel links and panel clicks set _selectedPanel and call ToggleGb, which brings one group
 * box to the front and has ToggleColours highlight the matching side panel. The optimiser keeps
 * executable names in OptimiseProcessesListBox, and a timer or button hands them to
 * OptimiserEngine, which trims the working set of every running process with that name.
 * ToggleProcessOptimiserStatus keeps the status image, labels, tray text, timer and check box in
 * step. UserAlerts and that toggle marshal themselves onto the UI thread, so they can be started
 * with Task.Run.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Diagnostics;
using System.Linq;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Drawing;
using System.Collections.Generic;
using ZEROShared;
using Path = System.IO.Path;

namespace SystemZERO
{
    public partial class SystemZeroForm : Form
    {
        //Open Panels

        private void ProcessLL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _selectedPanel = 2;
            ToggleGb(_selectedPanel);
            // Opening the process panel also refreshes the active process list by clicking the
            // refresh button in code, so its handler runs at once.
            RefreshListButton.PerformClick();
        }

        private void StartupLL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _selectedPanel = 1;
            ToggleGb(_selectedPanel);

        }

        /// <summary>
        /// Maps the panel numbers 0 status, 1 startup, 2 process and 3 options to a group box and
        /// its side panel. Any other number shows the status group box. The panel number still
        /// reaches ToggleColours unchanged, so no panel is highlighted.
        /// </summary>
        private void ToggleGb(int panelNumber)
        {
            // The side panel chosen here is passed to ToggleColours so that panel is not reset
            // before it is highlighted.
            object sender = StatusPanel;
            switch (panelNumber)
            {
                case 0:
                    StatusGB.BringToFront();
                    sender = StatusPanel;
                    break;
                case 1:
                    StartupMonitorGB.BringToFront();
                    sender = StartupPanel;
                    break;
                case 2:
                    ProcessMonitorGB.BringToFront();
                    sender = ProcessPanel;
                    break;
                case 3:
                    OptionsGB.BringToFront();
                    sender = OptionPanel;
                    break;
                default:
                    StatusGB.BringToFront();
                    sender = StatusPanel;
                    break;
            }

            ToggleColours(sender, panelNumber);
        }

        /// <summary>
        /// A panel is reset to ControlLight at width 250 only when it is neither the sender nor the
        /// panel for panelNumber. The selected panel is then set to Window at width 252. For
        /// example, ToggleGb(5) passes StatusPanel with 5: the status panel keeps its current look,
        /// the other three are reset, and the default case highlights nothing.
        /// </summary>
        private void ToggleColours(object sender, int panelNumber)
        {
            if (sender != StatusPanel && panelNumber != 0)
            {
                StatusPanel.BackColor = SystemColors.ControlLight;
                StatusPanel.Width = 250;    //return to normal size
            }
            if (sender != StartupPanel && panelNumber != 1)
            {
                StartupPanel.BackColor = SystemColors.ControlLight;
                StartupPanel.Width = 250;
            }
            if (sender != ProcessPanel && panelNumber != 2)
            {
                ProcessPanel.BackColor = SystemColors.ControlLight;
                ProcessPanel.Width = 250;
            }
            if (sender != OptionPanel && panelNumber != 3)
            {
                OptionPanel.BackColor = SystemColors.ControlLight;
                OptionPanel.Width = 250;
            }

            // The extra two pixels of width, together with the Window colour, mark the selected
            // panel.
            switch (panelNumber)
            {
                case 0:
                    StatusPanel.BackColor = SystemColors.Window;
                    StatusPanel.Width = 252;    //grow slightly
                    break;
                case 1:
                    StartupPanel.BackColor = SystemColors.Window;
                    StartupPanel.Width = 252;
                    break;
                case 2:
                    ProcessPanel.BackColor = SystemColors.Window;
                    ProcessPanel.Width = 252;
                    break;
                case 3:
                    OptionPanel.BackColor = SystemColors.Window;
                    OptionPanel.Width = 252;
                    break;
                default:
                    break;
            }
        }

        private void StatusLL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _selectedPanel = 0;
            ToggleGb(_selectedPanel);
        }

        //Status Buttons
        private void EnableStartupLL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ToggleStartupProtectionStatus(true);
        }
        private void DisableStartupLL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ToggleStartupProtectionStatus(false);
        }

        /// <summary>
        /// Returns false when _zero.UpdateCheck finds nothing, and then leaves the controls as they
        /// are. When it finds an update, it shows the update controls with the new version number
        /// and raises an alert that tells the user to use the tray icon.
        /// </summary>
        private bool UpdateCheck()
        {
            string newver;
            if (!_zero.UpdateCheck(out newver)) return false;

            // The controls change on the UI thread; the check itself may run on a pool thread.
            MethodInvoker showUpdate = () =>
            {
                TIWebsiteUpdate.Enabled = true;
                CopyrightLinkLabel.Text = String.Format("{0} v {1} is now available for download (Click here).", _zero.SoftwareTitle, newver);
                UpdateButton.Text = "Click here to download v" + newver;
                UpdateButton.Visible = true;
            };
            // BeginInvoke queues the control changes and returns without waiting. A direct call is
            // used when the code already runs on the UI thread.
            if (InvokeRequired) BeginInvoke(showUpdate); else showUpdate();
            // UserAlerts posts itself back to the UI thread, so starting it on a pool thread only
            // keeps the caller from waiting on it.
            Task.Run(
                () =>
                    UserAlerts("Z.E.R.O. - An update is available!",
                        "Your version is v" + _zero.Version + " and the new version available is v" + newver +
                        ". Right-click the Z.E.R.O. System Suite Tray Icon for update options!", 9000, "newversion",
                        ToolTipIcon.Info));

            return true;
        }

        //options
        private void CheckUpdateLL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // The "checking" alert and the result alert are both queued, so the result alert can
            // replace the first balloon before its three seconds are up.
            Task.Run(() => UserAlerts("Z.E.R.O. - Update Check", "Now checking for updates!", 3000, "", ToolTipIcon.Info));

            //check updates
            if (!UpdateCheck())
                Task.Run(() => UserAlerts("Z.E.R.O. - Update Check", "There are no updates available at this moment in time!", 5000, string.Empty, ToolTipIcon.Info));
        }

        private void EnableProcessLL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ToggleProcessProtectionStatus(true);
        }

        private void DisableProcessLL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ToggleProcessProtectionStatus(false);
        }

        private void OptionLL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            _selectedPanel = 3;
            ToggleGb(_selectedPanel);
        }

        private void DustbinCollectionCB_CheckedChanged(object sender, EventArgs e)
        {
            // The check box drives the cleanup timer directly, so unchecking it stops the timer at
            // once.
            CleanupTimer.Enabled = DustbinCollectionCB.Checked;
        }

        private void DustbinCollectionCB_MouseHover(object sender, EventArgs e)
        {
            HintsLabel.Text = "Actively monitors Z.E.R.O. System Suite to optimise it's performance, resource requirements and waste disposal. If it does encounter a problem, performance management will be disabled automatically! (Default: Checked)";
        }

        private void AlertCB_MouseHover(object sender, EventArgs e)
        {
            HintsLabel.Text = "Displays an alternative way of alerting the user to take action instead of using the standard windows balloon tip! (Default: Unchecked)";
        }

        private void RepairCB_MouseHover(object sender, EventArgs e)
        {
            HintsLabel.Text = "Displays an alert informing the user if an error was encountered and handled by Z.E.R.O. (Default: Unchecked)";
        }

        private void QuickLaunchCB_MouseHover(object sender, EventArgs e)
        {
            HintsLabel.Text = "Monitors for any new shortcuts added to the Windows Quick Launch Tray. (Default: Unchecked)";
        }

        /// <summary>
        /// Setting Checked raises CheckedChanged only when the value changes. Restoring defaults
        /// therefore runs the same handlers as clicking each box, such as the ones that set the
        /// exit buttons, tooltips and the Quick Launch watcher.
        /// </summary>
        private void RestoreDefaultsLL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            var dialogResult = MessageBox.Show("Are you sure you want to continue?", "Restore Default Settings...", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
            if (dialogResult == DialogResult.Yes)
            {
                HideExitCB.Checked = true;
                EnableToolTipsCB.Checked = true;
                // A disabled dustbin check box is left unchecked, so restoring defaults does not
                // turn the cleanup timer back on after it has been turned off.
                if (DustbinCollectionCB.Enabled)
                {
                    DustbinCollectionCB.Checked = true;
                }
                RepairCB.Checked = false;
                AlertCB.Checked = false;
                QuickLaunchCB.Checked = false;
                MessageBox.Show("Default settings in the options have now been restored!", "Restore Default Settings...", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
            else
            {
                MessageBox.Show("Restore Default Settings has been cancelled!", "Restore Default Settings...", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
            }
        }

        /// <summary>
        /// Safe to call from any thread. Off the UI thread it re-posts itself with the same
        /// arguments and returns at once, so callers never wait for the alert. When AlertCB is
        /// checked, the alert goes to _zero.Notify, which takes the picture key such as "ok" or
        /// "newversion" and does not use the icon. Otherwise a tray balloon tip is shown, which
        /// uses the icon and does not use the picture.
        /// </summary>
        private void UserAlerts(string title, string text, int timeout, string picture, ToolTipIcon icon)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new UserAlertsDelegate(UserAlerts), new object[] { title, text, timeout, picture, icon });
                return;
            }
            if (AlertCB.Checked)
            {
                _zero.Notify(title, text, timeout, picture);
            }
            else
            {
                BalloonTip(title, text, icon, timeout);
            }
        }

        private void UpdateButton_Click(object sender, EventArgs e)
        {
            // The update routine runs on a pool thread, so the form stays responsive while it
            // works.
            Task.Run(() => UpdateRoutine());
        }

        //User alerts
        private void BalloonTip(string title, string text, ToolTipIcon icon, int duration)
        {
            // The icon, title and text must be set before ShowBalloonTip, which shows the values
            // set at the time it is called.
            TrayIcon.BalloonTipIcon = icon;
            TrayIcon.BalloonTipTitle = title;
            TrayIcon.BalloonTipText = text;
            TrayIcon.ShowBalloonTip(duration);
        }

        private void QuickLaunchCB_CheckedChanged(object sender, EventArgs e)
        {
            // The Quick Launch watcher raises events only while the check box is checked.
            QuickLaunchFSW.EnableRaisingEvents = QuickLaunchCB.Checked;
        }

        private void EnableStatusLL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Turns on all three protections together. Each toggle updates its own part of the
            // status panel.
            ToggleStartupProtectionStatus(true);
            ToggleProcessProtectionStatus(true);
            ToggleProcessOptimiserStatus(true);
        }

        private void DisableStatusLL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            ToggleStartupProtectionStatus(false);
            ToggleProcessProtectionStatus(false);
            ToggleProcessOptimiserStatus(false);
        }

        private void HideExitCB_CheckedChanged(object sender, EventArgs e)
        {
            //toggle exit buttons
            if (HideExitCB.Checked)
            {
                // The exit button on the form and the tray menu's exit item are hidden and
                // disabled together, so neither one can be used to close the programme.
                ExitButton.Enabled = false;
                ExitButton.Visible = false;
                TIExit.Visible = false;
                TIExit.Enabled = false;
            }
            else
            {
                ExitButton.Enabled = true;
                ExitButton.Visible = true;
                TIExit.Enabled = true;
                TIExit.Visible = true;
            }
        }

        private void HideExitCB_MouseHover(object sender, EventArgs e)
        {
            HintsLabel.Text = "Hides or shows the exit button located in the bottom right corner of this programme and the exit option on the right click menu of the tray icon. (Default: Checked)";
        }

        private void TaskManagerButton_Click(object sender, EventArgs e)
        {
            // Disposing the Process object only releases this handle. The Task Manager that was
            // started keeps running.
            using (var taskProcess = new Process())
            {
                try
                {
                    taskProcess.StartInfo.FileName = "taskmgr.exe";
                    taskProcess.StartInfo.WindowStyle = ProcessWindowStyle.Normal;
                    taskProcess.Start();
                }
                catch (Exception ex)
                {
                    //something went wrong: the task manager did not start, so it is reported
                    Task.Run(() => ErrorReport("Error report for TaskManagerButton_Click() of Z.E.R.O. System Suite Startup Monitor", ex));
                }
            }
        }

        private void MainPanel_MouseEnter(object sender, EventArgs e)
        {
            // Entering the main panel passes a sender that matches none of the four side panels.
            // So every panel except the selected one is reset, and the selected one is highlighted
            // again.
            ToggleColours(sender, _selectedPanel);
        }

        private void ZEROStartupButton_Click(object sender, EventArgs e)
        {
            RegisterZero();
            MessageBox.Show("Z.E.R.O. System Suite Startup Monitor is now registered in Windows Startup!", "Z.E.R.O. System Suite Startup Registration", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
        }

        private void ZEROStartupButton_MouseHover(object sender, EventArgs e)
        {
            HintsLabel.Text = "Will register Z.E.R.O. System Suite Startup Monitor in Windows startup, for all users. This is useful if you've deleted the startup entry or want Z.E.R.O. starting up for all users.";
        }

        private void EnableToolTipsCB_MouseHover(object sender, EventArgs e)
        {
            HintsLabel.Text =
                "Enable tooltips which provide information on buttons, links and other controls in Z.E.R.O. System Suite. (Default: Checked)";
        }

        private void EnableToolTipsCB_CheckedChanged(object sender, EventArgs e)
        {
            ToolTip.Active = EnableToolTipsCB.Checked;
        }

        //tray icon right click programme section
        private void TIEnableStartup_Click(object sender, EventArgs e)
        {
            // The current state is read from the startup monitor check box, so the tray item
            // always switches to the opposite state.
            ToggleStartupProtectionStatus(!EnableStartupMonitorCB.Checked);
        }

        /// <summary>
        /// The menu item's own text holds the state. Text starting with "Disable" means the
        /// protections are on, so all three are turned off, and the text is changed to offer the
        /// opposite action.
        /// </summary>
        private void TIComplete_Click(object sender, EventArgs e)
        {
            bool toggleValue;
            if (TIComplete.Text.StartsWith("Disable"))
            {
                ToggleStartupProtectionStatus(false);
                ToggleProcessProtectionStatus(false);
                ToggleProcessOptimiserStatus(false);
                toggleValue = false;
            }
            else
            {
                ToggleStartupProtectionStatus(true);
                ToggleProcessProtectionStatus(true);
                ToggleProcessOptimiserStatus(true);
                toggleValue = true;
            }
            TIComplete.Text = toggleValue ? "Disable Complete Protection" : "Enable Complete Protection";
        }

        private void StartupManagerButton_Click(object sender, EventArgs e)
        {
            using (var startupProcess = new Process())
            {
                try
                {
                    // The version and date are each wrapped in quotes so that a date containing
                    // spaces still reaches the startup manager as one argument. ToShortDateString
                    // follows the current culture's short date format.
                    startupProcess.StartInfo.Arguments = "\"" + _zero.Version + "\" \"" + _zero.RevisedOn.ToShortDateString() + "\"";
                    startupProcess.StartInfo.FileName = _zero.StartUpManager;
                    startupProcess.Start();
                }
                catch (Exception ex)
                {
                    Task.Run(
                        () => ErrorReport("System Z.E.R.O. Crash Report", ex)
                    );
                    MessageBox.Show("Failed to launch the startup manager!", "Z.E.R.O. System Suite", MessageBoxButtons.OK, MessageBoxIcon.Stop);
                }
            }
        }

        //optimise button
        private void OptimiseProgrammeButton_Click(object sender, EventArgs e)
        {
            // OptimiserEngine runs on the UI thread here, so the confirmation alert is queued only
            // after every listed programme has been processed.
            if (OptimiseProcessesListBox.Items.Count > 0)
            {
                OptimiserEngine();
                Task.Run(() => UserAlerts("Programme Optimiser", "All programmes in the list have been optimised!", 6000, "ok", ToolTipIcon.Info));
            }
            else
            {
                Task.Run(() => UserAlerts("Programme Optimiser", "There are no programmes listed in the list for optimisation!", 6000, "ok", ToolTipIcon.Info));
            }
        }

        /// <summary>
        /// Check All Processes in ListBox
        /// </summary>
        private void OptimiserEngine()
        {
            // The items are copied into a List first, so the parallel workers never read the
            // ListBox control from pool threads. Parallel.ForEach blocks until all names and
            // processes are done, so a timer tick waits for the whole pass.
            Parallel.ForEach(OptimiseProcessesListBox.Items.Cast<string>().ToList(), item =>
            {
                // Process names are looked up without the extension, so the last four characters
                // are cut off: "notepad.exe" becomes "notepad". Each entry must be at least four
                // characters long, because Remove throws outside the try block otherwise.
                var processList = Process.GetProcessesByName(item.Remove(item.Length - 4));
                // One name can match several running instances, and each instance is trimmed
                // separately.
                Parallel.ForEach(processList.ToList(), optimiseProcess =>
                  {
                      try
                      {
                          //optimise
                          optimiseProcess.MaxWorkingSet = optimiseProcess.MinWorkingSet;
                      }
                      catch (Exception ex)
                      {
                          // A failure on one process, such as access denied or the process having
                          // exited, is caught for that process alone. The other processes are
                          // still trimmed.
                          if (Environment.OSVersion.Version.Major >= 6)//only Vista and above have access to the methods this programme uses
                              Task.Run(() => ErrorReport("Error on OptimiserEngine ", ex));
                      }
                  }
                );

            });
        }

        private void ProcessOptimiseTimer_Tick(object sender, EventArgs e)
        {
            //check processes for optimisation
            OptimiserEngine();
        }

        /// <summary>
        /// Each checked process is added to the optimiser list and then unchecked. Unchecking does
        /// not change the item count, so the index range built at the start stays valid.
        /// </summary>
        private void OptimiseProcessButton_Click(object sender, EventArgs e)
        {
            //get all tick processes in the list and set to optimise

            Enumerable.Range(0, ActiveProcessCLB.Items.Count).ToList().ForEach(i =>
            {
                if (ActiveProcessCLB.GetItemCheckState(i) != CheckState.Checked) return;

                ProcessOptimiser(ActiveProcessCLB.Items[i].ToString());

                ActiveProcessCLB.SetItemChecked(i, false);
            });

            RefreshListButton.PerformClick(); //refresh list of processes

            // The button label uses the plural only when more than one programme is listed.
            OptimiseProgrammeButton.Text = OptimiseProcessesListBox.Items.Count > 1 ? "Optimise Programmes" : "Optimise Programme";
        }

        /// <summary>
        /// Adds one process name to the optimiser list unless it is already there. It then offers
        /// to switch the optimiser on if the optimiser is off.
        /// </summary>
        private void ProcessOptimiser(string processName)
        {
            try
            {
                // Keeps only the part after the last backslash, so "C:\Windows\notepad.exe"
                // becomes "notepad.exe". A name without a backslash is used as it is.
                var normalizedName = processName.Contains("\\") ? processName.Substring(processName.LastIndexOf("\\", StringComparison.Ordinal) + 1) : processName;

                // IndexOf compares the name with the stored items, so the same name is added only
                // once.
                var processFound = OptimiseProcessesListBox.Items.IndexOf(normalizedName) >= 0;

                if (!processFound)
                {
                    OptimiseProcessesListBox.Items.Add(normalizedName);
                }
                else
                {
                    MessageBox.Show("This programme already exists in the process optimiser's list!", "Process Exists!", MessageBoxButtons.OK, MessageBoxIcon.Asterisk);
                }

                // The offer also appears after a duplicate was refused, because the list is
                // non-empty either way. Answering Yes sets the check box, and its CheckedChanged
                // handler turns on the optimiser timer.
                if ((OptimiseProcessesListBox.Items.Count > 0) && (!EnableProcessOptimiserCheckBox.Checked))
                {
                    var answer = MessageBox.Show("Would you like to enable process optimiser?", "Process Optimiser", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (answer == DialogResult.Yes)
                        EnableProcessOptimiserCheckBox.Checked = true;
                }
            }
            catch (Exception ex)
            {
                Task.Run(() => ErrorReport("ProcessOptimiser Method crash report", ex));
            }
        }

        private void EnableProcessOptimiserCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // ToggleProcessOptimiserStatus also sets this check box. That change raises this event
            // once more with the same value, and the call it makes then leaves the box unchanged,
            // so the loop stops there.
            ToggleProcessOptimiserStatus(EnableProcessOptimiserCheckBox.Checked);
        }

        private void ProcessRemoveMI_Click(object sender, EventArgs e)
        {
            // Which list an entry is removed from depends on which list box has the keyboard
            // focus.
            if (BannedProcessesListBox.Focused)
            {
                if (BannedProcessesListBox.SelectedItem != null)
                {
                    MessageBox.Show(BannedProcessesListBox.SelectedItem.ToString());
                    BannedProcessesListBox.Items.Remove(BannedProcessesListBox.SelectedItem);
                }
                else
                {
                    MessageBox.Show("Please select an entry from the suspended programme list to remove!", "Select an item", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            else if (OptimiseProcessesListBox.Focused)
            {
                if (OptimiseProcessesListBox.SelectedItem != null)
                {
                    MessageBox.Show(OptimiseProcessesListBox.SelectedItem.ToString());
                    OptimiseProcessesListBox.Items.Remove(OptimiseProcessesListBox.SelectedItem);
                }
                else
                {
                    MessageBox.Show("Please select an entry from the optimise programme list to remove!", "Select an item", MessageBoxButtons.OK, MessageBoxIcon.Hand);
                }
            }
            else
            {
                MessageBox.Show("Please select an entry from the suspended or optimise programme list!", "Select an item", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        private void ProcessAddMI_Click(object sender, EventArgs e)
        {
            // Adding to the suspended list reuses the browse button's handler. Entries for the
            // optimise list come only from the active process list.
            if (BannedProcessesListBox.Focused)
                BrowseButton.PerformClick();

            else if (OptimiseProcessesListBox.Focused)
                MessageBox.Show("Tick a programme from the active process list and then click the button \"Send programme for optimisation\"", "Add a programme", MessageBoxButtons.OK, MessageBoxIcon.Information);

            else
                MessageBox.Show("Please select an entry from the suspended or optimise programme list!", "Select an item", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }

        /// <summary>
        /// Removes the selected optimiser entry after asking for confirmation. The code after the
        /// try/catch runs whether or not anything was removed.
        /// </summary>
        private void RemoveOptimiseButton_Click(object sender, EventArgs e)
        {
            try
            {
                if (OptimiseProcessesListBox.SelectedItem != null)
                {
                    var dialogResult = MessageBox.Show("Are you sure want to remove the optimised process \"" + OptimiseProcessesListBox.SelectedItem + "\"?",
                            "Remove Optimised Process", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                    if (dialogResult == DialogResult.Yes)
                        OptimiseProcessesListBox.Items.RemoveAt(OptimiseProcessesListBox.SelectedIndex);
                }
                else
                {
                    MessageBox.Show("Select an entry first before clicking remove optimised process",
                        "Remove Optimised Process", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                }
            }
            catch (Exception ex)
            {
                Task.Run(
                    () => ErrorReport("ZERO SYSTEM MONITOR remove optimise process report", ex)
                    );
                MessageBox.Show("Select an entry first before clicking remove optimised process",
                       "Remove Optimised Process", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
            }

            OptimiseProgrammeButton.Text = OptimiseProcessesListBox.Items.Count > 1 ? "Optimise Programmes" : "Optimise Programme";

            // When the list is empty, unchecking the check box runs
            // ToggleProcessOptimiserStatus(false) through its CheckedChanged handler, which stops
            // the optimiser timer. This also happens when the removal was cancelled or nothing was
            // selected.
            if (OptimiseProcessesListBox.Items.Count >= 1) return;

            //disable
            EnableProcessOptimiserCheckBox.Checked = false;
            MessageLabel.Text = "Process optimiser has been disabled because the optimise process list has no programmes!";
        }

        //optimiser on/off processes
        private void ToggleProcessOptimiserStatus(bool optimiserStatus)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new ToggleProcessOptimiserStatusDelegate(ToggleProcessOptimiserStatus), optimiserStatus);
                return;
            }
            if (optimiserStatus)//on
            {
                ProcessOptimiserStatusPB.Image = _aTick;
                OptimiseStatusLabel.Text = "Programme Optimiser is enabled";
                TIEnabledOptimiser.Text = "Disable Programme Optimiser";
            }
            else//off
            {
                ProcessOptimiserStatusPB.Image = _aCross;
                OptimiseStatusLabel.Text = "Programme Optimiser is disabled";
                TIEnabledOptimiser.Text = "Enable Programme Optimiser";
            }
            OptimiseStatusFixLL.Visible = !optimiserStatus;
            // The optimiser timer runs only while the optimiser is enabled. Each tick calls
            // OptimiserEngine.
            ProcessOptimiseTimer.Enabled = optimiserStatus;
            EnableProcessOptimiserCheckBox.Checked = optimiserStatus;
        }

        private void OptimiseStatusFixLL_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // Started on a pool thread, the toggle sends itself back to the UI thread before it
            // changes any control.
            Task.Run(() => ToggleProcessOptimiserStatus(true));
        }

        #region Tray Icon

        //Tray Icon Section

        private void TIEnabledOptimiser_Click(object sender, EventArgs e)
        {
            // The new state is the opposite of the check box, so the tray item flips the optimiser
            // whatever its current state.
            Task.Run(() => ToggleProcessOptimiserStatus(!EnableProcessOptimiserCheckBox.Checked));
        }
        #endregion
        #region Numerous Panel Click Section

        private void OptionPanel_Click(object sender, EventArgs e)
        {
            // Clicking anywhere on a side panel acts like clicking its link, using the link
            // label's first link as the event argument.
            OptionLL_LinkClicked(sender, new LinkLabelLinkClickedEventArgs(OptionLL.Links[0]));
        }

        private void ProcessPanel_Click(object sender, EventArgs e)
        {
            ProcessLL_LinkClicked(sender, new LinkLabelLinkClickedEventArgs(ProcessLL.Links[0]));
        }

        private void StartupPanel_Click(object sender, EventArgs e)
        {
            StartupLL_LinkClicked(sender, new LinkLabelLinkClickedEventArgs(StartupLL.Links[0]));
        }

        private void StatusPanel_Click(object sender, EventArgs e)
        {
            StatusLL_LinkClicked(sender, new LinkLabelLinkClickedEventArgs(StatusLL.Links[0]));
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            // The designer's component container is disposed only during an explicit Dispose, not
            // during finalisation.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
