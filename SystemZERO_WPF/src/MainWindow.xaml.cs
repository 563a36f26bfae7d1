/*
 * Holds the main window of a startup monitor that opens read-only handles to a set of autostart
 * registry locations (Run, RunOnce, RunServices, Policies, Winlogon, Windows and Wow6432Node keys)
 * as the window is built. Each location is paired with a RegistryMonitor slot that starts as null
 * and a 128-entry snapshot array. The event handlers close the application, launch an external
 * startup manager with version and date arguments, and send error reports through the shared zero
 * helper when an internet connection is found.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using System.Windows.Media;
using System.Threading;
using Microsoft.Win32;
using RegistryUtils;

namespace SystemZERO_WPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Read once when the type is initialized and shared by every instance, so a later change
        /// of working directory is not seen here.
        /// </summary>
        static string CurrDir = Directory.GetCurrentDirectory();
        protected Icon ZeroIcon;
        protected Icon ShieldIcon;
        protected Icon ErrorIcon;
        protected System.Drawing.Image ShieldOK;
        protected System.Drawing.Image ShieldInfo;
        protected System.Drawing.Image ShieldCancel;
        protected System.Drawing.Image ATick;
        protected System.Drawing.Image ACross;
        bool OrigTrayImg = true;
        private string[] KeyArray = new string[128];
        private int SelectedPanel = 0;
        /// <summary>
        /// Supplies the version, revision date, startup manager path, user name, connectivity check
        /// and report sending used by the handlers below.
        /// </summary>
        private ZEROShared.Zero zero = new ZEROShared.Zero();
        /// <summary>
        /// OpenSubKey with only a name opens the key read-only and returns null when the key does
        /// not exist, so any of these handles can be null on a machine that lacks that location.
        /// </summary>
        private RegistryKey
            RMLMRunKey          = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"),
            RMLMRunOnceKey      = Registry.LocalMachine.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce"),
            RMHKCURunKey        = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\Run"),
            RMHKCURunOnceKey    = Registry.CurrentUser.OpenSubKey("SOFTWARE\\Microsoft\\Windows\\CurrentVersion\\RunOnce");

        /// <summary>
        /// One monitor per key handle above, matched by name; all begin unset.
        /// </summary>
        private RegistryMonitor
            RMLMRun             = null,
            RMLMRunOnce         = null,
            RMHKCURun           = null,
            RMHKCURunOnce       = null;

        /// <summary>
        /// Fixed at 128 entries each, one array per location, in the same order as the keys and
        /// monitors.
        /// </summary>
        private string[]
            HKLMRunSnapShot     = new string[128],
            HKLMRunOnceSnapShot = new string[128],
            HKCURunSnapShot     = new string[128],
            HKCURunOnceSnapShot = new string[128];

        // Extended registry keys
        private RegistryKey RMHKLMRunOnceExKey      = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunOnceEx");
        /// <summary>
        /// Each extended location repeats the same triple: the key handle on the line before, a
        /// monitor, then a 128-entry snapshot.
        /// </summary>
        private RegistryMonitor RMHKLMRunOnceEx     = null;
        private string[] HKLMRunOnceExSnapShot      = new string[128];

        private RegistryKey RMHKCURunServicesKey    = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServices");
        private RegistryMonitor RMHKCURunServices   = null;
        private string[] RMHKCURunServicesSnapShot  = new string[128];

        private RegistryKey RMHKCURunServicesOnceKey    = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServicesOnce");
        private RegistryMonitor RMHKCURunServicesOnce   = null;
        private string[] RMHKCURunServicesOnceSnapShot  = new string[128];

        private RegistryKey RMHKCUPoliciesRunKey    = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\Run");
        private RegistryMonitor RMHKCUPoliciesRun   = null;
        private string[] RMHKCUPoliciesRunSnapShot  = new string[128];

        private RegistryKey RMHKLMRunServicesKey    = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServices");
        private RegistryMonitor RMHKLMRunServices   = null;
        private string[] RMHKLMRunServicesSnapShot  = new string[128];

        private RegistryKey RMHKLMRunServicesOnceKey    = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServicesOnce");
        private RegistryMonitor RMHKLMRunServicesOnce   = null;
        private string[] RMHKLMRunServicesOnceSnapShot  = new string[128];

        /// <summary>
        /// RunService and RunServiceOnce are separate registry paths from the RunServices and
        /// RunServicesOnce keys opened above, so both spellings get their own handle.
        /// </summary>
        private RegistryKey RMHKLMRunServiceKey     = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunService");
        private RegistryMonitor RMHKLMRunService    = null;
        private string[] RMHKLMRunServiceSnapShot   = new string[128];

        private RegistryKey RMHKLMRunServiceOnceKey = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\RunServiceOnce");
        private RegistryMonitor RMHKLMRunServiceOnce    = null;
        private string[] RMHKLMRunServiceOnceSnapShot   = new string[128];

        private RegistryKey RMHKLMPoliciesRunKey    = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Policies\Explorer\Run");
        private RegistryMonitor RMHKLMPoliciesRun   = null;
        private string[] RMHKLMPoliciesRunSnapShot  = new string[128];

        /// <summary>
        /// The handle covers the whole Winlogon key, not a single value.
        /// </summary>
        private RegistryKey RMHKLMUserInitKey       = Registry.LocalMachine.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Winlogon");
        private RegistryMonitor RMHKLMUserInit      = null;
        private string[] RMHKLMUserInitSnapShot     = new string[128];

        private RegistryKey RMHKCUWindowsKey        = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion\Windows");
        private RegistryMonitor RMHKCUWindows       = null;
        private string[] RMHKCUWindowsKeySnapShot   = new string[128];

        /// <summary>
        /// On 64-bit Windows the Wow6432Node branch holds the Run entries of 32-bit programs, which
        /// the plain Run key does not show.
        /// </summary>
        private RegistryKey RMHKLMWow6432NodeRunKey     = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\Run");
        private RegistryMonitor RMHKLMWow6432NodeRun    = null;
        private string[] RMHKLMWow6432NodeRunKeySnapShot    = new string[128];

        private RegistryKey RMHKLMWow6432NodeRunOnceKey     = Registry.LocalMachine.OpenSubKey(@"Software\Wow6432Node\Microsoft\Windows\CurrentVersion\RunOnce");
        private RegistryMonitor RMHKLMWow6432NodeRunOnce    = null;
        private string[] RMHKLMWow6432NodeRunOnceKeySnapShot    = new string[128];

        private string
            curSubKey = string.Empty,
            curRegKey = string.Empty,
            section = string.Empty;

        /// <summary>
        /// Field initializers have already run by this point, so every registry key is opened when
        /// the window is constructed; the body only loads the XAML.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Ends the whole WPF application, not just this window.
            System.Windows.Application.Current.Shutdown();
        }

        private void StartupManagerButton_Click(object sender, RoutedEventArgs e)
        {
            // Created outside the try so the finally block can dispose it whether Start succeeds
            // or throws.
            Process Proc = new Process();
            try
            {
                // Each value is wrapped in double quotes so it arrives as one argument even with
                // spaces; for version 1.0 this gives "1.0" followed by the quoted short date,
                // whose format follows the current culture.
                Proc.StartInfo.Arguments = "\"" + zero.Version + "\" \"" + zero.RevisedOn.ToShortDateString() + "\"";
                Proc.StartInfo.FileName = zero.StartUpManager;
                Proc.Start();
            }
            catch (Exception ex)
            {
                // The report is attempted before the user sees the error box.
                ErrorReport("System Z.E.R.O. Crash Report", ex);
                System.Windows.MessageBox.Show("Failed to launch the startup manager!",
                    "Z.E.R.O. System Suite", MessageBoxButton.OK,
                    MessageBoxImage.Error);
            }
            finally
            {
                // Releases this Process object's resources; the launched program keeps running.
                Proc.Dispose();  // Clean up
            }
        }

        /// <summary>
        /// Sends nothing when no internet connection is found, so the exception is then dropped
        /// silently.
        /// </summary>
        private void ErrorReport(string subject, Exception ex)
        {
            if (zero.InternetConnected())
            {
                // Empty gives "<date> Crash Report from <user>", anything else
                // "<date> <subject> from <user>".
                subject = string.IsNullOrEmpty(subject) ? " Crash Report from " : " " + subject + " from ";
                // With subject "System Z.E.R.O. Crash Report" and user bob this yields "<short
                // date> System Z.E.R.O. Crash Report from bob".
                subject = zero.RevisedOn.ToShortDateString() + subject + zero.UserName;
                // The first argument is a fixed label naming the startup monitor, whatever subject
                // the caller passed.
                zero.ErrorReport("Z.E.R.O. System Suite Startup Monitor", subject, ex);
            }
        }
    }
}
