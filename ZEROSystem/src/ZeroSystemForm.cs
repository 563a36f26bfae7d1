/*
 * Shows and edits the places Windows uses to start programs: a set of Run-style registry keys and
 * the startup and Quick Launch folders, each in its own tab and grid, next to tabs that list
 * services and processes. The registry keys are opened read-only once, as static fields. At load,
 * the folder paths are computed, tabs whose key or folder is absent are removed, and each
 * remaining grid is filled by a worker that builds a two-column DataView and binds it on the UI
 * thread. Clicking a tab reloads its grid and sets the shared view fields that Check, the
 * context-menu handlers and Grid_Click read. Add, edit and delete reopen the key writable or write
 * .lnk files through the IWshRuntimeLibrary shell object, then reload the tab. Service and process
 * lists bind arrays straight to their grids and can refresh on a 5-second timer, and when desktop
 * composition is on the frame is extended into the client area so the top strip drags the window.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using Microsoft.Win32;
using ZEROShared;

namespace ZEROSystem
{
    /// <summary>
    /// Edits flow through four view fields: _keyInView, _gridInView, _shortcutInView and
    /// _registryValueInView. TabControl_Click and the two startup-grid binders set the first three.
    /// Check fills the last two from the selected row. The add, edit and delete handlers read all
    /// four to decide what to change. Errors from workers and many handlers go only to ErrorReport,
    /// which sends only when online, so where a handler just reports, the user sees no message.
    /// </summary>
    public class ZeroSystemForm : Form
    {
        /// <summary>
        /// Each key is opened read-only once for the form's lifetime. OpenSubKey returns null for a
        /// key that does not exist, which InitialiseSoftware uses to drop the tab. Changes reopen
        /// the key writable by name.
        /// </summary>
        private static readonly RegistryKey HklmRunKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
        private static readonly RegistryKey HkcuRunKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run");
        private static readonly RegistryKey HklmRunOnceKey = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce");
        private static readonly RegistryKey HkcuRunOnceKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\RunOnce");
        private static readonly RegistryKey HklmRunOnceExKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnceEx");
        private static readonly RegistryKey HkcuRunServicesKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServices");
        private static readonly RegistryKey HkcuRunServicesOnceKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServicesOnce");
        private static readonly RegistryKey HkcuPoliciesRunKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\Run");
        private static readonly RegistryKey HklmRunServicesKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServices");
        private static readonly RegistryKey HklmRunServicesOnceKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServicesOnce");
        private static readonly RegistryKey HklmRunServiceKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunService");
        private static readonly RegistryKey HklmRunServiceOnceKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServiceOnce");
        private static readonly RegistryKey HklmPoliciesRunKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\Run");
        /// <summary>
        /// Under Winlogon the grid lists every named value of the key, not only startup ones,
        /// because RegToGrid does not filter by name.
        /// </summary>
        private static readonly RegistryKey HklmUserInitKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon");
        /// <summary>
        /// As with the Winlogon key, every named value of this key appears as a row.
        /// </summary>
        private static readonly RegistryKey HkcuWindowsKey = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Windows");
        /// <summary>
        /// The Wow6432Node keys hold the entries of 32-bit programs on 64-bit Windows. Where the
        /// key is absent, OpenSubKey gives null and InitialiseSoftware drops its tab.
        /// </summary>
        private static readonly RegistryKey HklmWow6432NodeRunKey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run");
        private static readonly RegistryKey HklmWow6432NodeRunOnceKey = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce");
        /// <summary>
        /// ServiceController whose start mode is read from and written to the Start value under the
        /// service's key in HKLM\SYSTEM\CurrentControlSet\Services.
        /// </summary>
        public class ServiceController2 : ServiceController
        {
            /// <summary>
            /// Each access opens and closes the service key, so the value is never cached. The
            /// getter assumes Start holds a DWORD, since the unboxing cast needs a boxed int, and a
            /// missing service key yields Boot. The setter needs write access to HKLM and does
            /// nothing when the key is missing.
            /// </summary>
            public ServiceStart ServiceStart
            {
                get
                {
                    var regKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName);
                    if (regKey != null)
                    {
                        // For example, a stored 4 unboxes to int 4 and becomes Disabled. Data of
                        // another type makes the cast throw, and so does a missing Start value,
                        // which GetValue returns as null.
                        var result = (ServiceStart)regKey.GetValue("Start");
                        // The key is closed before the return, so a read leaves no handle open.
                        regKey.Close();
                        return result;
                    }
                    return ServiceStart.Boot;
                }
                set
                {
                    // Opening with writable true needs write access to the service key. Without
                    // that access OpenSubKey throws instead of returning null, and the exception
                    // reaches the caller.
                    var regKey = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\Services\" + ServiceName, true);
                    if (regKey != null)
                    {
                        // The enum is cast back to int so SetValue stores a DWORD, the type the
                        // getter's unboxing cast expects on the next read.
                        regKey.SetValue("Start", (int)value);
                        regKey.Close();
                    }
                }
            }
        }
        /// <summary>
        /// Members keep their implicit values 0 to 4 because they are cast straight to and from the
        /// registry Start DWORD: Boot 0, System 1, Automatic 2, Manual 3, Disabled 4. Reordering or
        /// inserting members changes what gets written.
        /// </summary>
        public enum ServiceStart
        {
            Boot,
            System,
            Automatic,
            Manual,
            Disabled
        }
        /// <summary>
        /// Values returned by Check to tell folder shortcuts from registry values.
        /// </summary>
        private const string ShortcutEntry = "shortcut";
        private const string RegistryEntry = "registry";
        /// <summary>
        /// Column positions of Name and Path, matching the order in which RegToGrid and
        /// DirectoryToGrid add them.
        /// </summary>
        private const int CellName = 0;
        private const int CellPath = 1;
        /// <summary>
        /// Win32 WM_NCHITTEST and its HTCLIENT and HTCAPTION results.
        /// </summary>
        private const int WmNcHitTest = 0x84;
        private const int HtClient = 1;
        private const int HtCaption = 2;
        /// <summary>
        /// Holds the last list returned by GetServices and is bound to ServicesGrid. Each
        /// successful DisplayServices call replaces it, so a failed call leaves the previous array
        /// on screen.
        /// </summary>
        private ServiceController[] _serviceArray;
        /// <summary>
        /// Shared helper used here for environment paths, the admin check, the version and site
        /// text, and error reporting. FormClosing sets it to null, so nothing may read it after the
        /// form starts closing.
        /// </summary>
        private Zero _zero = new Zero();
        /// <summary>
        /// Filled by FitGlass only when composition is on; otherwise all four margins stay 0.
        /// IsOnGlass then never matches, because a client hit has a client Y of at least 0 and the
        /// test is Y less than Top.
        /// </summary>
        private VistaApi.Margins _margins;
        /// <summary>
        /// Computed once in InitialiseSoftware. The folder tabs and the add, edit and delete
        /// handlers join these paths with file names. _userStartup is empty on OS 6.2 and above,
        /// which removes the user startup tab.
        /// </summary>
        private static string _allUsersStartup;
        private static string _userStartup;
        /// <summary>
        /// Built for every OS version, but the Quick Launch tab is kept only on major versions
        /// below 6.
        /// </summary>
        private static string _quickLaunchPath;
        /// <summary>
        /// The read-only static key behind the registry tab in view. It is null on folder, service
        /// and process tabs and right after a registry delete. Check reads that null to tell
        /// shortcut entries from registry values.
        /// </summary>
        private RegistryKey _keyInView;
        /// <summary>
        /// Grid of the tab in view. Grid_Click reads it for the menu texts, and the menu handlers
        /// read the selected Name and Path cells from it.
        /// </summary>
        private DataGridView _gridInView;
        /// <summary>
        /// Selected path on a folder tab. The startup-grid binders, the Quick Launch branch and
        /// Check set it. Every tab click clears it, and so does a shortcut delete.
        /// </summary>
        private string _shortcutInView;
        /// <summary>
        /// Name of the selected registry value, cached by Check(false). The delete and edit
        /// handlers pass it to DeleteValue.
        /// </summary>
        private string _registryValueInView;
        /// <summary>
        /// Glass strip rectangles, rebuilt from ClientSize and _margins on each paint while
        /// composition is on.
        /// </summary>
        private Rectangle _topRect = Rectangle.Empty;
        private Rectangle _bottomRect = Rectangle.Empty;
        private Rectangle _leftRect = Rectangle.Empty;
        private Rectangle _rightRect = Rectangle.Empty;

        /// <summary>
        /// Owns the popups, timers and tooltip created with it; Dispose releases it.
        /// </summary>
        private IContainer components;
        private Label ServerNameLabel;
        private DataGridView ServicesGrid;
        /// <summary>
        /// Fires every 5 seconds while enabled. The services checkbox and the processes checkbox
        /// both switch this one timer.
        /// </summary>
        private Timer ServiceClock;
        private DataGridView ProcessGrid;
        private Timer RefreshTimer;
        private ContextMenuStrip ServicePopup;
        private ToolStripMenuItem SPStart;
        private ToolStripMenuItem SPStop;
        private ContextMenuStrip ProcessPopup;
        private ToolStripMenuItem PPEndProcess;
        private ToolStripSeparator PPSeperator;
        private ToolStripMenuItem PPTaskManager;
        private ToolStripSeparator SPSeperator;
        private ToolStripMenuItem PPServices;
        private DataGridView HKLMRunGrid;
        private DataGridView HKCURunGrid;
        private DataGridView HKLMRunOnceGrid;
        private DataGridView StartupUserGrid;
        private DataGridView StartupCommonGrid;
        private DataGridView HKCURunOnceGrid;
        private DataGridView RunOnceExGrid;
        private DataGridView HKCURunServicesGrid;
        private DataGridView HKCURunServicesOnceGrid;
        private DataGridView HKCUPoliciesRunGrid;
        private DataGridView HKLMRunServicesGrid;
        private DataGridView HKLMRunServicesOnceGrid;
        private DataGridView HKLMRunServiceGrid;
        private DataGridView HKLMRunServiceOnceGrid;
        private DataGridView HKLMPoliciesRunGrid;
        private DataGridView HKLMUserInitGrid;
        private DataGridView HKCUWindowsGrid;
        private ContextMenuStrip RegistryPopup;
        private ToolStripMenuItem RPAdd;
        private ToolStripMenuItem RPEdit;
        private ToolStripMenuItem RPDelete;
        private LinkLabel CopyrightLinkLabel;
        private ToolStripMenuItem RPRun;
        private Button ExitButton;
        private TabControl TabControl;
        private TabPage HKLMRunTab;
        private TabPage HKCURunTab;
        private TabPage HKLMRunOnceTab;
        private TabPage HKCURunOnceTab;
        private TabPage RunOnceExTab;
        private TabPage StartupUserTab;
        private TabPage StartupCommonTab;
        private TabPage WindowsServiceTab;
        private CheckBox RefreshCheckBox;
        private TextBox txtServer;
        private Button WinServButton;
        private Button GetServicesButton;
        private Button StopButton;
        private Button StartButton;
        private TabPage ProcessesTab;
        private Button GetProcessesButton;
        private CheckBox RefreshProcessCB;
        private Button EndProcessButton;
        private Button WTMButton;
        private TabPage HKCURunServicesTab;
        private TabPage HKCURunServicesOnceTab;
        private TabPage HKCUPoliciesRunTab;
        private TabPage HKLMRunServicesTab;
        private TabPage HKLMRunServicesOnceTab;
        private TabPage HKLMRunServiceTab;
        private TabPage HKLMRunServiceOnceTab;
        private TabPage HKLMPoliciesRunTab;
        private TabPage HKLMUserInitTab;
        private TabPage HKCUWindowsTab;
        private ToolTip ToolTip;
        private ToolStripMenuItem RPBingName;
        private ToolStripMenuItem RPBingPath;
        private TabPage QuickLaunchTab;
        private DataGridView QuickLaunchGrid;
        private TabPage HKLMWow6432NodeRunTab;
        private DataGridView HKLMWow6432NodeRunGrid;
        private TabPage HKLMWow6432NodeRunOnceTab;
        private DataGridView HKLMWow6432NodeRunOnceGrid;

        /// <summary>
        /// InitializeComponent builds every control and wires the Load, Shown, Paint and closing
        /// handlers. The grid data is loaded later, from Load.
        /// </summary>
        public ZeroSystemForm()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Extends the frame into the client area by 11 pixels at the top and left, 12 at the right
        /// and 49 at the bottom. The paint handler fills these strips black, which DWM shows as
        /// glass. When composition is off it returns without changes, so the form keeps its plain
        /// look.
        /// </summary>
        private void FitGlass()
        {
            if (!IsGlassEnabled())
            {
                return;
            }
            // With an 852 by 515 client area, these margins leave an 829 by 455 middle (852 minus
            // 11 minus 12, and 515 minus 11 minus 49) that keeps the ordinary background.
            _margins.Top = 11;
            _margins.Left = 11;
            _margins.Right = 12;
            _margins.Bottom = 49;
            Paint += ZEROSystemForm_Paint;
            // Called from Load, so Handle refers to the window that already exists. The margins
            // are measured inward from each edge of the frame.
            VistaApi.DwmExtendFrameIntoClientArea(Handle, ref _margins);
        }
        /// <summary>
        /// Base processing runs first so m.Result holds the default hit-test answer. Only a plain
        /// client-area hit is turned into a caption hit, which lets the glass strip drag the window
        /// while borders keep their resize results.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WmNcHitTest)
            {
                if (m.Result.ToInt32() == HtClient)
                {
                    if (IsOnGlass(m.LParam.ToInt32()))
                    {
                        m.Result = new IntPtr(HtCaption);
                    }
                }
            }
        }
        private bool IsOnGlass(int lParam)
        {
            // lParam of WM_NCHITTEST packs screen coordinates: x in the low 16 bits and y in the
            // high 16 bits, both signed. Shifting left then right sign-extends the low word, so
            // monitors left of the primary give a negative x. For 0x0064FFF6, x is -10 and y is
            // 100.
            var x = (lParam << 16) >> 16;
            // An arithmetic right shift keeps the sign of the high word, so y can be negative on a
            // monitor above the primary one.
            var y = lParam >> 16;
            // Converts screen coordinates to client coordinates, so the test below compares
            // against the painted top strip wherever the window sits.
            var clientPoint = PointToClient(new Point(x, y));
            // Only the top strip counts. With Top 11, a client point at y 5 drags the window. A
            // point at y 11, or one inside the left, right or bottom strip, stays a client hit.
            if (clientPoint.Y < _margins.Top)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// DWM exists only from OS major version 6, and returning early keeps the
        /// DwmIsCompositionEnabled call off older systems. Composition can still be off on version
        /// 6, so the call's answer decides.
        /// </summary>
        private bool IsGlassEnabled()
        {
            if (Environment.OSVersion.Version.Major < 6)
            {
                return false;
            }
            var result = false;
            VistaApi.DwmIsCompositionEnabled(ref result);
            return result;
        }
        private void ZEROSystemForm_Load(object sender, EventArgs e)
        {
            // The tab control starts on index 0, HKLM Run. The view fields are set to match it
            // before any tab click has run.
            _keyInView = HklmRunKey;
            _gridInView = HKLMRunGrid;
            FitGlass();
            // The grids are still empty when Load returns, because InitialiseSoftware starts its
            // workers without waiting for them.
            InitialiseSoftware();
        }
        /// <summary>
        /// Paths are computed on worker threads, and every grid is filled by a worker and
        /// marshalled back through InvokeGrid. A null key means the key does not exist on this
        /// machine, so its tab is removed instead of showing an empty grid.
        /// </summary>
        private void InitialiseSoftware()
        {
            // Wait blocks the UI thread until the paths are set, because the folder checks further
            // down read _allUsersStartup and _userStartup straight away.
            Task.Run(() =>
            {
                // Within OS major 6, minor 2 and above use the ProgramData startup folder and
                // leave the user folder empty, which removes the user startup tab below.
                if (Environment.OSVersion.Version.Major == 6 &&
                    Environment.OSVersion.Version.Minor >= 2)
                {
                    // Version 6.2 or 6.3 takes this branch. Versions 6.0 and 6.1 take the else
                    // branch, and so does any other major version, such as 10.
                    _allUsersStartup = _zero.GetEnvironmentVariable("%ProgramData%") + @"\Microsoft\Windows\Start Menu\Programs\StartUp";
                    _userStartup = string.Empty;
                }
                else
                {
                    // Here both folders are built from profile variables, so both startup tabs can
                    // stay if their folders exist.
                    _allUsersStartup = _zero.GetEnvironmentVariable("%ALLUSERSPROFILE%") + @"\Start Menu\Programs\Startup";
                    _userStartup = _zero.GetEnvironmentVariable("%USERPROFILE%") + @"\Start Menu\Programs\Startup";
                }
            }).Wait();
            // Waited on for the same reason: the Quick Launch check below reads _quickLaunchPath
            // immediately.
            Task.Run(() =>
            {
                // Major 6 keeps Quick Launch under APPDATA; other versions build it from HOMEDRIVE
                // and HOMEPATH.
                if (Environment.OSVersion.Version.Major == 6)
                {
                    // Every major-6 version, from 6.0 to 6.3, uses the APPDATA location.
                    _quickLaunchPath = _zero.GetEnvironmentVariable("%APPDATA%") + @"\Microsoft\Internet Explorer\Quick Launch";
                }
                else
                {
                    // Other major versions build the path from HOMEDRIVE and HOMEPATH plus an
                    // Application Data folder.
                    _quickLaunchPath = _zero.GetEnvironmentVariable("%HOMEDRIVE%") + _zero.GetEnvironmentVariable("%HOMEPATH%") + @"\Application Data" + @"\Microsoft\Internet Explorer\Quick Launch";
                }
            }).Wait(); //  The location of each users quick launch shortcuts folder 
            // One try covers every tab. An exception stops the checks that follow it and leaves
            // those tabs in place but unfilled.
            try
            {
                if (HklmRunKey != null)
                {
                    // The task is not awaited, so the loads run in parallel. RegToGrid reads the
                    // key on a worker, and InvokeGrid binds the result on the UI thread when it
                    // arrives.
                    Task.Run(() => InvokeGrid(HKLMRunGrid, RegToGrid("HKLMRunTable", HklmRunKey, HKLMRunTab)));
                }
                else
                {
                    // Removing the page takes it off the tab strip. The TabControl_Click branch
                    // for it can then no longer match.
                    TabControl.Controls.Remove(HKLMRunTab);
                }
                if (HkcuRunKey != null)
                {
                    Task.Run(() => InvokeGrid(HKCURunGrid, RegToGrid("HKCURunTable", HkcuRunKey, HKCURunTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKCURunTab);
                }
                if (HklmRunOnceKey != null)
                {
                    Task.Run(() => InvokeGrid(HKLMRunOnceGrid, RegToGrid("HKLMRunOnceTable", HklmRunOnceKey, HKLMRunOnceTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKLMRunOnceTab);
                }
                if (HkcuRunOnceKey != null)
                {
                    Task.Run(() => InvokeGrid(HKCURunOnceGrid, RegToGrid("HKCURunOnceTable", HkcuRunOnceKey, HKCURunOnceTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKCURunOnceTab);
                }
                if (HklmRunOnceExKey != null)
                {
                    Task.Run(() => InvokeGrid(RunOnceExGrid, RegToGrid("HKLMRunOnceExTable", HklmRunOnceExKey, RunOnceExTab)));
                }
                else
                {
                    TabControl.Controls.Remove(RunOnceExTab);
                }
                // IsNullOrWhiteSpace runs first, so the empty path set for 6.2 and above never
                // reaches Directory.Exists.
                if (!string.IsNullOrWhiteSpace(_allUsersStartup) && Directory.Exists(_allUsersStartup))
                {
                    Task.Run(() => InvokeGrid(StartupCommonGrid, DirectoryToGrid("AllUsersStartupFolder", _allUsersStartup, StartupCommonTab)));
                }
                else
                {
                    TabControl.Controls.Remove(StartupCommonTab);
                }
                if (!string.IsNullOrWhiteSpace(_userStartup) && Directory.Exists(_userStartup))
                {
                    // The user folder is read on a worker like the registry keys. A missing folder
                    // removes its tab instead.
                    Task.Run(() => InvokeGrid(StartupUserGrid, DirectoryToGrid("UserStartupFolder", _userStartup, StartupUserTab)));
                }
                else
                {
                    TabControl.Controls.Remove(StartupUserTab);
                }
                if (HkcuRunServicesKey != null)
                {
                    Task.Run(() => InvokeGrid(HKCURunServicesGrid, RegToGrid("HKCURunServicesTable", HkcuRunServicesKey, HKCURunServicesTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKCURunServicesTab);
                }
                if (HkcuRunServicesOnceKey != null)
                {
                    Task.Run(() => InvokeGrid(HKCURunServicesOnceGrid, RegToGrid("HKCURunServicesOnceTable", HkcuRunServicesOnceKey, HKCURunServicesOnceTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKCURunServicesOnceTab);
                }
                if (HkcuPoliciesRunKey != null)
                {
                    Task.Run(() => InvokeGrid(HKCUPoliciesRunGrid, RegToGrid("HKCUPoliciesRunTable", HkcuPoliciesRunKey, HKCUPoliciesRunTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKCUPoliciesRunTab);
                }
                if (HklmRunServicesKey != null)
                {
                    Task.Run(() => InvokeGrid(HKLMRunServicesGrid, RegToGrid("HKLMRunServicesTable", HklmRunServicesKey, HKLMRunServicesTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKLMRunServicesTab);
                }
                if (HklmRunServicesOnceKey != null)
                {
                    Task.Run(() => InvokeGrid(HKLMRunServicesOnceGrid, RegToGrid("HKLMRunServicesOnceTable", HklmRunServicesOnceKey, HKLMRunServicesOnceTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKLMRunServicesOnceTab);
                }
                if (HklmRunServiceKey != null)
                {
                    Task.Run(() => InvokeGrid(HKLMRunServiceGrid, RegToGrid("HKLMRunServiceTable", HklmRunServiceKey, HKLMRunServiceTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKLMRunServiceTab);
                }
                if (HklmRunServiceOnceKey != null)
                {
                    Task.Run(() => InvokeGrid(HKLMRunServiceOnceGrid, RegToGrid("HKLMRunServiceOnceTable", HklmRunServiceOnceKey, HKLMRunServiceOnceTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKLMRunServiceOnceTab);
                }
                if (HklmPoliciesRunKey != null)
                {
                    Task.Run(() => InvokeGrid(HKLMPoliciesRunGrid, RegToGrid("HKLMPoliciesRunTable", HklmPoliciesRunKey, HKLMPoliciesRunTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKLMPoliciesRunTab);
                }
                if (HklmUserInitKey != null)
                {
                    Task.Run(() => InvokeGrid(HKLMUserInitGrid, RegToGrid("HKLMUserInitTable", HklmUserInitKey, HKLMUserInitTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKLMUserInitTab);
                }
                if (HkcuWindowsKey != null)
                {
                    Task.Run(() => InvokeGrid(HKCUWindowsGrid, RegToGrid("HKCUWindowsTable", HkcuWindowsKey, HKCUWindowsTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKCUWindowsTab);
                }
                if (HklmWow6432NodeRunKey != null)
                {
                    Task.Run(() => InvokeGrid(HKLMWow6432NodeRunGrid, RegToGrid("HKLMWow6432NodeRunTable", HklmWow6432NodeRunKey, HKLMWow6432NodeRunTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKLMWow6432NodeRunTab);
                }
                if (HklmWow6432NodeRunOnceKey != null)
                {
                    Task.Run(() => InvokeGrid(HKLMWow6432NodeRunOnceGrid, RegToGrid("HKLMWow6432NodeRunOnceTable", HklmWow6432NodeRunOnceKey, HKLMWow6432NodeRunOnceTab)));
                }
                else
                {
                    TabControl.Controls.Remove(HKLMWow6432NodeRunOnceTab);
                }
                // The Quick Launch tab is kept only on OS major versions below 6.
                if (_quickLaunchPath != null && Environment.OSVersion.Version.Major < 6 && Directory.Exists(_quickLaunchPath))
                {
                    // Read on a worker and bound through InvokeGrid, like the two startup folders.
                    Task.Run(() => InvokeGrid(QuickLaunchGrid, DirectoryToGrid("QuickLaunchFolder", _quickLaunchPath, QuickLaunchTab)));
                }
                else
                {
                    TabControl.Controls.Remove(QuickLaunchTab);
                }
            }
            catch (Exception ex)
            {
                // The exception is handed to a worker, so reporting does not hold up the UI
                // thread.
                Task.Run(() => ErrorReport("Start up Manager Form_Load exception", ex));
            }
            // Placed after the try so the processes tab is removed even when setting up another
            // tab throws.
            TabControl.TabPages.Remove(ProcessesTab);
        }
        /// <summary>
        /// Binding must happen on the grid's UI thread; Invoke blocks the calling worker until the
        /// DataSource is set.
        /// </summary>
        private void InvokeGrid(DataGridView dataGridView, DataView dataView)
        {
            if (dataGridView.InvokeRequired)
            {
                // Invoke, not BeginInvoke, is used: the worker waits until the DataSource
                // assignment has run, and an exception thrown while binding comes back on the
                // worker.
                dataGridView.Invoke(new MethodInvoker(() => dataGridView.DataSource = dataView));
                return;
            }
            // Reached when called on the UI thread, where the DataSource can be set directly.
            dataGridView.DataSource = dataView;
        }
        /// <summary>
        /// Lists the named values of one key as Name/Path rows. It runs on a worker thread, so on
        /// failure the tab is hidden through DisableTabPage, which marshals to the UI thread. An
        /// empty view is then returned so the grid binding still gets a value.
        /// </summary>
        private DataView RegToGrid(string tableName, RegistryKey registryKey, TabPage theTabPage)
        {
            // Each call builds a new table, so a reload never mixes old and new rows.
            var regTable = new DataTable(tableName);
            try
            {
                // Columns are added in the order that CellName 0 and CellPath 1 assume.
                regTable.Columns.Add("Name");
                regTable.Columns.Add("Path");
                // Read through the static read-only handle. It sees values written through the
                // separate writable handles that the edit handlers open, because a handle reads
                // the key's current contents.
                var valueNames = registryKey.GetValueNames();
                Array.ForEach(valueNames, (valuename) =>
                {
                    // The unnamed default value comes back with an empty name and is skipped.
                    if (string.IsNullOrWhiteSpace(valuename)) return;
                    // Each row takes the value name as Name and GetValue's text as Path. GetValue
                    // expands environment names in REG_EXPAND_SZ data by default, so Path shows
                    // the expanded text. A multi-string or binary value prints as its .NET type
                    // name, not its contents.
                    var regRow = regTable.NewRow();
                    regRow["Name"] = valuename;
                    // ReSharper disable once PossibleNullReferenceException
                    regRow["Path"] = registryKey.GetValue(valuename).ToString();
                    regTable.Rows.Add(regRow);
                });
                return regTable.DefaultView;
            }
            catch (Exception ex)
            {
                // DisableTabPage marshals to the UI thread itself, so it can be called from this
                // worker.
                DisableTabPage(theTabPage);
                Task.Run(() => ErrorReport("Start up Manager RegToGrid exception", ex));
                // The view has no table behind it, so the grid is bound but shows no columns.
                return new DataView();
            }
        }
        /// <summary>
        /// Callable from any thread; the property changes are marshalled to the page's UI thread.
        /// </summary>
        private void DisableTabPage(TabPage theTabPage)
        {
            if (theTabPage.InvokeRequired)
            {
                theTabPage.Invoke(new MethodInvoker(() =>
                {
                    theTabPage.Enabled = false;
                    theTabPage.Visible = false;
                }));
                return;
            }
            theTabPage.Enabled = false;
            theTabPage.Visible = false;
        }
        /// <summary>
        /// Lists the files of one folder, except desktop.ini, as Name/Path rows. On OS major 6 each
        /// file is opened as a shortcut and Path shows its target, falling back to the file path
        /// when the target is empty. On failure the tab is hidden and an empty view is returned.
        /// </summary>
        private DataView DirectoryToGrid(string tableName, string directoryPath, TabPage theTabPage)
        {
            var myTable = new DataTable(tableName);
            myTable.Columns.Add("Name");
            myTable.Columns.Add("Path");
            try
            {
                var info = new DirectoryInfo(directoryPath);
                // GetFiles lists files only; subfolders of the folder are not shown.
                var fileInfo = info.GetFiles("*.*");
                // The desktop.ini test is an exact, case-sensitive match on the file name.
                foreach (var item in fileInfo.Where(item => item != null).Where(item => item.Name != "desktop.ini"))
                {
                    var dataRow = myTable.NewRow();
                    dataRow["Name"] = item.Name;
                    dataRow["Path"] = item.FullName;
                    // Only OS major version 6 reads shortcut targets here. Other major versions
                    // show each file's own path.
                    if (Environment.OSVersion.Version.Major == 6)
                    {
                        // Built from the folder and the file name, so it names the same file as
                        // item.FullName.
                        var shortcutPath = directoryPath + "\\" + item.Name;
                        // A new shell object is created for every file in the folder.
                        // CreateShortcut then opens the existing file in memory, and nothing is
                        // written unless Save is called.
                        var shell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                        // ReSharper disable once SuspiciousTypeConversion.Global
                        var shortcut = shell.CreateShortcut(shortcutPath) as IWshRuntimeLibrary.IWshShortcut;
                        // ReSharper disable once SuspiciousTypeConversion.Global
                        if (shortcut != null)
                        {
                            // A shortcut with no file target has an empty TargetPath, and the row
                            // keeps the .lnk path.
                            if (string.IsNullOrEmpty(shortcut.TargetPath))
                            {
                                dataRow["Path"] = item.FullName;
                            }
                            else
                            {
                                // The target replaces the .lnk path, so RPRun and the path search
                                // act on the target. Delete and edit still find the .lnk file
                                // through the Name column.
                                dataRow["Path"] = shortcut.TargetPath;
                            }
                        }
                    }
                    else
                    {
                        dataRow["Path"] = item.FullName;
                    }
                    myTable.Rows.Add(dataRow);
                }
                return myTable.DefaultView;
            }
            catch (Exception ex)
            {
                // Any failure, such as a folder removed between the existence check and this read,
                // hides the tab and yields an empty view.
                DisableTabPage(theTabPage);
                Task.Run(() => ErrorReport("Start up Manager DirectoryToGrid exception", ex));
                return new DataView();
            }
        }
        /// <summary>
        /// Requires a current cell; CurrentCell is null on an empty grid, and the call then throws.
        /// </summary>
        private int CurrentRow(DataGridView aGrid)
        {
            return aGrid.CurrentCell.RowIndex;
        }
        /// <summary>
        /// Same precondition as CurrentRow: it throws when the grid has no current cell.
        /// </summary>
        public int CurrentColumn(DataGridView aGrid)
        {
            return aGrid.CurrentCell.ColumnIndex;
        }
        /// <summary>
        /// A blank server box or "Local" lists local services; any other text is taken as a machine
        /// name. On failure the error is reported and the grid keeps its last list.
        /// </summary>
        private void DisplayServices()
        {
            try
            {
                // Equals is case-sensitive, so only the exact text "Local" means the local
                // machine; "local" is taken as a machine name.
                if (string.IsNullOrWhiteSpace(txtServer.Text) || txtServer.Text.Equals("Local"))
                {
                    // GetServices returns the machine's services but not its device drivers.
                    _serviceArray = ServiceController.GetServices();
                }
                else
                {
                    // Listing another machine needs access to its service control manager. A
                    // failure lands in the catch below.
                    _serviceArray = ServiceController.GetServices(txtServer.Text);
                }
                // The grid generates its columns from the public properties of ServiceController.
                // That is where the ServiceName and Status columns come from, which ProcessRequest
                // reads by name.
                ServicesGrid.DataSource = _serviceArray;
                ServicesGrid.Refresh();
            }
            catch (Exception ex)
            {
                Task.Run(() => ErrorReport("Start up Manager DisplayServices exception", ex));
            }
        }
        /// <summary>
        /// With bStop true, the selected service is stopped only when CanStop. Otherwise it is
        /// started unless its status cell reads "Running" or "StartPending". The grid is reloaded
        /// afterwards in both cases so it shows the new status. Without a selected service (none
        /// listed yet) nothing is done.
        /// </summary>
        private void ProcessRequest(bool bStop)
        {
            // CurrentCell is null before the first listing, and CurrentRow would then throw.
            if (ServicesGrid.CurrentCell == null) return;
            ServiceController aServiceController;
            if (txtServer.Text.Length == 0 || txtServer.Text.Equals("Local"))
            {
                // A new controller is built from the ServiceName cell instead of reusing the array
                // entry, so CanStop and the start or stop act on the service's current state.
                aServiceController = new ServiceController(ServicesGrid["ServiceName", CurrentRow(ServicesGrid)].Value.ToString());
            }
            else
            {
                aServiceController = new ServiceController(ServicesGrid["ServiceName", CurrentRow(ServicesGrid)].Value.ToString(), txtServer.Text);
            }
            if (bStop)
            {
                // CanStop is false for a stopped service or one that does not accept stop
                // requests. The stop is then skipped without a message.
                if (aServiceController.CanStop)
                {
                    try
                    {
                        // Stop sends the request and returns without waiting, so the reload below
                        // may still show StopPending.
                        aServiceController.Stop();
                    }
                    catch(Exception ex)
                    {
                        Task.Run(() => ErrorReport("Start up Manager ProcessRequest Stop exception", ex));
                    }
                    finally
                    {
                        aServiceController.Close();
                        aServiceController.Dispose();
                    }
                }
            }
            else if (ServicesGrid["Status", CurrentRow(ServicesGrid)].Value.ToString() != @"Running" && ServicesGrid["Status", CurrentRow(ServicesGrid)].Value.ToString() != @"StartPending")
            {
                // Reached when the Status cell, which shows the ServiceControllerStatus name as
                // text, reads neither Running nor StartPending. A Stopped service, for example,
                // goes on to Start.
                try
                {
                    // Start also returns without waiting for the service to reach Running.
                    aServiceController.Start();
                }
                catch (Exception ex)
                {
                    Task.Run(() => ErrorReport("Start up Manager ProcessRequest Start exception", ex));
                }
                finally
                {
                    aServiceController.Close();
                    aServiceController.Dispose();
                }
            }
            aServiceController.Dispose();
            // Reloads the list from the server box, so the grid shows the state after the request.
            DisplayServices();
        }
        private void ExitButton_Click(object sender, EventArgs e)
        {
            // Exit closes the open forms, which raises FormClosing and FormClosed here.
            Application.Exit();
        }
        private void GetServicesButton_Click(object sender, EventArgs e)
        {
            DisplayServices();
            // The services popup is enabled once a listing has been attempted, whether or not it
            // succeeded.
            ServicePopup.Enabled = true;
        }
        private void StartButton_Click(object sender, EventArgs e)
        {
            ProcessRequest(false);
        }
        private void StopButton_Click(object sender, EventArgs e)
        {
            ProcessRequest(true);
        }
        private void WinServButton_Click(object sender, EventArgs e)
        {
            // The Process object is closed and disposed in finally, whether or not Start
            // succeeded.
            var myProcess = new Process { StartInfo = { FileName = "services.msc" } };
            try
            {
                myProcess.Start();
            }
            catch (Exception ex)
            {
                Task.Run(() => ErrorReport("Start up Manager WinServButton_Click exception", ex));
                MessageBox.Show(@"Failed to launch the Service Console!", @"Windows Service Console", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                myProcess.Close();
                myProcess.Dispose();
            }
        }
        /// <summary>
        /// One 5-second timer drives both refreshes; each checkbox decides on every tick whether
        /// its list is reloaded.
        /// </summary>
        private void ServiceClock_Tick(object sender, EventArgs e)
        {
            if (RefreshCheckBox.Checked)
            {
                DisplayServices();
            }
            if (RefreshProcessCB.Checked)
            {
                GetProcessesButton_Click(sender, e);
            }
        }
        private void RefreshCheckBox_CheckedChanged(object sender, EventArgs e)
        {
            // Both refresh checkboxes set this same timer, so the checkbox changed last decides
            // whether it runs. On each tick, ServiceClock_Tick still checks each box before
            // reloading its list.
            ServiceClock.Enabled = RefreshCheckBox.Checked;
        }
        private void RefreshTimer_Tick(object sender, EventArgs e)
        {
        }
        /// <summary>
        /// Ends every process sharing the selected name, not just the selected row. Responsive
        /// processes are asked to close their main window, which they may decline, and unresponsive
        /// ones are killed. Both run as detached tasks, so the list reloaded right after may still
        /// show them.
        /// </summary>
        private void EndProcessButton_Click(object sender, EventArgs e)
        {
            try
            {
                // GetProcessesByName takes the name without extension, as the ProcessName column
                // shows it, and returns every process with that name.
                var processes = Process.GetProcessesByName(ProcessGrid["ProcessName", CurrentRow(ProcessGrid)].Value.ToString());
                // Parallel.ForEach returns once each process has had its task started, not when
                // the close or kill has finished.
                Parallel.ForEach(processes, myProcess =>
                {
                    // Responding checks whether the main window answers messages. A process
                    // without a main window also reads as responding, and CloseMainWindow then has
                    // no window to close.
                    if (myProcess.Responding)
                    {
                        Task.Run(() => myProcess.CloseMainWindow());
                    }
                    else
                    {
                        Task.Run(() => myProcess.Kill());
                    }
                });
                // Reloads immediately, so the ended processes can still be listed until a later
                // reload.
                GetProcessesButton_Click(sender, e);
            }
            catch (Exception ex)
            {
                Task.Run(() => ErrorReport("Start up Manager EndProcessesButton_Click exception", ex));
            }
        }
        private void GetProcessesButton_Click(object sender, EventArgs e)
        {
            try
            {
                // Lists every process on the local machine. The grid builds its columns from
                // Process properties, including ProcessName.
                var myProcesses = Process.GetProcesses();
                // The process popup is enabled once a listing has loaded.
                ProcessPopup.Enabled = true;
                ProcessGrid.DataSource = myProcesses;
            }
            catch (Exception ex)
            {
                Task.Run(() => ErrorReport("Start up Manager GetProcessesButton_Click exception", ex));
            }
        }
        private void RefreshProcessCB_CheckedChanged(object sender, EventArgs e)
        {
            ServiceClock.Enabled = RefreshProcessCB.Checked;
        }
        private void WTMButton_Click(object sender, EventArgs e)
        {
            var myProcess = new Process { StartInfo = { FileName = "taskmgr.exe" } };
            try
            {
                myProcess.Start();
            }
            catch (Exception ex)
            {
                Task.Run(() => ErrorReport("Start up Manager WTMButtonButton_Click exception", ex));
                MessageBox.Show(@"Failed to launch Task Manager!", @"Windows Task Manager", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                myProcess.Close();
                myProcess.Dispose();
            }
        }
        /// <summary>
        /// The menu items forward to the matching buttons, so the popup and the buttons share one
        /// code path.
        /// </summary>
        private void SPStart_Click(object sender, EventArgs e)
        {
            StartButton_Click(sender, e);
        }
        private void SPStop_Click(object sender, EventArgs e)
        {
            StopButton_Click(sender, e);
        }
        private void PPEndProcess_Click(object sender, EventArgs e)
        {
            EndProcessButton_Click(sender, e);
        }
        private void PPTaskManager_Click(object sender, EventArgs e)
        {
            WTMButton_Click(sender, e);
        }
        private void PPServices_Click(object sender, EventArgs e)
        {
            WinServButton_Click(sender, e);
        }
        /// <summary>
        /// Fires when the tab strip is clicked. Each branch reloads its grid and sets the view
        /// fields, and Grid_Click at the end rebuilds the menu texts. The add, edit and delete
        /// handlers also call it to reload after a change.
        /// </summary>
        private void TabControl_Click(object sender, EventArgs e)
        {
            // Cleared first, so a tab with no branch, or with a folder branch, leaves the key
            // null, which Check reads as not a registry view.
            _keyInView = null;
            _gridInView = null;
            _shortcutInView = null;
            if (TabControl.SelectedTab == HKLMRunTab)
            {
                // The columns are cleared now and rebuilt when the worker binds the new view, so
                // the old rows disappear at once.
                HKLMRunGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKLMRunGrid, RegToGrid("HKLMRunTable", HklmRunKey, HKLMRunTab)));
                // Set immediately, before the worker has bound the new rows.
                _keyInView = HklmRunKey;
                _gridInView = HKLMRunGrid;
            }
            if (TabControl.SelectedTab == HKCURunTab)
            {
                HKCURunGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKCURunGrid, RegToGrid("HKCURunTable", HkcuRunKey, HKCURunTab)));
                _keyInView = HkcuRunKey;
                _gridInView = HKCURunGrid;
            }
            if (TabControl.SelectedTab == HKLMRunOnceTab)
            {
                HKLMRunOnceGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKLMRunOnceGrid, RegToGrid("HKLMRunOnceTable", HklmRunOnceKey, HKLMRunOnceTab)));
                _keyInView = HklmRunOnceKey;
                _gridInView = HKLMRunOnceGrid;
            }
            if (TabControl.SelectedTab == HKCURunOnceTab)
            {
                HKCURunOnceGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKCURunOnceGrid, RegToGrid("HKCURunOnceTable", HkcuRunOnceKey, HKCURunOnceTab)));
                _keyInView = HkcuRunOnceKey;
                _gridInView = HKCURunOnceGrid;
            }
            if (TabControl.SelectedTab == RunOnceExTab)
            {
                RunOnceExGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(RunOnceExGrid, RegToGrid("HKLMRunOnceExTable", HklmRunOnceExKey, RunOnceExTab)));
                _keyInView = HklmRunOnceExKey;
                _gridInView = RunOnceExGrid;
            }
            if (TabControl.SelectedTab == StartupUserTab)
            {
                StartupUserGrid.Columns.Clear();
                // The folder is read off the UI thread. The grid update is marshalled back because
                // _gridInView and _shortcutInView are set in the same step.
                Task.Run(() =>
                {
                    // Runs on the worker. Any failure hides the tab and returns an empty view.
                    var dataView = DirectoryToGrid("UserStartupFolder", _userStartup, StartupUserTab);
                    if (StartupUserGrid.InvokeRequired)
                    {
                        StartupUserGrid.Invoke(new MethodInvoker(() =>
                        {
                            InvokeStartUpGrid(dataView);
                        }));
                        return;
                    }
                    InvokeStartUpGrid(dataView);
                });
            }
            if (TabControl.SelectedTab == StartupCommonTab)
            {
                StartupCommonGrid.Columns.Clear();
                Task.Run(() =>
                {
                    // Same flow as the user startup branch, for the all-users folder. _keyInView
                    // stays null here too.
                    var dataView = DirectoryToGrid("AllUsersStartupFolder", _allUsersStartup, StartupCommonTab);
                    if (StartupCommonGrid.InvokeRequired)
                    {
                        StartupCommonGrid.Invoke(new MethodInvoker(() =>
                        {
                            InvokeStartupCommonGrid(dataView);
                        }));
                        return;
                    }
                    InvokeStartupCommonGrid(dataView);
                });
            }
            if (TabControl.SelectedTab == HKCURunServicesTab)
            {
                HKCURunServicesGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKCURunServicesGrid, RegToGrid("HKCURunServicesTable", HkcuRunServicesKey, HKCURunServicesTab)));
                _keyInView = HkcuRunServicesKey;
                _gridInView = HKCURunServicesGrid;
            }
            if (TabControl.SelectedTab == HKCURunServicesOnceTab)
            {
                HKCURunServicesOnceGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKCURunServicesOnceGrid, RegToGrid("HKCURunServicesOnceTable", HkcuRunServicesOnceKey, HKCURunServicesOnceTab)));
                _keyInView = HkcuRunServicesOnceKey;
                _gridInView = HKCURunServicesOnceGrid;
            }
            if (TabControl.SelectedTab == HKCUPoliciesRunTab)
            {
                HKCUPoliciesRunGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKCUPoliciesRunGrid, RegToGrid("HKCUPoliciesRunTable", HkcuPoliciesRunKey, HKCUPoliciesRunTab)));
                _keyInView = HkcuPoliciesRunKey;
                _gridInView = HKCUPoliciesRunGrid;
            }
            if (TabControl.SelectedTab == HKLMRunServicesTab)
            {
                HKLMRunServicesGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKLMRunServicesGrid, RegToGrid("HKLMRunServicesTable", HklmRunServicesKey, HKLMRunServicesTab)));
                _keyInView = HklmRunServicesKey;
                _gridInView = HKLMRunServicesGrid;
            }
            if (TabControl.SelectedTab == HKLMRunServicesOnceTab)
            {
                HKLMRunServicesOnceGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKLMRunServicesOnceGrid, RegToGrid("HKLMRunServicesOnceTable", HklmRunServicesOnceKey, HKLMRunServicesOnceTab)));
                _keyInView = HklmRunServicesOnceKey;
                _gridInView = HKLMRunServicesOnceGrid;
            }
            if (TabControl.SelectedTab == HKLMRunServiceTab)
            {
                HKLMRunServiceGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKLMRunServiceGrid, RegToGrid("HKLMRunServiceTable", HklmRunServiceKey, HKLMRunServiceTab)));
                _keyInView = HklmRunServiceKey;
                _gridInView = HKLMRunServiceGrid;
            }
            if (TabControl.SelectedTab == HKLMRunServiceOnceTab)
            {
                HKLMRunServiceOnceGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKLMRunServiceOnceGrid, RegToGrid("HKLMRunServiceOnceTable", HklmRunServiceOnceKey, HKLMRunServiceOnceTab)));
                _keyInView = HklmRunServiceOnceKey;
                _gridInView = HKLMRunServiceOnceGrid;
            }
            if (TabControl.SelectedTab == HKLMPoliciesRunTab)
            {
                HKLMPoliciesRunGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKLMPoliciesRunGrid, RegToGrid("HKLMPoliciesRunTable", HklmPoliciesRunKey, HKLMPoliciesRunTab)));
                _keyInView = HklmPoliciesRunKey;
                _gridInView = HKLMPoliciesRunGrid;
            }
            if (TabControl.SelectedTab == HKLMUserInitTab)
            {
                HKLMUserInitGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKLMUserInitGrid, RegToGrid("HKLMUserInitTable", HklmUserInitKey, HKLMUserInitTab)));
                _keyInView = HklmUserInitKey;
                _gridInView = HKLMUserInitGrid;
            }
            if (TabControl.SelectedTab == HKCUWindowsTab)
            {
                HKCUWindowsGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKCUWindowsGrid, RegToGrid("HKCUWindowsTable", HkcuWindowsKey, HKCUWindowsTab)));
                _keyInView = HkcuWindowsKey;
                _gridInView = HKCUWindowsGrid;
            }
            if (TabControl.SelectedTab == QuickLaunchTab)
            {
                QuickLaunchGrid.Columns.Clear();

                // Quick Launch is loaded synchronously, so its rows exist when the selection is
                // read on the next line.
                QuickLaunchGrid.DataSource = DirectoryToGrid("QuickLaunchFolder", _quickLaunchPath, QuickLaunchTab);
                _gridInView = QuickLaunchGrid;
                // With an empty folder, Rows.Count is 0 and the shortcut stays null. With the key
                // also null, Check then reports that nothing is selected.
                _shortcutInView = _gridInView.Rows.Count > 0 && _gridInView.Rows[0].Cells[CellName].Value != null ? _gridInView.SelectedCells[CellPath].Value.ToString() : null;
            }
            if (TabControl.SelectedTab == HKLMWow6432NodeRunTab)
            {
                HKLMWow6432NodeRunGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKLMWow6432NodeRunGrid, RegToGrid("HKLMWow6432NodeRunTable", HklmWow6432NodeRunKey, HKLMWow6432NodeRunTab)));
                _keyInView = HklmWow6432NodeRunKey;
                _gridInView = HKLMWow6432NodeRunGrid;
            }
            if (TabControl.SelectedTab == HKLMWow6432NodeRunOnceTab)
            {
                HKLMWow6432NodeRunOnceGrid.Columns.Clear();
                Task.Run(() => InvokeGrid(HKLMWow6432NodeRunOnceGrid, RegToGrid("HKLMWow6432NodeRunOnceTable", HklmWow6432NodeRunOnceKey, HKLMWow6432NodeRunOnceTab)));
                _keyInView = HklmWow6432NodeRunOnceKey;
                _gridInView = HKLMWow6432NodeRunOnceGrid;
            }
            if (TabControl.SelectedTab == WindowsServiceTab)
            {
                // The key and the shortcut stay null here, so Check reports no selection if a
                // registry action is tried on this tab.
                _gridInView = ServicesGrid;
            }
            if (TabControl.SelectedTab == ProcessesTab)
            {
                _gridInView = ProcessGrid;
            }
            // Refreshes the context menu texts and enabled state for the new view.
            Grid_Click(sender, e);
        }
        /// <summary>
        /// Must run on the UI thread. Sets _gridInView and takes the selected path as
        /// _shortcutInView, leaving it null when the grid has no rows.
        /// </summary>
        private void InvokeStartupCommonGrid(DataView dataView)
        {
            StartupCommonGrid.DataSource = dataView;
            _gridInView = StartupCommonGrid;
            // Both counts are tested so that indexing the first row's Name cell cannot go out of
            // range.
            if (_gridInView.Rows.Count > 0 && _gridInView.Rows[0].Cells.Count > 0)
            {
                _shortcutInView = _gridInView.Rows[0].Cells[CellName].Value != null ? _gridInView.SelectedCells[CellPath].Value.ToString() : null;
                return;
            }
            _shortcutInView = null;
        }
        /// <summary>
        /// Must run on the UI thread. Sets _gridInView and takes the selected path as
        /// _shortcutInView, leaving it null when the grid has no rows.
        /// </summary>
        protected void InvokeStartUpGrid(DataView dataView)
        {
            StartupUserGrid.DataSource = dataView;
            _gridInView = StartupUserGrid;
            // Same checks as in InvokeStartupCommonGrid, for the user startup grid.
            if (_gridInView.Rows.Count > 0 && _gridInView.Rows[0].Cells.Count > 0)
            {
                _shortcutInView = _gridInView.Rows[0].Cells[CellName].Value != null ? _gridInView.SelectedCells[CellPath].Value.ToString() : null;
                return;
            }
            _shortcutInView = null;
        }
        /// <summary>
        /// Check decides whether the selection is a shortcut or a registry value and caches its
        /// name. The view is reloaded after each attempt so the grid matches the disk and the
        /// registry.
        /// </summary>
        private void RPDelete_Click(object sender, EventArgs e)
        {
            // Check runs twice, once as a guard and once for the switch. Each run re-reads the
            // selection into the cached fields.
            if (Check(false) != null)
            {
                switch (Check(false))
                {
                    case ShortcutEntry:
                        if (_shortcutInView != null)
                        {
                            // The confirmation names the selected row's Name cell, which holds the
                            // file name in the folder.
                            if (MessageBox.Show(@"Are you sure want to delete the shortcut link """ + _gridInView.SelectedCells[CellName].Value + @"""?", @"Delete entry", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                try
                                {
                                    // Stays empty on every tab except the three folder tabs.
                                    var itemFolder = string.Empty;
                                    if (TabControl.SelectedTab == QuickLaunchTab)
                                    {
                                        itemFolder = _quickLaunchPath;
                                    }
                                    if (TabControl.SelectedTab == StartupCommonTab)
                                    {
                                        itemFolder = _allUsersStartup;
                                    }
                                    if (TabControl.SelectedTab == StartupUserTab)
                                    {
                                        itemFolder = _userStartup;
                                    }
                                    // Only the three folder tabs set a folder; on any other tab
                                    // the message is shown and nothing is deleted.
                                    if (!string.IsNullOrEmpty(itemFolder))
                                    {
                                        // The grid Name is the file name with its extension, so
                                        // joining it to the folder gives the .lnk file's full
                                        // path.
                                        System.IO.File.Delete(itemFolder + @"\" + _gridInView.SelectedCells[CellName].Value);
                                    }
                                    else
                                    {
                                        MessageBox.Show(@"Delete the item", @"Failed to delete an item!", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
                                    }
                                    // Cleared after the attempt, so the deleted path is not reused
                                    // by the next action.
                                    _shortcutInView = null;
                                }
                                catch (Exception ex)
                                {
                                    Task.Run(() => ErrorReport("Start up Manager RPDelete_Click DeleteShortcut exception", ex));
                                }
                            }
                            // Runs whether or not the user confirmed. It reloads the folder tab
                            // and rebuilds the menu texts.
                            TabControl_Click(sender, e);
                        }
                        else
                        {
                            MessageBox.Show(@"Please select an entry from the Grid!");
                        }
                        break;
                    case RegistryEntry:
                        if (_keyInView != null)
                        {
                            // Both the title and the question name the selected value.
                            if (MessageBox.Show(@"Are you sure you want to delete the registry key """ + _gridInView.SelectedCells[CellName].Value + @"""?", @"Delete the entry """ + _gridInView.SelectedCells[CellName].Value + @"""", MessageBoxButtons.YesNo) == DialogResult.Yes)
                            {
                                try
                                {
                                    // RegistryKey.ToString gives the full key name, e.g.
                                    // "HKEY_CURRENT_USER\Software\Microsoft\Windows\CurrentVersion\Run".
                                    // Any prefix other than HKEY_LOCAL_MACHINE is treated as the
                                    // current user hive.
                                    var oldKey = _keyInView.ToString();
                                    // Only the full-name string of the static key is used; the
                                    // writable handle is opened from the hive below.
                                    RegistryKey oldLocation = oldKey.StartsWith(@"HKEY_LOCAL_MACHINE")
                                        ? Registry.LocalMachine
                                        : Registry.CurrentUser;
                                    // Cutting at the first backslash and then dropping it leaves
                                    // the path relative to the hive, e.g.
                                    // "Software\Microsoft\Windows\CurrentVersion\Run".
                                    oldKey = oldKey.Substring(oldKey.IndexOf(@"\", StringComparison.Ordinal));
                                    oldKey = oldKey.Remove(0, 1);

                                    {
                                        // The static keys were opened read-only, so the same path
                                        // is reopened writable for the change.
                                        oldLocation = oldLocation.OpenSubKey(oldKey, true);
                                        //  ReSharper disable once PossibleNullReferenceException
                                        if (oldLocation != null)
                                        {
                                            // throwOnMissingValue true makes a value that is
                                            // already gone raise an exception, which lands in the
                                            // catch and is reported.
                                            oldLocation.DeleteValue(_registryValueInView, true);
                                            // The writable handle is closed here, and the static
                                            // read-only key stays open.
                                            oldLocation.Close();
                                        }
                                    }
                                    // Cleared so no later action uses this key until
                                    // TabControl_Click sets it again while reloading.
                                    _keyInView = null;
                                }
                                catch (Exception ex)
                                {
                                    Task.Run(() => ErrorReport("Start up Manager RPDelete_Click DeleteRegKey exception", ex));
                                }
                                // The reload runs only after a confirmed delete, and it puts the
                                // tab's key back into _keyInView.
                                TabControl_Click(sender, e);
                            }
                        }
                        else
                        {
                            MessageBox.Show(@"Please select an entry from the Grid!");
                        }
                        break;
                    default:
                        MessageBox.Show(@"Unable to process your request to delete an item", Text);
                        break;
                }
            }
        }
        /// <summary>
        /// With addingItemsToGrid true, the answer depends only on the selected tab, so adding
        /// works on an empty grid. With false, it needs something in view and, as a side effect,
        /// caches the selected path in _shortcutInView or the selected name in _registryValueInView.
        /// The delete and edit handlers read those fields afterwards. It returns null after showing
        /// a message when nothing is in view.
        /// </summary>
        private string Check(bool addingItemsToGrid)
        {
            if (addingItemsToGrid)
            {
                if (TabControl.SelectedTab == StartupCommonTab || TabControl.SelectedTab == StartupUserTab || TabControl.SelectedTab == QuickLaunchTab)
                {
                    return ShortcutEntry;
                }
                return RegistryEntry;
            }
            if (_keyInView != null || _shortcutInView != null)
            {
                // TabControl_Click leaves _keyInView null on folder tabs, so a null key with a
                // shortcut set marks a shortcut entry.
                if (_keyInView == null)
                {
                    // The Path cell is cached for shortcuts; RPDelete requires it to be set before
                    // it deletes.
                    _shortcutInView = _gridInView.SelectedCells[CellPath].Value.ToString();
                    return ShortcutEntry;
                }
                // The Name cell holds the value name, so this maps the selected row back to the
                // value that DeleteValue removes.
                _registryValueInView = _gridInView.SelectedCells[CellName].Value.ToString();
                return RegistryEntry;
            }
            MessageBox.Show(@"No value selected!", @"Invalid Choice");
            return null;
        }
        /// <summary>
        /// Application.Exit sits in finally so the process ends even if Dispose throws.
        /// </summary>
        private void ZEROSystemForm_FormClosed(object sender, FormClosedEventArgs e)
        {
            try
            {
                // Dispose releases the components container and the form's controls before Exit is
                // called.
                Dispose();
            }
            finally
            {
                // Calling Exit after the form has closed ends the message loop.
                Application.Exit();
            }
        }
        /// <summary>
        /// Closes each static key that was opened; keys missing on this machine are null and
        /// skipped. Errors are reported rather than blocking the close.
        /// </summary>
        private void ZEROSystemForm_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                if (HklmRunKey != null)
                {
                    HklmRunKey.Close();
                }
                if (HkcuRunKey != null)
                {
                    HkcuRunKey.Close();
                }
                if (HklmRunOnceKey != null)
                {
                    HklmRunOnceKey.Close();
                }
                if (HkcuRunOnceKey != null)
                {
                    HkcuRunOnceKey.Close();
                }
                if (HklmRunOnceExKey != null)
                {
                    HklmRunOnceExKey.Close();
                }
                if (HkcuRunServicesKey != null)
                {
                    HkcuRunServicesKey.Close();
                }
                if (HkcuRunServicesOnceKey != null)
                {
                    HkcuRunServicesOnceKey.Close();
                }
                if (HkcuPoliciesRunKey != null)
                {
                    HkcuPoliciesRunKey.Close();
                }
                if (HklmRunServicesKey != null)
                {
                    HklmRunServicesKey.Close();
                }
                if (HklmRunServicesOnceKey != null)
                {
                    HklmRunServicesOnceKey.Close();
                }
                if (HklmRunServiceKey != null)
                {
                    HklmRunServiceKey.Close();
                }
                if (HklmRunServiceOnceKey != null)
                {
                    HklmRunServiceOnceKey.Close();
                }
                if (HklmPoliciesRunKey != null)
                {
                    HklmPoliciesRunKey.Close();
                }
                if (HklmUserInitKey != null)
                {
                    HklmUserInitKey.Close();
                }
                if (HkcuWindowsKey != null)
                {
                    HkcuWindowsKey.Close();
                }
                if (HklmWow6432NodeRunKey != null)
                {
                    HklmWow6432NodeRunKey.Close();
                }
                if (HklmWow6432NodeRunOnceKey != null)
                {
                    HklmWow6432NodeRunOnceKey.Close();
                }
                // The helper is released last, after every key has been closed.
                _zero = null;
            }
            catch (Exception ex)
            {
                Task.Run(() => ErrorReport("Start up Manager ZEROSystemForm_FormClosing exception", ex));
            }
        }
        /// <summary>
        /// Without admin rights, the change items and the listed startup grids are disabled and the
        /// titles say why. The Quick Launch and Wow6432Node grids are not in that list.
        /// </summary>
        private void ZEROSystemForm_Shown(object sender, EventArgs e)
        {
            // The label text is the words Startup Manager followed by the version title from
            // _zero.
            CopyrightLinkLabel.Text = @"Startup Manager " + _zero.VersionTitle;
            // Checked once here for the titles. Grid_Click checks it again each time it runs.
            if (_zero.IsAdmin())
            {
                Text += @" [Administrator]";
            }
            else
            {
                Text += @" [Limited]";
                // The menu texts say why the items are off. Grid_Click later rewrites these texts
                // but keeps edit and delete off for non-admins, and allows Add only on the Quick
                // Launch tab.
                RPAdd.Text += @" (Disabled / Administrator privileges required for changes)";
                RPEdit.Text += @" (Disabled / Administrator privileges required for changes)";
                RPDelete.Text += @" (Disabled / Administrator privileges required for changes)";
                RPAdd.Enabled = false;
                RPEdit.Enabled = false;
                RPDelete.Enabled = false;
                CopyrightLinkLabel.Text += @" (Administrator privileges required for changes)";
                // A disabled grid takes no mouse input, so neither its context menu nor its
                // Grid_Click handler runs from it.
                HKCURunGrid.Enabled = false;
                HKLMRunGrid.Enabled = false;
                HKLMRunOnceGrid.Enabled = false;
                HKCURunOnceGrid.Enabled = false;
                RunOnceExGrid.Enabled = false;
                StartupUserGrid.Enabled = false;
                StartupCommonGrid.Enabled = false;
                HKCURunServicesGrid.Enabled = false;
                HKCURunServicesOnceGrid.Enabled = false;
                HKCUPoliciesRunGrid.Enabled = false;
                HKLMRunServiceGrid.Enabled = false;
                HKLMRunServicesGrid.Enabled = false;
                HKLMRunServicesOnceGrid.Enabled = false;
                HKLMRunServiceOnceGrid.Enabled = false;
                HKLMPoliciesRunGrid.Enabled = false;
                HKLMUserInitGrid.Enabled = false;
                HKCUWindowsGrid.Enabled = false;
            }
            // Sets the menu for the starting tab, with the form as sender.
            Grid_Click(sender, e);
        }
        private void RPAdd_Click(object sender, EventArgs e)
        {
            // A new dialog is created for each add and disposed in finally.
            var aForm = new SubForm();
            try
            {
                // Set only on the three folder tabs. On registry tabs it stays empty and is not
                // used.
                var itemFolder = string.Empty;
                if (TabControl.SelectedTab == StartupUserTab)
                {
                    itemFolder = _userStartup;
                    // Only the label changes for folder tabs; the dialog is otherwise the same for
                    // both kinds of entry.
                    aForm.NameLabel.Text = @"Name of the shortcut link";
                }
                if (TabControl.SelectedTab == StartupCommonTab)
                {
                    itemFolder = _allUsersStartup;
                    aForm.NameLabel.Text = @"Name of the shortcut link";
                }
                if (TabControl.SelectedTab == QuickLaunchTab)
                {
                    itemFolder = _quickLaunchPath;
                    aForm.NameLabel.Text = @"Name of the shortcut link";
                }
                aForm.Text = @"Add Item";
                // The dialog's DialogResult is read after ShowDialog returns; the dialog is
                // disposed in finally whatever the outcome.
                aForm.ShowDialog(this);
                // Any result other than OK, such as Cancel, leaves the registry and the folders
                // untouched and skips the reload.
                if (aForm.DialogResult == DialogResult.OK)
                {
                    // Check(true) classifies by tab only. The registry branch relies on
                    // _keyInView, which TabControl_Click sets for every registry tab.
                    if (Check(true) == RegistryEntry)
                    {
                        // Same hive split as in RPDelete_Click: a name starting with
                        // HKEY_LOCAL_MACHINE selects LocalMachine, and any other name selects
                        // CurrentUser.
                        var oldKey = _keyInView.ToString();
                        RegistryKey oldLocation = oldKey.StartsWith(@"HKEY_LOCAL_MACHINE")
                            ? Registry.LocalMachine
                            : Registry.CurrentUser;
                        oldKey = oldKey.Substring(oldKey.IndexOf(@"\", StringComparison.Ordinal));
                        oldKey = oldKey.Remove(0, 1);

                        {
                            // Reopened writable from the hive. If the path no longer exists,
                            // OpenSubKey gives null and nothing is written.
                            oldLocation = oldLocation.OpenSubKey(oldKey, true);
                            //  ReSharper disable once PossibleNullReferenceException
                            if (oldLocation != null)
                            {
                                // An empty name writes the key's default value, which RegToGrid
                                // leaves out of the grid.
                                oldLocation.SetValue(aForm.NameEdit.Text, aForm.FileButtonEdit.Text);
                                oldLocation.Close();
                            }
                        }
                    }
                    else if (Check(true) == ShortcutEntry)
                    {
                        // The shell object builds the shortcut in memory, and the file appears
                        // only when Save runs. For the folder F and the name x, the file written
                        // is F\x.lnk.
                        var shell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                        // Here ".lnk" is always appended to the typed name, so "x" becomes "x.lnk"
                        // and "x.lnk" becomes "x.lnk.lnk".
                        var shortcutName = "\\" + aForm.NameEdit.Text;
                        // ReSharper disable once SuspiciousTypeConversion.Global
                        var shortcut = shell.CreateShortcut(itemFolder + shortcutName + ".lnk") as IWshRuntimeLibrary.IWshShortcut;
                        // ReSharper disable once SuspiciousTypeConversion.Global
                        if (shortcut != null)
                        {
                            // The whole text of the path box becomes the target; no arguments are
                            // split off.
                            shortcut.TargetPath = aForm.FileButtonEdit.Text;
                            shortcut.Save();
                        }
                    }
                    else
                    {
                        MessageBox.Show(@"There was an error in adding an item. Either try again or restart this programme!", Text);
                    }
                    // Reloads the tab so the new row appears and the view fields are set again.
                    TabControl_Click(sender, e);
                }
            }
            catch (Exception ex)
            {
                Task.Run(() => ErrorReport("Start up Manager RPAdd_Click exception", ex));
            }
            finally
            {
                aForm.Dispose();
            }
        }
        private void RPEdit_Click(object sender, EventArgs e)
        {
            // The first Check both guards and caches the selected row's name or path before the
            // dialog opens.
            if (Check(false) != null)
            {
                var aForm = new SubForm();
                try
                {
                    // Chosen by tab, so the .lnk file is found and replaced in the right folder.
                    var itemFolder = string.Empty;
                    if (TabControl.SelectedTab == QuickLaunchTab)
                    {
                        itemFolder = _quickLaunchPath;
                    }
                    if (TabControl.SelectedTab == StartupCommonTab)
                    {
                        itemFolder = _allUsersStartup;
                    }
                    if (TabControl.SelectedTab == StartupUserTab)
                    {
                        itemFolder = _userStartup;
                    }
                    aForm.Text = @"Edit the Item """ + _gridInView.SelectedCells[CellName].Value + @"""";
                    // The dialog starts with the row's Name and Path, and the user can change
                    // either one.
                    aForm.NameEdit.Text = _gridInView.SelectedCells[CellName].Value.ToString();
                    aForm.FileButtonEdit.Text = _gridInView.SelectedCells[CellPath].Value.ToString();
                    // For folder tabs the path box shows the shortcut's target, read from the .lnk
                    // file on every OS version.
                    if (TabControl.SelectedTab == QuickLaunchTab || TabControl.SelectedTab == StartupCommonTab || TabControl.SelectedTab == StartupUserTab)
                    {
                        // The name comes from the grid and already includes the file extension, so
                        // this is the shortcut's full path.
                        var shortcutPath = itemFolder + "\\" + aForm.NameEdit.Text;
                        // ReSharper disable once RedundantCast
                        var shell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                        // ReSharper disable once SuspiciousTypeConversion.Global
                        var shortcut = shell.CreateShortcut(shortcutPath) as IWshRuntimeLibrary.IWshShortcut;
                        // ReSharper disable once SuspiciousTypeConversion.Global
                        if (shortcut != null)
                        {
                            // TargetPath replaces the Path cell text. On major versions other than
                            // 6, where the grid shows the .lnk path, the box still starts with the
                            // target.
                            aForm.FileButtonEdit.Text = shortcut.TargetPath;
                        }
                    }
                    aForm.ShowDialog(this);
                    if (aForm.DialogResult == DialogResult.OK)
                    {
                        // Check runs again after the dialog, re-reading the selected cells into
                        // the cached fields before the change is applied.
                        if (Check(false) == RegistryEntry)
                        {
                            // Same hive split as in RPDelete_Click.
                            var oldKey = _keyInView.ToString();
                            RegistryKey oldLocation = oldKey.StartsWith(@"HKEY_LOCAL_MACHINE")
                                ? Registry.LocalMachine
                                : Registry.CurrentUser;
                            oldKey = oldKey.Substring(oldKey.IndexOf(@"\", StringComparison.Ordinal));
                            oldKey = oldKey.Remove(0, 1);

                            {
                                oldLocation = oldLocation.OpenSubKey(oldKey, true);
                                //  ReSharper disable once PossibleNullReferenceException
                                if (oldLocation != null)
                                {
                                    // Deleting the old name before writing the new one turns the
                                    // edit into a rename; when the name is unchanged the value is
                                    // simply rewritten. SetValue with a string stores REG_SZ
                                    // whatever the original type was.
                                    oldLocation.DeleteValue(_registryValueInView, true);
                                    oldLocation.SetValue(aForm.NameEdit.Text, aForm.FileButtonEdit.Text);
                                    oldLocation.Close();
                                }
                            }
                        }
                        else if (Check(false) == ShortcutEntry)
                        {
                            // The shortcut is replaced rather than updated: the old file is
                            // removed by its grid name, then a new .lnk is written under the
                            // edited name.
                            System.IO.File.Delete(itemFolder + @"\" + _gridInView.SelectedCells[CellName].Value);
                            var shell = (IWshRuntimeLibrary.WshShell)Activator.CreateInstance(Marshal.GetTypeFromCLSID(new Guid("72C24DD5-D70A-438B-8A42-98424B88AFB8")));
                            var shortcutName = "\\" + aForm.NameEdit.Text;
                            // The grid name of an existing shortcut usually already ends in
                            // ".lnk". The extension is appended only when missing, so "x.lnk"
                            // stays "x.lnk" and "x" becomes "x.lnk".
                            if (shortcutName.EndsWith(".lnk") == false)
                            {
                                shortcutName = shortcutName + ".lnk";
                            }
                            // ReSharper disable once SuspiciousTypeConversion.Global
                            var shortcut = shell.CreateShortcut(itemFolder + shortcutName) as IWshRuntimeLibrary.IWshShortcut;
                            // ReSharper disable once SuspiciousTypeConversion.Global
                            if (shortcut != null)
                            {
                                // The new shortcut takes only the target from the path box. Other
                                // settings of the old file are not carried over.
                                shortcut.TargetPath = aForm.FileButtonEdit.Text;
                                shortcut.Save();
                            }
                        }
                        else
                        {
                            MessageBox.Show(@"There was an error in editing an item. Either try again or restart this programme!", Text);
                        }
                        // Reloads after OK, so the grid shows the renamed or retargeted entry.
                        TabControl_Click(sender, e);
                    }
                }
                catch (Exception ex)
                {
                    Task.Run(() => ErrorReport("Start up Manager RPEdit_Click exception", ex));
                }
                finally
                {
                    aForm.Dispose();
                }
            }
            else
            {
                // Shown when Check returns null, after Check has shown its own message.
                MessageBox.Show(@"Please select an entry to edit first!", @"Edit Item");
            }
        }
        /// <summary>
        /// Rebuilds the four strips from the current ClientSize on every paint so they follow
        /// resizing; with an 852 by 515 client area the bottom strip starts at y 466 and is 49
        /// high. Nothing is drawn when composition is off, since black would then show as solid
        /// black.
        /// </summary>
        private void ZEROSystemForm_Paint(object sender, PaintEventArgs e)
        {
            // Create black brush.
            var b = new SolidBrush(Color.Black);
            var g = e.Graphics;
            if (IsGlassEnabled())
            {
                // With an 852 by 515 client area, the top strip is 852 by 11 at the origin.
                _topRect = new Rectangle(0, 0, ClientSize.Width, _margins.Top);
                _leftRect = new Rectangle(0, 0, _margins.Left, ClientSize.Height);
                // The right strip starts at x 840 (852 minus 12) and runs the full height.
                _rightRect = new Rectangle(ClientSize.Width - _margins.Right, 0, _margins.Right, ClientSize.Height);
                _bottomRect = new Rectangle(0, ClientSize.Height - _margins.Bottom, ClientSize.Width, _margins.Bottom);
                // Draw glass areas black.
                g.FillRectangle(b, _topRect);
                g.FillRectangle(b, _leftRect);
                g.FillRectangle(b, _rightRect);
                g.FillRectangle(b, _bottomRect);
            }
            // A new brush is made on each call, so it is disposed after each paint.
            b.Dispose();
        }
        /// <summary>
        /// Rebuilds the registry, service and process menu texts and enabled states from
        /// _gridInView and the admin check. It runs on grid clicks, at the end of TabControl_Click,
        /// and once when the form is shown.
        /// </summary>
        private void Grid_Click(object sender, EventArgs e)
        {
            // Row actions are enabled only for administrators with a non-empty selection in the
            // grid in view. The menu texts are rebuilt to name the selected item.
            if (_gridInView != null && _gridInView.RowCount > 1 && _zero.IsAdmin())
            {
                // A selection whose Name cell is blank disables the row actions, and their texts
                // say so.
                if (!string.IsNullOrWhiteSpace(_gridInView.SelectedCells[CellName].Value.ToString()))
                {
                    RPDelete.Enabled = true;
                    RPEdit.Enabled = true;
                    RPRun.Enabled = true;
                    RPBingPath.Enabled = true;
                    RPBingName.Enabled = true;
                    RPDelete.Text = @"Delete the selected item: """ + _gridInView.SelectedCells[CellName].Value + @"""";
                    RPEdit.Text = @"Edit the selected item: """ + _gridInView.SelectedCells[CellName].Value + @"""";
                    // On the Quick Launch tab, Add is labelled for the quick launch tray; on other
                    // tabs it is labelled for startup.
                    RPAdd.Text = TabControl.SelectedTab == QuickLaunchTab ? @"Add a new item in the quick launch tray to this view" : @"Add a new item for startup to this view";
                    RPRun.Text = @"Execute the selected item: """ + _gridInView.SelectedCells[CellName].Value + @"""";
                    RPBingName.Text = @"Bing the selected item by name: """ + _gridInView.SelectedCells[CellName].Value + @"""";
                    RPBingPath.Text = @"Bing the selected item by path: """ + _gridInView.SelectedCells[CellPath].Value + @"""";

                    if (TabControl.SelectedTab == WindowsServiceTab)
                    {
                        const int cellDescription = 5; // (string.Empty), (ServiceName), (Status), (DisplayName), (Can Pause and Continue), (Description), (Start type)
                        // The service menu items name the selected service using that cell.
                        var statusOfService = @"the service: " + _gridInView.SelectedCells[cellDescription].Value;
                        SPStart.Text = @"Start " + statusOfService;
                        SPStop.Text = @"Stop " + statusOfService;
                        SPStart.Enabled = true;
                        SPStop.Enabled = true;
                    }
                    else
                    {
                        SPStart.Enabled = false;
                        SPStop.Enabled = false;
                    }
                    // End Process is offered only on the processes tab.
                    PPEndProcess.Enabled = TabControl.SelectedTab == ProcessesTab;
                }
                else
                {
                    RPDelete.Text = @"Delete this item: Current selection is empty!";
                    RPEdit.Text = @"Edit this item: Current selection is empty!";
                    RPRun.Text = @"Execute this item: Current selection is empty!";
                    RPBingName.Text = @"Bing the selected item by name: Current selection is empty!";
                    RPBingPath.Text = @"Bing the selected item by path: Current selection is empty!";
                    RPDelete.Enabled = false;
                    RPEdit.Enabled = false;
                    RPRun.Enabled = false;
                    RPBingName.Enabled = false;
                    RPBingPath.Enabled = false;
                }
            }
            else
            {
                // Reached when there is no grid in view, the grid has at most one row, or the user
                // lacks admin rights.
                if (_zero.IsAdmin())
                {
                    RPAdd.Text = TabControl.SelectedTab == QuickLaunchTab ? @"Add a new item in the quick launch tray to this view" : @"Add a new item for startup to this view";
                    RPAdd.Enabled = true;
                    RPDelete.Text = @"Delete this item: Current selection is empty!";
                    RPEdit.Text = @"Edit this item: Current selection is empty!";
                    RPRun.Text = @"Execute this item: Current selection is empty!";
                    RPBingName.Text = @"Bing the selected item by name: Current selection is empty!";
                    RPBingPath.Text = @"Bing the selected item by path: Current selection is empty!";
                }
                else
                {
                    RPAdd.Text = @"Add an item: Disabled (admin privileges required)";
                    // Non-admins may still add on the Quick Launch tab, whose folder is built from
                    // the user's own profile variables.
                    RPAdd.Enabled = TabControl.SelectedTab == QuickLaunchTab;
                    RPDelete.Text = @"Delete this item: Disabled (admin privileges required)";
                    RPEdit.Text = @"Edit this item: Disabled (admin privileges required)";
                    RPRun.Text = @"Execute this item: Current selection is empty!";
                    RPBingName.Text = @"Bing the selected item by name: Current selection is empty!";
                    RPBingPath.Text = @"Bing the selected item by path: Current selection is empty!";
                }
                // Runs for admins and non-admins alike: with no usable selection, no row action
                // stays enabled.
                RPDelete.Enabled = false;
                RPEdit.Enabled = false;
                RPRun.Enabled = false;
                RPBingName.Enabled = false;
                RPBingPath.Enabled = false;
                SPStop.Enabled = false;
                SPStart.Enabled = false;
                PPEndProcess.Enabled = false;
            }
        }
        /// <summary>
        /// Errors are shown to the user rather than reported online.
        /// </summary>
        private void RPRun_Click(object sender, EventArgs e)
        {
            try
            {
                // The Path cell text is trimmed and passed to Process.Start as a single file name.
                Process.Start(_gridInView.SelectedCells[CellPath].Value.ToString().Trim());
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }
        /// <summary>
        /// Sends only when online. The subject is rebuilt: a blank one becomes "Crash Report from
        /// ", any other is replaced by "from ", and the result is prefixed with _zero.RevisedOn as
        /// a short date and ends with _zero.UserName. For example, "Start up Manager X" becomes
        /// "&lt;date&gt; from &lt;user&gt;".
        /// </summary>
        private void ErrorReport(string subject, Exception ex)
        {
            if (_zero.InternetConnected())
            {
                subject = string.IsNullOrWhiteSpace(subject) ? @"Crash Report from " : @"from ";
                subject = _zero.RevisedOn.ToShortDateString() + @" " + subject + _zero.UserName;
                // ErrorReport is itself called from worker tasks, so the connectivity check also
                // runs off the UI thread. The send is handed to yet another task.
                Task.Run(() => _zero.ErrorReport("Z.E.R.O. System Suite Start up Manager", subject, ex));
            }
        }
        private void CopyrightLinkLabel_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            // UseShellExecute lets the default browser open the address.
            var webSite = new Process();
            try
            {
                // The address comes from _zero.
                webSite.StartInfo.FileName = _zero.WebsiteUrl;
                webSite.StartInfo.UseShellExecute = true;
                webSite.Start();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, @"Z.E.R.O. System Suite Start up Manager", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
            finally
            {
                // The Process object only wraps the launch, so it is disposed right after Start,
                // or after a failure.
                webSite.Dispose();
            }
        }
        private void RPBingName_Click(object sender, EventArgs e)
        {
            // EscapeDataString keeps spaces, ampersands and quotes in the name from breaking the
            // query string.
            Process.Start(@"http://www.bing.com/search?q=" + Uri.EscapeDataString(_gridInView.SelectedCells[CellName].Value.ToString().Trim()));
        }
        private void RPBingPath_Click(object sender, EventArgs e)
        {
            // Same search as RPBingName_Click, but on the Path cell. The escaping keeps
            // backslashes, colons and spaces in the path intact inside the query.
            Process.Start(@"http://www.bing.com/search?q=" + Uri.EscapeDataString(_gridInView.SelectedCells[CellPath].Value.ToString().Trim()));
        }
        protected override void Dispose(bool disposing)
        {
            // components holds the popups, timers and tooltip built with it. The controls on the
            // form are released by base.Dispose.
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// The BeginInit and SuspendLayout calls are paired with EndInit and ResumeLayout at the
        /// end. A new grid or tab must go into allGrids or allTabs so both halves run for it.
        /// allTabs also sets the tab strip order through AddRange.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            var resources = new ComponentResourceManager(typeof(ZeroSystemForm));
            var smallFont = new Font("Segoe UI", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 0);
            ServicesGrid = new DataGridView();
            ServicePopup = new ContextMenuStrip(components);
            SPStart = new ToolStripMenuItem();
            SPStop = new ToolStripMenuItem();
            SPSeperator = new ToolStripSeparator();
            PPServices = new ToolStripMenuItem();
            ProcessGrid = new DataGridView();
            ProcessPopup = new ContextMenuStrip(components);
            PPEndProcess = new ToolStripMenuItem();
            PPSeperator = new ToolStripSeparator();
            PPTaskManager = new ToolStripMenuItem();
            CopyrightLinkLabel = new LinkLabel();
            RegistryPopup = new ContextMenuStrip(components);
            RPAdd = new ToolStripMenuItem();
            RPEdit = new ToolStripMenuItem();
            RPDelete = new ToolStripMenuItem();
            RPRun = new ToolStripMenuItem();
            RPBingName = new ToolStripMenuItem();
            RPBingPath = new ToolStripMenuItem();
            HKLMRunOnceGrid = new DataGridView();
            HKCURunOnceGrid = new DataGridView();
            RunOnceExGrid = new DataGridView();
            StartupUserGrid = new DataGridView();
            StartupCommonGrid = new DataGridView();
            ServerNameLabel = new Label();
            HKCURunServicesGrid = new DataGridView();
            HKCURunServicesOnceGrid = new DataGridView();
            HKCUPoliciesRunGrid = new DataGridView();
            HKLMRunServicesGrid = new DataGridView();
            HKLMRunServicesOnceGrid = new DataGridView();
            HKLMRunServiceGrid = new DataGridView();
            HKLMRunServiceOnceGrid = new DataGridView();
            HKLMPoliciesRunGrid = new DataGridView();
            HKLMUserInitGrid = new DataGridView();
            HKCUWindowsGrid = new DataGridView();
            HKCURunGrid = new DataGridView();
            HKLMRunGrid = new DataGridView();
            ServiceClock = new Timer(components);
            RefreshTimer = new Timer(components);
            ExitButton = new Button();
            TabControl = new TabControl();
            HKLMRunTab = new TabPage();
            HKCURunTab = new TabPage();
            HKLMRunOnceTab = new TabPage();
            HKCURunOnceTab = new TabPage();
            RunOnceExTab = new TabPage();
            StartupUserTab = new TabPage();
            StartupCommonTab = new TabPage();
            WindowsServiceTab = new TabPage();
            StopButton = new Button();
            StartButton = new Button();
            GetServicesButton = new Button();
            WinServButton = new Button();
            RefreshCheckBox = new CheckBox();
            txtServer = new TextBox();
            ProcessesTab = new TabPage();
            EndProcessButton = new Button();
            WTMButton = new Button();
            RefreshProcessCB = new CheckBox();
            GetProcessesButton = new Button();
            HKCURunServicesTab = new TabPage();
            HKCURunServicesOnceTab = new TabPage();
            HKCUPoliciesRunTab = new TabPage();
            HKLMRunServicesTab = new TabPage();
            HKLMRunServicesOnceTab = new TabPage();
            HKLMRunServiceTab = new TabPage();
            HKLMRunServiceOnceTab = new TabPage();
            HKLMPoliciesRunTab = new TabPage();
            HKLMUserInitTab = new TabPage();
            HKCUWindowsTab = new TabPage();
            QuickLaunchTab = new TabPage();
            QuickLaunchGrid = new DataGridView();
            HKLMWow6432NodeRunTab = new TabPage();
            HKLMWow6432NodeRunGrid = new DataGridView();
            HKLMWow6432NodeRunOnceTab = new TabPage();
            HKLMWow6432NodeRunOnceGrid = new DataGridView();
            ToolTip = new ToolTip(components);

            var allGrids = new[]
            {
                ServicesGrid, ProcessGrid, HKLMRunOnceGrid, HKCURunOnceGrid, RunOnceExGrid, StartupUserGrid, StartupCommonGrid,
                HKCURunServicesGrid, HKCURunServicesOnceGrid, HKCUPoliciesRunGrid, HKLMRunServicesGrid, HKLMRunServicesOnceGrid,
                HKLMRunServiceGrid, HKLMRunServiceOnceGrid, HKLMPoliciesRunGrid, HKLMUserInitGrid, HKCUWindowsGrid, HKCURunGrid,
                HKLMRunGrid, QuickLaunchGrid, HKLMWow6432NodeRunGrid, HKLMWow6432NodeRunOnceGrid
            };
            var allTabs = new[]
            {
                HKLMRunTab, HKCURunTab, HKLMRunOnceTab, HKCURunOnceTab, RunOnceExTab, StartupUserTab, StartupCommonTab,
                WindowsServiceTab, ProcessesTab, HKCURunServicesTab, HKCURunServicesOnceTab, HKCUPoliciesRunTab, HKLMRunServicesTab,
                HKLMRunServicesOnceTab, HKLMRunServiceTab, HKLMRunServiceOnceTab, HKLMPoliciesRunTab, HKLMUserInitTab, HKCUWindowsTab,
                QuickLaunchTab, HKLMWow6432NodeRunTab, HKLMWow6432NodeRunOnceTab
            };
            foreach (ISupportInitialize grid in allGrids)
            {
                grid.BeginInit();
            }
            ServicePopup.SuspendLayout();
            ProcessPopup.SuspendLayout();
            RegistryPopup.SuspendLayout();
            TabControl.SuspendLayout();
            foreach (var tab in allTabs)
            {
                tab.SuspendLayout();
            }
            SuspendLayout();

            // Services grid and its menu
            ServicesGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            ServicesGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            ServicesGrid.ContextMenuStrip = ServicePopup;
            ServicesGrid.Location = new Point(6, 63);
            ServicesGrid.MultiSelect = false;
            ServicesGrid.Name = "ServicesGrid";
            ServicesGrid.ReadOnly = true;
            ServicesGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            ServicesGrid.ShowEditingIcon = false;
            ServicesGrid.Size = new Size(808, 430);
            ServicesGrid.TabIndex = 7;
            ServicesGrid.Click += Grid_Click;
            ServicePopup.Items.AddRange(new ToolStripItem[] { SPStart, SPStop, SPSeperator, PPServices });
            ServicePopup.Name = "ServicePopup";
            ServicePopup.Size = new Size(169, 76);
            ServicePopup.Text = "Services Manager";
            SPStart.AutoToolTip = true;
            SPStart.Enabled = false;
            SPStart.Image = (Image)resources.GetObject("SPStart.Image");
            SPStart.Name = "SPStart";
            SPStart.Size = new Size(168, 22);
            SPStart.Text = "Start Service";
            SPStart.ToolTipText = "Starts the selected service";
            SPStart.Click += SPStart_Click;
            SPStop.AutoToolTip = true;
            SPStop.Enabled = false;
            SPStop.Image = (Image)resources.GetObject("SPStop.Image");
            SPStop.Name = "SPStop";
            SPStop.Size = new Size(168, 22);
            SPStop.Text = "Stop Service";
            SPStop.ToolTipText = "Stops the selected Service";
            SPStop.Click += SPStop_Click;
            SPSeperator.Name = "SPSeperator";
            SPSeperator.Size = new Size(165, 6);
            PPServices.AutoToolTip = true;
            PPServices.Image = (Image)resources.GetObject("PPServices.Image");
            PPServices.Name = "PPServices";
            PPServices.Size = new Size(168, 22);
            PPServices.Text = "Windows Services";
            PPServices.Click += PPServices_Click;

            // Process grid and its menu
            ProcessGrid.AllowUserToOrderColumns = true;
            ProcessGrid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            ProcessGrid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            ProcessGrid.ContextMenuStrip = ProcessPopup;
            ProcessGrid.Location = new Point(6, 35);
            ProcessGrid.MultiSelect = false;
            ProcessGrid.Name = "ProcessGrid";
            ProcessGrid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            ProcessGrid.Size = new Size(808, 404);
            ProcessGrid.TabIndex = 4;
            ProcessGrid.Click += Grid_Click;
            ProcessPopup.Items.AddRange(new ToolStripItem[] { PPEndProcess, PPSeperator, PPTaskManager });
            ProcessPopup.Name = "ProcessPopup";
            ProcessPopup.Size = new Size(149, 54);
            ProcessPopup.Text = "Process Manager";
            PPEndProcess.AutoToolTip = true;
            PPEndProcess.Enabled = false;
            PPEndProcess.Image = (Image)resources.GetObject("PPEndProcess.Image");
            PPEndProcess.Name = "PPEndProcess";
            PPEndProcess.Size = new Size(148, 22);
            PPEndProcess.Text = "End Process";
            PPEndProcess.ToolTipText = "Terminates the highlighted process";
            PPEndProcess.Click += PPEndProcess_Click;
            PPSeperator.Name = "PPSeperator";
            PPSeperator.Size = new Size(145, 6);
            PPTaskManager.AutoToolTip = true;
            PPTaskManager.Image = (Image)resources.GetObject("PPTaskManager.Image");
            PPTaskManager.Name = "PPTaskManager";
            PPTaskManager.Size = new Size(148, 22);
            PPTaskManager.Text = "Task Manager";
            PPTaskManager.Click += PPTaskManager_Click;

            // Link label
            CopyrightLinkLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            CopyrightLinkLabel.AutoSize = true;
            CopyrightLinkLabel.BackColor = SystemColors.Control;
            CopyrightLinkLabel.Font = new Font("Segoe UI", 9.75F, FontStyle.Regular, GraphicsUnit.Point, 0);
            CopyrightLinkLabel.Location = new Point(12, 471);
            CopyrightLinkLabel.Name = "CopyrightLinkLabel";
            CopyrightLinkLabel.Size = new Size(0, 20);
            CopyrightLinkLabel.TabIndex = 10;
            CopyrightLinkLabel.TextAlign = ContentAlignment.MiddleLeft;
            CopyrightLinkLabel.UseCompatibleTextRendering = true;
            CopyrightLinkLabel.LinkClicked += CopyrightLinkLabel_LinkClicked;

            // Registry menu
            RegistryPopup.Items.AddRange(new ToolStripItem[] { RPAdd, RPEdit, RPDelete, RPRun, RPBingName, RPBingPath });
            RegistryPopup.Name = "RegistryPopup";
            RegistryPopup.Size = new Size(175, 136);
            RegistryPopup.Text = "Startup Manager";
            RPAdd.AutoToolTip = true;
            RPAdd.Image = (Image)resources.GetObject("RPAdd.Image");
            RPAdd.Name = "RPAdd";
            RPAdd.Size = new Size(174, 22);
            RPAdd.Text = "Add an Item";
            RPAdd.Click += RPAdd_Click;
            RPEdit.AutoToolTip = true;
            RPEdit.Image = (Image)resources.GetObject("RPEdit.Image");
            RPEdit.Name = "RPEdit";
            RPEdit.Size = new Size(174, 22);
            RPEdit.Text = "Edit an Item";
            RPEdit.Click += RPEdit_Click;
            RPDelete.AutoToolTip = true;
            RPDelete.Image = (Image)resources.GetObject("RPDelete.Image");
            RPDelete.Name = "RPDelete";
            RPDelete.Size = new Size(174, 22);
            RPDelete.Text = "Delete an Item";
            RPDelete.Click += RPDelete_Click;
            RPRun.Image = (Image)resources.GetObject("RPRun.Image");
            RPRun.Name = "RPRun";
            RPRun.Size = new Size(174, 22);
            RPRun.Text = "Execute an Item";
            RPRun.Click += RPRun_Click;
            RPBingName.Image = (Image)resources.GetObject("RPBingName.Image");
            RPBingName.Name = "RPBingName";
            RPBingName.Size = new Size(174, 22);
            RPBingName.Text = "Google Item Name";
            RPBingName.Click += RPBingName_Click;
            RPBingPath.Image = (Image)resources.GetObject("RPBingPath.Image");
            RPBingPath.Name = "RPBingPath";
            RPBingPath.Size = new Size(174, 22);
            RPBingPath.Text = "Google Item Path";
            RPBingPath.Click += RPBingPath_Click;

            // Startup grids
            SetUpStartupGrid(HKLMRunOnceGrid, "HKLMRunOnceGrid", 361, 1, RegistryPopup, true);
            SetUpStartupGrid(HKCURunOnceGrid, "HKCURunOnceGrid", 361, 2, RegistryPopup, true);
            SetUpStartupGrid(RunOnceExGrid, "RunOnceExGrid", 361, 1, RegistryPopup, true);
            SetUpStartupGrid(StartupUserGrid, "StartupUserGrid", 361, 1, RegistryPopup, true);
            SetUpStartupGrid(StartupCommonGrid, "StartupCommonGrid", 361, 1, RegistryPopup, true);
            SetUpStartupGrid(HKCURunServicesGrid, "HKCURunServicesGrid", 433, 2, RegistryPopup, true);
            SetUpStartupGrid(HKCURunServicesOnceGrid, "HKCURunServicesOnceGrid", 433, 2, RegistryPopup, true);
            SetUpStartupGrid(HKCUPoliciesRunGrid, "HKCUPoliciesRunGrid", 433, 2, RegistryPopup, true);
            SetUpStartupGrid(HKLMRunServicesGrid, "HKLMRunServicesGrid", 433, 2, null, true);
            SetUpStartupGrid(HKLMRunServicesOnceGrid, "HKLMRunServicesOnceGrid", 361, 2, RegistryPopup, true);
            SetUpStartupGrid(HKLMRunServiceGrid, "HKLMRunServiceGrid", 361, 2, RegistryPopup, true);
            SetUpStartupGrid(HKLMRunServiceOnceGrid, "HKLMRunServiceOnceGrid", 361, 2, RegistryPopup, true);
            SetUpStartupGrid(HKLMPoliciesRunGrid, "HKLMPoliciesRunGrid", 361, 2, RegistryPopup, true);
            SetUpStartupGrid(HKLMUserInitGrid, "HKLMUserInitGrid", 361, 2, RegistryPopup, true);
            SetUpStartupGrid(HKCUWindowsGrid, "HKCUWindowsGrid", 361, 2, RegistryPopup, true);
            SetUpStartupGrid(HKCURunGrid, "HKCURunGrid", 361, 1, RegistryPopup, true);
            SetUpStartupGrid(HKLMRunGrid, "HKLMRunGrid", 361, 0, RegistryPopup, true);
            SetUpStartupGrid(QuickLaunchGrid, "QuickLaunchGrid", 361, 3, RegistryPopup, true);
            SetUpStartupGrid(HKLMWow6432NodeRunGrid, "HKLMWow6432NodeRunGrid", 361, 2, RegistryPopup, false);
            SetUpStartupGrid(HKLMWow6432NodeRunOnceGrid, "HKLMWow6432NodeRunOnceGrid", 361, 2, RegistryPopup, false);

            // Server name label
            ServerNameLabel.AutoSize = true;
            ServerNameLabel.Enabled = false;
            ServerNameLabel.Font = smallFont;
            ServerNameLabel.Location = new Point(3, 38);
            ServerNameLabel.Name = "ServerNameLabel";
            ServerNameLabel.Size = new Size(70, 13);
            ServerNameLabel.TabIndex = 2;
            ServerNameLabel.Text = "Server Name";
            ServerNameLabel.Visible = false;

            // Timers
            ServiceClock.Interval = 5000;
            ServiceClock.Tick += ServiceClock_Tick;
            RefreshTimer.Interval = 1000;
            RefreshTimer.Tick += RefreshTimer_Tick;

            // Exit button
            ExitButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            ExitButton.Font = new Font("Segoe UI", 12F, FontStyle.Regular, GraphicsUnit.Point, 0);
            ExitButton.ForeColor = Color.Red;
            ExitButton.Image = (Image)resources.GetObject("ExitButton.Image");
            ExitButton.ImageAlign = ContentAlignment.MiddleLeft;
            ExitButton.Location = new Point(702, 471);
            ExitButton.Name = "ExitButton";
            ExitButton.Size = new Size(138, 32);
            ExitButton.TabIndex = 11;
            ExitButton.Text = "Exit";
            ExitButton.TextAlign = ContentAlignment.MiddleRight;
            ExitButton.TextImageRelation = TextImageRelation.ImageBeforeText;
            ToolTip.SetToolTip(ExitButton, resources.GetString("ExitButton.ToolTip"));
            ExitButton.UseCompatibleTextRendering = true;
            ExitButton.UseVisualStyleBackColor = true;
            ExitButton.Click += ExitButton_Click;

            // Tab control
            TabControl.Controls.AddRange(allTabs);
            TabControl.Font = smallFont;
            TabControl.HotTrack = true;
            TabControl.Location = new Point(12, 12);
            TabControl.Multiline = true;
            TabControl.Name = "TabControl";
            TabControl.SelectedIndex = 0;
            TabControl.ShowToolTips = true;
            TabControl.Size = new Size(828, 453);
            TabControl.SizeMode = TabSizeMode.FillToRight;
            TabControl.TabIndex = 12;
            ToolTip.SetToolTip(TabControl, "Select the startup are you wish to manage by clicking\r\non the tabs.");
            TabControl.Click += TabControl_Click;

            // Tab pages
            SetUpTabPage(HKLMRunTab, "HKLMRunTab", 0, "HKLM / Run", HKLMRunGrid);
            SetUpTabPage(HKCURunTab, "HKCURunTab", 1, "HKCU / Run", HKCURunGrid);
            SetUpTabPage(HKLMRunOnceTab, "HKLMRunOnceTab", 2, "HKLM / Run Once", HKLMRunOnceGrid);
            SetUpTabPage(HKCURunOnceTab, "HKCURunOnceTab", 3, "HKCU / Run Once", HKCURunOnceGrid);
            SetUpTabPage(RunOnceExTab, "RunOnceExTab", 4, "HKLM / Run Once Ex", RunOnceExGrid);
            SetUpTabPage(StartupUserTab, "StartupUserTab", 5, "Startup (Current User)", StartupUserGrid);
            SetUpTabPage(StartupCommonTab, "StartupCommonTab", 6, "Startup (All Users)", StartupCommonGrid);
            SetUpTabPage(WindowsServiceTab, "WindowsServiceTab", 7, "Windows Services", StopButton, StartButton, GetServicesButton, WinServButton, RefreshCheckBox, txtServer, ServicesGrid, ServerNameLabel);
            WindowsServiceTab.Click += GetServicesButton_Click;
            SetUpTabPage(ProcessesTab, "ProcessesTab", 8, "Processes", EndProcessButton, WTMButton, RefreshProcessCB, GetProcessesButton, ProcessGrid);
            SetUpTabPage(HKCURunServicesTab, "HKCURunServicesTab", 9, "HKCU / Run Services", HKCURunServicesGrid);
            SetUpTabPage(HKCURunServicesOnceTab, "HKCURunServicesOnceTab", 10, "HKCU / Run Services Once", HKCURunServicesOnceGrid);
            SetUpTabPage(HKCUPoliciesRunTab, "HKCUPoliciesRunTab", 11, "HKCU / Policies Run", HKCUPoliciesRunGrid);
            SetUpTabPage(HKLMRunServicesTab, "HKLMRunServicesTab", 12, "HKLM / Run Services", HKLMRunServicesGrid);
            SetUpTabPage(HKLMRunServicesOnceTab, "HKLMRunServicesOnceTab", 13, "HKLM / Run Services Once", HKLMRunServicesOnceGrid);
            SetUpTabPage(HKLMRunServiceTab, "HKLMRunServiceTab", 14, "HKLM / Run Service", HKLMRunServiceGrid);
            SetUpTabPage(HKLMRunServiceOnceTab, "HKLMRunServiceOnceTab", 15, "HKLM / Run Service Once", HKLMRunServiceOnceGrid);
            SetUpTabPage(HKLMPoliciesRunTab, "HKLMPoliciesRunTab", 16, "HKLM / Policies Run", HKLMPoliciesRunGrid);
            SetUpTabPage(HKLMUserInitTab, "HKLMUserInitTab", 17, "HKLM / User Init", HKLMUserInitGrid);
            SetUpTabPage(HKCUWindowsTab, "HKCUWindowsTab", 18, "HKCU / Windows", HKCUWindowsGrid);
            SetUpTabPage(QuickLaunchTab, "QuickLaunchTab", 19, "Quick Launch Tray", QuickLaunchGrid);
            SetUpTabPage(HKLMWow6432NodeRunTab, "HKLMWow6432NodeRunTab", 20, "HKLM / Wow6432Node Run", HKLMWow6432NodeRunGrid);
            SetUpTabPage(HKLMWow6432NodeRunOnceTab, "HKLMWow6432NodeRunOnceTab", 21, "HKLM / Wow6432Node RunOnce", HKLMWow6432NodeRunOnceGrid);

            // Services tab controls
            StopButton.Font = smallFont;
            StopButton.Location = new Point(686, 32);
            StopButton.Name = "StopButton";
            StopButton.Size = new Size(128, 23);
            StopButton.TabIndex = 6;
            StopButton.Text = "S&top";
            StopButton.UseVisualStyleBackColor = true;
            StopButton.Click += StopButton_Click;
            StartButton.Font = smallFont;
            StartButton.Location = new Point(515, 32);
            StartButton.Name = "StartButton";
            StartButton.Size = new Size(127, 23);
            StartButton.TabIndex = 5;
            StartButton.Text = "&Start";
            StartButton.UseVisualStyleBackColor = true;
            StartButton.Click += StartButton_Click;
            GetServicesButton.Font = smallFont;
            GetServicesButton.Location = new Point(515, 6);
            GetServicesButton.Name = "GetServicesButton";
            GetServicesButton.Size = new Size(299, 23);
            GetServicesButton.TabIndex = 4;
            GetServicesButton.Text = "&Get Services";
            GetServicesButton.UseCompatibleTextRendering = true;
            GetServicesButton.UseVisualStyleBackColor = true;
            GetServicesButton.Click += GetServicesButton_Click;
            WinServButton.Font = smallFont;
            WinServButton.Location = new Point(3, 6);
            WinServButton.Name = "WinServButton";
            WinServButton.Size = new Size(151, 23);
            WinServButton.TabIndex = 0;
            WinServButton.Text = "Windows Service Console";
            WinServButton.UseVisualStyleBackColor = true;
            WinServButton.Click += WinServButton_Click;
            RefreshCheckBox.AutoSize = true;
            RefreshCheckBox.Font = smallFont;
            RefreshCheckBox.Location = new Point(160, 10);
            RefreshCheckBox.Name = "RefreshCheckBox";
            RefreshCheckBox.Size = new Size(235, 17);
            RefreshCheckBox.TabIndex = 1;
            RefreshCheckBox.Text = "Services Grid &Refresh (5 Seconds Interval)";
            RefreshCheckBox.UseVisualStyleBackColor = true;
            RefreshCheckBox.CheckedChanged += RefreshCheckBox_CheckedChanged;
            txtServer.Font = smallFont;
            txtServer.Location = new Point(78, 35);
            txtServer.Name = "txtServer";
            txtServer.Size = new Size(309, 22);
            txtServer.TabIndex = 3;
            txtServer.Text = "Local";

            // Processes tab controls
            EndProcessButton.Font = smallFont;
            EndProcessButton.Location = new Point(612, 6);
            EndProcessButton.Name = "EndProcessButton";
            EndProcessButton.Size = new Size(202, 23);
            EndProcessButton.TabIndex = 3;
            EndProcessButton.Text = "End Process";
            EndProcessButton.UseVisualStyleBackColor = true;
            EndProcessButton.Click += EndProcessButton_Click;
            WTMButton.Font = smallFont;
            WTMButton.Location = new Point(392, 6);
            WTMButton.Name = "WTMButton";
            WTMButton.Size = new Size(214, 23);
            WTMButton.TabIndex = 2;
            WTMButton.Text = "Windows Task Manager";
            WTMButton.UseVisualStyleBackColor = true;
            WTMButton.Click += WTMButton_Click;
            RefreshProcessCB.AutoSize = true;
            RefreshProcessCB.Font = smallFont;
            RefreshProcessCB.Location = new Point(127, 12);
            RefreshProcessCB.Name = "RefreshProcessCB";
            RefreshProcessCB.Size = new Size(228, 17);
            RefreshProcessCB.TabIndex = 1;
            RefreshProcessCB.Text = "Refresh Process List (5 Seconds Interval)";
            RefreshProcessCB.UseVisualStyleBackColor = true;
            RefreshProcessCB.CheckedChanged += RefreshProcessCB_CheckedChanged;
            GetProcessesButton.Font = smallFont;
            GetProcessesButton.Location = new Point(6, 6);
            GetProcessesButton.Name = "GetProcessesButton";
            GetProcessesButton.Size = new Size(115, 23);
            GetProcessesButton.TabIndex = 0;
            GetProcessesButton.Text = "Get Processes";
            GetProcessesButton.UseVisualStyleBackColor = true;
            GetProcessesButton.Click += GetProcessesButton_Click;

            // Tool tip
            ToolTip.ToolTipIcon = ToolTipIcon.Info;
            ToolTip.ToolTipTitle = "Z.E.R.O. System Suite";

            // Form
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            BackColor = SystemColors.Control;
            BackgroundImageLayout = ImageLayout.Stretch;
            ClientSize = new Size(852, 515);
            Controls.Add(TabControl);
            Controls.Add(ExitButton);
            Controls.Add(CopyrightLinkLabel);
            Icon = (Icon)resources.GetObject("$this.Icon");
            KeyPreview = true;
            Name = "ZeroSystemForm";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Z.E.R.O. System Suite Startup Manager";
            FormClosing += ZEROSystemForm_FormClosing;
            FormClosed += ZEROSystemForm_FormClosed;
            Load += ZEROSystemForm_Load;
            Shown += ZEROSystemForm_Shown;
            Paint += ZEROSystemForm_Paint;

            foreach (ISupportInitialize grid in allGrids)
            {
                grid.EndInit();
            }
            ServicePopup.ResumeLayout(false);
            ProcessPopup.ResumeLayout(false);
            RegistryPopup.ResumeLayout(false);
            TabControl.ResumeLayout(false);
            foreach (var tab in allTabs)
            {
                tab.ResumeLayout(false);
            }
            WindowsServiceTab.PerformLayout();
            ProcessesTab.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }
        /// <summary>
        /// A null popup leaves the grid without a context menu. With handlesClick false the grid is
        /// not wired to Grid_Click, so its menu texts are not refreshed on click.
        /// </summary>
        private void SetUpStartupGrid(DataGridView grid, string name, int height, int tabIndex, ContextMenuStrip popup, bool handlesClick)
        {
            grid.AllowUserToOrderColumns = true;
            grid.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            // Mono's grid fails to bind columns with cell-based sizing while its new row is shown,
            // so there the columns fill the grid instead.
            grid.AutoSizeColumnsMode = Type.GetType("Mono.Runtime") == null
                ? DataGridViewAutoSizeColumnsMode.AllCells
                : DataGridViewAutoSizeColumnsMode.Fill;
            // Row heights follow their cell contents.
            grid.AutoSizeRowsMode = DataGridViewAutoSizeRowsMode.AllCells;
            grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            if (popup != null)
            {
                grid.ContextMenuStrip = popup;
            }
            grid.Location = new Point(6, 6);
            grid.Name = name;
            // Cells cannot be edited in place; every change goes through the SubForm dialog.
            grid.ReadOnly = true;
            // Hiding the row headers gives the Name and Path columns the full width.
            grid.RowHeadersVisible = false;
            // A click selects the whole row, so the menu handlers read Name and Path from the row
            // the user picked.
            grid.SelectionMode = DataGridViewSelectionMode.FullRowSelect;
            // The height comes from the caller, 361 or 433 in InitializeComponent. The width is
            // fixed at 808, and the anchors stretch the grid with its page.
            grid.Size = new Size(808, height);
            grid.TabIndex = tabIndex;
            if (handlesClick)
            {
                grid.Click += Grid_Click;
            }
        }
        /// <summary>
        /// Controls are added in the order given, which sets their z-order on the page.
        /// </summary>
        private static void SetUpTabPage(TabPage page, string name, int tabIndex, string text, params Control[] controls)
        {
            page.Controls.AddRange(controls);
            // Every page gets the same location and size; the 820 by 373 page sits inside the 828
            // by 453 tab control.
            page.Location = new Point(4, 76);
            page.Name = name;
            page.Padding = new Padding(3);
            page.Size = new Size(820, 373);
            page.TabIndex = tabIndex;
            page.Text = text;
            page.UseVisualStyleBackColor = true;
        }
    }
}
