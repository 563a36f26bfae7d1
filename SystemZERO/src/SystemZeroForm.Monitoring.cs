/*
 * Watches startup locations and reports new autorun entries in the main form's startup list. At
 * startup, InitialiseSoftware points file watchers at the startup and Quick Launch folders,
 * snapshots the value names of each available autorun registry key, starts a RegistryMonitor on
 * it, then restores UI state from saved settings. Any key change rescans every monitored key
 * against its snapshot and _keyArray, and AddItem receives each new value name as well as files
 * created in watched folders. A timer kills running processes named in the banned list. Exceptions
 * are passed to ErrorReport on the thread pool, which only sends a report after a web request to
 * the update URL succeeds.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Windows.Forms;
using ZEROShared;
using Microsoft.Win32;
using RegistryUtils;
using SystemZERO.Properties;

namespace SystemZERO
{
  public partial class SystemZeroForm : Form
  {
    private void InitialiseSoftware()
    {
      // Controls may only be touched on the UI thread, so a call from another thread reposts
      // itself with BeginInvoke and returns, and the body runs once on the UI thread.
      if (InvokeRequired)
      {
        BeginInvoke(new InitialiseSoftwareDelegate(InitialiseSoftware));
        return;
      }
      try
      {
        // _section is a progress trail: each finished stage appends its label, so an error report
        // shows how far initialisation got, for example ending in "Startup folder watchers, " once
        // the watchers are set.
        _section = _section + Text + _zero.VersionTitle + " : ";

        // Version 6.2 and 6.3 take this branch. Only the all-users startup folder under
        // ProgramData is watched, through FSWatcherPersonal, and FSWatcher is switched off.
        if (Environment.OSVersion.Version.Major == 6 && Environment.OSVersion.Version.Minor >= 2)
        {
          //8 and Above:
          var startup = _zero.GetEnvironmentVariable("%ProgramData%") + "\\Microsoft\\Windows\\Start Menu\\Programs\\StartUp";

          // The folder is checked before assigning it. If it is missing, the watcher's events are
          // turned off rather than pointing it at a path that does not exist.
          if (Directory.Exists(startup))
          {
            FSWatcherPersonal.Path = startup;
          }
          else
          {
            FSWatcherPersonal.EnableRaisingEvents = false;
          }

          FSWatcher.EnableRaisingEvents = false;
        }
        else //Old Windows, Vista & 7:
        {
          // These two paths are assigned without an existence check. If an assignment throws,
          // control jumps to the catch, which skips the Quick Launch setup and leaves the watchers
          // label off _section.
          FSWatcher.Path = _zero.GetEnvironmentVariable("%ALLUSERSPROFILE%") + "\\Start Menu\\Programs\\Startup";
          FSWatcherPersonal.Path = _zero.GetEnvironmentVariable("%USERPROFILE%") + "\\Start Menu\\Programs\\Startup";
        }

        // The home folder is built from drive and path, for example "C:" + "\Users\a" gives
        // "C:\Users\a".
        var user = _zero.GetEnvironmentVariable("%HOMEDRIVE%") +
          _zero.GetEnvironmentVariable("%HOMEPATH%");

        //Quick Launch Tray (For 7, 8.1 & 10):
        if (Environment.OSVersion.Version.Major >= 6)
        {
          // Version 6 and above keep the Quick Launch folder under AppData\Roaming. Older versions
          // use "Application Data", as in the else branch.
          var quickLaunch = String.Format("{0}\\AppData\\Roaming\\Microsoft\\Internet Explorer\\Quick Launch", user);

          if (Directory.Exists(quickLaunch))
          {
            QuickLaunchFSW.Path = quickLaunch;
          }
          else
          {
            QuickLaunchFSW.EnableRaisingEvents = false;
          }
        }
        else//Old NT Versions down to XP
        {
          var quickLaunch = String.Format("{0}\\Application Data\\Microsoft\\Internet Explorer\\Quick Launch", user);

          if (Directory.Exists(quickLaunch))
          {
            QuickLaunchFSW.Path = quickLaunch;
          }
          else
          {
            QuickLaunchFSW.EnableRaisingEvents = false;
          }
        }

        // Reached only when every step above succeeded.
        _section += "Startup folder watchers, ";
      }
      catch (Exception ex)
      {
        Task.Run(() => ErrorReport(_section, ex));
      }

      //Registry Key Monitor:
      if (RmlmRunKey != null)
      {
        // Each block below follows the same pattern. A null key is skipped entirely, so its
        // snapshot stays unset, and OnRegMonChanged skips that key as well. The snapshot is the
        // list of value names present now, and later changes are compared against it.
        _rmlmRun = new RegistryMonitor(RmlmRunKey);
        _hklmRunSnapShot = SetupRegistryMonitor(RmlmRunKey, _rmlmRun, "HKEY_LOCAL_MACHINE Run Key, ");
      }

      if (RmlmRunOnceKey != null)
      {
        _rmlmRunOnce = new RegistryMonitor(RmlmRunOnceKey);
        _hklmRunOnceSnapShot = SetupRegistryMonitor(RmlmRunOnceKey, _rmlmRunOnce, "HKEY_LOCAL_MACHINE RunOnce Key, ");
      }

      if (RmhkcuRunKey != null)
      {
        _rmhkcuRun = new RegistryMonitor(RmhkcuRunKey);
        _hkcuRunSnapShot = SetupRegistryMonitor(RmhkcuRunKey, _rmhkcuRun, "HKEY_CURRENT_USER Run Key, ");
      }

      if (RmhkcuRunOnceKey != null)
      {
        _rmhkcuRunOnce = new RegistryMonitor(RmhkcuRunOnceKey);
        _hkcuRunOnceSnapShot = SetupRegistryMonitor(RmhkcuRunOnceKey, _rmhkcuRunOnce, "HKEY_CURRENT_USER RunOnce Key, ");
      }

      if (RmhklmRunOnceExKey != null)
      {
        _rmhklmRunOnceEx = new RegistryMonitor(RmhklmRunOnceExKey);
        _hklmRunOnceExSnapShot = SetupRegistryMonitor(RmhklmRunOnceExKey, _rmhklmRunOnceEx, "HKEY_LOCAL_MACHINE RMHKLMRunOnceEx Key, ");
      }

      if (RmhkcuRunServicesKey != null)
      {
        _rmhkcuRunServices = new RegistryMonitor(RmhkcuRunServicesKey);
        _rmhkcuRunServicesSnapShot = SetupRegistryMonitor(RmhkcuRunServicesKey, _rmhkcuRunServices, "HKEY_CURRENT_USER RMHKCURunServices Key, ");
      }

      if (RmhkcuRunServicesOnceKey != null)
      {
        _rmhkcuRunServicesOnce = new RegistryMonitor(RmhkcuRunServicesOnceKey);
        _rmhkcuRunServicesOnceSnapShot = SetupRegistryMonitor(RmhkcuRunServicesOnceKey, _rmhkcuRunServicesOnce, "HKEY_CURRENT_USER RMHKCURunServicesOnce Key, ");
      }

      if (RmhkcuPoliciesRunKey != null)
      {
        _rmhkcuPoliciesRun = new RegistryMonitor(RmhkcuPoliciesRunKey);
        _rmhkcuPoliciesRunSnapShot = SetupRegistryMonitor(RmhkcuPoliciesRunKey, _rmhkcuPoliciesRun, "HKEY_CURRENT_USER RMHKCUPoliciesRun Key, ");
      }

      if (RmhklmRunServicesKey != null)
      {
        _rmhklmRunServices = new RegistryMonitor(RmhklmRunServicesKey);
        _rmhklmRunServicesSnapShot = SetupRegistryMonitor(RmhklmRunServicesKey, _rmhklmRunServices, "HKEY_LOCAL_MACHINE RMHKLMRunServices Key, ");
      }

      if (RmhklmRunServicesOnceKey != null)
      {
        _rmhklmRunServicesOnce = new RegistryMonitor(RmhklmRunServicesOnceKey);
        _rmhklmRunServicesOnceSnapShot = SetupRegistryMonitor(RmhklmRunServicesOnceKey, _rmhklmRunServicesOnce, "HKEY_LOCAL_MACHINE RMHKLMRunServicesOnce Key, ");
      }

      if (RmhklmRunServiceKey != null)
      {
        _rmhklmRunService = new RegistryMonitor(RmhklmRunServiceKey);
        _rmhklmRunServiceSnapShot = SetupRegistryMonitor(RmhklmRunServiceKey, _rmhklmRunService, "HKEY_LOCAL_MACHINE RMHKLMRunService Key, ");
      }

      if (RmhklmRunServiceOnceKey != null)
      {
        _rmhklmRunServiceOnce = new RegistryMonitor(RmhklmRunServiceOnceKey);
        _rmhklmRunServiceOnceSnapShot = SetupRegistryMonitor(RmhklmRunServiceOnceKey, _rmhklmRunServiceOnce, "HKEY_LOCAL_MACHINE RMHKLMRunServiceOnce Key, ");
      }

      if (RmhklmPoliciesRunKey != null)
      {
        _rmhklmPoliciesRun = new RegistryMonitor(RmhklmPoliciesRunKey);
        _rmhklmPoliciesRunSnapShot = SetupRegistryMonitor(RmhklmPoliciesRunKey, _rmhklmPoliciesRun, "HKEY_LOCAL_MACHINE RMHKLMPoliciesRun Key, ");
      }

      if (RmhklmUserInitKey != null)
      {
        _rmhklmUserInit = new RegistryMonitor(RmhklmUserInitKey);
        _rmhklmUserInitSnapShot = SetupRegistryMonitor(RmhklmUserInitKey, _rmhklmUserInit, "HKEY_LOCAL_MACHINE RMHKLMUserInit Key, ");
      }

      if (RmhkcuWindowsKey != null)
      {
        _rmhkcuWindows = new RegistryMonitor(RmhkcuWindowsKey);
        _rmhkcuWindowsKeySnapShot = SetupRegistryMonitor(RmhkcuWindowsKey, _rmhkcuWindows, "HKEY_CURRENT_USER RMHKCUWindows Key, ");
      }

      if (RmhklmWow6432NodeRunKey != null)
      {
        _rmhklmWow6432NodeRun = new RegistryMonitor(RmhklmWow6432NodeRunKey);
        _rmhklmWow6432NodeRunKeySnapShot = SetupRegistryMonitor(RmhklmWow6432NodeRunKey, _rmhklmWow6432NodeRun, "HKEY_LOCAL_MACHINE RMHKLMWow6432NodeRun Key, ");
      }

      if (RmhklmWow6432NodeRunOnceKey != null)
      {
        _rmhklmWow6432NodeRunOnce = new RegistryMonitor(RmhklmWow6432NodeRunOnceKey);
        _rmhklmWow6432NodeRunOnceKeySnapShot = SetupRegistryMonitor(RmhklmWow6432NodeRunOnceKey, _rmhklmWow6432NodeRunOnce, "HKEY_LOCAL_MACHINE RMHKLMWow6432NodeRunOnce Key, ");
      }

      try
      {
        // The manager controls are enabled only after the registry monitors have been set up.
        StartupManagerButton.Enabled = true;
        TIZEROSystemManager.Enabled = true;
      }
      catch (Exception ex)
      {
        Task.Run(() => ErrorReport(_section, ex));
      }
      try
      {
        // The image-list indexes pick the application, shield and error icons, which are turned
        // into Icon objects for the tray.
        _zeroIcon = Icon.FromHandle(((Bitmap)IconList.Images[6]).GetHicon());
        _shieldIcon = Icon.FromHandle(((Bitmap)IconList.Images[5]).GetHicon());
        _errorIcon = Icon.FromHandle(((Bitmap)IconList.Images[0]).GetHicon());

        TrayIcon.Icon = _zeroIcon;
        TrayIcon.Visible = true;

        _shieldOk = PoshIcons.Images[15];
        _shieldCancel = PoshIcons.Images[12];
        _shieldInfo = PoshIcons.Images[17];

        _aTick = StatusImageList.Images[8];
        _aCross = StatusImageList.Images[10];

        CopyrightLinkLabel.Text = String.Format("{0} Startup Monitor {1}",
          _zero.SoftwareTitle, _zero.VersionTitle);

        TrayIcon.Text = Text;

        _section += "Version setting. ";

        // PerformClick runs the transparency menu item's own click handler, so the saved setting
        // is applied through the same path as a user click.
        if (Settings.Default.Transparency)
        { TITransparency.PerformClick(); }

        // Saved collections fill the ignored, banned and optimise list boxes. If one of them
        // throws, the catch skips the rest of this block, including the timer and optimiser
        // settings.
        var ignored =
          Settings.Default.Ignored.Cast<string>().ToList();

        ignored.ForEach(item => IgnoredItemsLB.Items.Add(item));

        var banned =
         Settings.Default.Banned.Cast<string>().ToList();

        banned.ForEach(item => BannedProcessesListBox.Items.Add(item));

        var optimise =
          Settings.Default.Optimise.Cast<string>().ToList();

        optimise.ForEach(item => OptimiseProcessesListBox.Items.Add(item));

        // The process timer follows the process monitor checkbox as it stands, while the optimiser
        // checkbox and its timer both come from settings.
        TerminateProcessTimer.Enabled = EnableProcessMonitorCB.Checked;
        EnableProcessOptimiserCheckBox.Checked = Settings.Default.ProcessOptimiser;
        ProcessOptimiseTimer.Enabled = Settings.Default.ProcessOptimiser;
      }
      catch (Exception ex)
      {
        Task.Run(() => ErrorReport(_section, ex));
      }

      // The startup status starts as a tick. For non-admin users, InitialiseOnDisplay replaces it
      // with a cross.
      StartupStatusPictureBox.Image = _aTick;

      ToggleProcessProtectionStatus(EnableProcessMonitorCB.Checked);
      ToggleStartupProtectionStatus(EnableStartupMonitorCB.Checked);
      ToggleProcessOptimiserStatus(EnableProcessOptimiserCheckBox.Checked);

      TIEnableStartup.Text = (EnableStartupMonitorCB.Checked) ? "Disable Startup Monitor" : "Enable Startup Monitor";
      TIEnableProcess.Text = (EnableProcessMonitorCB.Checked) ? "Disable Process Monitor" : "Enable Process Monitor";
      TIEnabledOptimiser.Text = (EnableProcessOptimiserCheckBox.Checked) ? "Disable Programme Optimiser" : "Enable Programme Optimiser";

      // The complete-protection item offers "Disable" only when both the process and startup
      // monitors are on. The optimiser's state is not counted.
      if (TIEnableProcess.Text.StartsWith("Disable") && TIEnableStartup.Text.StartsWith("Disable"))
      { TIComplete.Text = "Disable Complete Protection"; }
      else
      { TIComplete.Text = "Enable Complete Protection"; }

      OverallStatusPictureBox.Image = _shieldOk;
      ZEROSystemImage.Image = _shieldOk;

      // The warning balloon is shown only to admins with the startup monitor off. For limited
      // users that monitor is disabled on purpose, and InitialiseOnDisplay shows the cancel shield
      // instead.
      if (!EnableStartupMonitorCB.Checked && _zero.IsAdmin())
      {
        OverallStatusPictureBox.Image = _shieldCancel;
        ZEROSystemImage.Image = _shieldCancel;
        BalloonTip("Z.E.R.O. System Suite",
          "Your protection is currently disabled! Click here to open Z.E.R.O. System Suite Startup Monitor to fix all issues!", ToolTipIcon.Warning, 5000);
      }

      // The counters are written with invariant culture, so the text holds plain digits. AddItem
      // later parses TotalStartupLabel back with Convert.ToInt32, and that relies on this format.
      TotalStartupLabel.Text = Settings.Default.StartupBlocked.ToString(CultureInfo.InvariantCulture);
      TotalProcessLabel.Text = Settings.Default.ProcessBlocked.ToString(CultureInfo.InvariantCulture);

      AlertCB.Enabled = true;
      AlertCB.Text = "Special Alerts";
      AlertCB.Checked = Settings.Default.GlassAlert;
      RepairCB.Checked = Settings.Default.Repair;
      QuickLaunchCB.Checked = Settings.Default.QuickLaunch;
      HideExitCB.Checked = Settings.Default.HideExit;
      EnableToolTipsCB.Checked = Settings.Default.ToolTip;
      ToolTip.Active = EnableToolTipsCB.Checked;

      // Limited users lose the tray item that toggles the startup monitor.
      if (!_zero.IsAdmin())
      {
        TIEnableStartup.Visible = false;
        TIEnableStartup.Enabled = false;
      }

      StatusGB.BringToFront();

      // The update check runs on the thread pool, so initialisation does not wait for it.
      Task.Run(() => UpdateCheck());
    }

    private void SystemZEROForm_Shown(object sender, EventArgs e)
    {
      // The work is queued and then marshalled back by InitialiseOnDisplay, so it runs only after
      // this Shown handler has returned.
      Task.Run(new Action(InitialiseOnDisplay));
    }

    private void InitialiseOnDisplay()
    {
      if (InvokeRequired)
      {
        BeginInvoke(new InitialiseOnDisplayDelegate(InitialiseOnDisplay));
        return;
      }
      // The form hides to the tray right after it is first shown.
      Visible = false;
      TIShowForm.Enabled = true;
      TIHideForm.Enabled = true;

      // The button uses the plural label only for two or more entries. Zero or one entry keeps the
      // singular.
      if (OptimiseProcessesListBox.Items.Count > 1)
      { OptimiseProgrammeButton.Text = "Optimise Programmes"; }
      else
      { OptimiseProgrammeButton.Text = "Optimise Programme"; }

      if (_zero.IsAdmin())
      {
        StartupMonitorGB.Enabled = true;
        Text += " [Administrator]";
        MessageLabel.Text =
          "Limited users are unable to use the startup monitor feature of Z.E.R.O. due to their user account's security policy! You may want to consider giving admin rights to other users.";
      }
      else
      {
        // Limited users: the startup feature is disabled and unchecked, and HideExitCB is forced
        // on and hidden, so they cannot change it.
        StartupStatusPictureBox.Image = _aCross;
        ZEROSystemImage.Image = _shieldCancel;
        OverallStatusPictureBox.Image = _shieldCancel;
        EnableStartupLL.Visible = false;

        StartupMonitorGB.Enabled = false;
        EnableStartupMonitorCB.Checked = false;
        EnableStartupMonitorCB.Enabled = false;
        Text += " [Limited]";
        StartupMonitorGB.Text += " (Disabled)";
        MessageLabel.Text =
          "You're running this programme under a limited user account. For full functionality, ask your local administrator to give this programme administrator privileges.";
       
        ZEROStartupButton.Visible = false;
        HideExitCB.Checked = true;
        HideExitCB.Visible = false;
      }
      // This overwrites the saved counter set in InitialiseSoftware. With the process monitor on
      // and 3 banned entries it shows "3", otherwise "0".
      TotalProcessLabel.Text = EnableProcessMonitorCB.Checked ? BannedProcessesListBox.Items.Count.ToString(CultureInfo.InvariantCulture) : "0";
    }

    /// <summary>
    /// The snapshot is taken before the monitor starts, so names already present are never
    /// reported. A null key disposes the monitor and returns null. Any exception is reported and
    /// also returns null, leaving that key's snapshot null.
    /// </summary>
    private string[] SetupRegistryMonitor(RegistryKey regKey, RegistryMonitor regMon, string regSection)
    {
      try
      {
        if (regKey != null)
        {
          var registryKeySnapshot = regKey.GetValueNames();
          // Every monitor shares this handler, so a change in any one key triggers a rescan of all
          // keys.
          regMon.RegChanged += OnRegMonChanged;
          regMon.Start();
          _section += regSection;
          return registryKeySnapshot;
        }
        regMon.Dispose();
        return null;
      }
      catch (Exception ex)
      {
        Task.Run(() => ErrorReport(_section, ex));
        return null;
      }
    }

    private void OnRegMonChanged(object sender, EventArgs e)
    {
      // RegChanged is raised off the UI thread. The rescan reads list boxes, so it is reposted to
      // the UI thread with the original arguments.
      if (InvokeRequired)
      {
        BeginInvoke(new EventHandler(OnRegMonChanged), new[] { sender, e });
        return;
      }
      //Main Keys:
      if (RmlmRunKey != null)
      {
        // Each non-null key is compared only with its own snapshot from SetupRegistryMonitor.
        RegistryAddition(RmlmRunKey, _hklmRunSnapShot);
      }

      if (RmlmRunOnceKey != null)
      {
        RegistryAddition(RmlmRunOnceKey, _hklmRunOnceSnapShot);
      }

      if (RmhkcuRunKey != null)
      {
        RegistryAddition(RmhkcuRunKey, _hkcuRunSnapShot);
      }

      if (RmhkcuRunOnceKey != null)
      {
        RegistryAddition(RmhkcuRunOnceKey, _hkcuRunOnceSnapShot);
      }

      if (RmhklmRunOnceExKey != null)
      {
        RegistryAddition(RmhklmRunOnceExKey, _hklmRunOnceExSnapShot);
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
    }

    /// <summary>
    /// For each current value name, the entry is skipped if it was in the startup snapshot, if its
    /// full path is already in _keyArray, or if the ignored-list test matches. Otherwise AddItem is
    /// queued. Example: snapshot {A,B} and key now {A,B,C} queues C, and the next change event
    /// skips C because AddItem has stored its path. A null snapshot makes Array.Exists throw
    /// ArgumentNullException, which is reported with an empty subject.
    /// </summary>
    private void RegistryAddition(RegistryKey registryKey, string[] registryKeySnapShot)
    {
      try
      {
        var registryValueNames = registryKey.GetValueNames();

        var typedNames = registryValueNames.ToList();

        // Sets _curValueName and _curRegKey before the tests below, because MatchesCurrentName and
        // MatchesCurrentPath read those fields rather than taking parameters.
        typedNames.ForEach(valueName =>
        {
          //when the new value is found its name is assigned to _curValueName
          _curValueName = valueName;
          //when the new key is found the Registry SubKey is assigned to _curRegKey
          _curRegKey = registryKey.Name;

          //Ignore the keys already in the Checked List Box
          if (Array.Exists(registryKeySnapShot, MatchesCurrentName) || Array.Exists(_keyArray, MatchesCurrentPath) || IgnoredItemsLB.FindString(StartupItemsCLB.Items.ToString()) >= 0)
          {
            return;
          }
          // AddItem marshals back to the UI thread, so items appear only after this scan has
          // finished.
          Task.Run(() => AddItem(valueName, registryKey.Name, true));
        });
      }
      catch (Exception ex)
      {
        Task.Run(() => ErrorReport(String.Empty, ex));
      }
    }

    /// <summary>
    /// The comparison uses the same "key name\value name" form that AddItem stores in _keyArray,
    /// for example "HKEY_CURRENT_USER\...\Run\A". Null slots in _keyArray never match.
    /// </summary>
    private bool MatchesCurrentPath(string regKeyPath)
    {
      // ReSharper disable once AccessToModifiedClosure
      return regKeyPath == (_curRegKey + "\\" + _curValueName);
    }

    /// <summary>
    /// This is a predicate for Array.Exists, whose fixed signature leaves no room for a second
    /// argument, so the current name is read from a field.
    /// </summary>
    private bool MatchesCurrentName(string oldValueName)
    {
      return oldValueName == _curValueName;
    }

    private void TerminateProcessTimer_Tick(object sender, EventArgs e)
    {
      // Each banned entry is handled in parallel with its own try, so a failure on one entry does
      // not stop the others.
      Parallel.For(0, BannedProcessesListBox.Items.Count, i =>
            {
              try
              {
                // ReSharper disable once AssignNullToNotNullAttribute
                var item = BannedProcessesListBox.Items[i].ToString().EndsWith(".exe", StringComparison.OrdinalIgnoreCase) ? BannedProcessesListBox.Items[i].ToString().Remove(BannedProcessesListBox.Items[i].ToString().Length - 4) : BannedProcessesListBox.Items[i].ToString();

                var processes = Process.GetProcessesByName(item);

                // Exceptions thrown by Kill inside Parallel.ForEach arrive wrapped in
                // AggregateException, so they reach the final general catch rather than the typed
                // ones.
                Parallel.ForEach(processes.ToList(), p => p.Kill());
              }
              catch (Win32Exception wex)
              {
                Task.Run(() => ErrorReport("W32 Process Termination Crash Report", wex));
              }
              catch (NotSupportedException nsex)
              {
                Task.Run(() => ErrorReport("NSEX Process Termination Crash Report", nsex));
              }
              catch (InvalidOperationException ioex)
              {
                Task.Run(() => ErrorReport("IOEX Process Termination Crash Report", ioex));
              }
              catch (Exception ex)
              {
                Task.Run(() => ErrorReport("Process Termination Crash Report", ex));
              }
            }
        );

    }

    private void ApplyButton_Click(object sender, EventArgs e)
    {
      // Changes are applied before the window is minimised.
      ApplyChangesButton.PerformClick();
      MinimiseButton.PerformClick();
    }

    private void ExitButton_Click(object sender, EventArgs e)
    {
      Application.Exit();
    }

    private void AddItem(string entryName, string entryPath, Boolean registryEntryType)
    {
      // Worker threads call this method, so it reposts itself with its three arguments to the UI
      // thread.
      if (InvokeRequired)
      {
        BeginInvoke(new AddItemDelegate(AddItem), new object[] { entryName, entryPath, registryEntryType });
        return;
      }
      // Blank names or paths are dropped, as are names that exactly match an ignored entry.
      if (!String.IsNullOrWhiteSpace(entryName) && !String.IsNullOrWhiteSpace(entryPath) && IgnoredItemsLB.FindStringExact(entryName) < 0)
      {
        try
        {
          string entryType;
          if (registryEntryType)
          {
            // RegistryKey.ToString gives the key's full name, the same form as the
            // registryKey.Name passed in by RegistryAddition. Entries from either RunOnce key get
            // the run-once note.
            entryType = (entryPath == RmhkcuRunOnceKey?.ToString() || entryPath == RmlmRunOnceKey?.ToString()) ? " (Info: Will only ever run once; better to leave as ticked!)" : " (Info: Will run on startup every time; your choice to keep it or not!)";
          }
          else
          {
            entryType = entryPath.Contains("Quick Launch") ? " (Info: Quick Launch Shortcut!)" : " (Info: Will run on startup every time; your choice to keep it or not!)";
          }
          // Add returns the new row's index, and _keyArray stores the full path at that same
          // index, so list rows and paths stay paired. An index beyond the array makes SetValue
          // throw, which is caught and reported.
          var index = StartupItemsCLB.Items.Add((entryName + entryType), true);
          _keyArray.SetValue((entryPath + "\\" + entryName), index);
          ThreatCheck.Enabled = true;

          // The counter is read back from the label and incremented, for example "4" becomes "5".
          TotalStartupLabel.Text = Convert.ToString(Convert.ToInt32(TotalStartupLabel.Text) + 1);
          // Inserting at index 0 keeps the newest entry at the top of the recent list.
          RecentStartupItemsLB.Items.Insert(0, entryName);

          if (entryPath.Contains("Quick Launch"))
          {
            Task.Run(() => UserAlerts("Z.E.R.O. - Quick Launch Monitor: " + StartupItemsCLB.Items.Count.ToString(CultureInfo.InvariantCulture),
              "A new shortcut has been detected in your quick launch tray! View Z.E.R.O for more information.", 9000, "", ToolTipIcon.Warning));
          }
          else
          {
            Task.Run(() => UserAlerts("Z.E.R.O. - Startup registrations: " + StartupItemsCLB.Items.Count.ToString(CultureInfo.InvariantCulture),
              "Your startup has been compromised - An application has registered itself to startup with Windows! View Z.E.R.O. for further information and the necessary actions to take.", 9000, "", ToolTipIcon.Warning));
          }
        }
        catch (Exception ex)
        {
          // The same subject is used whether the entry came from the registry or from a folder
          // watcher.
          Task.Run(() => ErrorReport("FileSystem Watcher ", ex));
        }
      }
    }

    private void FSWatcher_Created(object sender, FileSystemEventArgs e)
    {
      // The full path decides in AddItem whether the file counts as a Quick Launch shortcut,
      // through its "Quick Launch" text.
      Task.Run(() => AddItem(e.Name, e.FullPath, false));
    }

    private void PMSelectAll_Click(object sender, EventArgs e)
    {
      // ReSharper disable once SuggestVarOrType_SimpleTypes
      for (var i = 0; i < StartupItemsCLB.Items.Count; i++)
      {
        StartupItemsCLB.SetItemChecked(i, true);
      }
    }

    private void PMDeselectAll_Click(object sender, EventArgs e)
    {
      // ReSharper disable once SuggestVarOrType_SimpleTypes
      for (var i = 0; i < StartupItemsCLB.Items.Count; i++)
      {
        StartupItemsCLB.SetItemChecked(i, false);
      }
    }

    /// <summary>
    /// Any successful response from the update URL counts as connected. Any exception, including
    /// the WebException that GetResponse throws for error statuses, gives false. The call blocks,
    /// so it is only used from ErrorReport, which runs on the thread pool.
    /// </summary>
    private bool InternetConnected()
    {
      bool result;
      try
      {
        // ReSharper disable once SuggestVarOrType_SimpleTypes
        // ReSharper disable once UseObjectOrCollectionInitializer
        var request = (HttpWebRequest)WebRequest.Create(_zero.UpdateUrl);
        // ReSharper disable once SuggestVarOrType_SimpleTypes
        var response = (HttpWebResponse)request.GetResponse();
        result = true;
        response.Close();

      }
      catch
      {
        result = false;
      }
      return result;
    }

    //this is active only on error
    private void ErrorReport(string subject, Exception ex)
    {
      // Without a connection nothing is sent and the tray icon is left unchanged.
      if (!InternetConnected()) return;

      // The subject is completed with the user name and a revision-date prefix. For example, "W32
      // Process Termination Crash Report" with user "x" becomes " (Revised: <short date>) W32
      // Process Termination Crash Report from x".
      if (String.IsNullOrWhiteSpace(subject))
      {
        subject = " Crash Report from " + _zero.GetEnvironmentVariable("%USERNAME%");
      }
      else
      {
        subject += " from " + _zero.GetEnvironmentVariable("%USERNAME%");
      }

      subject = " (Revised: " + _zero.RevisedOn.ToShortDateString() + ") " + subject;

      // The icon changes on the UI thread; the report is sent from the calling thread.
      MethodInvoker showError = () => TrayIcon.Icon = _errorIcon;
      // The restored icon reflects the startup monitor's state: the application icon when it is
      // checked, the error icon when it is not.
      MethodInvoker showState = () => TrayIcon.Icon = EnableStartupMonitorCB.Checked ? _zeroIcon : _errorIcon;
      try
      {
        // The tray shows the error icon while the report is sent. The finally block restores the
        // icon of the startup monitor's state even if sending throws.
        if (InvokeRequired) BeginInvoke(showError); else showError();

        _zero.ErrorReport("Z.E.R.O. System Suite Startup Monitor", subject, ex);
      }
      finally
      {
        if (InvokeRequired) BeginInvoke(showState); else showState();
      }
    }

    private void TIExit_Click(object sender, EventArgs e)
    {
      // The tray exit item reuses the exit button's handler.
      ExitButton_Click(sender, e);
    }

    private void TIIgnore_Click(object sender, EventArgs e)
    {
      // The form is minimised and then hidden, so it leaves both the screen and the taskbar while
      // the tray icon stays.
      WindowState = FormWindowState.Minimized;
      Hide();
    }
  }
}
