/*
 * Checks the shared Zero helper through its public members: byte formatting, popup alerts, task
 * dialogues, the update check, error mail, environment probes and titles. Form work goes through
 * Ui.Run so it happens on the one message loop thread, where the dialog answerer replies with
 * Ui.Answer and records captions. The update and mail tests use the folder named by ZERO_RUN.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using TaskDialogInterop;
using Xunit;
using ZEROShared;

namespace ZERO.Tests
{
    public class SharedTests
    {
        private readonly Zero _zero = new Zero();

        [Fact]
        public void FormatBytes_PicksTheUnitAboveEachThreshold()
        {
            // At exactly 1024 the value stays in bytes and 2048 moves to KB, so a unit is taken
            // only once the value passes the previous unit's threshold.
            Assert.Equal("1024 B", _zero.FormatBytes(1024m, true));
            Assert.Equal("2 KB", _zero.FormatBytes(2048m, true));
            // With the flag false no unit is written: 1048576 is 1024 KB, not yet past the MB
            // threshold.
            Assert.Equal("1024", _zero.FormatBytes(1048576m, false));
            Assert.Equal("3 MB", _zero.FormatBytes(3145728m, true));
            // The overload without the flag returns the scaled number itself, 2048 giving 2.
            Assert.Equal(2m, _zero.FormatBytes(2048m));
            Assert.Equal("[2 KB]", _zero.FormatBytes(2048m, true, "[", "]"));
            // 2097152 and 3145728 give 2 and 3; with the flag false the " MB" comes only from the
            // suffix.
            Assert.Equal("Got 2 / 3 MB", _zero.FormatBytes(2097152m, 3145728m, false, "Got ", " MB"));
        }

        [Fact]
        public void Notify_ShowsTheAlertWithItsTextAndPicture_AndClosesItAfterTheTimeout()
        {
            Ui.Run(() => _zero.Notify("Probe alert", "Probe text", 1500, "error"));
            Ui.Run(() => _zero.Notify("Probe sound", "With sound", 1500, "ok", true, string.Empty));
            Ui.Run(() => _zero.Notify("Probe margins", "With margins", 1500, "user", 1, 2, 3, 4));

            // Alerts are picked by their "Probe" prefix so other open windows cannot upset the
            // order check.
            var alerts = Ui.Run(() => Application.OpenForms.OfType<Alert>().Where(a => a.Text.StartsWith("Probe")).ToList());
            Assert.Equal(new[] { "Probe alert", "Probe sound", "Probe margins" }, alerts.Select(a => a.Text));
            Assert.Equal("Probe text", Ui.Run(() => alerts[0].TextLabel.Text));
            Assert.All(alerts, a => Assert.NotNull(Ui.Run(() => a.IconPB.Image)));
            // Allows 8000 ms for the 1500 ms timeouts to close and dispose all three alerts.
            Ui.WaitFor(() => alerts.All(a => a.IsDisposed), 8000);
        }

        [Fact]
        public void TaskAndCustomDialogues_ShowTheDialogueAndReturnTheButtonPressed()
        {
            // The answerer reads Ui.Answer when the box appears, so it is set before each call.
            Ui.Answer = DialogResult.No;
            var simple = Ui.Run(() => _zero.TaskDialogue("Delete it?", "Probe dialogue", TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No));
            Ui.Answer = DialogResult.Yes;
            object callbackData;
            var custom = Ui.Run(() => _zero.CustomDialogue("Probe custom", null, "Go on?", null, null, null, null, null, null, null,
                null, TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No, null, null, null, null, null, null, null, null, null,
                null, out callbackData));

            Assert.Equal(TaskDialogSimpleResult.No, simple);
            Assert.Equal(TaskDialogSimpleResult.Yes, custom.Result);
            // The last custom result is kept on the instance as the same object.
            Assert.Same(custom, _zero.TaskDialogueResult);
            Assert.Contains("Probe dialogue", Ui.Captions);
            Assert.Contains("Probe custom", Ui.Captions);
        }

        [Fact]
        public void UpdateCheck_FindsANewerVersionAndItsTotal_ButNotTheSameOne()
        {
            // First line is the published version, second the update total.
            var versionFile = Path.Combine(Ui.RunFolder, "version.txt");
            string newVersion;
            try
            {
                File.WriteAllText(versionFile, "0.50\n7\n");
                // 0.50 is newer than the running 0.45, so both lines are reported.
                Assert.True(_zero.UpdateCheck(out newVersion));
                Assert.Equal("0.50", newVersion);
                Assert.Equal("7", _zero.UpdateTotal);

                File.WriteAllText(versionFile, "0.45\n1\n");
                Assert.False(_zero.UpdateCheck(out newVersion));
            }
            finally
            {
                // Restored even on failure so later tests see the running version.
                File.WriteAllText(versionFile, "0.45\n1\n");
            }
        }

        [Fact]
        public void ErrorReport_MailsTheExceptionToTheReportAddress()
        {
            // The exception text doubles as the marker that picks this report from the mail
            // folder.
            var message = Mail.Send(() => _zero.ErrorReport("Probe App", "probe subject", new InvalidOperationException("ProbeFailure42")), "ProbeFailure42");

            Assert.Contains("Subject: Probe App v0.45 probe subject", message);
            Assert.Contains("bugreports@mail.example", message);
            Assert.Contains("ProbeFailure42", message);
        }

        [Fact]
        public void InternetConnected_AnswersThroughTheConnectivityCheck()
        {
            Assert.True(_zero.InternetConnected());
        }

        [Fact]
        public void IsAdmin_IsTrueForTheRootUser()
        {
            // Holds only when the tests run as root.
            Assert.True(_zero.IsAdmin());
        }

        [Fact]
        public void Titles_CarryTheVersionAndTheRevisionDate()
        {
            // The short date follows the current culture, so expectations are built from the same
            // call.
            var revised = _zero.RevisedOn.ToShortDateString();
            Assert.Equal(" v0.45 ( Revision: " + revised + " )", _zero.VersionTitle);
            Assert.Equal("Z.E.R.O System Suite v0.45 ( Revision: " + revised + " )", _zero.ApplicationTitle);
            Assert.StartsWith("SelraVik Z.E.R.O System Suite v0.45", _zero.ProductName);
        }
    }

    /// <summary>Reads what the SMTP sink of the run environment received.</summary>
    internal static class Mail
    {
        /// <summary>Runs the action and returns the first new message that holds the marker.</summary>
        public static string Send(Action send, string marker)
        {
            var folder = Path.Combine(Ui.RunFolder, "mail");
            // Files already present are excluded, so an older message with the same marker is
            // never returned.
            var before = Directory.GetFiles(folder);
            send();
            var end = DateTime.Now.AddSeconds(20);
            while (DateTime.Now < end)
            {
                // Delivery to the sink is asynchronous, hence polling every 300 ms for up to 20 s.
                Thread.Sleep(300);
                // Quoted-printable soft line breaks are joined so the text reads whole.
                var found = Directory.GetFiles(folder).Except(before)
                    .Select(file => File.ReadAllText(file).Replace("=\r\n", string.Empty).Replace("=\n", string.Empty))
                    .FirstOrDefault(text => text.Contains(marker));
                if (found != null)
                    return found;
            }
            throw new TimeoutException("no mail arrived");
        }
    }
}
