/*
 * Switches two protection features on and off and keeps the window, tray icon and tray menu in
 * step with them: startup monitoring, which watches seventeen startup registry keys plus two
 * folder watchers, and process protection, which runs a termination timer. The registry keys are
 * opened when the form is constructed, and each is paired with a snapshot array and a
 * RegistryMonitor. ToggleStartupProtectionStatus starts or stops those monitors only for an
 * administrator, and ToggleProcessProtectionStatus switches the timer. Each toggle sets its own
 * checkbox and reads the other's to choose the combined status text, so the two checkboxes act as
 * state shared between them. Load detaches itself and passes the rest of initialisation to a
 * thread-pool task.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using Microsoft.Win32;
using System.Threading.Tasks;
using RegistryUtils;
using Task = System.Threading.Tasks.Task;
using Timer = System.Windows.Forms.Timer;
using ZEROShared;

namespace SystemZERO
{
    public partial class SystemZeroForm : Form
    {

        #region Variables

        #region SystemZERO Variables

        /// <summary>
        /// Capacity of every snapshot and key array. Each holds at most 256 entries.
        /// </summary>
        private const int ArraySize = 256;
        /// <summary>
        /// Tracks whether the tray currently shows its normal image.
        /// </summary>
        private bool _origTrayImg = true;

        private int _selectedPanel;

        /// <summary>
        /// The readonly modifier fixes only the array reference. Its 256 slots start as null and
        /// can still be overwritten.
        /// </summary>
        private readonly string[] _keyArray = new string[ArraySize];
        /// <summary>
        /// A single instance serves every call. ToggleStartupProtectionStatus asks it IsAdmin on
        /// each call, so the result can differ between calls and is never cached here.
        /// </summary>
        private readonly Zero _zero = new Zero();

        /// <summary>
        /// ToggleStartupProtectionStatus puts _zeroIcon on the tray when startup protection turns
        /// on and _errorIcon when it turns off with administrator rights. These fields start null,
        /// so they must be assigned before that method runs.
        /// </summary>
        private Icon _zeroIcon, _shieldIcon, _errorIcon;
        /// <summary>
        /// These images start null. _shieldOk and _shieldCancel fill the overall and system status
        /// boxes, and _aTick and _aCross fill the per-monitor status boxes. Both toggles read them,
        /// so they need values before either toggle is first called.
        /// </summary>
        private Image _shieldOk, _shieldInfo, _shieldCancel, _aTick, _aCross;

        /// <summary>
        /// These delegate types match the parameter lists of the form's methods with related names.
        /// UserAlertsDelegate, for example, takes the same title, text, timeout, picture name and
        /// balloon icon that ToggleStartupProtectionStatus passes to UserAlerts.
        /// </summary>
        private delegate void InitialiseSoftwareDelegate();
        private delegate void InitialiseOnDisplayDelegate();
        /// <summary>
        /// The bool flags whether the entry being added comes from the registry, as opposed to some
        /// other source. The two strings carry the entry's name and its path.
        /// </summary>
        private delegate void AddItemDelegate(string entryName, string entryPath, bool registryEntryType);
        private delegate void UpdateRoutineDelegate();
        private delegate void UserAlertsDelegate(string title, string text, int timeout, string picture, ToolTipIcon icon);
        /// <summary>
        /// The single bool carries the optimiser's new on or off state.
        /// </summary>
        private delegate void ToggleProcessOptimiserStatusDelegate(bool optimiserStatus);

        #endregion

        #region Startup Monitor Registry Monitoring

        // Registry snapshot arrays
        private string[] _hklmRunSnapShot = new string[ArraySize];
        /// <summary>
        /// Each snapshot array is paired by name with one RegistryMonitor field and one RegistryKey
        /// field below. There are seventeen of each, and every array starts with 256 null slots.
        /// </summary>
        private string[] _hklmRunOnceSnapShot = new string[ArraySize];
        private string[] _hkcuRunSnapShot = new string[ArraySize];
        private string[] _hkcuRunOnceSnapShot = new string[ArraySize];
        private string[] _hklmRunOnceExSnapShot = new string[ArraySize];
        private string[] _rmhkcuRunServicesSnapShot = new string[ArraySize];
        private string[] _rmhkcuRunServicesOnceSnapShot = new string[ArraySize];
        private string[] _rmhkcuPoliciesRunSnapShot = new string[ArraySize];
        private string[] _rmhklmRunServicesSnapShot = new string[ArraySize];
        private string[] _rmhklmRunServicesOnceSnapShot = new string[ArraySize];
        /// <summary>
        /// RunService and RunServiceOnce (singular) are separate keys from RunServices and
        /// RunServicesOnce. Each has its own snapshot, monitor and key field.
        /// </summary>
        private string[] _rmhklmRunServiceSnapShot = new string[ArraySize];
        private string[] _rmhklmRunServiceOnceSnapShot = new string[ArraySize];
        private string[] _rmhklmPoliciesRunSnapShot = new string[ArraySize];
        /// <summary>
        /// Unlike the Run-style snapshots, this one is paired with the Winlogon key.
        /// </summary>
        private string[] _rmhklmUserInitSnapShot = new string[ArraySize];
        private string[] _rmhkcuWindowsKeySnapShot = new string[ArraySize];
        /// <summary>
        /// These two are paired with the Wow6432Node copies of the machine Run and RunOnce keys.
        /// </summary>
        private string[] _rmhklmWow6432NodeRunKeySnapShot = new string[ArraySize];
        private string[] _rmhklmWow6432NodeRunOnceKeySnapShot = new string[ArraySize];

        /// <summary>
        /// These start as null and are only used behind the matching key-property checks in
        /// ToggleStartupProtectionStatus.
        /// </summary>
        private RegistryMonitor _rmlmRun = null;
        /// <summary>
        /// Every one of these monitors is used only behind a check that its matching key field is
        /// non-null, in the same order as the key fields below.
        /// </summary>
        private RegistryMonitor _rmlmRunOnce = null;
        private RegistryMonitor _rmhkcuRun = null;
        private RegistryMonitor _rmhkcuRunOnce = null;
        private RegistryMonitor _rmhklmRunOnceEx = null;
        private RegistryMonitor _rmhkcuRunServices = null;
        private RegistryMonitor _rmhkcuRunServicesOnce = null;
        private RegistryMonitor _rmhkcuPoliciesRun = null;
        private RegistryMonitor _rmhklmRunServices = null;
        private RegistryMonitor _rmhklmRunServicesOnce = null;
        private RegistryMonitor _rmhklmRunService = null;
        private RegistryMonitor _rmhklmRunServiceOnce = null;
        private RegistryMonitor _rmhklmPoliciesRun = null;
        /// <summary>
        /// This monitor is paired with the Winlogon key rather than a Run key.
        /// </summary>
        private RegistryMonitor _rmhklmUserInit = null;
        private RegistryMonitor _rmhkcuWindows = null;
        private RegistryMonitor _rmhklmWow6432NodeRun = null;
        private RegistryMonitor _rmhklmWow6432NodeRunOnce = null;

        /// <summary>
        /// Watched startup keys, opened read-only; null where the key does not exist.
        /// </summary>
        private readonly RegistryKey RmlmRunKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
        /// <summary>
        /// These are field initializers, so each key is opened once when the form object is
        /// created, before the constructor body runs. Because the fields are readonly and set only
        /// here, a key that is created later stays null for this form, and its monitor is never
        /// started or stopped.
        /// </summary>
        private readonly RegistryKey RmlmRunOnceKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce");
        private readonly RegistryKey RmhkcuRunKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
        private readonly RegistryKey RmhkcuRunOnceKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce");
        /// <summary>
        /// This path and the ones below begin with "Software" rather than "SOFTWARE". Registry key
        /// names are case-insensitive, so both spellings open the same key.
        /// </summary>
        private readonly RegistryKey RmhklmRunOnceExKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnceEx");
        private readonly RegistryKey RmhkcuRunServicesKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServices");
        private readonly RegistryKey RmhkcuRunServicesOnceKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServicesOnce");
        /// <summary>
        /// The same Policies\Explorer\Run path is opened under both the current user and the local
        /// machine. Each has its own field and monitor.
        /// </summary>
        private readonly RegistryKey RmhkcuPoliciesRunKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\Run");
        private readonly RegistryKey RmhklmRunServicesKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServices");
        private readonly RegistryKey RmhklmRunServicesOnceKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServicesOnce");
        private readonly RegistryKey RmhklmRunServiceKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunService");
        private readonly RegistryKey RmhklmRunServiceOnceKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServiceOnce");
        private readonly RegistryKey RmhklmPoliciesRunKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\Run");
        /// <summary>
        /// The whole Winlogon key is opened, not one value under it.
        /// </summary>
        private readonly RegistryKey RmhklmUserInitKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon");
        private readonly RegistryKey RmhkcuWindowsKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Windows");
        /// <summary>
        /// On 64-bit Windows, the Wow6432Node branch holds the 32-bit view of the machine Run keys,
        /// so entries placed there are missed by the plain Run key fields.
        /// </summary>
        private readonly RegistryKey RmhklmWow6432NodeRunKey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run");
        private readonly RegistryKey RmhklmWow6432NodeRunOnceKey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce");

        #endregion

        #region Controls

        private IContainer components;
        /// <summary>
        /// Its Enabled flag follows the process protection state. ToggleProcessProtectionStatus
        /// sets it to the same bool it is given.
        /// </summary>
        private Timer TerminateProcessTimer;
        private NotifyIcon TrayIcon;
        /// <summary>
        /// Both folder watchers have EnableRaisingEvents set together with startup protection. The
        /// non-administrator path forces both off.
        /// </summary>
        private FileSystemWatcher FSWatcher;
        private FileSystemWatcher FSWatcherPersonal;
        private ContextMenuStrip StartupListPopup;
        private ToolStripMenuItem PMSelectAll;
        private ToolStripMenuItem PMDeselectAll;
        private ContextMenuStrip TrayIconPopup;
        private ToolStripMenuItem TIIgnore;
        private ToolStripMenuItem TIExit;
        private OpenFileDialog OpenDialogue;
        private ToolStripMenuItem TIShowForm;
        private ToolStripMenuItem TIBanProcesses;
        private ToolStripMenuItem TIHideForm;
        private ToolStripMenuItem TIEnableProcess;
        private ToolStripMenuItem TIZEROSystemManager;
        private ToolStripSeparator TISeperator1;
        private ToolStripSeparator TISeperator2;
        private ImageList IconList;
        private ImageList ThreatLevel;
        private Timer ThreatCheck;
        private ToolStripMenuItem TIWebsiteUpdate;
        private ToolStripMenuItem TIAutoUpdate;
        private ToolStripSeparator TISeperator3;
        private ContextMenuStrip ActiveProcessPopup;
        private ToolStripMenuItem TIEndProcess;
        private ToolStripMenuItem TIBanProcess;
        private ToolStripMenuItem TITaskManager;
        private ToolStripMenuItem TITransparency;
        private Timer CleanupTimer;
        private Panel StatusPanel;
        private LinkLabel StatusLL;
        private PictureBox ZEROSystemImage;
        private LinkLabel EnableStatusLL;
        private LinkLabel DisableStatusLL;
        private Panel MainPanel;
        private LinkLabel CopyrightLinkLabel;
        private PictureBox StatusImage;
        private Panel StartupPanel;
        private PictureBox StartupImage;
        private LinkLabel DisableStartupLL;
        private LinkLabel EnableStartupLL;
        private LinkLabel StartupLL;
        private Panel ProcessPanel;
        private PictureBox ProcessImage;
        private LinkLabel DisableProcessLL;
        private LinkLabel EnableProcessLL;
        private LinkLabel ProcessLL;
        private Panel OptionPanel;
        private PictureBox OptionImage;
        private LinkLabel RestoreDefaultsLL;
        private LinkLabel CheckUpdateLL;
        private LinkLabel OptionLL;
        private Label MessageLabel;
        private PictureBox BGImage;
        private Panel EmptyPanel;
        private PictureBox ZEROLogoImage;
        private PictureBox ZEROTextImage;
        private GroupBox StartupMonitorGB;
        private GroupBox ProcessMonitorGB;
        private GroupBox StatusGB;
        private ImageList StatusImageList;
        private Button ExitButton;
        private Button MinimiseButton;
        private Button ApplyChangesButton;
        private Button ApplyButton;
        private GroupBox OptionsGB;
        private Panel OptionsSubPanel;
        private ImageList PoshIcons;
        private Label TipsLabel;
        private FileSystemWatcher QuickLaunchFSW;
        private Label DustBinLabel;
        private Button EmptyDustBinButton;
        private Button RestoreItemButton;
        private DataGridView DustBinGridView;
        private ToolTip ToolTip;
        private ToolStripMenuItem TIEnableStartup;
        /// <summary>
        /// ToggleStartupProtectionStatus and ToggleProcessProtectionStatus switch its text between
        /// "Enable Complete Protection" and "Disable Complete Protection". It reads "Disable" only
        /// when both monitors end up on.
        /// </summary>
        private ToolStripMenuItem TIComplete;
        private Button StartupManagerButton;
        private Timer ProcessOptimiseTimer;
        private ContextMenuStrip ProcessPopup;
        private ToolStripMenuItem ProcessAddMI;
        private ToolStripMenuItem ProcessRemoveMI;
        private ToolStripMenuItem TIEnabledOptimiser;
        private A1Panel ProtectionLogA1Panel;
        private Panel ProtectionLogPanel;
        private ListBox RecentProcessItemsLB;
        private ListBox RecentStartupItemsLB;
        private Label ProcessSuspendedLabel;
        private Label RecentStartupHeadingLabel;
        private Label TotalProcessLabel;
        private Label TotalStartupLabel;
        private Label TotalProcessMessageLabel;
        private Label ItemsBlockedMessageLabel;
        private A1Panel ProtectionSummaryA1Panel;
        private Panel ProtectionSummaryPanel;
        private Label OptimiseStatusLabel;
        private LinkLabel OptimiseStatusFixLL;
        private PictureBox ProcessOptimiserStatusPB;
        private LinkLabel StartupStatusFixLL;
        private LinkLabel ProcessStatusFixLL;
        private Label ProcessStatusLabel;
        private Label StartupStatusLabel;
        private PictureBox ProcessStatusPictureBox;
        private PictureBox StartupStatusPictureBox;
        private Label ProcessMonitorProtectionStatusLabel;
        private Label StartupMonitorProtectionStatusLabel;
        private A1Panel OptionsMainA1Panel;
        private Panel OptionsMainPanel;
        private CheckBox EnableToolTipsCB;
        private Button ZEROStartupButton;
        private CheckBox HideExitCB;
        private CheckBox QuickLaunchCB;
        private CheckBox RepairCB;
        private CheckBox AlertCB;
        private Label HintsLabel;
        private CheckBox DustbinCollectionCB;
        private A1Panel StartupItemsA1Panel;
        private Panel StartupItemsPanel;
        private CheckedListBox StartupItemsCLB;
        /// <summary>
        /// ToggleProcessProtectionStatus reads this checkbox to decide the combined status text,
        /// and ToggleStartupProtectionStatus writes it.
        /// </summary>
        private CheckBox EnableStartupMonitorCB;
        private Button AddIgnoreButton;
        private Label StartupItemsLabel;
        private A1Panel IgnoredItemsA1Panel;
        private Panel IgnoredItemsPanel;
        private ListBox IgnoredItemsLB;
        private Button DeleteIgnoreButton;
        private Label IgnoredItemsLabel;
        private A1Panel ActiveProcessA1Panel;
        private Panel ActiveProcessPanel;
        private Button OptimiseProcessButton;
        private Button RefreshListButton;
        private Button BanListButton;
        private CheckedListBox ActiveProcessCLB;
        private Label ActiveProcessLabel;
        private A1Panel SuspendedProcessA1Panel;
        private Panel SuspendedProcessPanel;
        /// <summary>
        /// When process protection is switched on, its item count is copied into TotalProcessLabel.
        /// That copy is not refreshed automatically when items change afterwards.
        /// </summary>
        private ListBox BannedProcessesListBox;
        private Button RemoveButton;
        private Button BrowseButton;
        private Label BannedProcessesLabel;
        private Button BanTextButton;
        private TextBox ProcessTextEdit;
        private Label ProcessNameLabel;
        private A1Panel ProcessExtraA1Panel;
        private Panel ProcessExtraPanel;
        private Button RemoveOptimiseButton;
        private CheckBox EnableProcessOptimiserCheckBox;
        private Button TaskManagerButton;
        private ListBox OptimiseProcessesListBox;
        private Label ProgOptimiserLabel;
        private Button OptimiseProgrammeButton;
        /// <summary>
        /// ToggleStartupProtectionStatus reads this checkbox to decide the combined status text,
        /// and ToggleProcessProtectionStatus writes it.
        /// </summary>
        private CheckBox EnableProcessMonitorCB;
        private A1Panel ProtectionSummarySubA1Panel;
        private Panel ProtectionSummarySubPanel;
        /// <summary>
        /// Both toggle methods write this label's text. Whichever toggle ran last decides what it
        /// shows.
        /// </summary>
        private LinkLabel OverallStatusLabel;
        private Button UpdateButton;
        private PictureBox OverallStatusPictureBox;

        #endregion

        #endregion

        #region Init

        /// <summary>
        /// These three start as empty strings rather than null, so reading them before any
        /// assignment gives "".
        /// </summary>
        private string _curValueName = string.Empty;
        private string _curRegKey = string.Empty;
        private string _section = string.Empty;

        /// <summary>
        /// The field initializers, including every registry key open, run before this body. The
        /// rest of setup waits for the Load event.
        /// </summary>
        public SystemZeroForm()
        {
            // Init
            InitializeComponent();
        }

        /// <summary>
        /// Applies the process monitor state to the status labels, the tray menu text, the checkbox
        /// and the termination timer. The overall status text also depends on the current startup
        /// checkbox.
        /// </summary>
        private void ToggleProcessProtectionStatus(bool processStatus)
        {
            // The combined text depends on both states. Process on with startup checked gives
            // "Complete Protection". Process off with startup checked gives "protected". With
            // startup unchecked, it reads "no longer protected" whatever processStatus is. This
            // method never changes the overall picture box or the tray icon, so those keep what
            // the startup toggle last set.
            if (processStatus)
            {
                // The image comes from _aTick, so that field must already be assigned, or the box
                // is cleared.
                ProcessStatusPictureBox.Image = _aTick;
                ProcessStatusLabel.Text = "Process Monitor Protection is enabled";
                // When enabled, the count shown is the number of banned entries at this moment.
                // When disabled, it is forced to "0" no matter how many entries are listed.
                TotalProcessLabel.Text = BannedProcessesListBox.Items.Count.ToString(CultureInfo.InvariantCulture);
                // The tray menu item offers the opposite action to the current state.
                TIEnableProcess.Text = "Disable Process Monitor";
            }
            else
            {
                ProcessStatusPictureBox.Image = _aCross;
                ProcessStatusLabel.Text = "Process Monitor Protection is disabled";
                // For example, with five banned entries listed, disabling still shows "0" here,
                // and re-enabling shows "5" again.
                TotalProcessLabel.Text = "0";
                TIEnableProcess.Text = "Enable Process Monitor";
            }

            // The fix link appears only while process protection is off.
            ProcessStatusFixLL.Visible = !processStatus;
            // Assigning Checked raises CheckedChanged only when the value really changes. A
            // repeated call with the same status therefore raises no second event.
            EnableProcessMonitorCB.Checked = processStatus;
            // The termination timer runs only while process protection is on.
            TerminateProcessTimer.Enabled = processStatus;

            // When both monitors are enabled, the complete-protection text is used and the method
            // returns early, skipping the single-monitor messages below.
            if (EnableStartupMonitorCB.Checked)
            {
                // Worked case: the startup checkbox is ticked and processStatus is true. The
                // complete-protection texts are set and the method returns.
                if (processStatus)
                {
                    OverallStatusLabel.Text = "Z.E.R.O. System Suite Complete Protection has been enabled!";
                    TIComplete.Text = "Disable Complete Protection";
                    return;
                }
            }

            // Reached when at least one monitor is off. If startup is on, the user is still shown
            // as protected even though the process monitor is off.
            if (EnableStartupMonitorCB.Checked)
            {
                // Worked case: startup is ticked and processStatus is false. The text still reads
                // as protected, but the tray item offers to enable complete protection.
                OverallStatusLabel.Text = "You're protected by Z.E.R.O. System Suite!";
                TIComplete.Text = "Enable Complete Protection";
            }
            else
            {
                // Here the startup checkbox is unticked, so the user is shown as unprotected
                // whatever processStatus is.
                OverallStatusLabel.Text = "You're no longer protected. Click here to fix this issue...";
                TIComplete.Text = "Enable Complete Protection";
            }
        }

        /// <summary>
        /// Switches startup protection on or off and keeps the UI, the tray icon and the overall
        /// status text in step. Monitoring only changes when the user is an administrator. Without
        /// administrator rights, every monitor is stopped whatever startupStatus says, and the
        /// enable and disable links are hidden so the user cannot retry.
        /// </summary>
        private void ToggleStartupProtectionStatus(bool startupStatus)
        {
            // The rights check runs on every call. If it fails, the else branch below only ever
            // stops monitors and resets the display.
            if (_zero.IsAdmin())
            {
                if (startupStatus)
                {
                    // Each monitor is started only when its key property is non-null and the
                    // monitor is not already running, so calling this again with true leaves
                    // running monitors alone.
                    if (RmlmRunKey != null)
                        if (!_rmlmRun.IsMonitoring)
                            _rmlmRun.Start();
                    // This guard pattern repeats for all seventeen key and monitor pairs, in the
                    // same order as the field declarations. A key that was missing at construction
                    // skips its monitor entirely.
                    if (RmlmRunOnceKey != null)
                        if (!_rmlmRunOnce.IsMonitoring)
                            _rmlmRunOnce.Start();
                    if (RmhkcuRunKey != null)
                        if (!_rmhkcuRun.IsMonitoring)
                            _rmhkcuRun.Start();
                    if (RmhkcuRunOnceKey != null)
                        if (!_rmhkcuRunOnce.IsMonitoring)
                            _rmhkcuRunOnce.Start();
                    // RunOnceEx is watched only on the local machine hive. No current-user
                    // counterpart is opened.
                    if (RmhklmRunOnceExKey != null)
                        if (!_rmhklmRunOnceEx.IsMonitoring)
                            _rmhklmRunOnceEx.Start();
                    if (RmhkcuRunServicesKey != null)
                        if (!_rmhkcuRunServices.IsMonitoring)
                            _rmhkcuRunServices.Start();
                    if (RmhkcuRunServicesOnceKey != null)
                        if (!_rmhkcuRunServicesOnce.IsMonitoring)
                            _rmhkcuRunServicesOnce.Start();
                    if (RmhkcuPoliciesRunKey != null)
                        if (!_rmhkcuPoliciesRun.IsMonitoring)
                            _rmhkcuPoliciesRun.Start();
                    if (RmhklmRunServicesKey != null)
                        if (!_rmhklmRunServices.IsMonitoring)
                            _rmhklmRunServices.Start();
                    if (RmhklmRunServicesOnceKey != null)
                        if (!_rmhklmRunServicesOnce.IsMonitoring)
                            _rmhklmRunServicesOnce.Start();
                    if (RmhklmRunServiceKey != null)
                        if (!_rmhklmRunService.IsMonitoring)
                            _rmhklmRunService.Start();
                    if (RmhklmRunServiceOnceKey != null)
                        if (!_rmhklmRunServiceOnce.IsMonitoring)
                            _rmhklmRunServiceOnce.Start();
                    if (RmhklmPoliciesRunKey != null)
                        if (!_rmhklmPoliciesRun.IsMonitoring)
                            _rmhklmPoliciesRun.Start();
                    // The Winlogon key's monitor starts like the Run-style monitors, through the
                    // same null and IsMonitoring checks.
                    if (RmhklmUserInitKey != null)
                        if (!_rmhklmUserInit.IsMonitoring)
                            _rmhklmUserInit.Start();
                    if (RmhkcuWindowsKey != null)
                        if (!_rmhkcuWindows.IsMonitoring)
                            _rmhkcuWindows.Start();
                    // The two Wow6432Node monitors come last in the start order.
                    if (RmhklmWow6432NodeRunKey != null)
                        if (!_rmhklmWow6432NodeRun.IsMonitoring)
                            _rmhklmWow6432NodeRun.Start();
                    if (RmhklmWow6432NodeRunOnceKey != null)
                        if (!_rmhklmWow6432NodeRunOnce.IsMonitoring)
                            _rmhklmWow6432NodeRunOnce.Start();

                    // The overall text set here is only provisional. The checks below overwrite it
                    // depending on whether the process monitor is also on.
                    OverallStatusPictureBox.Image = _shieldOk;
                    OverallStatusLabel.Text = "You're protected by Z.E.R.O. System Suite!";
                    ZEROSystemImage.Image = _shieldOk;
                    StartupStatusPictureBox.Image = _aTick;
                    StartupStatusLabel.Text = "Startup Monitor Protection is enabled";
                    TIEnableStartup.Text = "Disable Startup Monitor";
                    // On success, the tray shows _zeroIcon. The off branch below switches it to
                    // _errorIcon.
                    TrayIcon.Icon = _zeroIcon;
                }
                else
                {
                    // Stopping uses the same guards as starting, so calling with false twice stops
                    // nothing extra.
                    if (RmlmRunKey != null)
                        if (_rmlmRun.IsMonitoring)
                            _rmlmRun.Stop();
                    // The stop order mirrors the start order above. Each stop is guarded by
                    // IsMonitoring, so a monitor that never started is left alone.
                    if (RmlmRunOnceKey != null)
                        if (_rmlmRunOnce.IsMonitoring)
                            _rmlmRunOnce.Stop();
                    if (RmhkcuRunKey != null)
                        if (_rmhkcuRun.IsMonitoring)
                            _rmhkcuRun.Stop();
                    if (RmhkcuRunOnceKey != null)
                        if (_rmhkcuRunOnce.IsMonitoring)
                            _rmhkcuRunOnce.Stop();
                    if (RmhklmRunOnceExKey != null)
                        if (_rmhklmRunOnceEx.IsMonitoring)
                            _rmhklmRunOnceEx.Stop();
                    if (RmhkcuRunServicesKey != null)
                        if (_rmhkcuRunServices.IsMonitoring)
                            _rmhkcuRunServices.Stop();
                    if (RmhkcuRunServicesOnceKey != null)
                        if (_rmhkcuRunServicesOnce.IsMonitoring)
                            _rmhkcuRunServicesOnce.Stop();
                    if (RmhkcuPoliciesRunKey != null)
                        if (_rmhkcuPoliciesRun.IsMonitoring)
                            _rmhkcuPoliciesRun.Stop();
                    if (RmhklmRunServicesKey != null)
                        if (_rmhklmRunServices.IsMonitoring)
                            _rmhklmRunServices.Stop();
                    if (RmhklmRunServicesOnceKey != null)
                        if (_rmhklmRunServicesOnce.IsMonitoring)
                            _rmhklmRunServicesOnce.Stop();
                    if (RmhklmRunServiceKey != null)
                        if (_rmhklmRunService.IsMonitoring)
                            _rmhklmRunService.Stop();
                    if (RmhklmRunServiceOnceKey != null)
                        if (_rmhklmRunServiceOnce.IsMonitoring)
                            _rmhklmRunServiceOnce.Stop();
                    if (RmhklmPoliciesRunKey != null)
                        if (_rmhklmPoliciesRun.IsMonitoring)
                            _rmhklmPoliciesRun.Stop();
                    if (RmhklmUserInitKey != null)
                        if (_rmhklmUserInit.IsMonitoring)
                            _rmhklmUserInit.Stop();
                    if (RmhkcuWindowsKey != null)
                        if (_rmhkcuWindows.IsMonitoring)
                            _rmhkcuWindows.Stop();
                    if (RmhklmWow6432NodeRunKey != null)
                        if (_rmhklmWow6432NodeRun.IsMonitoring)
                            _rmhklmWow6432NodeRun.Stop();
                    if (RmhklmWow6432NodeRunOnceKey != null)
                        if (_rmhklmWow6432NodeRunOnce.IsMonitoring)
                            _rmhklmWow6432NodeRunOnce.Stop();

                    // Both shield images switch to _shieldCancel, so the overall picture box shows
                    // the cancel shield even if process protection is still on.
                    StartupStatusPictureBox.Image = _aCross;
                    OverallStatusLabel.Text = "You're no longer protected. Click here to fix this issue...";
                    ZEROSystemImage.Image = _shieldCancel;
                    OverallStatusPictureBox.Image = _shieldCancel;
                    StartupStatusLabel.Text = "Startup Monitor Protection is disabled";
                    TIEnableStartup.Text = "Enable Startup Monitor";
                    // The tray shows _errorIcon while startup protection is off with administrator
                    // rights.
                    TrayIcon.Icon = _errorIcon;
                }

                // The two folder watchers follow the registry monitors, so turning startup
                // protection off also stops watching the startup folders.
                FSWatcher.EnableRaisingEvents = startupStatus;
                // The second folder watcher follows the same flag as the first, so the two never
                // differ after this call.
                FSWatcherPersonal.EnableRaisingEvents = startupStatus;
                // Setting Checked raises CheckedChanged only when the value actually changes. It
                // is set before the process checkbox is read below, so the combined status
                // reflects the new startup state.
                EnableStartupMonitorCB.Checked = startupStatus;
                // The fix link appears only while startup protection is off.
                StartupStatusFixLL.Visible = !startupStatus;

                // When both monitors are on, the "Complete Protection" text wins, and the method
                // returns before the single-monitor texts below can replace it.
                if (EnableProcessMonitorCB.Checked)
                {
                    // Worked case: the process checkbox is ticked and startupStatus is true. The
                    // complete-protection texts are set and the method returns with the shield
                    // images already on _shieldOk.
                    if (startupStatus)
                    {
                        OverallStatusLabel.Text = "Z.E.R.O. System Suite Complete Protection has been enabled!";
                        TIComplete.Text = "Disable Complete Protection";
                        return;
                    }
                }

                // Reached when at least one monitor is off. The text then depends only on
                // startupStatus, so the process monitor being on alone still reads as unprotected
                // here.
                if (startupStatus)
                {
                    // Reached with startup on and process off. The overall picture box stays on
                    // the _shieldOk set earlier in this call.
                    OverallStatusLabel.Text = "You're protected by Z.E.R.O. System Suite!";
                    TIComplete.Text = "Enable Complete Protection";
                }
                else
                {
                    // Reached with startup off. This repeats the text already set in the stop
                    // branch and also resets the tray item.
                    OverallStatusLabel.Text = "You're no longer protected. Click here to fix this issue...";
                    TIComplete.Text = "Enable Complete Protection";
                }
            }
            else
            {
                // Without administrator rights, every monitor that is running is stopped, even
                // when startupStatus is true. This branch never starts anything.
                if (RmlmRunKey != null)
                    if (_rmlmRun.IsMonitoring)
                        _rmlmRun.Stop();
                // The same seventeen guarded stops as in the administrator off branch, in the same
                // order.
                if (RmlmRunOnceKey != null)
                    if (_rmlmRunOnce.IsMonitoring)
                        _rmlmRunOnce.Stop();
                if (RmhkcuRunKey != null)
                    if (_rmhkcuRun.IsMonitoring)
                        _rmhkcuRun.Stop();
                if (RmhkcuRunOnceKey != null)
                    if (_rmhkcuRunOnce.IsMonitoring)
                        _rmhkcuRunOnce.Stop();
                if (RmhklmRunOnceExKey != null)
                    if (_rmhklmRunOnceEx.IsMonitoring)
                        _rmhklmRunOnceEx.Stop();
                if (RmhkcuRunServicesKey != null)
                    if (_rmhkcuRunServices.IsMonitoring)
                        _rmhkcuRunServices.Stop();
                if (RmhkcuRunServicesOnceKey != null)
                    if (_rmhkcuRunServicesOnce.IsMonitoring)
                        _rmhkcuRunServicesOnce.Stop();
                if (RmhkcuPoliciesRunKey != null)
                    if (_rmhkcuPoliciesRun.IsMonitoring)
                        _rmhkcuPoliciesRun.Stop();
                if (RmhklmRunServicesKey != null)
                    if (_rmhklmRunServices.IsMonitoring)
                        _rmhklmRunServices.Stop();
                if (RmhklmRunServicesOnceKey != null)
                    if (_rmhklmRunServicesOnce.IsMonitoring)
                        _rmhklmRunServicesOnce.Stop();
                if (RmhklmRunServiceKey != null)
                    if (_rmhklmRunService.IsMonitoring)
                        _rmhklmRunService.Stop();
                if (RmhklmRunServiceOnceKey != null)
                    if (_rmhklmRunServiceOnce.IsMonitoring)
                        _rmhklmRunServiceOnce.Stop();
                if (RmhklmPoliciesRunKey != null)
                    if (_rmhklmPoliciesRun.IsMonitoring)
                        _rmhklmPoliciesRun.Stop();
                if (RmhklmUserInitKey != null)
                    if (_rmhklmUserInit.IsMonitoring)
                        _rmhklmUserInit.Stop();
                if (RmhkcuWindowsKey != null)
                    if (_rmhkcuWindows.IsMonitoring)
                        _rmhkcuWindows.Stop();
                if (RmhklmWow6432NodeRunKey != null)
                    if (_rmhklmWow6432NodeRun.IsMonitoring)
                        _rmhklmWow6432NodeRun.Stop();
                if (RmhklmWow6432NodeRunOnceKey != null)
                    if (_rmhklmWow6432NodeRunOnce.IsMonitoring)
                        _rmhklmWow6432NodeRunOnce.Stop();

                // The overall images switch to the cancel shield, as in the administrator off
                // branch, but the tray icon is left as it was.
                StartupStatusPictureBox.Image = _aCross;
                ZEROSystemImage.Image = _shieldCancel;
                OverallStatusPictureBox.Image = _shieldCancel;
                // This branch leaves TIEnableStartup and TIComplete unchanged. Only the labels,
                // images, watchers and checkbox are reset.
                StartupStatusLabel.Text = "Start up Monitor Protection is disabled";
                // Both folder watchers are turned off directly here, instead of following
                // startupStatus.
                FSWatcher.EnableRaisingEvents = false;
                FSWatcherPersonal.EnableRaisingEvents = false;
                // Unticking the checkbox here means a later ToggleProcessProtectionStatus call
                // sees startup as off and shows the unprotected text.
                EnableStartupMonitorCB.Checked = false;
                // The fix link is hidden as well, because the fix would also need administrator
                // rights.
                StartupStatusFixLL.Visible = false;
                // Both links are hidden, and nothing in this method makes them visible again, even
                // when the administrator branch runs later.
                EnableStartupLL.Visible = false;
                DisableStartupLL.Visible = false;
                // This text differs from the administrator off text. It names the missing
                // privileges instead of offering a fix link.
                OverallStatusLabel.Text = "You're no longer protected. Start up Monitor requires Administrator privileges...";
                // The alert runs on a thread-pool task, so this method returns without waiting for
                // it.
                Task.Run(() => UserAlerts("Z.E.R.O. System Suite ", "Administrator privileges are required to enable or disable the Start up Monitor feature!", 7000, "error", ToolTipIcon.Error));
            }
        }

        /// <summary>
        /// Initialisation runs on a thread-pool task, so the form can appear before
        /// InitialiseSoftware has finished. It runs once: Mono raises Load again when the form's
        /// handle is recreated (ShowInTaskbar), .NET does not.
        /// </summary>
        private void SystemZEROForm_Load(object sender, EventArgs e)
        {
            // The handler is detached before any other work, so a second Load raised during or
            // after initialisation finds nothing to run.
            Load -= SystemZEROForm_Load;
            // The returned Task is not awaited, so Load finishes at once. An exception from
            // InitialiseSoftware stays inside that Task and does not reach this handler.
            Task.Run(InitialiseSoftware);
        }

        #endregion
    }
}
