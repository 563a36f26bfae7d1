/*
 * Shared helpers for the suite: product constants and the titles built from them, byte-count
 * formatting, pop-up notifications, task dialogs, mailed error reports, and online checks for
 * connectivity and updates. A Zero instance keeps three pieces of state: the WPF owner window used
 * by every dialog call that does not take its own, the result of the last custom dialog, and the
 * update total read by UpdateCheck. Both ErrorReport overloads call InternetConnected first and
 * send nothing when it fails. Every title property reads RevisedOn, so each access re-reads the
 * assembly file's timestamp. The enums and struct after the class follow the Windows
 * token-information numbering.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Mail;
using System.Security.Principal;
using System.Text;
using System.Windows;
using System.Windows.Forms;
using static ZEROShared.VistaApi;
using Application = System.Windows.Forms.Application;
using Screen = System.Windows.Forms.Screen;
using TaskDialogInterop;

namespace ZEROShared
{
    /// <summary>
    /// Instance members are all helpers or fixed values; besides its three state fields, the class
    /// holds nothing that differs between instances.
    /// </summary>
    public class Zero
    {
        #region Definitions

        /// <summary>
        /// Compared numerically by UpdateCheck through System.Version, so "0.45" means major 0,
        /// minor 45, not a decimal fraction.
        /// </summary>
        private const string _Version = "0.45";
        private const string _UpdateUrl = "http://www.suite-home.example/wp-content/uploads/version.txt";
        private const string _UpdateFile = "http://www.suite-home.example/wp-content/uploads/SystemSuite.exe";
        /// <summary>
        /// Built from the directory of the running executable, which can differ from the directory
        /// of the assembly that holds Zero (see _fullPath).
        /// </summary>
        private readonly string _updateProgramme = Path.GetDirectoryName(Application.ExecutablePath) + "\\ZERO Update.exe";
        private readonly string _startUpManager = Path.GetDirectoryName(Application.ExecutablePath) + "\\ZEROSystem.exe";
        /// <summary>
        /// Starts as "1" and is overwritten by the second line of the update file on each
        /// UpdateCheck that reaches it; it becomes null if that line is missing.
        /// </summary>
        private string _updateTotal = "1";
        /// <summary>
        /// Location of the assembly that defines Zero, used by CurrentDirectory.
        /// </summary>
        private readonly string _fullPath = System.Reflection.Assembly.GetAssembly(typeof(Zero)).Location;

        /// <summary>
        /// Divisor for kibibytes; the mebibyte divisor is written inline as 1048576, which equals
        /// 1024 × 1024 and Math.Pow(2, 20).
        /// </summary>
        private const int Kb = 1024;

        private const string _WebsiteUrl = "http://www.suite-home.example/";

        private const string _SoftwareTitle = "Z.E.R.O System Suite";
        private const string _PublisherName = "SelraVik";

        #endregion

        #region Properties

        /// <summary>
        /// The field initializer runs before either constructor body, so constructing a Zero always
        /// creates a WPF Window; that must happen on an STA thread or WPF throws.
        /// </summary>
        private Window _owner = new Window();
        /// <summary>
        /// Changed only by CustomDialogue; until then TaskDialogueResult returns Empty.
        /// </summary>
        private TaskDialogResult _taskDialogueResult = TaskDialogResult.Empty;

        public string Version
        {
            get { return _Version; }
        }

        public DateTime RevisedOn
        {
            // Uses the last-write time of the executing assembly's file on disk, so copying or
            // rebuilding the file changes the revision date shown in every title.
            get
            {
                return (new FileInfo(
                        System.Reflection.Assembly.GetExecutingAssembly().Location)).LastWriteTime;
            }
        }

        public string UserName
        {
            // Expands %USERNAME% from the environment; if the variable is not set, the literal
            // text is returned unchanged.
            get { return GetEnvironmentVariable("%USERNAME%"); }
        }

        public string UpdateUrl
        {
            get { return _UpdateUrl; }
        }

        public string UpdateFile
        {
            get { return _UpdateFile; }
        }

        public string VersionTitle
        {
            // ToShortDateString follows the current culture, so the revision date looks different
            // on machines with other regional settings.
            get { return " v" + _Version + string.Format(" ( Revision: {0} )", RevisedOn.ToShortDateString()); }
        }

        public string ProductName
        {
            get
            {
                return _PublisherName + " " + _SoftwareTitle + " v" + _Version +
                       string.Format(" ( Revision: {0} )", RevisedOn.ToShortDateString());
            }
        }

        public string ApplicationTitle
        {
            get
            {
                return _SoftwareTitle + " v" + _Version + string.Format(" ( Revision: {0} )", RevisedOn.ToShortDateString());
            }
        }

        public string SoftwareTitle
        {
            get { return _SoftwareTitle; }
        }

        public string PublisherName
        {
            get { return _PublisherName; }
        }

        public string CurrentDirectory
        {
            // A trailing backslash is added so that file names can be appended directly.
            get { return Path.GetDirectoryName(_fullPath) + "\\"; }
        }

        public string UpdateProgramme
        {
            get { return _updateProgramme; }
        }

        public string StartUpManager
        {
            get { return _startUpManager; }
        }

        public string UpdateTotal
        {
            get { return _updateTotal; }
            set { _updateTotal = value; }
        }

        public Window Owner
        {
            // Write-only; it replaces the window that the dialog overloads without an owner
            // parameter pass on.
            set { _owner = value; }
        }

        #endregion

        #region Constructors

        public Zero()
        {
        }

        /// <summary>
        /// The field initializer still creates the default Window first; this body only replaces
        /// it.
        /// </summary>
        public Zero(Window owner)
        {
            _owner = owner;
        }

        #endregion

        #region Operating System

        public bool Is64Bit()
        {
            // Reports the bitness of the operating system, not of the current process, so a 32-bit
            // process on 64-bit Windows gets true.
            return Environment.Is64BitOperatingSystem;
        }

        #endregion

        #region Links

        public string WebsiteUrl
        {
            get { return _WebsiteUrl; }
        }

        #endregion

        #region FormatBytes

        public enum Bytes
        {
            Byte,
            KibiByte,
            MibiByte
        }

        /// <summary>
        /// Divides by the chosen unit and rounds to three places with Decimal.Round's default
        /// to-even rule; for example 1,500,000 bytes as MibiByte gives 1500000 / 1048576 = 1.43051…
        /// → 1.431.
        /// </summary>
        public decimal FormatBytes(decimal value, Bytes bytes)
        {
            switch (bytes)
            {
                case Bytes.KibiByte:
                    return Decimal.Round(value / Kb, 3);

                case Bytes.MibiByte:
                    return Decimal.Round(value / 1048576, 3);

                default:
                    return Decimal.Round(value, 3);
            }
        }

        public decimal FormatBytes(decimal value)
        {
            // Picks the unit from the size but returns only the number, so callers lose the unit:
            // 1536 gives 1.5 (KiB), while exactly 1024 is not greater than Kb and stays 1024
            // (bytes).
            return (value > (decimal)(Math.Pow(2, 20)))
                   ? FormatBytes(value, Bytes.MibiByte)
                   : FormatBytes(value, (value > Kb ? Bytes.KibiByte : Bytes.Byte));
        }

        /// <summary>
        /// Uses the same strictly-greater thresholds as the overload above; for example 1536 with
        /// the abbreviation gives "1.5 KB", and without it gives "1.5".
        /// </summary>
        public string FormatBytes(decimal value, bool appendByteAbbreviation)
        {
            if (value > (decimal)(Math.Pow(2, 20)))
            {
                // Without the abbreviation the number is written in invariant culture (always a
                // dot); with it, string.Format uses the current culture, so the separator can be a
                // comma.
                if (appendByteAbbreviation == false)
                    return
                        FormatBytes(value, Bytes.MibiByte).ToString(
                                                                    CultureInfo.InvariantCulture);
                return string.Format("{0} {1}", FormatBytes(value, Bytes.MibiByte), "MB");
            }
            if (value > Kb)
            {
                if (appendByteAbbreviation == false)
                    return
                        FormatBytes(value, Bytes.KibiByte).ToString(
                                                                    CultureInfo.InvariantCulture);
                return string.Format("{0} {1}", FormatBytes(value, Bytes.KibiByte), "KB");
            }
            if (appendByteAbbreviation == false)
                return FormatBytes(value, Bytes.Byte).ToString(CultureInfo.InvariantCulture);
            return string.Format("{0} {1}", FormatBytes(value, Bytes.Byte), "B");
        }

        /// <summary>
        /// The inner result is already a string, so the ToString call here does not change it;
        /// prefix and suffix are joined with no added spaces.
        /// </summary>
        public string FormatBytes(decimal value, bool appendByteAbbreviation, string prefix, string suffix)
        {
            return string.Format("{0}{1}{2}", prefix,
                                 FormatBytes(value, appendByteAbbreviation).ToString(CultureInfo.InvariantCulture), suffix);
        }

        /// <summary>
        /// Formats each value separately, so the two sides can have different units, for example
        /// "512 KB / 2.5 MB".
        /// </summary>
        public string FormatBytes(decimal downloaded, decimal total, bool appendByteAbbreviation, string prefix,
                                  string suffix)
        {
            return string.Format("{0}{1} / {2}{3}", prefix,
                                 FormatBytes(downloaded, appendByteAbbreviation).ToString(CultureInfo.InvariantCulture),
                                 FormatBytes(total, appendByteAbbreviation).ToString(CultureInfo.InvariantCulture),
                                 suffix);
        }

        #endregion

        #region Notification

        /// <summary>
        /// Places the alert 100 units in from the bottom-right of the primary screen's working
        /// area; any exception while setting it up disposes the alert and is swallowed, so the
        /// caller is never told that nothing appeared.
        /// </summary>
        public void Notify(string title, string text, int timeout, string picture)
        {
            Alert alert = new Alert();
            try
            {
                alert.Top = Screen.PrimaryScreen.WorkingArea.Height - alert.Height - 100;
                alert.Left = Screen.PrimaryScreen.WorkingArea.Width - alert.Width - 100;
                alert.Text = title;
                alert.TextLabel.Text = text;
                alert.Clock.Interval = timeout;
                // The picture name picks an index in the alert's image list; see PictureIndex for
                // the mapping and its fallback.
                alert.IconPB.Image = alert.Icons.Images[PictureIndex(picture)];
                alert.Show();
            }
            catch
            {
                alert.Dispose();
            }
        }

        public void Notify(string title, string text, int timeout, string picture, bool playsdefaultsound,
                           string wavaudiofile)
        {
            Alert alert = new Alert();
            try
            {
                alert.Top = Screen.PrimaryScreen.WorkingArea.Height - alert.Height - 100;
                alert.Left = Screen.PrimaryScreen.WorkingArea.Width - alert.Width - 100;
                alert.Text = title;
                alert.TextLabel.Text = text;
                alert.Clock.Interval = timeout;
                alert.IconPB.Image = alert.Icons.Images[PictureIndex(picture)];
                // Plays either the fixed Windows media file or the caller's file, never both; an
                // empty wavaudiofile is passed on as it is when playsdefaultsound is false.
                alert.Play(
                           playsdefaultsound
                               ? @"C:\Windows\Media\Vista_MSNMSGR_NewAlert.wav"
                               : wavaudiofile, alert.SND_ASYNC);
                alert.Show();
            }
            catch
            {
                alert.Dispose();
            }
        }

        public void Notify(string title, string text, int timeout, string picture, int topmargin, int leftmargin,
                           int rightmargin, int bottommargin)
        {
            Alert alert = new Alert();
            try
            {
                alert.Top = Screen.PrimaryScreen.WorkingArea.Height - alert.Height - 100;
                alert.Left = Screen.PrimaryScreen.WorkingArea.Width - alert.Width - 100;
                alert.Text = title;
                alert.TextLabel.Text = text;
                alert.Clock.Interval = timeout;
                alert.IconPB.Image = alert.Icons.Images[PictureIndex(picture)];
                // The four margins are copied from the parameters and given to DWM to extend the
                // window frame into the alert's client area before it is shown.
                var margins = new Margins
                              {
                                  Top = topmargin,
                                  Left = leftmargin,
                                  Right = rightmargin,
                                  Bottom = bottommargin
                              };
                DwmExtendFrameIntoClientArea(alert.Handle, ref margins);
                alert.Show();
            }
            catch
            {
                alert.Dispose();
            }
        }

        /// <summary>
        /// The match is exact and case-sensitive; any other name, including "Warning" or null,
        /// falls back to index 2, the same as "warning".
        /// </summary>
        private int PictureIndex(string picture)
        {
            switch (picture)
            {
                case "ok":
                    return 0;
                case "error":
                    return 1;
                case "warning":
                    return 2;
                case "help":
                    return 3;
                case "newversion":
                    return 4;
                case "user":
                    return 5;
                default:
                    return 2;
            }
        }

        #endregion

        #region GetEnvironmentVariable

        /// <summary>
        /// Replaces the name of each environment variable embedded in the specified 
        ///  string with the string equivalent of the value of the variable, then returns the resulting string.
        /// </summary>
        public string GetEnvironmentVariable(string environmentVariable)
        {
            // Names that are not defined are left in the string as written, for example "%NOPE%"
            // stays "%NOPE%".
            return Environment.ExpandEnvironmentVariables(environmentVariable);
        }

        #endregion

        #region Error Report

        /// <summary>
        /// The report is sent only if InternetConnected succeeds; failures inside building or
        /// sending (a null ex, SMTP errors) are not caught here and reach the caller, while the
        /// finally block still disposes the message.
        /// </summary>
        public void ErrorReport(string apptitle, string subject, Exception ex)
        {
            MailMessage mail = new MailMessage();
            try
            {
                if (InternetConnected())
                {
                    mail.To.Add("bugreports@mail.example");
                    StringBuilder sb = new StringBuilder();
                    sb.Append("<h3>" + apptitle + " Error report</h3>");
                    sb.Append("<table cellpadding=\"2\" cellspacing=\"2\" border=\"1\">");

                    sb.Append("<tr>");
                    sb.Append("<td>OS</td>");
                    // Reads %OS% from the environment and adds the operating system's bitness, not
                    // the process's.
                    sb.Append("<td>" + GetEnvironmentVariable("%OS%") +
                              (Environment.Is64BitOperatingSystem ? " (64-Bit)" : " (32-Bit)") + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>OS Version</td>");
                    sb.Append("<td>" + Environment.OSVersion.VersionString + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>.NET Version</td>");
                    sb.Append("<td>" + Environment.Version + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Machine Name</td>");
                    sb.Append("<td>" + Environment.MachineName + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>User</td>");
                    sb.Append("<td>" + Environment.UserName + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>OS Type</td>");
                    sb.Append("<td>" + Environment.OSVersion.Platform + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Message</td>");
                    sb.Append("<td>" + ex.Message + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Data</td>");
                    // Exception.Data is an IDictionary, so concatenation writes its type name
                    // rather than its entries.
                    sb.Append("<td>" + ex.Data + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Stack Trace</td>");
                    sb.Append("<td>" + ex.StackTrace + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Source</td>");
                    sb.Append("<td>" + ex.Source + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Inner Exception</td>");
                    sb.Append("<td>" + ex.InnerException + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Help Link</td>");
                    sb.Append("<td>" + ex.HelpLink + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Target Site</td>");
                    sb.Append("<td>" + ex.TargetSite + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Type</td>");
                    sb.Append("<td>" + ex.GetType() + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Base Exception</td>");
                    sb.Append("<td>" + ex.GetBaseException() + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Hashcode</td>");
                    sb.Append("<td>" + ex.GetHashCode().ToString(CultureInfo.InvariantCulture) + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>ToString()</td>");
                    sb.Append("<td>" + ex + "</td>");
                    sb.Append("</tr>");

                    sb.Append("</table>");
                    mail.IsBodyHtml = true;
                    string ver = "v" + Version;
                    // The subject is the caller's title, "v" plus the version, and the subject
                    // text, separated by spaces.
                    mail.Subject = apptitle + " " + ver + " " + subject;
                    mail.From = new MailAddress("reporter@mail.example");
                    // The suite name is put in front only for the red footer line; the heading and
                    // subject above were already built with the original title.
                    if (!apptitle.Contains("Z.E.R.O. System Suite"))
                    {
                        apptitle = "Z.E.R.O. System Suite " + apptitle;
                    }
                    // The whole table is wrapped in a strong element, followed by a red line
                    // naming the application, version and the %USERNAME% value.
                    mail.Body = "<strong>" + sb + "</strong>" + "<br /><br />" + "<font color=\"#ff0000\">" +
                                apptitle + " " +
                                ver + "<br />" +
                                "Error report from " + UserName + "</font>";
                    // Plain SMTP on port 25 with empty credentials; the client is disposed by the
                    // using block whether or not Send throws.
                    using (SmtpClient smtp = new SmtpClient("smtp.ntlworld.com", 25))
                    {
                        smtp.Credentials = new NetworkCredential(string.Empty, string.Empty);
                        smtp.Send(mail);
                    }
                }
            }
            finally
            {
                mail.Dispose();
            }
        }

        /// <summary>
        /// Same report as the overload above, except that zeroApp names the application in the
        /// footer line while apptitle is used only in the heading and subject.
        /// </summary>
        public void ErrorReport(string zeroApp, string apptitle, string subject, Exception ex)
        {
            MailMessage mail = new MailMessage();
            try
            {
                if (InternetConnected())
                {
                    mail.To.Add("bugreports@mail.example");
                    StringBuilder sb = new StringBuilder();
                    sb.Append("<h3>" + apptitle + " Error report</h3>");
                    sb.Append("<table cellpadding=\"2\" cellspacing=\"2\" border=\"1\">");

                    sb.Append("<tr>");
                    sb.Append("<td>OS</td>");
                    sb.Append("<td>" + GetEnvironmentVariable("%OS%") +
                              (Environment.Is64BitOperatingSystem ? " (64-Bit)" : " (32-Bit)") + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>OS Version</td>");
                    sb.Append("<td>" + Environment.OSVersion.VersionString + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>.NET Version</td>");
                    sb.Append("<td>" + Environment.Version + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Machine Name</td>");
                    sb.Append("<td>" + Environment.MachineName + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>User</td>");
                    sb.Append("<td>" + Environment.UserName + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>OS Type</td>");
                    sb.Append("<td>" + Environment.OSVersion.Platform + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Message</td>");
                    sb.Append("<td>" + ex.Message + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Data</td>");
                    sb.Append("<td>" + ex.Data + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Stack Trace</td>");
                    sb.Append("<td>" + ex.StackTrace + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Source</td>");
                    sb.Append("<td>" + ex.Source + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Inner Exception</td>");
                    sb.Append("<td>" + ex.InnerException + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Help Link</td>");
                    sb.Append("<td>" + ex.HelpLink + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Target Site</td>");
                    sb.Append("<td>" + ex.TargetSite + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Type</td>");
                    sb.Append("<td>" + ex.GetType() + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Base Exception</td>");
                    sb.Append("<td>" + ex.GetBaseException() + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>Hashcode</td>");
                    sb.Append("<td>" + ex.GetHashCode().ToString(CultureInfo.InvariantCulture) + "</td>");
                    sb.Append("</tr>");

                    sb.Append("<tr>");
                    sb.Append("<td>ToString()</td>");
                    sb.Append("<td>" + ex + "</td>");
                    sb.Append("</tr>");

                    sb.Append("</table>");
                    mail.IsBodyHtml = true;
                    // Unlike the other overload, the subject has the bare version with no "v" in
                    // front.
                    mail.Subject = apptitle + " " + Version + " " + subject;
                    mail.From = new MailAddress("reporter@mailhost.example");
                    // A compile-time constant built from _Version, so it gives the same text as
                    // "v" + Version in the other overload.
                    const string ver = "v" + _Version;
                    mail.Body = "<strong>" + sb + "</strong>" + "<br /><br />" + "<font color=\"#ff0000\">" +
                                "Z.E.R.O. System Suite " + zeroApp + " " + ver + "<br />" +
                                "Error report from " + UserName + "</font>";
                    using (SmtpClient smtp = new SmtpClient("smtp.ntlworld.com", 25))
                    {
                        smtp.Credentials = new NetworkCredential(string.Empty, string.Empty);
                        smtp.Send(mail);
                    }
                }
            }
            finally
            {
                mail.Dispose();
            }
        }

        #endregion

        #region TaskDialogue

        /// <summary>
        /// Each overload below forwards to the one that takes an explicit owner; the overloads
        /// without an owner parameter use the window set through the constructor or the Owner
        /// property.
        /// </summary>
        public TaskDialogSimpleResult TaskDialogue(string text, string title, TaskDialogCommonButtons buttons,
                                                   VistaTaskDialogIcon icon)
        {
            return TaskDialogue(_owner, text, title, buttons, icon);
        }

        public TaskDialogSimpleResult TaskDialogue(Window owner, string text, string title,
                                                   TaskDialogCommonButtons buttons, VistaTaskDialogIcon icon)
        {
            return TaskDialog.ShowMessage(owner, text, title, buttons, icon);
        }

        public TaskDialogSimpleResult TaskDialogue(string text)
        {
            // Default set: VersionTitle as the title, a single Close button and the Information
            // icon.
            return TaskDialogue(_owner, text, VersionTitle, TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Information);
        }

        public TaskDialogSimpleResult TaskDialogue(string text, string title)
        {
            return TaskDialogue(_owner, text, title, TaskDialogCommonButtons.Close, VistaTaskDialogIcon.Information);
        }

        public TaskDialogSimpleResult TaskDialogue(string text, string title, TaskDialogCommonButtons buttons)
        {
            return TaskDialogue(_owner, text, title, buttons, VistaTaskDialogIcon.Information);
        }

        public TaskDialogSimpleResult TaskDialogue(string text, string title, VistaTaskDialogIcon icon)
        {
            return TaskDialogue(_owner, text, title, TaskDialogCommonButtons.Close, icon);
        }

        /// <summary>
        /// All optional parameter values may be null or a blank string
        /// </summary>
        public TaskDialogResult CustomDialogue(
            string title, string heading, string text, string additionalInstructions, string checkBoxText,
            string[] buttons, VistaTaskDialogIcon? icon, string footerText, VistaTaskDialogIcon? footerIcon,
            bool? closeDialogueWithShortcutKeys, string[] commandButtons, TaskDialogCommonButtons? commonButtons,
            Icon customFooterIcon, Icon customMainIcon, int? defaultButtonIndex, bool? enableCallbackTimer,
            bool? showAdditionalInstructionsInTheFooter, bool? showAdditionalInstructionsWhenDialoguePopsUp,
            string[] radioButtons, bool? showMarqueeProgressBar, bool? showProgressBar, bool? checkBoxTextTicked,
            out object callbackData)
        {
            // Blank or whitespace title, heading and text fall back to ApplicationTitle,
            // SoftwareTitle and a fixed prompt, so the dialog never shows empty main text.
            TaskDialogOptions o = new TaskDialogOptions
                                  {
                                      Owner = _owner,
                                      Title = !string.IsNullOrWhiteSpace(title) ? title : ApplicationTitle,
                                      MainInstruction = !string.IsNullOrWhiteSpace(heading) ? heading : SoftwareTitle,
                                      Content = !string.IsNullOrWhiteSpace(text) ? text : "Please select your choice."
                                  };

            if (!string.IsNullOrWhiteSpace(additionalInstructions))
            {
                o.ExpandedInfo = additionalInstructions;
            }
            if (!string.IsNullOrWhiteSpace(checkBoxText))
            {
                o.VerificationText = checkBoxText;
            }
            if (buttons != null && buttons.Length > 0)
            {
                o.CustomButtons = buttons;
            }
            // A null main icon becomes Information, while a null footer icon becomes None, so only
            // the footer can be left without an icon.
            o.MainIcon = icon.HasValue ? icon.Value : VistaTaskDialogIcon.Information;
            if (!string.IsNullOrWhiteSpace(footerText))
            {
                o.FooterText = footerText;
            }
            o.FooterIcon = footerIcon.HasValue ? footerIcon.Value : VistaTaskDialogIcon.None;
            if (closeDialogueWithShortcutKeys != null)
            {
                o.AllowDialogCancellation = (bool)closeDialogueWithShortcutKeys;
            }
            if (commandButtons != null && commandButtons.Length > 0)
            {
                o.CommandButtons = commandButtons;
            }
            // Common buttons are set whenever either array is null; for example, custom buttons
            // with no command buttons still get Close, unless commonButtons is given.
            if (buttons == null || commandButtons == null)
            {
                o.CommonButtons = commonButtons.HasValue ? commonButtons.Value : TaskDialogCommonButtons.Close;
            }
            // Custom icons are used only when the matching enum icon is null, so a given enum icon
            // takes precedence over a custom one.
            if (!footerIcon.HasValue && customFooterIcon != null)
            {
                o.CustomFooterIcon = customFooterIcon;
            }
            if (!icon.HasValue && customMainIcon != null)
            {
                o.CustomMainIcon = customMainIcon;
            }
            if (defaultButtonIndex != null)
            {
                o.DefaultButtonIndex = defaultButtonIndex;
            }
            if (enableCallbackTimer != null)
            {
                o.EnableCallbackTimer = (bool)enableCallbackTimer;
            }
            o.Callback = Callback;
            // Copied before the dialog is shown, so the out value is whatever CallbackData holds
            // in the options at this point.
            callbackData = o.CallbackData;
            // Both expansion settings apply only when there is expanded text to show; otherwise
            // the flags are ignored.
            if (!string.IsNullOrWhiteSpace(additionalInstructions) && showAdditionalInstructionsInTheFooter != null)
            {
                o.ExpandToFooter = (bool)showAdditionalInstructionsInTheFooter;
            }
            if (!string.IsNullOrWhiteSpace(additionalInstructions) &&
                showAdditionalInstructionsWhenDialoguePopsUp != null)
            {
                o.ExpandedByDefault = (bool)showAdditionalInstructionsWhenDialoguePopsUp;
            }
            if (radioButtons != null && radioButtons.Length > 0)
            {
                o.RadioButtons = radioButtons;
            }
            if (showMarqueeProgressBar != null)
            {
                o.ShowMarqueeProgressBar = (bool)showMarqueeProgressBar;
            }
            if (showProgressBar != null)
            {
                o.ShowProgressBar = (bool)showProgressBar;
            }
            // The check box's initial state is applied only when check box text is present.
            if (!string.IsNullOrWhiteSpace(checkBoxText) && checkBoxTextTicked != null)
            {
                o.VerificationByDefault = (bool)checkBoxTextTicked;
            }
            // Stores the result in the field that TaskDialogueResult reads, then returns it.
            return _taskDialogueResult = TaskDialog.Show(o);
        }

        public TaskDialogResult TaskDialogueResult
        {
            get { return _taskDialogueResult; }
        }

        /// <summary>
        /// Ignores all its arguments and always returns true, whatever the notification.
        /// </summary>
        private bool Callback(IActiveTaskDialog dialog, VistaTaskDialogNotificationArgs args,
                              Object callbackData)
        {
            return true;
        }

        #endregion

        #region Helper Methods

        public bool IsAdmin()
        {
            // Checks the role of the current process token; a null identity counts as not an
            // administrator.
            WindowsIdentity identity = WindowsIdentity.GetCurrent();
            if (identity == null)
                return false;

            WindowsPrincipal principal = new WindowsPrincipal(identity);
            // With User Account Control, an unelevated process of an administrator usually gets
            // false, because its filtered token lacks the Administrators role.
            return principal.IsInRole(WindowsBuiltInRole.Administrator);
        }

        #endregion

        #region Connect Points

        /// <summary>
        /// Any failure, whether no network, DNS error or a non-success HTTP status (which
        /// GetResponse throws for), gives false; no timeout is set, so the default HttpWebRequest
        /// timeout of 100 seconds applies.
        /// </summary>
        public bool InternetConnected()
        {
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create("http://www.bing.com/");
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                response.Close();
                response.Dispose();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The first line of the update file is the version and the second is stored in
        /// _updateTotal; the result is true only when that version is strictly newer than _Version.
        /// </summary>
        public bool UpdateCheck(out string newver)
        {
            newver = string.Empty;
            try
            {
                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(_UpdateUrl);
                // Four seconds, in milliseconds, both for getting the response and for waiting on
                // the stream.
                request.Timeout = 4000;
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                using (Stream webStream = response.GetResponseStream())
                {
                    if (webStream != null)
                    {
                        using (StreamReader responseReader = new StreamReader(webStream))
                        {
                            // ReadLine returns null at end of stream, so a one-line file leaves
                            // _updateTotal null.
                            newver = responseReader.ReadLine();
                            _updateTotal = responseReader.ReadLine();
                            if (!string.IsNullOrWhiteSpace(newver))
                            {
                                newver = newver.Trim();
                            }
                            responseReader.Close();
                            responseReader.Dispose();
                        }
                    }
                }
                response.Close();
                response.Dispose();
                request.Abort();
                // Version compares each component as a number: "0.46" beats "0.45", but "0.5" is
                // minor 5 and loses. Text that is not a valid version throws and lands in the
                // catch block.
                return !string.IsNullOrWhiteSpace(newver) && new Version(newver) > new Version(_Version);
            }
            catch
            {
                // Every failure returns false, but newver may still hold the text read before the
                // failure.
                return false;
            }
        }

        #endregion
    }

    /// <summary>
    /// Explicit values starting at 1 follow the Windows token information classes, so members must
    /// keep these numbers wherever they are passed to native token calls.
    /// </summary>
    public enum TOKEN_INFORMATION_CLASS
    {
        TokenUser = 1,
        TokenGroups = 2,
        TokenPrivileges = 3,
        TokenOwner = 4,
        TokenPrimaryGroup = 5,
        TokenDefaultDacl = 6,
        TokenSource = 7,
        TokenType = 8,
        TokenImpersonationLevel = 9,
        TokenStatistics = 10,
        TokenRestrictedSids = 11,
        TokenSessionId = 12,
        TokenGroupsAndPrivileges = 13,
        TokenSessionReference = 14,
        TokenSandBoxInert = 15,
        TokenAuditPolicy = 16,
        TokenOrigin = 17,
        TokenElevationType = 18,
        TokenLinkedToken = 19,
        TokenElevation = 20,
        TokenHasRestrictions = 21,
        TokenAccessInformation = 22,
        TokenVirtualizationAllowed = 23,
        TokenVirtualizationEnabled = 24,
        TokenIntegrityLevel = 25,
        TokenUIAccess = 26,
        TokenMandatoryPolicy = 27,
        TokenLogonSid = 28,
        MaxTokenInfoClass = 29
    }

    public enum TOKEN_ELEVATION_TYPE
    {
        /// <summary>
        /// Only the first member is numbered; Full and Limited follow implicitly as 2 and 3,
        /// matching the Windows elevation types.
        /// </summary>
        TokenElevationTypeDefault = 1,
        TokenElevationTypeFull,
        TokenElevationTypeLimited
    }

    public struct TOKEN_ELEVATION
    {
        /// <summary>
        /// A 32-bit field like the Windows structure; nonzero means the token is elevated.
        /// </summary>
        public UInt32 TokenIsElevated;
    }
}
